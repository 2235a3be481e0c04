/*
 * Steps through Steps in a loop: each time the current time passes the next step time, it hides
 * the current entry and shows the next one. Time comes from Game.time when a Game exists and
 * UseRealtime is off, and from real time since startup otherwise.
 */
using UnityEngine;

public class PoliceLightEffect : MonoBehaviour
{
    public GameObject[] Steps;
    private int _currentStepIndex = 0;
    public float StepDuration;
    private float _nextStepTime;
    public bool UseRealtime;

    // Update is called once per frame
    void Update()
    {
        float currentTime;
        if (SingletonMono<Game>.HasInstance && !UseRealtime)
        {
            currentTime = Game.time;
        }
        else
        {
            currentTime = Time.realtimeSinceStartup;
        }

        if (currentTime > _nextStepTime)
        {
            _nextStepTime = currentTime + StepDuration;

            int index = _currentStepIndex;
            _currentStepIndex++;
            // Wraps to the first entry: with three steps, index 2 advances to 3, which exceeds 2,
            // so 0 is shown.
            if (_currentStepIndex > Steps.Length - 1)
            {
                _currentStepIndex = 0;
            }

            Steps[index].SetActive(false);
            Steps[_currentStepIndex].SetActive(true);
        }
    }
}

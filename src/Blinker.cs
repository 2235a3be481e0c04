/*
 * Flashes the first child on and off while this component is enabled: the child shows for
 * EnableStateDuration seconds, then hides for Interval seconds. The coroutine is started by name
 * so OnDisable can stop it by the same name; a child must exist when enabled.
 */
using UnityEngine;
using System.Collections;

public class Blinker : MonoBehaviour
{

    private bool _active = false;
    private GameObject childObject;
    public float Interval = 1.0f;
    public float EnableStateDuration = 0.2f;

    // Use this for initialization
    void Start()
    {

    }

    void OnEnable()
    {
        _active = true;
        childObject = transform.GetChild(0).gameObject;
        StartCoroutine("PlayAnimation");
    }

    void OnDisable()
    {

        _active = false;
        StopCoroutine("PlayAnimation");
    }

    IEnumerator PlayAnimation()
    {
        while (_active)
        {
            childObject.SetActive(true);
            yield return new WaitForSeconds(EnableStateDuration);
            childObject.SetActive(false);
            yield return new WaitForSeconds(Interval);
        }
    }
}

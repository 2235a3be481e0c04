/*
 * One health bar segment. Setting CurrentState shows one of three objects: 0 shows Off, 1 shows On
 * and 2 shows Double. Any other value hides all three.
 */
using UnityEngine;

public class PlayerHealthLine : MonoBehaviour
{
    public Transform Transform;
    public GameObject Double;
    public GameObject On;
    public GameObject Off;
    public GameObject LeftBack;
    public GameObject RightBack;

    private int _currentState;
    public int CurrentState
    {
        get { return _currentState; }
        set 
        { 
            _currentState = value;
            Double.SetActive(CurrentState == 2);
            On.SetActive(CurrentState == 1);
            Off.SetActive(CurrentState == 0);
        }
    }
}

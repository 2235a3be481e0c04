using UnityEngine;

/// <summary>
/// Editor-assigned hint objects and text for tutorial steps, switched on and off by
/// TutorialManager.
/// </summary>
public class TutorialUIElements : MonoBehaviour
{
    public GameObject LeftSwipe;
    public GameObject LeftTap;

    public GameObject RightSwipe;
    public GameObject RightTap;

    public GameObject UpSwipe;

    public GameObject Tap;

    public tk2dTextMesh Text;
}

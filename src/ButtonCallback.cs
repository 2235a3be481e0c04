/*
 * Generic button that, when pressed, sends Value with SendMessage to the named method on
 * TargetObject if both are set, ignoring a missing receiver, and then passes Value to ButtonClick.
 */
using System;
using UnityEngine;

public class ButtonCallback<T> : MonoBehaviour
{
    public T Value;
    public GameObject TargetObject;
    public string MethodName;
    public Action<T> ButtonClick;

    private void OnButtonPressed()
    {
        if (TargetObject != null && !string.IsNullOrEmpty(MethodName))
        {
            TargetObject.SendMessage(MethodName, Value, SendMessageOptions.DontRequireReceiver);
        }

        if (ButtonClick != null)
        {
            ButtonClick(Value);
        }
    }
}

/*
 * Lets a keyboard key act as a click: releasing Key sends the click message of this object's
 * tk2dButton or, when it has none, of its tk2dUIItem.
 */
using UnityEngine;

public class tk2dButtonKeyboardHandler : MonoBehaviour
{

    public KeyCode Key;

    void Update()
    {
        if (Input.GetKeyUp(Key))
        {
            var button = GetComponent<tk2dButton>();
            if (button == null)
            {
                var uiItem = GetComponent<tk2dUIItem>();
                uiItem.sendMessageTarget.SendMessage(uiItem.SendMessageOnClickMethodName, SendMessageOptions.DontRequireReceiver);
            }
            else
                button.targetObject.SendMessage(button.messageName, SendMessageOptions.DontRequireReceiver);
        }
    }
}

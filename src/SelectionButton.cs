/*
 * A tappable button that reports its Index on click, both to a delegate and by SendMessage, and
 * shows a highlight object while selected.
 */
using UnityEngine;
using System;

public class SelectionButton : MonoBehaviour
{
    public GameObject SelectionHighlightObject;

    private bool _selected;
    public bool Selected
    {
        get
        {
            return _selected;
        }
        set
        {
            _selected = value;
            // The highlight follows the flag, and Awake clears it so every button starts
            // unhighlighted.
            SelectionHighlightObject.SetActive(_selected);
        }
    }

    public tk2dSprite IconSprite;

    public GameObject RepairIcon;
    public GameObject LockIcon;

    public int Index;

    public Action<int> Click;

    public GameObject Target;
    public string MethodName;

    private void Awake()
    {
        Selected = false;
    }

    public void OnClick()
    {
        if (Click != null)
        {
            Click(Index);
        }

        if(Target != null && !string.IsNullOrEmpty(MethodName))
        {
            // DontRequireReceiver lets a Target without the named method ignore the message
            // instead of logging an error.
            Target.SendMessage(MethodName, Index, SendMessageOptions.DontRequireReceiver);
        }
    }
}

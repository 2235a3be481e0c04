/*
 * Component holding one inspector-assigned Color named OriginalColor.
 */
using UnityEngine;

public class FadableGUI : MonoBehaviour
{
    public Color OriginalColor;
}

/*
 * Holds two Transform references set in the editor and has no behavior of its own.
 */
using UnityEngine;

public class AudioVisualizerBar : MonoBehaviour
{
    public Transform Transform;
    public Transform BarTransform;
}

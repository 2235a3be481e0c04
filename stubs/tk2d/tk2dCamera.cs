// Stand-in for the 2D toolkit's camera (tk2dCamera): a component beside a Camera; CameraForLayer finds the
// toolkit camera that renders a layer.
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class tk2dCamera : MonoBehaviour
{
    /// <summary>The first active toolkit camera whose Camera's culling mask holds this layer; null when none does.</summary>
    public static tk2dCamera CameraForLayer(int layer)
    {
        foreach (var cam in FindObjectsOfType<tk2dCamera>())
        {
            var camera = cam.GetComponent<Camera>();
            if (camera != null && (camera.cullingMask & (1 << layer)) != 0) return cam;
        }
        return null;
    }
}

/*
 * Scenery segment whose half types let neighbouring segments be matched; its length is read from a
 * child named End, and its Transform is cached.
 */
using UnityEngine;

public class EnvironmentChunk : MonoBehaviour
{
    public int FirstHalfType;
    public int SecondHalfType;
    public bool Snowy;
    private Transform _transform;

    public int PrefabId { get; set; }

    public float Size
    {
        get
        {
            return Mathf.Abs(transform.FindChild("End").localPosition.z);
        }
    }

    public Transform Transform
    {
        get
        {
            if (_transform != null)
            {
                return _transform;
            }

            return _transform = transform;
        }
    }
}

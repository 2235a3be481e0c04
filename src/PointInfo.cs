/*
 * Holds an index and scene references for one point's info display.
 */
using UnityEngine;

public class PointInfo : MonoBehaviour
{
    public int Index { get; set; }
    public Transform Transform;
    public GameObject InfoRoot;
    public tk2dTextMesh DistanceText;
    public tk2dSprite PointIcon;
}

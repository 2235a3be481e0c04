/*
 * Attaches an integer Type value to a scene object.
 */
using UnityEngine;

public class OvertakePoint : MonoBehaviour
{
    public int Type;
}

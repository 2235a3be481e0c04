/*
 * Gives components a virtual, auto-implemented Speed property that derived classes can override.
 */
using UnityEngine;

public class MovableMono : MonoBehaviour 
{
    public virtual float Speed { get; set; }
}

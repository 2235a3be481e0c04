/*
 * Points a GameObject with a required collider back to its ChunkObject owner.
 */
using UnityEngine;


[RequireComponent(typeof(Collider))]
public class ChunkObjectCollider : MonoBehaviour
{
    public ChunkObject OwnerChunk;
}

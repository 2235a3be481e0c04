/*
 * An asset grouping several chunk prefab variation sets in one array.
 */
using UnityEngine;

public class PrefabChunkStorage : ScriptableObject
{
    public PrefabChunkVariation[] ChunkVariations;
}

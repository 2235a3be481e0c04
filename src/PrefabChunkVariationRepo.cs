/*
 * An asset holding one array of chunk prefab variation sets.
 */
using UnityEngine;

public class PrefabChunkVariationRepo : ScriptableObject
{
    public PrefabChunkVariation[] ChunkVariations;
}

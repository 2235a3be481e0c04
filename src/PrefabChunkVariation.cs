/*
 * Holds alternative prefabs for one chunk; GetRandom returns one of them.
 */
using UnityEngine;

public class PrefabChunkVariation : ScriptableObject
{
    public GameObject[] Variations;

    public GameObject GetRandom()
    {
        return Variations.GetRandomElement();
    }
}

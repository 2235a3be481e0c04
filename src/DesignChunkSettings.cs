/*
 * Stores the design's chunk sets. Each set lists level entries with counts, and Size totals them:
 * counts 2 and 3 give 5, and no entries give 0.
 */
using UnityEngine;
using System.Linq;

public class DesignChunkSettings : ScriptableObject {

    public DesignChunkSet[] DesignChunkSets;


    public int TutorialChunkNumber;
    public void Initialize()
    {
    }
}

[System.Serializable]
public class DesignChunkSet
{
    public int CompetitiveGoalRecord;
    public bool RandomLevel;
    public bool HasBossFightAfter;
    public bool HasBonusChunk;
    public int BonusChunkType;
    public ChunkSetElement[] ChunkSetSettings;

    public int Size
    {
        get { return ChunkSetSettings.Length > 0 ? ChunkSetSettings.Sum(element => element.Count) : 0; }
    }
}

[System.Serializable]
public class ChunkSetElement
{
    public int Level;
    public int Count = 1;
}

/*
 * Serializable data for a competitive run: a chunk path, a goal record and SuperItemStartIndex.
 */
using System.Collections.Generic;

[System.Serializable]
public class CompetetiveGameInfo
{
    public List<ChunkManager.ChunkSelectionInfo> Path;
    public int GoalRecord;
    public int SuperItemStartIndex;
}

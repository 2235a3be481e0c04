/*
 * A serializable single-player level: its end condition and threshold value, completion XP, chunk
 * design and missions.
 */
using System.Collections.Generic;
using System;
using System.Globalization;

[Serializable]
public class SinglePlayerLevel
{
    public LevelEndCondition EndCondition;
    public float ConditionValue = 10;
    public int LevelCompletionXp = 1;
    public DesignChunkSettings ChunkDesign;
    public List<AchievementDefinition> Missions = new List<AchievementDefinition>();
	/// <summary>
	/// Sets only three fields from the row and leaves the rest at their defaults. A missing column
	/// throws, and ConditionValue is parsed with the invariant culture.
	/// </summary>
	public static SinglePlayerLevel CreateFromDataRow(Dictionary<string, string> dataRow)
	{
        return new SinglePlayerLevel
        {
            EndCondition = Utility.EnumNameFromString<LevelEndCondition>(dataRow["EndCondition"]).Value,
            ConditionValue = float.Parse(dataRow["ConditionValue"], CultureInfo.InvariantCulture),
            LevelCompletionXp = int.Parse(dataRow["LevelCompletionXp"])
        };
	}
}

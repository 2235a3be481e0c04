/*
 * Holds the mission list and chooses the three active missions, storing their indices in the
 * player's stats. GetCurrentMissions returns the saved selection unless an update is requested. On
 * update it keeps uncompleted saved missions and fills the gaps with random picks from up to five
 * eligible missions. It then pads with completed ones, restores saved missions to their old slots
 * and saves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
public class LevelDefinition : ScriptableObject
{
    public const int ActiveMissionCount = 3;
    const int MissionSelectionRange = 5;
    public List<Mission> Missions;

    public List<Mission> GetCurrentMissions(bool update = false)
    {
        // MissionIndex is rewritten from list position on every call, so stored indices always
        // refer to the current list order.
        for (var i = 0; i < Missions.Count; i++)
        {
            Missions[i].MissionIndex = i;
        }

        var currentSelectedMissions = Game.StatsData.SelectedMissions;
        // A stored index that is at or past Missions.Count throws here.
        var currentMissions = currentSelectedMissions.Select(missionIndex => Missions[missionIndex]).ToList();
        // Without update, any non-empty saved selection is returned unchanged, even if it contains
        // completed missions.
        if (!update && currentMissions.Count > 0)
        {
            return currentMissions;
        }

        var result = currentMissions.Where(mission => !GameAchievementManager.AchievementCompleted(mission.Name))
                                    .ToList();
        if (result.Count == ActiveMissionCount) {
            return result;
        }

        // Candidates are uncompleted missions not already selected, limited to the first five in
        // list order. Take runs before Distinct, so duplicate types can shrink the pool below
        // five.
        var missions = Missions.Where(m => !GameAchievementManager.AchievementCompleted(m.Name) && 
                                             (currentSelectedMissions.Length == 0 || currentSelectedMissions.All(mi => mi != m.MissionIndex)))
                                             .Take(MissionSelectionRange);
		missions = missions.Distinct(new MissionEqualityComparer());

        var missionRandom = new ShuffleBag<Mission>(missions);

		// For example, with 1 mission kept and a bag of 4 candidates, it draws 2; with 2 kept and
		// an empty bag, it draws none.
		for (int missingCount = ActiveMissionCount - result.Count, i = 0; i < Mathf.Min(missingCount, missionRandom.Size); i++)
        {
			result.Add(missionRandom.Next());
        }


        // If candidates ran out, completed saved missions fill the remaining slots so that three
        // are shown where possible.
        if (result.Count < ActiveMissionCount)
        {
            var completeMissions = currentMissions.Where(mission => GameAchievementManager.AchievementCompleted(mission.Name)).ToList();
            result.AddRange(completeMissions.Take(ActiveMissionCount - result.Count));
        }

        // Moves each saved mission still present back to its old slot. For example, saved [A,B,C]
        // with B completed yields [A,C,X], and C is then moved to index 2, giving [A,X,C].
        for (int i = 0; i < currentMissions.Count; i++)
        {
            var resultIndex = result.FindIndex(m => currentMissions[i].MissionIndex == m.MissionIndex);
            if(resultIndex != -1 && i < result.Count)
            {
                result.RemoveAt(resultIndex);
                result.Insert(i, currentMissions[i]);
            }
        }

        Game.StatsData.SelectedMissions = result.Select(m => m.MissionIndex).ToArray();
        Game.SaveUtility.SaveToDisk(false);

        return result;
    }
}

[Serializable]
public class Mission : AchievementDefinition
{
	public int MissionIndex;
    public int MissionSkipPrice;
    public int MissionCompletionXp = 1;
}

public class MissionEqualityComparer : IEqualityComparer<Mission> {


	/// <summary>
	/// Missions count as equal when the first condition's TypeToCount matches. A mission with no
	/// conditions throws here.
	/// </summary>
	public bool Equals(Mission x, Mission y) {
		return x.ConditionsToHappen[0].TypeToCount == y.ConditionsToHappen[0].TypeToCount;
	}

	public int GetHashCode(Mission obj) {
		return obj.ConditionsToHappen[0].TypeToCount.GetHashCode();
	}
}

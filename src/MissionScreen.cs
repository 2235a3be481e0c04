using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lists the current missions of GameAchievementManager, one slot each, with their description and
/// progress, and ticks the ones completed. Slot i of every array belongs to mission i.
/// </summary>
public class MissionScreen : MonoBehaviour
{
    public GameObject UIRoot;

    /// <summary>
    /// One root per slot; slots without a mission are hidden.
    /// </summary>
    public GameObject[] MissionRoots;
    public tk2dTextMesh[] DescriptionTexts;
    public tk2dTextMesh[] ProgressTexts;
    public GameObject[] DoneTicks;

    /// <summary>
    /// Shows the missions with their progress and no ticks.
    /// </summary>
    public void Show()
    {
        UIRoot.SetActive(true);

        List<Mission> missions = GameAchievementManager.Instance.CurrentMissions;
        for (int i = 0; i < MissionRoots.Length; i++)
        {
            bool hasMission = i < missions.Count;
            MissionRoots[i].SetActive(hasMission);
            DoneTicks[i].SetActive(false);

            if (!hasMission)
            {
                continue;
            }

            Utility.SetText(DescriptionTexts[i], GameAchievementManager.GetAchievementDescription(missions[i]));
            Utility.SetText(ProgressTexts[i], GetProgressText(missions[i]));
        }
    }

    public void ShowAndUpdate()
    {
        Show();
        TickDoneMissions();
    }

    /// <summary>
    /// Completion is read from the saved completion table, so a mission done earlier in this run
    /// is ticked too.
    /// </summary>
    public void TickDoneMissions()
    {
        List<Mission> missions = GameAchievementManager.Instance.CurrentMissions;
        for (int i = 0; i < DoneTicks.Length; i++)
        {
            DoneTicks[i].SetActive(i < missions.Count && GameAchievementManager.AchievementCompleted(missions[i].Name));
        }
    }

    /// <summary>
    /// Count over goal of the first condition, e.g. "3/10"; a completed mission shows its goal
    /// reached and a mission without progress shows nothing.
    /// </summary>
    private static string GetProgressText(Mission mission)
    {
        if (!mission.HasProgress())
        {
            return string.Empty;
        }

        StatsCounter counter = mission.ConditionsToHappen[0];
        int count = GameAchievementManager.AchievementCompleted(mission.Name)
            ? counter.GoalCount
            : Mathf.Clamp(counter.CurrentCount, 0, counter.GoalCount);

        return LocalizationManager.Instance.GetLocalizedString(string.Format("{0}/{1}", count, counter.GoalCount));
    }
}

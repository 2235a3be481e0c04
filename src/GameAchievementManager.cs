/*
 * Keeps mission completion state in sync with the save data and shows an in-game popup when a
 * mission is completed. SetUpAchievements marks each level mission Achieved from
 * Game.StatsData.CompletedMissionLevelTable. In competitive mode it then clears
 * AchievementManager; otherwise it loads the current missions into AchievementManager and listens
 * for completions. OnEndlessMissionCompleted records a completion, awards XP, shows the popup,
 * plays a sound and saves. Recording calls back into SetUpAchievements, which only proceeds while
 * MainMenu is loaded.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class GameAchievementManager : SingletonMono<GameAchievementManager>
{
    /// <summary>
    /// متن قابل نمايش يک بار براي هر بازيکن هنگام به پايان رساندن يکي از مسيرهاي بازي
    /// </summary>
    const string AchievementCompletionTextName = "General.Achievement";

    public tk2dTextMesh PopupText;

    public Animation PopupAnimator;



    /// <summary>
    /// مسيرهاي بازي که بازيکن بايستي به پايان برساند
    /// </summary>
	public List<Mission> CurrentMissions;


    #region Overrides of Singleton<GameAchievementManager>
    /// <summary>
    /// Registers in both the SingletonMono and Singleton holders, because GameManager.Start reaches
    /// this object through Singleton&lt;GameAchievementManager&gt;.
    /// </summary>
    void Awake()
    {
        if (SingletonMono<GameAchievementManager>.HasInstance)
        {
            Destroy(gameObject);
        }
        else
        {
            SingletonMono<GameAchievementManager>.Instance = this;
            Singleton<GameAchievementManager>.Instance = this;
        }
    }
    #endregion



    void OnAchCompleted()
    {

        if (Application.loadedLevelName != "MainMenu")
        {
            return;
        }

        SetUpAchievements();
    }

    public void SetUpAchievements()
    {

        foreach (var mission in GameDesignSettings.Instance.LevelDefinition.Missions)
        {
            mission.Achieved = AchievementCompleted(mission.Name);
        }

        if (GameDesignSettings.Instance.GameMode == GameMode.Competetive)
        {
            Singleton<AchievementManager>.Instance.ClearAllAcheivements();
        }
        else
        {
            SetupEndlessAcheivments();
        }
    }

    void SetupEndlessAcheivments()
    {


        CurrentMissions = GameDesignSettings.Instance.LevelDefinition.GetCurrentMissions(true);

        // With no current missions nothing is registered, so AchievementManager keeps whatever set
        // and handler it already had.
        if (CurrentMissions.Count > 0)
        {

            var achievements = CurrentMissions.Cast<AchievementDefinition>();

            // Removed before it is added, so a rebuild keeps one handler on the event.
            Singleton<AchievementManager>.Instance.AchievementCompleted -= OnEndlessMissionCompleted;
            Singleton<AchievementManager>.Instance.AchievementCompleted += OnEndlessMissionCompleted;


            Singleton<AchievementManager>.Instance.SetAcheivements(achievements, new StatsCounterInitializer());
            

        }
    }


    void OnEndlessMissionCompleted(AchievementDefinition achievement)
    {
        SetAchievementAsComplete(achievement);
        Game.GiveXP(achievement.CastExplicit<Mission>().MissionCompletionXp, false);

        PopupText.gameObject.SetActive(true);
        Utility.SetText(PopupText, LocalizationManager.Instance.GetText(AchievementCompletionTextName));

        PopupAnimator.Play();

        AudioManager.Instance.FXPlayer.Play(SingletonScriptable<AudioDataBase>.Instance.GetClip(AudioTypeName.Achievement));
        Game.SaveUtility.SaveToDisk(false);
    }

    public static string GetAchievementDescription(AchievementDefinition achievement)
    {
        // The description is a format string whose {0} becomes the first condition's GoalCount;
        // for example "Win {0} races" with GoalCount 3 gives "Win 3 races", and that text is then
        // the localization key. ConditionsToHappen needs at least one entry.
        return LocalizationManager.Instance.GetLocalizedString(string.Format(achievement.Description, achievement.ConditionsToHappen[0].GoalCount));
    }

    public static void  SetAchievementAsComplete(AchievementDefinition achievement)
    {
        // The value is the table size before a new name is added, which is its 0-based completion
        // order: with 3 entries, a new name gets 3.
        Game.StatsData.CompletedMissionLevelTable[achievement.Name] = Game.StatsData.CompletedMissionLevelTable.Count;

        if (SingletonMono<GameAchievementManager>.HasInstance)
        {
            SingletonMono<GameAchievementManager>.Instance.OnAchCompleted();
        }
    }

    public static bool AchievementCompleted(string achivementName)
    {
        return Game.StatsData.CompletedMissionLevelTable.ContainsKey(achivementName);
    }
}

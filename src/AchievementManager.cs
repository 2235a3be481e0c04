/*
 * Keeps the list of active achievements, wires each one to its stat counters through a shared
 * static IStatsCounterInitializer, and forwards completions. Adding an achievement that is not yet
 * Achieved runs its Init, subscribes to its completed and failed events, then tags and registers
 * its counters. On completion or failure the achievement is unwired but stays in the list, and
 * only completions reach AchievementCompleted listeners. SetAcheivements clears the previous set
 * before storing the new list and initializer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class AchievementManager : MonoBehaviour
{
    private List<AchievementDefinition> _achievements = new List<AchievementDefinition>();
    /// <summary>
    /// Static because SetupAchievementListeners is static and reads it; it must be set before any
    /// achievement is initialized.
    /// </summary>
    public static IStatsCounterInitializer StatsCounterInitializer;

    public event Action<AchievementDefinition> AchievementCompleted;

    public void SetAcheivements(IEnumerable<AchievementDefinition> achievements, IStatsCounterInitializer statsCounterInitializer)
    {
        ClearAllAcheivements();
        _achievements = new List<AchievementDefinition>(achievements);
        // Assigned before InitAchievments because registering each counter goes through it.
        StatsCounterInitializer = statsCounterInitializer;
        InitAchievments();
    }

    public void AddAchievement(AchievementDefinition achievement)
    {
        _achievements.Add(achievement);
        InitAcheivement(achievement);
    }

    public void ClearAllAcheivements()
    {
        if (_achievements == null)
        {
            return;
        }
        foreach (AchievementDefinition achievement in _achievements)
        {
            achievement.AchievementCompleted -= OnAchievementCompleted;
            achievement.AchievementFailed -= OnAchievementFailed;
            // Unregistering runs the initializer, so this has to happen before the initializer is
            // nulled below.
            SetupAchievementListeners(achievement, false);
        }
        _achievements = null;
        StatsCounterInitializer = null;
    }

    private void CloneAchievements()
    {
        _achievements = new List<AchievementDefinition>(_achievements.Count);
        for (int i = 0; i < _achievements.Count; i++)
        {
            _achievements[i] = (AchievementDefinition)Utility.Clone(_achievements[i]);
        }
    }

    private void InitAchievments()
    {
        foreach (var achievement in _achievements)
        {
            InitAcheivement(achievement);
        }
    }

    private void InitAcheivement(AchievementDefinition achievement)
    {
        // Achievements already Achieved are skipped entirely, so none of their counters are
        // registered.
        if (achievement.Achieved)
        {
            return;
        }
        // Init attaches counter handlers, and the manager subscribes, before the counters are
        // seeded. A counter already at its goal can then complete the achievement during setup,
        // and the manager still hears it.
        achievement.Init();
        achievement.AchievementCompleted += OnAchievementCompleted;
        achievement.AchievementFailed += OnAchievementFailed;
        SetupAchievementListeners(achievement, true);
    }

    private static void SetupAchievementListeners(AchievementDefinition achievement, bool register)
    {
        foreach (StatsCounter clauseCounter in achievement.ConditionsToHappen)
        {
            // Owner is set before registering because the initializer builds the saved baseline
            // key from Owner.Name.
            clauseCounter.Owner = achievement;
            SetupGameStatCounterListener(clauseCounter, register);
        }
        foreach (StatsCounter clauseCounter in achievement.ConditionsToNotHappen)
        {
            clauseCounter.Owner = achievement;
            SetupGameStatCounterListener(clauseCounter, register);
        }
    }

    private static void SetupGameStatCounterListener(StatsCounter condition, bool register)
    {
        StatsCounterInitializer.SetupGameStatCounterListener(condition, register);
    }

    private void OnAchievementCompleted(AchievementDefinition achievement)
    {
        RemoveAchievementFromManagement(achievement);
        if (AchievementCompleted != null)
        {
            AchievementCompleted(achievement);
        }
    }

    private void RemoveAchievementFromManagement(AchievementDefinition achievement)
    {
        // Init(false) runs first: it resets the counters and clears their CompletedEvent, so the
        // count seeding done while unregistering cannot call back into the achievement.
        achievement.Init(false);
        SetupAchievementListeners(achievement, false);
        achievement.AchievementCompleted -= OnAchievementCompleted;
        achievement.AchievementFailed -= OnAchievementFailed;
    }

    private void OnAchievementFailed(AchievementDefinition achievement)
    {
        RemoveAchievementFromManagement(achievement);
    }

    public interface IStatsCounterInitializer
    {
        void SetupGameStatCounterListener(StatsCounter condition, bool register);
    }
}

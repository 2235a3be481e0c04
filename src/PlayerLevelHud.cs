/*
 * Shows the player's level and progress toward the next one. Normally it refreshes on level and XP
 * events; with Manual set those events are ignored and callers drive the display through UpdateUI
 * with an explicit XP value.
 */
using UnityEngine;

public class PlayerLevelHud : MonoBehaviour
{
    public tk2dTextMesh LevelText;

    public ProgressBar LevelProgressBar;

    public bool Manual;

    private void Start ()
    {
        // Registered even in Manual mode; OnDestroy removes both.
        Messaging.Game.Register(EventGame.LevelChange , OnPlayerLevelChange);
        Messaging.Game.Register(EventGame.XPChange, OnPlayerLevelChange);

        if (Manual)
            return;

        OnPlayerLevelChange();
    }

    private void OnPlayerLevelChange ()
    {
        if (Manual)
            return;

        LevelProgressBar.ProgressNormalized = Game.GetCurrentLevelProgress();
        Utility.SetText(LevelText , Game.StatsData.Level, true);
    }

    /// <summary>
    /// Uses the given XP instead of saved stats, so it works in either mode.
    /// </summary>
    public void UpdateUI (int xp)
    {
        LevelProgressBar.ProgressNormalized = Game.GetLevelProgress(xp);
        Utility.SetText(LevelText, Game.GetLevelFromXp(xp), true);
    }

    /// <summary>
    /// Does nothing while Manual is set, since the handler returns early.
    /// </summary>
    public void Init ()
    {
        OnPlayerLevelChange();
    }

    private void OnDestroy ()
    {
        Messaging.Game.UnRegister(EventGame.LevelChange, OnPlayerLevelChange);
        Messaging.Game.UnRegister(EventGame.XPChange, OnPlayerLevelChange);
    }
}

/*
 * Mirrors sound, tutorial and control settings onto toggle buttons when the menu opens, writes
 * them back on each toggle press and saves to disk on close.
 */
using static Game;
using UnityEngine;

public class SettingMenu : MonoBehaviour
{
    public tk2dUIToggleButton FxToggle;
    public tk2dUIToggleButton MusicToggle;
    public tk2dUIToggleButton ShowTutorialToggle;
    public tk2dUIToggleButton SwipeControlToggle;

    public void OnOpenMenu()
    {
        Init();
    }

    public void OnCloseMenu()
    {
        SaveUtility.SaveToDisk(false);
    }

    private void Init()
    {
        // Toggles show "on" as the inverse of the stored mute and tap-control flags, and Apply
        // inverts them back.
        FxToggle.IsOn = !Game.StatsData.FxMute;
        MusicToggle.IsOn = !Game.StatsData.MusicMute;
        ShowTutorialToggle.IsOn = GameDesignSettings.Instance.ShowTutorial;
        SwipeControlToggle.IsOn = !Game.StatsData.TapControl;
    }

    private void Apply()
    {
        Game.StatsData.FxMute = !FxToggle.IsOn;
        Game.StatsData.MusicMute = !MusicToggle.IsOn;
        AudioManager.Instance.UpdateMuteState();

        Game.StatsData.TapControl = !SwipeControlToggle.IsOn;

        GameDesignSettings.Instance.ShowTutorial = ShowTutorialToggle.IsOn;
    }

    private void OnTogglePress(tk2dUIToggleButton toggle)
    {
        // Any toggle press rewrites all settings from all toggles, so the pressed toggle itself is
        // not needed.
        Apply();
    }

    private void OnRestorePurchases()
    {
        SingletonMono<IABManager>.Instance.RestorePurchases();
    }
}

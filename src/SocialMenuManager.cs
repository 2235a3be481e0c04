/*
 * Routes a social hub between its stats, profile, map and leaderboard sub-menus, opening each by
 * its SubMenu name as a string and showing or hiding the sub-menu objects as the base Menu reports
 * changes. Every public entry runs Init first, registering the service if needed and setting
 * itself as the Singleton instance. Exiting returns to the main menu.
 */
using UnityEngine;

public class SocialMenuManager : Menu
{
    public StatsMenu StatsMenu;
    public ProfileMenu ProfileMenu;
    public MapMenu MapMenu;
    public LeaderboardManager LeaderboardManager;

    private bool _signInScreen;

    public enum SubMenu
    {
        Hub,
        Stats,
        Profile,
        Map,
        Leaderboard
    }

    private void Init()
    {
        if (!SingletonMono<ServiceManager>.Instance.IsRegistered)
        {
            SingletonMono<ServiceManager>.Instance.Register();
        }

        Singleton<SocialMenuManager>.Instance = this;
    }

    public void ShowMenu()
    {
        Init();
        OpenHubMenu();
    }

    public void ShowSignInScreen()
    {
        Init();
        OpenHubMenu();
        // The flag is set after the hub opens and before the profile opens, so only the profile
        // change reads it.
        _signInScreen = true;
        OnProfileSelected();
    }

    public void ShowNetLeaderboard()
    {
        Init();
        OnNetLeaderboardSelected();
    }

    private void OpenHubMenu()
    {
        OpenMenu(SubMenu.Hub.ToString());
    }

    private void OnLeaderboardSelected()
    {
        // The leaderboard mode is set before OpenMenu so LeaderboardManager already has it when
        // OnMenuChanged calls Show.
        LeaderboardManager.NetLeaderboard = false;
        OpenMenu(SubMenu.Leaderboard.ToString());
    }

    private void OnNetLeaderboardSelected()
    {
        LeaderboardManager.NetLeaderboard = true;
        OpenMenu(SubMenu.Leaderboard.ToString());
    }

    private void OnStatsSelected()
    {
        OpenMenu(SubMenu.Stats.ToString());
    }

    [ContextMenu("OnProfileSelected")]
    private void OnProfileSelected()
    {
        OpenMenu(SubMenu.Profile.ToString());
    }

    private void OnMapSelected()
    {
        OpenMenu(SubMenu.Map.ToString());
    }

    public override void OnMenuToChange()
    {
        base.OnMenuToChange();

        if (CurrentMenu == SubMenu.Profile.ToString())
        {
            // The sign-in flag picks the login page once and is then cleared, so later profile
            // visits open the front page.
            ProfileMenu.Show(_signInScreen ? ProfileMenu.PageName.Login : ProfileMenu.PageName.FrontPage);
            _signInScreen = false;
        }
        else if (CurrentMenu == SubMenu.Map.ToString())
        {
            MapMenu.ShowHideMap(true);
        }

        // Leaving the map hides it and leaving the profile closes it, so each is shown only while
        // current.
        if (PreviousMenu == SubMenu.Map.ToString())
        {
            MapMenu.ShowHideMap(false);
        }
        else if (PreviousMenu == SubMenu.Profile.ToString())
        {
            ProfileMenu.Close();
        }
    }

    public override void OnMenuChanged()
    {
        base.OnMenuChanged();

        if (CurrentMenu == SubMenu.Stats.ToString())
        {
            StatsMenu.Show();
        }
        else if (CurrentMenu == SubMenu.Leaderboard.ToString())
        {
            LeaderboardManager.Show();
        }
    }

    public override void OnExit()
    {
        base.OnExit();

        Singleton<MainMenu>.Instance.OnMainMenu();
    }
}

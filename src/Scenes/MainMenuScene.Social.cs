using System;
using UnityEngine;

/// <summary>
/// The social screen: the SocialMenuManager with its sub-menus (Hub, Stats, Profile, Map, Leaderboard) and
/// back button.
/// </summary>
public static partial class MainMenuScene
{
    /// <summary>Map points shown at most (points past the design's map points are hidden).</summary>
    const int MapPointSlots = 10;

    static GameObject BuildSocialRoot(MainMenu menu, Transform parent)
    {
        var root = MenuScreen("SocialMenu", parent);
        var social = SceneKit.Node<SocialMenuManager>("Social", root.transform);
        Btn("SocialBackButton", social.transform, social, "BackToPrevious");

        var hub = MenuScreen("Hub", social.transform);
        Btn("StatsButton", hub.transform, social, "OnStatsSelected");
        Btn("LeaderboardButton", hub.transform, social, "OnLeaderboardSelected");
        Btn("NetLeaderboardButton", hub.transform, social, "OnNetLeaderboardSelected");
        Btn("ProfileButton", hub.transform, social, "OnProfileSelected");
        Btn("MapButton", hub.transform, social, "OnMapSelected");

        social.StatsMenu = BuildStats(MenuScreen("Stats", social.transform).transform);
        social.ProfileMenu = BuildProfile(MenuScreen("Profile", social.transform).transform);
        social.MapMenu = BuildMap(MenuScreen("Map", social.transform).transform);
        social.LeaderboardManager = BuildLeaderboard(MenuScreen("Leaderboard", social.transform).transform);
        return root;
    }

    /// <summary>The stats list: one row per GameStat, titled by the text "MenuStats.STAT".</summary>
    static StatsMenu BuildStats(Transform page)
    {
        var stats = SceneKit.Node<StatsMenu>("StatsMenu", page);
        stats.ScrollArea = Scroll("StatList", stats.transform, StatRowPrefab(), true);
        var kinds = (GameStat[])Enum.GetValues(typeof(GameStat));
        stats.GameStatDescriptions = new GameStatDescription[kinds.Length];
        for (var i = 0; i < kinds.Length; i++)
            stats.GameStatDescriptions[i] = new GameStatDescription { Title = "MenuStats." + kinds[i], StatType = kinds[i] };
        return stats;
    }

    /// <summary>The profile: the front page (name, account number, way to the login page) and the login page
    /// (user name and password fields, one under the other, sign-in button, failure message).</summary>
    static ProfileMenu BuildProfile(Transform page)
    {
        var profile = SceneKit.Node<ProfileMenu>("ProfileMenu", page);
        profile.FrontPage = SceneKit.Node("FrontPage", profile.transform, false);
        profile.NameText = SceneKit.Text("NameText", profile.FrontPage.transform);
        profile.AccountNumberText = SceneKit.Text("AccountNumberText", profile.FrontPage.transform);
        Btn("LoginPageButton", profile.FrontPage.transform, profile, "OnLoginPagePressed");

        profile.LoginPage = SceneKit.Node("LoginPage", profile.transform, false);
        profile.UserNameField = TextField("UserNameField", profile.LoginPage.transform);
        profile.PasswordField = TextField("PasswordField", profile.LoginPage.transform);
        profile.PasswordField.transform.localPosition = Vector3.down;
        profile.SignInFailedMessage = SceneKit.Sprite("SignInFailedMessage", profile.LoginPage.transform, "SignIn_Failed").gameObject;
        Btn("SignInButton", profile.LoginPage.transform, profile, "OnSignInPressed");
        return profile;
    }

    /// <summary>A text box: a press on its box activates it and opens the device keyboard.</summary>
    static TextMeshField TextField(string name, Transform parent)
    {
        var field = SceneKit.Node<TextMeshField>(name, parent);
        field.ViewCamera = _camera;
        field.TextMesh = SceneKit.Text("Text", field.transform);
        field.BackgroundSprite = SceneKit.Sprite("Background", field.transform, "TextField");
        field.TextIndicator = SceneKit.Sprite("TextIndicator", field.transform, "Caret").transform;
        var box = field.gameObject.AddComponent<BoxCollider>();
        box.size = new Vector3(4, 0.6f, 0.1f);
        field.TextBoxCollider = box;
        return field;
    }

    /// <summary>The map: a point per map point, its icon once reached, its distance label before.</summary>
    static MapMenu BuildMap(Transform page)
    {
        var map = SceneKit.Node<MapMenu>("MapMenu", page);
        map.MapRoot = SceneKit.Node("MapRoot", map.transform, false);
        map.Points = new PointInfo[MapPointSlots];
        for (var i = 0; i < MapPointSlots; i++)
        {
            var point = SceneKit.Node<PointInfo>("MapPoint" + (i + 1), map.MapRoot.transform);
            point.Transform = point.transform;
            point.PointIcon = SceneKit.Sprite("PointIcon", point.transform, "Map_Point");
            point.InfoRoot = SceneKit.Node("InfoRoot", point.transform);
            point.DistanceText = SceneKit.Text("DistanceText", point.InfoRoot.transform);
            map.Points[i] = point;
        }
        return map;
    }

    /// <summary>The leaderboards: the list, its loading screen, the player's own line (the online one
    /// through the text "MenuLeaderboard.NetWinLoose" with wins and losses), the single and online headers
    /// and the weekly/monthly/overall tabs.</summary>
    static LeaderboardManager BuildLeaderboard(Transform page)
    {
        var board = SceneKit.Node<LeaderboardManager>("LeaderboardManager", page);
        board.LeaderboardUI = SceneKit.Node("LeaderboardUI", board.transform);
        board.LeaderboardList = Scroll("LeaderboardList", board.LeaderboardUI.transform, LeaderboardRowPrefab(), true);
        board.LoadingScreen = SceneKit.Node("LeaderboardLoading", board.transform);
        SceneKit.Sprite("LoadingIcon", board.LoadingScreen.transform, "Loading");

        board.SelfInfoGroup = SceneKit.Node("SelfInfoGroup", board.transform);
        board.SelfRankText = SceneKit.Text("SelfRankText", board.SelfInfoGroup.transform);
        board.SelfScoreText = SceneKit.Text("SelfScoreText", board.SelfInfoGroup.transform);
        board.SelfLabelText = SceneKit.Text("SelfLabelText", board.SelfInfoGroup.transform);
        var netLabel = SceneKit.Text("NetSelfLabelText", board.SelfInfoGroup.transform).gameObject.AddComponent<Localizer>();
        netLabel.TextName = "MenuLeaderboard.NetWinLoose";
        board.NetSelfLabelText = netLabel;

        board.SingleLeaderboardUI = SceneKit.Sprite("SingleLeaderboardTitle", board.transform, "Leaderboard_Single").gameObject;
        board.NetLeaderboardUI = SceneKit.Sprite("NetLeaderboardTitle", board.transform, "Leaderboard_Net").gameObject;

        var tabs = SceneKit.Node<tk2dUIToggleButtonGroup>("PeriodTabs", board.transform);
        tabs.ToggleBtns = new[]
        {
            SceneKit.Toggle("WeeklyTab", tabs.transform, null, null, true),
            SceneKit.Toggle("MonthlyTab", tabs.transform, null, null, false),
            SceneKit.Toggle("OverallTab", tabs.transform, null, null, false)
        };
        tabs.sendMessageTarget = board.gameObject;
        tabs.SendMessageOnChangeMethodName = "OnToggle";
        board.ToggleGroup = tabs;
        return board;
    }
}

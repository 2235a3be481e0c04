/*
 * Drives the leaderboard screen for two sources, a single-player board and a net board, chosen by
 * NetLeaderboard. Show switches panels, shows the loading screen and asks ServiceManager to
 * refresh. If the data is already ready it is displayed at once; otherwise the LeaderboarUpdated
 * or NetLeaderboarUpdated event triggers the display later. The toggle group picks weekly, monthly
 * or overall at indexes 0, 1 and 2. Each selection handler sets _selfUserInfo from the matching
 * score slot before OnLeaderboardInfoFetched fills the self-info texts and the scroll list.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class LeaderboardManager : SingletonMono<LeaderboardManager>
{
    private const string LogPrefix = "LeadrboardManager :: ";

    public GameObject LeaderboardUI;
    public ScrollArea LeaderboardList;
    public GameObject LoadingScreen;

    /// <summary>
    /// Set to the list being displayed, just before the scroll area is initialised with its count.
    /// </summary>
    public List<UserInfo> CurrentLeaderboardUserInfos;

    /// <summary>
    /// The current player's entry for the shown period; OnLeaderboardInfoFetched reads it, so each
    /// selection handler sets it first.
    /// </summary>
    UserInfo _selfUserInfo;

    public GameObject SelfInfoGroup;
    public tk2dTextMesh SelfRankText;
    public tk2dTextMesh SelfScoreText;
    public tk2dTextMesh SelfLabelText;
    public Localizer NetSelfLabelText;

    public GameObject SingleLeaderboardUI;
    public GameObject NetLeaderboardUI;

    public tk2dUIToggleButtonGroup ToggleGroup;

    /// <summary>
    /// Keeps the first instance; a later duplicate leaves Instance unchanged.
    /// </summary>
    void Awake() {
        if (!HasInstance)
            Instance = this;
        else
            return;
    }

    void OnEnable() {
        // Removing each handler before adding it keeps it registered once, even when the object is
        // enabled repeatedly.
        ServiceManager.Instance.LeaderboarUpdated -= OnLeaderboardUpdated;
        ServiceManager.Instance.LeaderboarUpdated += OnLeaderboardUpdated;

        ServiceManager.Instance.NetLeaderboarUpdated -= OnNetLeaderboardUpdated;
        ServiceManager.Instance.NetLeaderboarUpdated += OnNetLeaderboardUpdated;
    }

    void OnDisable() {
        // Unsubscribes only while a ServiceManager instance exists.
        if (gameObject != null && ServiceManager.HasInstance) {
            ServiceManager.Instance.LeaderboarUpdated -= OnLeaderboardUpdated;
            ServiceManager.Instance.NetLeaderboarUpdated -= OnNetLeaderboardUpdated;
        }
    }

    void OnLeaderboardUpdated() {
        // Ignored while the net board is shown. Otherwise it moves the toggle to overall (index
        // 2), or rebuilds the overall view directly when that index is already selected.
        if (NetLeaderboard) {
            return;
        }

        if (ToggleGroup.SelectedIndex != 2) {
            ToggleGroup.SelectedIndex = 2;
        }
        else {
            OnOverallSelected();
        }

    }

    void OnNetLeaderboardUpdated() {
        // Net counterpart: ignored unless NetLeaderboard is set, then follows the same index 2
        // rule.
        if (!NetLeaderboard) {
            return;
        }

        if (ToggleGroup.SelectedIndex != 2) {
            ToggleGroup.SelectedIndex = 2;
        }
        else {
            OnNetOverallSelected();
        }
    }

    /// <summary>
    /// Chooses which source the show, toggle and update handlers use; it is read by Show, so set it
    /// first.
    /// </summary>
    public bool NetLeaderboard {
        get;
        set;
    }

    public void Show() {
        // Starts with the list, the self info and both self labels hidden and the loading screen
        // up; the selection handlers turn the right pieces back on.
        LeaderboardUI.SetActive(false);
        SelfInfoGroup.SetActive(false);
        LoadingScreen.SetActive(true);
        NetSelfLabelText.gameObject.SetActive(false);
        SelfLabelText.gameObject.SetActive(false);

        NetLeaderboardUI.SetActive(NetLeaderboard);
        SingleLeaderboardUI.SetActive(!NetLeaderboard);

        // A refresh is requested even when data is ready, so a later update event can redraw the
        // view.
        ServiceManager.Instance.UpdateLeaderboards();

        if (NetLeaderboard) {
            ShowNet();
            return;
        }

        // Displays at once only when data exists and no refresh is running; otherwise the update
        // event does the display.
        if (ServiceManager.Instance.LeaderboardDataReady && !ServiceManager.Instance.UpdatingLeaderboard) {
            OnLeaderboardUpdated();
        }
    }

    public void ShowNet() {
        // Uses the same ready-and-idle condition as the single board, but with the net flags.
        if (ServiceManager.Instance.NetLeaderboardDataReady && !ServiceManager.Instance.UpdatingNetLeaderboard) {
            OnNetLeaderboardUpdated();
        }
    }

    void OnToggle(tk2dUIToggleButtonGroup toggleGroup) {
        // Checks the ready flag of the data shown; the handlers check it again.
        if (!(NetLeaderboard ? ServiceManager.Instance.NetLeaderboardDataReady : ServiceManager.Instance.LeaderboardDataReady)) {
            return;
        }

        // Index 0 is weekly, 1 monthly and 2 overall; any other index does nothing.
        if (NetLeaderboard) {
            switch (toggleGroup.SelectedIndex) {
                case 0:
                OnNetWeaklySelected();
                break;
                case 1:
                OnNetMonthlySelected();
                break;
                case 2:
                OnNetOverallSelected();
                break;
            }
        }
        else {
            switch (toggleGroup.SelectedIndex) {
                case 0:
                OnWeaklySelected();
                break;
                case 1:
                OnMonthlySelected();
                break;
                case 2:
                OnOverallSelected();
                break;
            }
        }
    }

    /// <summary>
    /// Each selection handler first hides the list behind the loading screen. If the data is not
    /// ready, it requests a refresh and returns; with a null or empty board it also returns,
    /// leaving the loading screen showing.
    /// </summary>
    void OnWeaklySelected() {
        LeaderboardUI.SetActive(false);
        LoadingScreen.SetActive(true);

        if (!ServiceManager.Instance.LeaderboardDataReady) {
            ServiceManager.Instance.UpdateLeaderboards();
            return;
        }

        if (ServiceManager.Instance.WeeklyLeaderboard == null || ServiceManager.Instance.WeeklyLeaderboard.Count == 0) {
            return;
        }
        SelfInfoGroup.SetActive(true);
        SelfLabelText.gameObject.SetActive(true);

        // The UserScores slots follow the toggle order: 0 weekly, 1 monthly, 2 overall.
        _selfUserInfo = ServiceManager.Instance.UserScores[0];
        OnLeaderboardInfoFetched(ServiceManager.Instance.WeeklyLeaderboard);
    }

    /// <summary>
    /// Same steps as the weekly handler, with slot 1 and the monthly board.
    /// </summary>
    void OnMonthlySelected() {
        LeaderboardUI.SetActive(false);
        LoadingScreen.SetActive(true);

        if (!ServiceManager.Instance.LeaderboardDataReady) {
            ServiceManager.Instance.UpdateLeaderboards();
            return;
        }

        if (ServiceManager.Instance.MonthlyLeaderboard == null || ServiceManager.Instance.MonthlyLeaderboard.Count == 0) {
            return;
        }
        SelfInfoGroup.SetActive(true);
        SelfLabelText.gameObject.SetActive(true);
        _selfUserInfo = ServiceManager.Instance.UserScores[1];
        OnLeaderboardInfoFetched(ServiceManager.Instance.MonthlyLeaderboard);
    }

    /// <summary>
    /// Same steps, with slot 2 and the overall board.
    /// </summary>
    void OnOverallSelected() {
        LeaderboardUI.SetActive(false);
        LoadingScreen.SetActive(true);

        if (!ServiceManager.Instance.LeaderboardDataReady) {
            ServiceManager.Instance.UpdateLeaderboards();
            return;
        }

        if (ServiceManager.Instance.OverallLeaderboard == null || ServiceManager.Instance.OverallLeaderboard.Count == 0) {
            return;
        }
        SelfInfoGroup.SetActive(true);
        SelfLabelText.gameObject.SetActive(true);
        _selfUserInfo = ServiceManager.Instance.UserScores[2];
        OnLeaderboardInfoFetched(ServiceManager.Instance.OverallLeaderboard);
    }


    /// <summary>
    /// The net handlers mirror the single ones, but they refresh with UpdateNetLeaderboard, read
    /// MyNetScores in the same slot order and show NetSelfLabelText.
    /// </summary>
    void OnNetWeaklySelected() {
        LeaderboardUI.SetActive(false);
        LoadingScreen.SetActive(true);

        if (!ServiceManager.Instance.NetLeaderboardDataReady) {
            ServiceManager.Instance.UpdateNetLeaderboard();
            return;
        }

        if (ServiceManager.Instance.NetWeeklyLeaderboard == null || ServiceManager.Instance.NetWeeklyLeaderboard.Count == 0) {
            return;
        }
        SelfInfoGroup.SetActive(true);
        NetSelfLabelText.gameObject.SetActive(true);

        _selfUserInfo = ServiceManager.Instance.MyNetScores[0];
        OnLeaderboardInfoFetched(ServiceManager.Instance.NetWeeklyLeaderboard);
    }

    void OnNetMonthlySelected() {
        LeaderboardUI.SetActive(false);
        LoadingScreen.SetActive(true);

        if (!ServiceManager.Instance.NetLeaderboardDataReady) {
            ServiceManager.Instance.UpdateNetLeaderboard();
            return;
        }

        if (ServiceManager.Instance.NetMonthlyLeaderboard == null || ServiceManager.Instance.NetMonthlyLeaderboard.Count == 0) {
            return;
        }
        SelfInfoGroup.SetActive(true);
        NetSelfLabelText.gameObject.SetActive(true);
        _selfUserInfo = ServiceManager.Instance.MyNetScores[1];
        OnLeaderboardInfoFetched(ServiceManager.Instance.NetMonthlyLeaderboard);
    }

    void OnNetOverallSelected() {
        LeaderboardUI.SetActive(false);
        LoadingScreen.SetActive(true);

        if (!ServiceManager.Instance.NetLeaderboardDataReady) {
            ServiceManager.Instance.UpdateNetLeaderboard();
            return;
        }

        if (ServiceManager.Instance.NetOverallLeaderboard == null || ServiceManager.Instance.NetOverallLeaderboard.Count == 0) {
            return;
        }
        SelfInfoGroup.SetActive(true);
        NetSelfLabelText.gameObject.SetActive(true);

        _selfUserInfo = ServiceManager.Instance.MyNetScores[2];
        OnLeaderboardInfoFetched(ServiceManager.Instance.NetOverallLeaderboard);
    }

    /// <summary>
    /// Needs _selfUserInfo to be set for the same period before the call.
    /// </summary>
    void OnLeaderboardInfoFetched(List<UserInfo> userInfos) {
        CurrentLeaderboardUserInfos = userInfos;

        // A rank of 0 or below shows "-", while rank 7 shows "7".
        Utility.SetText(SelfRankText, _selfUserInfo.Rank > 0 ? _selfUserInfo.Rank.ToString() : "-", true);
        Utility.SetText(SelfScoreText, _selfUserInfo.Record, true);

        // The net label is filled with the player's win and loss counts; the single label shows
        // the name of the car at Game.StatsData.CarIndex.
        if (NetLeaderboard) {
            NetSelfLabelText.SetParametes(_selfUserInfo.NetWinCount, _selfUserInfo.NetLooseCount);
        }
        else {
            Utility.SetText(SelfLabelText, GameDesignSettings.Instance.CarData.CarProductTable[Game.StatsData.CarIndex].Name, true);
        }

        // The list becomes visible only after the texts are filled; it is then built for the full
        // board count and scrolled to the first entry.
        LeaderboardUI.SetActive(true);
        LoadingScreen.SetActive(false);


        LeaderboardList.Init(userInfos.Count, true);
        LeaderboardList.CenterItem(0);
    }
}

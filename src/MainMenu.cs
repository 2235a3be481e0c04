/*
 * Drives the front-end menu scene: it switches between menu screens, moves the shared HUD and car
 * display between a main layout and an option layout, and keeps the cash, gem, level and energy
 * readouts current. Every screen change goes through OpenMenu, which records the previous and
 * current MenuName, fades the matching root objects and then calls OnMenuChange to close the old
 * screen and set up the new one. Start picks at most one entry screen from GameManager and
 * GlobalSettings flags, clearing the one-shot flags it uses, and subscribes to billing, Eshantion
 * and Messaging events that OnDestroy partly removes. Eshantion rewards are credited either
 * directly or through an IABManager purchase, both ending in OnEshantionPurchased.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Holoville.HOTween;
using UnityEngine;

public class MainMenu : SingletonMono<MainMenu>
{
    /// <summary>
    /// Each value's ToString() is matched against GameObject names in MenuRoots, so renaming a
    /// value also requires renaming its root object, or OpenMenu finds nothing to fade.
    /// </summary>
    public enum MenuName
    {
        MainMenu,
        OptionMenu,
        GarageMenu,
        QuestMenu,
        StoreMenu,
        SocialMenu,
        ModeSelection,
        Empty,
        Setting,
        Music,
        Info,
        GiftMenu,
        FanItem,
        ForceQuit,
        SpecialAd,
        MatchMake,
        EnergyShop,
        Eshantion
    }

    /// <summary>
    /// A HUD element that is tweened between two anchor transforms: GUIMainTfm for the main layout
    /// and GUILedTfm for every other screen.
    /// </summary>
    [Serializable]
    public class MultiPositionGUIElement
    {
        public Transform GUIElement;
        public Transform GUIMainTfm;
        public Transform GUILedTfm;
    }

    public GameDesignSettings DesignSettings;

    /// <summary>
    /// Both start at MainMenu, the enum's zero value, so the first OpenMenu(MainMenu) from Start
    /// sees no change and fades nothing.
    /// </summary>
    private MenuName _currentMenu;
    /// <summary>
    /// Holds only one step of history: OpenMenu overwrites it on each call, so pressing back twice
    /// returns to the screen just left instead of going further back.
    /// </summary>
    private MenuName _previousMenu;

    public GameObject[] MenuRoots;
    public MissionScreen QuestMenuScreen;
    public SettingMenu SettingMenu;
    public InfoMenu InfoMenu;
    public GiftMenu GiftMenu;
    public SpecialAdScreen SpecialAdScreen;
    public EnergyShopMenu EnergyShopMenu;
    public MatchMakeMenu MatchMakeMenu;
    public ModeSelectionMenu ModeSelectionMenu;
    public float Duration = .3f;
    public float MenuTransitionDuration = 1f;
    public GameObject FirstScreen;
    public GameObject FanItemButton;

    public tk2dTextMesh CashInfoText;
    public ProgressBar LevelProgreeBar;
    public tk2dTextMesh LeveInfoText;
    public tk2dTextMesh GoldInfoText;

    public tk2dSprite EnergyInfoSprite;

    public tk2dSprite CarOutlineSprite;
    public Transform CarInfoGroup;
    public Transform CarRenderMainPos;
    public Transform CarRenderGaragePos;

    public MonoBehaviour[] CarInfoObjects;

    public MultiPositionGUIElement[] InfoHudPositions;
    public MultiPositionGUIElement[] CarInfoHudPositions;

    private bool _firstTimePlay;
    private bool _signInPage;
    private bool _netLeaderboard;

    private float _fxVolume;
    /// <summary>
    /// World-space Y targets for MenuRoot: OnOptionButtonPressed tweens it to OptionMenusYPos and
    /// ShowMainLayout to MainMenusYPos.
    /// </summary>
    public float OptionMenusYPos = -9.36f;
    public float MainMenusYPos = -1.1f;
    public Animation FanItemAnimation;
    public Animation GiftBoxAnimation;
    public Transform MenuRoot;
    /// <summary>
    /// Scales MenuTransitionDuration for the car and HUD tweens; with the defaults they take 1 *
    /// 0.7 = 0.7 s, while MenuRoot takes the full 1 s.
    /// </summary>
    private float _transitionDurationMultiplier = .7f;
    private Tweener _carOutileTweener;

    public EnergyGUI EnergyGUI;
    public GameObject VideoEnergyIcon;
    public GameObject EshantionCoinUI;
    public GameObject EshantionGemUI;
    public GiftDaily EshantionMenu;
    public tk2dTextMesh EshantionAmountText;

    /// <summary>
    /// Set only when a purchase is started from the Eshantion button, so OnEshantionPurchased opens
    /// the Eshantion menu for that path and not for direct grants.
    /// </summary>
    private bool _eshantionButtonWasPressed;

    private void Awake()
    {
        // Messaging is reset here, before Start registers this menu's handlers, so handlers left
        // from an earlier scene are cleared first.
        Messaging.Reset();
        if (!HasInstance)
        {
            Instance = this;
        }
        // The same object is stored in both the SingletonMono and Singleton registries, and
        // MatchMakeMenu is registered from the inspector field, so other code can reach either one
        // by either access path.
        Singleton<MainMenu>.Instance = this;
        SingletonMono<MatchMakeMenu>.Instance = MatchMakeMenu;
    }

    private void Start()
    {
        Game.SaveUtility.WriteToDiskImmediatly = true;

        SingletonMono<GameManager>.Instance.MusicSource.volume = 0.5f;
        SingletonMono<GameManager>.Instance.HideBanner();
        // True only on the first session before any run has been played; it shows FirstScreen and
        // makes mode selection jump straight to endless mode once.
        _firstTimePlay = Game.StatsData.SessionCount == 1 && Game.StatsData.PlayCount == 0;
        if (_firstTimePlay)
        {
            FirstScreen.SetActive(true);
        }
        Shader.SetGlobalVector("_QOffset", new Vector4(0, 0, 0, 0));
        SingletonMono<GameManager>.Instance.MusicSource.volume = SingletonMono<GameManager>.Instance.MusicStartVolume;
        Singleton<MusicVisualizer>.Instance.ShowMenu();
        // Runs before the HUD updates so the layout and car outline are already placed at their
        // main-menu positions when the values are filled in.
        ShowCarInfoOnMain();
        UpdateStatsInfoHud();
        UpdateGiftButton();
        UpdateVideoEnergyIcon();
        UpdateFanItemButton();

        // Each handler is removed before it is added, so running Start again against a long-lived
        // manager cannot attach the same handler twice.
        Singleton<IABManager>.Instance.BillingOperationClosed -= OnBillingOperationClosed;
        Singleton<IABManager>.Instance.BillingOperationClosed += OnBillingOperationClosed;

        SingletonMono<IABManager>.Instance.UnknownSkuPurchased -= OnEshantionPurchased;
        SingletonMono<IABManager>.Instance.UnknownSkuPurchased += OnEshantionPurchased;

        EnergyGUI.Init(Game.StatsData.EnergySize, Game.StatsData.Energy);

        LoadingScreen.HideScreen();

        Messaging.Game.Register(EventGame.EnergyChange, UpdateEnergyUI);
        Messaging.Game.Register(EventGame.XPChange, UpdateLevelProgressBar);
        Messaging.Game.Register(EventGame.LevelChange, UpdateLevelProgressBar);

        // Only the first matching branch runs. Each GameManager flag that is used is cleared at
        // once, so the chosen start screen opens only on this load.
        if (SingletonMono<GameManager>.Instance.ShowForceQuitScreen)
        {
            OnForceQuitScreen();
        }
        else if (SingletonMono<GlobalSettings>.Instance.HasSpecialAd && SingletonMono<GlobalSettings>.Instance.SpecialAdImage != null && SingletonMono<GlobalSettings>.Instance.SpecialAdInfo.Code > Game.StatsData.SpecialAdSeenCode)
        {
            OnSpecialAdScreen();
        }
        else if (SingletonMono<GameManager>.Instance.NewNetGame)
        {
            SingletonMono<GameManager>.Instance.NewNetGame = false;
            ModeSelectionMenu.OnNetModeSelected();
        }
        else if (SingletonMono<GameManager>.Instance.LoadLeaderboardAtStart)
        {
            SingletonMono<GameManager>.Instance.LoadLeaderboardAtStart = false;
            ShowNetLeaderboard();
        }
        else if (SingletonMono<GameManager>.Instance.LoadGarageAtStart)
        {
            SingletonMono<GameManager>.Instance.LoadGarageAtStart = false;
            OnGarageSelected();
        }
        else if (SingletonMono<GameManager>.Instance.LoadUpgradeMenuAtStart)
        {
            SingletonMono<GameManager>.Instance.LoadUpgradeMenuAtStart = false;
            OnUpgradeStoreMenuSelected();
        }
        SingletonMono<ServiceManager>.Instance.BackupSaveData();
        CheckEshantion();
        SingletonMono<Eshantion>.Instance.EshantionAvailable -= CheckEshantion;
        SingletonMono<Eshantion>.Instance.EshantionAvailable += CheckEshantion;
    }

    public void OnOldUserEnter()
    {
        FirstScreen.SetActive(false);
        // One-shot flag read in OnMenuChange to choose the sign-in screen and then cleared there;
        // _netLeaderboard below works the same way.
        _signInPage = true;
        OnSocialSelected();
    }

    public void ShowNetLeaderboard()
    {
        _netLeaderboard = true;
        OnSocialSelected();
    }

    private void UpdateFanItemButton()
    {
        // Visible only after more than seven runs (PlayCount 8 or more), before the fan item has
        // been bought, and while no Eshantion is available.
        FanItemButton.SetActive(Game.StatsData.PlayCount > 7 && !Game.StatsData.FanItemPurchased && !SingletonMono<Eshantion>.Instance.Available);
    }

    private void UpdateVideoEnergyIcon()
    {
        VideoEnergyIcon.SetActive(SingletonMono<GameManager>.Instance.VideoEnergyAvailable());
    }

    private void OnGameModeSelected(GameMode gameMode)
    {
        DesignSettings.GameMode = gameMode;
        if (gameMode == GameMode.Endless)
        {
            ChunkManager.SelectEndlessChunk();
        }
    }

    private void OnDestroy()
    {
        // HasInstance is checked so that a manager already torn down is not touched or recreated
        // during scene unload.
        if (SingletonMono<IABManager>.HasInstance)
        {
            SingletonMono<IABManager>.Instance.BillingOperationClosed -= OnBillingOperationClosed;
        }
        Messaging.Game.UnRegister(EventGame.EnergyChange, UpdateEnergyUI);
        Messaging.Game.UnRegister(EventGame.XPChange, UpdateLevelProgressBar);
        Messaging.Game.UnRegister(EventGame.LevelChange, UpdateLevelProgressBar);
        
        if (SingletonMono<Eshantion>.HasInstance)
        {
            SingletonMono<Eshantion>.Instance.EshantionAvailable -= CheckEshantion;
        }
    }

    private void OnBillingOperationClosed()
    {
        UpdateStatsInfoHud();
        UpdateFanItemButton();
    }

    public void OnStartSelected()
    {
        // Starting is blocked while a forced update is pending; otherwise stats are saved before
        // the engine start and the scene load begin.
        if (Game.StatsData.ForceUpdate) return;

        Game.SaveUtility.SaveToDisk(false);
        SingletonMono<GameManager>.Instance.OnStartEngine();
        StartCoroutine(WaitAndStart(2.7f));
    }

    private void OnEnergyButtonsPress()
    {
        OnEnergyShopSelected();
    }
    private void OnModeSelectionSelected()
    {
        // The first-time shortcut is consumed here, so later presses open the normal mode
        // selection screen.
        if (_firstTimePlay)
        {
            _firstTimePlay = false;
            ModeSelectionMenu.OnEndlessModeSelected();
        }
        else
        {
            OpenMenu(MenuName.ModeSelection);
        }

    }

    private IEnumerator WaitAndStart(float duration)
    {
        // Switches to the Empty menu to clear the current screen and move the layout away, then
        // the loading screen takes over with the transition duration as its fade.
        OnEmptyOptionSelected();
        LoadingScreen.ShowScreen("MainScene", 1f, MenuTransitionDuration);
        yield return null;
    }

    /// <summary>
    /// Builds a closed loop of points spaced about as far apart as the shortest edge, where the
    /// edge from the last point back to the first also counts. For example, edges of length 2 and 5
    /// give minDistance 2; the 5-long edge gets floor(5/2) = 2 parts of 2.5 each, so one midpoint
    /// is added before its end point. The list starts and ends with path[0].
    /// </summary>
    private List<Vector3> UniformPathNodes(Vector3[] path) //Not that uniform ;)
    {
        List<Vector3> uniformNodes = new List<Vector3>();
        float minDistance = Mathf.Sqrt(path.Select((v, i) => Vector3.SqrMagnitude(v - path[(i + 1) % path.Length])).Min());
        uniformNodes.Add(path[0]);
        for (int i = 0; i < path.Length; ++i)
        {
            Vector3 startPoint = path[i];
            Vector3 endPoint = path[(i + 1) % path.Length];
            Vector3 differnce = endPoint - startPoint;
            float distance = differnce.magnitude;
            differnce = differnce / distance;
            int pointCount = Mathf.FloorToInt(distance / minDistance);
            float segmentDistance = distance / pointCount;
            for (int j = 1; j < pointCount; ++j)
            {
                uniformNodes.Add(startPoint + differnce * segmentDistance * j);
            }
            uniformNodes.Add(endPoint);
        }
        return uniformNodes;
    }

    public void OnMainMenu()
    {
        OpenMenu(MenuName.MainMenu);
    }

    private void UpdateGiftButton()
    {
        // The gift box plays one of two named clips on the GiftBoxAnimation component, chosen by
        // whether GiftMenu reports any gift.
        if (GiftMenu.HasAnyGift())
        {
            GiftBoxAnimation.Play("gift_available");
        }
        else
        {
            GiftBoxAnimation.Play("gift_not_available");
        }
    }

    private void OnMainMenuInfo()
    {
        // The layout is set explicitly here, and OnMenuChange runs ShowMainLayout again for
        // MainMenu; repeating the tweens aims at the same targets.
        ShowMainLayout();
        OpenMenu(MenuName.MainMenu);
    }

    private void OnOptionSelected()
    {
        OpenMenu(MenuName.OptionMenu);
    }

    private void OnQuestMenuSelected()
    {
        OpenMenu(MenuName.QuestMenu);
        // OnOptionButtonPressed reads _currentMenu, so in these handlers it must run after
        // OpenMenu or the car outline and info group are shown or hidden for the wrong screen.
        OnOptionButtonPressed();
    }

    private void OnInfoMenuSelected()
    {
        OpenMenu(MenuName.Info);
        InfoMenu.Show();
        OnOptionButtonPressed();
    }

    private void OnItemStoreMenuSelected()
    {
        // The store is not opened at all when this GameManager install check returns true; the
        // gold and upgrade store entries use the same check.
        if (GameManager.IsLuckyPatcherInstalled())
        {
            return;
        }
        OpenMenu(MenuName.StoreMenu);
        StoreMenu.Instance.ShowStorePage(StoreMenu.Page.Fuel);
        OnOptionButtonPressed();
    }

    public void OnMusicStoreMenuSelected()
    {
        OpenMenu(MenuName.Music);
        MusicStore.Instance.Show();
        OnOptionButtonPressed();
    }

    public void OnGoldStoreMenuSelected()
    {
        if (GameManager.IsLuckyPatcherInstalled())
        {
            return;
        }
        OpenMenu(MenuName.StoreMenu);
        StoreMenu.Instance.ShowStorePage(StoreMenu.Page.Switch);
        OnOptionButtonPressed();
    }

    public void OnUpgradeStoreMenuSelected()
    {
        if (GameManager.IsLuckyPatcherInstalled())
        {
            return;
        }
        OpenMenu(MenuName.StoreMenu);
        StoreMenu.Instance.ShowStorePage(StoreMenu.Page.Upgrade);
        OnOptionButtonPressed();
    }

    private void OnEmptyOptionSelected()
    {
        OpenMenu(MenuName.Empty);
        OnOptionButtonPressed();
    }

    private void OnSettingSelected()
    {
        OpenMenu(MenuName.Setting);
    }

    private void OnForceQuitScreen()
    {
        OpenMenu(MenuName.ForceQuit);
        // The HUD readouts are hidden behind this screen; the SpecialAd path turns them back on in
        // OnMenuChange when that screen is left.
        foreach (MultiPositionGUIElement multiPositionGUIElement in InfoHudPositions)
        {
            multiPositionGUIElement.GUIElement.gameObject.SetActive(false);
        }
    }

    private void OnSpecialAdScreen()
    {
        SpecialAdScreen.Show();
        OpenMenu(MenuName.SpecialAd);
        foreach (MultiPositionGUIElement multiPositionGUIElement in InfoHudPositions)
        {
            multiPositionGUIElement.GUIElement.gameObject.SetActive(false);
        }
    }

    public void OnGarageSelected()
    {
        OpenMenu(MenuName.GarageMenu);
    }

    public void OnMatchMakeSelected()
    {
        SingletonMono<MatchMakeMenu>.Instance.ShowMenu();
        OpenMenu(MenuName.MatchMake);
    }

    private void OnSocialSelected()
    {
        OpenMenu(MenuName.SocialMenu);
    }

    private void OnGiftMenuSelected()
    {
        OpenMenu(MenuName.GiftMenu);
    }

    private void OnFanItemMenuSelected()
    {
        OpenMenu(MenuName.FanItem);
    }

    private void OnEshantionMenuSelected()
    {
        OpenMenu(MenuName.Eshantion);
    }
	
	public void OnEnergyShopSelected()
    {
        OpenMenu(MenuName.EnergyShop);
    }

    private void OnExitSelected()
    {
        Application.Quit();
    }

    public void OnBackButtonPressed()
    {
        // The music screen always goes back to the main menu, and so does any screen reached from
        // the store, so back never reopens the store.
        if (_currentMenu == MenuName.Music)
        {
            _previousMenu = MenuName.MainMenu;
        }
        if (_previousMenu == MenuName.StoreMenu)
        {
            _previousMenu = MenuName.MainMenu;
        }
        // A match search still running is cancelled before leaving mode selection.
        if (_currentMenu == MenuName.ModeSelection && SingletonMono<MultiplayerManager>.Instance.MatchMaking)
        {
            SingletonMono<MultiplayerManager>.Instance.CancelMatchMake();
        }
        OpenMenu(_previousMenu);
    }

    /// <summary>
    /// Records the switch, then hides the car outline and music visualizer when leaving the
    /// Main/Garage pair for any other screen. The HUD moves to the other layout only when MainMenu
    /// is on one side of the switch. For example, Main to Store hides the outline and moves the HUD
    /// to the GUILedTfm anchors, while Store to Garage moves nothing.
    /// </summary>
    private void OpenMenu(MenuName menuName)
    {
        _previousMenu = _currentMenu;
        _currentMenu = menuName;
        if (_previousMenu == MenuName.MainMenu || _previousMenu == MenuName.GarageMenu)
        {
            if (_currentMenu != MenuName.MainMenu && _currentMenu != MenuName.GarageMenu)
            {
                FadeOutInCarOutlineSprite(true);
                Singleton<MusicVisualizer>.Instance.HideMenu();
            }
        }
        if (_currentMenu != _previousMenu)
        {
            if (_currentMenu == MenuName.MainMenu || _previousMenu == MenuName.MainMenu)
            {
                UpdateGUILayout(_currentMenu != MenuName.MainMenu);
            }
        }
        GameObject currentMenu = null;
        GameObject previousMenu = null;
        foreach (var menu in MenuRoots)
        {                    
            // The else-if means a root matching the current menu is never taken as the previous
            // one, so re-opening the same menu fades nothing.
            if (menu.name == _currentMenu.ToString())
            {
                currentMenu = menu;
            }
            else if (menu.name == _previousMenu.ToString())
            {
                previousMenu = menu;
            }
        }
        if (_previousMenu != _currentMenu)
        {
            if (previousMenu != null)
            {
                Utility.FadeGUIElements(previousMenu, true, 0.3f);
            }

            if (currentMenu != null)
            {
                // The new screen fades in after a 0.3 s delay, which matches the 0.3 s fade-out of
                // the old one, so the two do not overlap.
                Utility.FadeGUIElements(currentMenu, false, 0.3f, 0.3f);
            }
        }
        OnMenuChange();
    }

    private void OnMenuChange()
    {
        // Tear-down of the screen being left runs before set-up of the new one; leaving SpecialAd
        // turns the HUD readouts back on.
        switch (_previousMenu)
        {
            case MenuName.GarageMenu:
                Singleton<GarageMenu>.Instance.ShowHideMenu(false);
                break;
            case MenuName.StoreMenu:
                Singleton<StoreMenu>.Instance.CloseMenu();
                break;
            case MenuName.Setting:
                SettingMenu.OnCloseMenu();
                break;

            case MenuName.SpecialAd:
                foreach (MultiPositionGUIElement multiPositionGUIElement in InfoHudPositions)
                {
                    multiPositionGUIElement.GUIElement.gameObject.SetActive(true);
                }
                break;
        }
        switch (_currentMenu)
        {
            case MenuName.MainMenu:
                // Re-entering the main menu refreshes every item whose state can change while
                // away: Eshantion icons, fan item, video energy icon and gift box.
                foreach (MultiPositionGUIElement multiPositionGUIElement in InfoHudPositions)
                {
                    multiPositionGUIElement.GUIElement.gameObject.SetActive(true);
                }
                Singleton<MusicVisualizer>.Instance.ShowMenu();
                ShowMainLayout();
                FadeOutInCarOutlineSprite(false);
                CheckEshantion();
                UpdateFanItemButton();
                UpdateVideoEnergyIcon();
                FanItemAnimation.Play();
                UpdateGiftButton();
                break;
            case MenuName.GarageMenu:
                Singleton<GarageMenu>.Instance.ShowHideMenu(true);
                OnOptionButtonPressed();
                break;
            case MenuName.SocialMenu:
                if (_signInPage)
                {
                    Singleton<SocialMenuManager>.Instance.ShowSignInScreen();
                }
                else if (_netLeaderboard)
                {
                    Singleton<SocialMenuManager>.Instance.ShowNetLeaderboard();
                }
                else
                {
                    Singleton<SocialMenuManager>.Instance.ShowMenu();
                }
                _signInPage = false;
                _netLeaderboard = false;
                OnOptionButtonPressed();
                break;
            case MenuName.ModeSelection:
                Singleton<ModeSelectionMenu>.Instance.OnEnter();
                OnOptionButtonPressed();
                break;
            case MenuName.MatchMake:
                // Match making only moves to the option layout when opened from the main menu;
                // from other screens the layout is already there.
                if (_previousMenu == MenuName.MainMenu)
                {
                    OnOptionButtonPressed();
                }
                break;
            case MenuName.QuestMenu:
                QuestMenuScreen.ShowAndUpdate();
                break;
            case MenuName.Setting:
                OnOptionButtonPressed();
                SettingMenu.OnOpenMenu();
                break;
            case MenuName.GiftMenu:
                OnOptionButtonPressed();
                GiftMenu.Show();
                break;
            case MenuName.FanItem:
            case MenuName.ForceQuit:
                OnOptionButtonPressed();
                break;
            case MenuName.Eshantion:
                OnOptionButtonPressed();
                EshantionMenu.GiveEshantion();
                break;
            case MenuName.SpecialAd:
                SpecialAdScreen.Show();
                OnOptionButtonPressed();
                break;
			case MenuName.EnergyShop:
                EnergyShopMenu.Init();
                OnOptionButtonPressed();
                break;
        }
    }

    private void ShowCarInfoOnMain()
    {
        OnMainMenuInfo();
        // The outline starts fully transparent and fades to white over Duration, in time with the
        // layout tweens started by OnMainMenuInfo.
        CarOutlineSprite.color = Color.clear;
        CarOutlineSprite.gameObject.SetActive(true);
        HOTween.To(CarOutlineSprite, Duration, new TweenParms().Prop("color", Color.white));
    }

    private void FadeOutInCarOutlineSprite(bool fadeOut)
    {
        if (fadeOut)
        {
            CarOutlineSprite.gameObject.SetActive(false);
        }
        else
        {
            // The colour is reset to clear only when the car info group is hidden, so an outline
            // that is already visible is not flashed out before fading back in.
            if (!CarInfoGroup.gameObject.activeInHierarchy)
            {
                CarOutlineSprite.color = Color.clear;
            }
            CarOutlineSprite.gameObject.SetActive(true);
            _carOutileTweener = HOTween.To(CarOutlineSprite, Duration, new TweenParms().Prop("color", Color.white));
        }
    }

    /// <summary>
    /// Shows the car info group and tweens MenuRoot, the car group and the outline scale back to
    /// their main-menu targets; OnOptionButtonPressed tweens the same objects to the option
    /// targets.
    /// </summary>
    private void ShowMainLayout()
    {
        CarInfoGroup.gameObject.SetActive(true);
        HOTween.To(MenuRoot, MenuTransitionDuration, new TweenParms().Prop("position", Vector3.up * MainMenusYPos).Ease(EaseType.EaseOutQuint));
        HOTween.To(CarInfoGroup, MenuTransitionDuration * _transitionDurationMultiplier, new TweenParms().Prop("localPosition", CarRenderMainPos.localPosition).Ease(EaseType.EaseOutCubic));
        HOTween.To(CarOutlineSprite.transform, MenuTransitionDuration, new TweenParms().Prop("localScale", Vector3.one).Ease(EaseType.EaseOutCubic));
    }

    private void OnOptionButtonPressed()
    {
        HOTween.To(MenuRoot, MenuTransitionDuration, new TweenParms().Prop("position", Vector3.up * OptionMenusYPos).Ease(EaseType.EaseOutQuint));
        HOTween.To(CarInfoGroup, MenuTransitionDuration * _transitionDurationMultiplier, new TweenParms().Prop("localPosition", CarRenderGaragePos.localPosition).Ease(EaseType.EaseOutCubic));
        // The outline is scaled to 1.3 here and back to 1 by ShowMainLayout.
        HOTween.To(CarOutlineSprite.transform, MenuTransitionDuration, new TweenParms().Prop("localScale", Vector3.one * 1.3f).Ease(EaseType.EaseOutCubic));
        // Only the main and garage screens keep the car outline and car info group visible; every
        // other screen hides both.
        var fadeCarBox = _currentMenu != MenuName.MainMenu && _currentMenu != MenuName.GarageMenu;
        FadeOutInCarOutlineSprite(fadeCarBox);
        CarInfoGroup.gameObject.SetActive(!fadeCarBox);
    }

    public void UpdateStatsInfoHud()
    {
        Utility.SetText(LeveInfoText, Game.StatsData.Level, true);
        UpdateLevelProgressBar();
        Utility.SetText(CashInfoText, Game.StatsData.Cash, true);
        Utility.SetText(GoldInfoText, Game.StatsData.Gem, true);
        UpdateEnergyUI();
    }

    /// <summary>
    /// Also registered for the XP and level change events, so it redraws the level number as well
    /// as the bar.
    /// </summary>
    private void UpdateLevelProgressBar()
    {
        LevelProgreeBar.ProgressNormalized = Game.GetCurrentLevelProgress();
        Utility.SetText(LeveInfoText, Game.StatsData.Level, true);
    }

    private void UpdateGUILayout(bool inLed)
    {
        foreach (var infoHudPosition in InfoHudPositions)
        {
            // Moves each HUD element to its GUILedTfm anchor when inLed is true and to its
            // GUIMainTfm anchor otherwise, both with the same cubic ease.
            HOTween.To(infoHudPosition.GUIElement, MenuTransitionDuration * _transitionDurationMultiplier,
                new TweenParms().Prop("localPosition", (inLed ? infoHudPosition.GUILedTfm.localPosition : infoHudPosition.GUIMainTfm.localPosition))
                    .Ease(inLed ? EaseType.EaseOutCubic : EaseType.EaseOutCubic)
                );
        }
        foreach (var infoHudPosition in CarInfoHudPositions)
        {
            HOTween.To(infoHudPosition.GUIElement, MenuTransitionDuration * _transitionDurationMultiplier,
                new TweenParms().Prop("localPosition", (inLed ? infoHudPosition.GUILedTfm.localPosition : infoHudPosition.GUIMainTfm.localPosition))
                    .Ease(EaseType.EaseOutCubic)
                );
        }
    }

    private void UpdateEnergyUI()
    {
        EnergyGUI.Init(Game.StatsData.EnergySize, Game.StatsData.Energy);
    }

    public void DeleteSave()
    {
        Game.DeleteSave();
    }

    private void Update()
    {
        // Escape on the main menu quits the application; on any other screen it acts as the back
        // button.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (_currentMenu == MenuName.MainMenu)
            {
                Application.Quit();
            }
            else
            {
                // On the match making screen a running search is cancelled before going back,
                // since OnBackButtonPressed itself cancels only on mode selection.
                if( _currentMenu == MenuName.MatchMake && SingletonMono<MultiplayerManager>.Instance.MatchMaking)
                {
                    SingletonMono<MultiplayerManager>.Instance.CancelMatchMake();
                    SingletonMono<MainMenu>.Instance.OnBackButtonPressed();
                    return;
                }
                OnBackButtonPressed();
            }
        }
    }

    private void CheckEshantion()
    {
        // When an Eshantion is available its package info is stored under its SKU, if it has one,
        // and saved. The coin or gem icon is then shown by CoinType, but only if its Code has not
        // been received yet.
        if (SingletonMono<Eshantion>.Instance.Available)
        {
            var eshantionInfo = SingletonMono<Eshantion>.Instance.PackageInfo;
            if (!String.IsNullOrEmpty(eshantionInfo.ProductSku))
            {
                Game.StatsData.EshantionsSkuInfoTable[SingletonMono<Eshantion>.Instance.PackageInfo.ProductSku] = SingletonMono<Eshantion>.Instance.PackageInfo;
            }
            Game.SaveUtility.SaveToDisk(false);
            if (!Game.StatsData.EshantionsReceivedTable.ContainsKey(eshantionInfo.Code))
            {
                EshantionCoinUI.SetActive(eshantionInfo.CoinType);
                EshantionGemUI.SetActive(!eshantionInfo.CoinType);
            }
        }
        else
        {
            EshantionCoinUI.SetActive(false);
            EshantionGemUI.SetActive(false); 
            EshantionAmountText.gameObject.SetActive(false);
        }
        UpdateFanItemButton();
    }

    private void OnEshantionPress()
    {
        // With no SKU the reward is granted at once through a built UnknowProductInfo with the
        // same keys a purchase would carry. With a SKU a store purchase is started instead, and
        // the flag lets the Eshantion menu open when that purchase reaches OnEshantionPurchased.
        var eshantionInfo = SingletonMono<Eshantion>.Instance.PackageInfo;
        if (!SingletonMono<Eshantion>.Instance.Available)
        {
            EshantionCoinUI.SetActive(false);
            EshantionGemUI.SetActive(false);
            EshantionAmountText.gameObject.SetActive(false);
            return;
        }
        // A code already in the received table ends the press without doing anything, so a reward
        // is not granted twice.
        if (Game.StatsData.EshantionsReceivedTableData.ContainsKey(eshantionInfo.Code))
        {
            return;
        }
        if (String.IsNullOrEmpty(SingletonMono<Eshantion>.Instance.PackageInfo.ProductSku))
        {
            UnknowProductInfo unknowProductInfo = new UnknowProductInfo();
            unknowProductInfo.ExtraInfo["CoinType"] = eshantionInfo.CoinType;
            unknowProductInfo.ExtraInfo["Amount"] = eshantionInfo.Amount;
            unknowProductInfo.ExtraInfo["Code"] = eshantionInfo.Code;
            unknowProductInfo.ExtraInfo["Eshantion"] = true;
            OnEshantionPurchased(unknowProductInfo);
        }
        else
        {
            _eshantionButtonWasPressed = true;
            SingletonMono<IABManager>.Instance.PurchaseProduct(eshantionInfo.ProductSku);
        }
    }

    private void OnEshantionPurchased(UnknowProductInfo info)
    {
        // Only infos carrying the "Eshantion" key are handled, so other unknown SKUs that reach
        // this handler are ignored. CoinType true adds Amount to Cash and false adds it to Gem;
        // for example, CoinType false with Amount 50 adds 50 gems.
        if (info.ExtraInfo.ContainsKey("Eshantion"))
        {
            var coinType = (bool) info.ExtraInfo["CoinType"];
            var amount = (int) info.ExtraInfo["Amount"];
            var code = (int) info.ExtraInfo["Code"];
            Game.StatsData.EshantionsReceivedTable[code] = true; 
            if (coinType)
            {
                Game.StatsData.Cash += amount;
            }
            else
            {
                Game.StatsData.Gem += amount;
            }
            Game.SaveUtility.SaveToDisk(false);
            // HasInstance guards the UI updates because this handler is subscribed on a long-lived
            // manager and may run while no menu instance is registered.
            if (HasInstance)
            {
                EshantionCoinUI.SetActive(false);
                EshantionGemUI.SetActive(false);
                if (_eshantionButtonWasPressed)
                {
                    _eshantionButtonWasPressed = false;
                    OnEshantionMenuSelected();
                }
            }
        }
    }
}

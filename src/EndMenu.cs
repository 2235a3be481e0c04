/*
 * Runs the end-of-run screens for single and network games. For a single run,
 * ShowSingleModeEndScreen builds a queue of optional screens: a rating or TelegramScreen prompt, a
 * special offer, and one reward screen per newly reached map point. Each screen's close handler
 * calls ShowNextMenu until the queue is empty, and then the score screen animates the run's coin,
 * XP, record and star results with HOTween. For network games, InitNetGameResult sets up the win,
 * loss, crash or disconnect view and a rematch countdown that FixedUpdate ends by leaving the
 * room. Prompt countdowns in Game.StatsData are decremented and saved to disk as they are checked.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;
using Holoville.HOTween.Plugins.Core;
using System.Collections.Generic;

public class EndMenu : SingletonMono<EndMenu>
{
	private void Awake()
	{
		SingletonMono<EndMenu>.Instance = this;
	}

	private void Start()
	{
        // Removing the handler first keeps a repeated Start from adding it twice.
        SingletonMono<ServiceManager>.Instance.NetLeaderboarUpdated -= this.OnNetLeaderboarUpdated;
        SingletonMono<ServiceManager>.Instance.NetLeaderboarUpdated += this.OnNetLeaderboarUpdated;
    }
	private void OnDestroy()
	{
		// With no ServiceManager instance left, for example during shutdown, there is nothing to
		// unsubscribe from.
		if(!SingletonMono<ServiceManager>.HasInstance)
		{
			return;
		}
        SingletonMono<ServiceManager>.Instance.NetLeaderboarUpdated -= this.OnNetLeaderboarUpdated;
    }
	private void OnNetLeaderboarUpdated()
	{
        // Shows "-" until the service has scores for this player.
        NetRank.SetText(SingletonMono<ServiceManager>.Instance.MyNetScores != null ? SingletonMono<ServiceManager>.Instance.MyNetScoreOverall.Rank.ToString() : "-");
    }
    private void ShowMissionScreen()
    {
        HideAll();
        MissionScreen.ShowAndUpdate();
    }
    private void CloseMissionScreen()
    {
        ShowScoreScreen();
    }
    /// <summary>
    /// Queue order is the show order: at most one of the rating or TelegramScreen prompts, then the
    /// offer, then the map points. _rateScreen records which of the two prompts ShowRateScreen and
    /// its button handlers act on.
    /// </summary>
    void SetupMenuQueue()
    {
        _menuQueue = new Queue<System.Action>();
        if (CanShowRateScreen())
        {
            _rateScreen = true;
            _menuQueue.Enqueue(ShowRateScreen);
        }
        else if (CanShowTelegramScreen())
        {
            // Both prompts go through ShowRateScreen, and the flag picks which object is shown.
            _rateScreen = false;
            _menuQueue.Enqueue(ShowRateScreen);
        }

        if (SpecialOfferTime())
        {
            _menuQueue.Enqueue(SpecialOfferScreen.Show);
        }

        int capturedNewMapPoint = CapturedNewMapPointCount();
        if (capturedNewMapPoint > 0)
        {
            // The queue gets one entry per newly reached point, and each call advances
            // LastMapPoint by one, so the points appear in order.
            for (int i = 0; i < capturedNewMapPoint; i++)
            {
                _menuQueue.Enqueue(ShowMapPointCaptureScreen);
            }
        }
    }

    bool CanShowRateScreen()
    {
        if (Game.StatsData.DontShowRateScreen)
            return false;

        // && binds before ||, so more than 9 plays with a new best record shows the prompt without
        // touching the countdown. Otherwise RateScreenTime runs, and decrements its counter, on
        // every call, and a due countdown still passes only half the time.
        bool canShow = Game.StatsData.PlayCount > 9 && SingletonMono<Game>.Instance.NewBestRecord ||
                       RateScreenTime() && Random.value < .5f;

        // Choosing to show restarts the countdown, so the next prompt waits a freshly drawn delay.
        if (canShow)
            SetRateScreenDelay();

        return canShow;
    }

    /// <summary>
    /// This runs only when the rating prompt was not chosen, and it follows the same rule with its
    /// own counter and never-show flag.
    /// </summary>
    bool CanShowTelegramScreen()
    {
        if (Game.StatsData.DontShowTelegramScreen)
            return false;

        bool canShow = Game.StatsData.PlayCount > 9 && SingletonMono<Game>.Instance.NewBestRecord ||
                       TelegramScreenTime() && Random.value < .5f;

        if (canShow)
            SetTelegramScreenDelay();

        return canShow;
    }

    void ShowNextMenu()
    {
        
        // An empty queue falls through to the score screen, which ends the chain.
        if (_menuQueue.Count > 0)
        {
            System.Action menu = _menuQueue.Dequeue();
            menu.Invoke();
        }
        else
            ShowScoreScreen();
    }
    public void ShowSingleModeEndScreen()
    {
        SingletonMono<GameManager>.Instance.HideBanner();
        // The start values are the totals from before this run, and the counters animate from them
        // up to the new totals.
        _currentCoin = SingletonMono<Game>.Instance.StartCoin;
        _currentXP = SingletonMono<Game>.Instance.StartXP;
        CashTotalText.SetText(_currentCoin);
        PlayerLevelHud.UpdateUI(_currentXP);
        UIRoot.SetActive(true);
        SetupMenuQueue();
        ShowNextMenu();
    }
    void ShowRateScreen()
    {
        if (_rateScreen)
            RateScreen.SetActive(true);
        else
            TelegramScreen.SetActive(true);
    }
    void CloseRateScreen()
    {
        if(_rateScreen)
            RateScreen.SetActive(false);
        else
            TelegramScreen.SetActive(false);
        ShowNextMenu();
    }

    void OnRatePress()
    {
        // Either way, an answered prompt is flagged never to show again, and the flag is saved
        // before moving on.
        if (_rateScreen)
        {
            GameManager.RateAppInBazzar();
            Game.StatsData.DontShowRateScreen = true;
        }
        else
        {
            TelegramGiftButton.OnPress();
            Game.StatsData.DontShowTelegramScreen = true;
        }
        Game.SaveUtility.SaveToDisk();
        CloseRateScreen();
    }


    void OnRateNever()
    {
        if (_rateScreen)
            Game.StatsData.DontShowRateScreen = true;
        else
            Game.StatsData.DontShowTelegramScreen = true;
        Game.SaveUtility.SaveToDisk();
        CloseRateScreen();
    }

    bool RateScreenTime()
    {
        // -1 marks an unset counter, so the first call draws a delay before counting down.
        // Example: a drawn delay of 3 makes the calls return false, false, then true, and the true
        // call draws a new delay.
        if (Game.StatsData.GamesToShowRateScreen == -1)
            SetRateScreenDelay();

        Game.StatsData.GamesToShowRateScreen--;
        if (Game.StatsData.GamesToShowRateScreen <= 0)
        {
            SetRateScreenDelay();
            Game.SaveUtility.SaveToDisk();
            return true;
        }
        Game.SaveUtility.SaveToDisk();
        return false;
    }
    bool TelegramScreenTime()
    {
        if (Game.StatsData.GamesToShowTelegramScreen == -1)
            SetTelegramScreenDelay();

        Game.StatsData.GamesToShowTelegramScreen--;
        if (Game.StatsData.GamesToShowTelegramScreen <= 0)
        {
            SetTelegramScreenDelay();
            Game.SaveUtility.SaveToDisk();
            return true;
        }
        Game.SaveUtility.SaveToDisk();
        return false;
    }

    void SetRateScreenDelay()
    {
        IntRange delayRange = GameDesignSettings.Instance.RateScreenDelayRange;

        // Unity's integer Random.Range excludes Max, so the delay is Min to Max-1 games.
        Game.StatsData.GamesToShowRateScreen = UnityEngine.Random.Range(delayRange.Min, delayRange.Max);
    }
    void SetTelegramScreenDelay()
    {
        // This draws from the same RateScreenDelayRange as the rating prompt.
        IntRange delayRange = GameDesignSettings.Instance.RateScreenDelayRange;

        Game.StatsData.GamesToShowTelegramScreen = UnityEngine.Random.Range(delayRange.Min, delayRange.Max);
    }

    int CapturedNewMapPointCount()
    {
        int count = 0;

        int startPoint = Game.StatsData.LastMapPoint;
        GameDesignSettings.MapPointDefinition[] mapPoints = GameDesignSettings.Instance.MapPoints;
        // Counts the points after LastMapPoint whose Distance the best record reaches. Example:
        // LastMapPoint 1, distances 0, 100, 200, 300, 400 and BestRecord 250 check points 2, 3 and
        // 4, count only point 2, and return 1.
        for (int i = startPoint; i < mapPoints.Length - 1; i++)
        {
            if (Game.StatsData.BestRecord >= mapPoints[i + 1].Distance)
                count++;
        }
        return count;
    }

    void ShowMapPointCaptureScreen()
    {
        // The index advances before it is read, so each call shows the next uncaptured point.
        Game.StatsData.LastMapPoint++;
        GameDesignSettings.MapPointDefinition mapPoint = GameDesignSettings.Instance.MapPoints[Game.StatsData.LastMapPoint];

        // These are snapshots of the totals before the rewards, and the tweens below run the HUD
        // from these values up to the new totals.
        _mapHudCoinValue = _currentCoin;
        _mapHudXPValue = _currentXP;
        _mapHudGemValue = Game.StatsData.Gem;

        MapScreenHudCoinText.SetText(_currentCoin);
        MapScreenHudGemText.SetText(Game.StatsData.Gem);

        // Rewards go into the saved stats here, before the count-up finishes.
        Game.StatsData.Cash += mapPoint.Coin;
        _currentCoin += mapPoint.Coin;

        Game.StatsData.Gem += mapPoint.Gem;

        _currentXP += mapPoint.Xp;
        Game.GiveXP(mapPoint.Xp);

        MapCoinText.SetText(mapPoint.Coin);
        MapGemText.SetText(mapPoint.Gem);
        MapXpText.SetText(mapPoint.Xp);

        MapPointScreen.SetActive(true);

        // HOTween finds the fields by these strings, so renaming the _mapHud fields breaks the
        // count-up. Each tween waits MapScreenCountDelay, then runs for MapScreenCountDuration.
        HOTween.To(this, MapScreenCountDuration, new TweenParms().Prop("_mapHudXPValue", new PlugFloat(_currentXP))
                                                          .Delay(MapScreenCountDelay)
                                                          .OnUpdate(() => { PlayerLevelHud.UpdateUI((int)_mapHudXPValue); }));

        HOTween.To(this, MapScreenCountDuration, new TweenParms().Prop("_mapHudCoinValue", new PlugFloat(_currentCoin))
                                                          .Delay(MapScreenCountDelay)
                                                          .OnUpdate(() => { MapScreenHudCoinText.SetText(Mathf.RoundToInt(_mapHudCoinValue)); }));

        HOTween.To(this, MapScreenCountDuration, new TweenParms().Prop("_mapHudGemValue", new PlugFloat(Game.StatsData.Gem))
                                                          .Delay(MapScreenCountDelay)
                                                          .OnUpdate(() => { MapScreenHudGemText.SetText(Mathf.RoundToInt(_mapHudGemValue)); }));
    }
    void OnMapScreenOkButtonPress()
    {
        // Sets the final values at once in case OK is pressed before the count-up ends.
        MapScreenHudCoinText.SetText(_currentCoin);
        MapScreenHudGemText.SetText(Game.StatsData.Gem);
        ShowNextMenu();
    }
    void ShowScoreScreen()
    {
        DistanceText.SetText(SingletonMono<Game>.Instance.Distance);
        PoliceLevel.SetText(SingletonMono<Game>.Instance.PoliceLevel);

        // The fields are zeroed first so they read 0 until their counters start.
        CashText.SetText(0);
        CashBonusText.SetText(0);
        XPText.SetText(0);
        XPBonusText.SetText(0);
        RecordText.SetText(0);
        
        HideAll();
        SingleModeScreen.SetActive(true);

        MissionScreen.ShowAndUpdate();

        SetupAndStartTasks();
    }
    public void InitNetGameResult(bool win, bool crash, bool disconnect, float myResult, float otherResult, int scoreReward, int coinReward)
    {
        this.CoinHud.enabled = true;
        this.PlayerLevelHud.Manual = false;
        this.PlayerLevelHud.Init();

        // The titles default to the crash ones, and only the finished-race branch switches to the
        // normal win and loss titles.
        GameObject titleWin = NetCrashWinTitle;
        GameObject titleLoose = NetCrashLooseTitle;

        NetCrashObject.SetActive(false);
        NetDCObject.SetActive(false);
        NetWinTitle.SetActive(false);
        NetLooseTitle.SetActive(false);
        NetCrashWinTitle.SetActive(false);
        NetCrashLooseTitle.SetActive(false);

        if (disconnect)
        {
            NetGameEndWithCrashGroup.SetActive(true);
            NetGameEndWithRecordGroup.SetActive(false);
            NetDCObject.SetActive(true);
        }
        else if (crash)
        {
            NetGameEndWithCrashGroup.SetActive(true);
            NetGameEndWithRecordGroup.SetActive(false);
            NetCrashObject.SetActive(true);
        }
        else
        {
            OurRecord.SetText((int)myResult);
            OtherRecord.SetText((int)otherResult);

            NetGameEndWithCrashGroup.SetActive(false);
            NetGameEndWithRecordGroup.SetActive(true);

            titleWin = NetWinTitle;
            titleLoose = NetLooseTitle;
        }

        // Exactly one title of the chosen pair shows, according to win.
        titleWin.SetActive(win);
        titleLoose.SetActive(!win);

        HideAll();

        NetTotalScore.SetText(Game.StatsData.NetScore);
        NetRewardScore.SetText(scoreReward);
        NetRewardCoin.SetText(coinReward);
        OnNetLeaderboarUpdated();

        UpdateRematchRequestUI();
        // A rematch is offered only online and with energy left, and the countdown starts from
        // PhotonNetwork.time.
        if (!PhotonNetwork.offlineMode && Game.StatsData.Energy > 0)
        {
            _rematchTimer = PhotonNetwork.time;
            RematchUI.SetActive(true);
        }
        else
            RematchUI.SetActive(false);
        
        // The upgrade button takes the place of the rematch panel.
        UpgradeButton.SetActive(!RematchUI.activeSelf);
        
        NetGameFinishScreen.SetActive(true);
    }

    void FixedUpdate()
    {
        // A negative _rematchTimer means no countdown is running. Once the wait exceeds
        // NetRematchWaitDuration, the timer is cleared so OnNetMatchLeft runs only once.
        if (_rematchTimer >= 0f && PhotonNetwork.time - _rematchTimer > GameDesignSettings.Instance.NetRematchWaitDuration)
        {
            _rematchTimer = -1;
            OnNetMatchLeft();
        }
    }
    
    public void ShowNetGameResult()
    {
        UIRoot.SetActive(true);
    }

    public void UpdateRematchRequestUI()
    {
        // More than one request means both players asked, and clearing the timer keeps FixedUpdate
        // from leaving the room.
        RematchReqCountText.SetText(string.Format("{0} / 2", SingletonMono<MultiplayerManager>.Instance.RematchRequestCount));

        if (SingletonMono<MultiplayerManager>.Instance.RematchRequestCount > 1)
        {
            _rematchTimer = -1f;
            NetEndActionUI.SetActive(false);
        }
    }

    void OnRematchPressed()
    {
        // A rematch needs at least one energy.
        if (Game.StatsData.Energy < 1)
            return;
        
        SingletonMono<MultiplayerManager>.Instance.RequestRematch();
        RematchUI.SetActive(true);
        NetEndActionUI.SetActive(false);
    }

    public void OnNetMatchLeft()
    {
        RematchUI.SetActive(false);
        UpgradeButton.SetActive(!RematchUI.activeSelf);
        NetEndActionUI.SetActive(true);

        // The room is left only while connected.
        if (MultiplayerManager.IsConnected)
            PhotonNetwork.LeaveRoom();
    }

    public void ShowNetGameWaitScreen()
    {
        this.CoinHud.enabled = true;
        this.PlayerLevelHud.Manual = false;
        this.PlayerLevelHud.Init();

        HideAll();
        NetGameWaitScreen.SetActive(true);
    }

    
    public void HideAll()
    {
        SingleModeScreen.SetActive(false);
        NetGameFinishScreen.SetActive(false);
        NetGameWaitScreen.SetActive(false);
        // MissionScreen is hidden through its UIRoot.
        MissionScreen.UIRoot.SetActive(false);
        MapPointScreen.SetActive(false);
    }

    void CounTextMesh(tk2dTextMesh textMesh, int startValue, int endValue, float duration, float delay, System.Action onComplete = null)
    {
        Counter(
                (int c) => { textMesh.SetText(c); },
                startValue,
                endValue,
                duration,
                delay,
                onComplete
               );
    }

    void Counter(System.Action<int> setter, int startValue, int endValue, float duration, float delay, System.Action onComplete = null)
    {
        // The start value is boxed so HOTween can tween its Value property. Each update casts to
        // int, which truncates (12.9 shows 12), so the completion callbacks set the exact final
        // values.
        BoxedValueType<float> counter = new BoxedValueType<float>(startValue);
        HOTween.To(
                counter,
                duration,
                new TweenParms().Prop("Value", endValue)
                                .Delay(delay)
                                .OnComplete(() => { if (onComplete != null) onComplete(); })
                                .OnUpdate(() => { setter((int)(float)counter); })
                );
    }

    void SetupAndStartTasks()
    {
        const float bonusAnimationDuration = 1.0f;

        _coTasks = new List<System.Func<IEnumerator>>();

        // The null checks skip text meshes that are destroyed before their tween ends.
        CounTextMesh(CashText, 0, SingletonMono<Game>.Instance.Coin, CountDuration, 0, () => { if (CashText == null) return; CashText.SetText(SingletonMono<Game>.Instance.Coin); });
        CounTextMesh(CashTotalText, _currentCoin, _currentCoin + SingletonMono<Game>.Instance.Coin, CountDuration, 0, () => { if (CashTotalText == null) return; CashTotalText.SetText(_currentCoin + SingletonMono<Game>.Instance.Coin); });
        CounTextMesh(RecordText, 0, SingletonMono<Game>.Instance.Record, CountDuration, 0, () => { if (RecordText == null) return; RecordText.SetText(SingletonMono<Game>.Instance.Record); });
        CounTextMesh(XPText, 0, SingletonMono<Game>.Instance.XP, CountDuration, 0, () => { if (XPText == null) return; XPText.SetText(SingletonMono<Game>.Instance.XP); });
        Counter(
            (int c) => { if (PlayerLevelHud == null) return; PlayerLevelHud.UpdateUI(c); },
            _currentXP,
            _currentXP + SingletonMono<Game>.Instance.XP,
            CountDuration,
            0,
            () => { if (PlayerLevelHud == null) return; PlayerLevelHud.UpdateUI(_currentXP + SingletonMono<Game>.Instance.XP); }
        );

        // The stars begin after the base counts: star i waits CountDuration + 1 + 0.5·i seconds.
        // With CountDuration 1 and PoliceLevel 3 the delays are 2, 2.5 and 3, and the bonus
        // counters start at 3, the last star's delay; with PoliceLevel 0 they start at
        // CountDuration.
        float startStarDelay = CountDuration;
        for (int i = 0; i < SingletonMono<Game>.Instance.PoliceLevel; i++)
        {

            if (i + 1 > SingletonMono<Game>.Instance.PoliceLevel) break;
            startStarDelay = CountDuration + bonusAnimationDuration + (i * bonusAnimationDuration * 0.5f);
            // Tweening the sprite color to white reveals the star, and the star sound plays as the
            // tween starts.
            HOTween.To(StartSprites[i], bonusAnimationDuration, new TweenParms()
                        .Prop("color", Color.white).Delay(startStarDelay).OnStart(() =>
                        {
                            AudioManager.Instance.PlayFx(SingletonScriptable<AudioDataBase>.Instance.GetClip(AudioTypeName.GetStar));
                        })
                        );
        }

        // The bonus is the amount beyond the base run coin: TotalCoin 150 and Coin 100 give 50.
        int bonusCoin = (SingletonMono<Game>.Instance.TotalCoin - SingletonMono<Game>.Instance.Coin);
        CounTextMesh(CashBonusText, 0, bonusCoin, CountDuration, startStarDelay, () => { if (CashBonusText == null) return; CashBonusText.SetText(bonusCoin); });
        // This continues from where the first total counter stopped. On completion _currentCoin
        // takes the bonus and the text shows the saved Cash.
        CounTextMesh(CashTotalText, _currentCoin + SingletonMono<Game>.Instance.Coin, _currentCoin + SingletonMono<Game>.Instance.Coin + bonusCoin, CountDuration, startStarDelay, () => { _currentCoin += bonusCoin; if (CashTotalText == null) return; CashTotalText.SetText(Game.StatsData.Cash); });

        int bonusXP = (SingletonMono<Game>.Instance.TotalXP - SingletonMono<Game>.Instance.XP);
        CounTextMesh(XPBonusText, 0, bonusXP, CountDuration, startStarDelay, () => { if (XPBonusText == null) return; XPBonusText.SetText(bonusXP); });
        // This ends on the saved StatsData.XP and returns the HUD to non-manual mode.
        Counter(
            (int c) => { if (PlayerLevelHud == null) return; PlayerLevelHud.UpdateUI(c); },
            _currentXP + SingletonMono<Game>.Instance.XP,
            _currentXP + SingletonMono<Game>.Instance.XP + bonusXP,
            CountDuration,
            startStarDelay,
            () => { if (PlayerLevelHud == null) return; PlayerLevelHud.UpdateUI(Game.StatsData.XP); PlayerLevelHud.Manual = false; }
        );
    }
    IEnumerator RunTasks()
    {
        // Runs each stored task to completion before starting the next, in list order.
        foreach (System.Func<IEnumerator> task in _coTasks)
        {
            yield return StartCoroutine(task());
        }
    }
    IEnumerator CountAndSetText(tk2dTextMesh textMesh, float targetValue, float duration)
    {
        // Uses real time, so counting continues while Time.timeScale is 0.
        float startTime = Time.realtimeSinceStartup;
        float t = 0;

        while (t < 1)
        {
            t = (Time.realtimeSinceStartup - startTime) / duration;
            int currentValue = Mathf.RoundToInt(Mathf.Lerp(0, targetValue, t));
            textMesh.SetText(currentValue);
            yield return new WaitForEndOfFrame();
        }
        // The loop ends on the exact target.
        textMesh.SetText(targetValue);
    }
    IEnumerator DelayForSeconds(float time)
    {
        yield return new WaitForSeconds(time);
    }

    void OpenStoreMenu()
    {
        SingletonMono<StoreMenuManager>.Instance.ShowStoreMenu(StoreMenu.Page.Switch);
    }

    private bool SpecialOfferTime()
    {
        // Only the first call in this component's lifetime can return true; later calls return
        // false without touching the counter.
        if (_offerChecked)
            return false;

        _offerChecked = true;
        // Uses the same countdown scheme as RateScreenTime, with the offer's own delay range.
        if (Game.StatsData.GamesToGiveSpecialOffer == -1)
            SetSpecialOfferDelay();

        Game.StatsData.GamesToGiveSpecialOffer--;
        if (Game.StatsData.GamesToGiveSpecialOffer <= 0)
        {
            SetSpecialOfferDelay();
            Game.SaveUtility.SaveToDisk();
            return true;
        }
        Game.SaveUtility.SaveToDisk();
        return false;
    }
    private void SetSpecialOfferDelay()
    {
        IntRange delayRange = GameDesignSettings.Instance.SpecialOfferSetting.DelayRange;

        Game.StatsData.GamesToGiveSpecialOffer = UnityEngine.Random.Range(delayRange.Min, delayRange.Max);
    }

    public void OnOfferScreenClose()
    {
        ShowNextMenu();
    }

    public float CountDuration = 1f;
    /// <summary>
    /// -1 means no rematch countdown is running; otherwise this holds the PhotonNetwork.time at
    /// which the countdown started.
    /// </summary>
    double       _rematchTimer = -1;

    const float MapScreenCountDuration = 1;
    const float MapScreenCountDelay = 0.5f;

    int _currentCoin;
    int _currentXP;

    public tk2dTextMesh CashTotalText;

    public PlayerLevelHud PlayerLevelHud;
    public CoinHud CoinHud;

    public tk2dTextMesh DistanceText;
    public tk2dTextMesh PoliceLevel;
    public tk2dTextMesh CashText;
    public tk2dTextMesh CashBonusText;
    public tk2dTextMesh XPText;
    public tk2dTextMesh XPBonusText;
    public tk2dTextMesh RecordText;
    public tk2dSprite[] StartSprites;

    /// <summary>
    /// Net Game
    /// </summary>

    public GameObject NetCrashObject;
    public GameObject NetDCObject;
    public tk2dTextMesh OurRecord;
    public tk2dTextMesh OtherRecord;

    public tk2dTextMesh NetResultText;

    public GameObject NetWinTitle;
    public GameObject NetLooseTitle;
    public GameObject NetCrashWinTitle;
    public GameObject NetCrashLooseTitle;

    public tk2dTextMesh NetRewardCoin;
    public tk2dTextMesh NetRewardScore;

    public tk2dTextMesh NetTotalScore;
    public tk2dTextMesh NetRank;

    public GameObject NetEndActionUI;
    public GameObject RematchUI;
    public GameObject UpgradeButton;
    public tk2dTextMesh RematchReqCountText;

    private List<System.Func<IEnumerator>> _coTasks;

    public GameObject SingleModeScreen;
    public GameObject NetGameFinishScreen;
    public GameObject NetGameWaitScreen;

    public MissionScreen MissionScreen;
    public SpecialOfferScreen SpecialOfferScreen;

    public GameObject UIRoot;

    Queue<System.Action> _menuQueue;

    public GameObject RateScreen;
    public GameObject TelegramScreen;
    public GiftButton TelegramGiftButton;
    /// <summary>
    /// True when the queued prompt is the rating one, false when it is TelegramScreen.
    /// </summary>
    bool _rateScreen;

    public GameObject MapPointScreen;
    public tk2dTextMesh MapCoinText;
    public tk2dTextMesh MapGemText;
    public tk2dTextMesh MapXpText;

    /// <summary>
    /// These are public and named to match the strings given to HOTween in
    /// ShowMapPointCaptureScreen.
    /// </summary>
    public float _mapHudCoinValue;
    public float _mapHudGemValue;
    public float _mapHudXPValue;

    public tk2dTextMesh MapScreenHudCoinText;
    public tk2dTextMesh MapScreenHudGemText;

    public GameObject NetGameEndWithCrashGroup;
    public GameObject NetGameEndWithRecordGroup;

    /// <summary>
    /// Set by the first SpecialOfferTime call and never cleared here.
    /// </summary>
    private bool _offerChecked;
}

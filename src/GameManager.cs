/*
 * Boots and runs the persistent game session. Awake registers the singleton, counts the session,
 * saves, and installs the design settings and audio database. The Start coroutine hooks error
 * reporting, spawns the multiplayer manager and checks for a forced update. It then sets up
 * achievements and defers ads and online services until InternetConnectionDetector reports a
 * connection. The class also wraps the TapSell and AdPlay video ads as events, refills energy from
 * internet time in FixedUpdate, and saves whenever the app loses focus, pauses or quits.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

public class GameManager : SingletonMono<GameManager> {

    public GameDesignSettings DesignSettings;
    public AudioDataBase AudioDB;
    public GameObject MultiPlayerManagerPrefab;
    public string[] NotifSenderId;

    #region Messaging

    private enum TapSellType
    {
        ALL_AD, PAY_PER_INSTALL, PAY_PER_CHARGE, VIDEO_PLAY, WEB_VIEW
    }
    /// <summary>
    /// TapSellKey is handed to DeveloperInterface in InitTapSell. TapSellMinAward is the award
    /// value passed to every availability check and video request.
    /// </summary>
    public string TapSellKey = "TAPSELL_KEY_PLACEHOLDER";
    public int TapSellMinAward = 20;

    #endregion

    public static GameDesignSettings Settings
    {
        get
        {
            // Reads the registered instance's DesignSettings; CheckForEnergyRefill takes
            // EnergyRefillInterval from here.
            return Instance.DesignSettings;
        }
    }
    public AudioSource MusicSource { get { return SingletonMono<MusicManager>.Instance.Source; } }


    /// <summary>
    /// Captured in Start from MusicSource before any other volume change there.
    /// </summary>
    public float MusicStartVolume { get; set; }

    /// <summary>
    /// CheckVersion compares this with the saved ForceUpdateVersion, so that value must use the
    /// same two-digits-per-part encoding.
    /// </summary>
    public static int GameVersion
    {
        get
        {
            // Joins the version parts into one integer, two digits a part, so "1.2.3" becomes 10203
            // and "1.2.10" stays below "1.3.0". A non-numeric part throws.
            return Application.version.Split('.').Aggregate(0, (number, part) => number * 100 + int.Parse(part));
        }
    }

    public bool LoadUpgradeMenuAtStart { get; set; }
    public bool LoadGarageAtStart { get; set; }
    public bool LoadLeaderboardAtStart { get; set; }

    #region Overrides of Singleton<GameManager>

    /// <summary>
    /// The first instance registers in both singleton holders. A different, later instance destroys
    /// its GameObject and returns before touching save data, so only the surviving object counts a
    /// session.
    /// </summary>
    void Awake()
    {
        if (!SingletonMono<GameManager>.HasInstance)
        {
            SingletonMono<GameManager>.Instance = this;
            Singleton<GameManager>.Instance = this;
        }
        else if(SingletonMono<GameManager>.Instance.GetInstanceID()!= GetInstanceID())
        {
            Destroy(gameObject);
            return;
        }
        
        Game.StatsData.Version = Application.version;
        Game.StatsData.SessionCount++;
        Game.SaveUtility.SaveToDisk(false);
        // -1 is Unity's SleepTimeout.NeverSleep, which keeps the screen from dimming during play.
        Screen.sleepTimeout = -1;

        // Set here, before Start runs, because Start reads GameDesignSettings.Instance for the tip
        // database and achievements.
        GameDesignSettings.Instance = DesignSettings;
        SingletonScriptable<AudioDataBase>.Instance = AudioDB;
        GameDesignSettings.Instance.InitLocalization();
    }

    public void OnStartEngine()  {  StartCoroutine(OnStartEngineCo());  }

    /// <summary>
    /// Plays the engine clip at full FX volume, waits 2.7 seconds, restores the saved FX volume,
    /// then sets the music to half volume.
    /// </summary>
    IEnumerator OnStartEngineCo()
    {
        float _fxVolume = AudioManager.Instance.FXPlayer.volume;
        AudioManager.Instance.FXPlayer.volume = 1f;
        AudioManager.Instance.PlayFx(SingletonScriptable<AudioDataBase>.Instance.GetClip(AudioTypeName.EngineStart));
        yield return new WaitForSeconds(2.7f);
        AudioManager.Instance.FXPlayer.volume = _fxVolume;
        Instance.MusicSource.volume = 0.5f;
    }

    /// <summary>
    /// Only errors and exceptions are forwarded. Double quotes become single quotes and line breaks
    /// become spaces, so each message and stack trace reaches SendDebugInfoLog as one line.
    /// </summary>
    public static void HandleLog(string logString, string stackTrace, LogType type)
    {

        if ((type == LogType.Error) || (type == LogType.Exception))
        {
            string _logString = logString.Replace('"', '\'').Replace('\n', ' ').Replace('\r', ' ');
            string _stackTrace = stackTrace.Replace('"', '\'').Replace('\n', ' ').Replace('\r', ' ');
            SingletonMono<AnalyticManager>.Instance.SendDebugInfoLog(_logString, _stackTrace, type);
        }
    }

    IEnumerator Start()
    {
        // Hooked first so errors raised during the rest of startup are reported too.
        Application.logMessageReceived += HandleLog;

        // Set by ForceQuit; a force-quit run stops here before spawning anything.
        if (ShowForceQuitScreen)
        {
            yield break;
        }


        GameObject go = Instantiate(MultiPlayerManagerPrefab, Vector3.zero, Quaternion.identity);

        go.transform.SetParent(transform);

        CheckVersion();
        // A still-pending forced update skips achievements, services and ads entirely.
        if (Game.StatsData.ForceUpdate)
        {
            yield break;
        }

        // Later version notices from ServiceManager run the same check, so a running session can
        // still be forced to quit.
        SingletonMono<ServiceManager>.Instance.ForceUpdateVersion += CheckVersion;

        GameDesignSettings.Instance.TipDatabase.Init();
        Singleton<GameAchievementManager>.Instance.SetUpAchievements();

        MusicStartVolume = MusicSource.volume;

        HideBanner();

        // Ads, services and rewarded video start only once a connection is found; every check is
        // heard, so they start when a connection comes later.
        Singleton<InternetConnectionDetector>.Instance.OnTestConnectionFinished += EnableDisableInternetDependentServices;
        Singleton<InternetConnectionDetector>.Instance.CheckInternetConnection();
        

        InitOneSignal();
		Messaging.Analytic.Fire(EventAnalytic.SessionStart);

		yield return new WaitForSeconds(1);
		// Taken only after a one-second wait.
		GameState = Game.StatsData;

		Game.SaveUtility.SaveToDisk(false);

		int bestScoreCar = 0;
		// The first character of BestScoreMeta is read as a car index; a non-digit falls back to
		// car 0. For example, if it starts with '3' and car 3's best is 800 while BestRecord is
		// 1200, car 3's best is raised to 1200 and saved.
		if (!int.TryParse (Game.StatsData.BestScoreMeta.Substring (0, 1), out bestScoreCar))
			bestScoreCar = 0;

		if (Game.StatsData.GetCarBestScore (bestScoreCar) < Game.StatsData.BestRecord) {
			GameState.SetCarBestScore (bestScoreCar, Game.StatsData.BestRecord);
			Game.SaveUtility.SaveToDisk (false);
		}


		// Submits the current car's best score only when nothing has yet been submitted to the
		// current leaderboard.
		if(!Game.StatsData.AnyScoreSubmittedToCurrentLeaderboard())
			SingletonMono<ServiceManager>.Instance.SendScore (Game.StatsData.CurrentCarBestScore, Game.StatsData.CarIndex.ToString ());
		

    }

    /// <summary>
    /// Registers the push callbacks and asks for the device ids. It tags the device when
    /// IsLuckyPatcherInstalled finds a match.
    /// </summary>
    public void InitOneSignal()
    {
        OneSignal.Init("ONESIGNAL_APP_ID_PLACEHOLDER", "GOOGLE_PROJECT_NUMBER_PLACEHOLDER", HandleNotification);

        // enable notifications when the app is running
        OneSignal.EnableNotificationsWhenActive(true);
        OneSignal.GetIdsAvailable(OnNotifcationIdRecieved);

        if (IsLuckyPatcherInstalled())
            OneSignal.SendTag("luckyPatcher", "true");
    }

    /// <summary>
    /// An empty push token does nothing. A changed token is stored with the player id, saved and
    /// reported. An unchanged one is re-reported on about 5% of launches, since Random.value &lt;
    /// 0.05.
    /// </summary>
    void OnNotifcationIdRecieved(string playerid, string pushtoken)
    {
        if (!string.IsNullOrEmpty(pushtoken))
        {
            if (string.IsNullOrEmpty(Game.StatsData.NotficationId) || Game.StatsData.NotficationId != pushtoken)
            {
                Game.StatsData.NotficationId = pushtoken;
                Game.StatsData.OneSignalId = playerid;
                Game.SaveUtility.SaveToDisk(false);
                Messaging.Analytic.Fire(EventAnalytic.GCMRegistered);
            }
            else
            {
                if (UnityEngine.Random.value < 0.05)
                    Messaging.Analytic.Fire(EventAnalytic.GCMRegistered);
            }
        }
        else
        {

        }
    }

    void HandleNotification(string message, Dictionary<string, object> additionaldata, bool isactive)
    {

    }

    /// <summary>
    /// Analytics are toggled on every connection check. Ads, ServiceManager and TapSell start on
    /// the first check that finds internet, and _servicesInited keeps later checks from starting
    /// them again.
    /// </summary>
    void EnableDisableInternetDependentServices(bool hasInternet)
    {
        SingletonMono<AnalyticManager>.Instance.EnableDisableOtherAnlytics(hasInternet);

        if (_servicesInited)
            return;

        if (hasInternet)
        {
            InitAds();
            SingletonMono<ServiceManager>.Instance.Init();
            InitTapSell();
            _servicesInited = true;
        }
    }
    
	
    /// <summary>
    /// Set by ForceQuit and read at the top of Start.
    /// </summary>
    public bool ShowForceQuitScreen { get; set; }
    public bool NewNetGame { get; set; }

    /// <summary>
    /// For example, an installed 1.4.0 gives 10400, which is at least a stored 10302, so the saved
    /// flag is cleared. If the flag is still set after this comparison, the game is forced to quit.
    /// </summary>
    private void CheckVersion()
    {
        if (GameVersion >= Game.StatsData.ForceUpdateVersion)
        {
            Game.StatsData.ForceUpdate = false;
            Game.SaveUtility.SaveToDisk(false);
        }

        if (Game.StatsData.ForceUpdate)
        {
            ForceQuit();
        }
    }

    /// <summary>
    /// Raises the flag and reloads MainMenu only when MainMenu is the loaded level.
    /// </summary>
    private void ForceQuit()
    {
        ShowForceQuitScreen = true;
        if (Application.loadedLevelName.Equals("MainMenu"))
        {
            Application.LoadLevel("MainMenu");
        }
    }

    #endregion

    #region TapSellAd
    private bool _tapSellAdAvailable;

    public event Action TapSellAvailable;

    /// <summary>
    /// TapSellAvailable fires on every assignment of true, including repeated ones; false fires
    /// nothing.
    /// </summary>
    public bool TapSellAdAvailable
    {
        get
        {
            return _tapSellAdAvailable;
        }
        set
        {
            _tapSellAdAvailable = value;
            if (TapSellAdAvailable)
            {
                OnTapSellAvailable();
            }
        }
    }

    void OnTapSellAvailable()
    {
        // If there are event listeners for this event, notify them

        if (TapSellAvailable != null)
            TapSellAvailable();
    }

    public event Action<bool> TapSellAdComplete;

    protected virtual void OnTapSellAdComplete(bool success)
    {
        // If there are event listeners for this event, notify them

        if (TapSellAdComplete != null)
            TapSellAdComplete(success);
    }

    void InitTapSell()
    {
        DeveloperInterface.getInstance().init(TapSellKey);
        TapSellCheckCtaAvailability();
    }

    public void TapSellCheckCtaAvailability()
    {
        // The ad counts as available only when the callback reports both a connection and an ad.
        DeveloperInterface.getInstance().checkCtaAvailability(TapSellMinAward, DeveloperInterface.VideoPlay_TYPE_NON_SKIPPABLE,
            (bool connected, bool isAvailable) =>
            {
                TapSellAdAvailable = connected && isAvailable;
            });
    }

    public void ShowTapSell()
    {
        DeveloperInterface.getInstance().showNewVideo(TapSellMinAward, DeveloperInterface.VideoPlay_TYPE_NON_SKIPPABLE, OnTappSellComplete);
    }

    /// <summary>
    /// Any award above zero counts as success. Availability is then cleared and checked again, so a
    /// new video can be offered.
    /// </summary>
    void OnTappSellComplete(bool connected, bool isAvailable, int award)
    {
        OnTapSellAdComplete(award > 0);
        TapSellAdAvailable = false;
        TapSellCheckCtaAvailability();
    }


    #endregion

    #region AdPlayAD
    /// <summary>
    /// Raised with true by both the video and installation callbacks, and with false by the failure
    /// callback.
    /// </summary>
    public event Action<bool> AdPlayVideoComplete;

    public event Action AdPlayAdAvailable;

    /// <summary>
    /// For players who have paid nothing, the Adad banner is created hidden and gets disabled when
    /// PaidAnItem fires. Payers have it disabled at once. AdPlay is initialized in both cases.
    /// </summary>
    void InitAds()
    {
        if (!Game.StatsData.PaidAnything)
        {
            AdadPlugin.CreateBannerView();
            AdadPlugin.ShowHideBanner(false);
            Messaging.Game.Register(EventGame.PaidAnItem, DisableAdad);
        }
        else
            DisableAdad();

        InitAdPlay();
    }

    static void DisableAdad()
    {
        AdadPlugin.DisableAd = true;
    }

    /// <summary>
    /// Shows only the LocalAdvManager banner; HideBanner hides both the Adad and the local banner.
    /// </summary>
    public void ShowBanner()
    {
        if (Game.StatsData.PaidAnything)
            return;

        if (SingletonMono<LocalAdvManager>.HasInstance)
            SingletonMono<LocalAdvManager>.Instance.ShowHideBanner(true);
    }

    public void HideBanner()
    {
        AdadPlugin.ShowHideBanner(false);

        if (SingletonMono<LocalAdvManager>.HasInstance)
            SingletonMono<LocalAdvManager>.Instance.ShowHideBanner(false);
    }

    public bool AdAvailable()
    {
        // True when either AdPlay or TapSell has an ad ready.
        return ir.adPlay.plugin.adPlay.checkAdAvailability(true) || SingletonMono<GameManager>.Instance.TapSellAdAvailable;
    }

    public bool VideoEnergyAvailable()
    {
        // A video for energy is offered only with zero energy, after energy has been full at least
        // once, and when an ad is ready.
        return Game.StatsData.Energy == 0
            && Game.StatsData.EnergyWasFull
            && SingletonMono<GameManager>.Instance.AdAvailable();
    }


    // Init request for AdPlay
    public void InitAdPlay()
    {
        ir.adPlay.plugin.adPlay.init(
            "ADPLAY_APP_ID_PLACEHOLDER",
            "ADPLAY_APP_KEY_PLACEHOLDER",
            AdPlayOnVideoComplete,
            AdPlayOnInstallationComplete,
            AdPlayOnAdAvailable,
            AdPlayOnAdFail
            );
        ir.adPlay.plugin.adPlay.setTestMode(false);

    }


    /// <summary>
    /// وقتی که کاربر یک تبلیغ ویدیویی را با موفقیت تکمیل کرده باشد
    /// </summary>

    public void AdPlayOnVideoComplete(bool b)
    {
        // Reports true whatever b holds.
        if (AdPlayVideoComplete != null) AdPlayVideoComplete(true);
    }

    /// <summary>
    /// وقتی که کاربر یک تبلیغ دانلودی را با موفقیت تکمیل کرده باشد و نسخه بازی را دانلود کرده باشد
    /// </summary>

    public void AdPlayOnInstallationComplete()
    {
        if (AdPlayVideoComplete != null) AdPlayVideoComplete(true);
    }

    /// <summary>
    /// موقعیت دریافت تبلیغ
    /// </summary>

    public void AdPlayOnAdAvailable(bool awardeBase)
    {
        // AdPlayAdAvailable is raised only for ads with awardeBase set.
        if (!awardeBase)
            return;
        if (AdPlayAdAvailable != null) AdPlayAdAvailable();
    }

    public void AdPlayOnAdFail()
    {
        if (AdPlayVideoComplete != null) AdPlayVideoComplete(false);
    }

    #endregion

    #region Energy Stuffs
    void FixedUpdate()
    {
        // Refill checks run only while energy is below EnergySize.
        if (Game.StatsData.Energy < Game.StatsData.EnergySize)
            CheckForEnergyRefill();
    }

    public static TimeSpan GetEnergyRefillRemainingTime()
    {
        // Gives the seconds left in the current refill interval, truncated. For example, with a
        // 300 s interval and 120.7 s elapsed, 179.3 becomes 179 s. It is zero when energy is full
        // or internet time is not set.
        return (Game.StatsData.Energy < Game.StatsData.EnergySize) && SingletonMono<InternetTime>.Instance.Set ?
                TimeSpan.FromSeconds((long)(GameDesignSettings.Instance.EnergyRefillInterval - (SingletonMono<InternetTime>.Instance.CurrentTime - Game.StatsData.EnergyLastRefillTime).TotalSeconds)) :
                TimeSpan.Zero;
    }

    float _nextRefillCheckTime;
    /// <summary>
    /// به روز رسانی مقدار انرژی بازی
    /// </summary>
    public void CheckForEnergyRefill(bool forceCheck = false)
    {
        // Refills depend only on internet time, so nothing happens until InternetTime is set.
        if (!SingletonMono<InternetTime>.Instance.Set)
        {
            return;
        }

        DateTime currentTime = SingletonMono<InternetTime>.Instance.CurrentTime;

        if ((!forceCheck) && (Game.StatsData.Energy < Game.StatsData.EnergySize) && (Time.realtimeSinceStartup < _nextRefillCheckTime))
        {
            return;
        }
        _nextRefillCheckTime = Time.realtimeSinceStartup;

        int totalSeconds = (int)(currentTime - Game.StatsData.EnergyLastRefillTime).TotalSeconds;
        // A last refill time later than now resets the timer to now and grants nothing.
        if (totalSeconds < 0)
        {
            Game.StatsData.EnergyLastRefillTime = currentTime;
            Game.SaveUtility.SaveToDisk(false);
        }
        else
        {
            // For example, with a 300 s interval and 700 s elapsed, energy rises by 2. The last
            // refill time moves to now minus 100 s, so the partial interval carries over.
            int intervalCount = totalSeconds / Settings.EnergyRefillInterval;
            int remainingSeconds = totalSeconds % Settings.EnergyRefillInterval;
            int oldEnergy = Game.StatsData.Energy;
            int energy = oldEnergy + intervalCount;

            if (energy != Game.StatsData.Energy)
            {
                Game.StatsData.SetEnergy(energy);
                Game.StatsData.EnergyLastRefillTime = currentTime - TimeSpan.FromSeconds(remainingSeconds);
                if (Game.StatsData.Energy == Game.StatsData.EnergySize)
                    Game.StatsData.EnergyWasFull = true;
                Game.SaveUtility.SaveToDisk(false);
            }
        }
    }
    #endregion

    # region AppInBazaar

    public static void RateAppInBazzar()
    {
        BazaarUtility.RateAppInBazaar("com.quaralin.tgmw.cb");
    }

    #endregion


    #region LuckyPatcherDetacter

    public static bool IsLuckyPatcherInstalled(bool showToast=false)
    {
        // Returns true if any of five Android packages is installed. With showToast set, it also
        // shows a toast for duration 10.
        bool isInstalled = UnityAndroidExtras.instance.isApplicationIstalled("com.android.vending.billing.InAppBillingService.LOCK");
        isInstalled |= UnityAndroidExtras.instance.isApplicationIstalled("com.android.vending.billing.InAppBillingService.LUCK");
        isInstalled |= UnityAndroidExtras.instance.isApplicationIstalled("org.creeplays.hack");
        isInstalled |= UnityAndroidExtras.instance.isApplicationIstalled("cc.madkite.freedom");
        isInstalled |= UnityAndroidExtras.instance.isApplicationIstalled("com.android.vending.billing.InAppBillingService.LACK");

        if (isInstalled && showToast)
        {
            UnityAndroidExtras.instance.makeToast("برنامه هک را حذف کنید!", 10);
        }

        return isInstalled;
    }

    #endregion

	#region SaveMonitoring

	/// <summary>
	/// Assigned in Start after the one-second wait.
	/// </summary>
	public SaveData GameState;
    /// <summary>
    /// Set once internet-dependent services have started; see
    /// EnableDisableInternetDependentServices.
    /// </summary>
    private bool _servicesInited;
	
	
	void OnDestroy()
    {
        // Only the registered instance clears SingletonMono, so duplicates destroyed in Awake
        // leave the live instance in place.
        if (SingletonMono<GameManager>.Instance.GetInstanceID()== GetInstanceID())
        {
            SingletonMono<GameManager>.Instance = null;
        }
    }

    void OnApplicationFocus(bool focusStatus)
    {
        // Losing focus saves with true; regaining focus re-enters immersive mode.
        if(!focusStatus)
            Game.SaveUtility.SaveToDisk(true);
        else
            UnityAndroidExtras.instance.setImmersiveMode ();


    }

    void OnApplicationPause(bool pauseState)
    {
        if (pauseState)
        {           
            Game.SaveUtility.SaveToDisk(true);
        }
    }

    void OnApplicationQuit()
    {
        Game.SaveUtility.SaveToDisk(true);
    }

    #endregion

    /// <summary>
    /// Editor context-menu entry that adds 100 to Gem.
    /// </summary>
    [ContextMenu("Add 100 Gold")]
    void TestAddGold()
    {
        Game.StatsData.Gem += 100;
    }

}

/*
 * Collects statistics for each run from game and analytic messages into a LogData record, then
 * sends them and the purchase and session events to several analytics backends. Awake keeps the
 * first instance alive across scenes, creates an initial Log and subscribes the handlers,
 * subscribing them again after each messaging reset. GameStarted replaces Log with a fresh record,
 * and counter handlers update it during the run. GameOver fills in the finish data and calls
 * SendPlayLogs. The VelveVelLog calls come before the internet check, while the GameAnalytics and
 * Google Analytics calls are skipped when there is no connection.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnalyticManager : SingletonMono<AnalyticManager>
{
    public GoogleAnalyticsV4 GOA;
	
    /// <summary>
    /// Holds the data for one run. It is replaced at each GameStarted, so counters start at zero
    /// for every run.
    /// </summary>
    public class LogData
    {
        public float Record;
        public int CarRating;
        public string CarName;
        public int ContinueUse;
        public bool LossByHardCrash;
        public int CoinsCollected;
        /// <summary>
        /// Stays 0 when the run was not lost by a hard crash.
        /// </summary>
        public int HardCrashChunk;
        public int Level;
        public int SoftCrash;
		
        /// <summary>
        /// Seeded with a zero for each boss type so OnBossFightDamage can increment through the
        /// indexer. A type missing from this table would throw KeyNotFoundException there.
        /// </summary>
        public Dictionary<BossfightType, int> BossFightDamageTable = new Dictionary<BossfightType, int>() 
			{
				{BossfightType.BackPolice, 0},
				{BossfightType.FrontPolice, 0},
				{BossfightType.Helicopter, 0}
			};
		
        /// <summary>
        /// Gets one entry per ChunkDamage message, duplicates included, and each entry is sent as
        /// its own event.
        /// </summary>
        public List<string> ChunkDamages = new List<string>();
		
        /// <summary>
        /// Each entry is sent at game over under its ToString name.
        /// </summary>
        public List<BoosterItem> StartItemPurchase = new List<BoosterItem>();
		
        /// <summary>
        /// Filled at game over in a fixed order: Coin, Distance, Health.
        /// </summary>
        public List<string> StartItems = new List<string>();
    }
	
    /// <summary>
    /// Shown or hidden by EnableDisableOtherAnlytics.
    /// </summary>
    public GameObject OtherAnalyticsRoot;
	
    /// <summary>
    /// Gates the GameAnalytics and Google Analytics sends. When offline those events are skipped,
    /// not queued.
    /// </summary>
    private bool CanSendOtherAnalytics
    {
        get 
        {
            return SingletonMono<InternetConnectionDetector>.Instance.HasInternetConnection;
        }
    }

    public LogData Log { get; set; }
	
    /// <summary>
    /// A later copy destroys itself, so the handlers are registered by one instance only. Log is
    /// created here so counters that arrive before the first GameStarted have a record to update.
    /// </summary>
    private void Awake() 
    {
        if (SingletonMono<AnalyticManager>.HasInstance)
        {
            Destroy(gameObject);
            return;
        }
        
        SingletonMono<AnalyticManager>.Instance = this;
        DontDestroyOnLoad(gameObject);

        Log = new LogData();
		
        RegisterForEvents();
        // Makes the registrations run again after every messaging reset.
        Messaging.MessagingReset += RegisterForEvents;
    }
	
    private void Start() 
    {
        // Sends the session log once, when this persistent instance starts.
        OnSessionStart();
		
        GOA.bundleVersion = Application.version;
    }
	
    /// <summary>
    /// Enables the disable other anlytics.
    /// </summary>
    /// <param name="enable">If set to <c>true</c> enable.</param>
    public void EnableDisableOtherAnlytics(bool enable)
    {
        OtherAnalyticsRoot.SetActive(enable);
    }
    #region RegisterForEvents



    /// <summary>
    /// Registers for events.
    /// </summary>
    private void RegisterForEvents() 
    {
        // GameStarted and GameOver bracket a run: the first resets Log, the second sends it.
        Messaging.Game.Register(EventGame.GameOver, OnGameOver);
        Messaging.Game.Register(EventGame.GameStarted, OnGameStarted);
        Messaging.Analytic.Register(EventAnalytic.CoinCollect, OnCoinCollected);
        Messaging.Analytic.Register(EventAnalytic.SoftCrash, OnSoftCrash);
        Messaging.Analytic.Register<string>(EventAnalytic.ChunkDamage, OnChunkDamage);
        Messaging.Analytic.Register<BossfightType>(EventAnalytic.BossFightDamage, OnBossFightDamage);
        Messaging.Analytic.Register(EventAnalytic.ContinueUse, OnContinueUsed);
        Messaging.Analytic.Register<VirtualPurchaseInfo>(EventAnalytic.VirtualPurchase, OnVirtualPurchase);
		
        Messaging.Analytic.Register(EventAnalytic.GCMRegistered, OnGCMRegistered);
		
        // Removed before it is added, so a messaging reset keeps one transaction handler.
        SingletonMono<IABManager>.Instance.TransactionEvent -= OnTransactionEvent;
        SingletonMono<IABManager>.Instance.TransactionEvent += OnTransactionEvent;
    }
	#endregion
	
    private void OnSoftCrash() 
    {
        Log.SoftCrash++;
    }
	
    /// <summary>
    /// Sends the cashed logs.
    /// </summary>
    public void SendCashedLogs()
    {
        SingletonMono<VelveVelLog>.Instance.SendCachedLog();
    }
	
    /// <summary>
    /// Sends the debug info log.
    /// </summary>
    /// <param name="logStr">Log string.</param>
    /// <param name="stackTrace">Stack trace.</param>
    /// <param name="logType">Log type.</param>
    public void SendDebugInfoLog(string logStr, string stackTrace, LogType logType)
    {
        SingletonMono<VelveVelLog>.Instance.SendDebugInfoLog(logStr, stackTrace, logType);
    }
	
    /// <summary>
    /// Ons the virtual purchase.
    /// </summary>
    /// <param name="info">Info.</param>
    private void OnVirtualPurchase(VirtualPurchaseInfo info) 
    {
        SendVirtualPurchaseInfoLog(info.ItemName, info.Price, info.Currency);
    }


	
    /// <summary>
    /// Ons the GCM registered.
    /// </summary>
    private void OnGCMRegistered()
    {
        SingletonMono<VelveVelLog>.Instance.SendPushNotificationLog();
    }
	
    /// <summary>
    /// Ons the session start.
    /// </summary>
    private void OnSessionStart() 
    {
        SingletonMono<VelveVelLog>.Instance.SendPlayerLog();
    }
	
    /// <summary>
    /// Ons the transaction event.
    /// </summary>
    /// <param name="purchaseEvent">Purchase event.</param>
    private void OnTransactionEvent(PurchaseEvent purchaseEvent)
    {
        SingletonMono<VelveVelLog>.Instance.SendPurchaseInfoLog(purchaseEvent.PurchaseState, purchaseEvent.Token, purchaseEvent.ItemName, purchaseEvent.ExtraIfo);
        // The price goes in as a string and is parsed back to a float by SendPurchaseInfo, where a
        // value that cannot be parsed becomes 0.
        SendPurchaseInfo(purchaseEvent.PurchaseState, purchaseEvent.Token, purchaseEvent.ItemName, purchaseEvent.Price.ToString());
    }
	
    /// <summary>
    /// Ons the game started.
    /// </summary>
    private void OnGameStarted() 
    {
        // Each run starts a fresh log; level is taken at start because only finish data is gathered at game over.
        Log = new LogData { Level = Game.StatsData.Level };
    }
	
    /// <summary>
    /// Ons the game over.
    /// </summary>
    private void OnGameOver() 
    {
        Log.CarRating = Game.StatsData.CarState.CarRate;
        // Looks up the product by car id, then the body name by the selected body index. Both
        // indices must be valid for the current car data.
        Log.CarName = Game.Settings.CarData.CarProductTable[Game.StatsData.CarState.CarId].BodyNames[Game.StatsData.CarState.SelectedBody];
        Log.Record = SingletonMono<Game>.Instance.Record; 
        Log.LossByHardCrash = SingletonMono<Game>.Instance.LooseByHardCrash;
        Log.HardCrashChunk = Log.LossByHardCrash ? Player.Instance.HardCrashChunk : 0;
		
        // These appends happen once per GameOver. Because Log is replaced at GameStarted, they do
        // not carry into the next run.
        if (Player.Instance.BoosterItemCoin) 
        {
            Log.StartItems.Add("Coin");
        }
        if (Player.Instance.BoosterItemDistance) 
        {
            Log.StartItems.Add("Distance");
        }
        if (Player.Instance.BoosterItemHealth) 
        {
            Log.StartItems.Add("Health");
        }

        SendPlayLogs();
    }
	
    private void OnContinueUsed() 
    {
        Log.ContinueUse++;
    }
	
    private void OnBossFightDamage(BossfightType bossType) 
    {
        Log.BossFightDamageTable[bossType]++;
    }
	
    private void OnChunkDamage(string chunkName) 
    {
        Log.ChunkDamages.Add(chunkName);
    }
	
    private void OnCoinCollected() 
    {
        Log.CoinsCollected++;
    }
	
    /// <summary>
    /// Sends the play logs.
    /// </summary>
    public void SendPlayLogs() 
    {
        SingletonMono<VelveVelLog>.Instance.SendPlayLog();

        // The VelveVelLog play log is sent even when offline, and only the third-party sends are
        // skipped.
        if (!CanSendOtherAnalytics) return;

        SendGameAnalytics();
        SendGoogleAnalytics();
    }
	
    /// <summary>
    /// Sends the game analytics.
    /// </summary>
    private void SendGameAnalytics()
    {
        // Event ids are colon-separated paths. The car event carries its name in the id and a
        // value of 0, so it counts choices rather than measuring anything.
        GameAnalyticsSDK.GA_Design.NewEvent("gameEndless:finish:record", Log.Record);
        GameAnalyticsSDK.GA_Design.NewEvent("gameEndless:finish:carRate", Log.CarRating);
        GameAnalyticsSDK.GA_Design.NewEvent("gameEndless:finish:car_" + Log.CarName, 0f);
        // Reports collected coins as a source flow of the coin resource, with the run total as the
        // amount.
        GameAnalyticsSDK.GA_Resource.NewEvent(GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource, "coin", Log.CoinsCollected, "collectible", "coinCollect");
		
        foreach (KeyValuePair<BossfightType, int> kv in Log.BossFightDamageTable) 
        {
            // One event per seeded boss type is sent, including zeros, so three events per run.
            GameAnalyticsSDK.GA_Design.NewEvent("gameEndless:bossFight:" + kv.Key, kv.Value);
        }
		
        foreach (string chunkName in Log.ChunkDamages) 
        {
            GameAnalyticsSDK.GA_Design.NewEvent("gameEndless:chunDamage:" + chunkName);
        }
		
        // Any loss that is not a hard crash is reported as SoftCrash.
        GameAnalyticsSDK.GA_Design.NewEvent("gameEndless:finish:loosBy" + (Log.LossByHardCrash ? "HardCrash" : "SoftCrash"));
		
        foreach (BoosterItem item in Log.StartItemPurchase) 
        {
            GameAnalyticsSDK.GA_Design.NewEvent("gameEndless:startBoosItem:" + item);
        }
		
        GameAnalyticsSDK.GA_Design.NewEvent("gameEndless:finish:continue", Log.ContinueUse);
    }
	
    /// <summary>
    /// Sends the google analytics.
    /// </summary>
    private void SendGoogleAnalytics() 
    {
        // The cast truncates the record, so 1234.9 becomes 1234.
        GOA.LogEvent("gameEndless", "finish", "record", (long)Log.Record);
        GOA.LogEvent("gameEndless", "finish", "carRate", Log.CarRating);
        GOA.LogEvent("gameEndless", "finish", "car_" + Log.CarName, 0L);
        GOA.LogEvent("gameEndless", "collectible", "coinCollect", Log.CoinsCollected);
		
        foreach (KeyValuePair<BossfightType, int> kv in Log.BossFightDamageTable) 
        {
            GOA.LogEvent("gameEndless", "bossFight", kv.Key.ToString(), kv.Value);
        }
		
        foreach (string chunkName in Log.ChunkDamages) 
        {
            GOA.LogEvent("gameEndless", "chunDamage", chunkName, 0L);
        }
		
        GOA.LogEvent("gameEndless", "finish", "loosBy" + (Log.LossByHardCrash ? "HardCrash" : "SoftCrash"), 0L);
		
        foreach (BoosterItem item in Log.StartItemPurchase) 
        {
            GOA.LogEvent("gameEndless", "startBoosItem", item.ToString(), 0L);
        }
		
        GOA.LogEvent("gameEndless", "finish", "continue", Log.ContinueUse);
    }
	
    /// <summary>
    /// Sends the purchase info.
    /// </summary>
    /// <param name="purchaseState">Purchase state.</param>
    /// <param name="token">Token.</param>
    /// <param name="itemName">Item name.</param>
    /// <param name="price">Price.</param>
    public void SendPurchaseInfo(string purchaseState, string token, string itemName, string price) 
    {
        if (!CanSendOtherAnalytics) return;

        // On a parse failure TryParse writes 0, so "0.99" sends 0.99 but an empty string sends 0.
        float itemPrice = 0;
		
        float.TryParse(price, out itemPrice);
		
        GameAnalyticsSDK.GA_Design.NewEvent("purchase:" + purchaseState + ":" + itemName, itemPrice);
        // Logs a real-money item with the purchase token as the transaction id and a quantity of
        // 1. The item name serves as both name and SKU.
        GOA.LogItem(token, itemName, itemName, "realMoney", itemPrice, 1L);
    }
	
    /// <summary>
    /// Sends the virtual purchase info log.
    /// </summary>
    /// <param name="itemName">Item name.</param>
    /// <param name="price">Price.</param>
    /// <param name="currency">Currency.</param>
    public void SendVirtualPurchaseInfoLog(string itemName, int price, string currency) 
    {
        // Sent before the connection check, so this log is attempted even offline.
        SingletonMono<VelveVelLog>.Instance.SendVirtualPurchaseInfoLog(itemName, price, currency);

        if (!CanSendOtherAnalytics) return;
        
        // Reports spending as a sink flow of the given currency. The item name is used as both
        // item type and item id.
        GameAnalyticsSDK.GA_Resource.NewEvent(GameAnalyticsSDK.GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink, currency, price, itemName, itemName);
        // "0" is passed as the transaction id because virtual purchases have no store token here.
        GOA.LogItem("0", itemName, itemName, "virtual", price, 1L, currency);
    }
}

/*
 * Serializable player profile covering currency, XP and level, energy, garage ownership, item
 * upgrades, purchase and play statistics, and settings. Cash, gems, XP and level sit in SecureInt
 * wrappers behind properties. The Cash and Gem setters also add to earned and spent totals and
 * fire Messaging events. Several dictionaries sit behind getters that recreate them when null.
 * Per-car garage state is created on demand by GetGarageCarState, and the ownership and counting
 * helpers read it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class SaveData
{
    public byte[] CsvSetting;
    public int CsvSettingVersion = -1;

    public bool FanItemPurchased;
    public bool ForceUpdate;
    public int ForceUpdateVersion;
    public int HighestCash;
    public string Version = string.Empty;

    public bool AnyScoreSubmitted;
    /// <summary>
    /// The Net counters are excluded from serialization, so they hold only values set during the
    /// current session.
    /// </summary>
    [NonSerialized]
    public int NetWinCount;
    [NonSerialized]
    public int NetLooseCount;
    [NonSerialized]
    public int NetScore;
    [NonSerialized]
    public int NetRank;
    [NonSerialized]
    public int NetWinRate;

    public float BestRecord;
    public float TotalRecord;
    public int MostCrashCount;
    public int MostPoliceTakenOver;
    public int PoliceBlockageTakenOver;

    #region Serialize Dictionaries

    [SerializeField] private Dictionary<int, bool> _scoreSubmittedIds = new Dictionary<int, bool>();

    public Dictionary<int, bool> ScoreSubmittedIds
    {
        get
        {
            // Recreated when null, so the getter never returns null.
            if (_scoreSubmittedIds == null)
                _scoreSubmittedIds = new Dictionary<int, bool>();
            return _scoreSubmittedIds;
        }
        set { _scoreSubmittedIds = value; }
    }

    public bool AnyScoreSubmittedToCurrentLeaderboard()
    {
        // Keyed by the selected CarIndex, so the answer changes when another car is selected.
        return ScoreSubmittedIds.ContainsKey(CarIndex);
    }

    public bool AnyScoreSubmittedToNetLeaderboard()
    {
        // The fixed key 1000 is looked up in the same table that holds per-car ids.
        return ScoreSubmittedIds.ContainsKey(1000);
    }

    public Dictionary<int, bool> EshantionsReceivedTableData = new Dictionary<int, bool>();

    public Dictionary<int, bool> EshantionsReceivedTable
    {
        get
        {
            if (EshantionsReceivedTableData == null)
                EshantionsReceivedTableData = new Dictionary<int, bool>();
            return EshantionsReceivedTableData;
        }
    }

    public Dictionary<string, EshantionInfo> EshantionsSkuInfoTableData = new Dictionary<string, EshantionInfo>();

    public Dictionary<string, EshantionInfo> EshantionsSkuInfoTable
    {
        get
        {
            if (EshantionsSkuInfoTableData == null)
                EshantionsSkuInfoTableData = new Dictionary<string, EshantionInfo>();
            return EshantionsSkuInfoTableData;
        }
    }

    /// <summary>
    /// Built from two non-serialized counters, so it reflects only the current session's values.
    /// </summary>
    public int NetGameCount
    {
        get { return NetWinCount + NetLooseCount; }
    }

    [NonSerialized]
    public int NetLastSubmittedScoreGameCount = -1;

    public Dictionary<int, int> NetCarMatchCountTableData = new Dictionary<int, int>();

    public Dictionary<int, int> NetCarMatchCountTable
    {
        get
        {
            if (NetCarMatchCountTableData == null)
                NetCarMatchCountTableData = new Dictionary<int, int>();
            return NetCarMatchCountTableData;
        }
    }

    public int GetNetCarMatchCount(int carIndex)
    {
        // This lookup only reads, so a car with no entry gets 0 and nothing is added, unlike
        // GetCarBestScore.
        return NetCarMatchCountTable.ContainsKey(carIndex) ? NetCarMatchCountTable[carIndex] : 0;
    }

    public string BestScoreMeta = "0";

    [SerializeField] private Dictionary<int, float> _bestCarRecord = new Dictionary<int, float>();

    public Dictionary<int, float> BestCarRecord
    {
        get
        {
            if (_bestCarRecord == null)
                _bestCarRecord = new Dictionary<int, float>();
            return _bestCarRecord;
        }
        set { _bestCarRecord = value; }
    }

    public float GetCarBestScore(int index)
    {
        // A missing entry is inserted as 0 on read, so reading a car's best score also grows
        // BestCarRecord.
        if (!BestCarRecord.ContainsKey(index))
        {
            BestCarRecord[index] = 0;
        }
        return BestCarRecord[index];
    }

    public float CurrentCarBestScore
    {
        // Both accessors work on the currently selected CarIndex.
        get { return GetCarBestScore(CarIndex); }
        set
        {
            SetCarBestScore(CarIndex, value);
        }
    }

    public void SetCarBestScore(int index, float score)
    {
        BestCarRecord[index] = score;
    }

    [SerializeField] private Dictionary<string, bool> _exceptionLogsSent = new Dictionary<string, bool>();

    public Dictionary<string, bool> ExceptionLogsSent
    {
        get
        {
            if (_exceptionLogsSent == null)
                _exceptionLogsSent = new Dictionary<string, bool>();
            return _exceptionLogsSent;
        }
        set { _exceptionLogsSent = value; }
    }

    #endregion

    [SerializeField]
    private SecureInt _cash;

    public int Cash
    {
        get { return _cash.Value; }
        set
        {
            // With cash at 100, setting 150 adds 50 to TotalCoin. Setting 80 gives a diff of -20
            // and adds 20 to TotalCoinExpense. An unchanged value adds 0 to the expense total.
            int diff = value - _cash.Value;
            if (diff > 0)
                TotalCoin += diff;
            else
                TotalCoinExpense -= diff;

            _cash.Value = value;
            // CoinChange fires on every assignment, even when the value is unchanged.
            Messaging.Game.Fire(EventGame.CoinChange);
        }
    }

    [SerializeField]
    private SecureInt _gem;

    public int Gem
    {
        get { return _gem.Value; }
        set
        {
            // Same bookkeeping as Cash: gains go to TotalGem and losses go to TotalGemExpense, and
            // GemChange fires on every assignment.
            int diff = value - _gem.Value;
            if (diff > 0)
                TotalGem += diff;
            else
                TotalGemExpense -= diff;
            
            _gem.Value = value;
            Messaging.Game.Fire(EventGame.GemChange);
        }
    }

    public int ContinueChanceCount = 3;

    /// <summary>
    /// Field initializers run before this body, so the 5 assigned to EnergySize and Energy here
    /// replaces their zero initializers. A new profile starts with 10 gems, 100 cash, level and XP
    /// 0, and a full energy bar with the refill clock at the current UTC time.
    /// </summary>
    public SaveData()
    {
        _gem = new SecureInt(10);
        _cash = new SecureInt(100);
        Level = 0;
        XP = 0;
        EnergyLastRefillTime = DateTime.UtcNow;
        EnergySize = 5;
        Energy = EnergySize;

        ScoreSubmittedIds = new Dictionary<int, bool>();
    }

    public Dictionary<int, bool> MusicsBought = new Dictionary<int, bool>();
    public Dictionary<int, bool> CarMusicsBought = new Dictionary<int, bool>();
    public string SelectedMusicName = string.Empty;
    public Dictionary<string, bool> BlockedSongs = new Dictionary<string, bool>();

    public int SwitchCount = 0;
    public int NitroCount = 0;

    public bool MusicMute = false;
    public bool FxMute = false;
    public bool EnergyWasFull = true;

    public bool SeenTutorial = false;
    public bool TapControl = false;
    public bool RepeatOnce = false;
    public int EnergySize = 0;
    public int Energy = 0;
    public Dictionary<GiftType, bool> GiftsRecieved = new Dictionary<GiftType, bool>();
    public DateTime LastDailyGiftTime = DateTime.MinValue;
    public Queue<DateTime> LastAdPlayGifts = new Queue<DateTime>();

    public void SetEnergy(int value)
    {
        Energy = value;
        if (Energy < 0)
            Energy = 0;
        if (Energy > EnergySize)
            Energy = EnergySize;

        // The value is first clamped to 0..EnergySize. The refill clock restarts only when exactly
        // one unit is missing. With EnergySize 5, SetEnergy(4) resets it while SetEnergy(3) or
        // SetEnergy(9) does not. EnergyChange fires in every case.
        if (EnergySize - Energy == 1)
            EnergyLastRefillTime = SingletonMono<InternetTime>.Instance.CurrentTime;

        Messaging.Game.Fire(EventGame.EnergyChange);
    }

    public int GamesToGiveSpecialOffer = -1;
    public int GamesToShowRateScreen = -1;
    public int GamesToShowTelegramScreen = -1;
    public bool DontShowRateScreen;
    public bool DontShowTelegramScreen;

    public int TotalCoinExpense = 0;
    public int TotalCoin = 0;
    public int TotalPurchases = 0;
    public int TotalPlayTime = 0;
    public int TotalGemPurchase = 0;
    public int TotalGem = 0;
    public int TotalGemExpense = 0;
    public int TotalExpenseGemForCar = 0;
    public int TotalExpenseCoinForCar = 0;
    public int TotalExpenseGemForKit = 0;
    public int TotalExpenseCoinForKit = 0;
    public int TotalExpenseGemForWheel = 0;
    public int TotalExpenseCoinForWheel = 0;
    public int TotalExpenseCoinForSpoiler = 0;
    public int TotalExpenseGemForSpoiler = 0;
    public int TotalExpenseCoinForColor = 0;
    public int TotalExpenseGemForColor = 0;
    public int TotalExpenseGemFor2XCoin = 0;
    public int TotalExpenseGemFor2XDistance = 0;
    public int TotalExpenseGemForExtraHealth = 0;

    public int LastMapPoint = 0;
    public int AccountVersion = 0;
    public int AccountNumber = -1;
    public string Password = string.Empty;
    public string ProfileName = "Guest";
    public string Email = string.Empty;

    public int LastVersion
    {
        get;
        set;
    }
    public DateTime EnergyLastRefillTime;

    public int SP_Level;
    public int CarIndex;

    [SerializeField]
    private SecureInt _XP = new SecureInt(0);

    public int XP
    {
        get { return _XP.Value; }
        set { _XP.Value = value; }
    }

    public void SetXP(int xp)
    {
        // XPChange fires only on a real change. Assigning XP directly fires nothing.
        if (xp != XP)
        {
            XP = xp;
            Messaging.Game.Fire(EventGame.XPChange);
        }
    }

    [SerializeField]
    private SecureInt _level = new SecureInt(0);

    public int Level
    {
        get { return _level.Value; }
        set { _level.Value = value; }
    }

    public void SetLevel(int level)
    {
        // An unchanged level fires nothing. Otherwise both the game channel and the stats channel
        // (with the new level) are notified, so listeners like NextLevelProgress refresh.
        if (level == Level)
            return;

        Level = level;
        Messaging.Game.Fire(EventGame.LevelChange);
        Messaging.Stats.Fire(EventStatChange.LevelChange, Level);
    }

	private Dictionary<int, GarageCarState> _garageState = new Dictionary<int, GarageCarState>();

	public GarageCarState GetGarageCarState(int carIndex)
	{
		// A car seen for the first time gets a default state, and car 0 also starts owned.
		if (!_garageState.ContainsKey(carIndex))
		{
            _garageState[carIndex] = new GarageCarState();
			if(carIndex == 0)
			{
                _garageState[carIndex].CarId = carIndex;
                _garageState[carIndex].Owned = true;
			}
		}

        // CarId is set to the key on every call, so states created by AddToOwnedCars also get it
        // once read here.
        _garageState[carIndex].CarId = carIndex;
        return _garageState[carIndex];
	}

    public void ReleaseCarPackage(int carIndex)
    {
    }

    public GarageCarState CarState
    {
        get
        {
           return GetGarageCarState(CarIndex);
        }
    }

    public int SpecialAdSeenCode = 0;

	[System.Obsolete]
	public int NitroDurationLevel;

	public string NotficationId = "-1";
	public string OneSignalId = "-1";

    public int LeagueLevel;
	public int DistanceCovered;
    public int DistanceCoveredWithoutHit;
	public int PlayerCrashed;
	public int PlayerHit;
	public int NitroUsed;
	public int AnyItemCollectCount;
	public int InvincItemCarHit;
	public int PoliceItemCarHit;
	public int RollerItemCarHit;
	public int RecordByScoreBoosterActive;
	public int SessionCount;
	public int PlayCount;
	public int BossFightPassed;
	public int OvertakeCount;
	public int PoliceTakeover;
	public int PoliceTakeoverNitro;
	public int PoliceMadeToCrash;
	public int PassUnderKameon;
	public int Busted;
    public int HardHit;
    public int SoftHit;
	public int BossFightPassedFrontPolice;
	public int BossFightPassedHelicopter;
	public int BossFightPassedBackPolice;
	public int BossFightLoose;
	public int JumpCount;
	public int CoinCollect;
	public int SongChange;
	public int SettingScreen;
	public int InfoScreen;
	public int StoreScreen;
	public int MissionScreen;

    public bool BoosterItemHealth;
    public bool BoosterItemCoin;
    public bool BoosterItemRecord;
    public bool BoosterItemXP;
    /// <summary>
    /// True only when all four booster flags are set.
    /// </summary>
    public bool AllBoostersPurchased
    {
        get
        {
            return BoosterItemCoin && BoosterItemHealth && BoosterItemRecord && BoosterItemXP;
        }
    }

	private bool _paidAnything = false;
	public bool PaidAnything
	{
		get{ return _paidAnything;}
		set
		{
			_paidAnything = value;
			// PaidAnItem fires on every assignment of true, repeats included. Assigning false
			// fires nothing.
			if(_paidAnything)
				Messaging.Game.Fire(EventGame.PaidAnItem);
		}
	}

	public BoxedValueType<int> InvincibilityDurationLevel = 0;
	public BoxedValueType<int> DistanceBoosterDurationLevel  = 0;
	public BoxedValueType<int> PoliceItemDurationLevel = 0;
	public BoxedValueType<int> RollerItemDurationLevel = 0;

	public BoxedValueType<int> GetUpgradeLevel(InAppProduct upgradableItem)
    {
        // A null roller level is reset to 0 before the table is built. The other entries are used
        // as they are.
        if (RollerItemDurationLevel == null)
        {
            RollerItemDurationLevel = 0;
        }
		var level = new Dictionary<InAppProduct, BoxedValueType<int>>()
		        {
		        { InAppProduct.UpgradeInvincibility, InvincibilityDurationLevel },
				{ InAppProduct.UpgradeDistanceBooster,DistanceBoosterDurationLevel },
				{ InAppProduct.UpgradePoliceTransform,PoliceItemDurationLevel }
				,{ InAppProduct.UpgradeNitro,NitroItemDurationLevel }
				,{ InAppProduct.UpgradeRoller,RollerItemDurationLevel }
	    };
	    
	    
	    // The table is rebuilt on each call and covers five products. Any other product makes the
	    // indexer throw KeyNotFoundException.
	    return level[upgradableItem];
    }

	public BoxedValueType<int> NitroItemDurationLevel = 0;
	public Dictionary<string, int> ItemBoughtCountTable = new Dictionary<string, int>();
	public Dictionary<string, int> ItemCollectedCountTable = new Dictionary<string,int>();

	public void IncreamentItemBoughtCount(string itemName){
		// The first purchase of a name stores 1, and later purchases increment it.
		if (!ItemBoughtCountTable.ContainsKey(itemName)) {
			ItemBoughtCountTable.Add(itemName,1);
		} else {
			ItemBoughtCountTable[itemName]++;
		}
	}

	public void IncreamentItemCollectCount(string itemName){
		// The overall collect counter rises on every call, whatever the item name.
		AnyItemCollectCount++;
		if (!ItemCollectedCountTable.ContainsKey(itemName)) {
			ItemCollectedCountTable.Add(itemName,1);
		} else {
			ItemCollectedCountTable[itemName]++;
		}
	}

    public Dictionary<string, int> CompletedMissionLevelTable = new Dictionary<string, int>();
    public int[] SelectedMissions = new int[0];

    public Dictionary<string, int> CounterMissionStartingValueTable = new Dictionary<string, int>();


	public void AddToOwnedCars(int carIndex, int bodyIndex){
		// Creates the car's state if needed and records the body only once. Owned and CarId are
		// not touched here.
		if (!_garageState.ContainsKey (carIndex)) {
			_garageState [carIndex] = new GarageCarState ();
		}

		GarageCarState state = _garageState [carIndex];
		if (!state.OwnedBodies.Contains (bodyIndex)) {
			state.OwnedBodies.Add (bodyIndex);
		}
	}

	public bool OwnedCarKit(int carIndex, int bodyIndex){
		// Unknown cars return false without creating state, unlike GetGarageCarState.
		if (!_garageState.ContainsKey (carIndex)) {
			return false;
		}

		GarageCarState state = _garageState [carIndex];
		if (!state.OwnedBodies.Contains (bodyIndex)) {
			return false;
		}

		return true;
	}
	
	public bool OwnedCar(int carIndex){

		// Car 0 counts as owned without a lookup. Other indices go through GetGarageCarState,
		// which may create a state.
		if (carIndex == 0) {
			return true;
		}

		return GetGarageCarState (carIndex).Owned;
	}

	public int NumberOwnedCars(){
		// Counts states with a non-zero CarId that are owned or have an unlocked package, then
		// adds 1 for car 0, which the filter leaves out. States for car 0, an owned car 2 and an
		// unowned car 3 give 2.
		return _garageState.Values.Count (s => {
            return s.CarId != 0 && (s.Owned || s.UnlockedPackage);
        }) + 1;
	}

	public int NumberOwnedBodies(){

        // Counts owned cars that have an unlocked package or more than one owned body.
        return _garageState.Values
            .Where(s => s.Owned)
            .Count(s => s.UnlockedPackage || s.OwnedBodies.Count > 1);
	}

	public int NumberOwnedWheels(){
		// Each owned car adds its wheel count minus one, so a car with 3 owned wheels adds 2.
		return _garageState.Values.Where (s => s.Owned).Sum (s => s.NumOwnedWheels() - 1);
	}

	public int NumberOwnedSpoilers(){
		return _garageState.Values.Where (s => s.Owned).Sum (s => s.NumOwnedSpoilers() - 1);
	}

	public bool CarMusicIsBought(int carIndex){
		// True when the music was bought for this car or its package is unlocked. The package
		// check may create the car's garage state.
		return CarMusicsBought.ContainsKey(carIndex) || GetGarageCarState(carIndex).UnlockedPackage;
	}
}

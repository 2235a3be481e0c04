/*
 * A ScriptableObject holding the game's tuning values, such as energy costs, continue timings,
 * network-match ranges, chunk distances, scores and prices, along with references to the other
 * data assets. It is reached through the static Instance, which OnEnable sets or the getter finds
 * among loaded objects. ExtractSettings is the entry point for spreadsheet data: it overwrites the
 * fields from sheet rows parsed into column-name dictionaries, filling levels, police variations,
 * main settings, cumulative XP thresholds and car data in that order. The booster-price and
 * super-item-prefab tables are built on first read and cached. Later edits to their source fields
 * show up only if the table is replaced through its setter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

public partial class GameDesignSettings : ScriptableObject
{
    public const int MaxTuneLevel = 4;
    public const int MaxEnergySize = 9;
    public const string FilePath = "/Data/DesignSettings.xls";

    public const string SPLevelsSheetName = "SPLevels";
    public const string PoliceVariationsSheetName = "PoliceVariations";
    public const string SettingsSheetName = "Settings";
    public const string LevelScoreSheetName = "LevelScore";
    public const string CarsSheetName = "Cars";

    public int BundleVersion = 807;
    public float VsyncTrackChangeCompensation = 0.2f;
    public float StopGameDuration = 2.0f;
    public int EnergyRefillInterval = 1000;
    public int EnergyFillPrice = 5;
    public float SpeedPenaltyOnContinue = 2.0f;
    public FloatRange FakeRivalRecordRange = new FloatRange { Min = 500, Max = 1000 };

    public float NetMatchMaxDeviationPercent = 100;
    public float NetGameWinCoinRewardPercent = 0.1f;
    public float NetGameGoalRecordMod = 10;
    public IntRange NetGameDurationRange = new IntRange { Min = 30, Max = 40 };
    public float NetBotOffset = 0.2f;
    public IntRange NetBotWinRateRange = new IntRange { Min = 40, Max = 60 };
    public FloatRange NetBotRankRange = new FloatRange { Min = 40, Max = 60f };
    public float NetWinnerBotChance = 0.3f;
    public int NetMaxWaitForMatchMake = 50;
    public int NetJoinRandomTryCount = 2;
    public int NetRematchWaitDuration = 10;

    public int FirstContinuePrice = 1;

    /// <summary>
    /// NonSerialized keeps these URLs out of the saved asset, so they are null after load until
    /// code assigns them at runtime.
    /// </summary>
    [NonSerialized]
    public string OnlineSettingsUrl;
    [NonSerialized]
    public string OnlineSettingsUrlCSV;
    [NonSerialized]
    public string OnlineSettingsUrlBackup;
    [NonSerialized]
    public string OnlineSettingsUrlBackupCSV;
    public bool OnlineSettingLoaded { get; set; }
    private static GameDesignSettings _instance;
    /// <summary>
    /// When no instance is cached, the getter searches every loaded GameDesignSettings object,
    /// assets included, and caches the result. DefaultIfEmpty(null).Single() returns null when none
    /// is loaded, so the next read searches again. It throws InvalidOperationException when more
    /// than one is loaded.
    /// </summary>
    public static GameDesignSettings Instance {
        get {
            if (_instance != null) {
                return _instance;
            }
            return Instance = Resources.FindObjectsOfTypeAll<GameDesignSettings>().DefaultIfEmpty(null).Single();
        }
        set {
            _instance = value;
        }
    }

    /// <summary>
    /// Unity calls this when the asset is loaded or enabled. It claims the singleton slot,
    /// replacing any earlier instance, and publishes its own AudioDataBase so both singletons refer
    /// to the same asset.
    /// </summary>
    void OnEnable() {
        Instance = this;
        SingletonScriptable<AudioDataBase>.Instance = this.AudioDataBase;
    }
    
    public Language Language;
    public LocalizationManager LocalizationManager { get; set; }
    public GameMode GameMode;

    /// <summary>
    /// Not serialized, so it starts at 0 on every load; CurrentSPLevel stays null until the index
    /// setter runs.
    /// </summary>
    [NonSerialized]
    private int _currentSPLevelIndex;
    public bool ShowTutorial;

    public float DistanceScaler = 1.0f;

    public AudioDataBase AudioDataBase;
    public CarData CarData;
    public LevelDefinition LevelDefinition;
    public PrefabChunkStorage ChunkStorage;

    #region Net Settings

    public List<SuperItem> NetSuperItemBasket;
    public DesignChunkSettings NetChunkDesign;

    #endregion

    /// <summary>
    /// Reads PlayerLevelsXp at the player's current level; after ExtractSettings that array holds
    /// running totals, not per-level amounts. A level at or past the array length throws.
    /// </summary>
    public int CurrentPlayerLevelSetting {
        get {
            return PlayerLevelsXp[Game.StatsData.Level];
        }
    }
    public DesignChunkSettings CurrentChunkDesign { get; set; }

    public SinglePlayerLevel CurrentSPLevel { get; set; }
    /// <summary>
    /// The setter keeps CurrentSPLevel in step by looking the new index up in SinglePlayerLevels;
    /// an out-of-range index throws from that lookup.
    /// </summary>
    public int CurrenSPLevelIndex
    {
        get { return _currentSPLevelIndex; }
        set
        {
            _currentSPLevelIndex = value;
            CurrentSPLevel = SinglePlayerLevels[CurrenSPLevelIndex];
        }
    }

    public LevelChunkDesign[] EndlessChunkDesigns;

    public MusicDataBase MusicDataBase;
    public UpgradeDefinition UpgradeDefinition;
    public ObjectTypeDefinition ObjectTypeDefinition;

    public LocalizationConfig LocalizationConfig;
    public TipDatabase TipDatabase;

    public int[] EnergySizeUpgradePrices;

    public CompetetiveGameInfo CompetetiveGameInfo { get; set; }

    public TuningParameters PlayerCarParameters { get; set; }

    public float SpeedIncreaseOnTap;

    public float ContinueDelayBeforeButton = 2;
    public float ContinueChanceDuration = 3;

    public float ContinueBackToGameDuration = 2;

    [Serializable]
    public class LevelChunkDesign
    {
        public DesignChunkSettings ChunkSettings;
        public int MaxLevel;
    }

    [Serializable]
    public class GiftProbabilityPair
    {
        public bool Gem;
        public int Amount;
        public int Probabilty;
    }

    public GiftProbabilityPair[] GemGiftProbabilities, AdPlayGiftProbabilities;
    public SpecialOfferSetting SpecialOfferSetting;

    public Vector3 TrafficCarColliderCenter = Vector3.zero, TrafficCarColliderSize = Vector3.one;

    public IntRange RateScreenDelayRange;

    public GameObject GroundCollider;
    public float TurnAnimationSpeed = 2.3f;

    public float MinSwipePercent = 0.04f;
    public float MinSwipePercentForNitro = 0.2f;

    public int EndlessEnergyCost = 1, SPLevelEnergyCost = 2;

    #region Collectible Settings
    
    public float CollectibleBigCoinChance = 0.9f;

    #endregion

    #region ChunkRelated

    public float ChunkCollectibleProbability = 0.5f;

    #endregion

    public BossfightType[] BossfightTypes = new BossfightType[] {
        BossfightType.FrontPolice,
        BossfightType.BackPolice,
        BossfightType.Helicopter
    };

    public int SmallCoinScore = 1, BigCoinScore = 3;

    #region Booster item stuff

    [Serializable]
    public class BoosterItemPrice
    {
        public BoosterItem BoosterType;
        public int SingleRunPrice = 1;
    }

    public BoosterItemPrice[] BoosterItemPrices;
    private Dictionary<BoosterItem, BoosterItemPrice> _boosterItemPrice;
    /// <summary>
    /// Built on first read by keying BoosterItemPrices on BoosterType. Duplicate types throw
    /// ArgumentException there, and a null array throws as well.
    /// </summary>
    public Dictionary<BoosterItem, BoosterItemPrice> BoosterItemPriceTable
    {
        get
        {
            if(_boosterItemPrice == null)
            {
                _boosterItemPrice = BoosterItemPrices.ToDictionary(price => price.BoosterType);
            }
            return _boosterItemPrice;
        }
        set { _boosterItemPrice = value; }
    }

    public GameObject SmallCoinPrefab, BigCoinPrefab;
    public GameObject ItemNitroPrefab, ItemEliminatePolicePrefab, 
        ItemPoliceTransformPrefab, ItemHealthPrefab, ItemIniviniciblityPrefab, ItemDistanceBoosterPrefab, ItemGemPrefab,
        ItemRollerPrefab;

    private Dictionary<SuperItem, GameObject> _superItemPrefabTable;
    /// <summary>
    /// Maps each listed SuperItem to its prefab field. The prefab references are captured when the
    /// table is first built, so a field reassigned later is not seen until a new table is set.
    /// </summary>
    public Dictionary<SuperItem, GameObject> SuperItemPrefabTable { get {
            if (_superItemPrefabTable == null)
            {
                _superItemPrefabTable = new Dictionary<SuperItem, GameObject>
                {
                    {SuperItem.Nitro, ItemNitroPrefab},
                    {SuperItem.DistanceBooster, ItemDistanceBoosterPrefab},
                    {SuperItem.Invincibility, ItemIniviniciblityPrefab},
                    {SuperItem.PoliceTransform, ItemPoliceTransformPrefab},
                    {SuperItem.Health, ItemHealthPrefab},
                    {SuperItem.Gem, ItemGemPrefab},
                    {SuperItem.Roller, ItemRollerPrefab}
                };
            }
            return _superItemPrefabTable;
        } set { _superItemPrefabTable = value; } }

	#endregion

    public int DefaultSoftDamage;
    /// <summary>
    /// As an auto-property it is not serialized by Unity, unlike DefaultSoftDamage, so it is 0
    /// after each load until set in code.
    /// </summary>
    public int DefaultHardDamage { get; set; }

    #region Traffic Setting

    [Serializable]
    public class OvertakeSpriteNames
    {
        public string[] SpriteNames;
    }
    public OvertakeSpriteNames[] OvertakesSpriteNames;

    #endregion

    [Serializable]
    public class MapPointDefinition
    {
        public int Distance;
        public int Xp;
        public int Coin;
        public int Gem;
        public string Name = "Point ";
    }

    public MapPointDefinition[] MapPoints;

    public SinglePlayerLevel[] SinglePlayerLevels;

    public PoliceSetting PoliceSettings;

    /// <summary>
    /// An index past the last entry falls back to the first sprite of entry 0; a valid index picks
    /// a random sprite from that entry. A negative index throws.
    /// </summary>
    public string GetOvertakeSpriteName(int overtakeType) {
        if (overtakeType > OvertakesSpriteNames.Length - 1) {
            return OvertakesSpriteNames[0].SpriteNames[0];
        }
        var item = OvertakesSpriteNames[overtakeType];
        return item.SpriteNames.GetRandomElement();
    }

	/// <summary>
	/// ExtractMainSettings overwrites these four values with integers parsed from the sheet.
	/// </summary>
	public int EnvChunkSize = 30;
    public float LoadDistance = 200.0f;
    public float ActiveDistance = 150.0f;
    public float DeactivateDistance = 100.0f;

    public Vector2 PoliceDelayRange = new Vector2(0.25f, 0.25f);
    public float[] OvertakeScores;
	public int[] PlayerLevelsXp;
    public int[] PoliceLevelScores;

    public float TakeoverScoreMultiplierOnPolice = 1;

    /// <summary>
    /// Creates a fresh manager on every call and registers it as the global
    /// LocalizationManager.Instance. It then loads from LocalizationConfig's resources path and
    /// applies the serialized Language, so Language must be set beforehand.
    /// </summary>
    public void InitLocalization() {
		LocalizationManager = new LocalizationManager();
        global::LocalizationManager.Instance = LocalizationManager;
        LocalizationManager.Init(LocalizationConfig.ResourcesPath);
        LocalizationManager.ChangeLanguage(Language);
    }

    public enum StartingGameResult
    {
        Success,
        NeedRepair,
        NoEnergy
    }

    /// <summary>
    /// Checks repair first, then energy. Energy is only compared here, never subtracted. Only on
    /// success does it count part usage and save without the flag.
    /// </summary>
    public StartingGameResult NewGameStrarted() {
        if (Game.StatsData.CarState.NeedRepair()) {
            return StartingGameResult.NeedRepair;
        }
        // The mode is read from the singleton Instance, not this object. With the defaults,
        // SPEndless costs 1 and every other mode costs 2, so a player with 1 energy starting a
        // level gets NoEnergy.
        var energyCost = Instance.GameMode == GameMode.SPEndless ? EndlessEnergyCost : SPLevelEnergyCost;
		if (energyCost > Game.StatsData.Energy) {
			return StartingGameResult.NoEnergy;
        }
        Game.StatsData.CarState.IncreamentPartsUsages();
        Game.SaveUtility.SaveToDisk(false);
        return StartingGameResult.Success;
    }

    /// <summary>
    /// Each table is a list of rows mapping column names to cell text, except settingsTable, which
    /// is one row. target.PoliceSettings and target.CarData must already exist, because their
    /// contents are replaced in place.
    /// </summary>
    public static void ExtractSettings(GameDesignSettings target, 
                                       List<Dictionary<string, string>> spLevelTables,
                                       List<Dictionary<string, string>> policeVariationsTables,
                                       Dictionary<string, string> settingsTable,
                                       List<Dictionary<string, string>> levelScoreTables,
                                       List<Dictionary<string, string>> carsTables)
    {
        target.SinglePlayerLevels = GetSPLevels(spLevelTables);
        target.PoliceSettings.PoliceVariations = GetPoliceVariations(policeVariationsTables);
        ExtractMainSettings(target, settingsTable);

        // Every row must have an integer XP column. Parsing uses the current culture, unlike the
        // float fields, which use the invariant culture.
        target.PlayerLevelsXp = levelScoreTables.Select(row => int.Parse(row["XP"])).ToArray();
        // The running sum turns per-level XP into cumulative thresholds. For example, rows 100,
        // 150 and 200 become 100, 250 and 450.
        var remaining = 0;
        for (int i = 0; i < target.PlayerLevelsXp.Length; i++)
        {
            remaining += target.PlayerLevelsXp[i];
            target.PlayerLevelsXp[i] = remaining;
        }
        ExtractCarData(target.CarData, carsTables);
    }

	/// <summary>
	/// Every column read here is required, and a missing one throws KeyNotFoundException.
	/// NetRematchWaitDuration is the only exception. Integers parse with the current culture and
	/// floats with the invariant one.
	/// </summary>
	public static void ExtractMainSettings(GameDesignSettings target, Dictionary<string, string> row)
    {
        target.OvertakeScores = Utility.GetArrayFromString(row["OvertakeScores"], s => float.Parse(s, CultureInfo.InvariantCulture));

        target.EnvChunkSize = int.Parse(row["EnvChunkSize"]);
        // The distances are float fields but are parsed with int.Parse, so sheet text with a
        // fractional part fails to parse.
        target.LoadDistance = int.Parse(row["LoadDistance"]);
        target.ActiveDistance = int.Parse(row["ActiveDistance"]);
        target.DeactivateDistance = int.Parse(row["DeactivateDistance"]);

        var range = Utility.GetArrayFromString(row["PoliceDelayRange"], s => float.Parse(s, CultureInfo.InvariantCulture));
        // The first two parsed values become x and y. A list with fewer than two values throws.
        target.PoliceDelayRange = new Vector2(range[0], range[1]);
        target.PoliceLevelScores = Utility.GetArrayFromString(row["PoliceLevelScores"], int.Parse);

        // The float multiplier is parsed as an integer, so only whole numbers are accepted.
        target.TakeoverScoreMultiplierOnPolice = int.Parse(row["TakeoverScoreMultiplierOnPolice"]);
        target.NetGameWinCoinRewardPercent = float.Parse(row["NetGameWinCoinRewardPercent"], CultureInfo.InvariantCulture);
        target.NetBotOffset = float.Parse(row["NetBotOffset"], CultureInfo.InvariantCulture);
        var intRange = Utility.GetArrayFromString(row["NetBotWinRateRange"], int.Parse);
        target.NetBotWinRateRange = new IntRange(intRange[0], intRange[1]);
        intRange = Utility.GetArrayFromString(row["NetGameDurationRange"], int.Parse);
        target.NetGameDurationRange = new IntRange(intRange[0], intRange[1]);
        range = Utility.GetArrayFromString(row["NetBotRankRange"], s => float.Parse(s, CultureInfo.InvariantCulture));
        target.NetBotRankRange = new FloatRange(range[0], range[1]);

        target.NetWinnerBotChance = float.Parse(row["NetWinnerBotChance"], CultureInfo.InvariantCulture);
        target.NetMaxWaitForMatchMake = int.Parse(row["NetMaxWaitForMatchMake"]);
        target.NetJoinRandomTryCount = int.Parse(row["NetJoinRandomTryCount"]);
        // When this column is absent, the field keeps its current value, which is 10 on a fresh
        // asset.
        if (row.ContainsKey("NetRematchWaitDuration"))
        {
            target.NetRematchWaitDuration = int.Parse(row["NetRematchWaitDuration"]);
        }

        target.EnergyFillPrice = int.Parse(row["EnergyFillPrice"]);
        target.EnergyRefillInterval = int.Parse(row["EnergyRefillInterval"]);
        target.EnergySizeUpgradePrices = Utility.GetArrayFromString(row["EnergySizeUpgradePrices"], int.Parse);
        // Each number is cast straight to SuperItem without checking that the value is defined in
        // the enum.
        target.NetSuperItemBasket = Utility.GetArrayFromString(row["NetSuperItemBasket"], int.Parse).Select(i => (SuperItem)i).ToList();
    }

    /// <summary>
    /// Builds one level per row, in row order. The new array replaces the old one, so inspector-set
    /// ChunkDesign and Missions on earlier entries are lost.
    /// </summary>
    public static SinglePlayerLevel[] GetSPLevels(List<Dictionary<string, string>> table)
    {
        var levels = new SinglePlayerLevel[table.Count];
        for (int i = 0; i < table.Count; i++)
        {
            var row = table[i];
            levels[i] = SinglePlayerLevel.CreateFromDataRow(row);
        }
        return levels;
    }

    /// <summary>
    /// Builds one police variation per row, in row order, replacing the whole previous array.
    /// </summary>
    public static PoliceVariationSetting[] GetPoliceVariations(List<Dictionary<string, string>> table)
    {
        var variations = new PoliceVariationSetting[table.Count];
        for(var i = 0; i < table.Count; i++)
        {
            var row = table[i];
            variations[i] = PoliceVariationSetting.CreateFromDataRow(row);
        }
        return variations;
    }

    /// <summary>
    /// Assigns each car its list position as GarageIndex, then pairs car i with row i. The table
    /// needs at least as many rows as there are cars, or the row lookup throws
    /// ArgumentOutOfRangeException; extra rows are ignored.
    /// </summary>
    public static void ExtractCarData(CarData target, List<Dictionary<string, string>> table)
    {
        for(var i = 0; i < target.CarProducts.Count; i++)
        {
            target.CarProducts[i].GarageIndex = i;
        }
        for (int i = 0; i < target.CarProducts.Count; i++)
        {
            var row = table[i];
            CarProduct.ExtractFromDataTable(target.CarProducts[i], row);
        }
    }
}

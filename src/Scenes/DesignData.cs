/*
 * Builds the game's design data in code: Register adds one factory under SettingsPath plus one per
 * font name, and the Settings property fetches the settings asset from EngineLoop by that same
 * key, so Register must run before Settings is first read. Build makes a new GameDesignSettings,
 * copies the three static settings onto it, then runs each Fill step, each of which writes its own
 * fields or sub-assets. The Fa flag picks the mission texts, so it has to be set before Build
 * runs. Several small helpers build clips, tips, missions and levels from plain arguments.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's design data (GameDesignSettings and the assets it holds) in the plainest set that lets every
/// part of the game run. Cars and parts are filled by DesignData.Cars.cs, chunks, police and collectibles by
/// DesignData.Race.cs.
/// </summary>
public static partial class DesignData
{
    /// <summary>
    /// One key serves both RegisterAsset in Register and the lookup in Settings, so changing it
    /// here keeps the two in step.
    /// </summary>
    public const string SettingsPath = "DesignSettings";

    /// <summary>Font prefabs LocalizationManager loads from "Loc/Font/" + the tables' FontData names.</summary>
    public static readonly string[] FontNames = { "Fa_Font", "Fa_Outline", "En_Font", "En_Outline" };

    /// <summary>Setting: where LoadScene fetches the CSV settings zip (env GAME_SETTINGS_CSV_URL). Its host is
    /// sent to the server stand-in by the host map, which zips src/Resources/Server/DesignSettings/.</summary>
    public static string SettingsCsvUrl = Environment.GetEnvironmentVariable("GAME_SETTINGS_CSV_URL") ?? "http://www.settings.example/DesignSettings.zip";

    /// <summary>Setting: the backup address of the CSV settings zip (env GAME_SETTINGS_CSV_BACKUP_URL).</summary>
    public static string SettingsCsvBackupUrl = Environment.GetEnvironmentVariable("GAME_SETTINGS_CSV_BACKUP_URL") ?? "http://www.settings-backup.example/DesignSettings.zip";

    /// <summary>Setting: the language of the texts (env GAME_LANGUAGE, Fa or En; Fa when unset).</summary>
    public static Language Language = Environment.GetEnvironmentVariable("GAME_LANGUAGE") == "En" ? Language.En : Language.Fa;

    /// <summary>
    /// This is an explicit cast, so an asset under this key that is not a GameDesignSettings throws
    /// InvalidCastException. Each read goes back through EngineLoop.Asset, so the result depends on
    /// what that call returns for the key.
    /// </summary>
    public static GameDesignSettings Settings { get { return (GameDesignSettings)EngineLoop.Asset(SettingsPath); } }

    /// <summary>
    /// Build is handed over as a factory and not called here. The settings are made only when
    /// EngineLoop asks for the asset.
    /// </summary>
    public static void Register()
    {
        EngineLoop.RegisterAsset(SettingsPath, Build);
        foreach (var fontName in FontNames)
        {
            // Each lambda keeps its own copy of the loop value, so each factory names its
            // GameObject after its own font. The four keys become "Loc/Font/Fa_Font" through
            // "Loc/Font/En_Outline".
            var name = fontName;
            EngineLoop.RegisterAsset("Loc/Font/" + name, () =>
            {
                var font = new GameObject(name);
                // The factory returns a bare GameObject carrying only a tk2dFontData component,
                // with no font data filled in.
                font.AddComponent<tk2dFontData>();
                return font;
            });
        }
    }

    /// <summary>
    /// The three environment-driven settings are copied before any Fill step, and they hold
    /// whatever the public static fields contain at the moment Build runs. Reassigning those fields
    /// after that has no effect on a settings object already built.
    /// </summary>
    static GameDesignSettings Build()
    {
        var settings = ScriptableObject.CreateInstance<GameDesignSettings>();
        settings.name = "GameDesignSettings";
        settings.OnlineSettingsUrlCSV = SettingsCsvUrl;
        settings.OnlineSettingsUrlBackupCSV = SettingsCsvBackupUrl;
        settings.Language = Language;
        FillCars(settings);
        FillRace(settings);
        FillMain(settings);
        FillAudio(settings);
        FillMusic(settings);
        FillTips(settings);
        FillMissions(settings);
        FillLevels(settings);
        return settings;
    }

    static partial void FillCars(GameDesignSettings settings);
    static partial void FillRace(GameDesignSettings settings);

    /// <summary>
    /// This is read when each mission is built, not when it is shown. The Description chosen by
    /// NewMission stays in the language that was set at build time.
    /// </summary>
    static bool Fa { get { return Language == Language.Fa; } }

    /// <summary>Prices, gifts, offers, map points, upgrades and the values the CSV settings replace (kept
    /// equal to the CSV files, so a first run without the server plays the same).</summary>
    static void FillMain(GameDesignSettings s)
    {
        // A new LocalizationConfig instance is made for each settings object. Only its
        // ResourcesPath is set here.
        s.LocalizationConfig = ScriptableObject.CreateInstance<LocalizationConfig>();
        s.LocalizationConfig.ResourcesPath = "Assets/Resources/Loc";

        s.EnergyFillPrice = 5;
        s.EnergyRefillInterval = 600;
        // There are ten entries, and the first six cost nothing. An index from 6 to 9 costs 20 to
        // 50.
        s.EnergySizeUpgradePrices = new[] { 0, 0, 0, 0, 0, 0, 20, 30, 40, 50 };

        // The Probabilty weights add up to 100 (50+30+15+5), and the ad gifts below add up to 100
        // as well (70+30). When Gem is false, Amount is a coin count, as the 100 and 250 entries
        // show.
        s.GemGiftProbabilities = new[]
        {
            new GameDesignSettings.GiftProbabilityPair { Gem = false, Amount = 100, Probabilty = 50 },
            new GameDesignSettings.GiftProbabilityPair { Gem = false, Amount = 250, Probabilty = 30 },
            new GameDesignSettings.GiftProbabilityPair { Gem = true, Amount = 5, Probabilty = 15 },
            new GameDesignSettings.GiftProbabilityPair { Gem = true, Amount = 10, Probabilty = 5 }
        };
        s.AdPlayGiftProbabilities = new[]
        {
            new GameDesignSettings.GiftProbabilityPair { Gem = false, Amount = 150, Probabilty = 70 },
            new GameDesignSettings.GiftProbabilityPair { Gem = true, Amount = 3, Probabilty = 30 }
        };

        // There is one entry per BoosterItem value listed here: Coin, Distance and Health.
        s.BoosterItemPrices = new[]
        {
            new GameDesignSettings.BoosterItemPrice { BoosterType = BoosterItem.Coin, SingleRunPrice = 5 },
            new GameDesignSettings.BoosterItemPrice { BoosterType = BoosterItem.Distance, SingleRunPrice = 5 },
            new GameDesignSettings.BoosterItemPrice { BoosterType = BoosterItem.Health, SingleRunPrice = 3 }
        };

        s.SpecialOfferSetting = new SpecialOfferSetting
        {
            SpecialOffers = new[]
            {
                new SpecialOffer
                {
                    // The two offers have equal Probability (50 each). Only the gem pack sets
                    // GemPack and fills FreeGemTextName.
                    Product = InAppProduct.TGMW2_Pack2_Discount, PercentOff = 30, Price = 7000, Probability = 50, GemPack = true,
                    TitleName = "Offer.GemPackTitle", PriceName = "Offer.GemPackPrice", FreeGemTextName = "Offer.GemPackFreeGem"
                },
                new SpecialOffer
                {
                    Product = InAppProduct.TGMW2_AllItems_Discount, PercentOff = 40, Price = 9000, Probability = 50, GemPack = false,
                    TitleName = "Offer.AllItemsTitle", PriceName = "Offer.AllItemsPrice", FreeGemTextName = ""
                }
            },
            DelayRange = new IntRange(3, 6)
        };
        s.RateScreenDelayRange = new IntRange(5, 10);

        // Distance rises through the six points (0, 1000, 2500, 5000, 10000, 20000), and so do the
        // rewards. The first point gives nothing.
        s.MapPoints = new[]
        {
            new GameDesignSettings.MapPointDefinition { Distance = 0, Xp = 0, Coin = 0, Gem = 0, Name = "Point 1" },
            new GameDesignSettings.MapPointDefinition { Distance = 1000, Xp = 20, Coin = 200, Gem = 0, Name = "Point 2" },
            new GameDesignSettings.MapPointDefinition { Distance = 2500, Xp = 40, Coin = 400, Gem = 2, Name = "Point 3" },
            new GameDesignSettings.MapPointDefinition { Distance = 5000, Xp = 80, Coin = 800, Gem = 5, Name = "Point 4" },
            new GameDesignSettings.MapPointDefinition { Distance = 10000, Xp = 150, Coin = 1500, Gem = 10, Name = "Point 5" },
            new GameDesignSettings.MapPointDefinition { Distance = 20000, Xp = 300, Coin = 3000, Gem = 20, Name = "Point 6" }
        };

        s.UpgradeDefinition = ScriptableObject.CreateInstance<UpgradeDefinition>();
        // Each Durations array has six entries, so all of them can be indexed by the same level
        // from 0 to 5. The drop chances are fractions between 0 and 1, for example 0.2 for nitro.
        s.UpgradeDefinition.ItemLevelSetting = new ItemUpgradeSetting
        {
            SuperItemSpawnInterval = 10,
            NitroDurations = new[] { 3f, 3.5f, 4f, 4.5f, 5f, 6f },
            NitroDropChance = 0.2f,
            InvincibilityDurations = new[] { 5f, 6f, 7f, 8f, 9f, 10f },
            InvincibilityDropChance = 0.15f,
            DistanceBoosterDurations = new[] { 8f, 9f, 10f, 11f, 12f, 14f },
            DistanceBoosterMulitiplier = 2,
            DistanceBoosterDropChance = 0.15f,
            PoliceTransformDropChance = 0.15f,
            PoliceTransformDurations = new[] { 5f, 6f, 7f, 8f, 9f, 10f },
            HealthItemDropChance = 0.1f,
            HealthItemRecoveryValue = 1,
            GemItemDropChance = 0.05f,
            RollerDropChance = 0.2f,
            RollerDurations = new[] { 5f, 6f, 7f, 8f, 9f, 10f }
        };

        // The CSV settings (Resources/Server/DesignSettings) replace these once loaded.
        s.OvertakeScores = new[] { 1f, 2f, 3f, 4f };
        // The first score is 0 and the later ones step up by 100 from 200.
        s.PoliceLevelScores = new[] { 0, 200, 300, 400, 500 };
        s.TakeoverScoreMultiplierOnPolice = 2;
        s.NetMaxWaitForMatchMake = 10;
        // The basket lists six SuperItem values, each once.
        s.NetSuperItemBasket = new List<SuperItem> { SuperItem.Nitro, SuperItem.DistanceBooster, SuperItem.Invincibility, SuperItem.Health, SuperItem.PoliceTransform, SuperItem.Roller };
        // These are the XP needed for each single step. The loop below turns them into running
        // totals.
        var levelXp = new[] { 0, 100, 150, 200, 250, 300, 350, 400, 450, 500, 600, 700, 800, 900, 1000, 1200, 1400, 1600, 1800, 2000 };
        s.PlayerLevelsXp = new int[levelXp.Length];
        // Each slot holds the sum of all steps up to and including its own. Tracing the first
        // entries: 0, then 0+100=100, then 100+150=250, then 250+200=450, then 700. The last slot
        // is 14700.
        for (int i = 0, total = 0; i < levelXp.Length; i++) s.PlayerLevelsXp[i] = total += levelXp[i];

        s.PoliceSettings = new PoliceSetting
        {
            PoliceVariations = new[]
            {
                new PoliceVariationSetting(), // police level 0, which no run has: PoliceLevel starts at 1 and indexes these rows
                new PoliceVariationSetting { FollowDuration = 5, HitInterval = 5, DamageAmount = 10, HitDuration = 0.35f, HitReactionChance = 0.25f, DelayMultiplierOnHit = 100 },
                new PoliceVariationSetting { FollowDuration = 6, HitInterval = 4.5f, DamageAmount = 10, HitDuration = 0.35f, HitReactionChance = 0.3f, DelayMultiplierOnHit = 100 },
                new PoliceVariationSetting { FollowDuration = 7, HitInterval = 4, DamageAmount = 20, HitDuration = 0.35f, HitReactionChance = 0.35f, DelayMultiplierOnHit = 90 },
                new PoliceVariationSetting { FollowDuration = 8, HitInterval = 3.5f, DamageAmount = 20, HitDuration = 0.3f, HitReactionChance = 0.4f, DelayMultiplierOnHit = 80 },
                new PoliceVariationSetting { FollowDuration = 9, HitInterval = 3, DamageAmount = 30, HitDuration = 0.3f, HitReactionChance = 0.45f, DelayMultiplierOnHit = 70 }
            }
        };
    }

    /// <summary>One placeholder clip per audio type (silent, with a length).</summary>
    static void FillAudio(GameDesignSettings s)
    {
        // The audio database is a fresh instance, named so it can be told apart at run time.
        s.AudioDataBase = ScriptableObject.CreateInstance<AudioDataBase>();
        s.AudioDataBase.name = "AudioDataBase";
        // Enum.GetValues returns the values in order of their numeric value. AudioClips is
        // therefore exactly one entry per AudioTypeName, and slot i matches types[i], not the
        // enum's number.
        var types = (AudioTypeName[])Enum.GetValues(typeof(AudioTypeName));
        s.AudioDataBase.AudioClips = new AudioTypeClip[types.Length];
        for (var i = 0; i < types.Length; i++)
        {
            // Four types count as looping: EngineLoop, Street, BackPolice and Helicopter. They get
            // 10-second clips, and every other type gets a 2-second one.
            var loops = types[i] == AudioTypeName.EngineLoop || types[i] == AudioTypeName.Street || types[i] == AudioTypeName.BackPolice || types[i] == AudioTypeName.Helicopter;
            s.AudioDataBase.AudioClips[i] = new AudioTypeClip { TypeName = types[i], Clip = Clip("sfx_" + types[i], loops ? 10 : 2) };
        }
    }

    /// <summary>Three songs (two free, one for gems) and one song for each car (index 0 to 2, as in Cars.csv).</summary>
    static void FillMusic(GameDesignSettings s)
    {
        s.MusicDataBase = ScriptableObject.CreateInstance<MusicDataBase>();
        s.MusicDataBase.name = "MusicDataBase";
        s.MusicDataBase.MusicInfos = new[]
        {
            new MusicInfo { Clip = Clip("music_1", 150), ArtistName = "Music.Artist1", SongName = "Music.Song1", Price = 0, IconSpriteName = "music_icon_1" },
            new MusicInfo { Clip = Clip("music_2", 160), ArtistName = "Music.Artist2", SongName = "Music.Song2", Price = 0, IconSpriteName = "music_icon_2" },
            new MusicInfo { Clip = Clip("music_3", 170), ArtistName = "Music.Artist3", SongName = "Music.Song3", Price = 20, IconSpriteName = "music_icon_3" }
        };
        // The size 3 fixes the car indexes at 0, 1 and 2. The clip and song names are 1-based:
        // when i is 0, the clip is "car_music_1" and the song is "Music.CarSong1".
        s.MusicDataBase.CarMusicInfos = new CarMusicInfo[3];
        for (var i = 0; i < s.MusicDataBase.CarMusicInfos.Length; i++)
        {
            s.MusicDataBase.CarMusicInfos[i] = new CarMusicInfo
            {
                CarIndex = i, Clip = Clip("car_music_" + (i + 1), 140), ArtistName = "Music.CarArtist", SongName = "Music.CarSong" + (i + 1),
                Price = 15, IconSpriteName = "music_icon_car"
            };
        }
    }

    static void FillTips(GameDesignSettings s)
    {
        var tips = ScriptableObject.CreateInstance<TipDatabase>();
        tips.name = "TipDatabase";
        tips.TipGroups = new[]
        {
            new TipDatabase.TipGroup
            {
                // Probability is 2 here and 1 for the police group. As weights, that makes the
                // driving group twice as likely as the police group.
                Probability = 2, Title = "Tip.Title.Driving",
                Tips = new[] { Tip("Tip.Swipe", "tip_swipe"), Tip("Tip.Nitro", "tip_nitro"), Tip("Tip.Jump", "") }
            },
            new TipDatabase.TipGroup
            {
                Probability = 1, Title = "Tip.Title.Police",
                Tips = new[] { Tip("Tip.Police", "tip_police"), Tip("Tip.Items", "tip_items") }
            }
        };
        tips.FirstPlayTitle = "Tip.Title.FirstPlay";
        // The first-play tip reuses the sprite of the swipe tip.
        tips.FirstPlayTip = Tip("Tip.FirstPlay", "tip_swipe");
        tips.LoadingTexts = new[] { "Loading.Text1", "Loading.Text2" };
        tips.NetTipGroups = new[]
        {
            new TipDatabase.TipGroup { Probability = 1, Title = "Tip.Title.Online", Tips = new[] { Tip("Tip.Online", "tip_online") } }
        };
        tips.NetLoadingTexts = new[] { "Loading.Online" };
        // The minimum tip display time is 3.
        tips.MinTipDisplayDuration = 3;
        s.TipDatabase = tips;
    }

    /// <summary>The endless missions (three are current at a time, picked from the first five not done); all
    /// count race events, as the counters are set up again at each race start. Description is the shown text,
    /// a format with the goal count.</summary>
    static void FillMissions(GameDesignSettings s)
    {
        // Missions live on a new LevelDefinition. FillLevels writes SinglePlayerLevels on the
        // settings object itself, not on this asset.
        s.LevelDefinition = ScriptableObject.CreateInstance<LevelDefinition>();
        s.LevelDefinition.name = "LevelDefinition";
        // The goals are met at or above the count (GreaterOrEqual). For example, Mission.Coins
        // completes once 50 coins are counted in one run. The three missions with singleRun false
        // (Jump, Nitro, Busted) can add up across runs.
        s.LevelDefinition.Missions = new List<Mission>
        {
            NewMission("Mission.Coins", EventStatChange.CoinCollect, 50, true, true, 20,
                    "Collect {0} coins in one run", "در یک مسابقه {0} سکه جمع کن"),
            NewMission("Mission.Distance", EventStatChange.DistanceCovered, 1000, false, true, 20,
                    "Drive {0} meters in one run", "در یک مسابقه {0} متر برو"),
            NewMission("Mission.Jump", EventStatChange.Jump, 5, true, false, 15,
                    "Jump {0} times", "{0} بار پرش کن"),
            NewMission("Mission.Overtake", EventStatChange.TakeoverCompleted, 10, true, true, 25,
                    "Overtake {0} cars in one run", "در یک مسابقه از {0} ماشین سبقت بگیر"),
            NewMission("Mission.BossFight", EventStatChange.BossFightPassed, 1, true, false, 30,
                    "Get through {0} boss fight", "از {0} نبرد با رئیس رد شو"),
            NewMission("Mission.Nitro", EventStatChange.NitroUsed, 3, true, false, 20,
                    "Use nitro {0} times", "{0} بار نیترو بزن"),
            NewMission("Mission.Busted", EventStatChange.Busted, 1, true, false, 10,
                    "Get busted by the police {0} time", "{0} بار گیر پلیس بیفت")
        };
    }

    /// <summary>The single-player levels before the CSV settings replace them (same values as SPLevels.csv).</summary>
    static void FillLevels(GameDesignSettings s)
    {
        // The end conditions alternate between Distance and Time. ConditionValue is in meters for
        // Distance and in seconds for Time, as in 500 m, then 60 s, then 1500 m. The XP reward
        // grows from 20 to 100.
        s.SinglePlayerLevels = new[]
        {
            Level(LevelEndCondition.Distance, 500, 20),
            Level(LevelEndCondition.Time, 60, 30),
            Level(LevelEndCondition.Distance, 1500, 40),
            Level(LevelEndCondition.Time, 120, 50),
            Level(LevelEndCondition.Distance, 3000, 80),
            Level(LevelEndCondition.Time, 180, 100)
        };
    }

    static AudioClip Clip(string name, float seconds)
    {
        // The clip is mono at 44100 Hz with stream set to false, and its sample count is seconds
        // times 44100, cut down to a whole number. A 2-second clip has 88200 samples, and a
        // 150-second song has 6615000.
        return AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
    }

    static TipDatabase.TipContent Tip(string text, string sprite)
    {
        return new TipDatabase.TipContent { Text = text, SpriteName = sprite };
    }

    static Mission NewMission(string name, EventStatChange type, int goal, bool incremental, bool singleRun, int xp, string en, string fa)
    {
        // Title repeats Name, and every mission gets a skip price of 5. The one StatsCounter
        // carries the mission's goal, and ConditionsToNotHappen is an empty array rather than
        // null.
        return new Mission
        {
            Name = name, Title = name, Description = Fa ? fa : en, MissionCompletionXp = xp, MissionSkipPrice = 5,
            ConditionsToHappen = new[]
            {
                new StatsCounter { TypeToCount = type, GoalCount = goal, GoalCondition = Condition.GreaterOrEqual, Incremental = incremental, SingleRun = singleRun, ItemToCount = "" }
            },
            ConditionsToNotHappen = new StatsCounter[0]
        };
    }

    static SinglePlayerLevel Level(LevelEndCondition condition, float value, int xp)
    {
        // ConditionValue is a float, so the whole numbers passed in by FillLevels are stored as
        // floats.
        return new SinglePlayerLevel { EndCondition = condition, ConditionValue = value, LevelCompletionXp = xp };
    }
}

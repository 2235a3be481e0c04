/*
 * Drives the game's service jobs end to end through the engine loop. Each test boots the game,
 * often with every host mapped to a closed port or to a local server folder, clicks named buttons,
 * steps frames, and then checks the saved profile, the singletons and the requests the local
 * server received. ServiceJobsTest gives every fixture shared helpers for listing the buttons on
 * screen, filtering posted log requests, starting a run and firing a mission's stats events. Tests
 * that change process-wide statics such as GlobalSettings values, a purchase answer flag or
 * EngineLoop.Version put them back in finally blocks, because later tests read the same values.
 * Most tests end by asserting that the error log is empty.
 */
using System;
using System.IO;
using System.Linq;
using Quaralin.GameServices;
using Quaralin.GameServices.SaveData;
using UnityEngine;
using Xunit;

/// <summary>Helpers shared by the service job tests (issue 10).</summary>
public abstract class ServiceJobsTest : GameTest
{
    /// <summary>A closed port: every host the game calls is down.</summary>
    protected const string ServerDown = "http://127.0.0.1:9/";

    protected static string[] ActiveButtons()
    {
        // Keeps only items whose behaviour is enabled and whose object is active in the hierarchy,
        // so a button under a hidden screen is left out. Tests use the names to see which screens
        // and offers are showing.
        return UnityEngine.Object.FindObjectsOfType<tk2dUIItem>().Where(i => i.isActiveAndEnabled).Select(i => i.name).ToArray();
    }

    protected static StandInServer.Request[] Posts(string path)
    {
        // Compares the whole path, so Posts("info") matches only LogServicePath + "api/info" and
        // not another endpoint that merely starts the same way.
        return Server.ReceivedRequests.Where(r => r.Path == StandInServer.LogServicePath + "api/" + path).ToArray();
    }

    /// <summary>Starts a run from the main menu's play button and steps until it is under way.</summary>
    protected static void StartRace()
    {
        Click("PlayButton");
        WaitForRun();
    }

    /// <summary>Fires a mission's stats events as a run does, up to count (its goal when -1).</summary>
    protected static void FireMissionEvents(Mission mission, int count = -1)
    {
        foreach (var counter in mission.ConditionsToHappen)
        {
            // A negative count means each counter's own goal, so FireMissionEvents(mission)
            // reaches every goal, while a count of GoalCount - 1 leaves a counter one short.
            var n = count < 0 ? counter.GoalCount : count;
            // Incremental counters take one event per step, so they get n separate fires. Any
            // other counter gets a single event that carries n as its value.
            if (counter.Incremental)
                for (var i = 0; i < n; i++) Messaging.Stats.Fire(counter.TypeToCount);
            else
                Messaging.Stats.Fire<int>(counter.TypeToCount, n);
        }
    }
}

// ---------------------------------------------------------------- 1, 2: boot and the saved profile

public class ServiceJobsStartTests : ServiceJobsTest
{
    [Fact]
    public void Boot_AppliesTheServersCsvSettings_AndTheSavedCopyWhenTheServerIsDown()
    {
        // A value the CSV settings (EnergyRefillInterval 600) replace once loaded.
        DesignData.Settings.EnergyRefillInterval = 1;
        // The first boot fetches the CSV sheets from the default local server, applies them and
        // keeps a copy in the profile. The second, offline boot depends on that copy.
        Boot();

        Assert.Equal(600, GameDesignSettings.Instance.EnergyRefillInterval);
        Assert.True(GameDesignSettings.Instance.OnlineSettingLoaded);
        // CsvSetting is the copy kept in the saved profile. It is read from disk here, so the
        // check does not depend on the copy held in memory.
        Assert.NotNull(new SaveUtility<SaveData>().LoadFromDisk().CsvSetting);
        Assert.Empty(Errors());

        Restart();
        // Every host now points at the closed port. The interval is reset to 1 before booting, so
        // a 600 can only come from the saved copy and not from a value left in memory.
        EngineLoop.HostMap["*"] = ServerDown;
        DesignData.Settings.EnergyRefillInterval = 1;
        Boot();

        Assert.Equal(600, GameDesignSettings.Instance.EnergyRefillInterval);
        Assert.True(GameDesignSettings.Instance.OnlineSettingLoaded);
        Assert.Empty(Errors());
    }

    [Fact]
    public void Boot_CsvSettingsWithPersianTextAcrossTheFirst4KB_KeepItWhole()
    {
        // The server's sheets, the first car named in Persian, its name starting one byte before 4 KB.
        var folder = Path.Combine(EngineLoop.DataPath, "DesignSettings");
        // Copies the server's sheets into a work folder, so Cars.csv can be rewritten without
        // changing the shipped files.
        Directory.CreateDirectory(folder);
        foreach (var file in Directory.GetFiles(Path.Combine(EngineLoop.ResourcesPath, "Server", "DesignSettings")))
            File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
        var lines = File.ReadAllLines(Path.Combine(folder, "Cars.csv"));
        // The padding line starts with '#' right after the header row.
        var head = lines[0] + "\n#";
        // Counting characters as bytes for the ASCII head, the head, the padding and the newline
        // fill bytes 0 to 4092. The two characters reserved for "1," take bytes 4093 and 4094, so
        // the car name starts at byte 4095, the last byte of the first 4096. Its first two-byte
        // UTF-8 letter therefore straddles the 4 KB edge.
        var padding = new string('x', 4095 - head.Length - 1 - "1,".Length);
        // Only the first data row gets the new name. The remaining rows are written back
        // unchanged, joined by newlines.
        File.WriteAllText(Path.Combine(folder, "Cars.csv"), head + padding + "\n" + lines[1].Replace(",Falcon,", ",فالکن,") + "\n" + string.Join("\n", lines.Skip(2)));
        var zip = Path.Combine(EngineLoop.DataPath, "DesignSettings.zip");
        System.IO.Compression.ZipFile.CreateFromDirectory(folder, zip);
        // The main and backup addresses both point at the local zip through a file URI, so
        // whichever one the loader uses reads the padded sheet.
        DesignData.Settings.OnlineSettingsUrlCSV = DesignData.Settings.OnlineSettingsUrlBackupCSV = new Uri(zip).AbsoluteUri;
        Boot();

        Assert.True(GameDesignSettings.Instance.OnlineSettingLoaded);
        // The name has to arrive whole. A reader that decodes each 4 KB block separately would
        // split the letter that crosses the edge.
        Assert.Equal("فالکن", GameDesignSettings.Instance.CarData.CarProducts[0].Name);
        Assert.Empty(Errors());
    }

    [Fact]
    public void Boot_SettingsDownloadFails_FirstRunPlaysOnTheDesignData()
    {
        DesignData.Settings.OnlineSettingsUrlCSV = "http://www.settings.example/Missing.zip";
        // Neither address yields settings, so the boot has to go on without them.
        DesignData.Settings.OnlineSettingsUrlBackupCSV = "http://www.settings-backup.example/Missing.zip";
        DesignData.Settings.EnergyRefillInterval = 1;
        Boot();

        // The boot still reaches the main menu. The interval keeps the value set here, and no copy
        // is written to the profile.
        Assert.Equal(GameScenes.MainMenu, Application.loadedLevelName);
        Assert.False(GameDesignSettings.Instance.OnlineSettingLoaded);
        Assert.Equal(1, GameDesignSettings.Instance.EnergyRefillInterval);
        Assert.Null(Game.StatsData.CsvSetting);
        Assert.Empty(Errors());
    }

    [Fact]
    public void Boot_ACorruptSettingsDownload_IsNotSaved_TheBackupLoads_AndTheSavedCopyStillWorksOffline()
    {
        // The first address answers a file that is no zip archive.
        DesignData.Settings.OnlineSettingsUrlCSV = "http://www.settings.example/TGMW.Settings2.txt";
        DesignData.Settings.EnergyRefillInterval = 1;
        // The first address serves a text file, not a zip archive, so the loader has to fall back
        // to the backup address, which serves the real sheets.
        Boot();

        Assert.Equal(600, GameDesignSettings.Instance.EnergyRefillInterval);
        Assert.True(GameDesignSettings.Instance.OnlineSettingLoaded);
        // A zip file begins with the letter 'P'. The kept bytes therefore came from the backup
        // archive and not from the text file the first address returned.
        Assert.Equal((byte)'P', new SaveUtility<SaveData>().LoadFromDisk().CsvSetting[0]);
        Assert.Empty(Errors());

        Restart();
        // The offline boot shows that the kept copy is an archive that loads, not just bytes that
        // were stored.
        EngineLoop.HostMap["*"] = ServerDown;
        DesignData.Settings.EnergyRefillInterval = 1;
        Boot();

        Assert.Equal(600, GameDesignSettings.Instance.EnergyRefillInterval);
        Assert.Empty(Errors());
    }

    [Fact]
    public void Profile_SavedOnPause_LoadedBackAfterARestart()
    {
        Boot();
        // A new profile starts with 10 gems, so adding 40 gives the 50 checked on disk and again
        // after the restart.
        Game.StatsData.Gem += 40;
        Game.GiveXP(120);
        Game.StatsData.SetEnergy(3);
        // Pausing the application is what writes the profile. The disk is read right after the
        // pause, before any restart.
        EngineLoop.ApplicationPause(true);

        var onDisk = new SaveUtility<SaveData>().LoadFromDisk();
        Assert.Equal(50, onDisk.Gem);
        Assert.Equal(120, onDisk.XP);
        Assert.Equal(3, onDisk.Energy);

        Restart();
        Boot();

        // The session count rises once per boot, so the second boot gives 2.
        Assert.Equal(2, Game.StatsData.SessionCount);
        Assert.Equal(50, Game.StatsData.Gem);
        // Cash was never touched. 100 is a new profile's amount, and it must survive the save and
        // load unchanged.
        Assert.Equal(100, Game.StatsData.Cash);
        Assert.Equal(120, Game.StatsData.XP);
        // 120 XP still falls in level 1. Both the level derived from the XP and the stored level
        // must agree on it.
        Assert.Equal(Game.GetLevelFromXp(120), Game.StatsData.Level);
        Assert.Equal(1, Game.StatsData.Level);
        Assert.Equal(3, Game.StatsData.Energy);
        // The menu's gem label is filled from the loaded profile.
        Assert.Equal("50", Text("GemText"));
        Assert.Empty(Errors());
    }
}

// ---------------------------------------------------------------- 3: the remote JSON settings

public class ServiceJobsRemoteSettingsTests : ServiceJobsTest
{
    /// <summary>The smallest PNG head the engine reads a size from.</summary>
    static byte[] Png(int width, int height)
    {
        // Builds 33 bytes: a 16-byte head copied in first, then the width and the height as two
        // big-endian bytes each, at offsets 18–19 and 22–23. Every other byte stays zero.
        var png = new byte[33];
        new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R' }.CopyTo(png, 0);
        // Only the low 16 bits are written. For 667, byte 18 gets 667 >> 8 = 2 and byte 19 gets
        // 667 & 0xFF = 155, while bytes 16–17 and 20–21 stay zero. Sizes above 65535 would lose
        // their upper bits.
        png[18] = (byte)(width >> 8); png[19] = (byte)width;
        png[22] = (byte)(height >> 8); png[23] = (byte)height;
        return png;
    }

    [Fact]
    public void SettingsFile_SetsOnlineFlagsBannersAndTheSpecialAd()
    {
        // The settings file and the ad images are served from a folder beside the data path, and
        // the finally block deletes it.
        var folder = EngineLoop.DataPath + "-server";
        Directory.CreateDirectory(Path.Combine(folder, "ads"));
        File.WriteAllText(Path.Combine(folder, "TGMW.Settings2.txt"), @"{
  ""NetworkGameMode"": { ""Server"": ""photon2.server.example"", ""MaxCCU"": 50, ""Online"": false, ""ServerOnline"": true },
  ""TapSellFirst"": false,
  ""Banner"": [ { ""Banner"": 20, ""Link"": ""Adad"", ""URL"": """" }, { ""Banner"": 30, ""Link"": ""Banner_Game1"", ""URL"": """" },
                { ""Banner"": 50, ""Link"": ""http://www.game-store.example/app/game2"", ""URL"": ""http://www.ads.example/ads/game2.png"" } ],
  ""SpecialAd"": { ""Active"": true, ""Code"": 7, ""Link"": ""http://www.game-store.example/app/special"", ""URL"": ""http://www.ads.example/ads/special.png"" }
}");
        File.WriteAllBytes(Path.Combine(folder, "ads", "game2.png"), Png(667, 100));
        File.WriteAllBytes(Path.Combine(folder, "ads", "special.png"), Png(800, 480));
        var server = new StandInServer();
        // Every host maps to this server, so the settings file and both image URLs are fetched
        // from it.
        EngineLoop.HostMap["*"] = server.Start(folder);
        // These statics outlive the test and later tests read them, so they are saved here and
        // restored in finally.
        var online = GlobalSettings.NetGameOnline;
        var adad = GlobalSettings.AdadProbability;
        var address = GlobalSettings.ServerAdress;
        try
        {
            Boot();
            var settings = GlobalSettings.Instance;
            Assert.True(GlobalSettings.Loaded);
            // "Online": false in the file turns the network game off. MaxCCU and the server
            // address are applied as given.
            Assert.False(GlobalSettings.NetGameOnline);
            Assert.Equal(50, settings.MaxCcu);
            Assert.Equal("photon2.server.example", PhotonNetwork.PhotonServerSettings.ServerAddress);
            // The Adad entry's banner weight of 20 becomes a probability of 0.2.
            Assert.Equal(0.2f, GlobalSettings.AdadProbability, 3);
            // The two entries with an empty URL become built-in banners keyed by their Link. The
            // entry with an image URL goes to the dynamic table instead.
            Assert.Equal(new[] { "Adad", "Banner_Game1" }, settings.BuiltInBannerInfoTable.Keys.OrderBy(k => k));
            // A width of 667 shows that the downloaded bytes were read as an image. The next check
            // shows that the image was also cached on disk.
            Assert.Equal(667, settings.DynamicBannerTextureTable["game2.png"].width);
            Assert.True(File.Exists(Path.Combine(EngineLoop.DataPath, "CacheRGN", "game2.png")));
            Assert.True(settings.HasSpecialAd);
            Assert.Equal(480, settings.SpecialAdImage.height);
            // The special ad's image is cached under its Code, 7.
            Assert.True(File.Exists(Path.Combine(EngineLoop.DataPath, "CacheRGN", "Special", "sp_7.png")));

            // The menu opened again (as after a run) shows the unseen special ad; "now" follows its link.
            Application.LoadLevel(GameScenes.MainMenu);
            EngineLoop.Step(10);
            // Following the special ad's link records its code, 7, as seen in the profile.
            Click("SpecialAdNowButton");
            Assert.Contains("[Application] OpenURL http://www.game-store.example/app/special", EngineLoop.Log);
            Assert.Equal(7, Game.StatsData.SpecialAdSeenCode);

            Application.LoadLevel(GameScenes.MainMenu);
            EngineLoop.Step(10);
            // On the next menu load the code is already marked as seen, so the special ad's button
            // no longer shows.
            Assert.DoesNotContain("SpecialAdNowButton", ActiveButtons());
            Assert.Empty(Errors());
        }
        finally
        {
            // Restored even if an assertion failed, so later tests start from the earlier values.
            GlobalSettings.NetGameOnline = online;
            GlobalSettings.AdadProbability = adad;
            GlobalSettings.ServerAdress = address;
            server.Stop();
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void SettingsFile_ServerDown_KeepsTheDefaults()
    {
        // With every host down, nothing from a settings file applies.
        EngineLoop.HostMap["*"] = ServerDown;
        Boot();

        Assert.False(GlobalSettings.Loaded);
        // The server address keeps its built-in default, and no special ad is set up or shown.
        Assert.Equal("photon.server.example", PhotonNetwork.PhotonServerSettings.ServerAddress);
        Assert.False(GlobalSettings.Instance.HasSpecialAd);
        Assert.DoesNotContain("SpecialAdNowButton", ActiveButtons());
        Assert.Empty(Errors());
    }
}

// ---------------------------------------------------------------- 4: localization

public class ServiceJobsLocalizationTests : ServiceJobsTest
{
    [Fact]
    public void Persian_IsReorderedAndJoined_AndLocalizersFollowALanguageChange()
    {
        // The language is set in the design data before booting, so the first scene already loads
        // in Persian.
        DesignData.Settings.Language = Language.Fa;
        Boot();

        // "رانندگی شبانه - گروه جاده" in visual order with its letters joined.
        Assert.Equal("\uFEE9\uFEA9\uFE8E\uFE9F \uFEE9\uFEED\uFEAE\uFB94 - \uFEEA\uFEE7\uFE8E\uFE92\uFEB7 \uFBFD\uFB94\uFEAA\uFEE8\uFEE7\uFE8D\uFEAD", Text("SongNameText"));
        // An unknown key yields "..." rather than the key itself or an empty string.
        Assert.Equal("...", LocalizationManager.Instance.GetText("No.Such.Text"));

        Click("SocialButton");
        Click("NetLeaderboardButton");
        // The net leaderboard label appears only after its data arrives, so the test waits up to
        // 300 frames for it.
        Assert.True(EngineLoop.StepUntil(() => Program.Texts().Any(t => t.StartsWith("NetSelfLabelText:")), 300), "the net leaderboard did not show");
        var persian = Text("NetSelfLabelText");
        // U+0660 is the Arabic-Indic digit zero, so the win and loss counts are written in
        // localized digits.
        Assert.Contains("\u0660", persian);

        LocalizationManager.Instance.ChangeLanguage(Language.En);
        // No frames are stepped after the language change: live labels must update at once, with
        // both their text and their font switching to English.
        Assert.Equal("Wins 0 - Losses 0", Text("NetSelfLabelText"));
        Assert.Equal("En_Font", UnityEngine.Object.FindObjectsOfType<tk2dTextMesh>().First(m => m.name == "NetSelfLabelText").font.name);

        LocalizationManager.Instance.ChangeLanguage(Language.Fa);
        // Switching back must give exactly the earlier text. The label therefore keeps its key and
        // values, not only the string it shows.
        Assert.Equal(persian, Text("NetSelfLabelText"));
        Assert.Empty(Errors());
    }
}

// ---------------------------------------------------------------- 5: missions, XP and level

public class ServiceJobsMissionTests : ServiceJobsTest
{
    [Fact]
    public void Missions_CountedFromARunsStatsEvents_CompleteOnceWithTheirXp()
    {
        Boot();
        var achievements = SingletonMono<GameAchievementManager>.Instance;
        Assert.Equal(3, achievements.CurrentMissions.Count);
        // The three current missions each count a different stats event, so firing one mission's
        // events cannot move another mission's counter.
        Assert.Equal(3, achievements.CurrentMissions.Select(m => m.ConditionsToHappen[0].TypeToCount).Distinct().Count());
        // Half of level 1's XP: the level stays, the menu's level bar follows the XP.
        Game.GiveXP(GameDesignSettings.Instance.PlayerLevelsXp[1] / 2);
        Assert.Equal(0.5f, UnityEngine.Object.FindObjectOfType<PlayerLevelHud>().LevelProgressBar.ProgressNormalized);
        StartRace();

        var first = achievements.CurrentMissions[0];
        var second = achievements.CurrentMissions[1];
        var xp = Game.StatsData.XP;
        // One event short of the goal must give neither a completion nor any XP.
        FireMissionEvents(first, first.ConditionsToHappen[0].GoalCount - 1);
        Assert.False(GameAchievementManager.AchievementCompleted(first.Name));
        Assert.Equal(xp, Game.StatsData.XP);

        // The first mission now receives a full goal on top of the earlier goal - 1 events. The
        // checks below show it still completes only once.
        FireMissionEvents(first);
        FireMissionEvents(second);
        // Completions are applied over the next frames.
        EngineLoop.Step(2);

        Assert.True(GameAchievementManager.AchievementCompleted(first.Name));
        Assert.True(GameAchievementManager.AchievementCompleted(second.Name));
        // The XP rises by exactly the two missions' rewards, so neither mission paid out twice.
        Assert.Equal(xp + first.MissionCompletionXp + second.MissionCompletionXp, Game.StatsData.XP);
        Assert.Equal(Game.GetLevelFromXp(Game.StatsData.XP), Game.StatsData.Level);
        Assert.Equal(LocalizationManager.Instance.GetText("General.Achievement"), achievements.PopupText.text);
        Assert.Empty(Errors());
    }

    [Fact]
    public void Missions_TwoCountersOverRuns_EachCountsFromItsOwnStatsTotal()
    {
        // The jump mission also asks for 3 nitros over runs; the profile has used nitro 4 times before.
        var jump = DesignData.Settings.LevelDefinition.Missions.First(m => m.Name == "Mission.Jump");
        // The jump mission gets a second counter that counts nitro use across runs, with a goal of
        // 3.
        jump.ConditionsToHappen = new[]
        {
            jump.ConditionsToHappen[0],
            new StatsCounter { TypeToCount = EventStatChange.NitroUsed, GoalCount = 3, GoalCondition = Condition.GreaterOrEqual, SingleRun = false, ItemToCount = "" }
        };
        // Four nitros are already in the profile's totals. The cross-run counter must measure from
        // that total, so it shows 0 at the start, as the next lines check.
        Game.StatsData.NitroUsed = 4;
        // Fixes the selected missions to indices 0–2. The assert below confirms that the jump
        // mission is one of the current ones.
        Game.StatsData.SelectedMissions = new[] { 0, 1, 2 };
        Boot();
        StartRace();

        Assert.Contains(jump, SingletonMono<GameAchievementManager>.Instance.CurrentMissions);
        Assert.Equal(new[] { 0, 0 }, jump.ConditionsToHappen.Select(c => c.CurrentCount));
        FireMissionEvents(jump, 2);
        // Two events each bring both counters to 2, which leaves the nitro counter one short of
        // its goal of 3.
        Assert.Equal(new[] { 2, 2 }, jump.ConditionsToHappen.Select(c => c.CurrentCount));
        for (var i = 0; i < 3; i++) Messaging.Stats.Fire(EventStatChange.Jump);
        // Whatever the jump counter now reads, the mission stays open while the nitro counter
        // stands at 2 of 3.
        Assert.False(GameAchievementManager.AchievementCompleted(jump.Name));
        // The third nitro of this run finishes the nitro counter, counted from the total at the
        // run's start, which completes the mission.
        Messaging.Stats.Fire(EventStatChange.NitroUsed);
        EngineLoop.Step(2);
        Assert.True(GameAchievementManager.AchievementCompleted(jump.Name));
        Assert.Empty(Errors());
    }
}

// ---------------------------------------------------------------- 6: internet check and time

public class ServiceJobsInternetTests : ServiceJobsTest
{
    [Fact]
    public void Online_TimeIsSet_EnergyRefillsAndTheDailyGiftIsOffered()
    {
        Boot();
        Assert.True(InternetConnectionDetector.Instance.HasInternetConnection);
        Assert.True(InternetTime.Instance.Set);

        // Two refill intervals and a half have passed since the last refill.
        Game.StatsData.SetEnergy(2);
        // 1500 s over the 600 s refill interval gives two full refills (1200 s) with 300 s left
        // over, so the energy goes from 2 to 4.
        Game.StatsData.EnergyLastRefillTime = InternetTime.Instance.CurrentTime - TimeSpan.FromSeconds(1500);
        EngineLoop.Step(2);
        Assert.Equal(4, Game.StatsData.Energy);

        Click("GiftButton");
        // The daily gift button is found by name among the active buttons within 60 frames.
        Assert.True(EngineLoop.StepUntil(() => ActiveButtons().Contains("DailyGiftButton"), 60), "no daily gift offered");
        Assert.Empty(Errors());
    }

    [Fact]
    public void Offline_NoTime_NoRefillAndNoDailyGift()
    {
        EngineLoop.HostMap["*"] = ServerDown;
        Boot();
        Assert.False(InternetConnectionDetector.Instance.HasInternetConnection);
        Assert.False(InternetTime.Instance.Set);

        Game.StatsData.SetEnergy(2);
        // The internet time is not set here, so the refill time is taken from the local clock.
        Game.StatsData.EnergyLastRefillTime = DateTime.UtcNow - TimeSpan.FromSeconds(1500);
        EngineLoop.Step(2);
        // Without the internet time no refill happens, even though 1500 s have passed.
        Assert.Equal(2, Game.StatsData.Energy);

        // Steps 30 frames after the click, so a gift that arrived late would have had time to
        // show.
        Click("GiftButton", 30);
        Assert.DoesNotContain("DailyGiftButton", ActiveButtons());
        Assert.Empty(Errors());
    }

    [Fact]
    public void OfflineThenOnline_EachCallerHearsItsCheckOnce_AndTheGameManagerHearsEveryCheck()
    {
        EngineLoop.HostMap["*"] = ServerDown;
        Boot();
        var detector = InternetConnectionDetector.Instance;
        var otherAnalytics = SingletonMono<AnalyticManager>.Instance.OtherAnalyticsRoot;
        // The analytics that need a connection stay inactive after an offline boot.
        Assert.False(otherAnalytics.activeSelf);

        // The connection comes back; two callers ask in the same frame, then the rechecks run.
        EngineLoop.HostMap["*"] = Server.BaseUrl;
        var first = new System.Collections.Generic.List<bool>();
        var second = new System.Collections.Generic.List<bool>();
        detector.CheckInternetConnection(first.Add);
        detector.CheckInternetConnection(second.Add);
        // 25 × 30 steps give the rechecks time to run. Each list must then hold a single true: a
        // caller hears its own check once and nothing from the later rechecks.
        EngineLoop.Step(25 * 30);

        Assert.Equal(new[] { true }, first);
        Assert.Equal(new[] { true }, second);
        // The game manager hears the checks: the analytics that need a connection follow it.
        Assert.True(otherAnalytics.activeSelf);
        Assert.Empty(Errors());
    }
}

// ---------------------------------------------------------------- 30: billing

public class ServiceJobsBillingTests : ServiceJobsTest
{
    [Fact]
    public void Store_UnpaidGemPack_TooFewGems_AndRestore_GrantNothing()
    {
        Boot();
        // Clears the requests from booting, so Posts below counts only this test's logs.
        Server.ClearReceivedRequests();
        Click("StoreButton");
        Click("StoreTabGems");
        // With no paid answer the pack purchase is cancelled. The gems stay at 10, and one cancel
        // log names the pack.
        Click("GemPack1Button", 5);
        Assert.Equal(10, Game.StatsData.Gem);
        Assert.False(Game.StatsData.PaidAnything);
        Assert.Single(Posts("info"), p => p.BodyText.Contains("PurchaseCancel") && p.BodyText.Contains("TGMW2_Pack1"));

        // A booster costs 150 gems and a new profile has 10.
        Click("StoreTabItems");
        Click("Item2xCoinButton");
        Assert.False(Game.StatsData.BoosterItemCoin);
        Assert.Equal(10, Game.StatsData.Gem);

        Click("StoreBackButton");
        Click("SettingButton");
        Click("RestorePurchasesButton", 5);
        // The toast text is checked exactly as the engine logs it.
        Assert.Contains("[Toast] بررسی خریدها تکمیل شد.", EngineLoop.Log);
        Assert.Equal(10, Game.StatsData.Gem);
        Assert.Empty(Errors());
    }

    [Fact]
    public void Store_PaidGemPack_IsConsumedAndGranted_ThenBuysABoosterWithGems()
    {
        Boot();
        Server.ClearReceivedRequests();
        Click("StoreButton");
        Click("StoreTabGems");
        // AnswerPaid is a static flag. The finally block resets it, so a click that throws still
        // leaves later purchases unpaid.
        Bazaar_IABAndroid.AnswerPaid = true;
        try
        {
            Click("GemPack2Button", 10);
        }
        finally
        {
            Bazaar_IABAndroid.AnswerPaid = false;
        }
        // 10 gems plus the pack's 600 give 610, and the 600 also counts toward the total
        // purchased.
        Assert.Equal(610, Game.StatsData.Gem);
        Assert.Equal(600, Game.StatsData.TotalGemPurchase);
        Assert.True(Game.StatsData.PaidAnything);
        Assert.Single(Posts("PurchaseInCafebazaar"), p => p.BodyText.Contains("\"ProductId\":\"TGMW2_Pack2\""));
        Assert.Single(Posts("info"), p => p.BodyText.Contains("ConsumeSuccess"));

        Click("StoreTabItems");
        Click("Item2xCoinButton");
        Assert.True(Game.StatsData.BoosterItemCoin);
        // The booster costs 150 gems, so 610 drops to 460.
        Assert.Equal(460, Game.StatsData.Gem);
        Assert.Single(Posts("info"), p => p.BodyText.Contains("PurchaseInGame") && p.BodyText.Contains("TGMW2_2xCoin"));

        // Nothing is left owned at the store to restore a second time.
        Click("StoreBackButton");
        Click("SettingButton");
        Click("RestorePurchasesButton", 5);
        // The pack was consumed when it was granted, so restoring purchases adds nothing and the
        // gems stay at 460.
        Assert.Equal(460, Game.StatsData.Gem);
        Assert.Empty(Errors());
    }
}

// ---------------------------------------------------------------- 31: the backend services

public class ServiceJobsBackendTests : ServiceJobsTest
{
    const string AppCode = ServiceManager.AppCode;

    [Fact]
    public void Boot_RegistersAGuest_SendsTheBestScore_AndFetchesTheBoard()
    {
        // The shipped data holds four players, three of them on the board of car 0.
        Game.StatsData.SetCarBestScore(0, 800);
        Boot();
        var services = ServiceManager.Instance;
        // The player's score of 800 ranks third, behind 2400 and 1500 and ahead of 600.
        Assert.True(EngineLoop.StepUntil(() => services.LeaderboardDataReady && services.UserScores != null && services.UserScores[0].Rank == 3, 300), "the board did not come back");

        // The guest account gets the number 5 and a profile name made from it.
        Assert.Equal(5, Game.StatsData.AccountNumber);
        Assert.Equal("Guest_5", Game.StatsData.ProfileName);
        Assert.True(Game.StatsData.AnyScoreSubmittedToCurrentLeaderboard());
        // The weekly board comes back sorted by record, with this player's 800 in third place.
        Assert.Equal(new[] { "Arash:2400", "Sara:1500", "Guest_5:800", "Kaveh:600" }, services.WeeklyLeaderboard.Select(u => u.Name + ":" + u.Record));
        Assert.Equal(800, services.UserScores[2].Record);
        Assert.Empty(Errors());
    }

    [Fact]
    public void Boards_AreFetchedAgainAfterTwoMinutes_AndFollowACarPickedWhileAFetchIsUnderWay()
    {
        Game.StatsData.SetCarBestScore(0, 800);
        Boot();
        var services = ServiceManager.Instance;
        Assert.True(EngineLoop.StepUntil(() => services.LeaderboardDataReady && services.NetLeaderboardDataReady && services.UserScores[0].Rank == 3, 300), "the boards did not come back");

        // Two players beat the boards from their devices; over two minutes later the player opens the board.
        new Quaralin.GameServices.Leaderboard.LeaderboardService().SendScoreAsync(AppCode, "Leaderboard.TGMW.CAR0", 1, "arash-2931", 5000, "", "0");
        new Quaralin.GameServices.Leaderboard.LeaderboardService().SendScoreAsync(AppCode, "Leaderboard.TGMW.Online1", 2, "sara-4417", 90, "", "{\"Wins\":5,\"Looses\":1}");
        // 121 × 30 steps, just over two minutes at the 30 frames a second that the other counts
        // here assume.
        EngineLoop.Step(121 * 30);
        Click("SocialButton");
        Click("LeaderboardButton", 30);
        Assert.Equal("Arash:5000", services.WeeklyLeaderboard[0].Name + ":" + services.WeeklyLeaderboard[0].Record);
        Assert.Equal("Sara:90", services.NetWeeklyLeaderboard[0].Name + ":" + services.NetWeeklyLeaderboard[0].Record);

        // The garage's select sets the car and asks for its boards; a second pick comes before the first answer.
        Game.StatsData.CarIndex = 1;
        services.UpdateLeaderboards();
        Game.StatsData.CarIndex = 2;
        services.UpdateLeaderboards();
        // Waits until no fetch is still running, so the board checked next is the final one.
        Assert.True(EngineLoop.StepUntil(() => services.LeaderboardDataReady && !services.UpdatingLeaderboard, 300), "the boards did not come back");
        Assert.Equal("Kaveh:4100", services.WeeklyLeaderboard[0].Name + ":" + services.WeeklyLeaderboard[0].Record);
        Assert.Empty(Errors());
    }

    [Fact]
    public void Restart_FindsItsAccountAndItsScoreAgain()
    {
        Game.StatsData.SetCarBestScore(0, 800);
        Boot();
        // Waits until the best score has been sent, so the restart finds a score that is already
        // on the board.
        Assert.True(EngineLoop.StepUntil(() => Game.StatsData.AnyScoreSubmittedToCurrentLeaderboard(), 300), "no score sent");

        Restart();
        Boot();
        var services = ServiceManager.Instance;
        // After the restart the account and its rank 3 come back from the service, and the profile
        // name stays "Guest_5".
        Assert.True(EngineLoop.StepUntil(() => services.LeaderboardDataReady && services.UserScores != null && services.UserScores[2].Rank == 3, 300), "the board did not come back");
        Assert.Equal("Guest_5", Game.StatsData.ProfileName);
        Assert.Empty(Errors());
    }

    [Fact]
    public void VersionCheck_AnOptionalUpdateIsNoted_AForcedOneShowsTheForceQuitScreen()
    {
        ServiceBackend.SetLatestVersion("1.0.1", false);
        Boot();
        // Version 1.0.1 is stored as 10001. An optional update only records the version and does
        // not force an update.
        Assert.Equal(10001, Game.StatsData.LastVersion);
        Assert.False(Game.StatsData.ForceUpdate);
        Assert.DoesNotContain("ForceQuitExitButton", ActiveButtons());

        ServiceBackend.SetLatestVersion("1.0.1", true);
        // The check runs again against a forced update for the same version, without a new boot.
        SingletonMono<ServiceManager>.Instance.CheckForUpdate();
        Assert.True(EngineLoop.StepUntil(() => ActiveButtons().Contains("ForceQuitExitButton"), 120), "no force-quit screen");
        Assert.True(Game.StatsData.ForceUpdate);
        // The forced version is stored in the same 10001 form.
        Assert.Equal(10001, Game.StatsData.ForceUpdateVersion);
        Assert.Empty(Errors());
    }

    [Fact]
    public void VersionCheck_ComparesTheVersionsPartByPart()
    {
        try
        {
            // This build, 1.10.0, is newer than 1.9.10: no update is forced.
            EngineLoop.Version = "1.10.0";
            // A string compare would put "1.9.10" after "1.10.0". Compared part by part, 10 is
            // greater than 9, so this build counts as newer.
            ServiceBackend.SetLatestVersion("1.9.10", true);
            Boot();
            Assert.True(ServiceManager.Instance.VersionChecked);
            Assert.False(Game.StatsData.ForceUpdate);
            Assert.DoesNotContain("ForceQuitExitButton", ActiveButtons());

            // This build, 1.9.10, is older than 1.10.0: the forced update shows the force-quit screen.
            Restart();
            EngineLoop.Version = "1.9.10";
            ServiceBackend.SetLatestVersion("1.10.0", true);
            Boot();
            Assert.True(EngineLoop.StepUntil(() => ActiveButtons().Contains("ForceQuitExitButton"), 120), "no force-quit screen");
            Assert.True(Game.StatsData.ForceUpdate);
            Assert.Empty(Errors());
        }
        finally
        {
            // EngineLoop.Version is a static, so it is set back to the default even when an assert
            // fails.
            EngineLoop.Version = "1.0.0";
        }
    }

    [Fact]
    public void Eshantion_OfferedByTheBackend_IsGrantedOnce_AndAWrongPasswordRestoresNoAccount()
    {
        Boot();
        Assert.True(EngineLoop.StepUntil(() => SingletonMono<Eshantion>.Instance.Available && ActiveButtons().Contains("EshantionCoinButton"), 120), "no gift package shown");
        Click("EshantionCoinButton");
        // Cash goes from a new profile's 100 to 600 after the gift package is claimed.
        Assert.Equal(600, Game.StatsData.Cash);
        Assert.False(SingletonMono<Eshantion>.Instance.Available);
        Assert.DoesNotContain("EshantionCoinButton", ActiveButtons());

        var services = ServiceManager.Instance;
        bool? restored = null;
        // The handler records whether each restore attempt succeeded. It is cleared between
        // attempts, so each wait sees only its own answer.
        services.AccountRestoreComplete += ok => restored = ok;
        services.RestoreAccount(Game.StatsData.ProfileName, "wrong-password");
        Assert.True(EngineLoop.StepUntil(() => restored.HasValue, 30));
        Assert.False(restored.Value);

        restored = null;
        services.RestoreAccount(Game.StatsData.ProfileName, Game.StatsData.Password);
        Assert.True(EngineLoop.StepUntil(() => restored.HasValue, 30));
        Assert.True(restored.Value);
        // The correct password restores this same account number.
        Assert.Equal(Game.StatsData.AccountNumber, services.RestoredAccountInfo.AccountNumber);
        Assert.Empty(Errors());
    }

    [Fact]
    public void CloudSave_BackedUpWhenARunGoesBackToTheMenu()
    {
        Boot();
        StartRace();
        Click("PauseButton");
        Click("PauseMainMenuButton");
        // Going back to the menu from the pause screen is what sends the cloud backup. The test
        // waits up to 600 frames for the menu.
        Assert.True(EngineLoop.StepUntil(() => Application.loadedLevelName == GameScenes.MainMenu, 600));

        SaveData1 cloud = null;
        var client = new SaveDataService();
        client.LoadCompleted += (s, e) => cloud = e.Result;
        // Loads the backup directly through the save service with this account's credentials, then
        // steps two frames for the answer.
        client.LoadAsync(AppCode, Game.StatsData.AccountNumber, Game.StatsData.Password, "Save.dat", null);
        EngineLoop.Step(2);
        Assert.NotNull(cloud.SaveContent);
        using (var stream = new MemoryStream(cloud.SaveContent))
        {
#pragma warning disable SYSLIB0011
            var saved = (SaveData)new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Deserialize(stream);
#pragma warning restore SYSLIB0011
            // One finished run, so the backup was taken after the run and not at boot.
            Assert.Equal(1, saved.PlayCount);
            Assert.Equal(Game.StatsData.AccountNumber, saved.AccountNumber);
        }
        Assert.Empty(Errors());
    }
}

// ---------------------------------------------------------------- 32: logging and analytics

public class ServiceJobsLogTests : ServiceJobsTest
{
    [Fact]
    public void PlayerLog_KeptInTheFileCacheWhileTheServerIsDown_SentWhenItIsBack_EachPlayLogHoldsItsRunOnly()
    {
        EngineLoop.HostMap["*"] = ServerDown;
        Server.ClearReceivedRequests();
        Boot();
        Assert.Empty(Posts("PlayerScope"));
        // The offline boot leaves one pending form in the player-log file cache and posts nothing.
        Assert.Single(Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Application.persistentDataPath + @"\plogcache.c"))["FormDatas"]);

        Restart();
        EngineLoop.HostMap["*"] = Server.BaseUrl;
        Boot();

        // The second, online boot sends the cached log from session 1 together with its own from
        // session 2.
        var sessions = Posts("PlayerScope").Select(p => (int)Newtonsoft.Json.Linq.JObject.Parse(p.BodyText)["TotalSession"]).OrderBy(s => s);
        Assert.Equal(new[] { 1, 2 }, sessions);
        // After sending, the cache file is rewritten as an empty list rather than deleted.
        Assert.Equal("{\"FormDatas\":[]}", File.ReadAllText(Application.persistentDataPath + @"\plogcache.c"));
        Assert.Empty(Errors());

        // Two runs with a booster owned: each run's play log names it once, for that run only.
        Game.StatsData.SeenTutorial = true;
        Game.StatsData.BoosterItemHealth = true;
        Click("PlayButton");
        Click("EndlessModeButton");
        Assert.True(EngineLoop.StepUntil(() => Posts("PlayScope").Length == 1, 4000), "no play log");
        // The end screen, after a popup for each map point the run passed.
        Assert.True(EngineLoop.StepUntil(() =>
        {
            // The run passes map points, and each one raises a popup that must be dismissed before
            // the end screen appears.
            if (ActiveButtons().Contains("MapPointOkButton")) Program.Click("MapPointOkButton");
            return ActiveButtons().Contains("EndRestartButton");
        }, 900), "no end screen");
        Click("EndRestartButton");
        Assert.True(EngineLoop.StepUntil(() => Posts("PlayScope").Length == 2, 4000), "no second play log");
        // Both play logs name only the Health booster, so the second run's log does not carry the
        // first run's items over.
        Assert.All(Posts("PlayScope"), p => Assert.Equal("Health", (string)Newtonsoft.Json.Linq.JObject.Parse(p.BodyText)["StartItems"]));
    }

    /// <summary>The purchase states of the info logs in the file cache, oldest first.</summary>
    static string[] CachedPurchaseStates()
    {
        // Each cached form's Data is Base64 of UTF-8 JSON holding a Key and a Value. For purchase
        // logs the Value is itself JSON carrying the State.
        var cache = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Application.persistentDataPath + @"\ilogcache.c"));
        return cache["FormDatas"].Select(f => Newtonsoft.Json.Linq.JObject.Parse(System.Text.Encoding.UTF8.GetString(Convert.FromBase64String((string)f["Data"]))))
            .Where(i => (string)i["Key"] == "Purchase").Select(i => (string)Newtonsoft.Json.Linq.JObject.Parse((string)i["Value"])["State"]).ToArray();
    }

    [Fact]
    public void InfoLog_CachedWhileTheCacheIsBeingSent_StaysInTheCache()
    {
        EngineLoop.HostMap["*"] = ServerDown;
        Boot();
        var log = SingletonMono<VelveVelLog>.Instance;
        log.SendPurchaseInfoLog("Offline1", "", "TGMW2_Pack1", "");
        log.SendPurchaseInfoLog("Offline2", "", "TGMW2_Pack1", "");
        EngineLoop.Step(2);
        // With the host down, both logs are cached in the order they were made.
        Assert.Equal(new[] { "Offline1", "Offline2" }, CachedPurchaseStates());

        // The server is back: a log goes through and the cache is sent after it, a log a frame.
        EngineLoop.HostMap["*"] = Server.BaseUrl;
        log.SendPurchaseInfoLog("Online", "", "TGMW2_Pack1", "");
        // One frame: the new log goes through, and the cache starts being sent, one log per frame.
        EngineLoop.Step(1);
        // The connection drops while the cache is being sent; the log made then is cached.
        EngineLoop.HostMap["*"] = ServerDown;
        log.SendPurchaseInfoLog("Dropped", "", "TGMW2_Pack1", "");
        EngineLoop.Step(5);

        // Offline2 left the cache before the drop. Offline1 is still there, and the log made
        // during the drop is appended after it instead of being lost when sent entries are
        // removed.
        Assert.Equal(new[] { "Offline1", "Dropped" }, CachedPurchaseStates());
        Assert.Empty(Errors());
    }
}

// ---------------------------------------------------------------- 33: banners, push, rate app

public class ServiceJobsAdsTests : ServiceJobsTest
{
    [Fact]
    public void Banner_InARunWithoutInternet_IsTheBuiltInOne_AndOpensItsLink()
    {
        EngineLoop.HostMap["*"] = ServerDown;
        Boot();
        StartRace();
        var ads = SingletonMono<LocalAdvManager>.Instance;
        // Offline, the banner area shows a built-in sprite instead of a downloaded banner.
        Assert.True(ads.BannerRoot.activeInHierarchy);
        Assert.True(ads.PrebuildSprite.gameObject.activeSelf);
        Click("BannerButton");
        Assert.Contains("[Application] OpenURL http://www.game-store.example/app/game1", EngineLoop.Log);
        Assert.Empty(Errors());
    }

    /// <summary>Taps the banner on screen a few times; each tap opens the link of the banner tapped.</summary>
    static string[] TapBanners(LocalAdvManager ads, int taps)
    {
        var opened = new string[taps];
        for (var i = 0; i < taps; i++)
        {
            // Reads which banner is on screen before each tap, so the link opened can be matched
            // to the banner that was tapped.
            var shown = ads.BuiltinBanners.Single(b => b.SpriteName == ads.PrebuildSprite.CurrentSprite.name);
            Click("BannerButton", 1);
            opened[i] = EngineLoop.Log.Last(l => l.StartsWith("[Application] OpenURL"));
            Assert.Equal("[Application] OpenURL " + shown.AdLink, opened[i]);
        }
        return opened;
    }

    [Fact]
    public void Banner_ATapOpensTheTappedBannersLink_ThenTheNextBannerShows()
    {
        EngineLoop.HostMap["*"] = ServerDown;
        Boot();
        var ads = SingletonMono<LocalAdvManager>.Instance;
        // Adds a second banner of the game's own, so a tap can move the display on to a different
        // one.
        ads.BuiltinBanners = ads.BuiltinBanners.Concat(new[] { new AdImageLink { SpriteName = "Banner_Game2", AdLink = "http://www.game-store.example/app/game2" } }).ToArray();
        StartRace();

        // Four taps opening two different links shows that the banner changes after a tap.
        Assert.Equal(2, TapBanners(ads, 4).Distinct().Count());
        Assert.Empty(Errors());
    }

    [Fact]
    public void Banner_OtherAdvertisersBannersFromTheSettingsAreLeftOut_WithNoneOfOurOwnNoBannerShows()
    {
        var folder = EngineLoop.DataPath + "-server";
        Directory.CreateDirectory(folder);
        // The settings give Adad a weight of 0 and split the rest between the game's banner and
        // another advertiser's.
        File.WriteAllText(Path.Combine(folder, "TGMW.Settings2.txt"), @"{
  ""NetworkGameMode"": { ""Server"": """", ""MaxCCU"": 100, ""Online"": true, ""ServerOnline"": true },
  ""Banner"": [ { ""Banner"": 0, ""Link"": ""Adad"", ""URL"": """" }, { ""Banner"": 50, ""Link"": ""Banner_Game1"", ""URL"": """" },
                { ""Banner"": 50, ""Link"": ""Banner_Other"", ""URL"": """" } ],
  ""SpecialAd"": { ""Active"": false, ""Code"": """", ""Link"": """", ""URL"": """" }
}");
        var server = new StandInServer();
        var url = server.Start(folder);
        var online = GlobalSettings.NetGameOnline;
        var adad = GlobalSettings.AdadProbability;
        var address = GlobalSettings.ServerAdress;
        // OthersAdv marks this banner as another advertiser's.
        var other = new AdImageLink { SpriteName = "Banner_Other", AdLink = "http://www.other-ads.example/app", OthersAdv = true };
        try
        {
            EngineLoop.HostMap["*"] = url;
            Boot();
            Assert.True(GlobalSettings.Loaded);
            var ads = SingletonMono<LocalAdvManager>.Instance;
            ads.BuiltinBanners = ads.BuiltinBanners.Concat(new[] { other }).ToArray();
            StartRace();
            // Over eight taps only the game's own link ever opens, so the other advertiser's
            // banner is never shown.
            Assert.All(TapBanners(ads, 8), l => Assert.Equal("[Application] OpenURL http://www.game-store.example/app/game1", l));

            // The settings' one banner of ours has no sprite in the game: only the other's is left.
            ads.BuiltinBanners = new[] { other };
            Click("PauseButton");
            Click("PauseRestartButton");
            WaitForRun();
            EngineLoop.Step(30);
            // With none of the game's own banners left, the banner root stays inactive after the
            // restarted run.
            Assert.False(ads.BannerRoot.activeSelf);
            Assert.Empty(Errors());
        }
        finally
        {
            GlobalSettings.NetGameOnline = online;
            GlobalSettings.AdadProbability = adad;
            GlobalSettings.ServerAdress = address;
            server.Stop();
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void PushId_IsRegisteredAndLogged_RateAppGivesItsGiftOnce()
    {
        Server.ClearReceivedRequests();
        Boot();
        // The push id is made from the device's unique identifier.
        Assert.Equal("push-" + SystemInfo.deviceUniqueIdentifier, Game.StatsData.NotficationId);
        Assert.Single(Posts("PushNotifiction"), p => p.BodyText.Contains(Game.StatsData.NotficationId));

        Click("GiftButton");
        Click("RateGiftButton");
        // The rate gift opens a store activity through the platform's Java side, which the engine
        // logs.
        Assert.Contains(EngineLoop.Log, l => l.StartsWith("[Java]") && l.Contains("startActivity"));
        Assert.Equal(15, Game.StatsData.Gem);
        Click("RateGiftButton");
        // The gift adds 5 gems once (10 to 15), and a second tap adds nothing.
        Assert.Equal(15, Game.StatsData.Gem);
        Assert.Empty(Errors());
    }
}

// ---------------------------------------------------------------- 34: the messaging buses

public class ServiceJobsMessagingTests : ServiceJobsTest
{
    [Fact]
    public void Buses_DeliverDelayedEventsOnTime_HoldThemWhilePaused_AndReplayExtendedState()
    {
        Boot();
        // The cast to the concrete messenger is needed to reach its delayed and extended-event
        // methods.
        var bus = (Messenger<EventGame>)Messaging.Game;

        var delayed = 0;
        bus.RegisterForDelayedMessage<int>(EventGame.GameOver, n => delayed += n);
        bus.FireDelayedMessage(1f, EventGame.GameOver, 3);
        EngineLoop.Step(25);
        // 25 frames, under a second at 30 frames a second: the 1 s message has not arrived yet.
        // Ten more frames pass the second and deliver 3.
        Assert.Equal(0, delayed);
        EngineLoop.Step(10);
        Assert.Equal(3, delayed);

        bus.FireDelayedMessage(0.5f, EventGame.GameOver, 4);
        Messaging.Game.Fire(EventGame.GamePaused, true);
        EngineLoop.Step(30);
        // Thirty frames pass while paused, longer than the 0.5 s delay, and nothing is delivered.
        // After the unpause, 20 frames deliver the 4, giving 7.
        Assert.Equal(3, delayed);
        Messaging.Game.Fire(EventGame.GamePaused, false);
        EngineLoop.Step(20);
        Assert.Equal(7, delayed);

        // A parameterless message that empties its queue leaves the int one on its own time.
        var plain = 0;
        bus.RegisterForDelayedMessage(EventGame.PlayerJumped, () => plain++);
        bus.FireDelayedMessage(0.5f, EventGame.PlayerJumped);
        bus.FireDelayedMessage(1f, EventGame.GameOver, 5);
        EngineLoop.Step(20);
        // After 20 frames (about 0.67 s) only the 0.5 s parameterless message has arrived. The 1 s
        // int message comes in the next 15 frames and adds 5, making 12.
        Assert.Equal(1, plain);
        Assert.Equal(7, delayed);
        EngineLoop.Step(15);
        Assert.Equal(12, delayed);

        // A handler that schedules the next message within the same 0.1 s slot: both are delivered.
        var chained = 0;
        bus.RegisterForDelayedMessage<int>(EventGame.PlayerCrashed, n =>
        {
            chained += n;
            // The handler fires the second message 0.05 s ahead from inside the delivery loop.
            // Both must arrive, giving 1 + 2 = 3.
            if (n == 1) bus.FireDelayedMessage(0.05f, EventGame.PlayerCrashed, 2);
        });
        bus.FireDelayedMessage(0.5f, EventGame.PlayerCrashed, 1);
        EngineLoop.Step(20);
        Assert.Equal(3, chained);

        bus.FireExtendedEvent(ExtendedEventType.ActivateEvent, EventGame.CarPartRepaired, "Wheel");
        var late = "";
        bus.RegisterForExtendedEvent<string>(EventGame.CarPartRepaired, part => late = part);
        // The handler registers after the event was fired and still receives "Wheel" at once, so
        // the last activation is replayed to late registrants.
        Assert.Equal("Wheel", late);
        bus.FireExtendedEvent(ExtendedEventType.ActivateEvent, EventGame.CarPartRepaired, "Kit");
        // A later activation reaches the registered handler directly.
        Assert.Equal("Kit", late);

        Assert.Empty(Errors());
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The race jobs (20-29): each run from the menu's buttons into "MainScene" and played through the
/// game's own controls (swipes, keys, clicks) with a driver that steers clear of what lies ahead.
/// </summary>
public abstract class RaceJobsTest : GameTest
{
    protected static Game G { get { return SingletonMono<Game>.Instance; } }
    protected static Player P { get { return Player.Instance; } }
    protected static ReferenceManagerInGame Refs { get { return ReferenceManagerInGame.Instance; } }

    /// <summary>A first run: the play button goes straight to an endless race with the tutorial.</summary>
    protected void FirstRun()
    {
        Boot();
        UnityEngine.Random.InitState(7);
        Click("PlayButton", 1);
        WaitRaceStarted();
    }

    /// <summary>A later session on a profile set up by the test; then the mode buttons of the menu.</summary>
    protected void SecondSession(Action<SaveData> setup = null)
    {
        Boot();
        Game.StatsData.SeenTutorial = true;
        if (setup != null) setup(Game.StatsData);
        Game.SaveUtility.SaveToDisk(true);
        Restart();
        Boot();
        UnityEngine.Random.InitState(7);
    }

    protected void StartEndless()
    {
        Click("PlayButton", 1);
        Click("EndlessModeButton", 1);
        WaitRaceStarted();
    }

    protected static void WaitRaceLoaded()
    {
        Assert.True(EngineLoop.StepUntil(() => Application.loadedLevelName == GameScenes.MainScene && G != null && !G.Paused, 900), "the race did not load");
    }

    /// <summary>After a click that loads the race again: steps until the new run has started.</summary>
    protected static void WaitNewRun(Game old)
    {
        Assert.True(EngineLoop.StepUntil(() => G != old && G != null, 900), "the race was not loaded again");
        WaitRaceStarted();
    }

    protected static void WaitRaceStarted()
    {
        WaitRaceLoaded();
        Assert.True(EngineLoop.StepUntil(() => G.GameStarted, 300), "the run did not start");
    }

    /// <summary>Steps while steering, until the condition holds; false when the frames ran out.</summary>
    protected static bool Drive(Func<bool> until, int maxFrames)
    {
        return EngineLoop.StepUntil(() => { Steer(); return until(); }, maxFrames);
    }

    /// <summary>Answers a tutorial prompt with its swipe; otherwise swipes to a free lane (or jumps a
    /// barrier) when something lies ahead in the car's lane.</summary>
    protected static void Steer()
    {
        if (G == null || P == null || !G.GameStarted || G.GameOver || G.Paused || P.Crashed) return;
        var ui = Refs.TutorialUIElements;
        if (ui.LeftSwipe.activeInHierarchy) { Program.Swipe("left"); return; }
        if (ui.RightSwipe.activeInHierarchy) { Program.Swipe("right"); return; }
        if (ui.UpSwipe.activeInHierarchy) { Program.Swipe("up"); return; }
        if (G.TutorialRunning) return;
        // The back police's ram: a jump in its reaction time makes it fall short.
        if (Police.Instance.ReactionTime && !Police.Instance.PlayerAvoidedHit) { Program.Swipe("up"); return; }

        float front = P.Collider.bounds.max.z, back = P.Collider.bounds.min.z;
        float look = Mathf.Max(15f, P.FinalSpeed * 0.5f);
        var ahead = Blocker(P.CurrentTrack, front - 1f, front + look);
        if (ahead == null)
        {
            // The helicopter's platform: driven onto, the car jumps into the helicopter.
            var platform = P.GetComponent<CrashDetection>().OtherColliders.FirstOrDefault(c => c != null && c.CompareTag(TagNames.JumpPlatform.ToString()) && c.bounds.min.z > front);
            if (platform == null)
            {
                // Waiting for it in a middle lane, at most two lanes from where it drops.
                int middle = Mathf.Clamp(P.CurrentTrack, 2, Game.TrackCount - 1);
                if (G.BossFightRunning && G.BossFightType == BossfightType.Helicopter && middle != P.CurrentTrack && Blocker(middle, back - 6f, front + look) == null)
                    Program.Swipe(middle < P.CurrentTrack ? "left" : "right");
                return;
            }
            int lane = Mathf.Clamp(Mathf.RoundToInt(platform.bounds.center.x / Game.TrackWidth + 2.5f), 1, Game.TrackCount);
            int next = P.CurrentTrack + Math.Sign(lane - P.CurrentTrack);
            if (next != P.CurrentTrack && Blocker(next, back - 6f, platform.bounds.max.z) == null)
                Program.Swipe(next < P.CurrentTrack ? "left" : "right");
            return;
        }
        if (ahead.CompareTag(TagNames.JumpSwipe.ToString())) { Program.Swipe("up"); return; }
        // The nearest free lane that the lanes on the way let the car reach.
        foreach (var lane in Enumerable.Range(1, Game.TrackCount).OrderBy(l => Math.Abs(l - P.CurrentTrack)))
        {
            if (lane == P.CurrentTrack || Blocker(lane, back - 6f, front + look * 1.5f) != null) continue;
            int step = Math.Sign(lane - P.CurrentTrack);
            bool passable = true;
            for (int k = P.CurrentTrack + step; k != lane; k += step)
                passable &= Blocker(k, back - 3f, front + 8f) == null;
            if (!passable) continue;
            Program.Swipe(step < 0 ? "left" : "right");
            return;
        }
        if (ahead.bounds.min.z - front < P.FinalSpeed * 0.35f) Program.Swipe("up");
    }

    /// <summary>Steers clear of danger as Steer does, and otherwise into the lane of the nearest
    /// wanted pickup ahead (a coin or super item the predicate accepts by its tag).</summary>
    protected static bool Collect(Func<string, bool> want, Func<bool> until, int maxFrames)
    {
        return EngineLoop.StepUntil(() =>
        {
            int track = P == null ? 0 : P.CurrentTrack;
            Steer();
            if (P != null && track == P.CurrentTrack && G.GameStarted && !G.GameOver && !G.Paused && !G.TutorialRunning && !P.Crashed)
            {
                float front = P.Collider.bounds.max.z;
                var target = UnityEngine.Object.FindObjectsOfType<Collectible>()
                    .Where(c => c.gameObject.activeInHierarchy && want(c.gameObject.tag))
                    .Where(c => c.transform.position.z > front + 5f && c.transform.position.z < front + 80f)
                    .OrderBy(c => c.transform.position.z).FirstOrDefault();
                if (target != null)
                {
                    int lane = Mathf.Clamp(Mathf.RoundToInt(target.transform.position.x / Game.TrackWidth + 2.5f), 1, Game.TrackCount);
                    int next = P.CurrentTrack + Math.Sign(lane - P.CurrentTrack);
                    if (next != P.CurrentTrack && Blocker(next, P.Collider.bounds.min.z - 6f, target.transform.position.z + 3f) == null)
                        Program.Swipe(next < P.CurrentTrack ? "left" : "right");
                }
            }
            return until();
        }, maxFrames);
    }

    /// <summary>The nearest solid thing in a lane between two z values: traffic, barriers and the
    /// boss fights' blocks (a ramp is driven onto, not avoided).</summary>
    static Collider Blocker(int lane, float fromZ, float toZ)
    {
        float x = P.GetXFromTrackNumber(lane);
        var colliders = ChunkManager.Instance.ActiveChunkColliders.Concat(P.GetComponent<CrashDetection>().OtherColliders);
        return colliders
            .Where(c => c != null && c.enabled && c.gameObject.activeInHierarchy && !c.isTrigger && c != Police.Instance.Collider)
            .Where(c => !c.CompareTag(TagNames.JumpPlatform.ToString()))
            .Where(c => c.bounds.min.x < x + 1f && c.bounds.max.x > x - 1f && c.bounds.max.z > fromZ && c.bounds.min.z < toZ)
            .OrderBy(c => c.bounds.min.z)
            .FirstOrDefault();
    }

    protected static bool Active(string name)
    {
        return UnityEngine.Object.FindObjectsOfType<GameObject>().Any(go => go.name == name && go.activeInHierarchy);
    }
}

public class RaceJobsStartTests : RaceJobsTest
{
    [Fact]
    public void Job20_BoosterScreen_BuysBoostersForGemsThenStartsTheRun()
    {
        SecondSession(s => { s.PlayCount = 5; s.Gem = 8; });
        Click("PlayButton", 1);
        Click("EndlessModeButton", 1);
        WaitRaceLoaded();
        Assert.True(Active("BoosterScreen"));
        Assert.False(G.GameStarted);
        Assert.False(Refs.Hud[0].activeSelf);

        Click("BoosterHealthButton", 1);
        Click("BoosterHealthButton", 1);          // owned for this run: not bought twice
        Click("BoosterCoinButton", 1);
        Assert.Equal(0, Game.StatsData.Gem);
        Click("BoosterDistanceButton", 1);        // too few gems: the store opens instead
        Assert.True(Active("StorePanel"));
        Assert.Equal(0, Game.StatsData.Gem);
        Click("StoreCloseButton", 1);

        Click("BoosterStartButton", 1);
        Assert.True(G.GameStarted);
        Assert.True(P.ModelRoot.childCount == 1 && P.NormalModels.Length > 0);   // the car built from the saved garage
        Assert.False(Active("BoosterScreen"));
        Assert.True(Refs.Hud[0].activeSelf);
        Assert.Equal(6, Game.StatsData.PlayCount);
        Assert.True(P.BoosterItemHealth && P.BoosterItemCoin && !P.BoosterItemDistance);
        Assert.Equal(Game.Settings.PlayerCarParameters.Health + 1, P.Health);
        EngineLoop.Step(2);
        Assert.Equal(2, BoosterIconHud.Instance.transform.childCount);
        Assert.Empty(Errors());
    }
}

public class RaceJobsDriveTests : RaceJobsTest
{
    [Fact]
    public void Job21_RoadChunksStreamAhead_TrafficMoves_RoadCurves()
    {
        SecondSession();
        StartEndless();
        Chunk first = null;
        var startZ = new Dictionary<ChunkObject, float>();
        var moved = new Dictionary<Type, float> { { typeof(VariableSpeedObstacle), 0f }, { typeof(NormalObstacle), 0f }, { typeof(ConstatSpeedObstacle), 0f } };
        float maxCurve = 0f;
        bool chunkCurve = false;
        Assert.True(Drive(() =>
        {
            if (first == null) first = ChunkManager.Instance.ActiveChunks.FirstOrDefault();
            // How far each class of traffic drove on within its chunk (parked cars aside).
            foreach (var o in UnityEngine.Object.FindObjectsOfType<ChunkObject>().Where(o => o.Owner.Active && !o.StaticObstacle))
            {
                if (!startZ.ContainsKey(o)) startZ[o] = o.Transform.localPosition.z;
                moved[o.GetType()] = Mathf.Max(moved[o.GetType()], o.Transform.localPosition.z - startZ[o]);
            }
            maxCurve = Mathf.Max(maxCurve, Mathf.Abs(Shader.GetGlobalVector("_QOffset").x));
            chunkCurve |= G.InChunkCurve;
            return ChunkManager.Instance.ChunkNumber >= 4 && chunkCurve && first == null && moved.Values.All(z => z > 5f);
        }, 1500));
        Assert.False(G.GameOver);
        // Chunks come in ahead of the camera, the passed ones are taken away.
        Assert.True(ChunkManager.Instance.ActiveChunks.All(c => c.MaxZ > CameraController.Instance.Position.z - Game.Settings.DeactivateDistance));
        Assert.True(EnvironmentLoader.Instance.LastCunkZ > P.Position.z + Game.Settings.ActiveDistance);
        // Cars of each class drove on within their chunks; the road bent.
        Assert.True(maxCurve > 1f);
        Assert.Empty(Errors());
    }

    [Fact]
    public void Job22_SwipesKeysAndTaps_ChangeLanes_SwipeUpJumps_NitroButtonSpendsANitro()
    {
        SecondSession();
        StartEndless();
        Assert.Equal("5", Refs.NitroCountText.text);
        Click("NitroButton", 1);
        Click("NitroButton", 1);                  // runs already: not spent twice
        Assert.True(P.Nitro);
        Assert.Equal(4, G.NitroCount);
        Assert.Equal("4", Refs.NitroCountText.text);

        int lane = P.CurrentTrack;
        Program.Swipe("left");
        EngineLoop.Step(15);
        Assert.Equal(lane - 1, P.CurrentTrack);
        Assert.Equal(P.GetXFromTrackNumber(lane - 1), P.Position.x, 2);
        Program.Swipe("left");                    // already on the edge lane: stays
        EngineLoop.Step(15);
        Assert.Equal(1, P.CurrentTrack);
        Input.PressKey(KeyCode.RightArrow);
        EngineLoop.Step(15);
        Assert.Equal(2, P.CurrentTrack);
        Assert.True(P.CurrentNitroValue > 1f);

        Program.Swipe("up");
        EngineLoop.Step(5);
        Assert.True(P.Position.y > 1f);
        EngineLoop.Step(30);
        Assert.Equal(0f, P.Position.y);
        Assert.Equal(1, Game.StatsData.JumpCount);

        while (G.NitroCount > 0)                  // the rest of the run's nitros, one after another
        {
            Assert.True(Drive(() => !P.Nitro, 150));
            Click("NitroButton", 1);
        }
        Assert.True(Drive(() => !P.Nitro, 150));
        Click("NitroButton", 1);                  // none left
        Assert.False(P.Nitro);

        // A short touch on a half of the screen moves to that side with tap control only.
        lane = P.CurrentTrack;
        var side = lane < Game.TrackCount ? "right" : "left";
        Program.Tap(side);
        Assert.Equal(lane, P.CurrentTrack);
        Game.StatsData.TapControl = true;
        Program.Tap(side);
        Assert.Equal(lane < Game.TrackCount ? lane + 1 : lane - 1, P.CurrentTrack);
        Assert.False(G.GameOver);
        Assert.Empty(Errors());
    }

    [Fact]
    public void Issue5_Player_ChangesTrackOnSwipe_PicksUpACoin_CrashesOnAHardHit()
    {
        SecondSession();
        StartEndless();
        int lane = P.CurrentTrack;
        Program.Swipe("right");
        Assert.Equal(lane + 1, P.CurrentTrack);

        Assert.True(Collect(tag => tag == TagNames.Coin_Small.ToString(), () => G.Coin > 0, 1500), "no coin picked up");
        Assert.Equal(Game.Settings.SmallCoinScore, G.Coin);
        Assert.Equal(G.Coin.ToString(), Refs.CashMeterText.text);

        // Straight on into the traffic: the hits ahead are hard, the last one crashes the car.
        bool crashed = false;
        Messaging.Game.Register(EventGame.PlayerCrashed, () => crashed = true);
        Assert.True(EngineLoop.StepUntil(() => crashed, 3000), "no crash");
        Assert.True(P.Crashed && G.LooseByHardCrash);
        Assert.Equal(0, P.Health);
        Assert.True(Game.StatsData.HardHit > 0);
        Assert.Equal(1, Game.StatsData.PlayerCrashed);
    }

    [Fact]
    public void HardHitCar_IsThrownOffItsChunk_ItsCoinsStayInTheChunk()
    {
        SecondSession();
        StartEndless();
        // Into the lane of the nearest car ahead that carries coins, until one is hit and thrown off.
        VariableSpeedObstacle thrown = null;
        Assert.True(EngineLoop.StepUntil(() =>
        {
            thrown = UnityEngine.Object.FindObjectsOfType<VariableSpeedObstacle>().FirstOrDefault(o => o.Transform.parent == null && o.Collectibles.Length > 0);
            if (thrown != null || G.GameOver || P.Crashed) return true;
            var target = UnityEngine.Object.FindObjectsOfType<VariableSpeedObstacle>()
                .Where(o => o.Owner.Active && o.Collectibles.Length > 0 && o.Transform.position.z > P.Collider.bounds.max.z + 5f)
                .OrderBy(o => o.Transform.position.z).FirstOrDefault();
            if (target != null && G.GameStarted && !G.TutorialRunning)
            {
                int lane = Mathf.Clamp(Mathf.RoundToInt(target.Transform.position.x / Game.TrackWidth + 2.5f), 1, Game.TrackCount);
                if (lane != P.CurrentTrack) Program.Swipe(lane < P.CurrentTrack ? "left" : "right");
            }
            return false;
        }, 3000), "no car with coins was hit");
        Assert.NotNull(thrown);
        Assert.All(thrown.Collectibles, c => Assert.Same(thrown.Owner.Transform, c.transform.parent));
    }
}

public class RaceJobsPickupTests : RaceJobsTest
{
    [Fact]
    public void Job23_CoinsAndEverySuperItem_PickedUp_TheirHudsShowThem()
    {
        SecondSession();
        StartEndless();
        // Every big-coin slot holds a super item, every object its pickups, and the seven items are
        // equally likely, so all come up in one run.
        Game.Settings.CollectibleBigCoinChance = 0f;
        Game.Settings.ChunkCollectibleProbability = 1f;
        var chances = Game.Settings.UpgradeDefinition.ItemLevelSetting;
        chances.NitroDropChance = chances.InvincibilityDropChance = chances.DistanceBoosterDropChance = chances.PoliceTransformDropChance =
            chances.HealthItemDropChance = chances.GemItemDropChance = chances.RollerDropChance = 1f;
        int gems = Game.StatsData.Gem;
        var shown = new Dictionary<SuperItem, bool>();
        Messaging.Stats.Register<MessageItemStatsCounter>(EventStatChange.ItemCollected, m =>
        {
            var item = (SuperItem)Enum.Parse(typeof(SuperItem), m.Item.Substring(4));
            bool hud;
            switch (item)
            {
                case SuperItem.Nitro: hud = P.Nitro && Refs.NitroProgressBar.gameObject.activeSelf; break;
                case SuperItem.Invincibility: hud = Refs.InvincibilityBar.gameObject.activeSelf; break;
                case SuperItem.DistanceBooster: hud = Refs.DistanceItemBar.gameObject.activeSelf; break;
                case SuperItem.PoliceTransform: hud = Refs.PoliceItemBar.gameObject.activeSelf; break;
                case SuperItem.Roller: hud = Refs.RollerItemBar.gameObject.activeSelf && P.RollerModel.activeSelf; break;
                case SuperItem.Health: hud = P.HealthUI.GetComponentsInChildren<PlayerHealthLine>().Count(l => l.CurrentState == 1) == P.Health; break;
                default: hud = UnityEngine.Object.FindObjectOfType<GemHud>().GemText.text == Game.StatsData.Gem.ToString() && Game.StatsData.Gem > gems; break;
            }
            shown[item] = (shown.ContainsKey(item) ? shown[item] : true) && hud;
        });
        Assert.True(Collect(tag => tag.StartsWith("Item"), () => shown.Count == 7 || G.GameOver, 9000), "not every super item was picked up: " + string.Join(",", shown.Keys) + " over " + G.GameOver + " f" + EngineLoop.FrameCount + " coins " + G.Coin);
        Assert.False(G.GameOver);
        Assert.All(shown.Values, Assert.True);
        Assert.True(G.Coin > 0);
        Assert.Equal(G.Coin.ToString(), Refs.CashMeterText.text);
        Assert.True(Game.StatsData.ItemCollectedCountTable.Count == 7 && Game.StatsData.CoinCollect > 0);
        Assert.Empty(Errors());
    }

    [Fact]
    public void SuperItemPicks_NoKindComesAgainWithinThreePicks()
    {
        SecondSession();
        StartEndless();
        Collectible.ResetItemPicking();
        var picks = Enumerable.Range(0, 40).Select(_ => Collectible.GetRandomSuperItem()).ToList();
        for (int i = 1; i < picks.Count; i++)
            Assert.DoesNotContain(picks[i], picks.Skip(Math.Max(0, i - 3)).Take(Math.Min(i, 3)));
    }
}

public class RaceJobsPoliceTests : RaceJobsTest
{
    [Fact]
    public void Job24_OvertakesShowTheirSprite_ProgressRaisesThePoliceLevelToItsLast()
    {
        SecondSession();
        StartEndless();
        var sprites = new List<string>();
        var levels = new List<int> { G.PoliceLevel };
        Assert.True(Drive(() =>
        {
            if (G.OvertakeCount > sprites.Count && Refs.OvertakeSprite.activeSelf) sprites.Add(Refs.OvertakeSpriteIcon.CurrentSprite.name);
            if (G.PoliceLevel != levels.Last())
            {
                levels.Add(G.PoliceLevel);
                Assert.Equal(G.PoliceLevel.ToString(), Refs.PoliceLevelTextMesh.text);
            }
            return G.PoliceLevel == Game.Settings.PoliceLevelScores.Length && G.OvertakeCount >= 2;
        }, 3000));
        Assert.Equal(new[] { 1, 2, 3, 4, 5 }, levels);
        Assert.Equal(levels.Count + 1, Game.Settings.PoliceSettings.PoliceVariations.Length); // read at the level's number: a row of its own for each
        Assert.Equal(G.OvertakeCount, Game.StatsData.OvertakeCount);
        Assert.Equal(G.OvertakeCount, sprites.Count);
        var names = Game.Settings.OvertakesSpriteNames.SelectMany(n => n.SpriteNames).ToList();
        Assert.All(sprites, name => Assert.Contains(name, names));
        // The last level holds: more driving gives no higher level, the bar stays full.
        Drive(() => false, 150);
        Assert.Equal(5, G.PoliceLevel);
        Assert.Equal(1f, Refs.PoliceLevelProgressBar.ProgressNormalized);
        Assert.Empty(Errors());
    }

    [Fact]
    public void DesignData_OnADeviceWithCommaDecimals_KeepsTheDataDottedValues()
    {
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            SecondSession();
            var level2 = Game.Settings.PoliceSettings.PoliceVariations[2];   // 6,4.5,10,0.35,0.3,100 in the data
            Assert.Equal(new[] { 6f, 4.5f, 0.35f, 0.3f }, new[] { level2.FollowDuration, level2.HitInterval, level2.HitDuration, level2.HitReactionChance });
            // The main settings and the cars are read the same way (0.2 and 1.3 in the data).
            Assert.Equal(new[] { 0.2f, 1.3f }, new[] { GameDesignSettings.Instance.NetBotOffset, GameDesignSettings.Instance.CarData.CarProducts[0].NitroSpeedMultiplier });
        }
        finally
        {
            System.Globalization.CultureInfo.CurrentCulture = culture;
        }
    }
}

public class RaceJobsBossFightTests : RaceJobsTest
{
    [Fact]
    public void Job25_BackPoliceFrontPoliceAndHelicopter_EachReachedAndPassedInARun()
    {
        SecondSession();
        StartEndless();
        var seen = new HashSet<string>();
        Messaging.Game.Register(EventGame.BossFightStarted, () => seen.Add("start " + G.BossFightType));
        Assert.True(Drive(() =>
        {
            if (G.BossFightRunning)
            {
                switch (G.BossFightType)
                {
                    case BossfightType.BackPolice: if (Police.Instance.FollowingPlayer) seen.Add("chased"); break;
                    case BossfightType.FrontPolice: if (Police.Instance.BossFightPolice.gameObject.activeSelf) seen.Add("blocked"); break;
                    case BossfightType.Helicopter: if (Police.Instance.HelicopterBossFight.SmokeParticle.activeSelf) seen.Add("helicopter hit"); break;
                }
            }
            var s = Game.StatsData;
            return G.GameOver || s.BossFightPassedBackPolice > 0 && s.BossFightPassedFrontPolice > 0 && s.BossFightPassedHelicopter > 0;
        }, 4000), "not every boss fight was passed");
        Assert.False(G.GameOver);
        Assert.Equal(new[] { "blocked", "chased", "helicopter hit", "start BackPolice", "start FrontPolice", "start Helicopter" }, seen.OrderBy(x => x));
        Assert.True(Game.StatsData.PoliceTakeover > 0);
        Assert.Equal(3, Game.StatsData.BossFightPassed);
        Assert.Empty(Errors());
    }

    [Fact]
    public void HelicopterFight_StartsOffThePlatformTrack_ANextFightIsNotWonByAJumpBeforeItsPlatform()
    {
        SecondSession();
        StartEndless();
        var heli = Police.Instance.HelicopterBossFight;
        int frame = 0, fights = 0, jumpAt = -1;
        bool platform = false, hitBeforePlatform = false;
        Messaging.Game.Register(EventGame.BossFightStarted, () =>
        {
            if (G.BossFightType != BossfightType.Helicopter) return;
            fights++;
            platform = false;
            jumpAt = frame + 60;                  // as the helicopter comes level with the car
        });
        Assert.True(Drive(() =>
        {
            if (++frame == jumpAt) Program.Swipe("up");
            if (G.BossFightRunning && G.BossFightType == BossfightType.Helicopter)
            {
                platform |= UnityEngine.Object.FindObjectsOfType<BoxCollider>().Any(c => c.CompareTag(TagNames.JumpPlatform.ToString()));
                hitBeforePlatform |= heli.SmokeParticle.activeSelf && !platform;
            }
            return G.GameOver || fights == 2 && !G.BossFightRunning;
        }, 4000), "no second helicopter fight");
        Assert.False(G.GameOver);
        Assert.False(hitBeforePlatform);
        Assert.Equal(2, Game.StatsData.BossFightPassedHelicopter);
    }

    /// <summary>Steers until the back police lunges and time slows for the dodge; no dodge is made.</summary>
    static void DriveToALungeInSlowMotion()
    {
        Assert.True(EngineLoop.StepUntil(() =>
        {
            if (Police.Instance.ReactionTime && Time.timeScale < 1f || G.GameOver) return true;
            if (!Police.Instance.ReactionTime) Steer();
            return false;
        }, 6000), "no lunge");
        Assert.False(G.GameOver);
    }

    [Fact]
    public void BackPoliceLunge_ANitroInItsSlowMotion_BringsTimeBackToNormal()
    {
        SecondSession();
        StartEndless();
        DriveToALungeInSlowMotion();
        Click("NitroButton", 10);
        Assert.True(P.Nitro && !Police.Instance.HittingPlayer);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void BackPoliceChase_WithTooLittleTimeLeftForALunge_StartsNone_NoSlowMotionOutlastsIt()
    {
        SecondSession();
        StartEndless();
        // A lunge is due a second into each chase, when the chase has its lunge's length and a little left.
        foreach (var v in Game.Settings.PoliceSettings.PoliceVariations)
        {
            v.HitInterval = 1f;
            v.FollowDuration = v.HitInterval + v.HitDuration + 0.15f;
        }
        var police = Police.Instance;
        bool lunged = false;
        Assert.True(Drive(() =>
        {
            lunged |= police.HittingPlayer;
            return G.GameOver || Game.StatsData.PoliceTakeover > 0 && !police.gameObject.activeSelf;
        }, 6000), "no chase ended");
        Assert.False(G.GameOver);
        Assert.False(lunged);
        Assert.False(police.HittingPlayer || police.ReactionTime);
        Assert.Equal(1f, Time.timeScale);
    }
}

public class RaceJobsTutorialTests : RaceJobsTest
{
    [Fact]
    public void Job26_FirstRun_TutorialStopsForEachSwipe_IgnoresAWrongOne_IsNotShownAgain()
    {
        FirstRun();
        Assert.Equal(1, Game.StatsData.SessionCount);
        Assert.True(G.TutorialRunning);
        var ui = Refs.TutorialUIElements;
        var prompts = new List<string>();
        foreach (var step in new[] { "left", "right", "up" })
        {
            var prompt = step == "left" ? ui.LeftSwipe : step == "right" ? ui.RightSwipe : ui.UpSwipe;
            Assert.True(EngineLoop.StepUntil(() => prompt.activeInHierarchy && Time.timeScale < 0.5f, 600), "no " + step + " prompt");
            prompts.Add(ui.Text.text);
            Assert.False(Refs.Hud[0].activeSelf);
            if (step == "left")
            {
                int lane = P.CurrentTrack;
                Program.Swipe("right");           // the wrong way: ignored, the prompt stays
                Assert.Equal(lane, P.CurrentTrack);
                Assert.True(prompt.activeInHierarchy);
                EngineLoop.Step(150);                 // and the car comes to a stop before the car ahead
                float z = P.Position.z;
                EngineLoop.Step(300);
                Assert.True(P.Position.z - z < 1f && !P.Crashed && prompt.activeInHierarchy);
            }
            if (step == "up") EngineLoop.Step(30);  // a late jump: the car is nearly at a stop before the barrier
            Program.Swipe(step);
            Assert.False(prompt.activeInHierarchy);
            Assert.Equal(1f, Time.timeScale);
        }
        Assert.Equal(new[] { "Tutorial.SwipeLeft", "Tutorial.SwipeRight", "Tutorial.SwipeUp" }.Select(k => LocalizationManager.Instance.GetText(k)), prompts);
        Assert.True(EngineLoop.StepUntil(() => !G.TutorialRunning, 300));
        Assert.True(Refs.Hud[0].activeSelf);
        Assert.Equal(0, Game.StatsData.HardHit + Game.StatsData.SoftHit);
        Assert.True(Game.StatsData.SeenTutorial);

        // The next run has none.
        Assert.True(EngineLoop.StepUntil(() => G.GameOver, 3000));
        Assert.True(EngineLoop.StepUntil(() => Active("EndRestartButton"), 600));
        var old = G;
        Click("EndRestartButton", 1);
        WaitNewRun(old);
        Assert.False(G.TutorialRunning);
        Drive(() => false, 200);
        Assert.False(ui.LeftSwipe.activeSelf || ui.RightSwipe.activeSelf || ui.UpSwipe.activeSelf);
        Assert.Empty(Errors());
    }
}

public class RaceJobsPauseTests : RaceJobsTest
{
    [Fact]
    public void Job27_PauseResume_ThenRestartGarageUpgradeAndMainMenuFromThePauseMenu()
    {
        SecondSession();
        StartEndless();
        Drive(() => false, 30);
        Input.PressKey(KeyCode.Escape);           // the back key pauses
        EngineLoop.Step(3);
        Assert.True(G.Paused && Active("PauseMenu"));
        Assert.False(Refs.Hud[0].activeSelf);
        Assert.True(Active("PauseMissions"));
        float z = P.Position.z;
        Input.PressKey(KeyCode.Escape);           // twice: nothing more
        EngineLoop.Step(30);
        Assert.Equal(z, P.Position.z);
        Click("ResumeButton", 1);
        Assert.False(G.Paused || Active("PauseMenu"));
        Assert.True(Refs.Hud[0].activeSelf);
        Drive(() => false, 10);
        Assert.True(P.Position.z > z);

        // Restart: a new run in a new scene.
        Click("PauseButton", 1);
        Click("PauseRestartButton", 1);
        Assert.True(EngineLoop.StepUntil(() => G != null && G.GameStarted && P.Position.z < z, 900));
        Assert.Equal(2, Game.StatsData.PlayCount);

        foreach (var way in new[] { "PauseGarageButton", "PauseUpgradeButton", "PauseMainMenuButton" })
        {
            if (Application.loadedLevelName != GameScenes.MainScene) StartEndless();
            Click("PauseButton", 1);
            Click(way, 1);
            Assert.True(EngineLoop.StepUntil(() => Application.loadedLevelName == GameScenes.MainMenu && MainMenu.Instance != null, 900), way);
            EngineLoop.Step(30);
            Assert.Equal(way == "PauseGarageButton", Active("GarageMenu"));
            Assert.Equal(way == "PauseUpgradeButton", Active("UpgradePage"));
            if (way == "PauseMainMenuButton") break;
            Input.PressKey(KeyCode.Escape);       // back to the main menu's hub
            EngineLoop.Step(30);
        }
        Assert.True(Active("PlayButton"));
        Assert.Equal(4, Game.StatsData.PlayCount);
        Assert.Empty(Errors());
    }
}

public class RaceJobsEndTests : RaceJobsTest
{
    /// <summary>Closes the popups before the score screen (rate, offer, map points); true when a map point was shown.</summary>
    static bool ToScoreScreen()
    {
        bool mapPoint = false;
        Assert.True(EngineLoop.StepUntil(() =>
        {
            foreach (var close in new[] { "RateLaterButton", "TelegramLaterButton", "OfferCloseButton", "MapPointOkButton" })
                if (Active(close))
                {
                    mapPoint |= close == "MapPointOkButton";
                    Program.Click(close);
                }
            return Active("EndRestartButton");
        }, 900), "no score screen");
        EngineLoop.Step(150);                     // the counters finish
        return mapPoint;
    }

    [Fact]
    public void Job28_EndScreen_RatePromptAndSpecialOfferComeBeforeTheScore_AnUnpaidOfferBuysNothing()
    {
        SecondSession(s => { s.PlayCount = 10; s.GamesToGiveSpecialOffer = 1; });
        Click("PlayButton", 1);
        Click("EndlessModeButton", 1);
        WaitRaceLoaded();
        Click("BoosterStartButton", 1);
        int gems = Game.StatsData.Gem;
        Assert.True(EngineLoop.StepUntil(() => Active("RateScreen"), 3000), "no rate prompt");
        Assert.False(Active("SingleModeScreen"));
        Click("RateNeverButton", 1);
        Assert.True(Game.StatsData.DontShowRateScreen);
        Assert.True(Active("SpecialOffer"));
        Click("OfferBuyButton", 10);              // billing answers unpaid: nothing bought, the offer stays
        Assert.True(Active("SpecialOffer"));
        Assert.Equal(gems, Game.StatsData.Gem);
        Click("OfferCloseButton", 1);
        ToScoreScreen();                          // past a map point the run may have reached
        Assert.True(Active("SingleModeScreen") && Active("EndRestartButton"));
        Assert.True(new SaveUtility<SaveData>().LoadFromDisk().DontShowRateScreen);
        Assert.Empty(Errors());
    }

    [Fact]
    public void Job28_EndlessRunEnds_RecordCashXpAndMissionsSaved_EndScreenGivesTheMapReward()
    {
        SecondSession();
        var start = Game.StatsData;
        int cash = start.Cash, xp = start.XP, missions = start.CompletedMissionLevelTable.Count;
        StartEndless();
        Assert.True(Drive(() => P.DistanceCoveredRounded > 2000, 1500));
        Assert.True(EngineLoop.StepUntil(() => G.GameOver, 3000));     // straight on into the traffic
        int record = G.Record, total = G.TotalCoin, runXp = G.TotalXP, level = G.PoliceLevel;
        Assert.True(record > 2000);
        Assert.True(ToScoreScreen());
        Assert.True(G.NewBestRecord);
        var points = Game.Settings.MapPoints.Skip(1).Where(p => p.Distance <= record).ToList();   // the map points the record reached

        Assert.Equal(record.ToString(), Text("DistanceText"));
        Assert.Equal(record.ToString(), Text("RecordText"));
        Assert.Equal(level.ToString(), Text("PoliceLevelText"));
        Assert.Equal(level, EndMenu.Instance.StartSprites.Count(star => star.color == Color.white));
        var saved = new SaveUtility<SaveData>().LoadFromDisk();
        Assert.Equal(saved.Cash.ToString(), Text("CashTotalText"));
        Assert.Equal(record, saved.BestRecord);
        Assert.Equal(cash + total + points.Sum(p => p.Coin), saved.Cash);
        Assert.Equal(points.Count, saved.LastMapPoint);
        Assert.Contains("Mission.Distance", saved.CompletedMissionLevelTable.Keys);
        int missionXp = Game.Settings.LevelDefinition.Missions.Where(m => saved.CompletedMissionLevelTable.ContainsKey(m.Name)).Sum(m => m.MissionCompletionXp);
        Assert.Equal(xp + runXp + points.Sum(p => p.Xp) + missionXp, saved.XP);
        Assert.True(saved.CompletedMissionLevelTable.Count > missions);

        // A shorter second run: the best record stays, no map point is given again.
        var old = G;
        Click("EndRestartButton", 1);
        WaitNewRun(old);
        Assert.True(EngineLoop.StepUntil(() => G.GameOver, 3000));
        Assert.True(G.Record < record, G.Record + " vs " + record);
        Assert.False(ToScoreScreen());
        Assert.False(G.NewBestRecord);
        saved = new SaveUtility<SaveData>().LoadFromDisk();
        Assert.Equal(record, saved.BestRecord);
        Assert.Equal(points.Count, saved.LastMapPoint);
        Assert.Equal(2, saved.PlayCount);

        // From the end screen to the garage.
        Click("EndGarageButton", 1);
        Assert.True(EngineLoop.StepUntil(() => Application.loadedLevelName == GameScenes.MainMenu && Active("GarageMenu"), 900));
        Assert.Empty(Errors());
    }

    [Fact]
    public void Job28_LevelRun_CrashThenContinueForGems_TooFewGemsOpensTheStore_RunEnds()
    {
        SecondSession(s => { s.Gem = 2; s.SP_Level = 1; });
        Click("PlayButton", 1);
        Click("LevelModeButton", 1);
        Click("LevelButton2", 1);                 // the timed level
        WaitRaceStarted();
        Assert.Equal(GameMode.SPLevel, Game.Mode);

        // Straight on into the traffic until the continue offer comes up.
        Assert.True(EngineLoop.StepUntil(() => Active("ContinueButton"), 3000), "no continue offer");
        Assert.True(P.Crashed);
        Assert.Equal("1", Refs.ContinuePriceText.text);
        Click("ContinueButton", 1);
        Assert.Equal(1, Game.StatsData.Gem);
        Assert.True(EngineLoop.StepUntil(() => !G.InTransitionToStopState, 300));
        Assert.False(P.Crashed || G.GameOver);
        Assert.Equal(Game.Settings.PlayerCarParameters.Health, P.Health);

        // The next continue costs twice as much: too few gems, so the store opens and the countdown waits.
        Assert.True(EngineLoop.StepUntil(() => Active("ContinueButton"), 3000), "no second continue offer");
        Assert.Equal("2", Refs.ContinuePriceText.text);
        Click("ContinueButton", 1);
        Assert.True(Active("StorePanel"));
        Assert.Equal(1, Game.StatsData.Gem);
        EngineLoop.Step(200);
        Assert.True(Active("ContinueButton") && !G.GameOver);
        Click("StoreCloseButton", 1);
        Assert.True(EngineLoop.StepUntil(() => G.GameOver, 300));
        Assert.Equal(1, Game.StatsData.ContinueChanceCount);
        Assert.True(EngineLoop.StepUntil(() => Active("EndRestartButton") || Active("MapPointOkButton"), 600));
        Assert.Equal(1, Game.StatsData.SP_Level);   // lost: the level stays open
        Assert.Empty(Errors());
    }
}

public class RaceJobsOnlineTests : RaceJobsTest
{
    [Fact]
    public void Job29_OnlineRace_NoOtherPlayer_BotMatchToResult_ThenANewMatchLostByACrash()
    {
        SecondSession();
        int energy = Game.StatsData.Energy;
        Click("PlayButton", 1);
        Click("OnlineModeButton", 1);
        Assert.True(Active("MatchMakeMenu") || Active("WaitingGroup"));
        // No other player: after the wait the game's own bot joins and the race loads.
        Assert.True(EngineLoop.StepUntil(() => Active("RivalGroup"), 900), "no rival");
        WaitRaceStarted();
        Assert.Equal(GameMode.Competetive, Game.Mode);
        Assert.True(PhotonNetwork.offlineMode);
        Assert.Equal(energy - 1, Game.StatsData.Energy);
        Assert.False(Active("PauseButton"));
        int goal = Game.Settings.CompetetiveGameInfo.GoalRecord;
        Assert.True(goal > 0);

        // Halfway the map shows both racers on their way; driven on to the goal, the result screen
        // tells the win or loss against the bot.
        var map = G.NetGameMapUI;
        Assert.True(Drive(() => G.Record > goal / 2, 3000));
        Assert.True(map.MyMarker.gameObject.activeSelf && map.OtherMarker.gameObject.activeSelf);
        Assert.InRange(map.MyMarker.position.x, map.MapStart.position.x + 1f, map.MapEnd.position.x - 1f);
        Assert.NotEqual(map.MapStart.position, map.OtherMarker.position);
        Assert.True(Drive(() => G.GameOver, 3000), "the race did not end");
        Assert.True(G.NetGoalRechead && G.Record >= goal);
        var mm = MultiplayerManager.Instance;
        mm.SendMessage("OnDisconnectedFromPhoton");   // the connection drops once the race is over: still won or lost on time
        Assert.True(EngineLoop.StepUntil(() => Active("NetGameFinishScreen"), 300));
        bool win = Game.StatsData.NetWinCount == 1;
        Assert.False(mm.MyResult.Disconnect);
        Assert.Equal(!mm.WinnerBot, win);
        Assert.Equal(win ? 0 : 1, Game.StatsData.NetLooseCount);
        Assert.Equal(win, Active("NetWinTitle"));
        Assert.Equal(!win, Active("NetLooseTitle"));
        Assert.Equal(win ? mm.OtherCarRate : 0, Game.StatsData.NetScore);
        Assert.Equal(Game.StatsData.NetScore.ToString(), Text("NetTotalScore"));
        Assert.False(Active("RematchButton"));    // a bot takes no rematch

        // A new match from the result screen: back through the menu to another bot race.
        var old = G;
        Click("NewNetGameButton", 1);
        Assert.True(EngineLoop.StepUntil(() => Application.loadedLevelName == GameScenes.MainMenu, 900));
        Assert.True(EngineLoop.StepUntil(() => Active("RivalGroup"), 900), "no rival for the new match");
        // It starts once its race scene is set up, as the first did, not under the loading screen.
        Assert.True(EngineLoop.StepUntil(() => G != old && G != null && G.GameStarted, 900));
        Assert.False(LoadingScreen.Instance.UIRoot.activeInHierarchy);
        WaitNewRun(old);
        Assert.Equal(energy - 2, Game.StatsData.Energy);

        // Straight on into the traffic this time: a crash loses the race.
        int losses = Game.StatsData.NetLooseCount;
        Assert.True(EngineLoop.StepUntil(() => Active("NetGameFinishScreen"), 3000));
        Assert.True(P.Crashed);
        Assert.True(Active("NetCrash") && Active("NetCrashLooseTitle"));
        Assert.Equal(losses + 1, Game.StatsData.NetLooseCount);
        Assert.Empty(Errors());
    }
}


/*
 * Runs one play session of a lane-based car race, from scene load to the end screen, for both
 * single-player modes and the online Competetive mode. Awake builds the tuned car parameters, and
 * Start launches SetupStartup. SetupStartup pools scene content, builds the player car, and then
 * starts the run, shows the booster purchase screen or waits on the multiplayer handshake. While
 * the run is going, Update advances the static game clock, checks the win conditions and feeds
 * distance into the police level, and coroutines bend the road through the global _QOffset shader
 * vector. A crash, disconnect or finish goes through EndGame, then an optional continue countdown,
 * then OnGameOver and OnGameStopped, which grant XP, save stats and open the end menu.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ir.adPlay.plugin;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class Game : SingletonMono<Game>
{
	/// <summary>
	/// Lane count and lane width in world units, shared as constants by code that places cars on
	/// tracks.
	/// </summary>
	public const int TrackCount = 4;
	public const float TrackWidth = 3;

    public AudioManager AudioManagerPrefab;
    public GameDesignSettings DesignSettings;
    /// <summary>
    /// Run coins, kept in a SecureInt and read and written only through the Coin property, which
    /// also refreshes the cash meter.
    /// </summary>
    private SecureInt _coin = new SecureInt(0);
    public int NitroCount = 5;

    public NetworkGameMap NetGameMapUI;

    /// <summary>
    /// Both properties forward to the GameDesignSettings singleton, so static code can read the
    /// mode and settings without a Game instance.
    /// </summary>
    public static GameMode Mode { get { return GameDesignSettings.Instance.GameMode; } }
    public static GameDesignSettings Settings { get { return GameDesignSettings.Instance; } }

    #region Save
    private static SaveUtility<SaveData> _saveUtility;

    /// <summary>
    /// Created lazily on first access and shared by every static and instance member that saves or
    /// loads.
    /// </summary>
    public static SaveUtility<SaveData> SaveUtility { get { return _saveUtility ?? (_saveUtility = new SaveUtility<SaveData>()); } }

    public static SaveData StatsData
    {
        get
        {
            // Falls back to loading from disk when nothing is loaded yet, so the first read of
            // StatsData in a scene may hit the disk.
            return SaveUtility.Data ?? SaveUtility.LoadFromDisk();
        }
    }
    #endregion

    #region Public Members
    public Transform Transform { get; set; }

    public float StartTime { get; set; }

    /// <summary>
    /// Game clock in seconds. Update advances it only while the run is started, not paused and not
    /// over, so it stops during pauses and after game over. StartGame and OnRestart reset it to
    /// zero.
    /// </summary>
    public static float time;

    /// <summary>
    /// Frame delta for gameplay code. Update sets it to zero at the top of every frame and to
    /// Time.deltaTime only on frames that count, so anything scaled by it freezes when the game is
    /// not running.
    /// </summary>
    public static float deltaTime;

	private static float _startRealTime = 0f;

	private static float _pauseTime = 0f;

	private static float _startPauseTime = 0f;

    /// <summary>
    /// Real seconds since StartGame stored _startRealTime, less the accumulated _pauseTime.
    /// </summary>
    public static float realTime
    {
        get { return Time.realtimeSinceStartup - _startRealTime - _pauseTime; }
    }

    public float Distance { get { return Player.Instance.DistanceCoveredRounded; } }

    public int OvertakeCount { get; set; }

    public int OvertakeScore { get; set; }

    public bool GameOver;

    /// <summary>
    /// PoliceLevel starts at 1 in SetupStartup and indexes Settings.PoliceLevelScores. PoliceCount
    /// starts at -1 there and feeds the MostPoliceTakenOver stat in SaveStats.
    /// </summary>
    public int PoliceLevel { get; set; }
    public int PoliceCount { get; set; }

    #region progress
    /// <summary>
    /// Overtake and distance progress gathered toward the score needed for the next police level.
    /// It keeps the overflow when a level is gained.
    /// </summary>
    private float _currentPoliceLevelProgress = 0f;
    #endregion progress

    public bool GameStarted { get; set; }

    /// <summary>
    /// True while the race has started and has not yet finished, crashed or disconnected.
    /// </summary>
    public bool NetGameRunning { get { return GameStarted && !NetGameFinish && !_crashed && !_disconnect; } }

    public int StartCoin { get; set; }

    public int StartXP { get; set; }

    public int Coin
    {
        get
        {
            return _coin.Value;
        }
        set
        {
            _coin.Value = value;
            // Each write pushes the new value straight to the HUD cash meter, so setting Coin = 0
            // in StartGame also clears the display.
            Utility.SetText(ReferenceManagerInGame.Instance.CashMeterText, Coin);
        }
    }

    public int TotalCoin
    {
        get
        {
            // Coins earn 5% more per police level, rounded up. For example, Coin 200 at
            // PoliceLevel 3 gives ceil(200 * 1.15) = 230.
            return Mathf.CeilToInt(Coin * (1 + PoliceLevel * 0.05f));
        }
    }

    public int Record { get { return (int)Distance; } }

    /// <summary>
    /// XP grows with distance and with the square of the car rate. For example, a distance of 5000
    /// with CarRate 10 gives (int)(5000 * 100 * 0.0004) = 200.
    /// </summary>
    public int XP { get { return (int)(Player.Instance.DistanceCovered * StatsData.CarState.CarRate * StatsData.CarState.CarRate * 0.0004f); } }
    
    public int TotalXP
    {
        // Uses the same 5% per police level bonus as TotalCoin, rounded up, and then doubles the
        // result when the XP booster item is owned. For example, 200 XP at level 3 gives 230, or
        // 460 with the booster.
        get { return Mathf.CeilToInt(XP * (1 + PoliceLevel * 0.05f)) * (StatsData.BoosterItemXP ? 2 : 1); }
    }

    /// <summary>
    /// Chooses which time-scale curve StopGameCo plays: CrashSlowMotionCurve when true,
    /// NormalStopCurve otherwise.
    /// </summary>
    public bool LooseByHardCrash;

    /// <summary>
    /// Blend weight between 0 and 1. It is set to 1 in Awake and when a continue finishes, driven
    /// down to 0 by StopGameCo and the continue countdown, and ramped back up by OnContinueGameCo.
    /// </summary>
    public float GameFollowWeight { get; set; }

    public float BossFightStartTime { get; set; }
    public bool BossFightRunning;
    public bool TutorialRunning;

    #endregion

    #region Private Members
    #endregion

    /// <summary>
    /// Ends the run at most once. It records play stats, completes the current level when all of
    /// its missions are achieved, stops audio and nitro, and then hands off to the right shutdown
    /// path for the mode.
    /// </summary>
    public void OnGameOver()
    {
        // The guard matters because Update, EndGame and the continue countdown can all reach this
        // method.
        if (GameOver) return;
        GameOver = true;

        AudioManager.Instance.FXPlayer.StopAll();
        GameManager.Instance.HideBanner();

        // PlayTime holds the game clock, so this adds whole seconds of unpaused play; the fraction
        // is truncated by the cast.
        StatsData.TotalPlayTime += (int) PlayTime;
        StatsData.DistanceCovered += Player.Instance.DistanceCoveredRounded;

        if (DesignSettings.GameMode == GameMode.SPLevel)
        {
            if (DesignSettings.CurrentSPLevel.Missions.All(mission => mission.Achieved))
            {
                // Only a level index above the stored one unlocks further levels and grants the
                // completion XP, so replaying an old level grants nothing here.
                if (DesignSettings.CurrenSPLevelIndex > StatsData.SP_Level)
                {
                    StatsData.SP_Level = DesignSettings.CurrenSPLevelIndex;
                    GiveXP(Settings.CurrentSPLevel.LevelCompletionXp);
                    SaveUtility.SaveToDisk(false);
                }
            }
        }

        // When the continue screen was shown, the slow-down has already played out during the
        // countdown, so this skips the StopGameCo animation and goes straight to OnGameStopped
        // further down.
        if (Mode != GameMode.Competetive)
        {
            if (!_continueScreenShown)
                StartCoroutine(StopGameCo());
        }

        AudioManager.Instance.PlayFx(SingletonScriptable<AudioDataBase>.Instance.GetClip(AudioTypeName.EndGame));

        StopGameSoundFX();

        Player.Instance.Nitro = false;
        Player.Instance.CurrentNitroValue = 1f;
        Player.Instance.HealthUI.gameObject.SetActive(false);
        ReferenceManagerInGame.Instance.ContinueButton.SetActive(false);

        AudioManager.Instance.FXPlayer.Stop(SingletonScriptable<AudioDataBase>.Instance.GetClipName(AudioTypeName.ContinueChance));
        CameraController.Instance.ShakerComponent.EndShake();

        // In Competetive mode the end screen waits StopGameDuration real seconds in StopNetGame,
        // with no time-scale animation.
        if (Mode == GameMode.Competetive)
        {
            StartCoroutine(StopNetGame());
        }
        else
        {
            if(_continueScreenShown)
                OnGameStopped();
        }

        Messaging.Game.Fire(EventGame.GameOver);
    }

    /// <summary>
    /// Waits in real time, so the delay is not affected by Time.timeScale, and then finishes the
    /// game through OnGameStopped.
    /// </summary>
    private IEnumerator StopNetGame()
    {
        float startTime = Time.realtimeSinceStartup;

        while (Time.realtimeSinceStartup - startTime < GameDesignSettings.Instance.StopGameDuration)
        {
            yield return null;
        }

        OnGameStopped();
    }

    /// <summary>
    /// Final step shared by all end paths (StopGameCo, StopNetGame or OnGameOver directly). It
    /// grants XP, saves stats and opens the end menu that fits the mode.
    /// </summary>
    private void OnGameStopped()
    {

        if (DesignSettings.GameMode != GameMode.Competetive)
        {
            // The run's XP, which the single-mode end screen counts up, is granted in endless
            // runs and levels; an online race rewards net score and coins instead.
            GiveXP(TotalXP);
        }

        // SaveStats has to run before the end menus are shown, since it sets NewBestRecord and
        // adds the run's coins to Cash.
        SaveStats();

        if (DesignSettings.GameMode == GameMode.Competetive)
        {
            // Sends the race result to the multiplayer manager before the result screen is opened.
            OnNetGameOver();
            EndMenu.Instance.ShowNetGameResult();
        }
        else
        {
            EndMenu.Instance.ShowSingleModeEndScreen();
        }
    }

    /// <summary>
    /// Stops the two looping clips, the street ambience and the engine, that SetupStartup and
    /// ApplyContinue start.
    /// </summary>
    private static void StopGameSoundFX()
    {
        AudioManager.Instance.FXPlayer.Stop(SingletonScriptable<AudioDataBase>.Instance.GetClipName(AudioTypeName.Street));
        AudioManager.Instance.FXPlayer.Stop(SingletonScriptable<AudioDataBase>.Instance.GetClipName(AudioTypeName.EngineLoop));
    }

    #region CurveApply
    /// <summary>
    /// Settings for the background curve loop in ChangeCurveCo. CurveChangeSpeed scales the
    /// per-frame lerp, and CurveRange holds the two bend targets it alternates between.
    /// </summary>
    public float CurveChangeSpeed = 5;
    public Vector2 CurveRange = new Vector2(-5, 5);

    /// <summary>
    /// How long ChangeCurveCo holds the road straight, and how long it holds a bend, before it
    /// moves to the next target. Both are measured in real seconds.
    /// </summary>
    public float CurveStarightStateDuration = 10;
    public float CurveCurveStateDuration = 5;

    public bool InChunkCurve { get; set; }
    
    /// <summary>
    /// Held for the duration of one chunk curve: the chunk, the z position the player must pass,
    /// and its curve timings.
    /// </summary>
    private Chunk _curvedChunk;
    private Vector3 _curveChunkEndPos;
    private ChunkCurveSetting _chunkCurveSetting;
    
    #region Shader
    /// <summary>
    /// Sets the starting values of the global shader parameters so the road begins unbent.
    /// </summary>
    private void SetStartShaderSetting()
    {
        Shader.SetGlobalFloat("_Dist", 100);
        Shader.SetGlobalVector("_QOffset", new Vector4(0, 0, 0, 0));
    }
    #endregion

    private float _currentGlobalCurve;

    /// <summary>
    /// Entry point for a chunk-driven bend. It takes over from ChangeCurveCo, which skips its own
    /// updates while InChunkCurve is true, and runs ChunkCurveStart, then ChunkCurveUpdateCo, then
    /// ChunkCurveEnd.
    /// </summary>
    public void StartChunkCurve(Chunk chunk)
    {
        _curvedChunk = chunk;
        // The chunk's PlayerSpot position marks where the bend ends. Only its z value is compared
        // against the player later.
        _curveChunkEndPos = _curvedChunk.PlayerSpot.position;
        _chunkCurveSetting = chunk.CurveSetting;
        InChunkCurve = true;
        StartCoroutine(ChunkCurveStart());
    }

    private float _lastDistanceCoverage = 0;

    private IEnumerator ChunkCurveStart()
    {
        InChunkCurve = true;
        // The bend direction is a coin flip between +CurveAmount and -CurveAmount.
        float target = Random.value > 0.5f ? _chunkCurveSetting.CurveAmount : -_chunkCurveSetting.CurveAmount;

        // If the road is already bent by more than 0.1, the existing sign is kept, so the road
        // does not swing from one side to the other. For example, a current value of -3 with a
        // target of +4 becomes -4.
        if (Mathf.Abs(_currentGlobalCurve) > 0.1f)
        {
            target = Math.Abs(target)*Mathf.Sign(_currentGlobalCurve);
        }

        float startTime = time;

        float t = 0;
        float startValue = _currentGlobalCurve;

        while (t < 1)
        {
            if (!Paused)
            {
                // Progress is measured in game time from startTime and clamped to 0..1 by
                // InverseLerp. Frames spent paused are skipped, but time does not advance during a
                // pause either, so the ramp resumes where it stopped.
                t = Mathf.InverseLerp(0, _chunkCurveSetting.ToCurveDuration, time - startTime);
                _currentGlobalCurve = Mathf.Lerp(startValue, target, t);
                Shader.SetGlobalVector("_QOffset", new Vector4(_currentGlobalCurve, 0, 0, 0));
            }

            yield return new WaitForEndOfFrame();
        }

        // Snaps to the exact target after the loop, so the last interpolated frame cannot leave a
        // small remainder.
        _currentGlobalCurve = target;
        Shader.SetGlobalVector("_QOffset", new Vector4(_currentGlobalCurve, 0, 0, 0));

        StartCoroutine(ChunkCurveUpdateCo());
    }

    private IEnumerator ChunkCurveUpdateCo()
    {
        // Keeps the bend until the player's z passes the end position stored from the chunk's
        // PlayerSpot.
        while (Player.Instance.Position.z < _curveChunkEndPos.z)
        {
            yield return new WaitForEndOfFrame();
        }

        StartCoroutine(ChunkCurveEnd());
    }

    /// <summary>
    /// Eases the curve back to zero over CurveResetDuration of game time, and then clears
    /// InChunkCurve so ChangeCurveCo can drive the road again.
    /// </summary>
    private IEnumerator ChunkCurveEnd()
    {
        int target = 0;
        float duration = _chunkCurveSetting.CurveResetDuration;

        float startTime = time;

        float t = 0;
        float startValue = _currentGlobalCurve;

        while (t < 1)
        {
            if (!Paused)
            {
                t = Mathf.InverseLerp(0, duration, time - startTime);
                _currentGlobalCurve = Mathf.Lerp(startValue, target, t);
                Shader.SetGlobalVector("_QOffset", new Vector4(_currentGlobalCurve, 0, 0, 0));
            }

            yield return new WaitForEndOfFrame();
        }

        _currentGlobalCurve = target;
        Shader.SetGlobalVector("_QOffset", new Vector4(_currentGlobalCurve, 0, 0, 0));

        InChunkCurve = false;
    }

    /// <summary>
    /// Endless background curve loop started by StartGame. It alternates straight stretches with
    /// bends to CurveRange.x or CurveRange.y. With a range of (-5, 5), the target sequence is 0, 5,
    /// 0, -5, 0, 5 and so on.
    /// </summary>
    private IEnumerator ChangeCurveCo()
    {
        Vector2 range = CurveRange;

        float target = 0;
        _currentGlobalCurve = 0;
        Shader.SetGlobalVector("_QOffset", new Vector4(0, 0, 0, 0));

        bool inStraightState = true;
        // Starting lastCurveTarget at range.x makes the first bend go to range.y.
        float lastCurveTarget = range.x;

        while (true)
        {
            if (!Paused)
            {
                if (!InChunkCurve)
                {
                    // During a boss fight the target is forced to zero on every frame, which keeps
                    // the road straight.
                    if(BossFightRunning) target = 0;

                    // A new phase begins only once the curve has settled within 0.01 of its
                    // target. The hold that follows lasts CurveStarightStateDuration when the
                    // target is zero and CurveCurveStateDuration otherwise.
                    if (Mathf.Abs(_currentGlobalCurve - target) < 0.01f)
                    {
                        float curveTimer = Time.realtimeSinceStartup;
                        inStraightState = Mathf.Abs(target) < 0.01f;
                        float curveDuration = inStraightState ? CurveStarightStateDuration : CurveCurveStateDuration;

                        // The hold is timed with realtimeSinceStartup, so it counts real seconds
                        // rather than the game clock.
                        while (Time.realtimeSinceStartup - curveTimer < curveDuration)
                        {
                            yield return new WaitForEndOfFrame();
                        }

                        inStraightState = !inStraightState;

                        if (inStraightState)
                        {
                            target = 0;
                        }
                        else
                        {
                            // Alternates between the two ends of the range by comparing against
                            // the previous bend target.
                            target = Mathf.Abs(lastCurveTarget - range.x) < 0.01f ? range.y : range.x;
                            lastCurveTarget = target;
                        }
                    }

                    // Exponential approach: each frame closes the fraction Time.deltaTime *
                    // CurveChangeSpeed of the remaining gap. At 60 fps and speed 5, that is about
                    // 8% per frame, so the settle check above is reached after a few seconds.
                    _currentGlobalCurve = Mathf.Lerp(_currentGlobalCurve, target, Time.deltaTime * CurveChangeSpeed);
                    Shader.SetGlobalVector("_QOffset", new Vector4(_currentGlobalCurve, 0, 0, 0));
                }
            }

            yield return new WaitForEndOfFrame();
        }
    }
    #endregion

    #region Awake
    /// <summary>
    /// Resets the static clock and starts paused, because the statics survive scene reloads. It
    /// then claims the singleton slot, or destroys this object when another Game already holds it.
    /// </summary>
    void Awake()
    {
		time = 0f;
        Paused = true;

        Transform = transform;

        if (!HasInstance)
        {
            Instance = this;
            Singleton<Game>.Instance = this;
        }
        else
        {
            Destroy(gameObject);
            // Returning here keeps a duplicate from registering for crash messages or rebuilding
            // the car parameters.
            return;
        }

        // Crash messages lead to EndGame through OnPlayerCrashed. OnDestroy removes this
        // registration.
        Messaging.Game.Register(EventGame.PlayerCrashed, OnPlayerCrashed);

        GameFollowWeight = 1f;
        BossFightType = BossfightType.None;

        GameDesignSettings.Instance.InitLocalization();

        // The tuned parameters are written into Settings.PlayerCarParameters here, before Start
        // builds the car model.
        InitCarParameters();
    }
    #endregion

    #region Start
    private void Start()
    {
        ReferenceManagerInGame.Instance.PauseButton.SetActive(false);

        // Creates an AudioManager from the prefab when none exists yet, because SetupStartup and
        // the sound helpers use AudioManager.Instance right away.
        if (AudioManager.Instance == null)
        {
            AudioManager.Instance = Instantiate(AudioManagerPrefab, Vector3.zero, Quaternion.identity);
        }

        InitiateGame();

        SetStartShaderSetting();
    }

    private void InitiateGame()
    {
        StartCoroutine(SetupStartup());
    }

    /// <summary>
    /// Copies the owned booster flags from the save into the player and applies them.
    /// </summary>
    private void InitBoosterItems()
    {
        Player.Instance.BoosterItemCoin = StatsData.BoosterItemCoin;
        Player.Instance.BoosterItemDistance = StatsData.BoosterItemRecord;
        Player.Instance.BoosterItemHealth = StatsData.BoosterItemHealth;

        Player.Instance.InitBoosters();
    }
    
    /// <summary>
    /// Starts the run clock and counting. It is called directly by SetupStartup for single-player,
    /// and by StartNetGame for network races.
    /// </summary>
    private void StartGame()
    {
        StatsData.PlayCount++;
        // Disk writes are deferred during the run; SaveStats turns immediate writes back on at the
        // end.
        SaveUtility.WriteToDiskImmediatly = false;

        
        BoosterItemPurchaseScreen.Instance.CloseMenu();

        // StartTime captures the game clock before it is set back to zero.
        StartTime = time;
        time = 0f;

        Coin = 0;

        StartCoin = StatsData.Cash;
        StartXP = StatsData.XP;
        // realTime is measured from this moment.
        _startRealTime = Time.realtimeSinceStartup;
        GameStarted = true;

        // The road curve loop runs for the rest of the scene.
        StartCoroutine(ChangeCurveCo());

        Messaging.Game.Fire(EventGame.GameStarted);
    }

    #endregion

    #region Public Methods


    #region Overtake
    /// <summary>
    /// The overtake type indexes Settings.OvertakeScores. The score is multiplied by
    /// TakeoverScoreMultiplierOnPolice while the police car is following the player.
    /// </summary>
    public void OnOvertake(int overtakeType)
    {
        OvertakeCount++;

        IncreaseOvertakeProgress(Settings.OvertakeScores[overtakeType]*(Police.Instance.FollowingPlayer? Settings.TakeoverScoreMultiplierOnPolice : 1f));
    }

    /// <summary>
    /// Adds progress toward the next police level and moves the HUD bar to match. Update calls it
    /// every frame with the distance gained, and OnOvertake calls it with overtake scores.
    /// </summary>
    private void IncreaseOvertakeProgress(float value)
    {
        // Once PoliceLevel reaches the length of PoliceLevelScores, no more progress is collected.
        if (PoliceLevel == Settings.PoliceLevelScores.Length)
        {
            return;
        }

        _currentPoliceLevelProgress += value;

        // Goes up at most one level per call, and the leftover carries over. For example, with
        // scores [0, 100, 200] at level 1, progress of 90 plus 30 reaches 120 and crosses 100, so
        // the level becomes 2 and 20 carries over.
        if (_currentPoliceLevelProgress >= Settings.PoliceLevelScores[PoliceLevel])
        {
            float remainingProgress = _currentPoliceLevelProgress - Settings.PoliceLevelScores[PoliceLevel];

            if (remainingProgress < 0) remainingProgress = 0;

            PoliceLevel++;

            // Clamps PoliceLevel so it never goes past the number of entries in PoliceLevelScores.
            if (PoliceLevel > Settings.PoliceLevelScores.Length) PoliceLevel = Settings.PoliceLevelScores.Length;

            OnPoliceLevelChanged();

            _currentPoliceLevelProgress = remainingProgress;
        }

        // At the top level the bar is pinned full and any running animation is stopped. Both
        // StartCoroutine and StopCoroutine use the string name, so the stop call can find the
        // coroutine.
        if (PoliceLevel >= Settings.PoliceLevelScores.Length)
        {
            StopCoroutine("UpdateLevelProgressBarCo");
            ReferenceManagerInGame.Instance.PoliceLevelProgressBar.ProgressNormalized = 1;
        }
        else
        {
            // Progress toward the next level as a fraction. For example, 20 out of 200 gives 0.1.
            var newProgress = Mathf.Clamp01(_currentPoliceLevelProgress / Settings.PoliceLevelScores[PoliceLevel]);

            var progressBar = ReferenceManagerInGame.Instance.PoliceLevelProgressBar;

            // A drop, which happens right after a level-up, is applied at once. A gain restarts
            // the animation from the bar's current value.
            if (newProgress < progressBar.ProgressNormalized)
            {
                progressBar.ProgressNormalized = newProgress;
            }
            else
            {
                StopCoroutine("UpdateLevelProgressBarCo");
                StartCoroutine("UpdateLevelProgressBarCo", newProgress);
            }
        }
    }

    /// <summary>
    /// Animates the bar to its target over five seconds per full bar. For example, going from 0.2
    /// to 0.6 takes 2 seconds.
    /// </summary>
    private IEnumerator UpdateLevelProgressBarCo(float targetProgress)
    {
        var progressBar = ReferenceManagerInGame.Instance.PoliceLevelProgressBar;

        float startProgress = progressBar.ProgressNormalized;

        float duration = Mathf.Abs(startProgress - targetProgress) * 5;

        float t = 0;
        while (t < duration)
        {
            progressBar.ProgressNormalized = Mathf.Lerp(startProgress, targetProgress, t / duration);

            yield return new WaitForEndOfFrame();

            // Uses the scaled Time.deltaTime, so the animation follows Time.timeScale.
            t += Time.deltaTime;
        }

        progressBar.ProgressNormalized = targetProgress;
    }

    /// <summary>
    /// Plays the level-change sound and shows the new PoliceLevel on the HUD.
    /// </summary>
    private void OnPoliceLevelChanged()
    {
        AudioManager.Instance.PlayFx(SingletonScriptable<AudioDataBase>.Instance.GetClip(AudioTypeName.PoliceLevelChange));
        Utility.SetText(ReferenceManagerInGame.Instance.PoliceLevelTextMesh, PoliceLevel);
    }


    #endregion Overtake

    #region Startup
    /// <summary>
    /// Startup management
    /// </summary>
    private IEnumerator SetupStartup()
    {
        // Startup coroutine run from Start. It prepares pools, the car, audio and UI, then waits
        // two seconds in total before it starts or defers the run. Paused stays true until the
        // very end.
        AudioManager.Instance.MuteUnmuteFX(StatsData.FxMute);

        GameAchievementManager.Instance.SetUpAchievements();

        // The car model has to exist before the player is placed on its current track.
        InstantiatePlayerCar();
        Player.Instance.ChangeToTrack(Player.Instance.CurrentTrack);
        Player.Instance.Position = Vector3.right * Player.Instance.GetXFromTrackNumber(Player.Instance.CurrentTrack);

        _currentContinuePrice = Settings.FirstContinuePrice;

        OvertakeCount = 0;
        // Resets the run counters and the police level HUD to level 1 with an empty bar.
        PoliceCount = -1;

        Utility.SetText(ReferenceManagerInGame.Instance.CarRateText, StatsData.CarState.CarRate);

        ReferenceManagerInGame.Instance.PoliceLevelProgressBar.ProgressNormalized = 0;
        PoliceLevel = 1;
        Utility.SetText(ReferenceManagerInGame.Instance.PoliceLevelTextMesh, PoliceLevel);

        GameOver = false;

        // Pools are set up in order: environment, objects, chunks, and then the collectible pool,
        // which is cleared and rebuilt.
        EnvironmentLoader.Instance.InitPool();

        ObjectPool.Instance.InitPool();
        ChunkManager.Instance.Init();

        Collectible.ClearPool();
        Collectible.InitPool();
        Collectible.ResetItemPicking();

        LocalAdvManager.Instance.InitBanner();

        // Both one-second waits use WaitForSeconds, which follows Time.timeScale.
        yield return new WaitForSeconds(1f);

        AudioManager.Instance.FXPlayer.Play(SingletonScriptable<AudioDataBase>.Instance.GetClip(AudioTypeName.Street), true);
        AudioManager.Instance.FXPlayer.Play(SingletonScriptable<AudioDataBase>.Instance.GetClip(AudioTypeName.EngineLoop));

        // Places the nitro button in one of two positions, depending on whether tap control is
        // enabled in the save.
        ReferenceManagerInGame.Instance.NitroButton.transform.position = StatsData.TapControl ? ReferenceManagerInGame.Instance.NitroTapPos.position : ReferenceManagerInGame.Instance.NitroSwipePos.position;

        yield return new WaitForSeconds(1);

        LoadingScreen.HideScreen();

        GameManager.Instance.ShowBanner();
        // The pause button is hidden in Competetive mode.
        ReferenceManagerInGame.Instance.PauseButton.SetActive(!(Mode == GameMode.Competetive));

        if (DesignSettings.GameMode == GameMode.Competetive)
        {
            NetGameMapUI.Init();
            
            // The master client tells the multiplayer manager that the scene is ready, and other
            // clients ask for the match info. The run itself starts later through StartNetGame.
            if (PhotonNetwork.isMasterClient)
            {
                MultiplayerManager.Instance.OnGameSceneLoaded();
            }
            else
            {
                MultiplayerManager.Instance.RequestMatchInfo();
            }
        }
        else
        {
            NetGameMapUI.MapUIRoot.SetActive(false);

            // The tutorial chunk loads when the tutorial has not been seen yet, or when the design
            // settings force it on.
            if (!StatsData.SeenTutorial || GameDesignSettings.Instance.ShowTutorial)
            {
                TutorialRunning = true;
                ChunkManager.Instance.LoadTutorialChunk();
            }

            InitBoosterItems();

            // The purchase screen is skipped for the first five plays and whenever all three
            // boosters are already owned. In those cases the run starts right away.
            if (StatsData.PlayCount < 5 ||
                (StatsData.BoosterItemCoin && StatsData.BoosterItemRecord && StatsData.BoosterItemHealth))
            {
                Player.Instance.InitBoosters();
                StartGame();

            }
            else
            {
                BoosterItemPurchaseScreen.Instance.ShowMenu();
            }

        }

        // Unpausing fires GamePaused with false. Update still does nothing until GameStarted is
        // set.
        Paused = false;
    }
    #endregion Startup

    #region CarInit
    /// <summary>
    /// Builds Settings.PlayerCarParameters from the selected car's product ranges. Each upgrade
    /// level (cast to int and divided by 3) picks a point in a range: levels 0 to 3 map to 0, 1/3,
    /// 2/3 and 1.
    /// </summary>
    private void InitCarParameters()
    {
        // With tap control, a flat speed bonus is added to both speed ranges and to MaxSpeed.
        float speedIncreaseOnTap = (StatsData.TapControl ? GameDesignSettings.Instance.SpeedIncreaseOnTap : 0);

        // CarProductData
        var gameData = Singleton<DataHolder>.Instance.CarData;

        CarProduct product = gameData.CarProductTable[StatsData.CarIndex];
        GarageCarState garageCarState = StatsData.GetGarageCarState(StatsData.CarIndex);


        Settings.PlayerCarParameters = new TuningParameters();

        // PhaseASpeedRange
        float min = Mathf.Lerp(product.PhaseASpeedRange.Min.x, product.PhaseASpeedRange.Max.x, (int) garageCarState.SpeedRangeLevel / 3f) + speedIncreaseOnTap;
        // For example, a Min.x of 100, a Max.x of 160 and upgrade level 2 give 100 + 60 * 2/3 =
        // 140 as the phase A minimum.
        float max = Mathf.Lerp(product.PhaseASpeedRange.Min.y, product.PhaseASpeedRange.Max.y, (int)garageCarState.SpeedRangeLevel / 3f) + speedIncreaseOnTap;
        Settings.PlayerCarParameters.SpeedRangeA = new Vector2(min, max);

        // Phase B starts at phase A's top speed, so the two ranges join without a gap.
        min = max;
        max = Mathf.Lerp(product.PhaseBSpeedRange.Min.y, product.PhaseBSpeedRange.Max.y, (int)garageCarState.SpeedRangeLevel / 3f) + speedIncreaseOnTap;
        Settings.PlayerCarParameters.SpeedRangeB = new Vector2(min, max);


        // Acceleration
        Settings.PlayerCarParameters.AccelerationA =
            (int)
                Mathf.Lerp(product.AccelerationPhaseA.Min,
                           product.AccelerationPhaseA.Max,
                           ((int) garageCarState.AccelerationLevel)/3f);

        // Acceleration and health are truncated to int after interpolation.
        Settings.PlayerCarParameters.AccelerationB =
            (int)
                Mathf.Lerp(product.AccelerationPhaseB.Min,
                           product.AccelerationPhaseB.Max,
                           ((int) garageCarState.AccelerationLevel)/3f);
        Settings.PlayerCarParameters.Health =
            (int) Mathf.Lerp(product.Health.Min, product.Health.Max, ((int) garageCarState.HealthLevel)/3f);
        // TrackChangeSpeed adds VsyncTrackChangeCompensation from the settings on top of the
        // interpolated value.
        Settings.PlayerCarParameters.TrackChangeSpeed =
            Settings.VsyncTrackChangeCompensation +
            Mathf.Lerp(product.TrackChangeSpeed.Min,
                       product.TrackChangeSpeed.Max,
                       ((int) garageCarState.TrackChangeSpeedLevel)/3f);


        Settings.PlayerCarParameters.HardCrashSpeedPenalty = product.HardCrashSpeedPenalty;
        Settings.PlayerCarParameters.SoftCrashSpeedPenalty = product.SoftCrashSpeedPenalty;

        Settings.PlayerCarParameters.MaxSpeed = product.MaxSpeed + speedIncreaseOnTap;

        Settings.PlayerCarParameters.NitroInterval = product.NitroInterval;
        Settings.PlayerCarParameters.NitroSpeedMultiplier = product.NitroSpeedMultiplier;
    }

    /// <summary>
    /// Builds the player car under Player.ModelRoot from the selected body, wheel and spoiler
    /// prefabs and applies the selected kit materials. It collects each part's normal, invincible
    /// and police models for the Player.
    /// </summary>
    private void InstantiatePlayerCar()
    {
        List<GameObject> normalModels = new List<GameObject>();
        List<GameObject> invincModels = new List<GameObject>();
        List<GameObject> policeModels = new List<GameObject>();

        CarProduct product = Singleton<DataHolder>.Instance.CarData.CarProductTable[StatsData.CarIndex];

        /*-------------------------- Create body from prefab --------------------------*/
        var bodyPrefab = product.BodyModels[StatsData.CarState.SelectedBody];
        // The body index selects both the body prefab and its material set.
        var body = Instantiate(bodyPrefab, Vector3.zero, Quaternion.identity);

        // Body Material Swap Script
        // All Models
        SwappableMaterial bodySm = body.GetComponent<SwappableMaterial>();
        // Invin
        invincModels.Add(bodySm.InvincModel);
        // Parts can lack some of these models. Null entries are filtered out before the lists are
        // given to the Player.
        normalModels.Add(bodySm.NormalModel);
        policeModels.Add(bodySm.PoliceProp);

        var swapMaterial = product.Materials[StatsData.CarState.SelectedBody];
        var materialIndecis = bodySm.MaterialIndecis;
        // Only the slots listed in MaterialIndecis get the kit body material.
        foreach (var n in materialIndecis)
        {
            // The sharedMaterials getter returns a copy of the array, so the change is written
            // back by assigning the array again.
            Material[] materials = bodySm.Renderer.sharedMaterials;
            materials[n] = swapMaterial.KitMaterials[StatsData.CarState.SelectedMaterial].BodyMaterial;

            bodySm.Renderer.sharedMaterials = materials;
        }

        // Organize HiearchY
        body.parent = Player.Instance.ModelRoot;
        // Resets the local transform after parenting, so the part sits exactly at the model root.
        body.localPosition = Vector3.zero;
        body.localRotation = Quaternion.identity;
        body.localScale = Vector3.one;
        /*-----------------------------------------------------------------------------*/

        /*-------------------------- Create wheel from prefab --------------------------*/
        if (StatsData.CarState.SelectedWheel >= 0)
        {
            // An index below zero means no wheel part is selected, and none is built.
            var wheelPrefab = product.WheelModels[StatsData.CarState.SelectedWheel];
            var wheel = Instantiate(wheelPrefab, Vector3.zero, Quaternion.identity);

            // Organize
            wheel.parent = body;
            wheel.localPosition = Vector3.zero;
            wheel.localRotation = Quaternion.identity;
            Vector3 wheelScale = Vector3.one;
            // Only the z scale changes. It is multiplied by KitWheelScale when a body other than
            // index 0 is selected.
            wheelScale.z *= StatsData.CarState.SelectedBody > 0 ? product.KitWheelScale : 1;
            wheel.localScale = wheelScale;


            // Wheel Material Swap Script
            // All Models
            SwappableMaterial wheelSm = wheel.GetComponent<SwappableMaterial>();
            normalModels.Add(wheelSm.NormalModel);
            invincModels.Add(wheelSm.InvincModel);
            policeModels.Add(wheelSm.PoliceProp);
        }
        /*------------------------------------------------------------------------------*/

        /*-------------------------- Create spoiler from prefab --------------------------*/
        if (StatsData.CarState.SelectedSpoiler >= 0)
        {
            // Same as the wheel: a spoiler is built only when its index is zero or more, and it
            // gets the kit spoiler material.
            var spoilerPrefab = product.SpoilerModels[StatsData.CarState.SelectedSpoiler];
            var spoiler = Instantiate(spoilerPrefab, Vector3.zero, Quaternion.identity);

            // Organize
            spoiler.parent = body;
            spoiler.localPosition = Vector3.zero;
            spoiler.localRotation = Quaternion.identity;
            spoiler.localScale = Vector3.one;

            // Spoiler Material Swap Script
            // All Models
            SwappableMaterial spoilerSm = spoiler.GetComponent<SwappableMaterial>();
            materialIndecis = spoilerSm.MaterialIndecis;
            foreach (var n in materialIndecis)
            {
                Material[] materials = spoilerSm.Renderer.sharedMaterials;
                materials[n] = swapMaterial.KitMaterials[StatsData.CarState.SelectedMaterial].SpoilerMaterial;
                spoilerSm.Renderer.sharedMaterials = materials;
            }

            normalModels.Add(spoilerSm.NormalModel);
            invincModels.Add(spoilerSm.InvincModel);
            policeModels.Add(spoilerSm.PoliceProp);
        }
        /*--------------------------------------------------------------------------------*/

        Player.Instance.NormalModels = normalModels.Where(m => m != null).ToArray();
        // SetModelNormal is called after all three arrays are assigned, because it uses them to
        // choose which model shows.
        Player.Instance.InvincModels = invincModels.Where(m => m != null).ToArray();
        Player.Instance.PoliceModels = policeModels.Where(m => m != null).ToArray();

        // Set model not police after it's assigned
        Player.Instance.SetModelNormal();
    }
    #endregion CarInit

    #region Update
    public float PlayTime;
    private float _nexLeaderboardUpdate;

    /// <summary>
    /// Advances the game clock, throttles leaderboard refreshes, checks the mode's win condition,
    /// and feeds distance into the police level every frame.
    /// </summary>
    private void Update()
    {
		// deltaTime is cleared before the early returns, so paused, unstarted and finished frames
		// report zero.
		deltaTime = 0;

        if (Paused)
            return;

        if (GameOver) return;
        
        if (!GameStarted) return;

		deltaTime = Time.deltaTime;
		time += Time.deltaTime;

        PlayTime = time;

        if (InternetConnectionDetector.Instance.HasInternetConnection)
        {
            if (time > _nexLeaderboardUpdate)
            {
                // Leaderboard refreshes run at most once every 10 seconds of game time, and only
                // while online.
                _nexLeaderboardUpdate = time + 10f;

                if (Record > StatsData.CurrentCarBestScore)
                {
                    // A refresh is sent when the run beats the car's best score, and the rival
                    // info is missing or the best rival's record is below this run.
                    if(ServiceManager.Instance.NextRivalInfo == null || ServiceManager.Instance.BestRivalInfo == null || ServiceManager.Instance.BestRivalInfo.Record < Record)
                        ServiceManager.Instance.UpdateLeaderboards();
                }
            }
        }

        //Win Condition
        if (DesignSettings.GameMode == GameMode.SPLevel)
        {
            // A level ends either by rated distance or by play time, depending on its
            // EndCondition. OnGameOver is called once the value reaches ConditionValue.
            float conditionValueToCheck = DesignSettings.CurrentSPLevel.EndCondition == LevelEndCondition.Distance
                ? (Player.Instance.DistanceCoveredRated) : (PlayTime);
            if (conditionValueToCheck >= DesignSettings.CurrentSPLevel.ConditionValue)
            {
                OnGameOver();
            }
        } else if(DesignSettings.GameMode == GameMode.Competetive)
        {
            // Reaching GoalRecord marks the goal as reached. NetGameFinished ignores repeat calls
            // on later frames.
            if (Record >= DesignSettings.CompetetiveGameInfo.GoalRecord)
            {
                NetGoalRechead = true;
                NetGameFinished();
            }
        }
        
        if (!Player.Instance.Loosed)
        {
            // Feeds the distance gained since the last frame into police progress, skipping frames
            // where the player has lost.
            IncreaseOvertakeProgress(Player.Instance.DistanceCovered - _lastDistanceCoverage);
            _lastDistanceCoverage = Player.Instance.DistanceCovered;
        }

        // Police delay follows the current speed on every running frame.
        UpdatePoliceDelay();
    }
    #endregion Update

    #region XP

    /// <summary>
    /// Adds XP and recalculates the level from the new total. The save is written to disk only when
    /// save is true.
    /// </summary>
    public static void GiveXP(int amount, bool save = false)
    {
        StatsData.SetXP(StatsData.XP + amount);
        StatsData.SetLevel(GetLevelFromXp(StatsData.XP));

        if (save)
            SaveUtility.SaveToDisk(false);
    }

    /// <summary>
    /// Returns the highest index whose threshold xp reaches, stopping at the first threshold that
    /// is too high. For example, with thresholds [0, 100, 250], an xp of 180 gives 1. It returns 0
    /// when xp is below the first threshold.
    /// </summary>
    public static int GetLevelFromXp(int xp)
    {
        int[] playerlevelXps = GameDesignSettings.Instance.PlayerLevelsXp;

        int lvl = 0;

        for (int i = 0; i < playerlevelXps.Length; i++)
        {
            if (xp >= playerlevelXps[i])
                lvl = i;
            else
                break;
        }

        return lvl;
    }

    public static float GetCurrentLevelProgress()
    {
        return GetLevelProgress(StatsData.XP);
    }

    /// <summary>
    /// Fraction of the way from the stored level's threshold to the next one. For example, at level
    /// 1 with [0, 100, 250], an xp of 175 gives 0.5. At the last level both ends are equal, and
    /// Unity's InverseLerp returns 0.
    /// </summary>
    public static float GetLevelProgress(int xp)
    {
        int currentLevel = StatsData.Level;
        int currentLevelXp = GameDesignSettings.Instance.PlayerLevelsXp[currentLevel];
        int nextLevelXp = Mathf.Max(currentLevelXp, GameDesignSettings.Instance.PlayerLevelsXp[Mathf.Min(currentLevel + 1, GameDesignSettings.Instance.PlayerLevelsXp.Length - 1)]);

        return Mathf.InverseLerp(currentLevelXp, nextLevelXp, xp);
    }
    #endregion

    #region Crash

    public AnimationCurve CrashSlowMotionCurve;
    public AnimationCurve NormalStopCurve;

    public float StopGameDuration { get { return Settings.StopGameDuration; } }

    /// <summary>
    /// Slow-down at the end of the run, played over StopGameDuration real seconds. GameFollowWeight
    /// falls from 1 to 0, and Time.timeScale follows the crash or normal curve.
    /// </summary>
    private IEnumerator StopGameCo()
    {
        float startTime = Time.realtimeSinceStartup;
        float t = 0;
        while (t < 1)
        {
            // Real time is used because Time.timeScale is being lowered in the same loop.
            t = Mathf.InverseLerp(0, StopGameDuration, Time.realtimeSinceStartup - startTime);
            GameFollowWeight = 1f - t;

            Time.timeScale = LooseByHardCrash ? CrashSlowMotionCurve.Evaluate(t) : NormalStopCurve.Evaluate(t);
            yield return new WaitForEndOfFrame();
        }

        GameFollowWeight = 0;

        OnGameStopped();

        // Time.timeScale is reset to 1 after OnGameStopped, so the end menu runs at normal speed.
        Time.timeScale = 1f;
    }

    #region Save

    public bool NewBestRecord { get; set; }

    /// <summary>
    /// Folds the run into the persistent stats and sends the score. It then turns immediate disk
    /// writes back on and saves.
    /// </summary>
    private void SaveStats()
    {
        // Stats
        StatsData.TotalRecord += Record;

        // Sends the score tagged with the current car's id, even when the run is not a record.
        SingletonMono<ServiceManager>.Instance.SendScore(Record, StatsData.CarState.CarId.ToString());
        
        string bestScoreCarId = StatsData.CarState.CarId.ToString();

        // The overall best and the per-car best are checked separately. Either one sets
        // NewBestRecord.
        if (StatsData.BestRecord < Record)
        {
            StatsData.BestRecord = Record;
            NewBestRecord = true;
            StatsData.BestScoreMeta = bestScoreCarId;
        }

        if (StatsData.CurrentCarBestScore < Record)
        {
            StatsData.CurrentCarBestScore = Record;
            NewBestRecord = true;
        }

        // MostCrashCount is compared with OvertakeCount, and MostPoliceTakenOver with PoliceCount.
        if (StatsData.MostCrashCount < OvertakeCount)
        {
            StatsData.MostCrashCount = OvertakeCount;
        }

        if (StatsData.MostPoliceTakenOver < PoliceCount)
        {
            StatsData.MostPoliceTakenOver = PoliceCount;
        }

        if (StatsData.HighestCash < TotalCoin)
        {
            StatsData.HighestCash = TotalCoin;
        }

        // The run's TotalCoin, including the police level bonus, is added to the saved cash.
        StatsData.Cash += TotalCoin;

        SaveUtility.WriteToDiskImmediatly = true;
        SaveUtility.SaveToDisk(false);
    }
    
    #endregion

    #endregion

    #region Police Update
    /// <summary>
    /// Maps player speed from 0 to MaxSpeed onto PoliceDelayRange. For example, with a range of (2,
    /// 0.5), half speed gives 1.25. The boss fight police uses the same delay.
    /// </summary>
    private void UpdatePoliceDelay()
    {
        Police.Instance.Delay = Mathf.Lerp(Settings.PoliceDelayRange.x, Settings.PoliceDelayRange.y, Mathf.InverseLerp(0, Settings.PlayerCarParameters.MaxSpeed, Player.Instance.SpeedRaw));
        Police.Instance.BossFightPolice.Delay = Police.Instance.Delay;
    }
    #endregion

    /// <summary>
    /// Clears the singleton slots only when they still point at this object, so a destroyed
    /// duplicate leaves the live instance in place.
    /// </summary>
    private void OnDestroy()
    {
        if (Singleton<Game>.Instance.GetInstanceID() == GetInstanceID())
        {
            Instance = null;
            Singleton<Game>.Instance = null;
        }

        if(GameManager.HasInstance)
        {
            // Removing the ad completion handlers keeps them from calling into a destroyed Game.
            GameManager.Instance.AdPlayVideoComplete -= OnAdPlayVideoComplete;
            GameManager.Instance.TapSellAdComplete -= OnAdPlayVideoComplete;
        }

        Messaging.Game.UnRegister(EventGame.PlayerCrashed, OnPlayerCrashed);
    }

    #region Game Flow Management
    /// <summary>
    /// OnGarage and OnUpgrade set a GameManager flag that selects which menu the main menu opens,
    /// and then return to the main menu.
    /// </summary>
    private void OnGarage()
    {
        CleanUp();

        GameManager.Instance.LoadGarageAtStart = true;
        OnMainMenu();
    }

    private void OnUpgrade()
    {
        CleanUp();

        GameManager.Instance.LoadUpgradeMenuAtStart = true;
        OnMainMenu();
    }
    
    /// <summary>
    /// Reloads the current scene through the loading screen. When the save demands a forced update,
    /// it goes to the main menu instead.
    /// </summary>
    public void OnRestart()
    {
        if (StatsData.ForceUpdate)
        {
            OnMainMenu();
        }
        else
        {
            // Saves first, then resets the time scale, which StopGameCo may have left lowered, and
            // clears message registrations before the reload.
            SaveUtility.SaveToDisk(true);

            AudioManager.Instance.FXPlayer.StopAll();
            Time.timeScale = 1f;
            Messaging.Reset();

            LoadingScreen.ShowScreen(Application.loadedLevelName);
            GameManager.Instance.HideBanner();

            // time is static and survives the reload, so it is set back to zero here.
            time = 0f;
        }
    }

    /// <summary>
    /// Backs the save up to the server, loads the main menu scene and tears down audio, messaging
    /// and the network room.
    /// </summary>
    private void OnMainMenu()
    {
		BackupSaveInServer();

        LoadingScreen.ShowScreen("MainMenu");
        CleanUp();
    }

    /// <summary>
    /// Static teardown shared by every exit path. It leaves the network room only while connected.
    /// </summary>
    private static void CleanUp()
    {
		GameManager.Instance.HideBanner();

        StopGameSoundFX();

        Messaging.Reset();
        AudioManager.Instance.FXPlayer.StopAll();

        if (MultiplayerManager.IsConnected)
        {
            PhotonNetwork.LeaveRoom();
        }
    }

    /// <summary>
    /// Leaves the room, sets the GameManager flag asking for a new network game, and returns to the
    /// main menu.
    /// </summary>
    public void OnNewNetGame()
    {
        PhotonNetwork.LeaveRoom();

        GameManager.Instance.NewNetGame = true;

        OnMainMenu();
    }

    public void OnLeaderboard()
    {
        CleanUp();
        GameManager.Instance.LoadLeaderboardAtStart = true;
        OnMainMenu();
    }

    private void BackupSaveInServer()
    {
        ServiceManager.Instance.BackupSaveData();
    }
    #endregion
    
    /// <summary>
    /// Starts a network race. It hides the end menu panels, places the finish line, switches
    /// collectibles to their network pool and runs StartGame. The context menu entry lets it be run
    /// from the editor.
    /// </summary>
    [ContextMenu("Start Net Game")]
    public void StartNetGame()
    {
        EndMenu.Instance.HideAll();

        EnvironmentLoader.Instance.PlaceFinishLine();

        Collectible.InitPoolNet();

        StartGame();
    }

    /// <summary>
    /// Called when the goal record is reached. The NetGameFinish flag makes later calls return at
    /// once.
    /// </summary>
    public void NetGameFinished()
    {
        if (NetGameFinish) return;

        NetGameFinish = true;
        Player.Instance.OnNetGameOver();
        EndGame();
    }

    /// <summary>
    /// Pauses play and sends the race result. FinishTime is float.MaxValue when the goal was not
    /// reached, as after a crash or a disconnect.
    /// </summary>
    public void OnNetGameOver()
    {
        Paused = true;

        MultiplayerManager.Instance.OnNetGameOver(new NetGameResult()
        {
            Disconnect = _disconnect,
            Crashed = _crashed,
            Record = Record,
            SoftCrash = SingletonMono<AnalyticManager>.Instance.Log.SoftCrash,
            FinishTime = NetGameFinish ? (float)MultiplayerManager.CurrentTime : float.MaxValue
        });
    }

    #region Continue Money
    /// <summary>
    /// Continue state: the current gem price, whether the player chose to continue, whether the
    /// countdown is frozen, when the countdown started, and how many continues have been used.
    /// </summary>
    private int _currentContinuePrice;
    private bool _continuePressed;
    private bool _continuePause;
    private float _continueStartTime;
    private int _continueUseCount;

    /// <summary>
    /// True from EndGame until OnContinueGameCo finishes. ApplyContinue does nothing while it is
    /// false.
    /// </summary>
    public bool InTransitionToStopState { get; set; }

    public float DelayBeforeContinue { get { return DesignSettings.ContinueDelayBeforeButton; } }
    public float ContinueChanceDuration { get { return DesignSettings.ContinueChanceDuration; } }
    public float ToContinueDuration { get { return DesignSettings.ContinueBackToGameDuration; } }

    public bool NetGameFinish { get; set; }
    public bool NetGoalRechead { get; set; }

    /// <summary>
    /// Crash and disconnect both record their cause, which OnNetGameOver reports, and then go
    /// through EndGame.
    /// </summary>
    private void OnPlayerCrashed()
    {
        _crashed = true;

        EndGame();
    }
    
    public void OnNetGameDisconnect()
    {
        _disconnect = true;
        EndGame();
    }

    private bool _crashed;
    private bool _disconnect;

    /// <summary>
    /// Common end-of-run entry point. It stops the engine sound, leaves the police behind, and
    /// either offers a continue or goes to OnGameOver. The pause and nitro buttons are hidden in
    /// both cases.
    /// </summary>
    public void EndGame()
    {
        AudioManager.Instance.FXPlayer.Stop(SingletonScriptable<AudioDataBase>.Instance.GetClipName(AudioTypeName.EngineLoop));
        InTransitionToStopState = true;

        Police.Instance.GetLeftBehind(false);

        // Cleared first so that OnGameOver knows whether a continue screen was shown.
        _continueScreenShown = false;
		if (!NoContinue)
        {
            // A continue is offered only in SPLevel mode, and only when charges remain or charges
            // are not checked. Each offer uses up one charge and saves at once.
            if (DesignSettings.GameMode == GameMode.SPLevel &&(!CheckContinueChanceCount || SaveUtility.Data.ContinueChanceCount > 0))
            {
                 StatsData.ContinueChanceCount--;
                SaveUtility.SaveToDisk(false);
                StartCoroutine(ContinueGameChanceCo());
            }
            else
            {
                OnGameOver();
            }
        }
        else
        {
            OnGameOver();
        }
        ReferenceManagerInGame.Instance.PauseButton.SetActive(false);
        ReferenceManagerInGame.Instance.NitroButton.SetActive(false);
    }

	public bool CheckContinueChanceCount = true;
	/// <summary>
	/// NoContinue defaults to true, so EndGame goes straight to OnGameOver unless the field is
	/// changed in the scene.
	/// </summary>
	public bool NoContinue = true;

    private bool _continueScreenShown;

    /// <summary>
    /// Continue flow. It waits DelayBeforeContinue of game time, then counts down from 1 to 0 over
    /// ContinueChanceDuration. When the countdown runs out without a continue, OnGameOver runs.
    /// </summary>
    private IEnumerator ContinueGameChanceCo()
    {
        _continueScreenShown = true;

        _continueStartTime = time;
        float t = 0;
        // Game time still advances here because GameOver is false, so both phases are timed by the
        // static clock.
        while (t <= 1f)
        {
            t = (time - _continueStartTime)/DelayBeforeContinue;
            yield return new WaitForEndOfFrame();
        }

        _continuePressed = false;
        _continuePause = false;

        SetupContinueScreen();

        _continueStartTime = time;
        t = 1;
        // The bar and GameFollowWeight fall together. While _continuePause is set, both freeze,
        // but the elapsed time keeps growing.
        while (t >= 0 && !_continuePressed)
        {
            if (!_continuePause)
            {
                t = 1f - (time - _continueStartTime)/ContinueChanceDuration;
                ReferenceManagerInGame.Instance.ContinueProgressBar.ProgressNormalized = t;
                GameFollowWeight = t;
            }

            yield return new WaitForEndOfFrame();
        }

        ReferenceManagerInGame.Instance.ContinueButton.SetActive(false);

        AudioManager.Instance.FXPlayer.Stop(SingletonScriptable<AudioDataBase>.Instance.GetClipName(AudioTypeName.ContinueChance));

        // When the player continued, ApplyContinue has already restarted play, and the flag is
        // cleared for the next offer.
        if (!_continuePressed)
        {
            OnGameOver();
        }
        else
        {
            _continuePressed = false;
        }
    }

    /// <summary>
    /// Fills the continue screen with the run, the best and a rival score, along with the price,
    /// and starts the countdown sound.
    /// </summary>
    private void SetupContinueScreen()
    {
        if (Record > StatsData.CurrentCarBestScore)
        {
            StatsData.CurrentCarBestScore = Record;
            ServiceManager.Instance.UpdateLocalRatingboard(Record);
        }

        // The rival is the next leaderboard rival when their record is above the best. Otherwise,
        // unless the player is ranked first overall, a record is made from the best plus a random
        // amount from FakeRivalRecordRange times CarRate. For example, 1000 + 50 * 4 = 1200.
        int rivalRecord = -1;
        UserInfo nextRivalInfo = ServiceManager.Instance.NextRivalInfo;
        if (nextRivalInfo != null && nextRivalInfo.Record > StatsData.CurrentCarBestScore)
        {
            rivalRecord = (int)nextRivalInfo.Record;
        }
        else if (ServiceManager.Instance.OverallRanking != 1)
        {
            rivalRecord = (int)(StatsData.CurrentCarBestScore + Random.Range(Settings.FakeRivalRecordRange.Min, Settings.FakeRivalRecordRange.Max) * StatsData.CarState.CarRate);
        }

        ScoreInfoGroup[] infos = ReferenceManagerInGame.Instance.ContinueScoreInfos;
        Array.ForEach(infos, ui =>
                              {
                                  ui.gameObject.SetActive(true);
                                  ui.SpecialGraphic.SetActive(false);
                              });

        // Slot order when there is a rival: rival in slot 0, best in slot 1 and this run in slot
        // 2. Without a rival, the best goes in slot 0, this run in slot 1, and slot 2 is hidden.
        int rivalInfoIndex = rivalRecord > 0 ? 2 : 1;
        int bestRecordIndex = Record > StatsData.CurrentCarBestScore ? rivalInfoIndex : rivalInfoIndex - 1;
        int playerTouchedRecordIndex = bestRecordIndex == rivalInfoIndex ? rivalInfoIndex - 1 : rivalInfoIndex;

        Utility.SetText(infos[playerTouchedRecordIndex].ScoreText, Record);
        Utility.SetPlainText(infos[playerTouchedRecordIndex].LabelText, LocalizationManager.Instance.GetText("InGame.YourRecord"));
        Utility.SetText(infos[bestRecordIndex].ScoreText, StatsData.CurrentCarBestScore);
        Utility.SetPlainText(infos[bestRecordIndex].LabelText, LocalizationManager.Instance.GetText("InGame.BestRecord"));
        infos[bestRecordIndex].SpecialGraphic.SetActive(true);
        if (rivalRecord > 0)
        {
            Utility.SetText(infos[0].ScoreText, rivalRecord);
            Utility.SetPlainText(infos[0].LabelText, LocalizationManager.Instance.GetText("InGame.RivalRecord"));
        }
        else
        {
            infos[2].gameObject.SetActive(false);
        }

        Utility.SetText(ReferenceManagerInGame.Instance.ContinuePriceText, _currentContinuePrice);
        ReferenceManagerInGame.Instance.ContinueProgressBar.ProgressNormalized = 1;
        ReferenceManagerInGame.Instance.ContinueButton.SetActive(true);

        AudioManager.Instance.PlayFx(GameDesignSettings.Instance.AudioDataBase.GetClip(AudioTypeName.ContinueChance));

        // The video skip is offered only before any continue has been used, and only when one of
        // the two ad sources has a video ready.
        ReferenceManagerInGame.Instance.SkipWithVideoButton.SetActive(_continueUseCount == 0 && (adPlay.checkAdAvailability(true) || GameManager.Instance.TapSellAdAvailable));
    }

    /// <summary>
    /// After the store closes, the countdown resumes at the halfway mark. For example, with a
    /// duration of 4, the start time is moved back by 2, so t = 1 - 2/4 = 0.5.
    /// </summary>
    private void OnStoreMenuClose()
    {
        _continueStartTime = time - ContinueChanceDuration*0.5f;
        _continuePause = false;
    }

    private void OnContinuePressed()
    {
        if (GameManager.IsLuckyPatcherInstalled())
            return;

        // With enough gems, the price is deducted, a virtual purchase analytic is fired, and the
        // player continues. Otherwise the countdown is frozen while the store is open.
        if (StatsData.Gem >= _currentContinuePrice)
        {
            StatsData.Gem -= _currentContinuePrice;
            Messaging.Analytic.Fire(EventAnalytic.VirtualPurchase, new VirtualPurchaseInfo()
            {
                ItemName = "Continue", Price = _currentContinuePrice, Currency = "Gem"
            });
            ApplyContinue();
        }
        else
        {
            _continuePause = true;
            SingletonMono<StoreMenuManager>.Instance.ShowStoreMenu(StoreMenu.Page.Switch);
            // Removing the handler before adding it keeps repeat presses from subscribing
            // OnStoreMenuClose twice.
            SingletonMono<StoreMenuManager>.Instance.MenuClose -= OnStoreMenuClose;
            SingletonMono<StoreMenuManager>.Instance.MenuClose += OnStoreMenuClose;
        }
    }

    private bool _videoSkipPressed;
    private void OnSkipWithVideoPress()
    {
        // _videoSkipPressed is never cleared here, so the video skip can be started once per Game
        // instance.
        if (_videoSkipPressed)
            return;
        _videoSkipPressed = true;

        _continuePause = true;
        // Both ad sources report through OnAdPlayVideoComplete. The same remove-then-add pattern
        // keeps each subscription to one.
        GameManager.Instance.AdPlayVideoComplete -= OnAdPlayVideoComplete;
        GameManager.Instance.AdPlayVideoComplete += OnAdPlayVideoComplete;

        GameManager.Instance.TapSellAdComplete -= OnAdPlayVideoComplete;
        GameManager.Instance.TapSellAdComplete += OnAdPlayVideoComplete;

        // GlobalSettings.TapsellFirst sets which ad source is tried first. The other source is the
        // fallback when the first has no video ready.
        if(GlobalSettings.TapsellFirst)
        {
            if(GameManager.Instance.TapSellAdAvailable)
            {
                GameManager.Instance.ShowTapSell();
                return;
            } else if(adPlay.checkAdAvailability(true))
            {
                adPlay.showAd(true);
            }
        } else 
        {
            if(adPlay.checkAdAvailability(true))
            {
                adPlay.showAd(true);
            } else if(GameManager.Instance.TapSellAdAvailable)
            {
                GameManager.Instance.ShowTapSell();
                return;
            }
        }
    }


    /// <summary>
    /// Unfreezes the countdown and removes both handlers, whatever the outcome. Only a successful
    /// video leads to a continue.
    /// </summary>
    private void OnAdPlayVideoComplete(bool success)
    {

        _continuePause = false;
        GameManager.Instance.AdPlayVideoComplete -= OnAdPlayVideoComplete;
        GameManager.Instance.TapSellAdComplete -= OnAdPlayVideoComplete;
        if (success)
        {
            ApplyContinue();
        }
    }

    private void ApplyContinue()
    {
        // The guard turns late calls into no-ops, for example an ad that completes after the run
        // has fully ended.
        if (!InTransitionToStopState) return;
        // Each continue doubles the gem price. For example, a FirstContinuePrice of 5 becomes 10
        // and then 20.
        _currentContinuePrice *= 2;
        BossFightRunning = false;
        

        _continuePressed = true;
        _continueUseCount++;
        GameManager.Instance.ShowBanner();
        ReferenceManagerInGame.Instance.ContinueButton.SetActive(false);

        ChunkManager.Instance.CleanResetChunks();
        AudioManager.Instance.FXPlayer.Play(SingletonScriptable<AudioDataBase>.Instance.GetClip(AudioTypeName.EngineLoop), true);
        AudioManager.Instance.FXPlayer.Stop(SingletonScriptable<AudioDataBase>.Instance.GetClipName(AudioTypeName.ContinueChance));

        // Resets the chunks and the player, then restarts the engine loop before play ramps back
        // in.
        Player.Instance.OnContinueReset();

        StartCoroutine(OnContinueGameCo());

        Messaging.Analytic.Fire(EventAnalytic.ContinueUse);
    }

    /// <summary>
    /// Ramps GameFollowWeight from wherever the countdown left it back up past 1, at one full unit
    /// per ToContinueDuration. For example, starting at 0.3 with a duration of 2, it takes 1.4
    /// seconds. Afterwards the HUD buttons are restored and the stop transition ends.
    /// </summary>
    private IEnumerator OnContinueGameCo()
    {
        float startTime = time;
        float t1 = GameFollowWeight;
        float t2 = t1;

        while (t2 <= 1)
        {
            t2 = t1 + (time - startTime)/ToContinueDuration;
            GameFollowWeight = t2;
            yield return new WaitForEndOfFrame();
        }

        Player.Instance.HealthUI.gameObject.SetActive(true);
        ReferenceManagerInGame.Instance.PauseButton.SetActive(true);
        ReferenceManagerInGame.Instance.NitroButton.SetActive(true);
        GameFollowWeight = 1f;

        InTransitionToStopState = false;
    }

    #endregion

    #region Reset
    /// <summary>
    /// Resets the save data through SaveUtility and reloads the current scene.
    /// </summary>
    public static void DeleteSave()
    {
        SaveUtility.Reset();
        Application.LoadLevel(Application.loadedLevel);
    }
    #endregion

    public bool _paused;

    /// <summary>
    /// Every set fires GamePaused with the new value, even when the value does not change.
    /// </summary>
    public bool Paused
    {
        get { return _paused; }
        set
        {
            _paused = value;
            Messaging.Game.Fire(EventGame.GamePaused, value);
        }
    }

    public BossfightType BossFightType { get; set; }
    
    /// <summary>
    /// Opens the pause menu, shows its mission screen with completed missions ticked, and then
    /// pauses.
    /// </summary>
    private void OnPauseMenu()
    {
        ReferenceManagerInGame.Instance.PauseMenu.SetActive(true);
        ReferenceManagerInGame.Instance.PauseMenuMissionScreen.Show();
        ReferenceManagerInGame.Instance.PauseMenuMissionScreen.TickDoneMissions();
        ReferenceManagerInGame.Instance.PauseSetting.OnOpenMenu();
        OnPause();
    }

    /// <summary>
    /// Pausing stops Update's clock, hides every HUD object and mutes sound effects.
    /// </summary>
    private void OnPause()
    {
        Paused = true;
        foreach (GameObject obj in Singleton<ReferenceManagerInGame>.Instance.Hud)
        {
            obj.gameObject.SetActive(false);
        }
        AudioManager.Instance.MuteUnmuteFX(true);

    }
    
    private void OnResume()
    {
        Paused = false;
        foreach (GameObject obj in Singleton<ReferenceManagerInGame>.Instance.Hud)
        {
            obj.gameObject.SetActive(true);
        }

        ReferenceManagerInGame.Instance.PauseMenu.SetActive(false);
        ReferenceManagerInGame.Instance.PauseSetting.OnCloseMenu();
        // Resuming restores the player's saved mute setting instead of simply unmuting.
        AudioManager.Instance.MuteUnmuteFX(StatsData.FxMute);
    }
    #endregion
}

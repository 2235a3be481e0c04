using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The player's car: drives forward on one of the four tracks, changes track on swipes, jumps,
/// uses nitro and super items, takes damage from what CrashDetection reports and counts the run's
/// distance, overtakes and stats. The GameObject holds a BoxCollider (added before this component),
/// a kinematic Rigidbody and a CrashDetection.
/// </summary>
[RequireComponent(typeof(Rigidbody), typeof(CrashDetection))]
public class Player : SingletonMono<Player>
{
    /// <summary>
    /// Damage values of ChunkObject and Police are in tenths of a health point: a soft hit of 10
    /// takes one health line and a hard hit of 20 takes two.
    /// </summary>
    private const float DamagePerHealthPoint = 10f;
    private const float HitHudDuration = 0.5f;
    private const float HitShakeDuration = 0.3f;
    private const float OvertakeHudDuration = 1f;

    public Collider Collider;
    public Transform ModelRoot;
    public Transform HealUIPoistion;
    public PlayerHealthUI HealthUI;
    public GameObject RollerModel;

    public GameObject[] NormalModels = new GameObject[0];
    public GameObject[] InvincModels = new GameObject[0];
    public GameObject[] PoliceModels = new GameObject[0];

    /// <summary>
    /// Set on cars whose turn animations are mirrored; the police cars read it for theirs.
    /// </summary>
    public bool Motori;

    /// <summary>
    /// Height over the jump's normalized time, scaled by the jump height.
    /// </summary>
    public AnimationCurve JumpCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f));
    public float JumpHeightPlatform = 6f;
    public float JumpDurationPlatform = 2f;
    public float JumpHeightSwipe = 3f;
    public float JumpDurationSwipe = 0.8f;

    /// <summary>
    /// How fast the nitro factor moves to its target, in factor units per second.
    /// </summary>
    public float NitroChangeSpeed = 1f;

    public Transform Transform { get; private set; }

    public Vector3 Position
    {
        get { return Transform.position; }
        set { Transform.position = value; }
    }

    #region Track

    private int _currentTrack = 2;
    private int _previousTrack = 2;
    private float _targetX;
    private float _trackChangeTimer = float.MaxValue;

    public int CurrentTrack
    {
        get { return _currentTrack; }
    }

    public float TrackChangeDuration
    {
        get { return Game.Settings.PlayerCarParameters.TrackChangeSpeed; }
    }

    public float TurnAnimationSpeed
    {
        get { return Game.Settings.TurnAnimationSpeed; }
    }

    public float GetXFromTrackNumber(int trackNumber)
    {
        return (trackNumber - 2.5f) * Game.TrackWidth;
    }

    #endregion

    #region Speed and distance

    /// <summary>
    /// Speed before the nitro factor, in world units per second; it grows through the car's speed
    /// ranges by AccelerationA/B, which are speed units per minute.
    /// </summary>
    public float SpeedRaw { get; private set; }

    public float FinalSpeed
    {
        get { return Crashed ? 0f : SpeedRaw * CurrentNitroValue * Game.Instance.GameFollowWeight; }
    }

    public float RealForwardSpeed { get; private set; }

    public float OnCrashSpeed { get; private set; }

    public bool Nitro { get; set; }

    /// <summary>
    /// Speed factor of the nitro: 1 without nitro, easing to the car's NitroSpeedMultiplier while it
    /// runs.
    /// </summary>
    public float CurrentNitroValue { get; set; }

    /// <summary>
    /// World distance driven in the run.
    /// </summary>
    public float DistanceCovered { get; private set; }

    /// <summary>
    /// The run's record: world distance times the car rate and DistanceScaler, times the distance
    /// boosters while they run.
    /// </summary>
    public float DistanceCoveredRated { get; private set; }

    public int DistanceCoveredRounded
    {
        get { return (int)DistanceCoveredRated; }
    }

    /// <summary>
    /// Record gained per second at the current speed.
    /// </summary>
    public float RecordSpeed
    {
        get { return RealForwardSpeed * _recordRate * RecordMultiplier; }
    }

    /// <summary>
    /// Record per second of the selected car at the bottom of its speed range, readable outside
    /// the race (the online goal record is this times the race duration).
    /// </summary>
    public static float RecordSpeedMin
    {
        get
        {
            GarageCarState carState = Game.StatsData.CarState;
            CarProduct product = Singleton<DataHolder>.Instance.CarData.CarProductTable[Game.StatsData.CarIndex];
            float minSpeed = Mathf.Lerp(product.PhaseASpeedRange.Min.x, product.PhaseASpeedRange.Max.x, (int)carState.SpeedRangeLevel / 3f) +
                             (Game.StatsData.TapControl ? GameDesignSettings.Instance.SpeedIncreaseOnTap : 0f);
            return minSpeed * carState.CarRate * GameDesignSettings.Instance.DistanceScaler;
        }
    }

    private float _recordRate = 1f;
    private int _lastRoundedDistance = -1;
    private float _distanceWithoutHit;
    private float _boostedRecord;
    private int _lastBoostedRecord;

    private float RecordMultiplier
    {
        get
        {
            return (BoosterItemDistance ? 2f : 1f) *
                   (IsItemActive(SuperItem.DistanceBooster) ? ItemSettings.DistanceBoosterMulitiplier : 1f);
        }
    }

    /// <summary>
    /// Seconds until the car reaches z at its driving speed.
    /// </summary>
    public float TimeToReachTarget(float z)
    {
        return (z - Position.z) / Mathf.Max(SpeedRaw * CurrentNitroValue, 1f);
    }

    /// <summary>
    /// True when no chunk object lies in the player's track within distance behind the car.
    /// </summary>
    public bool HasSpaceBehind(float distance)
    {
        Bounds bounds = Collider.bounds;
        var area = new Bounds(new Vector3(Position.x, bounds.center.y, bounds.min.z - distance * 0.5f),
                              new Vector3(Game.TrackWidth, bounds.size.y, distance));
        foreach (Collider col in ChunkManager.Instance.ActiveChunkColliders)
        {
            if (col != null && col.enabled && col.gameObject.activeInHierarchy && col.GetComponent<OvertakePoint>() == null &&
                area.Intersects(col.bounds))
            {
                return false;
            }
        }
        return true;
    }

    #endregion

    #region State

    public int Health { get; private set; }
    private int _maxHealth;

    public bool Crashed { get; private set; }
    public bool Loosed { get; private set; }
    public bool LastBossFightPassed { get; private set; }
    public int HardCrashChunk { get; private set; }
    public bool HitReactedWithSwipeUp { get; set; }

    public bool BoosterItemCoin { get; set; }
    public bool BoosterItemDistance { get; set; }
    public bool BoosterItemHealth { get; set; }

    private bool _bossFightRunning;
    private bool _netGameOver;
    private Chunk _currentChunk;

    private float _jumpTimer = -1f;
    private float _jumpHeight;
    private float _jumpDuration;

    private bool Jumping
    {
        get { return _jumpTimer >= 0f; }
    }

    private float _collisionHudHideTime;
    private float _overtakeHudHideTime;
    private float _shakeEndTime;

    private CrashDetection _crashDetection;

    #endregion

    #region Items

    private readonly Dictionary<SuperItem, float> _itemDurations = new Dictionary<SuperItem, float>();
    private readonly Dictionary<SuperItem, float> _itemTimeLeft = new Dictionary<SuperItem, float>();

    private ItemUpgradeSetting ItemSettings
    {
        get { return Game.Settings.UpgradeDefinition.ItemLevelSetting; }
    }

    private bool IsItemActive(SuperItem item)
    {
        return _itemTimeLeft.ContainsKey(item);
    }

    /// <summary>
    /// While any of these runs, hit cars are thrown off the road and do no damage.
    /// </summary>
    private bool Smashing
    {
        get { return IsItemActive(SuperItem.Invincibility) || IsItemActive(SuperItem.PoliceTransform) || IsItemActive(SuperItem.Roller); }
    }

    #endregion

    private void Awake()
    {
        Instance = this;
        Singleton<Player>.Instance = this;
        Transform = transform;
        CurrentNitroValue = 1f;

        _crashDetection = GetComponent<CrashDetection>();
        _crashDetection.Collision += OnCollision;
    }

    private void Start()
    {
        Collider = GetComponent<Collider>();
        _crashDetection.Collider = Collider;
        Collider.attachedRigidbody.isKinematic = true;

        SpeedRaw = Game.Settings.PlayerCarParameters.SpeedRangeA.x;
        _recordRate = Game.StatsData.CarState.CarRate * Game.Settings.DistanceScaler;

        _maxHealth = Game.Settings.PlayerCarParameters.Health;
        Health = _maxHealth;
        HealthUI.OnPlayerHealthChange();

        RollerModel.SetActive(false);
        ReferenceManagerInGame.Instance.CollisionHud.SetActive(false);
        ReferenceManagerInGame.Instance.OvertakeSprite.SetActive(false);
        foreach (SuperItem item in new[] { SuperItem.Nitro, SuperItem.Invincibility, SuperItem.DistanceBooster, SuperItem.PoliceTransform, SuperItem.Roller })
        {
            GetItemBar(item).ProgressNormalized = 0f;
            GetItemBar(item).gameObject.SetActive(false);
        }
        Utility.SetText(ReferenceManagerInGame.Instance.NitroCountText, Game.Instance.NitroCount);
        Utility.SetText(ReferenceManagerInGame.Instance.DistanceMeterText, 0);

        SingletonMono<SwipeController>.Instance.Swipe += OnSwipe;

        Messaging.Game.Register(EventGame.BossFightStarted, OnBossFightStarted);
        Messaging.Game.Register(EventGame.BossFightFinished, OnBossFightFinished);
    }

    private void OnDestroy()
    {
        if (SwipeController.HasInstance)
        {
            SwipeController.Instance.Swipe -= OnSwipe;
        }
        Messaging.Game.UnRegister(EventGame.BossFightStarted, OnBossFightStarted);
        Messaging.Game.UnRegister(EventGame.BossFightFinished, OnBossFightFinished);

        if (Singleton<Player>.Instance == this)
        {
            Instance = null;
            Singleton<Player>.Instance = null;
        }
    }

    #region Update

    private void Update()
    {
        UpdateHudTimers();

        if (Game.Instance.Paused || !Game.Instance.GameStarted)
            return;

        if (Crashed)
        {
            RealForwardSpeed = 0f;
            return;
        }

        float dt = Time.deltaTime;

        UpdateSpeed(dt);
        UpdateItems(dt);

        Vector3 oldPos = Transform.position;
        Vector3 newPos = oldPos;
        newPos.z += FinalSpeed * dt;

        // Lerping from the current x each frame eases out; the step where the timer passes the
        // duration lands on the target.
        if (_trackChangeTimer < TrackChangeDuration)
        {
            _trackChangeTimer += dt;
            newPos.x = Mathf.Lerp(newPos.x, _targetX, _trackChangeTimer / TrackChangeDuration);
        }

        if (Jumping)
        {
            _jumpTimer += dt;
            if (_jumpTimer >= _jumpDuration)
            {
                _jumpTimer = -1f;
                newPos.y = 0f;
            }
            else
            {
                newPos.y = JumpCurve.Evaluate(_jumpTimer / _jumpDuration) * _jumpHeight;
            }
        }

        Transform.position = newPos;

        if (!Game.Instance.GameOver && !_netGameOver)
        {
            _crashDetection.CheckForCrash(newPos - oldPos);
        }

        RealForwardSpeed = dt > 0f ? (newPos.z - oldPos.z) / dt : 0f;

        if (!Game.Instance.GameOver)
        {
            UpdateDistance(newPos.z - oldPos.z);
        }

        UpdateCurrentChunk();
    }

    private void UpdateSpeed(float dt)
    {
        TuningParameters parameters = Game.Settings.PlayerCarParameters;

        // Phase A runs up to the top of SpeedRangeA, phase B on to the top of SpeedRangeB; MaxSpeed
        // caps both.
        float acceleration = SpeedRaw < parameters.SpeedRangeA.y ? parameters.AccelerationA : parameters.AccelerationB;
        SpeedRaw = Mathf.Min(SpeedRaw + acceleration / 60f * dt, Mathf.Min(parameters.SpeedRangeB.y, parameters.MaxSpeed));

        CurrentNitroValue = Mathf.MoveTowards(CurrentNitroValue, Nitro ? parameters.NitroSpeedMultiplier : 1f, NitroChangeSpeed * dt);
    }

    private void UpdateDistance(float deltaZ)
    {
        DistanceCovered += deltaZ;

        float rated = deltaZ * _recordRate * RecordMultiplier;
        DistanceCoveredRated += rated;
        _distanceWithoutHit += rated;

        if (IsItemActive(SuperItem.DistanceBooster))
        {
            _boostedRecord += rated;
            int boosted = (int)_boostedRecord;
            if (boosted != _lastBoostedRecord)
            {
                Game.StatsData.RecordByScoreBoosterActive += boosted - _lastBoostedRecord;
                _lastBoostedRecord = boosted;
                Messaging.Stats.Fire(EventStatChange.ScoreBoostRecord, boosted);
            }
        }

        int rounded = DistanceCoveredRounded;
        if (rounded == _lastRoundedDistance)
            return;
        _lastRoundedDistance = rounded;

        Utility.SetText(ReferenceManagerInGame.Instance.DistanceMeterText, rounded);

        // Distance stats carry their value: the run's record, the lifetime total, and the record
        // since the last hit with its best.
        int withoutHit = (int)_distanceWithoutHit;
        if (withoutHit > Game.StatsData.DistanceCoveredWithoutHit)
        {
            Game.StatsData.DistanceCoveredWithoutHit = withoutHit;
        }
        Messaging.Stats.Fire(EventStatChange.DistanceCovered, rounded);
        Messaging.Stats.Fire(EventStatChange.DistanceCoveredTotal, Game.StatsData.DistanceCovered + rounded);
        Messaging.Stats.Fire(EventStatChange.DistanceCoveredWithoutHit, withoutHit);
        Messaging.Stats.Fire(EventStatChange.DistanceCoveredWithoutHitTotal, Game.StatsData.DistanceCoveredWithoutHit);
    }

    /// <summary>
    /// Finds the active chunk under the car: entering a curved chunk bends the road, leaving a
    /// police blockage chunk uncrashed counts it as taken over.
    /// </summary>
    private void UpdateCurrentChunk()
    {
        float z = Position.z;

        if (_currentChunk != null && z >= _currentChunk.MaxZ)
        {
            if (_currentChunk.PoliceBlockage && !Crashed)
            {
                Game.StatsData.PoliceBlockageTakenOver++;
                Messaging.Stats.Fire(EventStatChange.PoliceBlockageTakenOver);
                Game.SaveUtility.SaveToDisk(false);
            }
            _currentChunk = null;
        }

        if (_currentChunk != null)
            return;

        foreach (Chunk chunk in ChunkManager.Instance.ActiveChunks)
        {
            if (chunk.MinZ <= z && z < chunk.MaxZ)
            {
                _currentChunk = chunk;
                if (chunk.HasCurve && !Game.Instance.InChunkCurve)
                {
                    Game.Instance.StartChunkCurve(chunk);
                }
                break;
            }
        }
    }

    private void UpdateHudTimers()
    {
        if (_collisionHudHideTime > 0f && Time.time >= _collisionHudHideTime)
        {
            _collisionHudHideTime = 0f;
            ReferenceManagerInGame.Instance.CollisionHud.SetActive(false);
        }
        if (_overtakeHudHideTime > 0f && Time.time >= _overtakeHudHideTime)
        {
            _overtakeHudHideTime = 0f;
            ReferenceManagerInGame.Instance.OvertakeSprite.SetActive(false);
        }
        if (_shakeEndTime > 0f && Time.time >= _shakeEndTime)
        {
            _shakeEndTime = 0f;
            CameraController.Instance.ShakerComponent.EndShake();
        }
    }

    private void ShakeCamera(float duration)
    {
        CameraController.Instance.ShakerComponent.StartShake();
        _shakeEndTime = Time.time + duration;
    }

    #endregion

    #region Controls

    private void OnSwipe(Tuple<int> direction)
    {
        // During a tutorial the TutorialManager passes the expected swipe on with TutorialRunning
        // cleared, so only that one moves the car.
        if (Game.Instance.Paused || !Game.Instance.GameStarted || Game.Instance.TutorialRunning || Game.Instance.GameOver)
            return;
        if (Crashed || _netGameOver)
            return;

        if (direction.x != 0)
        {
            int track = Mathf.Clamp(_currentTrack + (direction.x > 0 ? 1 : -1), 1, Game.TrackCount);
            if (track == _currentTrack)
                return;
            if (Police.Instance.ReactionTime)
            {
                Police.Instance.PlayerAvoidedHit = true;
            }
            ChangeToTrack(track);
        }
        else if (direction.y > 0)
        {
            if (Police.Instance.ReactionTime)
            {
                HitReactedWithSwipeUp = true;
                Police.Instance.PlayerAvoidedHit = true;
            }
            StartJump(JumpHeightSwipe, JumpDurationSwipe);
        }
    }

    /// <summary>
    /// Moves to the track (clamped to 1..4) over TrackChangeDuration; a real change fires
    /// PlayerChangedTrack with its direction and turns a following police car with it.
    /// </summary>
    public void ChangeToTrack(int trackNumber)
    {
        int track = Mathf.Clamp(trackNumber, 1, Game.TrackCount);
        int difference = track - _currentTrack;

        _targetX = GetXFromTrackNumber(track);
        _trackChangeTimer = 0f;

        if (difference == 0)
            return;

        _previousTrack = _currentTrack;
        _currentTrack = track;

        Messaging.Game.Fire(EventGame.PlayerChangedTrack, difference > 0 ? 1 : -1);

        if (Police.Instance.FollowingPlayer)
        {
            Police.Instance.ChangeToTrackNumber(track);
        }
    }

    private void StartJump(float height, float duration)
    {
        if (Jumping)
            return;

        _jumpTimer = 0f;
        _jumpHeight = height;
        _jumpDuration = duration;

        Game.StatsData.JumpCount++;
        Messaging.Stats.Fire(EventStatChange.Jump);
        Game.SaveUtility.SaveToDisk(false);

        Messaging.Game.Fire(EventGame.PlayerJumped);
    }

    /// <summary>
    /// Handler of the HUD nitro button: spends one of the run's nitros.
    /// </summary>
    private void OnNitroPressed()
    {
        if (Game.Instance.Paused || !Game.Instance.GameStarted || Crashed || _netGameOver || Game.Instance.GameOver)
            return;
        if (IsItemActive(SuperItem.Nitro) || Game.Instance.NitroCount <= 0)
            return;

        Game.Instance.NitroCount--;
        Utility.SetText(ReferenceManagerInGame.Instance.NitroCountText, Game.Instance.NitroCount);

        StartItem(SuperItem.Nitro, Game.Settings.PlayerCarParameters.NitroInterval);
    }

    #endregion

    #region Boosters and items

    /// <summary>
    /// Applies the start boosters: the health booster adds one health point; the coin and distance
    /// boosters double coins and record while they are set.
    /// </summary>
    public void InitBoosters()
    {
        _maxHealth = Game.Settings.PlayerCarParameters.Health + (BoosterItemHealth ? 1 : 0);
        Health = _maxHealth;
        HealthUI.OnPlayerHealthChange();

        BoosterIconHud.Instance.Init();
    }

    public void SetModelNormal()
    {
        NormalModels.EnableDisableObjects(true);
        InvincModels.EnableDisableObjects(false);
        PoliceModels.EnableDisableObjects(false);
    }

    private void UpdateModels()
    {
        bool invincible = IsItemActive(SuperItem.Invincibility);
        NormalModels.EnableDisableObjects(!invincible);
        InvincModels.EnableDisableObjects(invincible);
        PoliceModels.EnableDisableObjects(IsItemActive(SuperItem.PoliceTransform));
        RollerModel.SetActive(IsItemActive(SuperItem.Roller));
    }

    private ProgressBar GetItemBar(SuperItem item)
    {
        switch (item)
        {
            case SuperItem.Invincibility:
                return ReferenceManagerInGame.Instance.InvincibilityBar;
            case SuperItem.DistanceBooster:
                return ReferenceManagerInGame.Instance.DistanceItemBar;
            case SuperItem.PoliceTransform:
                return ReferenceManagerInGame.Instance.PoliceItemBar;
            case SuperItem.Roller:
                return ReferenceManagerInGame.Instance.RollerItemBar;
            default:
                return ReferenceManagerInGame.Instance.NitroProgressBar;
        }
    }

    /// <summary>
    /// Starts a timed item, or restarts its time when it already runs.
    /// </summary>
    private void StartItem(SuperItem item, float duration)
    {
        bool wasActive = IsItemActive(item);
        _itemDurations[item] = duration;
        _itemTimeLeft[item] = duration;

        ProgressBar bar = GetItemBar(item);
        bar.gameObject.SetActive(true);
        bar.ProgressNormalized = 1f;

        if (wasActive)
            return;

        switch (item)
        {
            case SuperItem.Nitro:
                Nitro = true;
                Game.StatsData.NitroUsed++;
                Messaging.Stats.Fire(EventStatChange.NitroUsed);
                if (Police.Instance.FollowingPlayer)
                {
                    Game.StatsData.PoliceTakeoverNitro++;
                    Messaging.Stats.Fire(EventStatChange.PoliceTakeoverNitro);
                }
                Game.SaveUtility.SaveToDisk(false);
                Police.Instance.OnPlayerNitro();
                break;
            case SuperItem.PoliceTransform:
                Messaging.Game.Fire(EventGame.PoliceTransform, true);
                break;
        }
        UpdateModels();
    }

    private void StopItem(SuperItem item)
    {
        if (!IsItemActive(item))
            return;

        _itemTimeLeft.Remove(item);

        ProgressBar bar = GetItemBar(item);
        bar.ProgressNormalized = 0f;
        bar.gameObject.SetActive(false);

        switch (item)
        {
            case SuperItem.Nitro:
                Nitro = false;
                Messaging.Game.Fire(EventGame.PlayerNitroFinished);
                break;
            case SuperItem.PoliceTransform:
                Messaging.Game.Fire(EventGame.PoliceTransform, false);
                break;
        }
        UpdateModels();
    }

    private void UpdateItems(float dt)
    {
        foreach (SuperItem item in _itemTimeLeft.Keys.ToList())
        {
            float timeLeft = _itemTimeLeft[item] - dt;
            if (timeLeft <= 0f)
            {
                StopItem(item);
            }
            else
            {
                _itemTimeLeft[item] = timeLeft;
                GetItemBar(item).ProgressNormalized = timeLeft / _itemDurations[item];
            }
        }
    }

    public void StopAllItems()
    {
        foreach (SuperItem item in _itemTimeLeft.Keys.ToList())
        {
            StopItem(item);
        }
    }

    private void ApplySuperItem(SuperItem item)
    {
        SaveData stats = Game.StatsData;
        switch (item)
        {
            case SuperItem.Nitro:
                StartItem(item, ItemSettings.NitroDurations[stats.NitroItemDurationLevel]);
                break;
            case SuperItem.Invincibility:
                StartItem(item, ItemSettings.InvincibilityDurations[stats.InvincibilityDurationLevel]);
                break;
            case SuperItem.DistanceBooster:
                StartItem(item, ItemSettings.DistanceBoosterDurations[stats.DistanceBoosterDurationLevel]);
                break;
            case SuperItem.PoliceTransform:
                StartItem(item, ItemSettings.PoliceTransformDurations[stats.PoliceItemDurationLevel]);
                break;
            case SuperItem.Roller:
                StartItem(item, ItemSettings.RollerDurations[stats.RollerItemDurationLevel]);
                break;
            case SuperItem.Health:
                Health = Mathf.Min(Health + ItemSettings.HealthItemRecoveryValue, _maxHealth);
                HealthUI.OnPlayerHealthChange();
                break;
            case SuperItem.Gem:
                stats.Gem++;
                break;
        }
    }

    /// <summary>
    /// Picks up a coin or a super item by the tag of its object and hides the object.
    /// </summary>
    private void PickUp(string tagName, GameObject pickedObject)
    {
        if (tagName == TagNames.Coin_Small.ToString() || tagName == TagNames.Coin_Big.ToString())
        {
            int score = tagName == TagNames.Coin_Small.ToString() ? Game.Settings.SmallCoinScore : Game.Settings.BigCoinScore;
            Game.Instance.Coin += score * (BoosterItemCoin ? 2 : 1);

            Game.StatsData.CoinCollect++;
            Messaging.Stats.Fire(EventStatChange.CoinCollect);
            Messaging.Analytic.Fire(EventAnalytic.CoinCollect);
        }
        else if (tagName.StartsWith("Item"))
        {
            var item = (SuperItem)Enum.Parse(typeof(SuperItem), tagName.Substring("Item".Length));
            ApplySuperItem(item);

            Game.StatsData.IncreamentItemCollectCount(tagName);
            Messaging.Stats.Fire(EventStatChange.ItemCollected, new MessageItemStatsCounter { Item = tagName });
            Messaging.Stats.Fire(EventStatChange.AnyItemCollected);
        }
        else
        {
            return;
        }

        Game.SaveUtility.SaveToDisk(false);
        pickedObject.SetActive(false);
    }

    private void OnTriggerEnter(Collider col)
    {
        if (!Game.Instance.GameStarted || Game.Instance.GameOver || Crashed || _netGameOver)
            return;
        if (!col.enabled || !col.gameObject.activeInHierarchy)
            return;

        if (OnPassPoint(col))
            return;

        // A coin's tag is on its Collectible, which may sit above the collider.
        var collectible = col.GetComponentInParent<Collectible>();
        if (collectible != null)
        {
            PickUp(collectible.gameObject.tag, collectible.gameObject);
        }
        else
        {
            PickUp(col.tag, col.gameObject);
        }
    }

    #endregion

    #region Collisions

    public void AddRemoveBlockCollider(Collider blockCollider, bool add)
    {
        if (add)
        {
            _crashDetection.OtherColliders.Add(blockCollider);
        }
        else
        {
            _crashDetection.OtherColliders.Remove(blockCollider);
        }
    }

    /// <summary>
    /// Overtake points, truck gates and tutorial points are passed, not hit; each counts once.
    /// </summary>
    private bool OnPassPoint(Collider col)
    {
        var overtakePoint = col.GetComponent<OvertakePoint>();
        if (overtakePoint != null)
        {
            col.enabled = false;
            OnOvertake(col, overtakePoint.Type);
            return true;
        }

        if (col.GetComponent<KamionGate>() != null)
        {
            col.enabled = false;
            Game.StatsData.PassUnderKameon++;
            Messaging.Stats.Fire(EventStatChange.PassUnderKameon);
            Game.SaveUtility.SaveToDisk(false);
            return true;
        }

        var tutorialPoint = col.GetComponent<TutorialPoint>();
        if (tutorialPoint != null)
        {
            col.enabled = false;
            SingletonMono<TutorialManager>.Instance.StartTutorial(tutorialPoint);
            return true;
        }
        return false;
    }

    private void OnOvertake(Collider col, int overtakeType)
    {
        Game.Instance.OnOvertake(overtakeType);

        Game.StatsData.OvertakeCount++;
        Messaging.Stats.Fire(EventStatChange.TakeoverCompleted);
        Game.SaveUtility.SaveToDisk(false);

        var switcher = col.GetComponent<OvertakeSwitcher>();
        if (switcher != null)
        {
            switcher.ObjectToEnable.SetActive(true);
        }

        ReferenceManagerInGame.Instance.OvertakeSpriteIcon.SetSprite(Game.Settings.GetOvertakeSpriteName(overtakeType));
        ReferenceManagerInGame.Instance.OvertakeSprite.SetActive(true);
        _overtakeHudHideTime = Time.time + OvertakeHudDuration;
    }

    /// <summary>
    /// What CrashDetection reports just before contact, and the police car's ram.
    /// </summary>
    public void OnCollision(Collider col)
    {
        if (Crashed || _netGameOver || Game.Instance.GameOver)
            return;

        if (col.CompareTag(TagNames.JumpPlatform.ToString()))
        {
            StartJump(JumpHeightPlatform, JumpDurationPlatform);
            return;
        }

        // A swipe barrier is cleared by being in the air over it.
        if (col.CompareTag(TagNames.JumpSwipe.ToString()) && Jumping)
            return;

        if (OnPassPoint(col))
            return;

        // Item spawn points are hit by the crash rays and picked up.
        if (col.tag.StartsWith("Item") || col.CompareTag(TagNames.Coin_Small.ToString()) || col.CompareTag(TagNames.Coin_Big.ToString()))
        {
            PickUp(col.tag, col.gameObject);
            return;
        }

        if (col == Police.Instance.Collider)
        {
            OnPoliceHit();
            return;
        }

        OnObstacleHit(col);
    }

    private void OnPoliceHit()
    {
        // A jump in the ram's reaction time makes the police car fall short of the car.
        if (Smashing || HitReactedWithSwipeUp)
            return;

        Game.StatsData.PlayerHit++;
        Messaging.Stats.Fire(EventStatChange.PlayerHit);
        Game.SaveUtility.SaveToDisk(false);

        TakeDamage(Police.Instance.HitDamage, true, 0);
    }

    private void OnObstacleHit(Collider col)
    {
        var chunkObject = col.GetComponentInParent<ChunkObject>();

        if (Smashing)
        {
            SmashObstacle(col, chunkObject);
            return;
        }

        // A car already beside the car (its back before our front) is a side hit while changing
        // track: soft, and the car bounces back to its previous track. Anything ahead is hard.
        bool soft = col.bounds.min.z < Collider.bounds.max.z;
        int damage;
        if (chunkObject != null)
        {
            damage = soft ? chunkObject.SoftDamage : chunkObject.HardDamage;
            Messaging.Analytic.Fire(EventAnalytic.ChunkDamage, chunkObject.Owner.name);
        }
        else
        {
            damage = soft ? Game.Settings.DefaultSoftDamage : Game.Settings.DefaultHardDamage;
        }

        TuningParameters parameters = Game.Settings.PlayerCarParameters;
        if (soft)
        {
            Game.StatsData.SoftHit++;
            Messaging.Stats.Fire(EventStatChange.SoftHit);
            Messaging.Analytic.Fire(EventAnalytic.SoftCrash);
            SpeedRaw = Mathf.Max(parameters.SpeedRangeA.x, SpeedRaw - parameters.SoftCrashSpeedPenalty);
            if (_trackChangeTimer < TrackChangeDuration)
            {
                ChangeToTrack(_previousTrack);
            }
        }
        else
        {
            Game.StatsData.HardHit++;
            Messaging.Stats.Fire(EventStatChange.HardHit);
            SpeedRaw = Mathf.Max(parameters.SpeedRangeA.x, SpeedRaw - parameters.HardCrashSpeedPenalty);
            // The hit car is thrown off and not hit again.
            ThrowObstacle(col, chunkObject, "OnCrash");
        }
        Game.SaveUtility.SaveToDisk(false);

        TakeDamage(damage, !soft, chunkObject != null ? chunkObject.Owner.Level : 0);
    }

    private void SmashObstacle(Collider col, ChunkObject chunkObject)
    {
        if (IsItemActive(SuperItem.Roller))
        {
            Game.StatsData.RollerItemCarHit++;
            Messaging.Stats.Fire(EventStatChange.RollerItemHit);
            ThrowObstacle(col, chunkObject, "OnWreck");
        }
        else
        {
            if (IsItemActive(SuperItem.PoliceTransform))
            {
                Game.StatsData.PoliceItemCarHit++;
                Messaging.Stats.Fire(EventStatChange.PoliceItemCarHit);
                AudioManager.Instance.PlayFx(SingletonScriptable<AudioDataBase>.Instance.GetClip(AudioTypeName.HitWithPoliceItem), true);
            }
            else
            {
                Game.StatsData.InvincItemCarHit++;
                Messaging.Stats.Fire(EventStatChange.InvincItemCarHit);
            }
            ThrowObstacle(col, chunkObject, "OnCrash");
        }
        Game.SaveUtility.SaveToDisk(false);
        ShakeCamera(HitShakeDuration);
    }

    /// <summary>
    /// Takes the hit object out of the crash checks: a chunk object gets the message and its
    /// collider is turned off; a block collider is dropped from this car's list.
    /// </summary>
    private void ThrowObstacle(Collider col, ChunkObject chunkObject, string message)
    {
        if (chunkObject != null)
        {
            col.gameObject.layer = 0;
            col.enabled = false;
            chunkObject.gameObject.SendMessage(message, SendMessageOptions.DontRequireReceiver);
        }
        else
        {
            AddRemoveBlockCollider(col, false);
        }
    }

    private void TakeDamage(int damage, bool hard, int chunkLevel)
    {
        if (damage <= 0)
            return;

        if (_bossFightRunning)
        {
            Messaging.Analytic.Fire(EventAnalytic.BossFightDamage, Game.Instance.BossFightType);
        }

        _distanceWithoutHit = 0f;
        Health = Mathf.Max(0, Health - Mathf.Max(1, Mathf.CeilToInt(damage / DamagePerHealthPoint)));
        HealthUI.OnPlayerHealthChange();

        ReferenceManagerInGame.Instance.CollisionHud.SetActive(true);
        _collisionHudHideTime = Time.time + HitHudDuration;
        ShakeCamera(HitShakeDuration);

        if (Health <= 0)
        {
            Crash(hard, chunkLevel);
        }
    }

    private void Crash(bool hard, int chunkLevel)
    {
        OnCrashSpeed = SpeedRaw * CurrentNitroValue;
        Crashed = true;
        Loosed = true;
        HardCrashChunk = hard ? chunkLevel : 0;
        Game.Instance.LooseByHardCrash = hard;

        StopAllItems();

        Game.StatsData.PlayerCrashed++;
        Messaging.Stats.Fire(EventStatChange.PlayerCrashed);
        if (_bossFightRunning)
        {
            Game.StatsData.Busted++;
            Game.StatsData.BossFightLoose++;
            Messaging.Stats.Fire(EventStatChange.Busted);
        }
        Game.SaveUtility.SaveToDisk(false);

        // Shakes until the game over ends it.
        CameraController.Instance.ShakerComponent.StartShake();
        _shakeEndTime = 0f;

        Messaging.Game.Fire(EventGame.PlayerCrashed);
    }

    /// <summary>
    /// The helicopter was hit by the jumping car.
    /// </summary>
    public void ShowHelicopterCrashEffect()
    {
        ShakeCamera(1f);
    }

    #endregion

    #region Boss fight and end of run

    private void OnBossFightStarted()
    {
        _bossFightRunning = true;
        LastBossFightPassed = false;
    }

    private void OnBossFightFinished()
    {
        // Several parts fire the finish of one fight; only the first counts, and a crash loses it.
        if (!_bossFightRunning)
            return;
        _bossFightRunning = false;

        if (Crashed)
            return;

        LastBossFightPassed = true;
        Game.StatsData.BossFightPassed++;
        Messaging.Stats.Fire(EventStatChange.BossFightPassed);
        switch (Game.Instance.BossFightType)
        {
            case BossfightType.BackPolice:
                Game.StatsData.BossFightPassedBackPolice++;
                Messaging.Stats.Fire(EventStatChange.BossFightPassedBackPolice);
                break;
            case BossfightType.FrontPolice:
                Game.StatsData.BossFightPassedFrontPolice++;
                Messaging.Stats.Fire(EventStatChange.BossFightPassedFrontPolice);
                break;
            case BossfightType.Helicopter:
                Game.StatsData.BossFightPassedHelicopter++;
                Messaging.Stats.Fire(EventStatChange.BossFightPassedHelicopter);
                break;
        }
        Game.SaveUtility.SaveToDisk(false);
    }

    /// <summary>
    /// A continue after a crash: full health, the speed lowered by SpeedPenaltyOnContinue, back on
    /// the centre of the track.
    /// </summary>
    public void OnContinueReset()
    {
        Crashed = false;
        Loosed = false;
        _bossFightRunning = false;
        _distanceWithoutHit = 0f;
        _jumpTimer = -1f;

        Health = _maxHealth;
        HealthUI.OnPlayerHealthChange();

        TuningParameters parameters = Game.Settings.PlayerCarParameters;
        SpeedRaw = Mathf.Max(parameters.SpeedRangeA.x, SpeedRaw - Game.Settings.SpeedPenaltyOnContinue);
        CurrentNitroValue = 1f;

        Position = new Vector3(Position.x, 0f, Position.z);
        ChangeToTrack(_currentTrack);

        CameraController.Instance.ShakerComponent.EndShake();
    }

    /// <summary>
    /// The online race is over: the car keeps rolling but takes no more input, hits or pickups.
    /// </summary>
    public void OnNetGameOver()
    {
        _netGameOver = true;
        StopAllItems();
    }

    #endregion
}

/*
 * Drives a chasing police car that trails the player along the lanes during the back-police boss
 * fight. GetLeftBehind(true) runs GetBehindCo, which waits for room behind the player, places the
 * car there and eases it in to FollowDistance. While it follows, UpdateHitTimer starts a forward
 * lunge (HitPlayerCoForward), and HitPlayerCoBackward then brings it back to the follow gap.
 * Player nitro pushes it back, and a FollowDuration timeout or a crash ends the chase and hides
 * the object. The coroutines and Update share the _transition* fields and _movementState: Update
 * moves z itself only in Normal and LeftBehind, and in the other states the coroutines write z.
 */
using UnityEngine;

using System.Collections;

using System.Linq;
using System;

public class Police : MovableMono {
    /// <summary>
    /// Set by the first instance's Awake; any later instance destroys its own GameObject.
    /// </summary>
    public static Police Instance;

    public Animation CarAnimation;

    private Transform _transform;
    private Collider _collider;
    public Collider Collider;
    private CrashDetection _crashDetection;
    private float _transitionSpeed;

    /// <summary>
    /// Tracks the player's final speed, so in Normal state the car keeps pace and only the
    /// coroutines change the gap.
    /// </summary>
    public override float Speed {
        get { return Player.Instance.FinalSpeed * _speedMultiplier; }
    }
    public float TrackSpeedMultiplier {
        get { return Game.Settings.PoliceSettings.TrackSpeedMultiplier; }
    }
    /// <summary>
    /// Seconds per lane crossed: the player's lane-change duration scaled by the police multiplier.
    /// Update multiplies it by the number of lanes changed.
    /// </summary>
    public float TrackChangeSpeed {
        get { return Player.Instance.TrackChangeDuration * TrackSpeedMultiplier; }
    }
    public float TurnAnimationSpeed {
        get { return Player.Instance.TurnAnimationSpeed; }
    }

    public bool Motori {
        get { return Player.Instance.Motori; }
    }

    /// <summary>
    /// Deactivating the GameObject also stops Update and any running coroutines on it, so hiding
    /// the car ends whatever it was doing.
    /// </summary>
    bool Enabled {
        get { return gameObject.activeInHierarchy; }
        set { gameObject.SetActive(value); }
    }

    public float GetBehindDuration {
        get { return Game.Settings.PoliceSettings.GetBehindDuration; }
    }
    public float LeftBehindDuration {
        get { return Game.Settings.PoliceSettings.LeftBehindDuration; }
    }
    public float LeftBehindDistance {
        get { return Game.Settings.PoliceSettings.LeftBehindDistance; }
    }
    public float HitDistance {
        get { return Game.Settings.PoliceSettings.HitDistance; }
    }
    public float HitReactionChance {
        get { return _currentPoliceVariationSetting.HitReactionChance; }
    }
    public float HitDuration {
        get { return _currentPoliceVariationSetting.HitDuration; }
    }
    public float FollowDistance {
        get { return Game.Settings.PoliceSettings.FollowDistance; }
    }
    public int HitDamage {
        get { return _currentPoliceVariationSetting.DamageAmount; }
    }

    /// <summary>
    /// True from the start of an approach until the car is left behind or crashes.
    /// </summary>
    public bool Active { get { return InTransitionToFollow || FollowingPlayer; } }

    public bool FollowingPlayer {
        get { return _followingPlayer; }
        private set { _followingPlayer = value; }
    }

    public PoliceVariationSetting[] PoliceVariations {
        get { return Game.Settings.PoliceSettings.PoliceVariations; }
        set { Game.Settings.PoliceSettings.PoliceVariations = value; }
    }

    int PoliceLevel {
        get { return Game.Instance.PoliceLevel; }
    }

    /// <summary>
    /// Applied in both Speed and Update, so any value other than 1 affects the car twice in Normal
    /// state.
    /// </summary>
    private float _speedMultiplier = 1f;
    private int _currentTrack;
    private int _previousTrack;
    private float _targetX;
    private float _trackChangeTimer;

    public AnimationCurve AccelerationCurve;

    public AnimationCurve HitCurve;
    public AnimationCurve HitSlowMotionCurve;

    public BossFightPolice BossFightPolice;
    public HelicopterBossFight HelicopterBossFight;

    private MovementState _movementState;
    private float _transitionStartDistance;
    private float _transitionEndDistance;
    private float _transitionDuration;
    private float _transitionZ;
    private float _transitionOldZ;
    /// <summary>
    /// -1 means not following. Both the follow timeout and the time left before a hit read this
    /// start time.
    /// </summary>
    private float _followStartTime = -1;

    public bool InTransitionToFollow;
    bool _followingPlayer;
    private PoliceVariationSetting _currentPoliceVariationSetting;

    public Transform ModelsRoot;
    GameObject[] _variationModels;

    bool _playerInPoliceModel;

    private float _lastPoliceTime = -1f;

    public AnimationCurve JumpCurve;
    private bool _jumpCameraShaked;

    /// <summary>
    /// Always reset to "jump_1" before use, so this clip is the one Update scrubs.
    /// </summary>
    string _jumpAnimationName = "jump_1";

    private float _jumpStartTime;
    public float JumpHeightNormal = 6f;
    public float JumpDurationNormal = 2f;


    /// <summary>
    /// Caches the transform and collider and routes crash-detector hits to OnCollision. The
    /// singleton check comes first so a duplicate marks itself for destruction.
    /// </summary>
    private void Awake() {
        _transform = transform;
        Collider = GetComponent<Collider>();
        if (Instance == null) {
            Instance = this;
            Singleton<Police>.Instance = this;
        } else {
            Destroy(gameObject);
        }

        _crashDetection = GetComponent<CrashDetection>();
        _crashDetection.Collision += this.OnCollision;
    }

    /// <summary>
    /// Starts the car five left-behind distances back, e.g. LeftBehindDistance 10 puts it 50 units
    /// behind. It collects the variation models, ensures a variation exists, subscribes to game
    /// events and starts hidden until GetLeftBehind activates it.
    /// </summary>
    private void Start() {
        _crashDetection.OtherColliders.Add(BossFightPolice.Collider);
        CarAnimation["turn_right_2"].speed = TurnAnimationSpeed;
        CarAnimation["turn_left_2"].speed = TurnAnimationSpeed;

        _transform.position = Player.Instance.Position - Vector3.forward * LeftBehindDistance * 5;

        _variationModels = new GameObject[ModelsRoot.childCount];
        for (int i = 0; i < ModelsRoot.childCount; i++) {
            _variationModels[i] = ModelsRoot.GetChild(i).gameObject;
        }
        // Sorting by name keeps the model order independent of hierarchy order.
        _variationModels = _variationModels.OrderBy(go => go.name).ToArray();

        // UpdatePoliceVariation indexes Length - 1, which would be -1 on an empty array, so one
        // default entry is added.
        if (PoliceVariations.Length == 0) {
            PoliceVariations = new PoliceVariationSetting[] { new PoliceVariationSetting() };
        }
        UpdatePoliceVariation();

        Messaging.Game.Register(EventGame.BossFightFinished, OnBossFightFinished);
        Messaging.Game.Register(EventGame.PlayerCrashed, OnPlayerCrashed);
        Messaging.Game.Register<bool>(EventGame.PoliceTransform, OnPlayerTransformedToPolice);

        FollowingPlayer = false;
        Enabled = false;
    }

    private void OnPlayerTransformedToPolice(bool started) {

    }

    /// <summary>
    /// Acts only while the car is shown in a back-police fight. It ends the fight, stops the siren
    /// loop and crashes the car with a fixed backward push instead of one from a collider.
    /// </summary>
    void OnPlayerCrashed() {
        if (!Enabled || Game.Instance.BossFightType != BossfightType.BackPolice) return;
        Messaging.Game.Fire(EventGame.BossFightFinished);
        AudioManager.Instance.FXPlayer.Stop(AudioDataBase.Instance.GetClipName(AudioTypeName.BackPolice));
        OnCrashed(Vector3.back * 2f);
    }

    void OnBossFightFinished() {
    }

    public void StartFrontPoliceBossFight() {
        BossFightPolice.StartBossFightEvent();
    }

    /// <summary>
    /// Refreshes the variation for the current police level before the chase. A car that is already
    /// following is not restarted.
    /// </summary>
    public void StartBackPoliceBossFight() {
        UpdatePoliceVariation();
        if (!FollowingPlayer) {
            GetLeftBehind(true);
        }
    }

    private Vector3 _moveVector;

    private void Update() {

        if (Game.Instance.Paused)
            return;

        // oldPos is kept for the crash sweep and RealSpeed. y is zeroed each frame and re-added
        // only while jumping.
        Vector3 oldPos = _transform.position;
        Vector3 newPos = oldPos;
        newPos.y = 0;

        // Advances over the whole window of the change, N lanes * TrackChangeSpeed, so a
        // multi-lane change ends on its lane. Lerping from the current x each frame makes it ease
        // out instead of moving linearly.
        if (_trackChangeTimer < Mathf.Abs(_previousTrack - _currentTrack) * TrackChangeSpeed) {
            _trackChangeTimer += Time.deltaTime;
            // Scales by the lane distance, e.g. from lane 1 to lane 3 with TrackChangeSpeed 0.2
            // gives 0.4, so the blend factor reaches 1 as the timer stops.
            float animationDuration = (Mathf.Abs(_previousTrack - _currentTrack)) * TrackChangeSpeed;
            newPos.x = Mathf.Lerp(newPos.x, _targetX, _trackChangeTimer / animationDuration);
        }
        // In the coroutine-driven states z was already written by a coroutine, so oldPos.z takes
        // the z from before that write. The displacement below then still covers this frame's
        // motion.
        switch (_movementState) {
            case MovementState.Normal:
                newPos.z += Speed * _speedMultiplier * Time.deltaTime;
                break;
            case MovementState.GetBehind:
            case MovementState.NitroLeftBehind:
            case MovementState.HitForward:
            case MovementState.HitBackward:
                oldPos.z = _transitionOldZ;
                break;
            case MovementState.LeftBehind:
                newPos.z += _transitionSpeed * _speedMultiplier * Time.deltaTime;
                break;
        }

        // The clip's speed is 0, so its normalizedTime is scrubbed to match the jump progress t in
        // 0..1. The height comes from JumpCurve scaled by JumpHeight.
        if (Jumping) {
            if (_jumpTimer >= JumpDuration) {
                OnJumpEnd();
            } else {
                _jumpTimer += Time.deltaTime;
                float t = Mathf.InverseLerp(0f, JumpDuration, _jumpTimer);
                newPos.y = JumpCurve.Evaluate(t) * JumpHeight;
                JumpAnimation.normalizedTime = t;
            }

        }
        _transform.position = newPos;

        // Crash sweeps run only while the car is level with the player or lunging, not during
        // approach, fall-back or the nitro push.
        if (_movementState == MovementState.Normal || _movementState == MovementState.HitForward || _movementState == MovementState.HitBackward)
            _crashDetection.CheckForCrash(newPos - oldPos, true);

        CheckForFollowDuration();

        // Actual speed from this frame's movement, e.g. 0.5 units in 0.02 s gives 25.
        RealSpeed = Vector3.Distance(newPos, oldPos) / Time.deltaTime;

        UpdateHitTimer();
    }

    AnimationState JumpAnimation {
        get { return CarAnimation[_jumpAnimationName]; }
    }

    public float JumpHeight {
        get; set;
    }

    public float JumpDuration {
        get; set;
    }

    /// <summary>
    /// -1 marks no jump; any value of 0 or more counts as jumping.
    /// </summary>
    float _jumpTimer = -1f;
    public bool Jumping {
        get { return _jumpTimer >= 0; }
    }

    float JumpProgress {
        get { return _jumpTimer / JumpDuration; }
    }

    /// <summary>
    /// A platform hit while already jumping is ignored. The clip is frozen at speed 0 with full
    /// weight so Update can drive it frame by frame.
    /// </summary>
    void OnJumpStart() {
        if (_jumpTimer >= 0)
            return;

        _jumpAnimationName = "jump_" + UnityEngine.Random.Range(1, 3);

        _jumpAnimationName = "jump_1";
        _jumpTimer = 0f;
        _jumpStartTime = Game.realTime;

        JumpAnimation.speed = 0f;
        JumpAnimation.weight = 1f;
        JumpAnimation.enabled = true;

        JumpDuration = JumpDurationNormal;
        JumpHeight = JumpHeightNormal;
    }

    /// <summary>
    /// Resets the timer to the not-jumping sentinel and fades the clip out by dropping its weight
    /// to 0.
    /// </summary>
    void OnJumpEnd() {
        _jumpTimer = -1f;
        _jumpStartTime = float.MaxValue;
        JumpAnimation.normalizedTime = 1f;
        JumpAnimation.weight = 1f;
        JumpAnimation.weight = 0f;
    }

    /// <summary>
    /// After FollowDuration seconds of following, the car counts a takeover, ends the fight, saves
    /// and falls back. Example: start 100 and FollowDuration 20 fires at 120.1.
    /// GetLeftBehind(false) resets _followStartTime to -1, so this fires once.
    /// </summary>
    void CheckForFollowDuration() {
        if (_followStartTime >= 0f && Game.time - _followStartTime > _currentPoliceVariationSetting.FollowDuration) {
            Messaging.Stats.Fire(EventStatChange.PoliceTakeover);
            Messaging.Game.Fire(EventGame.BossFightFinished);
            Game.StatsData.PoliceTakeover++;
            Game.SaveUtility.SaveToDisk(false);
            GetLeftBehind(false);
        }
    }

    private void OnDestroy() {
        if (Instance.GetInstanceID() == GetInstanceID()) {
            Instance = null;
        }
    }


    /// <summary>
    /// Nitro matters only during a running back-police fight; outside of one it leaves the car
    /// alone.
    /// </summary>
    public void OnPlayerNitro() {
        if (!Game.Instance.BossFightRunning || Game.Instance.BossFightType != BossfightType.BackPolice)
            return;
        StartCoroutine(LeftBehindByNitroCo());
    }

    /// <summary>
    /// true approaches from LeftBehindDistance to FollowDistance over GetBehindDuration. false
    /// falls back from the current gap to LeftBehindDistance over LeftBehindDuration.
    /// </summary>
    public void GetLeftBehind(bool getBehind) {

        // A hidden car has nothing to fall back from, so only an approach may activate it.
        if (!Enabled && !getBehind) return;

        InTransitionToFollow = getBehind;

        FollowingPlayer = false;
        Enabled = true;

        _transitionStartDistance = getBehind ? LeftBehindDistance : Player.Instance.Position.z - _transform.position.z;
        _transitionEndDistance = getBehind ? FollowDistance : LeftBehindDistance;
        _transitionDuration = getBehind ? GetBehindDuration : LeftBehindDuration;
        _transitionZ = _transform.position.z;
        _movementState = getBehind ? MovementState.GetBehind : MovementState.LeftBehind;
        _followStartTime = -1;
        // Cancels any running hit, nitro push or earlier transition so that only one coroutine
        // moves the car.
        StopAllCoroutines();
        _transform.parent = null;
        StartCoroutine(getBehind ? GetBehindCo() : LeftBehindCo());
    }

    private IEnumerator GetBehindCo() {
        _followStartTime = -1;

        // The player's collider is removed from the crash detector's extra list.
        _crashDetection.OtherColliders.Remove(Player.Instance.Collider);
        // Clears any slow motion left over from a hit.
        Time.timeScale = 1f;

        // Wait for car full behind player
        while (!Player.Instance.HasSpaceBehind(FollowDistance + Collider.bounds.size.z)) {
            yield return null;
        }

        // Snaps the car onto the ground one left-behind distance back and straight into the
        // player's lane with no delay. It also makes the body kinematic and the collider a
        // trigger, undoing the physics set by OnCrashed.
        _transform.position = Player.Instance.Position - Vector3.forward * LeftBehindDistance;
        _transform.position = _transform.position.SetAxisValue(1, 0f);
        ChangeTrack(Player.Instance.CurrentTrack);
        _transform.rotation = Quaternion.identity;
        Collider.attachedRigidbody.isKinematic = true;
        Collider.isTrigger = true;

        Enabled = true;

        //place behind player, then get close to player, then follow
        yield return StartCoroutine(GetBehindTransitionCo());

        // A delayed lane change stopped by StopAllCoroutines can leave this flag set, and
        // DelayedChangedTrack would then ignore the request below.
        _changingTrack = false;
        ChangeToTrackNumber(Player.Instance.CurrentTrack);
        FollowingPlayer = true;

        // Starts counting toward the first hit interval.
        _hitTimer = 0f;

        _followStartTime = Game.time;
        InTransitionToFollow = false;
    }

    /// <summary>
    /// Counts time between hits while following in a back-police fight. The timer is -1 during a
    /// hit, so it counts only once HitPlayerCoBackward resets it to 0.
    /// </summary>
    private void UpdateHitTimer() {
        if (_movementState == MovementState.NitroLeftBehind) {
            return;
        }
        if (Game.Instance.BossFightType != BossfightType.BackPolice) {
            return;
        }

        if (FollowingPlayer) {
            if (_hitTimer >= 0) {
                _hitTimer += Time.deltaTime;
            }
            // Starts a hit only if the follow time left is longer than the 0.3 s wind-up and
            // HitDuration, so a lunge is never cut short by the follow timeout.
            if (_hitTimer > _currentPoliceVariationSetting.HitInterval &&
                Mathf.Clamp(_currentPoliceVariationSetting.FollowDuration + _followStartTime - Game.time, 0f, float.MaxValue) > HitDuration + 0.3f) {
                // Example: with FollowDuration 20 and start 100, at 119.5 the time left is 0.5.
                // Against HitDuration 0.5 + 0.3 no hit starts.
                StartHitPlayer();
                return;
            }
        }
    }

    /// <summary>
    /// Pauses the hit timer and sets the lunge from the current gap to HitDistance over
    /// HitDuration. It is started by name because StopCoroutine(string), used on nitro, only stops
    /// coroutines started that way.
    /// </summary>
    private void StartHitPlayer() {
        _hitTimer = -1f;
        HittingPlayer = true;
        ReactionTime = true;
        PlayerAvoidedHit = false;
        _playerAvoidedInTime = false;
        _transitionStartDistance = Player.Instance.Position.z - _transform.position.z;
        _transitionEndDistance = HitDistance;
        _transitionDuration = HitDuration;
        _transform.parent = null;
        StartCoroutine("HitPlayerCoForward");
    }

    bool _changingTrack;
    private int _trackTochangeTo;
    bool _canTurn;
    bool _checkForTurn;
    Ray ray1, ray2, ray3;

    public bool HitTime;
    public bool ReactionTime;
    public bool HittingPlayer;

    private float _hitEndTime;
    public bool PlayerAvoidedHit;
    private bool _playerAvoidedInTime;

    private IEnumerator HitPlayerCoForward() {
        AudioManager.Instance.PlayFx(AudioDataBase.Instance.GetClip(AudioTypeName.BackPoliceHitStart), false);

        // Warning sound, then a 0.3 s wind-up before the lunge moves; UpdateHitTimer reserves time
        // for this.
        yield return new WaitForSeconds(0.3f);

        yield return new WaitForEndOfFrame();
        float currentDistance = Player.Instance.Position.z - _transform.position.z;
        // t1 is where the current gap already sits on the lunge path, so a gap that changed during
        // the wind-up is not redone.
        float t1 = Mathf.InverseLerp(_transitionStartDistance, _transitionEndDistance, currentDistance);
        float t2 = t1;
        _transitionZ = _transform.position.z;
        _movementState = MovementState.HitForward;
        float startTime = Time.time;

        float startRealTime = Time.realtimeSinceStartup;

        // Fraction of the lunge during which the player can still react. Example:
        // HitReactionChance 0.2 and HitDuration 0.5 give 0.4.
        float reactionT = HitReactionChance / _transitionDuration;
        while (t2 <= 1) {
            t2 = (Time.time - startTime) / _transitionDuration + t1;
            float hitCurveValue = HitCurve.Evaluate(t2);
            {
                float reactionProgress = (Time.time - startTime) / HitReactionChance;
                // Slow motion follows HitSlowMotionCurve over the reaction time. Only values below
                // 1 are applied, so the curve can only slow time down.
                float slowMotionScale = HitSlowMotionCurve.Evaluate(reactionProgress);
                Time.timeScale = slowMotionScale < 1f ? slowMotionScale : 1f;
            }
            currentDistance = Mathf.Lerp(_transitionStartDistance, _transitionEndDistance, hitCurveValue);
            _transitionOldZ = _transform.position.z;
            _transitionZ = Player.Instance.Position.z - currentDistance;
            _transform.position = _transform.position.SetAxisValue(2, _transitionZ);

            if (t2 <= reactionT) {
                // The first avoidance seen inside the reaction window is latched into
                // _playerAvoidedInTime.
                if (!_playerAvoidedInTime && PlayerAvoidedHit) {
                    _playerAvoidedInTime = PlayerAvoidedHit;
                    if (Player.Instance.HitReactedWithSwipeUp) {
                        // On a swipe-up dodge the lunge now ends 1 unit farther back than it
                        // started. The start is then re-solved so the lerp still equals
                        // currentDistance at this curve value and the car does not jump. Example:
                        // currentDistance 4, curve 0.5, new end 9 give nexDist 10 and start -1,
                        // and Lerp(-1, 9, 0.5) is 4.
                        _transitionEndDistance = _transitionStartDistance + 1f;

                        float nexDist = (_transitionEndDistance - currentDistance) / (1 - hitCurveValue);
                        _transitionStartDistance = currentDistance - hitCurveValue * nexDist;

                        // 2 - t2 stores the lunge progress at the dodge, so _hitRemainTimer later
                        // measures progress since then.
                        _hitRemainDuration = 2f - t2;
                        _hitRemainTimer = 0f;
                        yield return new WaitForEndOfFrame();

                        playerOffsetZ = Player.Instance.Transform.position.z - _transform.position.z;
                        cameraOffsetZ = _transform.position.z - CameraController.Instance.Transform.position.z;
                        CameraController.Instance.Offset.z = -cameraOffsetZ - playerOffsetZ;
                        _hitCameraStartOffsetZ = cameraOffsetZ;

                        Time.timeScale = 1f;
                    }

                    if (_hitRemainTimer < 0f && Player.Instance.Nitro) {
                        _hitRemainDuration = 2f - t2;
                        _hitRemainTimer = 0f;
                    }
                }
            } else {
                // Past the window, dodges no longer count.
                ReactionTime = false;
            }

            if (_playerAvoidedInTime) {
                // Progress since the dodge: t2 minus the t2 recorded at the dodge.
                _hitRemainTimer = t2 - (2 - _hitRemainDuration);
                playerOffsetZ = currentDistance;
                UpdateCameraOffsetOnUpReaction();
            }

            // The final pass, with t2 at 1 or more, skips the wait so the snap below happens this
            // frame.
            if (t2 < 1) {
                yield return null;
            }
        }
        Time.timeScale = 1f;
        Vector3 currentPos = _transform.position;
        currentPos.z = Player.Instance.Position.z - _transitionEndDistance;
        _transform.position = currentPos;
        HittingPlayer = false;
        // The player takes the hit only if still within 2.1 units sideways at the lunge's end; a
        // lane change before then escapes it.
        if (Mathf.Abs(_transform.position.x - Player.Instance.Position.x) < 2.1f)
            Singleton<Player>.Instance.OnCollision(Collider);

        // Waits for the return to the follow gap, then restarts the hit interval and catches up
        // with any lane change made during the hit.
        yield return StartCoroutine("HitPlayerCoBackward");
        PlayerAvoidedHit = false;
        _hitTimer = 0f;
        if (_currentTrack != Player.Instance.CurrentTrack) {
            _changingTrack = false;
            ChangeToTrackNumber(Player.Instance.CurrentTrack);
        }
    }

    /// <summary>
    /// Returns from the current gap to FollowDistance. The return takes three times HitDuration
    /// after a swipe-up dodge and plain HitDuration otherwise. The swipe flag is consumed here.
    /// </summary>
    private IEnumerator HitPlayerCoBackward() {
        _transitionStartDistance = Player.Instance.Position.z - _transform.position.z;
        _transitionEndDistance = FollowDistance;
        _transitionDuration = _playerAvoidedInTime && Player.Instance.HitReactedWithSwipeUp ? HitDuration * 3f : HitDuration;
        Player.Instance.HitReactedWithSwipeUp = false;
        _transitionZ = _transform.position.z;
        _movementState = MovementState.HitBackward;
        float currentDistance = Player.Instance.Position.z - _transform.position.z;
        float t1 = Mathf.InverseLerp(_transitionStartDistance, _transitionEndDistance, currentDistance);
        float t2 = t1;
        _transform.position = _transform.position;
        float startTime = Time.time;

        float startHitTimer = _hitRemainTimer;

        while (t2 <= 1) {
            t2 = (Time.time - startTime) / _transitionDuration + t1;
            float hitCurveValue = AccelerationCurve.Evaluate(t2);
            currentDistance = Mathf.Lerp(_transitionStartDistance, _transitionEndDistance, hitCurveValue);
            _transitionOldZ = _transform.position.z;
            _transitionZ = Player.Instance.Position.z - currentDistance;
            _transform.position = _transform.position.SetAxisValue(2, _transitionZ);

            // The dodge timer keeps advancing only if a dodge started it; -1 means none.
            if (_hitRemainTimer >= 0f) {
                _hitRemainTimer = startHitTimer + t2;
            }
            playerOffsetZ = currentDistance;
            UpdateCameraOffsetOnUpReaction();

            if (t2 < 1) {
                yield return null;
            }
        }
        var currentPos = _transform.position;
        currentPos.z = Player.Instance.Position.z - _transitionEndDistance;
        _transform.position = currentPos;

        // Once the car is back at the follow gap, the hit's camera offset is cleared and both
        // timers are reset for the next hit.
        CameraController.Instance.ResetCameraOffset();

        _hitRemainTimer = -1f;

        _hitTimer = 0f;

        _movementState = MovementState.Normal;
        _transform.parent = null;
    }
    public AnimationCurve CameraOffsetOnSpeedBoostCurve;

    private void UpdateCameraOffsetOnUpReaction() {
    }

    /// <summary>
    /// After the slowdown, stops the siren, counts the police as passed and hides the car.
    /// </summary>
    private IEnumerator LeftBehindCo() {
        _transform.parent = null;
        yield return StartCoroutine(LeftBehindTransitionCo());
        AudioManager.Instance.FXPlayer.Stop(AudioDataBase.Instance.GetClipName(AudioTypeName.BackPolice));
        StopAllCoroutines();
        OnTakenOver();
        Enabled = false;
    }

    /// <summary>
    /// Eases the gap from start to end distance along AccelerationCurve. Player nitro halves the
    /// duration so the car arrives twice as fast. The siren loop starts once 10% of the way in.
    /// </summary>
    private IEnumerator GetBehindTransitionCo() {
        float currentDistance = Player.Instance.Position.z - _transform.position.z;
        float t1 = Mathf.InverseLerp(_transitionStartDistance, _transitionEndDistance, currentDistance);
        float t2 = t1;
        _movementState = MovementState.GetBehind;
        var pos = _transform.position;
        _transform.position = _transform.position.SetAxisValue(2, Player.Instance.Position.z - _transitionStartDistance);
        _transform.position = pos;
        float startTime = Time.time;
        bool soundPlayed = false;
        while (t2 <= 1) {
            t2 = (Time.time - startTime) / (_transitionDuration * (Player.Instance.Nitro ? 0.5f : 1f)) + t1;
            if (!soundPlayed && t2 > 0.1f) {
                soundPlayed = true;
                AudioManager.Instance.FXPlayer.Play(AudioDataBase.Instance.GetClip(AudioTypeName.BackPolice), true, false, false);
            }
            float getBehindCurveValue = AccelerationCurve.Evaluate(t2);
            currentDistance = Mathf.Lerp(_transitionStartDistance, _transitionEndDistance, getBehindCurveValue);
            _transitionOldZ = _transform.position.z;
            _transitionZ = Player.Instance.Position.z - currentDistance;

            _transform.position = _transform.position.SetAxisValue(2, _transitionZ);

            yield return null;
        }

        // Snaps to the exact follow gap, since the last frame's t2 can overshoot 1.
        Vector3 currentPos = _transform.position;
        currentPos.z = Player.Instance.Position.z - _transitionEndDistance;
        _transform.position = currentPos;

        _movementState = MovementState.Normal;
        _transform.parent = null;
    }

    /// <summary>
    /// Update moves the car at _transitionSpeed, which drops from Speed to 75% of it over the
    /// duration, so the player pulls away. Example: at speed 40 the car ends at 30, and the gap
    /// grows 10 units per second.
    /// </summary>
    private IEnumerator LeftBehindTransitionCo() {
        _transitionSpeed = Speed;

        yield return new WaitForEndOfFrame();

        _movementState = MovementState.LeftBehind;
        float startTime = Game.time;
        float t = 0;
        while (t <= 1) {
            // t runs slightly past 1 on the last pass; Lerp clamps it, so the speed settles at
            // 75%.
            t = (Game.time - startTime) / (_transitionDuration * (Player.Instance.Nitro ? 0.5f : 1f));
            _transitionSpeed = Mathf.Lerp(Speed, Speed * 0.75f, t);
            yield return null;
        }
        _movementState = MovementState.Normal;
        _transform.parent = null;
    }

    public float LeftByNitroOffset {
        get { return CameraController.Instance.DistanceOnBossFightNitro; }
    }

    public float LeftByNitroDuration {
        get { return CameraController.Instance.BossFightNitroTransitionDuration; }
    }
    public AnimationCurve LeftByNitroCurve {
        get { return CameraController.Instance.OnBossFightNitroCurve; }
    }

    public GameObject NitroEffect;

    /// <summary>
    /// Waits until the end of the frame, then stops both hit coroutines by name and clears the hit
    /// flags. _hitTimer is -1 until the nitro push resets it.
    /// </summary>
    private IEnumerator StopOtheMovesCo() {
        yield return new WaitForEndOfFrame();

        StopCoroutine("HitPlayerCoForward");
        StopCoroutine("HitPlayerCoBackward");

        _hitTimer = -1f;
        HittingPlayer = false;
        ReactionTime = false;
    }

    private IEnumerator LeftBehindByNitroCo() {

        // Waits a frame end so StopOtheMovesCo can stop the hit coroutines after they have run
        // this frame, and waits for it, so a hit's slow motion of that frame is undone below.
        yield return new WaitForEndOfFrame();

        yield return StartCoroutine(StopOtheMovesCo());

        // Clears slow motion that the stopped hit may have left.
        Time.timeScale = 1.0f;

        _movementState = MovementState.NitroLeftBehind;
        float transitionStartDistance = Player.Instance.Position.z - _transform.position.z;
        // The push aims for the follow gap plus the camera's nitro distance, over the camera's
        // nitro transition time.
        float transitionEndDistance = FollowDistance + LeftByNitroOffset;
        float transitionDuration = LeftByNitroDuration;
        float transitionZ = _transform.position.z;
        float currentDistance = Player.Instance.Position.z - _transform.position.z;
        float t1 = Mathf.InverseLerp(transitionStartDistance, transitionEndDistance, currentDistance);
        float t2 = t1;
        _transform.position = _transform.position;
        float startTime = Time.time;

        while (t2 <= 1) {
            t2 = (Time.time - startTime) / transitionDuration + t1;
            // Past halfway the lerp starts from FollowDistance, so a curve value of 0 there maps
            // to the normal follow gap instead of the gap where nitro began.
            if (t2 > 0.5f) {
                transitionStartDistance = FollowDistance;
            }
            float getBehindCurveValue = LeftByNitroCurve.Evaluate(t2);
            currentDistance = Mathf.Lerp(transitionStartDistance, transitionEndDistance, getBehindCurveValue);
            _transitionOldZ = _transform.position.z;
            transitionZ = Player.Instance.Position.z - currentDistance;
            base.transform.position = _transform.position.SetAxisValue(2, transitionZ);
            playerOffsetZ = currentDistance;

            // The nitro effect shows once 10% of the push has elapsed.
            NitroEffect.SetActive(t2 > 0.1f);

            if (t2 < 1) {
                yield return null;
            }
        }
        // Places the car at transitionStartDistance, which is FollowDistance once t2 has passed
        // 0.5, and restarts the hit interval.
        _transform.position = _transform.position.SetAxisValue(2, Player.Instance.Position.z - transitionStartDistance);
        _hitTimer = 0f;

        _movementState = MovementState.Normal;
        // Keeps the effect on until the player's nitro ends.
        while (Player.Instance.Nitro) {
            yield return new WaitForEndOfFrame();
        }
        NitroEffect.SetActive(false);
    }

    /// <summary>
    /// Counts one police car passed and marks it as no longer following; both fall-back and crash
    /// end here.
    /// </summary>
    private void OnTakenOver() {
        Game.Instance.PoliceCount++;
        _followStartTime = -1f;
        FollowingPlayer = false;
    }

    public void UpdatePoliceVariation() {
        // Clamps the police level to the last variation, e.g. level 5 with 3 variations uses index
        // 2.
        int policeVariationNumber = PoliceLevel > PoliceVariations.Length - 1 ? PoliceVariations.Length - 1 : PoliceLevel;
        _currentPoliceVariationSetting = PoliceVariations[policeVariationNumber];
    }

    /// <summary>
    /// Relative to the current lane; ChangeTrack clamps the result to the valid range.
    /// </summary>
    public void ChangeTrackByDirection(int dir) {
        StartCoroutine(DelayedChangedTrack(_currentTrack + dir, GetDelay()));
    }

    /// <summary>
    /// Lane changes lag only while the car is level with the player or lunging, and not during the
    /// other transitions. During a hit the lag grows by the variation's multiplier, e.g. Delay 0.1
    /// × 3 = 0.3 s.
    /// </summary>
    private float GetDelay() {
        float delay = 0;
        if (_movementState == MovementState.Normal || _movementState == MovementState.HitForward || _movementState == MovementState.HitBackward) {
            delay = Delay * (HittingPlayer ? _currentPoliceVariationSetting.DelayMultiplierOnHit : 1f);
        }
        return delay;
    }

    public void ChangeToTrackNumber(int trackNumber) {
        if (!Enabled)
            return;

        StartCoroutine(DelayedChangedTrack(trackNumber, GetDelay()));
    }

    public float Delay {
        get; set;
    }

    /// <summary>
    /// Clamps to lanes 1..TrackCount and ignores a no-op. It plays the turn clip for the direction,
    /// swapped when Motori is set. It records the previous and new lane so Update eases x toward
    /// the new lane's x over the lane count × TrackChangeSpeed.
    /// </summary>
    public void ChangeTrack(int trackNumber) {
        int trackToChange = Mathf.Clamp(trackNumber, 1, Game.TrackCount);
        int newTrackDif = trackToChange - _currentTrack;
        if (newTrackDif == 0)
            return;

        if (newTrackDif > 0)
            if (Motori) {
                CarAnimation.Play("turn_left_2");
            } else {
                CarAnimation.Play("turn_right_2");
            }
        else {
            if (Motori) {
                CarAnimation.Play("turn_right_2");
            } else {
                CarAnimation.Play("turn_left_2");
            }
        }


        _previousTrack = _currentTrack;
        _currentTrack = trackToChange;

        _targetX = GetXFromTrackNumber(_currentTrack);
        _trackChangeTimer = 0f;
    }

    /// <summary>
    /// Coalesces requests: while one waits, later calls only replace its target, so the last
    /// request wins. Example: lane 2 and then lane 3 within the delay moves the car to lane 3.
    /// </summary>
    private IEnumerator DelayedChangedTrack(int trackNumber, float time) {
        if (_changingTrack) {
            _trackTochangeTo = trackNumber;
            yield break;
        }
        _changingTrack = true;
        _trackTochangeTo = trackNumber;
        yield return new WaitForSeconds(time);
        ChangeTrack(_trackTochangeTo);
        _changingTrack = false;
    }

    /// <summary>
    /// Probe length grows with speed, e.g. Speed 40, deltaTime 0.02 and TrackChangeSpeed 0.2 give 8
    /// units.
    /// </summary>
    float rayLength { get { return Speed * Time.deltaTime * TrackChangeSpeed * 50f; } }

    /// <summary>
    /// Probes the neighbouring lane in dir with a forward and a backward ray that start 20 units
    /// behind the collider. The lane counts as free when neither ray hits. The callback receives
    /// the unused check time, which is 0 after a timeout.
    /// </summary>
    private IEnumerator CheckSideAndTurn(int dir, float checkDuration, Action<float> onCanTurn) {
        float timer = 0f;
        _canTurn = false;
        while (timer < checkDuration && !_canTurn) {
            timer += Time.deltaTime;
            Vector3 start = new Vector3(_transform.position.x + Game.TrackWidth * dir, Collider.bounds.center.y, Collider.bounds.min.z - 20f);
            Vector3 end = start + Vector3.forward * rayLength;
            ray1 = new Ray(start, Vector3.forward);
            ray2 = new Ray(end, Vector3.back);
            _canTurn = !Physics.Raycast(ray1, rayLength) && !Physics.Raycast(ray2, rayLength);

            if (_canTurn)
                break;

            yield return new WaitForSeconds(Time.deltaTime);
        }
        onCanTurn(Mathf.Max(0f, checkDuration - timer));
    }

    public float GetXFromTrackNumber(int trackNumber) {
        return Player.Instance.GetXFromTrackNumber(trackNumber);
    }

    /// <summary>
    /// Adds or removes a collider in the crash detector's extra list.
    /// </summary>
    public void AddRemoveBlockCollider(Collider blockCollider, bool add) {
        if (add) {
            _crashDetection.OtherColliders.Add(blockCollider);
        } else {
            _crashDetection.OtherColliders.Remove(blockCollider);
        }
    }

    /// <summary>
    /// Jump platforms start a jump and jump-swipe triggers are ignored. Any other hit turns the
    /// object solid on the default layer, tells its parent it crashed and crashes this car.
    /// </summary>
    private void OnCollision(Collider col) {
        if (col.CompareTag(TagNames.JumpPlatform.ToString())) {
            OnJumpStart();
            return;
        }

        if (col.CompareTag(TagNames.JumpSwipe.ToString())) {
            return;
        }

        col.gameObject.layer = 0;
        col.isTrigger = false;
        var container = col.gameObject.transform.parent;
        if (container) {
            container.SendMessage("OnCrash", SendMessageOptions.DontRequireReceiver);
        }

        // Points from this car toward the obstacle, with x tripled before normalizing to favour
        // sideways pushes, e.g. (1, 0, 2) becomes (3, 0, 2). OnCrashed pushes along the negative,
        // away from the obstacle.
        Vector3 forceVector = col.bounds.center - Collider.bounds.center;
        forceVector.x *= 3;
        forceVector.Normalize();
        OnCrashed(forceVector);
    }

    /// <summary>
    /// Records the crash stat and saves. It hands the body to physics with a speed-scaled impulse,
    /// then stops every coroutine, hides the car and counts it as passed.
    /// </summary>
    void OnCrashed(Vector3 forceVector) {
        Time.timeScale = 1f;

        Messaging.Stats.Fire(EventStatChange.PoliceMadeToCrash);
        Game.StatsData.PoliceMadeToCrash++;
        Game.SaveUtility.SaveToDisk(false);
        Collider.attachedRigidbody.isKinematic = false;
        Collider.isTrigger = false;
        Collider.attachedRigidbody.constraints = RigidbodyConstraints.None;
        Collider.attachedRigidbody.SetDensity(5f);

        Collider.attachedRigidbody.AddForceAtPosition(-forceVector * Speed * 5f, Collider.bounds.center, ForceMode.Impulse);
        StopAllCoroutines();
        Enabled = false;
        OnTakenOver();
    }

    private void OnDrawGizmos1() {
        Vector3 start = new Vector3(transform.position.x + 1.5f, GetComponent<Collider>().bounds.center.y, GetComponent<Collider>().bounds.min.z - 10f);
        Vector3 end = start + Vector3.forward * rayLength;
        Gizmos.color = Color.green;
        Gizmos.DrawLine(start, end);
        Gizmos.color = Color.blue;
        Gizmos.DrawLine(end, start);
    }

    public float CameraZOffsetOnSpeedBoost = -16f;
    /// <summary>
    /// -1 means no dodge timing is running.
    /// </summary>
    private float _hitRemainTimer = -1f;

    /// <summary>
    /// Update moves z itself only in Normal and LeftBehind; the other states are positioned by
    /// coroutines.
    /// </summary>
    private enum MovementState {
        Normal,
        GetBehind,
        LeftBehind,
        NitroLeftBehind,
        HitForward,
        HitBackward,
    }
    private float _hitRemainDuration;
    public float DelayMultiplierOnHit = 3f;
    private float _hitCameraStartOffsetZ;
    private float cameraOffsetZ;
    private float playerOffsetZ;
    /// <summary>
    /// -1 pauses the hit interval count; 0 restarts it.
    /// </summary>
    private float _hitTimer = -1f;
    public float RealSpeed;
}

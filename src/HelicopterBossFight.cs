/*
 * Runs a helicopter boss that travels alongside the player through three movement states.
 * StartBossFightEvent resets the fight and enters GetFront, where a curve carries the helicopter
 * from behind the player to a spot in front. Normal then weaves it between x = -3 and 3, dropping
 * blocks on the track lines, and after a random number of blocks it drops a platform and shadows
 * it. Depart flies it off sideways and ends the fight. Each frame, Update passes the current
 * position to the active state method, which writes _nextPos, and Update applies it once. Jump and
 * crash messages switch the state to Depart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HelicopterBossFight : MovableMono
{
    private enum MovementState
    {
        GetFront,
        Normal,
        Depart
    }

    #region Editor Data

    private Transform _transform;

    public AnimationCurve GetInFrontCurve;

    public GameObject SmokeParticle;
    public Animation Animation;

    private const string AnimLeft = "helicopter_to_left";
    private const string AnimRight = "helicopter_to_right";
    private const string AnimEnter = "helicopter_enter";
    private const string AnimTurn = "helicopter_turn";
    #endregion

    #region Private Data

    #region Move and Track Data

    private int _currentTrack;
    private float _targetX;
    private float _trackChangeTimer;
    /// <summary>
    /// Colliders of every block and platform spawned in this fight; entries are never removed, so
    /// FinishBossFight skips the ones already destroyed.
    /// </summary>
    private List<Collider> _droppedBlocks;
    private float _onTrackTimer;
    private int _blockDropCounter;
    private float _blockDropTimer;
    private float _platformDropTimer;
    public float PlatformDropDistance;
    private int _platformTrackNumber;
    private bool _fixedOnPlatformTrack;
    private GameObject _platformObject;

    private float _platformZPos;

    private bool _platformOnWay;

    private Vector3 _nextPos;
    #endregion

    #region Steer zig zag

    private float _targetSteer;
    private bool _onLine;
    private float _currentLine;

    #endregion
    #region Prefabs

    public GameObject PlatfromPrefab;
    public GameObject BlockPrefab;
    #endregion

    public bool Running;
    /// <summary>
    /// GetFront runs once per fight, Normal holds the weaving and dropping, and Depart ends in
    /// OnBossFightEnd.
    /// </summary>
    private MovementState _movementState = MovementState.Normal;

    #endregion

    #region Editable Values

    public float StartDistanceInBehind = 5f;
    public float DistanceToPlayerInFront = 6f;
    /// <summary>
    /// Measured gap in front of the player, taken when GetFront finishes; Normal closes up to it
    /// with ZSteerForwardSpeed.
    /// </summary>
    private float _distanceToPlayerInFront = 6f;

    public float DistanceToPlayerOnPlatform = 6f;
    public float HeightOnPlatform = 4f;

    public float GetInFrontSpeedMultiplier = 2f;
    public float GetInFrontDuration = 4f;

    private float _getFrontTimer;
    public float TrackSpeedMultiplier = 1f;

    public float TrackChangeDuration = 1f;

    public float TrackChangeInterval = 2f;

    public IntRange BlockDropCountRange = new IntRange { Min = 2, Max = 4 };
    /// <summary>
    /// Blocks to drop before a platform, rerolled by StartBossFightEvent.
    /// </summary>
    private int _blockDropCount = 8;

    public float BlockDropInterval = 2.5f;
    public float PlatformDropInterval = 2.5f;

    public float ChangeToPlatformTrackDistance = 5f;
    public float BackToNormalStateDistance = 5f;

    private Transform _platfromTransform;
    private float _thisDistanceOnPlatformDrop;
    private float _playerDistanceOnPlatformDrop;

    public float DepartDistance = 5f;
    public float DepartSpeed = 5f;

    public float SteerSpeed = 5f;

    public float ZSteerSpeed = 3f;
    public float ZSteerForwardSpeed = 3f;

    public float BlockDropChance = 0.5f;

    public float TurnAnimationSpeed = 0.7f;

    public float DistanceOnPlatform = 5f;

    public float DepartDelay = 2f;
    public float ImpactDelay = 2f;

    #endregion

    /// <summary>
    /// Caches the transform lazily, although Awake already fills _transform.
    /// </summary>
    private Transform Transform
    {
        get
        {
            if (_transform != null)
                return _transform;

            _transform = transform;
            return _transform;
        }
    }

    /// <summary>
    /// Returns the player's current speed, so the helicopter keeps pace with the player in Normal
    /// and Depart.
    /// </summary>
    public override float Speed
    {
        get
        {
            return Player.Instance.FinalSpeed;
        }
    }

    private void Awake()
    {
        _transform = transform;
        Singleton<HelicopterBossFight>.Instance = this;
        Messaging.Game.Register(EventGame.PlayerJumped, OnPlayerJump);
    }

    private void Start()
    {
        // Zeroes axis 1 of the position before the fight starts.
        Transform.position = Transform.position.SetAxisValue(1, 0);
        Animation[AnimLeft].speed = TurnAnimationSpeed;
        Animation[AnimRight].speed = TurnAnimationSpeed;
        Messaging.Game.Register(EventGame.PlayerCrashed, OnPlayerCrashed);
    }

    /// <summary>
    /// Setting _gotHitted skips the delayed impact effect, so a crash sends the helicopter straight
    /// into its departure.
    /// </summary>
    private void OnPlayerCrashed()
    {
        if (Running)
        {
            _gotHitted = true;
            _movementState = MovementState.Depart;
            _departStartTime = Game.time;
        }
    }

    /// <summary>
    /// Removes the jump and crash handlers registered in Awake and Start.
    /// </summary>
    private void OnDestroy()
    {
        Messaging.Game.UnRegister(EventGame.BossFightFinished, OnBossFightEnd);
        Messaging.Game.UnRegister(EventGame.PlayerJumped, OnPlayerJump);
        Messaging.Game.UnRegister(EventGame.PlayerCrashed, OnPlayerCrashed);
    }

    /// <summary>
    /// Resets all per-fight state and must run before Update can do anything useful. The helicopter
    /// starts StartDistanceInBehind behind the player at x = 0, on track 2. With the default range,
    /// the block count is 2, 3 or 4.
    /// </summary>
    public void StartBossFightEvent()
    {
        SmokeParticle.SetActive(false);

        CameraController.Instance.SetCameraMode(true, 1f, CameraController.Instance.CamereTransitionDurationToNormal);

        _platformMissCount = 0;
        Running = true;
        _droppedBlocks = new List<Collider>();
        _blockDropCount = UnityEngine.Random.Range(BlockDropCountRange.Min, BlockDropCountRange.Max + 1); //Range is exclusive at the second range -_-
        // The first Normal weave heads toward +3, since GetFront leaves the helicopter at x = -3.
        _targetSteer = 3f;
        _platformOnWay = false;
        _fixedOnPlatformTrack = false;
        _blockDropCounter = 0;
        _movementState = MovementState.GetFront;
        _getFrontTimer = 0f;
        Transform.position = new Vector3(0, 0, Player.Instance.Position.z - StartDistanceInBehind);
        _targetX = 3f;
        _currentTrack = 2;
        gameObject.SetActive(true);
        AudioManager.Instance.FXPlayer.Play(SingletonScriptable<AudioDataBase>.Instance.GetClip(AudioTypeName.Helicopter), true, false, false);
    }

    private void Update()
    {
        // While paused, no state advances and no timer grows.
        if (SingletonMono<Game>.Instance.Paused)
            return;

        Vector3 pos = _transform.position;
        _nextPos = pos;

        switch (_movementState)
        {
            case MovementState.GetFront:
                GetInFrontUpdate(pos);
                break;
            case MovementState.Normal:
                NormalStateUpdate(pos);
                break;
            case MovementState.Depart:
                DepartStateUpdate(pos);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        _transform.position = _nextPos;
    }

    /// <summary>
    /// Turns the elapsed time into 0..1 over GetInFrontDuration and shapes it with the curve. The
    /// result drives position, the enter clip and speed together.
    /// </summary>
    private void GetInFrontUpdate(Vector3 oldPos)
    {
        Vector3 next = oldPos;

        _getFrontTimer += Time.deltaTime;

        float evaluate = GetInFrontCurve.Evaluate(Mathf.InverseLerp(0f,GetInFrontDuration,_getFrontTimer));

        // With the defaults 5 and 6, evaluate 0 puts the helicopter 5 behind the player, and
        // evaluate 0.5 puts it 0.5 in front.
        float distance = Mathf.Lerp(-StartDistanceInBehind, DistanceToPlayerInFront, evaluate);

        Animation[AnimEnter].enabled = true;
        // Speed 0 freezes the enter clip, so normalizedTime scrubs it in step with the curve.
        Animation[AnimEnter].speed = 0f;
        Animation[AnimEnter].weight = 1f;
        Animation[AnimEnter].normalizedTime = evaluate;

        // Positions in this state come from the player's z, not from Speed.
        Speed = Mathf.Lerp(Player.Instance.FinalSpeed * GetInFrontSpeedMultiplier, Player.Instance.FinalSpeed, evaluate);

        next.z = Player.Instance.Position.z + distance;
        next.x = Mathf.Lerp(0f, -3f, evaluate);

        // If the curve never reaches 0.99, the helicopter stays in GetFront.
        if (evaluate >= 0.99f)
        {
            _movementState = MovementState.Normal;

            // Transform.position still holds last frame's position here, because Update writes
            // _nextPos only after this method returns.
            _distanceToPlayerInFront = Transform.position.z - Player.Instance.Position.z;
            _onTrackTimer = 0f;
            _blockDropTimer = 0f;

            Animation[AnimEnter].speed = 1f;
            Animation[AnimEnter].weight = 1f;

            Animation[AnimTurn].speed = 0f;
            Animation[AnimTurn].normalizedTime = 0f;
        }

        _nextPos = next;
    }

    private void NormalStateUpdate(Vector3 oldPos)
    {
        _nextPos = oldPos;
        // When a platform is on the way, PlatformOnWayState overwrites this z.
        _nextPos.z = oldPos.z + Speed * Time.deltaTime;

        if (_platformOnWay)
        {
            //normal behaviour for platform drop
            if (_trackChangeTimer < TrackChangeDuration)
            {
                _trackChangeTimer += Time.deltaTime;
                // The lerp starts from the current x each frame, so x closes in faster than
                // linearly and lands on _targetX when the timer reaches TrackChangeDuration.
                _nextPos.x = Mathf.Lerp(_nextPos.x, _targetX, _trackChangeTimer / TrackChangeDuration);
            }
            else
            {
                // _onTrackTimer only grows here, so the random track changes below happen only
                // while a platform is on the way.
                _onTrackTimer += Time.deltaTime;
            }

            PlatformOnWayState();
        }
        else
        {
            //normally on the route
            if (Transform.position.z - Player.Instance.Position.z < _distanceToPlayerInFront)
            {
                _nextPos.z += ZSteerForwardSpeed * Time.deltaTime;
            }

            // edgeWeight is 0 at x = 0 and 1 at |x| = 3, so steering slows from SteerSpeed near the
            // centre to 0.5 at the outer lines; at |x| = 1.5 edgeWeight is 0.5 and speed is the lerp at
            // 0.25.
            float edgeWeight = Mathf.InverseLerp(3, 0, 3 - Mathf.Abs(_nextPos.x));
            float steerSpeed = Mathf.Lerp(SteerSpeed, 0.5f, edgeWeight * edgeWeight);
            // Moves toward the side given by the sign of _targetSteer.
            _nextPos.x += Mathf.Sign(_targetSteer) * steerSpeed * Time.deltaTime;

            // Passing the target on its own side flips it. For example, x moving past 3 while the
            // target is 3 sets the target to -3, so the helicopter swings between the outer lines.
            if (Mathf.Abs(_nextPos.x) > Mathf.Abs(_targetSteer) && _nextPos.x * _targetSteer > 0)
            {
                _targetSteer *= -1;
            }

            TurnAnimation();

            //tracklines are -3,0,3
            float[] lines = {
                -3, 0, 3
            };

            // _currentLine keeps the last line touched, and DropBlock uses it as the drop x.
            _onLine = false;
            foreach (float line in lines)
            {
                if (Mathf.Abs(line - _nextPos.x) < 0.1f)
                {
                    _onLine = true;
                    _currentLine = line;
                }
            }
            //block and platform drop
            CheckForBlockPlatformDrop();


        }

        if (!_fixedOnPlatformTrack)
        {
            if (_onTrackTimer > TrackChangeInterval)
            {
                _onTrackTimer = 0f;
                ChangeTrackRandomly();
            }
        }
    }

    /// <summary>
    /// Blocks drop until the counter reaches _blockDropCount, then a platform follows after
    /// PlatformDropInterval. If a platform was already missed, the helicopter departs instead.
    /// </summary>
    private void CheckForBlockPlatformDrop()
    {
        if (_blockDropCounter == _blockDropCount)
        {
            //drop platform
            if (_platformMissCount >= 1)
            {
                _departStartTime = Game.time;
                _gotHitted = true;
                // _gotHitted is true here, so the helicopter leaves without the impact effect.
                _movementState = MovementState.Depart;
            }
            else
            {
                _platformDropTimer += Time.deltaTime;

                if (_platformDropTimer > PlatformDropInterval)
                {
                    _platformDropTimer = 0f;
                    // Resetting the counter starts a new cycle of blocks after this platform.
                    _blockDropCounter = 0;
                    _blockDropTimer = 0f;

                    DropPlatform();
                }
            }
        }
        else
        {
            _blockDropTimer += Time.deltaTime;
            // The timer resets only when a drop happens, so after BlockDropInterval each frame on
            // a line gets another chance.
            if (_blockDropTimer > BlockDropInterval && _onLine && UnityEngine.Random.value < BlockDropChance)
            {
                _blockDropTimer = 0f;
                if (_blockDropCounter < _blockDropCount)
                    DropBlock();
            }
        }
    }

    private void DropPlatform()
    {
        // The int overload excludes the upper bound, giving tracks 1 to 4.
        _platformTrackNumber = UnityEngine.Random.Range(1, 5);

        _platformOnWay = true;
        _fixedOnPlatformTrack = false;

        _platformZPos = Player.Instance.Position.z + PlatformDropDistance;

        Vector3 pos = new Vector3(GetXFromTrackNumber(_platformTrackNumber), 0f, _platformZPos);
        // These two gaps at drop time are the start points that PlatformOnWayState interpolates
        // from.
        _thisDistanceOnPlatformDrop = Transform.position.z - pos.z;
        _playerDistanceOnPlatformDrop = pos.z - Player.Instance.Position.z;

        _platformObject = Instantiate(PlatfromPrefab, pos, Quaternion.identity);
        _platfromTransform = _platformObject.transform;
        Collider col = _platformObject.GetComponent<Collider>();
        Player.Instance.AddRemoveBlockCollider(col, true);
        Police.Instance.AddRemoveBlockCollider(col, true);

        // The platform joins the list so FinishBossFight can remove it.
        _droppedBlocks.Add(col);

        // Starts the first sideways move while the platform is on the way.
        ChangeTrackRandomly();
    }

    private void DropBlock()
    {
        _blockDropCounter++;

        AudioManager.Instance.FXPlayer.Play(SingletonScriptable<AudioDataBase>.Instance.GetClip(AudioTypeName.HeliDrop), false, true, false);

        // Spawns the block at the last line's x, offset by BlockZPos from the helicopter's z.
        GameObject block = Instantiate(BlockPrefab, Transform.position.SetAxisValue(0, _currentLine).SetAxisValue(2, Transform.position.z + BlockZPos), Quaternion.identity);
        Collider col = block.GetComponent<Collider>();
        Player.Instance.AddRemoveBlockCollider(col, true);
        Police.Instance.AddRemoveBlockCollider(col, true);
        _droppedBlocks.Add(col);

        StartCoroutine(DestroyBlock(col));
    }

    /// <summary>
    /// With time 0, no yield happens, so the colliders are removed and the object destroyed inside
    /// StartCoroutine itself.
    /// </summary>
    private IEnumerator DestroyBlock(Collider col, float time = 2)
    {
        if (time > 0)
            yield return new WaitForSeconds(time);

        Player.Instance.AddRemoveBlockCollider(col, false);
        Police.Instance.AddRemoveBlockCollider(col, false);
        Destroy(col.gameObject);
    }

    public float BlockZPos;
    private int _platformMissCount;

    /// <summary>
    /// Progress runs from 0 at drop time to 1 when the player reaches the platform. The
    /// helicopter's offset from the platform moves from its drop-time gap to DistanceOnPlatform.
    /// For example, if the player was 30 away and is now 15 away, the offset is halfway.
    /// </summary>
    private void PlatformOnWayState()
    {
        float playerZPos = Player.Instance.Position.z;
        _nextPos.z = _platfromTransform.position.z + Mathf.Lerp(_thisDistanceOnPlatformDrop, DistanceOnPlatform, Mathf.InverseLerp(_playerDistanceOnPlatformDrop, 0f, _platformZPos - playerZPos));
        TurnAnimation();

        // The player passed the platform without jumping; the next completed block cycle ends the
        // fight.
        if (playerZPos - _platformZPos > BackToNormalStateDistance)
        {
            _platformMissCount++;
            Player.Instance.AddRemoveBlockCollider(_platformObject.GetComponent<Collider>(), false);
            Police.Instance.AddRemoveBlockCollider(_platformObject.GetComponent<Collider>(), false);
            Destroy(_platformObject, 5f);
            _fixedOnPlatformTrack = false;
            _platformOnWay = false;
        }
        else if (!_fixedOnPlatformTrack && (_platformZPos - playerZPos) < ChangeToPlatformTrackDistance)
        {
            _fixedOnPlatformTrack = true;
            ChangeToTrack(_platformTrackNumber);
        }
    }

    /// <summary>
    /// Scrubs the frozen turn clip by x: x = 3 gives 0, x = 0 gives 0.5, and x = -3 gives 1.
    /// </summary>
    private void TurnAnimation()
    {
        Animation[AnimTurn].speed = 0f;
        Animation[AnimTurn].enabled = true;
        Animation[AnimTurn].weight = 1f;
        Animation[AnimTurn].normalizedTime = Mathf.InverseLerp(3f, -3f, _nextPos.x);
    }

    private void OnPlayerJump()
    {
        if (_fixedOnPlatformTrack)
        {
            _movementState = MovementState.Depart;
            // _gotHitted false lets DepartStateUpdate show the impact after ImpactDelay.
            _gotHitted = false;
            _departStartTime = Game.time;
        }
    }

    private void DepartStateUpdate(Vector3 oldPos)
    {
        _nextPos = oldPos;
        _nextPos.z = oldPos.z + Speed * Time.deltaTime;

        // Fires once: the crash effect, the sound and the smoke.
        if (!_gotHitted && Game.time - _departStartTime >= ImpactDelay)
        {
            _gotHitted = true;
            Player.Instance.ShowHelicopterCrashEffect();
            AudioManager.Instance.PlayFx(SingletonScriptable<AudioDataBase>.Instance.GetClip(AudioTypeName.HitWithPoliceItem), true);
            SmokeParticle.SetActive(true);
        }

        if (Game.time - _departStartTime < DepartDelay)
            return;

        // Tracks 1 and 2 leave toward +x, and other tracks toward -x. Both directions are tilted
        // 15 degrees about z, so x and y both grow.
        Vector3 normal = _currentTrack < 3 ? (Quaternion.Euler(0, 0, 15) * Vector3.right) : (Quaternion.Euler(0, 0, -15) * Vector3.left);

        _nextPos += normal * DepartSpeed * Time.deltaTime;

        // The fight ends once the helicopter is more than DepartDistance from x = 0.
        if (Math.Abs(_nextPos.x) > DepartDistance)
        {
            OnBossFightEnd();
        }
    }

    private void OnBossFightEnd()
    {
        // Ignores the call unless the game's current boss fight is the helicopter.
        if (SingletonMono<Game>.Instance.BossFightType != BossfightType.Helicopter) return;
        SmokeParticle.SetActive(false);
        FinishBossFight();
        Messaging.Game.Fire(EventGame.BossFightFinished);
    }

    private void FinishBossFight()
    {
        Running = false;
        AudioManager.Instance.FXPlayer.Stop(SingletonScriptable<AudioDataBase>.Instance.GetClipName(AudioTypeName.Helicopter));
        // Entries already destroyed by DestroyBlock compare equal to null and are skipped; the
        // rest are removed at once.
        foreach (Collider col in _droppedBlocks)
        {
            if (col != null)
                StartCoroutine(DestroyBlock(col, 0f));
        }

        // Deactivating the object also stops Update.
        gameObject.SetActive(false);
    }

    private bool _gotHitted;
    private float _departStartTime;

    /// <summary>
    /// Picks uniformly among tracks 1 to 3 other than the current one; for example, from track 2 it
    /// picks 1 or 3. ChangeToTrack may then remap the choice.
    /// </summary>
    private void ChangeTrackRandomly()
    {
        List<int> tracks = new List<int>();
        for (int i = 1; i < 4; i++)
        {
            if (i != _currentTrack)
            {
                tracks.Add(i);
            }
        }

        int track = tracks[UnityEngine.Random.Range(0, tracks.Count)];
        ChangeToTrack(track);
    }

    private float GetDistanceToPlayer()
    {
        return Mathf.Abs(Player.Instance.Position.z - Transform.position.z);
    }

    public void ChangeTrack(int dir)
    {
        StartCoroutine(DelayedChangedTrack(dir, 0));
    }

    /// <summary>
    /// Steps one or more tracks by dir, clamped to 1..Game.TrackCount, and does nothing at the
    /// edge. Unlike ChangeToTrack, it targets the track's own x.
    /// </summary>
    private IEnumerator DelayedChangedTrack(int dir, float time)
    {
        yield return new WaitForSeconds(time);

        int nextTrack = Mathf.Clamp(_currentTrack + dir, 1, Game.TrackCount);

        if (_currentTrack == nextTrack)
            yield break;

        _currentTrack = nextTrack;

        _targetX = GetXFromTrackNumber(_currentTrack);

        _trackChangeTimer = 0f;
    }

    /// <summary>
    /// After clamping, 2 becomes 1 half the time, 3 becomes 2 half the time, and 4 always becomes
    /// 3. The target is halfway between the chosen track and the next one. For any platform track 1
    /// to 4, that pair always contains the platform's track.
    /// </summary>
    public void ChangeToTrack(int trackNumber)
    {
        int changeTo = Mathf.Clamp(trackNumber, 1, Game.TrackCount);

        if (changeTo == 2 && UnityEngine.Random.value > 0.5)
        {
            changeTo = 1;
        }
        if (changeTo == 3 && UnityEngine.Random.value > 0.5)
        {
            changeTo = 2;
        }
        if (changeTo == 4)
        {
            changeTo = 3;
        }

        _currentTrack = changeTo;

        _targetX = (GetXFromTrackNumber(_currentTrack) + GetXFromTrackNumber(_currentTrack + 1))*0.5f;

        _trackChangeTimer = 0f;
    }

    /// <summary>
    /// Uses the player's track-to-x mapping, so drops and targets line up with the player's lanes.
    /// </summary>
    public float GetXFromTrackNumber(int trackNumber)
    {
        return Player.Instance.GetXFromTrackNumber(trackNumber);
    }
}

/*
 * Drives a police car in a boss fight. It enters StartDistance ahead of the player, closes to
 * DistanceToPlayer along ReachToPlayerCurve, and holds that gap for a random time. It then plays a
 * braking turn and drops back until it falls behind the camera, which ends the fight. Update picks
 * a per-state method that returns the new z. A shared timer then slides x toward the target lane,
 * and coroutines mirror the player's lane changes after a side raycast check. A crash, either the
 * player's or one caused by OnCollision, ends the fight once, guarded by _active.
 */
using System.Collections;
using UnityEngine;

public class BossFightPolice : MovableMono {

	private Transform _transform;
	private CrashDetection _crashDetection;

	public Collider Collider;

	/// <summary>
	/// Moves through ReachingPlayer, then AheadOfPlayer, then DecreasingSpeed. ChangeTrack is
	/// ignored once the last state is reached.
	/// </summary>
	private MovementState MoveState;
	private float _playerSpeedOnDecreaseStart;
	private float _decreasingSpeed;

	/// <summary>
	/// Random length of the AheadOfPlayer phase, drawn from HoldDurationRange when the car reaches
	/// the player.
	/// </summary>
	private float _holdDuration;
	/// <summary>
	/// Holds the Game.time at which holding began, not a countdown. It is compared against
	/// _holdDuration each frame.
	/// </summary>
	private float _holdTimer;

	public Animation CarAnimation;

	private int _currentTrack;
	private float _targetX;
	/// <summary>
	/// Counts up from zero after each lane change. Update keeps moving x toward _targetX while it
	/// is below TrackChangeSpeed.
	/// </summary>
	private float _trackChangeTimer;

	private AnimationState _stopAnimationState;
	private string _stopTurnAnimationName = string.Empty;

	public float DistanceToPlayer = 6f;
	public FloatRange HoldDurationRange = new FloatRange{Min = 1, Max = 1};

	public AnimationCurve ReachToPlayerCurve;
	private float _reachToPlayerStartTime;
	public float StartDistance = 30f;
	public float ReachPlayerSpeedMultiplier = 1.5f;
	public float ReachToPlayerDuration = 2f;

	private bool _stopped;

	private bool _breaked;
	public float AnimationBreakTime = 1f;
	public float RotationSpeed = 5f;

	private float _breakTimer;
	private float _decreaseTimer;

	public AnimationCurve SpeedCurveInBreakAnimation;

	#region Properties

	/// <summary>
	/// Caches the Unity transform on first read. Awake and StartBossFightEvent also fill the cache
	/// directly.
	/// </summary>
	private Transform Transform
	{
		get {
			if (_transform != null) { 
				return _transform;
			}
			_transform = transform;
			return _transform;
		}
	}

	public bool Motori {
		get { return Player.Instance.Motori; }
	}

	public float TurnAnimationSpeed {
		get { return Player.Instance.TurnAnimationSpeed; }
	}

	public float TrackSpeedMultiplier {
		get {
			return Game.Settings.PoliceSettings.TrackSpeedMultiplier;
		}
	}

	/// <summary>
	/// Despite the name, this is a duration: the player's lane-change duration scaled by the police
	/// setting. Update divides the lane timer by it.
	/// </summary>
	public float TrackChangeSpeed {
		get { return Player.Instance.TrackChangeDuration * TrackSpeedMultiplier; }
	}
	public float Delay { get; set; }
	#endregion

	#region unit

	private float _targetRotation;
	#endregion

	private void Awake()
	{
		_transform = transform;
		_crashDetection = GetComponent<CrashDetection>();
		_crashDetection.enabled = false;
		// Registers this instance as the shared BossFightPolice singleton. Ending the fight on
		// PlayerCrashed relies on the _active guard, so crashes outside a fight do nothing.
		Singleton<BossFightPolice>.Instance = this;

		Messaging.Game.Register(EventGame.PlayerCrashed, OnBossFightEnd);
	}

	private bool _active;
	public void StartBossFightEvent() {
		_stopped = false;
		// The collider is passed with false at the start. Once the car has slowed to 70 % of the
		// stop animation, UpdateOnDecreasingSpeed passes it with false and then true.
		Player.Instance.AddRemoveBlockCollider(Collider, false);

		_active = true;
		_transform = transform;
		_transform.localRotation = Quaternion.identity;

		var animTransform = CarAnimation.transform;
		var model = animTransform.GetChild(0);
		animTransform.localPosition = Vector3.zero;
		animTransform.localScale = Vector3.one;
		animTransform.localRotation = Quaternion.identity;
		model.localPosition = Vector3.zero;
		model.localScale = animTransform.localScale = Vector3.one;
		animTransform.localRotation = model.localRotation = Quaternion.identity;

		// Unregistering first keeps repeated starts from adding the lane-change handler twice.
		Messaging.Game.UnRegister<int>(EventGame.PlayerChangedTrack, OnPlayerChangedTrack);
		Messaging.Game.Register<int>(EventGame.PlayerChangedTrack, OnPlayerChangedTrack);
		MoveState = MovementState.ReachingPlayer;
		_reachToPlayerStartTime = Game.time;
		// Places the car StartDistance ahead of the player at ground height. ChangeToTrack then
		// snaps its target lane to the player's lane.
		Transform.position = new Vector3(Player.Instance.Position.x, 0f, Player.Instance.Position.z + StartDistance);

		ChangeToTrack(Player.Instance.CurrentTrack);

		//The rigidbody is made kinematic because it is attached to the collider gameobject,
		//which is going to intersect with other colliders giving a warning that a moveable object intersected with a statc collider
		GetComponent<Rigidbody>().isKinematic = true;

		gameObject.SetActive(true);

		GetComponent<Rigidbody>().isKinematic = true;
	}

	private void OnPlayerChangedTrack(int dir)
	{
		ChangeTrack(dir);
	}

	public void ToDecreaseSpeed()
	{
		//Randdomize turning direction
		_targetRotation = Random.value > 0.5f ? 1 : -1;
		if (_currentTrack == 1) {
			_targetRotation = 1f;
		}
		if (_currentTrack == Game.TrackCount) {
			_targetRotation = -1f;
		}

		_stopTurnAnimationName = _targetRotation > 0f ? "police_bossFight_stop_right" : "police_bossFight_stop_left";
		_stopAnimationState = CarAnimation[_stopTurnAnimationName];

		CarAnimation.Stop();
		_stopAnimationState.enabled = true;
		// Speed 0 freezes the clip's own playback. UpdateOnDecreasingSpeed then drives
		// normalizedTime by hand from _decreaseTimer.
		_stopAnimationState.speed = 0f;
		_stopAnimationState.normalizedTime = 0f;
		_stopAnimationState.weight = 1f;

		// Unparenting lets the car move in world space while it falls back.
		_transform.parent = null;

		_breaked = false;
		_playerSpeedOnDecreaseStart = Player.Instance.FinalSpeed;
		_decreasingSpeed = _playerSpeedOnDecreaseStart;

		_breakTimer = 0f;
		_decreaseTimer = 0f;
		MoveState = MovementState.DecreasingSpeed;
	}

	void Update()
	{
		if (SingletonMono<Game>.Instance.Paused) {
			return;
		}

		Vector3 oldPos = _transform.position;
		Vector3 newPos = oldPos;

		switch(MoveState) {
		case MovementState.ReachingPlayer:
			newPos = UpdateOnReachingPlayer(oldPos);
			break;
		case MovementState.AheadOfPlayer:
			newPos = UpdateOnAheadOfPlayer(oldPos);
			break;
		case MovementState.DecreasingSpeed:
			newPos = UpdateOnDecreasingSpeed(oldPos);
			break;
		}

		// Each frame lerps from the current x toward _targetX by timer / duration. The step
		// therefore compounds and reaches the target exactly when the ratio hits 1.
		if (_trackChangeTimer < TrackChangeSpeed) {
			_trackChangeTimer += Time.deltaTime;
			newPos.x = Mathf.Lerp(newPos.x, _targetX, _trackChangeTimer / TrackChangeSpeed);
		}

		_transform.position = newPos;
	}

	private Vector3 UpdateOnReachingPlayer(Vector3 oldPos)
	{
		// Example: with ReachToPlayerDuration 2, one second in gives 0.5. The gap is then Lerp(30,
		// 6, curve(0.5)), which is 18 if the curve is linear.
		var normalizedTime = (Game.time - _reachToPlayerStartTime)  / ReachToPlayerDuration;
		var newPos = oldPos;

		// From 0.99 onward, the car snaps to the exact hold distance, records the hold start, and
		// switches state.
		if (normalizedTime >= 0.99) {
			MoveState = MovementState.AheadOfPlayer;
			_holdTimer = Game.time;
			_holdDuration = Random.Range(HoldDurationRange.Min, HoldDurationRange.Max);

			newPos.z = Player.Instance.Position.z + DistanceToPlayer;
		}
		else
		{
			newPos.z = Player.Instance.Position.z +  Mathf.Lerp(StartDistance, DistanceToPlayer, ReachToPlayerCurve.Evaluate(normalizedTime));
		}

		// Speed is the MovableMono value that CrashDetection reads on a hit collider, or on its
		// parent, to work out closing speed.
		Speed = Player.Instance.RealForwardSpeed * 2f;
		return newPos;
	}

	private Vector3 UpdateOnAheadOfPlayer(Vector3 oldPos)
	{
		Vector3 newPos = oldPos;
		newPos.z = Player.Instance.Position.z + DistanceToPlayer;
		Speed = Player.Instance.RealForwardSpeed * 2f;

		if (Game.time - _holdTimer > _holdDuration) {
			ToDecreaseSpeed();
		}

		return newPos;
	}

	private Vector3 UpdateOnDecreasingSpeed(Vector3 oldPos)
	{
		_decreaseTimer += Time.deltaTime;
		// The clip is stretched by RotationSpeed. A 1 s clip with RotationSpeed 5 plays over 5 s,
		// and InverseLerp keeps normalizedTime between 0 and 1.
		var animationDuration = _stopAnimationState.length * RotationSpeed;
		_stopAnimationState.weight = 1f;
		_stopAnimationState.normalizedTime = Mathf.InverseLerp(0f, animationDuration, _decreaseTimer);

		Vector3 newPos = oldPos;

		// Time after which the brake sound plays once. With the defaults, 5 × 1 gives 5 s.
		var stopTime = RotationSpeed * AnimationBreakTime;
		var normalizedTime = _stopAnimationState.normalizedTime;

		// Forward speed follows the player's speed scaled by the curve at the animation's
		// progress. A curve value below 1 lets the player overtake the car.
		_decreasingSpeed = Player.Instance.RealForwardSpeed * SpeedCurveInBreakAnimation.Evaluate(normalizedTime);

		if (normalizedTime < 0.7f) {
			Speed = Player.Instance.RealForwardSpeed * 2f;
		} else if (!_stopped) {
			_stopped = true;
			Speed = 0f;
			//Here we forse police collider to attach to car BLOCK collider. This is specific but fast in this situation.
			Player.Instance.AddRemoveBlockCollider(Collider, false);
			Player.Instance.AddRemoveBlockCollider(Collider, true);
		}

		if (!_breaked) {
			_breakTimer += Time.deltaTime;
			if (_breakTimer > stopTime) {
				_breaked = true;
				AudioManager.Instance.PlayFx(SingletonScriptable<AudioDataBase>.Instance.GetClip(AudioTypeName.PoliceBreak));
			}
		} else {
			_breaked = true;
		}

		newPos.z = oldPos.z + _decreasingSpeed * Time.deltaTime;

		// The fight ends as soon as the car's z drops behind the camera.
		if (newPos.z < CameraController.Instance.Position.z) {
			OnBossFightEnd();
		}

		return newPos;
	}

	private float GetDistanceToPlayer()
	{
		return Mathf.Abs(Player.Instance.Position.z - Transform.position.z);
	}

	private void OnBossFightEnd()
	{
		// Several callers can reach this method: PlayerCrashed, falling behind the camera, and
		// OnCrashed. The flag lets only the first one fire the finish events.
		if (!_active) {
			return;

		}
		_active = false;
		Messaging.Game.UnRegister<int>(EventGame.PlayerChangedTrack, OnPlayerChangedTrack);
		Messaging.Game.Fire(EventGame.BossFightFinished);
		Messaging.Game.Fire(EventGame.PoliceBossFightFinished);
		Police.Instance.GetLeftBehind(false);
		Collider.attachedRigidbody.isKinematic = true;

		// The car stays visible for two seconds before the object is deactivated.
		StartCoroutine(DelayDisable(2f));
	}

	IEnumerator DelayDisable(float time) {
		yield return new WaitForSeconds(time);
		gameObject.SetActive(false);
	}

	public void ChangeTrack(int dir)
	{
		if (MoveState == MovementState.DecreasingSpeed) {
			return;
		}
		if (!gameObject.activeSelf) {
			return;
		}

		// checkDuration is 0, so the check loop never runs and the callback gets a delay of 0. The
		// lane change is then queued through DelayedChangedTrack.
		StartCoroutine(CheckSideAndTurn(dir, 0f, (delay) => {
			StartCoroutine(DelayedChangedTrack(dir, delay));
		}
		));
	}

	private IEnumerator DelayedChangedTrack(int dir, float time)
	{
		yield return new WaitForSeconds(time);

		// When Motori is set, the animation side is mirrored for the same direction.
		if (dir > 0) {
			if (Motori) {
				CarAnimation.Play("turn_left_2");
			} else {
				CarAnimation.Play("turn_right_2");
			}
		}
		else if (Motori) {
			CarAnimation.Play("turn_right_2");
		} else {
			CarAnimation.Play("turn_left_2");
		}

		// At an edge lane the clamp leaves the lane unchanged. The turn animation has still
		// played, but x does not move.
		var nextTrack = Mathf.Clamp(_currentTrack + dir, 1, Game.TrackCount);
		if (_currentTrack == nextTrack) {
			yield break;
		}

		_currentTrack = nextTrack;

		_targetX = GetXFromTrackNumber(_currentTrack);
		_trackChangeTimer = 0f;
	}

	private float rayLength {
		get {
			// Ray length grows with the player's speed, the frame time and the lane-change
			// duration, scaled by 50.
			return Player.Instance.FinalSpeed * Time.deltaTime * TrackChangeSpeed * 50f;
		}
	}
	private bool _canTurn;
	private bool _checkForTurn;
	private Ray ray1,ray2;
	private IEnumerator CheckSideAndTurn(int dir, float checkDuration, System.Action<float> onCanTurn)
	{
		float timer = 0f;
		_canTurn = false;

		while (timer < checkDuration && !_canTurn) {
			timer += Time.deltaTime;
			// Starts 20 units behind the collider's rear, one lane width to the side given by dir,
			// at the collider's mid height.
			var start = new Vector3(_transform.position.x + Game.TrackWidth*dir, Collider.bounds.center.y, Collider.bounds.min.z-20f);
			var end = start + Vector3.forward* rayLength;
			ray1 = new Ray(start, Vector3.forward);
			ray2 = new Ray(end, Vector3.back);

			// The lane counts as free only if neither the forward ray nor the reverse ray from the
			// far end hits anything.
			_canTurn = ! Physics.Raycast(ray1, rayLength) &&
					   !Physics.Raycast(ray2, rayLength);

			if (_canTurn) {
				break;
			}
			yield return new WaitForSeconds(Time.deltaTime);
		}

		onCanTurn(Mathf.Max(0f, checkDuration - timer));
	}

	public void ChangeToTrack(int trackNumber)
	{
		// Out-of-range lanes are clamped, so 0 becomes 1. Resetting the timer makes Update slide x
		// to the new lane.
		var track = Mathf.Clamp(trackNumber, 1, Game.TrackCount);

		_currentTrack = track;

		_targetX = GetXFromTrackNumber(_currentTrack);

		_trackChangeTimer = 0f;
	}

	public float GetXFromTrackNumber(int trackNumber)
	{
		return Player.Instance.GetXFromTrackNumber(trackNumber);
	}

	private void OnCollision(Collider otherCol) {
		otherCol.gameObject.SendMessage("OnCrash", SendMessageOptions.DontRequireReceiver);
		var rb = otherCol.attachedRigidbody;
		rb.mass = 25f;
		rb.SetDensity(2.5f);
		rb.drag = 0.2f;
		rb.constraints = RigidbodyConstraints.None;
		rb.isKinematic = false;
		// The x component is tripled before normalizing, so the push is mostly sideways. For
		// example, (1,0,1) becomes about (0.95,0,0.32).
		Vector3 colVector = otherCol.bounds.center - Collider.bounds.center;
		colVector.x *= 3;
		colVector.Normalize();
		OnCrashed(colVector);
		// The other body gets an impulse along the vector, scaled by the player's speed × 5.
		// OnCrashed applies the opposite impulse to the police car.
		rb.AddForceAtPosition(colVector * Player.Instance.FinalSpeed*5, otherCol.bounds.center, ForceMode.Impulse );
	}

	private void OnCrashed(Vector3 forceVector)
	{
		Messaging.Stats.Fire(EventStatChange.PoliceMadeToCrash);
		Game.StatsData.PoliceMadeToCrash++;
		Game.SaveUtility.SaveToDisk();
		// The fight is ended first, so its kinematic reset does not undo the crash below.
		StopAllCoroutines();
		OnBossFightEnd();
		Collider.attachedRigidbody.isKinematic = false;
		Collider.isTrigger = false;
		Collider.attachedRigidbody.constraints = RigidbodyConstraints.None;
		Collider.attachedRigidbody.SetDensity(5f);
		Collider.attachedRigidbody.AddForceAtPosition(-forceVector*Player.Instance.FinalSpeed*5, Collider.bounds.center, ForceMode.Impulse );
	}

	public enum MovementState
	{
		ReachingPlayer,
		AheadOfPlayer,
		DecreasingSpeed
	}
}

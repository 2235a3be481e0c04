/*
 * Moves a chunk obstacle along MovementDirection each update. In variable mode, its speed is
 * chosen so it reaches _endPosition when the player reaches the owner's PlayerSpot. Once that
 * target is near, the speed latches. When nitro ends, the speed is rescaled by the nitro value
 * recorded at the last speed pick. Crash and wreck calls freeze movement and unparent the object.
 * Player-crash and camera-bound triggers also unparent it, and the camera-bound case reparents it
 * and deactivates it.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Diagnostics;

public class VariableSpeedObstacle : ChunkObject
{
	private bool _crashed;

	private Vector3 _endPosition;
	private Vector3 _startPosition;

	private bool _reahedTarget;
	private float _nitroValue;
	private float _speed;

	public float LastUpdateTime;


	public float EndZ = 3f;
	public Vector3 MovementDirection = Vector3.forward;

	public override void Init()
	{
		base.Init ();

		// MovementDirection is normalized after this line, and Configure recomputes the end from
		// the current position.
		_endPosition = Transform.position + EndZ*MovementDirection;
		_reahedTarget = false;

		Messaging.Game.Register(EventGame.PlayerCrashed, OnCrashHappened);
		Messaging.Game.Register(EventGame.PlayerNitroFinished, OnPlayerNitroFinished);

		if (MovementDirection.sqrMagnitude < 0.1f) {
			MovementDirection = Vector3.forward;
		}
		MovementDirection.Normalize();
	}

	void OnDestroy()
	{
		Messaging.Game.UnRegister(EventGame.PlayerCrashed, OnCrashHappened);
		Messaging.Game.UnRegister(EventGame.PlayerNitroFinished, OnPlayerNitroFinished);
	}

	public override void OnReset ()
	{
		base.OnReset ();

		Transform.parent = Owner.Transform;
		_reahedTarget = false;
		_crashed = false;
	}



	public override void Configure ()
	{
		base.Configure();
		_endPosition = Transform.position + EndZ*MovementDirection;
		_startPosition = Transform.position;
		_reahedTarget = false;
	}

	public override void OnUpdate ()
	{
		if (_crashed) {
			return;
		}
		base.OnUpdate();

		UpdatePosition();
	}	

	private void UpdatePosition()
	{
		LastUpdateTime = Time.time;
		if (StaticObstacle || EndZ < 0.1f) {
			Speed = 0f;
		} else {
			if (Owner.UseConstantSpeeds) {
				// Constant mode only raises the speed to at least the owner's minimum. It never
				// lowers it.
				Speed = Mathf.Max(Owner.MinObjectsSpeed, Speed);
			} else {
				// Positions are projected onto the movement axis. Example: end at 50, current at
				// 20, and a player time of 1.5 s give a speed of (50 − 20) / 1.5 = 20.
				float z1 = Vector3.Dot(_endPosition, MovementDirection);
				float z2 = Vector3.Dot(Transform.position, MovementDirection);
				float z3 = Vector3.Dot(Transform.position + MovementDirection * Speed * Time.deltaTime, MovementDirection);

				float time = Player.Instance.TimeToReachTarget(Owner.PlayerSpot.position.z);
				// Once the player time is at or below 0.1 s, or the next step lands within 0.1 of
				// the end, _reahedTarget latches. The last Speed is then kept until OnReset or
				// Configure clears the flag.
				if (!_reahedTarget && time > 0.1f && Mathf.Abs(z3 - z1) > 0.1f) {
					_speed = (z1 - z2) / time;
					_nitroValue = Player.Instance.CurrentNitroValue;
					Speed = _speed;
				} else {
					_reahedTarget = true;
				}
			}
		}
		Transform.Translate(MovementDirection * Speed * Time.deltaTime, Space.World);
	}


	private void OnPlayerNitroFinished()
	{
		if (!Owner.Active) {
			return;
		}
		if (StaticObstacle) {
			return;
		}
		if (Owner.UseConstantSpeeds) {
			return;
		}
		// Example: a speed of 30 picked at nitro 1.5 becomes 20. Setting the value to 1 makes a
		// second call do nothing.
		if (_nitroValue > 1f) {
			Speed = _speed/_nitroValue;
			_nitroValue = 1f;
		}
	}

	[Conditional("UNITY_EDITOR")]
	public void OnDrawGizmos() {
		Gizmos.color = Color.yellow;
		Gizmos.DrawLine(transform.position, transform.position+MovementDirection*EndZ);
		Gizmos.color = Color.red;
		Gizmos.DrawCube(transform.position+MovementDirection*EndZ, Vector3.one);

		Gizmos.color = Color.green;

		var boxes = new List<BoxCollider>(GetComponentsInChildren<BoxCollider>(true));
		if (GetComponent<BoxCollider>() && !boxes.Contains(GetComponent<BoxCollider>())) {
			boxes.Add(GetComponent<BoxCollider>());
		}

		foreach(var box in boxes) {
			Gizmos.color = Color.yellow;
			var boxObject  = box.transform;
			Vector3 size   = box.size;
			size.Scale(boxObject.localScale);
			Gizmos.DrawWireCube(boxObject.rotation*box.center+boxObject.position, boxObject.rotation *size);
		}
	}

	public  void OnWreck() {
		_crashed = true;
		DetachCollectibles();
		Transform.parent = null;

		ModelRoot.localScale = new Vector3(1.2f, 0.2f, 1.2f);
		ModelRoot.localPosition = new Vector3(0f, 0.1f, 0f);
	}

	public  void OnCrash() {
		_crashed = true;
		DetachCollectibles ();
		Transform.parent = null;
	}

	private void DetachCollectibles()
	{
		// Each collectible is moved up one level in the hierarchy, so it stays in place when this
		// object is unparented or wrecked.
		if (Collectibles == null || Collectibles.Length == 0) {
			return;
		}

		for(int i = 0; i < Collectibles.Length; i++) {
			var coll  = Collectibles[i].transform;
			if (coll.parent != null) {
				coll.parent = coll.parent.parent;
			}
		}
	}


	public void OnCrashHappened()
	{
		if (StaticObstacle || Mathf.Abs(MovementDirection.z) < 0.1f || Mathf.Approximately(EndZ, 0f)) { //can't calculate for static objects
			// Detaches such obstacles from the chunk so they stay where they are in the world.
			if (Transform && Owner.Active) {
				Transform.parent = null;
			}
		}
	}

	void aOnCollisionEnter(Collision collision) {
		if (_crashed) {
			var col = collision.collider;
			if (col.CompareTag("Cars")) {
				col.gameObject.layer = 0;
				col.gameObject.SendMessage("OnCrash", SendMessageOptions.DontRequireReceiver);
				var rb = col.attachedRigidbody;
				rb.mass = 25f;
				rb.SetDensity(2.5f);
				rb.drag = 0.2f;
				rb.constraints = RigidbodyConstraints.None;
				rb.isKinematic = false;
				rb.AddForceAtPosition(collision.relativeVelocity, collision.contacts[0].point, ForceMode.Impulse );
			}
		}
	}

	void OnTriggerEnter(Collider col)
	{
		// Only during the transition to the stop state does touching the camera bound return the
		// obstacle to its owner and deactivate it.
		if (SingletonMono<Game>.Instance.InTransitionToStopState) {
			if (col.CompareTag("CameraBound")) {
				Transform.parent = Owner.Transform;
				gameObject.SetActive(false);
			}
		}
	}
}

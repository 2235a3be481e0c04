/*
 * Predicts crashes by raycasting from chosen points on the collider's bounds along the move
 * vector, against the active chunk colliders plus OtherColliders. CheckForCrash picks points based
 * on the movement direction and returns the first contact point, or zero for no hit. When the
 * predicted time to impact is within about one frame, a coroutine raises the Collision event.
 * _willCollide blocks further checks until then, and _prevCarId keeps the same collider from being
 * reported twice in a row.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class CrashDetection : MonoBehaviour
{
	//Ray length need to be increased, as without it, detection is often fails
	private const int RayLengthMultiplier = 2;

	public Collider Collider;
	public bool Active = true;


	private Transform _transform;
	public List<Collider> OtherColliders = new List<Collider>();
	private int _prevCarId;


	/// <summary>
	/// Starts with an empty handler, so raising it with no subscribers is a no-op.
	/// </summary>
	public event Action<Collider> Collision = delegate {  };


	//Positions to check collision in
	private Vector3 _center;
	private Vector3 _min;
	private Vector3 _max;
	private Vector3[] CollisionPoints;
	private Vector3 FrontRight;
	private Vector3 FrontLeft;
	private Vector3 FrontCenter;
	private Vector3 LeftCenter;
	private Vector3 BottomCenter;
	private Vector3 BottomFront;
	private Vector3 BottomBack;
	private Vector3 RightCenter;
	private Vector3 BackRight;
	private Vector3 BackLeft;
	private Vector3 BackCenter;

	public bool CheckBackCenter;

	void Awake()
	{
		if (Collider == null) {
			Collider = GetComponent<Collider>();
		}
		_transform = transform;
	}

	private List<Collider> _targetColliders;

	public Vector3 CheckForCrash(Vector3 moveVector, bool onlyForFront = false)
	{
		if (!Active) {
			return Vector3.zero;
		}
		if (_willCollide) {
			return Vector3.zero;
		}

		//Initial positions calculation
		_center = Collider.bounds.center;
		_min = Collider.bounds.min;
		_max = Collider.bounds.max;

		FrontRight.x = _max.x;
		FrontRight.y = _center.y;
		FrontRight.z = _max.z;

		FrontLeft.x = _min.x;
		FrontLeft.y = _center.y;
		FrontLeft.z = _max.z;

		FrontCenter.x = _center.x;
		FrontCenter.y = _center.y;
		FrontCenter.z = _max.z;

		LeftCenter.x = _min.x;
		LeftCenter.y = _center.y;
		LeftCenter.z = _center.z;

		BottomCenter.x = _center.x;
		BottomCenter.y = _min.y;
		BottomCenter.z = _center.z;


		BottomFront.x = _center.x;
		BottomFront.y = _min.y;
		BottomFront.z = _max.z;

		BottomBack.x = _center.x;
		BottomBack.y = _min.y;
		BottomBack.z = _min.z;

		RightCenter.x = _max.x;
		RightCenter.y = _center.y;
		RightCenter.z = _center.z;

		BackRight.x = _max.x;
		BackRight.y = _center.y;
		BackRight.z = _min.z;

		BackLeft.x = _min.x;
		BackLeft.y = _center.y;
		BackLeft.z = _min.z;

		BackCenter.x = _center.x;
		BackCenter.y = _center.y;
		BackCenter.z = _min.z;

		var collisionPoints = new List<Vector3>();

		// The front center is always checked. A y at or below Epsilon adds the three bottom
		// points. An x above Epsilon adds the right-side points; otherwise the left-side points
		// are added, so zero lateral movement checks the left side.
		if (onlyForFront) {
			// basically when empty bonus is collected we only need to check for forward direction in order to replace
			collisionPoints.Add(FrontCenter);
		} else {
			// When we are going forward we need to check for FrontCenter, FrontLeft and FrontRight
			collisionPoints.Add(FrontCenter);

			//only required if we are falling through
			if (moveVector.y < Mathf.Epsilon) {
				collisionPoints.Add(BottomFront);
				collisionPoints.Add(BottomBack);
				collisionPoints.Add(BottomCenter);

			}
			//only for left
			if (moveVector.x < Mathf.Epsilon) {
				collisionPoints.Add(FrontLeft);
			}

			//only for right
			if (moveVector.x > Mathf.Epsilon) {
				collisionPoints.Add(FrontRight);
			}

			//In every case because we can have some delay, and if we are about to change the track it can be not dependable
			if (moveVector.x > Mathf.Epsilon) {
				collisionPoints.Add(RightCenter);
			}

			if (moveVector.x < Mathf.Epsilon) {
				collisionPoints.Add(LeftCenter);
			}

			if (moveVector.x > Mathf.Epsilon) {
				collisionPoints.Add(BackRight);
			}

			if (moveVector.x < Mathf.Epsilon) {
				collisionPoints.Add(BackLeft);
			}
		}

		Vector3 contactPoint = Vector3.zero;
		// Points are tried in order, and the first hit wins.
		for(int i = 0; i < collisionPoints.Count; i++) {

			if(RaycastCollisionTest(collisionPoints[i], moveVector,out contactPoint)) {
				return contactPoint;
			}
		}

		return Vector3.zero;
	}


	//2 is multiplier for distance
	private bool RaycastCollisionTest(Vector3 rayOriginPos, Vector3 moveVector, out Vector3 contactPoint, bool raiseCollisionEvent = true)
	{
		float deltaTime = Time.deltaTime;

		moveVector.x *= 2;
		// Hits are only searched for when rayDist exceeds 0.1. The cast reaches rayDist ×
		// RayLengthMultiplier.
		float rayDist = moveVector.magnitude * 2;
		Vector3 moveVectorNorm = moveVector / rayDist;
		contactPoint = Vector3.zero;

		if (!Active) {
			return false;
		}
		RaycastHit hit;
		hit = new RaycastHit();

		UpdateTargetColliders();
		if (rayDist > 0.1f) {

			bool raycasted = false;
			for(int i = 0; i < _targetColliders.Count; i++) {
				Collider targetCollider = _targetColliders[i];

				if(targetCollider != null) {
					if  (targetCollider.enabled && targetCollider.gameObject.activeSelf && targetCollider.Raycast(new Ray(rayOriginPos,moveVectorNorm),out hit,(rayDist*RayLengthMultiplier))) {
						raycasted = true;
						break;
					}
				}
			}

			if (raycasted) {
				var hitedCollider = hit.collider;

				// A hit on the same collider as last time returns false, so it is not reported
				// again until _prevCarId is reset to -1.
				if (hitedCollider.GetInstanceID() != _prevCarId) {
					_prevCarId = hitedCollider.GetInstanceID();
					var contact = hit.point;

					contactPoint = contact;

					float distToCrashPoint = Vector3.Distance(contact, rayOriginPos);

					if (raiseCollisionEvent) {// for non-movable objects
						float time = 0f;
						var move = hit.collider.GetComponent<MovableMono>();
						if (move == null) {				//Needed for police
							Transform parentCar = hit.collider.transform.parent;
							if (parentCar != null) {
								move = parentCar.GetComponent<MovableMono>();
							}
						}
						var moveSpeed = move != null? move.Speed: 0f;
						Vector3 moveVectNorm = (contact - rayOriginPos).normalized;
						// Closing speed is this object's speed minus the hit object's forward
						// Speed, both taken along the hit direction. Non-movable objects count as
						// speed 0.
						float speedForward = Vector3.Dot(moveVector / deltaTime, moveVectNorm) -Vector3.Dot(moveSpeed * Vector3.forward, moveVectNorm);
						if (speedForward > 0) {
							time = distToCrashPoint / speedForward;
							// Example: at 60 fps the window is 0.0167 × 1.2 ≈ 0.02 s. A 0.5 m gap
							// closing at 40 m/s gives 0.0125 s, so an event is scheduled. A 2 m
							// gap gives 0.05 s, so the id is cleared instead.
							if (time >= 0 && time < deltaTime * 1.2f) {
								StartCoroutine(OnWillCollide(time, hitedCollider));
							} else {
								_prevCarId = -1;
							}
						}
						else {
							_prevCarId = -1;
						}

					}
					// Returns true for any new hit, whether or not an event was scheduled.
					// contactPoint carries the hit position.
					return true;
				}
			}
		}
		return false;
	}
	private void UpdateTargetColliders()
	{
		_targetColliders = Singleton<ChunkManager>.Instance.ActiveChunkColliders;
		_targetColliders.AddRange(OtherColliders);
	}

	private void OnWillCollide(Collider col)
	{
		Collision(col);
	}

	private bool _willCollide;

	private IEnumerator OnWillCollide(float time, Collider col)
	{
		_willCollide = true;
		// One frame is subtracted, since the check already ran a frame ahead. A zero or negative
		// delay raises the event without waiting.
		var delay = time - Time.deltaTime;
		if (delay > 0f) {
			yield return new WaitForSeconds(delay);
		}

		_willCollide = false;
		_prevCarId = -1;
		OnWillCollide(col);
	}
}

/*
 * Jitters an object's local position around its rest point while Active. Update moves toward a
 * random target within MaxAxisOff and stores the result, and LateUpdate applies it. A new target
 * is picked once the object is within _arriveDistance of the current one. StartShake captures the
 * current local position as the rest point, and EndShake restores it.
 */
using UnityEngine;

public class CarShake : MonoBehaviour {

	public bool Active;

	public Vector3 MaxAxisOff = new Vector3(2f, 0f, 1f);
	public float Speed = 5f;

	private Transform _transform;
	private Vector3 _startLocalPostion;
	private float _arriveDistance = 0.1f;
	private Vector3 _targetPos;
	private Vector3 _currentPos;

	void Awake () {
		_transform = transform;
	}

	void Start()
	{
		_startLocalPostion = _transform.localPosition;
		GetNextTarget();
	}

	public void StartShake()
	{
		_startLocalPostion = _transform.localPosition;
		GetNextTarget();
		Active = true;
	}

	public void EndShake()
	{
		Active = false;
		_transform.localPosition = _startLocalPostion;

	}

	void Update () {
		if (!Active) {
			return;
		}

		if ((_transform.localPosition - _targetPos).sqrMagnitude < _arriveDistance * _arriveDistance) {
			GetNextTarget();
		}

		var delta = _targetPos - _transform.localPosition;
		// The step is min(distance, Speed) × deltaTime, so the object slows near the target. At
		// distance 0.5 with Speed 5, it moves 0.5 × deltaTime.
		_currentPos = _transform.localPosition + delta.normalized * Mathf.Min(delta.magnitude, Speed) * Time.deltaTime;
	}

	void LateUpdate()
	{
		if (!Active) {
			return;
		}

		// Update computes the position and this method applies it, so the position is written
		// after other Update calls.
		_transform.localPosition = _currentPos;
	}

	private void GetNextTarget()
	{
		var offset = new Vector3(Random.Range(-MaxAxisOff.x, MaxAxisOff.x), Random.Range(-MaxAxisOff.y, MaxAxisOff.y), Random.Range(-MaxAxisOff.z, MaxAxisOff.z));
		var newPos = _startLocalPostion + offset;

		// This compares against the squared distance with an unsquared threshold. The offset is
		// then mirrored through the start position.
		if ((newPos - _targetPos).sqrMagnitude < _arriveDistance) {
			newPos = _startLocalPostion - offset;
		}
		_targetPos = newPos;
	}
}

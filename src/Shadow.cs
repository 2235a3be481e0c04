/*
 * Places a shadow at the target's x and z with y fixed at FixedYPos each LateUpdate. It follows
 * the target's rotation with the offset captured at Start, then cancels the z Euler angle by
 * rotating back about the shadow's forward axis. With a separate target, the shadow is unparented
 * at Start so its old parent no longer moves it.
 */
using UnityEngine;

public class Shadow : MonoBehaviour
{
	public bool Dynamic;
	public float FixedYPos;
	private Quaternion _startRotationOffset;
	public Transform TargetTransform;
	private Transform _transform;

	private Transform Transform
	{
		get
		{
			if (_transform == null)
			{
				_transform = transform;
			}
			return _transform;
		}
	}

	// Use this for initialization
	private void Start ()
	{
		if (TargetTransform == null)
		{
			TargetTransform = Transform;
		}
		else
		{
			Transform.parent = null;
		}
		_startRotationOffset = Quaternion.Inverse(TargetTransform.rotation) * Transform.rotation;
	}

	public void LateUpdate()
	{
		Vector3 position = TargetTransform.position;
		position.y = FixedYPos;
		Transform.position = position;

		Quaternion rotation = TargetTransform.rotation * _startRotationOffset;
		Transform.rotation = Quaternion.Inverse(Quaternion.AngleAxis(rotation.eulerAngles.z, Transform.forward)) * rotation;
	}
}

/*
 * Spins this transform about AxisTransform's up axis (its own when unset) by RotateSpeed degrees
 * per second of game time, in the chosen Space.
 */
using UnityEngine;

public class RotateAroundUp : MonoBehaviour
{
	private Transform _transform;
	public float RotateSpeed = 30.0f;
	public Space Space;
	public Transform AxisTransform;

	public Transform Transform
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
		if (AxisTransform == null)
		{
			AxisTransform = Transform;
		}
	}
	
	// Update is called once per frame
	private void Update ()
	{
		Transform.Rotate(AxisTransform.up, RotateSpeed * Game.deltaTime, Space);
	}
}

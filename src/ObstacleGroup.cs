/*
 * Component holding one vector, PlayerSpot, for an obstacle group.
 */
using UnityEngine;

public class ObstacleGroup : MonoBehaviour 
{

	public Vector3 PlayerSpot;

}

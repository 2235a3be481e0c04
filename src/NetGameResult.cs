/*
 * Serializable outcome of one networked race, with crash flags, record and finish time.
 */
using UnityEngine;

[System.Serializable]
public class NetGameResult
{
	public bool Disconnect;
	public bool Crashed;
	public int SoftCrash;
	public float Record;
	public float FinishTime = 0;

}

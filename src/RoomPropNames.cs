/*
 * Short string constants used as property keys, named for rate, car part indices, rank, win rate
 * and record speed.
 */
using UnityEngine;

public class RoomPropNames
{

	public const string Rate = "C0";
	public const string IranOnly = "C1";

	public const string CarIndex = "IC";
	public const string BodyIndex = "IB";
	public const string WheelIndex = "IW";
	public const string SpoilerIndex = "IS";
	public const string MaterialIndex = "IM";

	public const string Rank = "RK";
	public const string WinRate = "WR";
	public const string RecordSpeed = "RS";

}

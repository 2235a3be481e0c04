/*
 * Byte codes that tag network events, one constant per kind of match, rematch, scene or replica
 * message.
 */
using UnityEngine;

public class NetEventCode
{

	public const byte ReciveMatchInfo = 0;
	public const byte StartGame = 1;
	public const byte RecieveOtherResult = 2;
	public const byte RematchRequestRecieved = 3;
	public const byte StartRematch = 4;
	public const byte OtherSceneLoaded = 5;
	public const byte ReplicaUpdate = 6;
	public static byte PublishMatchInfo = 7;
}

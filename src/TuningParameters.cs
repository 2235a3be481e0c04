/*
 * Serializable car tuning: health, nitro timing, two speed ranges with their accelerations, top
 * speed, track-change speed and crash speed penalties.
 */
using System;
using UnityEngine;

[Serializable]
public class TuningParameters
{
	public int Health;
        public int NitroDuration;
        public Vector2 SpeedRangeA = new Vector2(70, 100);
        public Vector2 SpeedRangeB = new Vector2(70, 100);
	public float AccelerationA = 180;
        public float AccelerationB = 180;
        public float MaxSpeed = 150;
        public float NitroInterval = 3;
        public float NitroSpeedMultiplier = 1.1f;
        public float TrackChangeSpeed = 0.4f;
        public int SoftCrashSpeedPenalty = 10, HardCrashSpeedPenalty = 10;
}

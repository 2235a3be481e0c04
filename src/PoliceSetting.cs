/*
 * Serializable police tuning: the variation array, which ExtractSettings replaces from sheet rows,
 * plus speed, timing and distance values.
 */
using System;
using UnityEngine;

[Serializable]
public class PoliceSetting
{
	public PoliceVariationSetting[] PoliceVariations;
	public float TrackSpeedMultiplier = 2.0f;

	public float GetBehindDuration = 2.0f;
	public float LeftBehindDuration = 3.0f;
	public float LeftBehindDistance = 7.5f;
	public float FollowDistance = 5.5f;
	public float HitDistance = 4.86f;
    public float PoliceIntervalToSpeedRatio = 0.57f;
}

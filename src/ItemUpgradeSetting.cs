/*
 * A serializable group of super-item tuning values: a drop chance for each item, duration arrays,
 * the booster multiplier, the health recovery amount and the spawn interval, with LevelCount fixed
 * at 6.
 */
using System;

[Serializable]
public class ItemUpgradeSetting
{
    public const int LevelCount = 6;
    public float SuperItemSpawnInterval = 10;

    public float[] NitroDurations;
    public float NitroDropChance;
    public float[] InvincibilityDurations;
    public float InvincibilityDropChance;
    public float[] DistanceBoosterDurations;
    public float DistanceBoosterMulitiplier;
    public float DistanceBoosterDropChance;
    public float PoliceTransformDropChance;
    public float[] PoliceTransformDurations;
    public float HealthItemDropChance;
    public int HealthItemRecoveryValue;
    public float GemItemDropChance;
    public float RollerDropChance;
    public float[] RollerDurations;
}

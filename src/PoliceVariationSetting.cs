using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Tuning values for one police variation, read from a data table row.
/// </summary>
[System.Serializable]
public class PoliceVariationSetting 
{
    public float FollowDuration = 5;
    public float HitInterval = 5;
    public int DamageAmount = 20;
	public float HitDuration = 0.35f;
    public float HitReactionChance = 0.25f;
    public float DelayMultiplierOnHit = 100;
    
    /// <summary>
    /// Every column must exist and parse, or the indexer or Parse throws; decimals are read with the
    /// data's dot, whatever the device's culture.
    /// </summary>
    public static PoliceVariationSetting CreateFromDataRow(Dictionary<string, string> dataRow)
    {
        return new PoliceVariationSetting
        {
            FollowDuration = float.Parse(dataRow["FollowDuration"], CultureInfo.InvariantCulture),
            HitInterval = float.Parse(dataRow["HitInterval"], CultureInfo.InvariantCulture),
            DamageAmount = int.Parse(dataRow["DamageAmount"]),
			HitDuration = float.Parse(dataRow["HitDuration"], CultureInfo.InvariantCulture),
            HitReactionChance = float.Parse(dataRow["HitReactionChance"], CultureInfo.InvariantCulture),
            DelayMultiplierOnHit = float.Parse(dataRow["DelayMultiplierOnHit"], CultureInfo.InvariantCulture)
        };
    }
}

/*
 * Holds the car catalogue and turns spreadsheet rows into CarProduct entries. ExtractFromDataTable
 * reads one row, keyed by column name, into a CarProduct. It fills the base price and rate, the
 * speed phases, durability and nitro stats, the matchmaking bands, a two-entry body table and
 * five-tier wheel, spoiler and material price tables. A car's rate is the sum of CarRateValue over
 * the car and its chosen part entries. The part-name helpers build prefix_id strings.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

public class CarData : ScriptableObject {

    public List<CarProduct> CarProducts = new List<CarProduct>();

    private Dictionary<int, CarProduct> _carProductTable;
    public Dictionary<int, CarProduct> CarProductTable
    {
        get
        {
            // Built once from CarProducts on first read and cached, keyed by Index. ToDictionary
            // throws on a repeated Index, and later changes to CarProducts are not reflected.
            return _carProductTable ?? (_carProductTable = CarProducts.ToDictionary(pi => pi.Index, pi => pi));
        }
    }

    public static string GetBodyPartName(int bodyId)
    {
        return GetPartName(bodyId, "body");
    }

    public static string GetWheelPartName(int wheelId)
    {
        return GetPartName(wheelId, "wheel");
    }

    public static string GetSpoilerPartName(int spoilerId)
    {
        return GetPartName(spoilerId, "spoiler");
    }

    public static string GetMaterialPartName(int materialId)
    {
        return GetPartName(materialId, "material");
    }

    /// <summary>
    /// The prefix comes first despite the argument order: GetWheelPartName(3) yields "wheel_3".
    /// </summary>
    private static string GetPartName(int partId, string partPrefix)
    {
        return string.Format("{1}_{0}", partId, partPrefix);
    }
}

[System.Serializable]
public class CarProduct {
    public string Name;
    public int Index;
    public int GarageIndex;
    public string SpecSpriteName;
    public VirtualPrice CarPrice;
    public VirtualPrice[] SpeedRangePrices;
    public VirtualPrice[] AccelerationPrices;
    public Vector2Range PhaseASpeedRange = new Vector2Range { Min = new Vector2(70f, 100f), Max = new Vector2(70f, 100f) };
    public Vector2Range PhaseBSpeedRange = new Vector2Range { Min = new Vector2(70f, 100f), Max = new Vector2(70f, 100f) };
    public FloatRange AccelerationPhaseA = new FloatRange { Min = 180f, Max = 180f };
    public FloatRange AccelerationPhaseB = new FloatRange { Min = 180f, Max = 180f };
    public VirtualPrice[] HealthPrices;
    public VirtualPrice[] NitroDurationPrices;
    public VirtualPrice[] TrackChangeSpeedPrices;
    public IntRange Health = new IntRange { Min = 3, Max = 3 };
    public IntRange NitroDuration = new IntRange { Min = 3, Max = 3 };
    public FloatRange TrackChangeSpeed = new FloatRange { Min = 0.4f, Max = 0.4f };
    public int MaxSpeed, NitroInterval;
    public float NitroSpeedMultiplier;
    public int SoftCrashSpeedPenalty;
    public int HardCrashSpeedPenalty;
    public CarMatchMakeSetting[] MatchMakeSettings;
    public bool IranOnly;

    public Transform[] BodyModels;
    public string[] BodyNames;
    public string BodySpriteName;
    public VirtualPrice[] BodyPrices;

    public Transform[] WheelModels;
    public string[] WheelSpriteNames;
    public VirtualPrice[] WheelPrices;
    public float KitWheelScale = 1f;

    public Transform[] SpoilerModels;
    public string[] SpoilerSpriteNames;
    public VirtualPrice[] SpoilerPrices;

    public CarMaterial[] Materials;
    public string[] MaterialSpriteNames;
    public VirtualPrice[] SportMaterialPrices;



    /// <summary>
    /// Adds the base rate to the last entry of each part table, so every table must be non-empty.
    /// </summary>
    public int GetMaxRate()
    {
        return CarPrice.CarRateValue + BodyPrices[BodyPrices.Length - 1].CarRateValue + WheelPrices[WheelPrices.Length - 1].CarRateValue + SpoilerPrices[SpoilerPrices.Length - 1].CarRateValue +
           SportMaterialPrices[SportMaterialPrices.Length - 1].CarRateValue;
    }

    /// <summary>
    /// Uses index 0 of each table. For bodies, that is the default body entry built by
    /// ExtractFromDataTable.
    /// </summary>
    public int GetMinRate()
    {
        return CarPrice.CarRateValue + BodyPrices[0].CarRateValue + WheelPrices[0].CarRateValue + SpoilerPrices[0].CarRateValue + SportMaterialPrices[0].CarRateValue;
    }

    /// <summary>
    /// Rate of one configuration, looked up through DataHolder's car table, with each index
    /// choosing an entry in its price table. Example: base 100, body 0, wheel 20, spoiler 10 and
    /// material 5 give 135. A carIndex that is not in the table throws KeyNotFoundException.
    /// </summary>
    public static int CalculateCarRate(int carIndex, int bodyIndex, int wheelIndex, int spoilerIndex, int materialIndex)
    {
        var car = DataHolder.Instance.CarData.CarProductTable[carIndex];
        return car.CarPrice.CarRateValue + car.BodyPrices[bodyIndex].CarRateValue + car.WheelPrices[wheelIndex].CarRateValue + car.SpoilerPrices[spoilerIndex].CarRateValue +
            car.SportMaterialPrices[materialIndex].CarRateValue;
    }

    /// <summary>
    /// Overwrites target's fields from one row. Every column read must exist or the indexer throws,
    /// and numeric cells must parse. Floats use InvariantCulture, so "0.4" reads the same under any
    /// device locale.
    /// </summary>
    public static void ExtractFromDataTable(CarProduct target, Dictionary<string, string> dataRow)
    {
        // Sheet numbers start at 1 and Index starts at 0, so Number "1" gives Index 0.
        target.Index = int.Parse(dataRow["Number"]) - 1;
        target.Name = dataRow["Name"];
        target.CarPrice = new VirtualPrice
        {
            PlayerLevel = int.Parse(dataRow["RequiredLevel"]),
            CashPrice = int.Parse(dataRow["CashPrice"]),
            GoldPrice = int.Parse(dataRow["GemPrice"]),
            CarRateValue = int.Parse(dataRow["BaseRate"]),
        };
        target.PhaseASpeedRange = new Vector2Range(new Vector2(float.Parse(dataRow["StartSpeedPahseA"], CultureInfo.InvariantCulture), float.Parse(dataRow["EndSpeedPahseA"], CultureInfo.InvariantCulture)));
        // Phase B starts from the y component of phase A's Min rather than from a column of its
        // own, so only its end speed is read.
        target.PhaseBSpeedRange = new Vector2Range(new Vector2(target.PhaseASpeedRange.Min.y, float.Parse(dataRow["EndSpeedPahseB"], CultureInfo.InvariantCulture)));
        target.MaxSpeed = int.Parse(dataRow["MaxSpeed"]);

        // These durations are parsed as integers and then stored in float ranges.
        target.AccelerationPhaseA = new FloatRange(int.Parse(dataRow["AccelDurationPahseA"]));
        target.AccelerationPhaseB = new FloatRange(int.Parse(dataRow["AccelDurationPahseB"]));
        target.Health = new IntRange(int.Parse(dataRow["Health"]));

        target.SoftCrashSpeedPenalty = int.Parse(dataRow["SoftPenalty"]);

        target.TrackChangeSpeed = new FloatRange(float.Parse(dataRow["TrackChangeSpeed"], CultureInfo.InvariantCulture));

        target.NitroDuration = new IntRange(int.Parse(dataRow["NitroDuration"]));
        target.NitroInterval = int.Parse(dataRow["NitroInterval"]);
        target.NitroSpeedMultiplier = float.Parse(dataRow["NitroSpeedMultiplier"], CultureInfo.InvariantCulture);

        // Any positive value sets the flag, and 0 or a negative value clears it.
        target.IranOnly = int.Parse(dataRow["IranOnly"]) > 0;

        // Three parallel lists, where element i of each forms matchmaking setting i.
        target.MatchMakeSettings = ExtractMatchMakeSettings
            (
             dataRow["NetUpToMatchCounts"].GetArrayFromString(int.Parse),
             dataRow["NetRangeMins"].GetArrayFromString(s => float.Parse(s, CultureInfo.InvariantCulture)),
             dataRow["NetRangeMaxs"].GetArrayFromString(s => float.Parse(s, CultureInfo.InvariantCulture)));

        // Index 0 is the default body and carries only a rate. Index 1 is the kit, with full
        // pricing and fix costs.
        target.BodyPrices = new VirtualPrice[2];
        target.BodyPrices[0] = new VirtualPrice { CarRateValue = int.Parse(dataRow["DefaultBodyRate"]) };
        target.BodyPrices[1] = new VirtualPrice
        {
            CashPrice = int.Parse(dataRow["Kit CashPrice"]),
            GoldPrice = int.Parse(dataRow["Kit GemPrice"]),
            UseCount = int.Parse(dataRow["Kit UseCount"]),
            CarRateValue = int.Parse(dataRow["Kit Rate"]),
            PlayerLevel = int.Parse(dataRow["Kit PlayerLevel"]),
            FixFreeDuration = int.Parse(dataRow["Kit FixFreeDuration"]),
            FixWithCashDuration = int.Parse(dataRow["Kit FixPaidDuration"]),
            FixCashPrice = int.Parse(dataRow["Kit FixCashPrice"]),
            FixGemPrice = int.Parse(dataRow["Kit FixGemPrice"])
        };
        // These names line up with BodyPrices: the car's own name at 0 and the kit's name at 1.
        target.BodyNames = new[] { target.Name, dataRow["Kit Name"] };

        var sparePartNames = new[] { "Wheel", "Spoiler", "Material" };
        // The list holds references to target's existing arrays, so writing priceTable[r] fills
        // WheelPrices, SpoilerPrices and SportMaterialPrices directly. Each array must already
        // have at least five slots, because nothing here allocates them.
        var sparePartPrices = new List<VirtualPrice[]> { target.WheelPrices, target.SpoilerPrices, target.SportMaterialPrices };
        for (int i = 0; i < sparePartNames.Length; i++)
        {
            var partName = sparePartNames[i];
            var priceTable = sparePartPrices[i];

            // Column names are built from the part name, such as "Wheel CashPrices" or "Material
            // FixGemPrices".
            var cashPrices = dataRow[partName + " CashPrices"].GetArrayFromString(int.Parse);
            var goldPrices = dataRow[partName + " GemPrices"].GetArrayFromString(int.Parse);
            var useCounts = dataRow[partName + " UseCounts"].GetArrayFromString(int.Parse);
            var rates = dataRow[partName + " Rates"].GetArrayFromString(int.Parse);
            var playerLevels = dataRow[partName + " PlayerLevels"].GetArrayFromString(int.Parse);
            var fixFreeDurations = dataRow[partName + " FixFreeDurations"].GetArrayFromString(int.Parse);
            var fixPaidDurations = dataRow[partName + " FixPaidDurations"].GetArrayFromString(int.Parse);
            var fixCashPrices = dataRow[partName + " FixCashPrices"].GetArrayFromString(int.Parse);
            var fixGemPrices = dataRow[partName + " FixGemPrices"].GetArrayFromString(int.Parse);

            // Each part has five tiers, so each parsed list needs at least five values. Values
            // past the fifth are ignored.
            for (int r = 0; r < 5; r++)
            {
                priceTable[r] = new VirtualPrice
                {
                    CashPrice = cashPrices[r],
                    GoldPrice = goldPrices[r],
                    UseCount = useCounts[r],
                    CarRateValue = rates[r],
                    PlayerLevel = playerLevels[r],
                    FixFreeDuration = fixFreeDurations[r],
                    FixWithCashDuration = fixPaidDurations[r],
                    FixCashPrice = fixCashPrices[r],
                    FixGemPrice = fixGemPrices[r]
                };
            }
        }
    }

    /// <summary>
    /// Loops to the length of the longest array, so all three must be the same length. Example:
    /// counts [5, 20], mins [0, 0.3] and maxs [0.5, 1] give two settings: up to 5 matches with
    /// range 0 to 0.5, and up to 20 with range 0.3 to 1.
    /// </summary>
    private static CarMatchMakeSetting[] ExtractMatchMakeSettings(int[] matchCounts, float[] mins, float[] maxs)
    {
        var result = new List<CarMatchMakeSetting>();
        var maxLength = Mathf.Max(mins.Length, Mathf.Max(maxs.Length, matchCounts.Length));
        for (int i = 0; i < maxLength; i++)
        {
            result.Add(new CarMatchMakeSetting
            {
                UpToMatchCount = matchCounts[i],
                Range = new FloatRange { Min = mins[i], Max = maxs[i] }
            });
        }

        return result.ToArray();
    }
}

[System.Serializable]
public class CarMaterial
{
    public List<CarMaterialProduct> KitMaterials;
}

[System.Serializable]
public class CarMaterialProduct
{
    public Material BodyMaterial;
    public Material SpoilerMaterial;
}

/// <summary>
/// Filled from the NetUpToMatchCounts, NetRangeMins and NetRangeMaxs columns.
/// </summary>
[System.Serializable]
public class CarMatchMakeSetting
{
    public int UpToMatchCount;
    public FloatRange Range;
}

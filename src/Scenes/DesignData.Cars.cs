using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The cars of the design data: three cars (Falcon, owned at start; Viper; Titan, from level 3) in the order
/// of the rows of Cars.csv, each with a stock body and a kit, five wheels, five spoilers and five paints per
/// body. The prices here are those of Cars.csv; the CSV settings overwrite car, kit, wheel, spoiler and paint
/// prices when they load (CarProduct.ExtractFromDataTable). Part prefabs are blank models with the
/// SwappableMaterial the garage and the race read, registered under "Cars/NAME/PART".
/// </summary>
public static partial class DesignData
{
    public const string CarsPath = "Cars/";

    static readonly string[] CarNames = { "Falcon", "Viper", "Titan" };

    static partial void FillCars(GameDesignSettings settings)
    {
        var carData = ScriptableObject.CreateInstance<CarData>();
        carData.name = "CarData";
        for (var i = 0; i < CarNames.Length; i++) carData.CarProducts.Add(Car(i, CarNames[i]));
        settings.CarData = carData;
        settings.SpeedIncreaseOnTap = 5f;
    }

    static CarProduct Car(int index, string name)
    {
        var car = new CarProduct
        {
            Name = name,
            Index = index,
            GarageIndex = index,
            SpecSpriteName = "CarSpec_" + name,
            CarPrice = new VirtualPrice
            {
                PlayerLevel = new[] { 0, 0, 3 }[index],
                CashPrice = new[] { 0, 2000, 6000 }[index],
                GoldPrice = new[] { 0, 40, 120 }[index],
                CarRateValue = 10 + 4 * index
            },
            PhaseASpeedRange = new Vector2Range { Min = new Vector2(70f + 5 * index, 100f + 5 * index), Max = new Vector2(80f + 5 * index, 110f + 5 * index) },
            PhaseBSpeedRange = new Vector2Range { Min = new Vector2(100f + 5 * index, 130f + 5 * index), Max = new Vector2(110f + 5 * index, 140f + 5 * index) },
            AccelerationPhaseA = new FloatRange(180f, 220f),
            AccelerationPhaseB = new FloatRange(120f, 150f),
            Health = new IntRange(3, 5),
            NitroDuration = new IntRange(3, 5),
            TrackChangeSpeed = new FloatRange(0.4f, 0.25f),
            MaxSpeed = 150 + 10 * index,
            NitroInterval = 3,
            NitroSpeedMultiplier = 1.3f,
            SoftCrashSpeedPenalty = 10,
            HardCrashSpeedPenalty = 20,
            MatchMakeSettings = new[] { new CarMatchMakeSetting { UpToMatchCount = 0, Range = new FloatRange(0.2f, 0.2f) } },
            SpeedRangePrices = TunePrices(name, "Speed"),
            AccelerationPrices = TunePrices(name, "Acceleration"),
            HealthPrices = TunePrices(name, "Health"),
            NitroDurationPrices = TunePrices(name, "NitroDuration"),
            TrackChangeSpeedPrices = TunePrices(name, "Handling"),

            BodyNames = new[] { name, name + " GT" },
            BodySpriteName = "Kit_" + name,
            BodyPrices = new[]
            {
                new VirtualPrice { CarRateValue = 0 },
                new VirtualPrice { CashPrice = 500, GoldPrice = 10, CarRateValue = 2 }
            },
            BodyModels = new[] { Part(name, "Body0", true), Part(name, "Body1", true) },

            WheelModels = Parts(name, "Wheel", false),
            WheelSpriteNames = SpriteNames(name, "Wheel"),
            WheelPrices = PartPrices(new[] { 0, 50, 150, 300, 600 }, new[] { 0, 2, 5, 8, 12 }),
            KitWheelScale = 1.1f,

            SpoilerModels = Parts(name, "Spoiler", true),
            SpoilerSpriteNames = SpriteNames(name, "Spoiler"),
            SpoilerPrices = PartPrices(new[] { 0, 60, 160, 320, 640 }, new[] { 0, 2, 5, 8, 12 }),

            Materials = new[] { Paints(name, "Stock"), Paints(name, "Kit") },
            MaterialSpriteNames = SpriteNames(name, "Material"),
            SportMaterialPrices = PartPrices(new[] { 0, 40, 120, 250, 500 }, new[] { 0, 1, 3, 6, 10 })
        };
        return car;
    }

    /// <summary>Level i of a tune costs entry i (entry 0, the stock level, is never bought). The garage's buy
    /// panel shows a tune by the entry's item and sprite names ("CAR_TuneSTATi"), which only these entries
    /// carry: the garage names the other items itself.</summary>
    static VirtualPrice[] TunePrices(string car, string stat)
    {
        var cash = new[] { 0, 100, 300, 800 };
        var gems = new[] { 0, 2, 5, 10 };
        var prices = new VirtualPrice[cash.Length];
        for (var i = 0; i < prices.Length; i++)
        {
            prices[i] = new VirtualPrice { CashPrice = cash[i], GoldPrice = gems[i] };
            prices[i].ItemName = prices[i].SpriteName = string.Format("{0}_Tune{1}{2}", car, stat, i);
        }
        return prices;
    }

    /// <summary>Five tiers: the stock part (free, never wears) and four bought ones that wear after a few
    /// races and are repaired for free (hours), for cash (fewer hours) or for gems (at once).</summary>
    static VirtualPrice[] PartPrices(int[] cash, int[] gems)
    {
        var useCounts = new[] { 0, 5, 5, 10, 10 };
        var levels = new[] { 0, 0, 1, 2, 3 };
        var prices = new VirtualPrice[5];
        for (var i = 0; i < prices.Length; i++)
        {
            prices[i] = new VirtualPrice
            {
                CashPrice = cash[i],
                GoldPrice = gems[i],
                UseCount = useCounts[i],
                CarRateValue = i,
                PlayerLevel = levels[i],
                FixFreeDuration = i == 0 ? 0 : 2,
                FixWithCashDuration = i == 0 ? 0 : 1,
                FixCashPrice = 10 * i,
                FixGemPrice = i == 0 ? 0 : 1
            };
        }
        return prices;
    }

    static string[] SpriteNames(string car, string part)
    {
        var names = new string[5];
        for (var i = 0; i < names.Length; i++) names[i] = string.Format("{0}_{1}{2}", car, part, i);
        return names;
    }

    static Transform[] Parts(string car, string part, bool paintable)
    {
        var parts = new Transform[5];
        for (var i = 0; i < parts.Length; i++) parts[i] = Part(car, part + i, paintable);
        return parts;
    }

    /// <summary>
    /// A part prefab named "CAR_PART_Model" (the garage names a bought item after the prefab name up to its
    /// last "_"): a SwappableMaterial with the normal, invincible and police models as children, and for a
    /// painted part (body, spoiler) the renderer whose material slot 0 takes the paint.
    /// </summary>
    static Transform Part(string car, string part, bool paintable)
    {
        var path = CarsPath + car + "/" + part;
        EngineLoop.RegisterAsset(path, () =>
        {
            var root = new GameObject(car + "_" + part + "_Model");
            var swap = root.AddComponent<SwappableMaterial>();
            swap.MaterialIndecis = new[] { 0 };
            swap.NormalModel = SceneKit.Node("NormalModel", root.transform);
            swap.InvincModel = SceneKit.Node("InvincModel", root.transform, false);
            swap.PoliceProp = SceneKit.Node("PoliceProp", root.transform, false);
            if (paintable)
            {
                var mesh = SceneKit.Node<MeshFilter>("Mesh", swap.NormalModel.transform);
                swap.Renderer = mesh.gameObject.AddComponent<MeshRenderer>();
                swap.Renderer.sharedMaterials = new[] { new Material(Shader.Find("Standard")) { name = car + "_" + part + "_Default" } };
            }
            return root;
        });
        return ((GameObject)EngineLoop.Asset(path)).transform;
    }

    /// <summary>Five paints of one body; a paint's material is named "CAR_MaterialN_BODY" (the garage's item
    /// name is the name up to its last "_").</summary>
    static CarMaterial Paints(string car, string body)
    {
        var paints = new CarMaterial { KitMaterials = new List<CarMaterialProduct>() };
        for (var i = 0; i < 5; i++)
        {
            paints.KitMaterials.Add(new CarMaterialProduct
            {
                BodyMaterial = new Material(Shader.Find("Standard")) { name = string.Format("{0}_Material{1}_{2}", car, i, body) },
                SpoilerMaterial = new Material(Shader.Find("Standard")) { name = string.Format("{0}_Material{1}_{2}Spoiler", car, i, body) }
            });
        }
        return paints;
    }
}

/*
 * Holds the saved garage state of one car: whether it is owned, which bodies, wheels, spoilers and
 * materials are owned and selected, upgrade levels, and per-part wear and repair timers. Once
 * UnlockedPackage is set, the ownership checks return true for every part. Usage counts grow
 * through IncreamentPartsUsages. NeedRepair compares them against each part's UseCount from the
 * car's product data, and PartRepaired resets them. SetRepairInfo starts a timed repair, and
 * CheckRepairStates completes any repair whose finish time has passed when it is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class GarageCarState
{
    /// <summary>
    /// Timestamps of one pending repair, stored per part name in PartNameRepairInfoTable; both
    /// times are UTC.
    /// </summary>
    [System.Serializable]
    public class RepairInfo
    {
        public DateTime RepiarStart;
        public bool FastRepair;
        public DateTime RepairFinishTime;
    }

    public bool Owned;

    public bool UnlockedPackage = false;

    public int CarId;

    /// <summary>
    /// Each list starts with index 0, so the default body, wheel and spoiler count as owned without
    /// a purchase.
    /// </summary>
    public List<int> OwnedBodies = new List<int>() { 0 };
    public List<int> OwnedWheels = new List<int>() { 0 };
    public List<int> OwnedSpoiler = new List<int>() { 0 };
    /// <summary>
    /// Keys have the form "BB-MM", built from two-digit body and material indexes; only the
    /// presence of a key is checked, and the bool value is never read.
    /// </summary>
    public Dictionary<string, bool> OwnedMaterialTable = new Dictionary<string, bool>();

    /// <summary>
    /// Uses per part name since its last repair; a missing key means the part has never been used.
    /// </summary>
    public Dictionary<string, int> PartNameUseCountTable = new Dictionary<string, int>();

    public int SelectedBody;
    public int SelectedWheel;
    public int SelectedSpoiler;
    public int SelectedMaterial;
    public BoxedValueType<bool> OwnedSportKit;

    /// <summary>
    /// Also sets Owned, so unlocking the package grants the car itself as well as every part
    /// checked by the ownership methods below.
    /// </summary>
    public void UnlockCarPackage()
    {
        Owned = true;
        UnlockedPackage = true;
    }

    public BoxedValueType<int> SpeedRangeLevel = new BoxedValueType<int>();
    public BoxedValueType<int> AccelerationLevel = new BoxedValueType<int>();
    public BoxedValueType<int> HealthLevel = new BoxedValueType<int>();
    public BoxedValueType<int> TrackChangeSpeedLevel = new BoxedValueType<int>();
    public BoxedValueType<int> NitroDurationLevel = new BoxedValueType<int>();

    public Dictionary<string, RepairInfo> PartNameRepairInfoTable = new Dictionary<string, RepairInfo>();

    /// <summary>
    /// Rate of the current selection, recomputed from product data on every read.
    /// </summary>
    public int CarRate {
        get {
            return CalculateCarRate(SelectedBody, SelectedWheel, SelectedSpoiler, SelectedMaterial);
        }
    }

    /// <summary>
    /// Sums the base car rate and the rate of each chosen part, e.g. 10 + 2 + 2 + 1 + 3 = 18.
    /// Every index must be valid in its price list or the lookup throws.
    /// </summary>
    public int CalculateCarRate(int bodyIndex, int wheelIndex, int spoilerIndex, int materialIndex) {
        CarProduct product = SingletonMono<DataHolder>.Instance.CarData.CarProductTable[CarId];
        return product.CarPrice.CarRateValue + product.BodyPrices[bodyIndex].CarRateValue + product.WheelPrices[wheelIndex].CarRateValue + product.SpoilerPrices[spoilerIndex].CarRateValue + product.SportMaterialPrices[materialIndex].CarRateValue;
    }

    /// <summary>
    /// An unlocked package or the default pair of body 0 and material 0 is always owned; otherwise
    /// body 3 with material 12 looks up the key "03-12".
    /// </summary>
    public bool IsOwnedMaterial(int bodyIndex, int matIndex) {
        if (UnlockedPackage) {
            return true;
        }

        if (bodyIndex == 0 && matIndex == 0) {
            return true;
        }

        string matName = string.Format("{0:D2}-{1:D2}", bodyIndex, matIndex);
        return OwnedMaterialTable.ContainsKey(matName);
    }

    /// <summary>
    /// Uses the same key format as IsOwnedMaterial; adding a key that is already owned just
    /// overwrites it.
    /// </summary>
    public void AddToOwnedMaterial(int bodyIndex, int matIndex) {
        string matName = string.Format("{0:D2}-{1:D2}", bodyIndex, matIndex);
        OwnedMaterialTable[matName] = true;
    }

    /// <summary>
    /// Any body index above 0 counts as the sport kit.
    /// </summary>
    public bool IsSportKitSelected {
        get { return SelectedBody > 0; }
    }

    /// <summary>
    /// A part with no count, or a maxUseCount of 0, is usable without limit; otherwise, with
    /// maxUseCount 3, a part used 2 times is usable and one used 3 times is not.
    /// </summary>
    public bool IsPartUsable(string partName, int maxUseCount) {
        if (!PartNameUseCountTable.ContainsKey(partName)) {
            return true;
        }
        if (maxUseCount == 0) {
            return true;
        }

        return PartNameUseCountTable[partName] < maxUseCount;
    }

    /// <summary>
    /// Counts one use each for the selected wheel, spoiler and material; the body is not counted,
    /// and NeedRepair ignores it as well.
    /// </summary>
    public void IncreamentPartsUsages() {
        IncreamentPartUsage(CarData.GetWheelPartName(SelectedWheel));
        IncreamentPartUsage(CarData.GetSpoilerPartName(SelectedSpoiler));
        IncreamentPartUsage(CarData.GetMaterialPartName(SelectedMaterial));
    }

    void IncreamentPartUsage(string partName) {
        if (!PartNameUseCountTable.ContainsKey(partName)) {
            PartNameUseCountTable[partName] = 1;
        } else {
            PartNameUseCountTable[partName] = PartNameUseCountTable[partName] + 1;
        }
    }

    /// <summary>
    /// Each of these usability checks reads the limit from the matching price list of this car, so
    /// an out-of-range index throws.
    /// </summary>
    public bool IsBodyUsable(int bodyId) {
        return IsPartUsable(CarData.GetBodyPartName(bodyId), Singleton<DataHolder>.Instance.CarData.CarProductTable[CarId].BodyPrices[bodyId].UseCount);
    }
    public bool IsWheelUsable(int wheelId) {
        return IsPartUsable(CarData.GetWheelPartName(wheelId), Singleton<DataHolder>.Instance.CarData.CarProductTable[CarId].WheelPrices[wheelId].UseCount);
    }
    public bool IsSpoilerUsable(int spoilerId) {
        return IsPartUsable(CarData.GetSpoilerPartName(spoilerId), Singleton<DataHolder>.Instance.CarData.CarProductTable[CarId].SpoilerPrices[spoilerId].UseCount);
    }
    public bool IsMaterialUsable(int materialId) {
        return IsPartUsable(CarData.GetMaterialPartName(materialId), Singleton<DataHolder>.Instance.CarData.CarProductTable[CarId].SportMaterialPrices[materialId].UseCount);
    }

    /// <summary>
    /// True as soon as any one of the selected wheel, spoiler or material has reached its use
    /// limit.
    /// </summary>
    public bool NeedRepair() {
        return !(IsWheelUsable(SelectedWheel) && IsSpoilerUsable(SelectedSpoiler) && IsMaterialUsable(SelectedMaterial));
    }

    /// <summary>
    /// Clears the pending repair and sets the count to 0 rather than removing it, which makes the
    /// part usable again; the CarPartRepaired event carries the part name.
    /// </summary>
    public void PartRepaired(string partName) {
        PartNameRepairInfoTable.Remove(partName);
        PartNameUseCountTable[partName] = 0;
        Messaging.Game.Fire(EventGame.CarPartRepaired, partName);
    }

    /// <summary>
    /// repairDuration is in hours: a value of 2 finishes two hours after now in UTC. Calling again
    /// for the same part replaces the earlier timer.
    /// </summary>
    public void SetRepairInfo(string partName, int repairDuration, bool fastRepair) {
        PartNameRepairInfoTable[partName] = new RepairInfo() {
            FastRepair = fastRepair,
            RepairFinishTime = DateTime.UtcNow + TimeSpan.FromHours(repairDuration),
            RepiarStart = DateTime.UtcNow
        };
    }

    /// <summary>
    /// Returns null when the part has no pending repair.
    /// </summary>
    public RepairInfo GetRepairInfo(string partName) {
        if (!PartNameRepairInfoTable.ContainsKey(partName)) {
            return null;
        }
        return PartNameRepairInfoTable[partName];
    }

    public void CheckRepairStates() {
        // The keys are copied first because PartRepaired removes entries, and removing from a
        // Dictionary while enumerating its Keys throws.
        var partNames = PartNameRepairInfoTable.Keys.ToList();
        foreach (var partName in partNames) {
            if (PartNameRepairInfoTable.ContainsKey(partName) && DateTime.UtcNow > PartNameRepairInfoTable[partName].RepairFinishTime) {
                PartRepaired(partName);
            }
        }
    }

    public bool OwnedBody(int kitIndex) {
        return UnlockedPackage || OwnedBodies.Contains(kitIndex);
    }

    public bool OwnedWheel(int wheelIndex) {
        return UnlockedPackage || OwnedWheels.Contains(wheelIndex);
    }

    /// <summary>
    /// With the package unlocked, this returns a fixed 5 instead of the list size; NumOwnedSpoilers
    /// follows the same rule.
    /// </summary>
    public int NumOwnedWheels() {
        if (UnlockedPackage) {
            return 5;
        }
        return OwnedWheels.Count;
    }

    public int NumOwnedSpoilers() {
        if (UnlockedPackage) {
            return 5;
        }

        return OwnedSpoiler.Count;
    }

    public bool OwnedSpoilerr(int spoilerIndex) {
        return UnlockedPackage || OwnedSpoiler.Contains(spoilerIndex);
    }
}

/*
 * An asset wrapping the item upgrade settings, plus a generic container pairing values with
 * virtual prices.
 */
using System;
using UnityEngine;

public class UpgradeDefinition : ScriptableObject
{
    public ItemUpgradeSetting ItemLevelSetting;
}

[Serializable]
public class UpgradeItemPrices<T>
{
    public T[] Values;
    public VirtualPrice[] Prices;
}

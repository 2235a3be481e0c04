/*
 * Serializable upgrade definition that adds cash and gold prices.
 */
using System;
using UnityEngine;

[Serializable]
public class VirtualGoodPrice : ItemUpgradeDefinition
{
    public int CashPrice;
    public int GoldPrice;
}

/*
 * Groups inspector references for one product's cash and gold buy buttons, price texts and
 * progress dots root.
 */
using System;
using UnityEngine;

[Serializable]
public class ItemUpgradeUIGroup : MonoBehaviour
{
    public InAppProduct Product;
    public tk2dUIItem CashBuy;
    public tk2dTextMesh CashPrice = null;
    public tk2dUIItem GoldBuy;
    public tk2dTextMesh GoldPrice = null;

    public Transform ProgressDotsRoot;
}

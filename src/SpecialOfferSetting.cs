/*
 * Serializable special offers, each pairing an in-app product with a discount, price, weight and
 * text names, plus one delay range for the whole set.
 */
using System;
using UnityEngine;

[Serializable]
public class SpecialOffer
{
    public InAppProduct Product;
    public int PercentOff;
    public int Price;
    public int Probability;
    [Space]
    public bool GemPack;
    public string TitleName;
    public string PriceName;
    public string FreeGemTextName;
}

[Serializable]
public class SpecialOfferSetting
{
    public SpecialOffer[] SpecialOffers;
    public IntRange DelayRange;
}

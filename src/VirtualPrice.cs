/*
 * Serializable price record holding level requirements, cash and gold prices, a car rate value, a
 * use count, and fix durations and prices.
 */
using System;
using UnityEngine;

[Serializable]
public class VirtualPrice
{
	public int PlayerLevel;
	public int LeagueLevel;
    public int CashPrice;
    public int GoldPrice;
    public int CarRateValue;
    public string ItemName {get; set;}
    public string SpriteName { get; set; }
    public int UseCount;
    public int FixFreeDuration;
    public int FixWithCashDuration;
    public int FixCashPrice;
    public int FixGemPrice;
}

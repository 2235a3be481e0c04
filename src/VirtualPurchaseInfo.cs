/*
 * Carries the item, price and currency of a virtual purchase message.
 */
using System;

[Serializable]
public class VirtualPurchaseInfo
{
    public string ItemName;
	
    public int Price;
	
    public string Currency;
}

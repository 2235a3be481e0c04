/*
 * Pairs a SKU with an open key-value bag of extra data.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class UnknowProductInfo
{
    public string ProductSku;
    public Dictionary<string, object> ExtraInfo = new Dictionary<string, object>();
}

// Stand-in for the Cafe Bazaar in-app billing plug-in (Bazaar_IABAndroid, Bazaar_IABAndroidManager, SkuDetails,
// PurchasesData): the store connects, lists the skus asked for and owns nothing; a purchase is cancelled, a
// consume of an item not owned fails, a restore finds nothing. Answers arrive in a later frame, as the Android
// side sends them. Only a test's own call may set AnswerPaid.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SkuDetails
{
    public string ProductId;
    /// <summary>The stand-in store lists no price: "0".</summary>
    public string Price;
}

public class PurchasesData
{
    public string OrderId;
    public string PackageName;
    public string ProductId;
    public long PurchaseTime;
    public int PurchaseState;
    public string DeveloperPayload;
    public string PurchaseToken;
}

public static class Bazaar_IABAndroid
{
    /// <summary>Test hook, off by default: when on, a purchase succeeds with a made-up order id and token
    /// and the item is owned until consumed. Only a test's own call sets it; the game never does.</summary>
    public static bool AnswerPaid;

    // Response codes of the store as the consume answer carries them.
    const string ResultOk = "0";
    const string ResultItemNotOwned = "7";

    static bool _connected;
    static List<SkuDetails> _skuDetails = new List<SkuDetails>();
    static List<PurchasesData> _purchases = new List<PurchasesData>();
    static readonly Dictionary<string, PurchasesData> _owned = new Dictionary<string, PurchasesData>();

    public static void Init()
    {
        EngineLoop.Post(() =>
        {
            _connected = true;
            Bazaar_IABAndroidManager.RaiseServiceConnection("true");
        });
    }

    public static void RunGetSkuDetails(List<string> skus)
    {
        var asked = skus.Distinct().ToList();
        EngineLoop.Post(() =>
        {
            _skuDetails = asked.Select(sku => new SkuDetails { ProductId = sku, Price = "0" }).ToList();
            Bazaar_IABAndroidManager.RaiseGetSkuDetailsFinished("true");
        });
    }

    public static List<SkuDetails> GetSkuDetails()
    {
        return _skuDetails;
    }

    public static void RunGetPurchases()
    {
        EngineLoop.Post(() =>
        {
            _purchases = _owned.Values.ToList();
            Bazaar_IABAndroidManager.RaiseGetPurchasesFinished(_purchases.Count.ToString());
        });
    }

    public static List<PurchasesData> GetPurchasesData()
    {
        return _purchases;
    }

    public static void PurchaseSku(string sku)
    {
        EngineLoop.Post(() =>
        {
            if (!_connected || _owned.ContainsKey(sku))
            {
                Bazaar_IABAndroidManager.RaisePurchaseFailed(sku);
                return;
            }
            if (!AnswerPaid)
            {
                Bazaar_IABAndroidManager.RaisePurchaseCancelled(sku);
                return;
            }
            var purchase = new PurchasesData
            {
                OrderId = "order-" + Guid.NewGuid().ToString("N"),
                PackageName = string.Empty,
                ProductId = sku,
                PurchaseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                PurchaseState = 0,
                DeveloperPayload = string.Empty,
                PurchaseToken = "token-" + Guid.NewGuid().ToString("N")
            };
            _owned[sku] = purchase;
            Bazaar_IABAndroidManager.RaisePurchaseSucceeded(purchase.PurchaseToken);
        });
    }

    public static void ConsumeSku(string sku)
    {
        EngineLoop.Post(() =>
        {
            var owned = _owned.Remove(sku);
            Bazaar_IABAndroidManager.RaiseConsumeSkuFinished(owned ? ResultOk : ResultItemNotOwned);
        });
    }
}

/// <summary>The plug-in's answers, as the Android side sends them: each event carries a string.</summary>
public static class Bazaar_IABAndroidManager
{
    public static event Action<string> ServiceConnectionEvent;
    public static event Action<string> GetSkuDetailsFinishedEvent;
    public static event Action<string> GetPurchasesFinishedEvent;
    public static event Action<string> PurchaseSucceededEvent;
    public static event Action<string> PurchaseCancelledEvent;
    public static event Action<string> PurchaseFailedEvent;
    public static event Action<string> ConsumeSkuFinishedEvent;

    internal static void RaiseServiceConnection(string result) { Raise(ServiceConnectionEvent, result); }
    internal static void RaiseGetSkuDetailsFinished(string flag) { Raise(GetSkuDetailsFinishedEvent, flag); }
    internal static void RaiseGetPurchasesFinished(string count) { Raise(GetPurchasesFinishedEvent, count); }
    internal static void RaisePurchaseSucceeded(string token) { Raise(PurchaseSucceededEvent, token); }
    internal static void RaisePurchaseCancelled(string productId) { Raise(PurchaseCancelledEvent, productId); }
    internal static void RaisePurchaseFailed(string productId) { Raise(PurchaseFailedEvent, productId); }
    internal static void RaiseConsumeSkuFinished(string response) { Raise(ConsumeSkuFinishedEvent, response); }

    static void Raise(Action<string> handler, string value)
    {
        if (handler != null) handler(value);
    }
}

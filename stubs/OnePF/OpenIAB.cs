// Stand-in for the OpenIAB (OnePF) billing plug-in: billing is supported, the inventory holds no purchase,
// a purchase is cancelled by the user and a consume fails because nothing is owned. Answers arrive through
// OpenIABEventManager in a later frame, as the Android side sends them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace OnePF
{
    public enum OptionsVerifyMode
    {
        VERIFY_ONLY_KNOWN
    }

    public class Options
    {
        public OptionsVerifyMode verifyMode;
        public Dictionary<string, string> storeKeys = new Dictionary<string, string>();
        public string[] prefferedStoreNames = new string[0];
        public int checkInventoryTimeoutMs;
        public int discoveryTimeoutMs;
        public bool checkInventory;
    }

    public static class OpenIAB_Android
    {
        public const string STORE_GOOGLE = "com.google.play";
        public const string STORE_AMAZON = "com.amazon.apps";
    }

    public class Purchase
    {
        public string Sku;
    }

    public class Inventory
    {
        readonly Dictionary<string, Purchase> _purchases = new Dictionary<string, Purchase>();

        public List<Purchase> GetAllPurchases()
        {
            return _purchases.Values.ToList();
        }

        public void ErasePurchase(string sku)
        {
            _purchases.Remove(sku);
        }
    }

    public static class OpenIAB
    {
        // The store's answer when the user leaves the purchase dialog.
        const int ResultUserCanceled = 1;

        /// <summary>
        /// The options, store keys included, are ignored here; the real plug-in hands them to the
        /// Android billing setup.
        /// </summary>
        public static void init(Options options)
        {
            EngineLoop.Post(OpenIABEventManager.RaiseBillingSupported);
        }

        public static void queryInventory()
        {
            EngineLoop.Post(() => OpenIABEventManager.RaiseQueryInventorySucceeded(new Inventory()));
        }

        /// <summary>
        /// The developer payload is ignored here, whereas the real plug-in sends it along with the
        /// purchase request.
        /// </summary>
        public static void purchaseProduct(string sku, string developerPayload)
        {
            EngineLoop.Post(() => OpenIABEventManager.RaisePurchaseFailed(ResultUserCanceled, "Purchase of " + sku + " canceled"));
        }

        public static void consumeProduct(Purchase purchase)
        {
            EngineLoop.Post(() => OpenIABEventManager.RaiseConsumePurchaseFailed("Item not owned: " + purchase.Sku));
        }
    }

    public static class OpenIABEventManager
    {
        /// <summary>
        /// This stub only ever raises billingSupported, queryInventorySucceeded, purchaseFailed and
        /// consumePurchaseFailed; nothing raises the other four events.
        /// </summary>
        public static event Action billingSupportedEvent;
        public static event Action<string> billingNotSupportedEvent;
        public static event Action<Inventory> queryInventorySucceededEvent;
        public static event Action<string> queryInventoryFailedEvent;
        public static event Action<Purchase> purchaseSucceededEvent;
        public static event Action<int, string> purchaseFailedEvent;
        public static event Action<Purchase> consumePurchaseSucceededEvent;
        public static event Action<string> consumePurchaseFailedEvent;

        internal static void RaiseBillingSupported()
        {
            var handler = billingSupportedEvent;
            if (handler != null) handler();
        }

        internal static void RaiseQueryInventorySucceeded(Inventory inventory)
        {
            var handler = queryInventorySucceededEvent;
            if (handler != null) handler(inventory);
        }

        internal static void RaisePurchaseFailed(int errorCode, string errorMessage)
        {
            var handler = purchaseFailedEvent;
            if (handler != null) handler(errorCode, errorMessage);
        }

        internal static void RaiseConsumePurchaseFailed(string error)
        {
            var handler = consumePurchaseFailedEvent;
            if (handler != null) handler(error);
        }
    }
}

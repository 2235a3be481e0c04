/*
 * Routes in-app purchases through OpenIAB and grants rewards only after a purchase is consumed.
 * Start calls Init, which subscribes to OpenIAB's events and initializes the store; once billing
 * is supported, an inventory query follows. Purchase successes and restores also query inventory,
 * and owned purchases with a known SKU are consumed one at a time through a queue. Each successful
 * consume runs that product's reward action from the shared manager's table and raises
 * BillingOperationClosed. Purchases are refused only after the store has reported that billing is
 * unsupported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OnePF;
using UnityEngine;

public class OpenIABManager : InAppBillingManagerBase
{
    private Action _actionOnComplete;


    private bool _storeInitialized;
    private bool _purchaseSupported;
    public Inventory Inventory;
    public string GooglePublicKey = "YOUR_GOOGLE_PLAY_LICENSE_KEY";
    /// <summary>
    /// Product of the request in progress; it is set when a purchase starts and cleared when it
    /// fails or a consume completes.
    /// </summary>
    private InAppProduct? _productToPurchase;

    /// <summary>
    /// Only one consume request is outstanding at a time. While _waitingForConsumeResponse is true,
    /// further purchases wait here, and _currentProductToConsume holds the one awaiting OpenIAB's
    /// answer.
    /// </summary>
    private readonly Queue<Purchase> _productsToConsume = new Queue<Purchase>();
    private bool _waitingForConsumeResponse;
    private Purchase _currentProductToConsume;
    private bool _hadPurchaseSession;

    public OpenIABManager()
    {
    }

    public override event Action BillingOperationClosed;
    public override event Action<int> TransactionComplete;
    public override event Action<PurchaseEvent> TransactionEvent;

    private void OnBillingOperationClosed()
    {
        Action handler = BillingOperationClosed;
        if (handler != null) handler();
    }

    private void Start()
    {
        Init();
    }

    private void Init()
    {
        // Handlers are removed before being added so a repeated Init leaves one subscription each;
        // removing a handler that was never added does nothing.
        OpenIABEventManager.billingSupportedEvent -= billingSupportedEvent;
        OpenIABEventManager.billingNotSupportedEvent -= billingNotSupportedEvent;
        OpenIABEventManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
        OpenIABEventManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
        OpenIABEventManager.purchaseSucceededEvent -= purchaseSucceededEvent;
        OpenIABEventManager.purchaseFailedEvent -= purchaseFailedEvent;
        OpenIABEventManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;
        OpenIABEventManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;

        OpenIABEventManager.billingSupportedEvent += billingSupportedEvent;
        OpenIABEventManager.billingNotSupportedEvent += billingNotSupportedEvent;
        OpenIABEventManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
        OpenIABEventManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
        OpenIABEventManager.purchaseSucceededEvent += purchaseSucceededEvent;
        OpenIABEventManager.purchaseFailedEvent += purchaseFailedEvent;
        OpenIABEventManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
        OpenIABEventManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;

        if (!_storeInitialized)
        {
            var map = new Options();
            map.verifyMode = OptionsVerifyMode.VERIFY_ONLY_KNOWN;
            map.storeKeys = new Dictionary<string, string> {{OpenIAB_Android.STORE_GOOGLE, GooglePublicKey}};
            map.prefferedStoreNames = new[] {OpenIAB_Android.STORE_GOOGLE, OpenIAB_Android.STORE_AMAZON};
            // Timeouts are in milliseconds: 20 seconds for the inventory check and 10 for store
            // discovery.
            map.checkInventoryTimeoutMs = 20000;
            map.discoveryTimeoutMs = 10000;
            map.checkInventory = false;
            map.verifyMode = OptionsVerifyMode.VERIFY_ONLY_KNOWN;
            _purchaseSupported = false;
            OpenIAB.init(map);
        }
    }

    public override void PurchaseProduct(string productSku)
    {
        // An SKU missing from the manager's table becomes InAppProduct.Unknown rather than failing
        // here.
        InAppProduct productType = InAppBillingManagerBase.Manager.SkuProductTable.ContainsKey(productSku)
            ? InAppBillingManagerBase.Manager.SkuProductTable[productSku]
            : InAppProduct.Unknown;
        // Until either billing event arrives, both flags are false, so the request still goes to
        // OpenIAB.
        if (_storeInitialized && !_purchaseSupported)
        {
            OnBillingOperationClosed();
            return;
        }
        // If this SKU is still queued for consumption, the request is dropped and no event is
        // raised.
        if (_productsToConsume.Any(purchase =>
                    purchase.Sku == productSku))
            return;
        _productToPurchase = productType;
        OpenIAB.purchaseProduct(productSku, string.Empty);
    }

    public override void PurchaseProduct(InAppProduct productType)
    {
        // The indexer throws KeyNotFoundException for a product with no SKU in the table.
        string key = InAppBillingManagerBase.Manager.ProductSkuTable[productType];
        if (_storeInitialized && !_purchaseSupported)
        {
            OnBillingOperationClosed();
            return;
        }
        if (_productsToConsume.Any(purchase =>
                    InAppBillingManagerBase.Manager.SkuProductTable.ContainsKey(purchase.Sku) &&
                    InAppBillingManagerBase.Manager.SkuProductTable[purchase.Sku] ==
                    productType))
            return;
        _productToPurchase = productType;
        OpenIAB.purchaseProduct(key, string.Empty);
    }

    /// <summary>
    /// Restoring only queries inventory; owned purchases are then consumed and rewarded like new
    /// ones.
    /// </summary>
    public override void RestorePurchases() { OpenIAB.queryInventory(); }

    private void ConsumeProduct(Purchase product)
    {
        if (_waitingForConsumeResponse)
        {
            _productsToConsume.Enqueue(product);
        }
        else
        {
            RequstConsume(product);
        }
    }

    private void RequstConsume(Purchase product)
    {
        _waitingForConsumeResponse = true;
        _currentProductToConsume = product;
        OpenIAB.consumeProduct(product);
    }

    private void billingSupportedEvent()
    {
        _storeInitialized = true;
        _purchaseSupported = true;
        OpenIAB.queryInventory();
    }

    private void billingNotSupportedEvent(string error)
    {
        _storeInitialized = true;
        _purchaseSupported = false;
        OnBillingOperationClosed();
    }

    private void queryInventorySucceededEvent(Inventory inventory)
    {
        Inventory = inventory;

        List<Purchase> allPurchases = inventory.GetAllPurchases();
        // Purchases whose SKU the manager does not know are left unconsumed.
        List<Purchase> purchases =
            allPurchases.Where(purchase => InAppBillingManagerBase.Manager.SkuProductTable.ContainsKey(purchase.Sku))
                .ToList();
        foreach (Purchase purchase in purchases)
        {
            ConsumeProduct(purchase);
        }
    }

    private void queryInventoryFailedEvent(string error)
    {
    }

    private void purchaseSucceededEvent(Purchase purchase)
    {
        // No reward is given here; the new purchase is picked up by this query and rewarded when
        // its consume succeeds.
        OpenIAB.queryInventory();
    }

    private void purchaseFailedEvent(int errorCode, string errorMessage)
    {
        _productToPurchase = null;
        OnBillingOperationClosed();
    }

    private void consumePurchaseSucceededEvent(Purchase purchase)
    {
        // The reward comes from the tracked purchase, so it must run before ConsumeNextProduct
        // clears that field. That call may start the next consume before this SKU is erased from
        // Inventory.
        OnPurchaseDone(InAppBillingManagerBase.Manager.SkuProductTable[_currentProductToConsume.Sku]);
        ConsumeNextProduct();
        Inventory.ErasePurchase(purchase.Sku);
    }

    private void ConsumeNextProduct()
    {
        _currentProductToConsume = null;
        _waitingForConsumeResponse = false;
        if (_productsToConsume.Count > 0)
        {
            RequstConsume(_productsToConsume.Dequeue());
        }
        else
        {
            OnBillingOperationClosed();
        }
        _hadPurchaseSession = true;
    }

    private void consumePurchaseFailedEvent(string error)
    {
        // A failed consume is skipped without a reward, and the queue moves on.
        ConsumeNextProduct();
    }

    private void OnPurchaseDone(InAppProduct product)
    {

        // A product with no entry or a null action grants nothing but still closes the operation.
        if (InAppBillingManagerBase.Manager.ProductTypePurchaseActionTable.ContainsKey(product))
        {
            var purchaseDone = InAppBillingManagerBase.Manager.ProductTypePurchaseActionTable[product];
            if (purchaseDone != null) purchaseDone();
        }
        _productToPurchase = null;
        OnBillingOperationClosed();
    }
}

/*
 * Connects the game's purchase flow to a store billing plugin through the plugin's static events.
 * Init subscribes handlers and starts the service. A positive connection reply requests SKU
 * details, and those details fill two price tables. A purchase records the product, SKU and price
 * in shared fields, so only one purchase is tracked at a time. A successful purchase raises events
 * and then starts a restore, which logs owned purchases, delivers non-consumables directly and
 * consumes the rest one by one through a queue; the billing operation closes when that queue
 * drains.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class BazaarIABManager : InAppBillingManagerBase
{
    /// <summary>
    /// The values match the numeric strings that ConsumeSkuEvent receives, so a consume reply can
    /// be cast to this enum for its log text.
    /// </summary>
    public enum ResponseCode
    {
        BILLING_RESPONSE_RESULT_OK = 0, // Success
        BILLING_RESPONSE_RESULT_USER_CANCELED = 1, // User pressed back or canceled a dialog
        BILLING_RESPONSE_RESULT_BILLING_UNAVAILABLE = 2, // Billing API version is not supported for the type requested
        BILLING_RESPONSE_RESULT_ITEM_UNAVAILABLE = 3, // Requested product is not available for purchase
        BILLING_RESPONSE_RESULT_DEVELOPER_ERROR = 4, // Invalid arguments provided to the API
        BILLING_RESPONSE_RESULT_ERROR = 5, // Fatal error during the API action
        BILLING_RESPONSE_RESULT_ITEM_ALREADY_OWNED = 6, // Failure to purchase since item is already owned
        BILLING_RESPONSE_RESULT_ITEM_NOT_OWNED = 7, // Failure to consume since item is not owned
    }

    public override event Action BillingOperationClosed;
    public override event Action<int> TransactionComplete;
    public override event Action<PurchaseEvent> TransactionEvent;

    public Action InventoryFetchComplete;

    /// <summary>
    /// Holds SKUs waiting while another consume request is pending; PurchaseProduct will not start
    /// a purchase of a SKU that is still in it.
    /// </summary>
    private Queue<string> _productsToConsume = new Queue<string>();

    /// <summary>
    /// Set by RestorePurchases. Cleared when the purchase query returns "0" or when the consume
    /// queue drains; while it is set, another restore only shows a toast.
    /// </summary>
    private bool _restoring = false;
    public override void RestorePurchases()
    {
        // Returning here keeps a second query from overlapping one whose purchases are still being
        // consumed.
        if (_restoring)
        {
            UnityAndroidExtras.instance.makeToast("در حال بررسی خریدها", 8);
            return;

        }

        _restoring = true;
        UnityAndroidExtras.instance.makeToast("بررسی خریدها", 8);
        
        // The reply arrives asynchronously in GetPurchasesFinishedEvent.
        Bazaar_IABAndroid.RunGetPurchases();
    }

    private Action _actionOnComplete;

    /// <summary>
    /// Set by any connection reply, while _purchaseSupported is set only by a reply of true.
    /// Together they let PurchaseProduct fail fast after a negative reply but still try before any
    /// reply has arrived.
    /// </summary>
    private bool _storeInitialized;
    private bool _purchaseSupported;
    public bool InventoryFetched;

    private bool _hadPurchaseSession = false;

    /// <summary>
    /// Both tables are rebuilt from the same SKU details list, one keyed by product enum and one by
    /// SKU string, and are used to look up a purchase price.
    /// </summary>
    public Dictionary<InAppProduct, SkuDetails> IAProductSkuDetaileTable = new Dictionary<InAppProduct, SkuDetails>();
    public Dictionary<string, SkuDetails> ProductIdSkuDetaileTable = new Dictionary<string, SkuDetails>();

    private List<SkuDetails> skuDetailsList;
    private string getPurchasesCount = string.Empty;

    private string purchasedSkuToken = string.Empty;

    private string purchaseMsg = string.Empty;

    private List<PurchasesData> purchasesData;

    private string _skuToPurchase;

    private bool _waitingForConsumeResponse;
    private string _currentProductToConsume = string.Empty;
    private InAppProduct _productToPurchase;
    private int _currentProductPrice;

    private void OnBillingOperationClosed()
    {
        if (BillingOperationClosed != null)
        {
            BillingOperationClosed();
        }
    }

    void Start()
    {
        Init();
    }

    void Init()
    {
        // Removing each handler before adding it keeps repeated Init calls from subscribing twice
        // to the static events.
        Bazaar_IABAndroidManager.ServiceConnectionEvent -= OnServiceConnectionEvent;
        Bazaar_IABAndroidManager.GetSkuDetailsFinishedEvent -= GetSkuDetailsFinishedEvent;
        Bazaar_IABAndroidManager.GetPurchasesFinishedEvent -= GetPurchasesFinishedEvent;
        Bazaar_IABAndroidManager.PurchaseSucceededEvent -= PurchaseSucceededEvent;
        Bazaar_IABAndroidManager.PurchaseCancelledEvent -= PurchaseCancelledEvent;
        Bazaar_IABAndroidManager.PurchaseFailedEvent -= PurchaseFailedEvent;
        Bazaar_IABAndroidManager.ConsumeSkuFinishedEvent -= ConsumeSkuEvent;

        Bazaar_IABAndroidManager.ServiceConnectionEvent += OnServiceConnectionEvent;
        Bazaar_IABAndroidManager.GetSkuDetailsFinishedEvent += GetSkuDetailsFinishedEvent;
        Bazaar_IABAndroidManager.GetPurchasesFinishedEvent += GetPurchasesFinishedEvent;
        Bazaar_IABAndroidManager.PurchaseSucceededEvent += PurchaseSucceededEvent;
        Bazaar_IABAndroidManager.PurchaseCancelledEvent += PurchaseCancelledEvent;
        Bazaar_IABAndroidManager.PurchaseFailedEvent += PurchaseFailedEvent;
        Bazaar_IABAndroidManager.ConsumeSkuFinishedEvent += ConsumeSkuEvent;

        // Connects only while no connection reply has been seen.
        if (!_storeInitialized)
        {
            _purchaseSupported = false;
            Bazaar_IABAndroid.Init();
        }
            
    }

    /// <summary>
    /// The static events would otherwise keep referencing this destroyed instance and keep calling
    /// its handlers.
    /// </summary>
    void OnDestroy()
    {
        Bazaar_IABAndroidManager.ServiceConnectionEvent -= OnServiceConnectionEvent;
        Bazaar_IABAndroidManager.GetSkuDetailsFinishedEvent -= GetSkuDetailsFinishedEvent;
        Bazaar_IABAndroidManager.GetPurchasesFinishedEvent -= GetPurchasesFinishedEvent;
        Bazaar_IABAndroidManager.PurchaseSucceededEvent -= PurchaseSucceededEvent;
        Bazaar_IABAndroidManager.PurchaseCancelledEvent -= PurchaseCancelledEvent;
        Bazaar_IABAndroidManager.PurchaseFailedEvent -= PurchaseFailedEvent;
        Bazaar_IABAndroidManager.ConsumeSkuFinishedEvent -= ConsumeSkuEvent;
    }

    void OnServiceConnectionEvent(string result)
    {
        _storeInitialized = true;
        // bool.Parse accepts only "true" or "false" and throws on anything else. A false reply
        // leaves the store initialized but unsupported, so later purchases close at once.
        var flag = bool.Parse(result);
        if (flag)
        {
            _purchaseSupported = true;
            GetProductDetails();
        }
    }

    private static void GetProductDetails()
    {
        // Requests details for every SKU value in the IABManager's product-to-SKU table.
        List<string> list = SingletonMono<IABManager>.Instance.ProductSkuTable.Values.ToList();
        Bazaar_IABAndroid.RunGetSkuDetails(list);
    }


    public override void PurchaseProduct(string productSku)
    {

        // A SKU missing from SkuProductTable can still be bought; it is tracked as
        // InAppProduct.Unknown and reported by its SKU string.
        InAppProduct product = Manager.SkuProductTable.ContainsKey(productSku) ? Manager.SkuProductTable[productSku] : InAppProduct.Unknown;

        if (_storeInitialized && !_purchaseSupported)
        {
            OnBillingOperationClosed();
            return;
        }

        // Returns without raising BillingOperationClosed.
        if (_productsToConsume.Contains(productSku))
        {
            return;
        }

        _productToPurchase = product;
        _skuToPurchase = productSku;

        // The price stays 0 when the SKU has no details or its Price is not a plain integer:
        // "1000" gives 1000, but "1,000" fails TryParse and gives 0.
        _currentProductPrice = 0;
        if (ProductIdSkuDetaileTable.ContainsKey(productSku))
        {
            int.TryParse(ProductIdSkuDetaileTable[productSku].Price, out _currentProductPrice);
        }
        Bazaar_IABAndroid.PurchaseSku(productSku);

    }

    /// <summary>
    /// Unlike the string overload, this leaves _skuToPurchase at its previous value, which matters
    /// only if the product is Unknown.
    /// </summary>
    public override void PurchaseProduct(InAppProduct productType)
    {

        if (_storeInitialized && !_purchaseSupported)
        {
            OnBillingOperationClosed();
            return;
        }

        if (_productsToConsume.Contains(Manager.ProductSkuTable[productType]))
        {
            return;
        }

        _productToPurchase = productType;

        _currentProductPrice = 0;
        if (IAProductSkuDetaileTable.ContainsKey(_productToPurchase))
        {
            int.TryParse(IAProductSkuDetaileTable[_productToPurchase].Price, out _currentProductPrice);
        }

        Bazaar_IABAndroid.PurchaseSku(Manager.ProductSkuTable[productType]);

    }

    void GetSkuDetailsFinishedEvent(string flag)
    {
        // Only the exact string "true" counts; any other reply leaves both tables and
        // InventoryFetched unchanged.
        if (flag == "true")
        {
            skuDetailsList = Bazaar_IABAndroid.GetSkuDetails();
            InventoryFetched = true;

            // ToDictionary throws if two details map to the same product, so each SKU must map to
            // a distinct product.
            IAProductSkuDetaileTable = skuDetailsList.ToDictionary(details =>
            {


                return SingletonMono<IABManager>.Instance.SkuProductTable[details.ProductId];

            }
            , details => details);
                
             ProductIdSkuDetaileTable = skuDetailsList.ToDictionary(d => d.ProductId);

            // Listeners are notified only after both tables have been replaced.
            if (InventoryFetchComplete != null)
            {
                InventoryFetchComplete();
            }
        }


    }

    /// <summary>
    /// Raises the price-based completion event, then a success event named by the product, or by
    /// the raw SKU when the product is Unknown. Non-consumables close the operation here. Every
    /// purchase then goes through RestorePurchases, so delivery happens in
    /// GetPurchasesFinishedEvent; if a restore is already running, that call only shows a toast.
    /// </summary>
    void PurchaseSucceededEvent(string purchasedSkuToken)
    {
        this.purchasedSkuToken = purchasedSkuToken;
        purchaseMsg = purchasedSkuToken;

        OnBillTransactionComplete(_currentProductPrice);

        OnTransactionEvent(new PurchaseEvent
        {
            Success = true,
            PurchaseState = PurchaseResult.PurchaseSuccess.ToString(),
            ItemName = _productToPurchase == InAppProduct.Unknown ? _skuToPurchase : _productToPurchase.ToString(),
            Token = purchasedSkuToken,
            Price = _currentProductPrice
        });

        if (_productToPurchase != InAppProduct.Unknown && Manager.NonconsumableProducts.Contains(_productToPurchase))
        {
            OnBillingOperationClosed();
        }

        UnityAndroidExtras.instance.makeToast("تراکنش با موفقیت انجام شد، در حال  تکمیل فرآیند خرید.\nامکان بررسی خریدها در منوی تنظمیات نیز وجود دارد.", 8);

        RestorePurchases();
    }

    /// <summary>
    /// Reports the name of the last requested product. The ID from the plugin appears only in
    /// ExtraIfo, for example "{ProductId:abc}".
    /// </summary>
    void PurchaseCancelledEvent(string productId)
    {
        purchaseMsg = "PurchaseCancelled : " + productId;

        OnTransactionEvent(new PurchaseEvent
        {
            PurchaseState = PurchaseResult.PurchaseCancel.ToString(),
            ItemName = _productToPurchase.ToString(),
            Price = _currentProductPrice,
            ExtraIfo = string.Format("{{{0}:{1}}}", "ProductId", productId)
        });

        OnBillingOperationClosed();

    }

    /// <summary>
    /// Mirrors the cancel path, with the failed state.
    /// </summary>
    void PurchaseFailedEvent(string productId)
    {
        purchaseMsg = "PurchaseFailed : " + productId;

        OnTransactionEvent(new PurchaseEvent
        {
            

            PurchaseState = PurchaseResult.PurchaseFailed.ToString(),
            ItemName = _productToPurchase.ToString(),
            Price = _currentProductPrice,
            ExtraIfo = string.Format("{{{0}:{1}}}", "ProductId", productId)
        });

        OnBillingOperationClosed();
    }

    /// <summary>
    /// The count arrives as a string, and only "0" means there are no purchases. Any other value
    /// fetches the list and logs each purchase.
    /// </summary>
    void GetPurchasesFinishedEvent(string count)
    {
        getPurchasesCount = count;

        if (count != "0")
        {
            purchasesData = Bazaar_IABAndroid.GetPurchasesData();

            foreach (PurchasesData p in purchasesData)
            {
                Controllers.Commands.CreatePurchaseInCafebazaarCommand c = new Controllers.Commands.CreatePurchaseInCafebazaarCommand()
                {
                    ProductId = p.ProductId,
                    OrderId = p.OrderId,
                    DeveloperPayload = p.DeveloperPayload,
                    PackageName = p.PackageName,
                    PurchaseState = p.PurchaseState,
                    PurchaseTime = p.PurchaseTime,
                    PurchaseToken = p.PurchaseToken

                };

                SingletonMono<VelveVelLog>.Instance.SendCafeBazaarPurchaseInfoLog(c);
            }

            // Purchases whose SKU is absent from SkuProductTable are logged but skipped. Every key
            // of UnknowProductInfoTable is added even if the store did not return it.
            List<string> pursh = purchasesData.Where(pd => Manager.SkuProductTable.ContainsKey(pd.ProductId)).Select(p => p.ProductId).ToList();
            pursh.AddRange(Manager.UnknowProductInfoTable.Keys);

            foreach (string prod in pursh)
            {
                // Known non-consumables are delivered directly. Everything else, including
                // unknown-table keys, is consumed first.
                if (Manager.SkuProductTable.ContainsKey(prod) && Manager.NonconsumableProducts.Contains(Manager.SkuProductTable[prod]))
                {
                    OnPurchaseOperationDone(prod);
                }
                else
                {
                    ConsumeProduct(prod);
                }

            }
        }
        else
        {
            UnityAndroidExtras.instance.makeToast("بررسی خریدها تکمیل شد.", 8);
            _restoring = false;
        }

    }

    /// <summary>
    /// Only one consume request is pending at a time; later SKUs wait in the queue in arrival
    /// order.
    /// </summary>
    void ConsumeProduct(string productSku)
    {
        if (_waitingForConsumeResponse)
        {
            _productsToConsume.Enqueue(productSku);
        }
        else
        {
            RequstConsume(productSku);
        }
    }

    void RequstConsume(string productSku)
    {
        // ConsumeSkuEvent assigns its reply to _currentProductToConsume, so this field must be set
        // before the plugin call.
        _waitingForConsumeResponse = true;
        _currentProductToConsume = productSku;
        Bazaar_IABAndroid.ConsumeSku(productSku);
    }

    void ConsumeSkuEvent(string response)
    {
        // Only "0" (OK) delivers the item. Any other code raises a failure event, for example "7"
        // logs ConsumeResponse as BILLING_RESPONSE_RESULT_ITEM_NOT_OWNED. int.Parse throws on a
        // non-numeric reply.
        if (response == "0")
        {
            OnTransactionEvent(new PurchaseEvent
            {
                Success = true,
                PurchaseState = PurchaseResult.ConsumeSuccess.ToString(),
                ItemName = _currentProductToConsume.ToString(),
                ExtraIfo = string.Format("{{{0}:{1}}}", "ConsumeResponse", (ResponseCode)(int.Parse(response)))
            });



            OnPurchaseOperationDone(_currentProductToConsume);
        }
        else
        {
            OnTransactionEvent(new PurchaseEvent
            {
                PurchaseState = PurchaseResult.ConsumeFailed.ToString(),
                ItemName = _currentProductToConsume.ToString(),
                ExtraIfo = string.Format("{{{0}:{1}}}", "ConsumeResponse", (ResponseCode)(int.Parse(response)))
            });
        }

        // State is cleared before the next dequeue so that RequstConsume can claim the pending
        // slot for the next SKU.
        _currentProductToConsume = string.Empty;
        _waitingForConsumeResponse = false;

        // The restore ends and the operation closes only when no SKU is left in the queue.
        if (_productsToConsume.Count > 0)
        {
            RequstConsume(_productsToConsume.Dequeue());
        }
        else
        {
            _restoring = false;
            UnityAndroidExtras.instance.makeToast("فرآیند خرید تکمیل شد.", 8);
            OnBillingOperationClosed();
        }

        _hadPurchaseSession = true;
    }

    void OnPurchaseOperationDone(string productSku)
    {
        Manager.OnBillingCompleted(productSku);
    }

    protected virtual void OnBillTransactionComplete(int price)
    {
        if (TransactionComplete != null)
        {
            TransactionComplete(price);
        }
    }

    protected virtual void OnTransactionEvent(PurchaseEvent data)
    {
        if (TransactionEvent != null)
        {
            TransactionEvent(data);
        }
    }

}

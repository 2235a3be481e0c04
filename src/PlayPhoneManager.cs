/*
 * Singleton PlayPhone billing and achievement bridge that survives scene loads. Purchases and
 * achievement unlocks requested before initialization are stored as retries in _actionOnComplete
 * while Plugin.Init is called. OnInit marks the manager ready, registers billing callbacks,
 * restores purchases, and runs and clears those retries. Successful and restored purchases map
 * their item id to a product and run that product's reward action from the shared manager's table.
 */
using System;
using System.Collections.Generic;
using PlayPhone;
using UnityEngine;

public class PlayPhoneManager : InAppBillingManagerBase
{
    public static PlayPhoneManager Instance;
    public bool Init { get; set; }
    private Action _actionOnComplete;

    public readonly List<PurchaseDetails> RestoredPurchaseDetails = new List<PurchaseDetails>();

    private readonly Dictionary<string, string> _achievementNameIdTable = new Dictionary<string, string>
    {
        {"ACH_01", "2506"},
        {"ACH_02", "2508"},
        {"ACH_03", "2510"},
        {"ACH_04", "2512"},
        {"ACH_05", "2514"},
        {"ACH_06", "2516"},
        {"ACH_07", "2518"},
        {"ACH_08", "2520"},
        {"ACH_11", "2522"},
        {"ACH_12_Foreign", "2524"}
    };

    private Dictionary<string, InAppProduct> _itemIdProductTable = new Dictionary<string, InAppProduct>
    {
        {"1001", InAppProduct.TGMW2_2xLife},
        {"1002", InAppProduct.TGMW2_2xSkill},
        {"1003", InAppProduct.TGMW2_2xRecord},
        {"1004", InAppProduct.TGMW2_Pack1},
        {"1005", InAppProduct.TGMW2_Pack2},
        {"1006", InAppProduct.TGMW2_Pack3},
        {"1007", InAppProduct.TGMW2_Pack4},
        {"1008", InAppProduct.TGMW2_Pack6},
    };

    public override event Action BillingOperationClosed;
    public override event Action<int> TransactionComplete;
    public override event Action<PurchaseEvent> TransactionEvent;

    private void OnBillingOperationClosed()
    {
        Action handler = BillingOperationClosed;
        if (handler != null) handler();
    }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void OnDestroy()
    {
        // Only the registered instance clears Instance, so a duplicate destroyed in Awake leaves
        // the live one in place.
        if (Instance.GetInstanceID() == GetInstanceID())
        {
            Instance = null;
        }
    }

    private void OnInit()
    {
        Init = true;
        Plugin.IncrementTracking();
        Plugin.ShowIcon();
        // Callbacks are registered before RestorePurchases so that restored items reach
        // OnPurchasesRestored.
        RegisterCallbacks();
        Billing.RestorePurchases();
        if (_actionOnComplete != null)
        {
            _actionOnComplete();
            _actionOnComplete = null;
        }
    }

    private void OnInitError(string errorMessage)
    {
        Init = false;
        Plugin.IncrementTracking();
    }

    private void OnApplicationQuit()
    {
        Plugin.DecrementTracking();
    }

    private void RegisterCallbacks()
    {
        Billing.OnSuccess += OnBillingSuccess;
        Billing.OnError += OnBillingError;
        Billing.OnCancel += OnBillingCancel;
        Billing.OnRestore += OnPurchasesRestored;
    }

    public override void PurchaseProduct(InAppProduct productType)
    {
        if (Init)
        {
            // The product enum's integer value, written as text, is the item id sent to PlayPhone.
            Billing.Purchase(((int) productType).ToString());
        }
        else
        {
            // Each early call adds one retry and calls Plugin.Init again; all the retries run
            // together in OnInit.
            _actionOnComplete += () => PurchaseProduct(productType);
            Plugin.Init();
        }
    }

    /// <summary>
    /// Throws KeyNotFoundException for an SKU that is not in the manager's table.
    /// </summary>
    public override void PurchaseProduct(string productSku) { PurchaseProduct(Manager.SkuProductTable[productSku]); }
    public override void RestorePurchases() { Billing.RestorePurchases(); }

    private void OnBillingCancel()
    {
        OnBillingOperationClosed();
    }

    private void OnBillingSuccess(PurchaseDetails purchaseDetails)
    {
        OnPurchaseDone(purchaseDetails);
        OnBillingOperationClosed();
    }

    private void OnBillingError(string error)
    {

    }

    private void OnPurchasesRestored(PurchaseDetails purchaseDetails)
    {
        RestoredPurchaseDetails.Add(purchaseDetails);
        // Restored purchases are kept in RestoredPurchaseDetails and rewarded, but raise no close
        // event.
        OnPurchaseDone(purchaseDetails);
    }

    private void OnPurchaseDone(PurchaseDetails purchaseDetails)
    {
        // An ItemId missing from _itemIdProductTable makes the indexer throw KeyNotFoundException.
        if (InAppBillingManagerBase.Manager.ProductTypePurchaseActionTable.ContainsKey(
                _itemIdProductTable[purchaseDetails.ItemId]))
        {
            var purchaseDone =
                InAppBillingManagerBase.Manager.ProductTypePurchaseActionTable[
                    _itemIdProductTable[purchaseDetails.ItemId]];
            if (purchaseDone != null) purchaseDone();
        }
    }

    public void UnlockAchievement(string achievementName)
    {
        if (Init)
        {
            // After initialization, achievement names without an id are ignored.
            if (!_achievementNameIdTable.ContainsKey(achievementName))
            {
                return;
            }

            MyPlay.UnlockAchievement(_achievementNameIdTable[achievementName]);
        }
        else
        {
            _actionOnComplete += () => UnlockAchievement(achievementName);
            Plugin.Init();
        }
    }
}

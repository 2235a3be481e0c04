/*
 * Contract each store backend implements: purchase by product or SKU, restore, and events for
 * closing, completed price and purchase tracking.
 */
using System;
using UnityEngine;

public abstract class InAppBillingManagerBase : MonoBehaviour {

  public static IABManager Manager;
  public abstract event Action BillingOperationClosed;
  public abstract event Action<int> TransactionComplete;
  public abstract event Action<PurchaseEvent> TransactionEvent;
  public abstract void PurchaseProduct(InAppProduct productType);
  public abstract void PurchaseProduct(string productSku);
  public abstract void RestorePurchases();
}

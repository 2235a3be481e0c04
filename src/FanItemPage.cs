/*
 * Starts an in-app purchase through IABManager and returns to the main menu when the item is
 * already owned, when a transaction succeeds, or when billing closes. The BillingOperationClosed
 * handler lives for a single purchase and removes itself.
 */
using UnityEngine;

public class FanItemPage : SingletonMono<FanItemPage>
{
    private void OnPurchaseProduct(ProductPurchaseType product)
    {
        // An owned item skips billing entirely.
        if (Game.StatsData.FanItemPurchased)
        {
            SingletonMono<MainMenu>.Instance.OnMainMenu();
            return;
        }
        // Removing before adding keeps the handler from being attached twice across repeated
        // presses.
        Singleton<IABManager>.Instance.BillingOperationClosed -= OnBillingOperationClosed;
        Singleton<IABManager>.Instance.BillingOperationClosed += OnBillingOperationClosed;
        Singleton<IABManager>.Instance.PurchaseProduct(product);
    }

    private void OnTransactionComplete(PurchaseEvent purchaseEvent)
    {
        if (purchaseEvent.Success)
        {
            SingletonMono<MainMenu>.Instance.OnMainMenu();
        }
        Singleton<IABManager>.Instance.BillingOperationClosed -= OnBillingOperationClosed;
    }

    private void OnBillingOperationClosed()
    {
        SingletonMono<MainMenu>.Instance.OnMainMenu();
        Singleton<IABManager>.Instance.BillingOperationClosed -= OnBillingOperationClosed;
    }
}

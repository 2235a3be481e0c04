using System;
using UnityEngine;

/// <summary>
/// Repair panel for a worn garage part. A free repair takes FixFreeDuration hours, a cash repair
/// costs FixCashPrice and takes FixWithCashDuration hours, a gem repair costs FixGemPrice and is
/// done at once. While a repair runs, its remaining time shows and only the gem repair is offered.
/// </summary>
public class RepairMenu : MonoBehaviour
{
    private const string RepairItemNamePrefix = "Repair_";

    public GameObject FreeRepairButton;
    public GameObject CashRepairButton;
    public GameObject GemRepairButton;
    public tk2dTextMesh FreeDurationText;
    public tk2dTextMesh CashDurationText;
    public tk2dTextMesh CashPriceText;
    public tk2dTextMesh GemPriceText;

    public GameObject RepairingGroup;
    public tk2dTextMesh RemainingTimeText;

    private string _partName;
    private GarageCarState _carState;
    private VirtualPrice _price;

    public void SetupMenu(string partName, GarageCarState carState, VirtualPrice price)
    {
        _partName = partName;
        _carState = carState;
        _price = price;

        var repairing = carState.GetRepairInfo(partName) != null;

        // Like the buy menu, a repair with no price or duration set is not offered.
        FreeRepairButton.SetActive(!repairing && price.FixFreeDuration > 0);
        CashRepairButton.SetActive(!repairing && price.FixCashPrice > 0);
        GemRepairButton.SetActive(price.FixGemPrice > 0);
        RepairingGroup.SetActive(repairing);

        Utility.SetText(FreeDurationText, price.FixFreeDuration, true);
        Utility.SetText(CashDurationText, price.FixWithCashDuration, true);
        Utility.SetText(CashPriceText, price.FixCashPrice);
        Utility.SetText(GemPriceText, price.FixGemPrice);

        UpdateRemainingTime();
    }

    private void Update()
    {
        if (RepairingGroup.activeSelf)
        {
            UpdateRemainingTime();
        }
    }

    /// <summary>
    /// Hours:minutes:seconds until the part is ready, e.g. "05:07:09"; nothing while no repair runs.
    /// </summary>
    private void UpdateRemainingTime()
    {
        var repairInfo = _carState.GetRepairInfo(_partName);
        if (repairInfo == null)
        {
            return;
        }

        var remaining = repairInfo.RepairFinishTime - DateTime.UtcNow;
        if (remaining < TimeSpan.Zero)
        {
            remaining = TimeSpan.Zero;
        }

        Utility.SetText(RemainingTimeText, LocalizationManager.Instance.GetLocalizedString(
            string.Format("{0:00}:{1:00}:{2:00}", (int) remaining.TotalHours, remaining.Minutes, remaining.Seconds)));
    }

    private void OnFreeRepairPressed()
    {
        _carState.SetRepairInfo(_partName, _price.FixFreeDuration, false);
        Close();
    }

    private void OnCashRepairPressed()
    {
        Purchase(PurchaseType.Cash, _price.FixCashPrice, () =>
        {
            _carState.SetRepairInfo(_partName, _price.FixWithCashDuration, true);
            Close();
        });
    }

    private void OnGemRepairPressed()
    {
        Purchase(PurchaseType.Gold, _price.FixGemPrice, () =>
        {
            // Repaired while the repair page is still open, so the garage refreshes the page it
            // returns to.
            _carState.PartRepaired(_partName);
            Close();
        });
    }

    /// <summary>
    /// Pays through the virtual purchase of IABManager, which checks the balance, takes the price
    /// and runs onPaid only when paid; with too little money nothing happens and the menu stays.
    /// </summary>
    private void Purchase(PurchaseType purchaseType, int price, Action onPaid)
    {
        var product = new ProductPurchaseType
        {
            Product = InAppProduct.Custom,
            CustomProductName = RepairItemNamePrefix + _partName,
            UseCustomPrice = true,
            CustomPrice = price,
            PurchaseType = purchaseType
        };

        var iabManager = Singleton<IABManager>.Instance;
        iabManager.ProductNamePurchaseActionTable[product.ItemName] = onPaid;
        iabManager.PurchaseProduct(product);
        iabManager.ProductNamePurchaseActionTable.Remove(product.ItemName);
    }

    private void Close()
    {
        Game.SaveUtility.SaveToDisk();
        Singleton<GarageMenu>.Instance.BackToPrevious();
    }
}

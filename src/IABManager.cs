/*
 * Routes in-app and virtual-currency purchases to reward handlers that change Game.StatsData.
 * Awake registers this singleton, builds the price lookup and the reverse SKU lookup, and
 * subscribes to the events of the backend held in BazaarManager. Store purchases go out through
 * that backend and come back by SKU to OnBillingCompleted, which finds the product and runs its
 * action from ProductTypePurchaseActionTable. Virtual purchases are charged against Cash or Gem
 * here, then use the same action table, with ProductNamePurchaseActionTable as a name-keyed
 * fallback. SKUs with no product are resolved through the stats data's table and raised as
 * UnknownSkuPurchased.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class IABManager : SingletonMono<IABManager> {
  /// <summary>
  /// Maps each product to the reward it grants; regular and discounted variants share a handler, so
  /// both give the same reward. Gem packs pass their own product to OnMoneyPackPurchased, which
  /// picks the gem amount from it.
  /// </summary>
  public readonly Dictionary<InAppProduct, Action> ProductTypePurchaseActionTable = new Dictionary<InAppProduct, Action> {
    {InAppProduct.TGMW2_Pack1, () => OnMoneyPackPurchased(InAppProduct.TGMW2_Pack1)},
    {InAppProduct.TGMW2_Pack2, () => OnMoneyPackPurchased(InAppProduct.TGMW2_Pack2)},
    {InAppProduct.TGMW2_Pack3, () => OnMoneyPackPurchased(InAppProduct.TGMW2_Pack3)},
    {InAppProduct.TGMW2_Pack4, () => OnMoneyPackPurchased(InAppProduct.TGMW2_Pack4)},
    {InAppProduct.TGMW2_Pack5, () => OnMoneyPackPurchased(InAppProduct.TGMW2_Pack5)},
    {InAppProduct.TGMW2_Pack6, () => OnMoneyPackPurchased(InAppProduct.TGMW2_Pack6)},
    {InAppProduct.TGMW2_Pack1_Discount, () => OnMoneyPackPurchased(InAppProduct.TGMW2_Pack1_Discount)},
    {InAppProduct.TGMW2_Pack2_Discount, () => OnMoneyPackPurchased(InAppProduct.TGMW2_Pack2_Discount)},
    {InAppProduct.TGMW2_Pack3_Discount, () => OnMoneyPackPurchased(InAppProduct.TGMW2_Pack3_Discount)},
    {InAppProduct.TGMW2_Pack4_Discount, () => OnMoneyPackPurchased(InAppProduct.TGMW2_Pack4_Discount)},
    {InAppProduct.TGMW2_Pack5_Discount, () => OnMoneyPackPurchased(InAppProduct.TGMW2_Pack5_Discount)},
    {InAppProduct.TGMW2_Pack6_Discount, () => OnMoneyPackPurchased(InAppProduct.TGMW2_Pack6_Discount)},
    {InAppProduct.TGMW2_2xRecord, OnRecord2XPurchased},
    {InAppProduct.TGMW2_2xLife, OnLife2XPurchased},
    {InAppProduct.TGMW2_2xCoin, OnCoin2XPurchased},
    {InAppProduct.TGMW2_2xSkill, OnXP2XPurchased},
    {InAppProduct.TGMW2_AllItems, OnAllBoosterPurchased},
    {InAppProduct.TGMW2_2xRecord_Discount, OnRecord2XPurchased},
    {InAppProduct.TGMW2_2xLife_Discount, OnLife2XPurchased},
    {InAppProduct.TGMW2_2xCoin_Discount, OnCoin2XPurchased},
    {InAppProduct.TGMW2_2xSkill_Discount, OnXP2XPurchased},
    {InAppProduct.TGMW2_AllItems_Discount, OnAllBoosterPurchased},
    {InAppProduct.UpgradeDistanceBooster, OnUpgradedDistanceBooster},
    {InAppProduct.UpgradeInvincibility, OnUpgradedInvincibility},
    {InAppProduct.UpgradePoliceTransform, OnUpgradedPoliceTransform},
    {InAppProduct.UpgradeNitro, OnUpgradedNitro},
    {InAppProduct.UpgradeRoller, OnUpgradedRoller},
    {InAppProduct.TGMW2_Pack1_Spec1, () => OnGemCarPackPurchase(2000, 5)},
    {InAppProduct.TGMW2_Pack1_Spec2, () => OnGemCarPackPurchase(5000, 6)},
    {InAppProduct.TGMW2_Pack1_Spec3, () => OnGemCarPackPurchase(7500, 7)},
    {InAppProduct.TGMW2_Fans_Pack1, OnFanItemPurchase}
  };
  /// <summary>
  /// Fallback keyed by item name, read by PurchaseVirtual only when the product enum has no entry
  /// in the table above; it starts empty.
  /// </summary>
  public readonly Dictionary<string, Action> ProductNamePurchaseActionTable = new Dictionary<string, Action>();
  /// <summary>
  /// Store SKU for each product, here the enum name itself; Awake inverts it into SkuProductTable,
  /// so every value must be distinct or ToDictionary throws.
  /// </summary>
  public readonly Dictionary<InAppProduct, string> ProductSkuTable = new Dictionary<InAppProduct, string> {
    {InAppProduct.TGMW2_Pack1, InAppProduct.TGMW2_Pack1.ToString()},
    {InAppProduct.TGMW2_Pack2, InAppProduct.TGMW2_Pack2.ToString()},
    {InAppProduct.TGMW2_Pack3, InAppProduct.TGMW2_Pack3.ToString()},
    {InAppProduct.TGMW2_Pack4, InAppProduct.TGMW2_Pack4.ToString()},
    {InAppProduct.TGMW2_Pack5, InAppProduct.TGMW2_Pack5.ToString()},
    {InAppProduct.TGMW2_Pack6, InAppProduct.TGMW2_Pack6.ToString()},
    {InAppProduct.TGMW2_2xRecord, InAppProduct.TGMW2_2xRecord.ToString()},
    {InAppProduct.TGMW2_2xLife, InAppProduct.TGMW2_2xLife.ToString()},
    {InAppProduct.TGMW2_2xCoin, InAppProduct.TGMW2_2xCoin.ToString()},
    {InAppProduct.TGMW2_2xSkill, InAppProduct.TGMW2_2xSkill.ToString()},
    {InAppProduct.TGMW2_AllItems, InAppProduct.TGMW2_AllItems.ToString()},
    {InAppProduct.TGMW2_Pack1_Discount, InAppProduct.TGMW2_Pack1_Discount.ToString()},
    {InAppProduct.TGMW2_Pack2_Discount, InAppProduct.TGMW2_Pack2_Discount.ToString()},
    {InAppProduct.TGMW2_Pack3_Discount, InAppProduct.TGMW2_Pack3_Discount.ToString()},
    {InAppProduct.TGMW2_Pack4_Discount, InAppProduct.TGMW2_Pack4_Discount.ToString()},
    {InAppProduct.TGMW2_Pack5_Discount, InAppProduct.TGMW2_Pack5_Discount.ToString()},
    {InAppProduct.TGMW2_Pack6_Discount, InAppProduct.TGMW2_Pack6_Discount.ToString()},
    {InAppProduct.TGMW2_2xRecord_Discount, InAppProduct.TGMW2_2xRecord_Discount.ToString()},
    {InAppProduct.TGMW2_2xLife_Discount, InAppProduct.TGMW2_2xLife_Discount.ToString()},
    {InAppProduct.TGMW2_2xCoin_Discount, InAppProduct.TGMW2_2xCoin_Discount.ToString()},
    {InAppProduct.TGMW2_2xSkill_Discount, InAppProduct.TGMW2_2xSkill_Discount.ToString()},
    {InAppProduct.TGMW2_AllItems_Discount, InAppProduct.TGMW2_AllItems_Discount.ToString()},
    {InAppProduct.TGMW2_Pack1_Spec1, InAppProduct.TGMW2_Pack1_Spec1.ToString()},
    {InAppProduct.TGMW2_Pack1_Spec2, InAppProduct.TGMW2_Pack1_Spec2.ToString()},
    {InAppProduct.TGMW2_Pack1_Spec3, InAppProduct.TGMW2_Pack1_Spec3.ToString()},
    {InAppProduct.TGMW2_Fans_Pack1, InAppProduct.TGMW2_Fans_Pack1.ToString()}
  };
  /// <summary>
  /// SKU strings as a flat array, built from the same enum names used in ProductSkuTable.
  /// </summary>
  public readonly string[] Skus = {
    InAppProduct.TGMW2_Pack1.ToString(),
    InAppProduct.TGMW2_Pack2.ToString(),
    InAppProduct.TGMW2_Pack3.ToString(),
    InAppProduct.TGMW2_Pack4.ToString(),
    InAppProduct.TGMW2_Pack5.ToString(),
    InAppProduct.TGMW2_Pack6.ToString(),
    InAppProduct.TGMW2_2xRecord.ToString(),
    InAppProduct.TGMW2_2xLife.ToString(),
    InAppProduct.TGMW2_2xCoin.ToString(),
    InAppProduct.TGMW2_2xSkill.ToString(),
    InAppProduct.TGMW2_AllItems.ToString(),
    InAppProduct.TGMW2_Pack1_Discount.ToString(),
    InAppProduct.TGMW2_Pack2_Discount.ToString(),
    InAppProduct.TGMW2_Pack3_Discount.ToString(),
    InAppProduct.TGMW2_Pack4_Discount.ToString(),
    InAppProduct.TGMW2_Pack5_Discount.ToString(),
    InAppProduct.TGMW2_Pack6_Discount.ToString(),
    InAppProduct.TGMW2_2xRecord_Discount.ToString(),
    InAppProduct.TGMW2_2xLife_Discount.ToString(),
    InAppProduct.TGMW2_2xCoin_Discount.ToString(),
    InAppProduct.TGMW2_2xSkill_Discount.ToString(),
    InAppProduct.TGMW2_Pack1_Spec1.ToString(),
    InAppProduct.TGMW2_Pack1_Spec2.ToString(),
    InAppProduct.TGMW2_Pack1_Spec3.ToString(),
    InAppProduct.TGMW2_Fans_Pack1.ToString()
  };

  /// <summary>
  /// Raised by OnUnknowProductPurchase with the info built for a SKU that has no InAppProduct
  /// mapping.
  /// </summary>
  public event Action<UnknowProductInfo> UnknownSkuPurchased;
  public event Action BillingOperationClosed;
  public event Action<PurchaseEvent> TransactionEvent;

  /// <summary>
  /// Rebuilt from Game.StatsData.EshantionsSkuInfoTable on every read, with the same keys; each
  /// entry copies the SKU and stores the coin type, amount, code and an Eshantion flag of true in
  /// ExtraInfo.
  /// </summary>
  public Dictionary<string, UnknowProductInfo> UnknowProductInfoTable {
    get {
      return Game.StatsData.EshantionsSkuInfoTable.ToDictionary(i => i.Key, i => {
        var unknowProductInfo = new UnknowProductInfo();
        unknowProductInfo.ProductSku = i.Value.ProductSku;
        unknowProductInfo.ExtraInfo["CoinType"] = i.Value.CoinType;
        unknowProductInfo.ExtraInfo["Amount"] = i.Value.Amount;
        unknowProductInfo.ExtraInfo["Code"] = i.Value.Code;
        unknowProductInfo.ExtraInfo["Eshantion"] = true;
        return unknowProductInfo;
      });
    }
  }

  /// <summary>
  /// Reads the property twice, so the table is built twice; nothing happens when the SKU is missing
  /// or there are no subscribers.
  /// </summary>
  public void OnUnknowProductPurchase(string sku) {
    if (UnknowProductInfoTable.ContainsKey(sku) && UnknownSkuPurchased != null) UnknownSkuPurchased.Invoke(UnknowProductInfoTable[sku]);
  }

  /// <summary>
  /// Unlocks the car package and its music for one garage slot and adds gems to both the balance
  /// and the lifetime total; for example TGMW2_Pack1_Spec2 passes 5000 and 6, giving 5000 gems and
  /// setting CarMusicsBought[6]. The music list is refreshed only if a MusicManager instance
  /// exists.
  /// </summary>
  static void OnGemCarPackPurchase(int gemAmount, int carIndex) {
    Game.StatsData.GetGarageCarState(carIndex).UnlockCarPackage();
    Game.StatsData.TotalGemPurchase += gemAmount;
    Game.StatsData.Gem += gemAmount;
    Game.StatsData.CarMusicsBought[carIndex] = true;
    if (SingletonMono<MusicManager>.HasInstance) SingletonMono<MusicManager>.Instance.UpdateAvaialbleMusics();
    Game.StatsData.PaidAnything = true;
  }

  /// <summary>
  /// Fixed grant of 700 gems to balance and lifetime total, plus the flag that records the fan
  /// item.
  /// </summary>
  static void OnFanItemPurchase() {
    Game.StatsData.TotalGemPurchase += 700;
    Game.StatsData.Gem += 700;
    Game.StatsData.FanItemPurchased = true;
    Game.StatsData.PaidAnything = true;
  }

  /// <summary>
  /// Each of the four doubler handlers sets one booster flag and marks that the player has paid.
  /// </summary>
  static void OnXP2XPurchased() {
    Game.StatsData.PaidAnything = true;
    Game.StatsData.BoosterItemXP = true;
  }

  static void OnCoin2XPurchased() {
    Game.StatsData.PaidAnything = true;
    Game.StatsData.BoosterItemCoin = true;
  }

  static void OnLife2XPurchased() {
    Game.StatsData.PaidAnything = true;
    Game.StatsData.BoosterItemHealth = true;
  }

  static void OnRecord2XPurchased() {
    Game.StatsData.PaidAnything = true;
    Game.StatsData.BoosterItemRecord = true;
  }

  /// <summary>
  /// Sets all four booster flags by calling each single handler in turn.
  /// </summary>
  static void OnAllBoosterPurchased() {
    OnXP2XPurchased();
    OnCoin2XPurchased();
    OnLife2XPurchased();
    OnRecord2XPurchased();
  }

  /// <summary>
  /// Marks one music entry as bought; the index must lie inside MusicsBought.
  /// </summary>
  void OnMusicPurchased(int musicIndex) {
    Game.StatsData.MusicsBought[musicIndex] = true;
  }

  static void OnUpgradedDistanceBooster() {
    OnUpgradePurchased(InAppProduct.UpgradeDistanceBooster);
  }

  static void OnUpgradedInvincibility() {
    OnUpgradePurchased(InAppProduct.UpgradeInvincibility);
  }

  static void OnUpgradedPoliceTransform() {
    OnUpgradePurchased(InAppProduct.UpgradePoliceTransform);
  }

  static void OnUpgradedNitro() {
    OnUpgradePurchased(InAppProduct.UpgradeNitro);
  }

  static void OnUpgradedRoller() {
    OnUpgradePurchased(InAppProduct.UpgradeRoller);
  }

  /// <summary>
  /// Raises the stored level for this upgrade by one, then sets it back to 5 when the comparison
  /// with 6 holds, so a purchase at the top level leaves it at 5.
  /// </summary>
  static void OnUpgradePurchased(InAppProduct item) {
    var value = Game.StatsData.GetUpgradeLevel(item);
    value.Value++;
    if (value == 6) value.Value = 5;
  }

  /// <summary>
  /// Refills energy to the current capacity.
  /// </summary>
  static void OnEnergyPurchased() {
    Game.StatsData.SetEnergy(Game.StatsData.EnergySize);
  }

  /// <summary>
  /// Adds one to capacity, up to 9, and one energy clamped to the new capacity; for example size 5
  /// with energy 2 becomes size 6 with energy 3, while size 9 returns before any change or
  /// EnergyChange event.
  /// </summary>
  static void OnEnergySizePurchased() {
    var energySize = Game.StatsData.EnergySize;
    if (energySize >= 9) return;
    Game.StatsData.EnergySize++;
    Game.StatsData.Energy = Mathf.Min(Game.StatsData.EnergySize, Game.StatsData.Energy + 1);
    Messaging.Game.Fire(EventGame.EnergyChange);
  }

  /// <summary>
  /// Consumable counters rise by one for each purchase.
  /// </summary>
  static void OnNitroPurchased() {
    Game.StatsData.NitroCount++;
  }

  static void OnSwitchPackPurchased() {
    Game.StatsData.SwitchCount++;
  }

  /// <summary>
  /// Gem amount per pack tier, each discounted product giving the same count as its regular one; a
  /// product outside the six tiers leaves gemAmount at 0 yet still sets PaidAnything. For example
  /// TGMW2_Pack3_Discount adds 1250 to both Gem and TotalGemPurchase.
  /// </summary>
  static void OnMoneyPackPurchased(InAppProduct inAppProduct) {
    int gemAmount = 0;
    switch (inAppProduct) {
      case InAppProduct.TGMW2_Pack1:
      case InAppProduct.TGMW2_Pack1_Discount:
        gemAmount = 220;
        break;
      case InAppProduct.TGMW2_Pack2:
      case InAppProduct.TGMW2_Pack2_Discount:
        gemAmount = 600;
        break;
      case InAppProduct.TGMW2_Pack3:
      case InAppProduct.TGMW2_Pack3_Discount:
        gemAmount = 1250;
        break;
      case InAppProduct.TGMW2_Pack4:
      case InAppProduct.TGMW2_Pack4_Discount:
        gemAmount = 2600;
        break;
      case InAppProduct.TGMW2_Pack5:
      case InAppProduct.TGMW2_Pack5_Discount:
        gemAmount = 7500;
        break;
      case InAppProduct.TGMW2_Pack6:
      case InAppProduct.TGMW2_Pack6_Discount:
        gemAmount = 15000;
        break;
    }
    Game.StatsData.TotalGemPurchase += gemAmount;
    Game.StatsData.Gem += gemAmount;
    Game.StatsData.PaidAnything = true;
  }

  /// <summary>
  /// Copies the event to a local so a handler removed between the check and the call cannot cause a
  /// null invocation.
  /// </summary>
  void OnBillingOperationClosed() {
    var handler = BillingOperationClosed;
    if (handler != null) handler();
  }
  /// <summary>
  /// Backend in use; Awake sets it to BazaarManager.
  /// </summary>
  InAppBillingManagerBase _billingManager;
  public InAppBillingManagerBase PlayPhoneManager;
  public InAppBillingManagerBase OpenIABManager;
  public InAppBillingManagerBase BazaarManager;

  /// <summary>
  /// Serialized price list; Awake turns it into VirtualProductPriceTable keyed by ItemName, so two
  /// entries with the same name would make ToDictionary throw.
  /// </summary>
  public VirtualGoodPrice[] VirtualProductPrices;
  public InAppProduct[] NonconsumableProducts;

  public Dictionary<string, VirtualGoodPrice> VirtualProductPriceTable;
  public Dictionary<string, InAppProduct> SkuProductTable;

  /// <summary>
  /// A later duplicate is destroyed before it touches any table, so only the first instance
  /// subscribes to the backend events. The survivor registers itself in both singleton holders and
  /// as InAppBillingManagerBase.Manager.
  /// </summary>
  void Awake() {
    if (SingletonMono<IABManager>.HasInstance) {
      Destroy(gameObject);
      return;
    }
    SingletonMono<IABManager>.Instance = this;
    Singleton<IABManager>.Instance = this;

    VirtualProductPriceTable = VirtualProductPrices.ToDictionary(vg => vg.ItemName, vg => vg);
    SkuProductTable = ProductSkuTable.ToDictionary(kv => kv.Value, kv => kv.Key);
    _billingManager = BazaarManager;
    // The backend is a MonoBehaviour whose GameObject is switched on here before its events are
    // hooked.
    Utility.CastExplicit<MonoBehaviour>(_billingManager).gameObject.SetActive(true);
    _billingManager.BillingOperationClosed += OnBillingOperationClosed;
    _billingManager.TransactionComplete += OnTransactionComplete;
    _billingManager.TransactionEvent += OnTransactionEvent;
    InAppBillingManagerBase.Manager = this;
  }

  /// <summary>
  /// Forwards backend tracking events to this class's own subscribers.
  /// </summary>
  void OnTransactionEvent(PurchaseEvent data) {
    if (TransactionEvent != null)
      TransactionEvent(data);
  }

  /// <summary>
  /// Adds the price the backend reports to the lifetime purchase total; no reward is granted here.
  /// </summary>
  void OnTransactionComplete(int price) {
    Game.StatsData.TotalPurchases += price;
  }

  /// <summary>
  /// Restore is skipped when the GameManager check returns true.
  /// </summary>
  public void RestorePurchases() {
    if (GameManager.IsLuckyPatcherInstalled(false)) return;
    _billingManager.RestorePurchases();
  }

  /// <summary>
  /// Passes the raw SKU straight to the backend, without the check used by the overload below.
  /// </summary>
  public void PurchaseProduct(string sku) {
    _billingManager.PurchaseProduct(sku);
  }

  /// <summary>
  /// When the GameManager check returns true the operation is closed at once, so listeners waiting
  /// on BillingOperationClosed still get a callback. Non-Bill types are paid in game currency; Bill
  /// goes to the store by product enum.
  /// </summary>
  public void PurchaseProduct(ProductPurchaseType product) {
    if (GameManager.IsLuckyPatcherInstalled(true)) {
      OnBillingOperationClosed();
      return;
    }
    if (product.PurchaseType != PurchaseType.Bill) {
      PurchaseVirtual(product);
      return;
    }
    _billingManager.PurchaseProduct(product.Product);
  }

  void PurchaseVirtual(ProductPurchaseType productType) {
    // Price comes from CustomPrice when set, otherwise from the Cash or Gold column of
    // VirtualProductPriceTable, which throws if ItemName has no entry. Every non-Cash type, Gold
    // included, is charged in Gem.
    var price = productType.UseCustomPrice ? productType.CustomPrice : productType.PurchaseType == PurchaseType.Cash ? VirtualProductPriceTable[productType.ItemName].CashPrice : VirtualProductPriceTable[productType.ItemName].GoldPrice;
    var balance = productType.PurchaseType == PurchaseType.Cash ? Game.StatsData.Cash : Game.StatsData.Gem;
    // A negative price or too small a balance closes the operation with nothing charged or
    // granted; for example a cash balance of 300 against a price of 500 stops here.
    if (price < 0 || balance < price) {
      OnBillingOperationClosed();
      return;
    }
    if (productType.PurchaseType == PurchaseType.Cash)
      Game.StatsData.Cash -= price;
    else
      Game.StatsData.Gem -= price;

    // The currency label is "Gem" only for Gold; every other type is reported as "Coin".
    Messaging.Analytic.Fire(EventAnalytic.VirtualPurchase, new VirtualPurchaseInfo {ItemName = productType.ItemName, Price = price, Currency = productType.PurchaseType == PurchaseType.Gold ? "Gem" : "Coin"});
    // The product enum wins over the item name; if neither table has an entry the currency is
    // still spent and saved.
    if (ProductTypePurchaseActionTable.ContainsKey(productType.Product)) {
      ProductTypePurchaseActionTable[productType.Product]();
    }
    else if (ProductNamePurchaseActionTable.ContainsKey(productType.ItemName)) {
      ProductNamePurchaseActionTable[productType.ItemName]();
    }
    // Saves after the charge and reward, then closes the operation so listeners know it is done.
    Game.SaveUtility.SaveToDisk(false);
    OnBillingOperationClosed();
  }

  void PurchaseNitro() {
    Game.StatsData.NitroCount++;
  }

  /// <summary>
  /// Called with the SKU of a completed store purchase. A known SKU with no action, or with a null
  /// action, grants nothing; a SKU missing from SkuProductTable is passed on as an unknown product.
  /// </summary>
  public void OnBillingCompleted(string productSku) {
    if (SkuProductTable.ContainsKey(productSku)) {
      var p = SkuProductTable[productSku];

      if (ProductTypePurchaseActionTable.ContainsKey(p)) {
        var action = ProductTypePurchaseActionTable[p];
        if (action != null)
          action();
      }
    }
    else {
      OnUnknowProductPurchase(productSku);
    }
  }
}

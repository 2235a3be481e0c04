/*
 * Describes a purchasable item and derives the item name used to identify it.
 */
using System;

[Serializable]
public class ItemUpgradeDefinition {
  public InAppProduct Product = InAppProduct.None;
  public bool UseCustomPrice;
  public int CustomPrice;
  public string CustomProductName;
  public bool Upgradable;
  public int UpgradeLevel;

  public string ItemName {
    get {
      if (Product == InAppProduct.Custom) {
        return CustomProductName;
      }
      if (Upgradable) {
        return GetUpgradableItemName(Product, UpgradeLevel);
      }
      return Product.ToString();
    }
  }

  /// <summary>
  /// Appends the level to the product name, so UpgradeNitro at level 3 becomes "UpgradeNitro-U3".
  /// </summary>
  public static string GetUpgradableItemName(InAppProduct product, int upgradeLevel) {
    return string.Format("{0}-U{1}", product, upgradeLevel);
  }
}

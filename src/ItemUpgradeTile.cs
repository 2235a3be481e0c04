/*
 * Displays one upgradable item: lit dots for its current level, and either its gem price for the
 * next level or a completed graphic. Pressing upgrade spends gems, logs a virtual purchase, raises
 * the level and saves, or opens the store when gems fall short.
 */
using UnityEngine;

public class ItemUpgradeTile : MonoBehaviour
{
    public InAppProduct UpgradeType;
    public tk2dTextMesh PriceText = null;

    public GameObject PurchaseButtonRoot = null;
    public GameObject UpgradeCompleteGraphic = null;

    public GameObject[] LevelDots;

    /// <summary>
    /// Obtained from StatsData by Init; the upgrade handler raises its Value and then saves.
    /// </summary>
    BoxedValueType<int> _currentLevel;
    int _upgradePrice = 0;

	public void Init () 
    {
        _currentLevel = Game.StatsData.GetUpgradeLevel(UpgradeType);
      
        UpdateUI();
	}

    void UpdateUI()
    {
        UpdateLevelDots();

        _upgradePrice = 0;
        // The item is maxed once the next level reaches LevelCount: with a count of 5, level 4
        // shows the completed graphic and keeps a price of 0.
        if (_currentLevel+1 >= ItemUpgradeSetting.LevelCount)
        {
            PurchaseButtonRoot.SetActive(false);
            UpgradeCompleteGraphic.SetActive(true);
        }
        else
        {
            _upgradePrice = SingletonMono<IABManager>.Instance.VirtualProductPriceTable[ItemUpgradeDefinition.GetUpgradableItemName(UpgradeType, _currentLevel + 1)].GoldPrice;
            Utility.SetText(PriceText, _upgradePrice);
        }
    }

    void OnUpgradePressed()
    {
        if(Game.StatsData.Gem >= _upgradePrice)
        {
            Game.StatsData.Gem -= _upgradePrice;

            Messaging.Analytic.Fire(EventAnalytic.VirtualPurchase,new VirtualPurchaseInfo
                                        {
                                            ItemName = UpgradeType + "_L" + (_currentLevel + 1),
                                            Price = _upgradePrice,
                                            Currency = "Gem"
                                        } );
            _currentLevel.Value++;
            Game.SaveUtility.SaveToDisk(true);
            UpdateUI();
        }
        else
        {
            SingletonMono<StoreMenu>.Instance.ShowStorePage(StoreMenu.Page.Switch);
        }        
    }

    void UpdateLevelDots()
    {
        for (int i = 0; i < LevelDots.Length; i++)
        {
            // Dot i is lit when i+1 is at most the level, so level 2 lights dots 0 and 1.
            LevelDots[i].SetActive(i+1 <= _currentLevel);
        }
    }
}

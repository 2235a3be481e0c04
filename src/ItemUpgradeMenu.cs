/*
 * Showing the menu makes each upgrade tile re-read its level and price from current stats.
 */
using UnityEngine;

public class ItemUpgradeMenu : SingletonMono<ItemUpgradeMenu>
{
    public ItemUpgradeTile[] UpgradeTiles =  null;

    public void Show()
    {
        foreach (var itemUpgradeTile in UpgradeTiles)
        {
            itemUpgradeTile.Init();
        }
    }
}

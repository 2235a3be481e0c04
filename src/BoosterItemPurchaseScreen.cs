/*
 * Booster shop shown before a run: ShowMenu wires each button once, prices it from the design
 * price table and hides the in-game HUD. A press spends gems, adds the cost to the expense stats,
 * sends analytics, saves, and sets the booster flag on Player, after which that button turns
 * active and ignores further presses. With too few gems the store opens instead. CloseMenu
 * restores the HUD unless a tutorial is running, then asks Player to apply the bought boosters.
 */
using System;
using UnityEngine;

public class BoosterItemPurchaseScreen : SingletonMono<BoosterItemPurchaseScreen>
{
    public BoosterItemPurchaseButton[] BoosterItemButtons;
    public GameObject ScreenRoot;

    private bool _initialized;

    private void Awake()
    {
        Instance = this;
    }

    public void ShowMenu()
    {
        Init();
        ScreenRoot.SetActive(true);
        foreach (var hudObject in SingletonMono<ReferenceManagerInGame>.Instance.Hud)
        {
            hudObject.SetActive(false);
        }
    }

    public void CloseMenu()
    {
        ScreenRoot.SetActive(false);
        // While a tutorial runs the HUD is left hidden; TutorialManager's finish step fades it
        // back in.
        if (!SingletonMono<Game>.Instance.TutorialRunning)
        {
            foreach (var hudObject in SingletonMono<ReferenceManagerInGame>.Instance.Hud)
            {
                hudObject.SetActive(true);
            }
        }
        Player.Instance.InitBoosters();
    }

    public void Init()
    {
        // Runs only once, because subscribing again would add a second handler to each button, and
        // one press would then charge twice.
        if (_initialized)
        {
            return;
        }

        _initialized = true;
        foreach (var boosterItemPurchaseButton in BoosterItemButtons)
        {
            boosterItemPurchaseButton.Click += ItemButton_Click;
            Utility.SetText(boosterItemPurchaseButton.PriceText, GameDesignSettings.Instance.BoosterItemPriceTable[boosterItemPurchaseButton.BoosterType].SingleRunPrice);
        }
        UpdateItemButtonState();
    }

    private void UpdateItemButtonState()
    {
        // Copies Player's booster flags onto the buttons; a booster type not listed here throws
        // ArgumentOutOfRangeException.
        foreach (var boosterItemPurchaseButton in BoosterItemButtons)
        {
            switch (boosterItemPurchaseButton.BoosterType)
            {
                case BoosterItem.Distance:
                    boosterItemPurchaseButton.Active = Player.Instance.BoosterItemDistance;
                    break;
                case BoosterItem.Health:
                    boosterItemPurchaseButton.Active = Player.Instance.BoosterItemHealth;
                    break;
                case BoosterItem.Coin:
                    boosterItemPurchaseButton.Active = Player.Instance.BoosterItemCoin;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    private void ItemButton_Click(BoosterItem boosterType)
    {
        // When GameManager.IsLuckyPatcherInstalled() returns true, the press is ignored and
        // nothing is charged.
        if (GameManager.IsLuckyPatcherInstalled())
        {
            return;
        }

        var priceTable = GameDesignSettings.Instance.BoosterItemPriceTable[boosterType];
        // Example: with 30 gems and a price of 25, the price is added to that booster's expense
        // total and gems drop to 5. Analytics logs "StartBooster.Coin" for the coin booster, and
        // the save is written before the flag is set.
        if (Game.StatsData.Gem >= priceTable.SingleRunPrice)
        {
            switch (boosterType)
            {
                case BoosterItem.Distance:
                    Game.StatsData.TotalExpenseGemFor2XDistance += priceTable.SingleRunPrice;
                    break;
                case BoosterItem.Health:
                    Game.StatsData.TotalExpenseGemForExtraHealth += priceTable.SingleRunPrice;
                    break;
                case BoosterItem.Coin:
                    Game.StatsData.TotalExpenseGemFor2XCoin += priceTable.SingleRunPrice;
                    break;
            }
            Game.StatsData.Gem -= priceTable.SingleRunPrice;
            Messaging.Analytic.Fire(EventAnalytic.VirtualPurchase, new VirtualPurchaseInfo { ItemName = "StartBooster." + boosterType, Price = priceTable.SingleRunPrice, Currency = "Gem" });
            Game.SaveUtility.SaveToDisk(false);
            OnItemPurchased(boosterType);
        }
        else
        {
            OpenStoreMenu();
        }
    }

    private void OnItemPurchased(BoosterItem item)
    {
        switch (item)
        {
            case BoosterItem.Distance:
                Player.Instance.BoosterItemDistance = true;
                break;
            case BoosterItem.Health:
                Player.Instance.BoosterItemHealth = true;
                break;
            case BoosterItem.Coin:
                Player.Instance.BoosterItemCoin = true;
                break;
        }
        // Refreshing after the flag is set turns the bought button active, which blocks a second
        // purchase of the same booster.
        UpdateItemButtonState();
    }

    private void OpenStoreMenu()
    {
        SingletonMono<StoreMenuManager>.Instance.ShowStoreMenu(StoreMenu.Page.Switch);
    }
}

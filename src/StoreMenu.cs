/*
 * Runs the store screen: switches between tabbed pages, fills each page's prices and button
 * states, and starts purchases. Tab changes, page-selected handlers, purchase callbacks and
 * StoreMenuManager all go through ShowStorePage. ShowStorePage counts and saves a store visit,
 * sets up the requested page, and cross-fades page objects only when the page changes.
 * _currentPage is shared by every method here. CloseMenu sets it back to None, so the next
 * ShowStorePage always treats its page as new. Purchase handlers on the billing manager subscribe
 * per purchase and remove themselves when they fire.
 */
using System.Collections.Generic;
using UnityEngine;


public class StoreMenu : SingletonMono<StoreMenu>
{
    /// <summary>
    /// The order must match the toggle buttons, because a tab's selected index is cast straight to
    /// Page and back. None is the state for no page shown.
    /// </summary>
    public enum Page
    {
        Switch,
        Item,
        Upgrade,
        Music,
        Fuel,
        Hub,
        Xchange,
        None
    }

    /// <summary>
    /// Text slots for the item and fuel pages; InitFuelPage writes the energy price and the time
    /// left until refill.
    /// </summary>
    [System.Serializable]
    public class ItemPageInfo
    {
        public tk2dTextMesh NitroCashPriceText;
        public tk2dTextMesh NitroCountText;
        public tk2dTextMesh SwitchGoldPriceText;
        public tk2dTextMesh SwitchCountText;
        public tk2dTextMesh EnergyTimeText;
        public tk2dTextMesh EnergyGoldPriceText;
    }

    [System.Serializable]
    public class PageGameObject
    {
        public Page Page;
        public GameObject PageObject;
    }

    public ItemPageInfo ItemPageInfos;

    public PageGameObject[] PageGameObjects;

    public GameObject MenuRoot;

    public tk2dUIToggleButtonGroup ToggleButtonGroup;

    public ItemUpgradeMenu UpgradeItemMenu;

    public ItemUpgradeUIGroup[] ItemUpgradeUis;

    /// <summary>
    /// Makes sure click handlers are added once; prices and dots are still refreshed on every call.
    /// </summary>
    private bool _upgradePageInitialized;

    private Page _currentPage = Page.None;

    #region Upgrade

    /// <summary>
    /// Shows the price of the next level, current plus one, and lights one progress dot per level
    /// owned.
    /// </summary>
    private void InitUpgradePage()
    {
        foreach (var uiGroup in ItemUpgradeUis)
        {
            var curUpgradeLevel = Game.StatsData.GetUpgradeLevel(uiGroup.Product);
            var itemName = ItemUpgradeDefinition.GetUpgradableItemName(uiGroup.Product, curUpgradeLevel + 1);
            var cash = Singleton<IABManager>.Instance.VirtualProductPriceTable[itemName].CashPrice;
            var gold = Singleton<IABManager>.Instance.VirtualProductPriceTable[itemName].GoldPrice;

            Utility.SetText(uiGroup.CashPrice, cash, true);
            Utility.SetText(uiGroup.GoldPrice, gold, true);

            // Needs at least five children under ProgressDotsRoot; at level 3, children 0, 1 and 2
            // are shown and 3 and 4 are hidden.
            for (var i = 0; i < 5; i++)
            {
                uiGroup.ProgressDotsRoot.GetChild(i).gameObject.SetActive(i + 1 <= curUpgradeLevel);
            }
        }

        if (_upgradePageInitialized)
        {
            return;
        }

        _upgradePageInitialized = true;

        foreach (var uiGroup in ItemUpgradeUis)
        {
            // Copy into a local so each lambda captures its own group; in older C# versions the
            // foreach variable is shared across iterations, so every handler would see the last
            // group.
            var group = uiGroup;
            group.CashBuy.OnClick += () => OnUpgradePressed(group.Product, PurchaseType.Cash);
            group.GoldBuy.OnClick += () => OnUpgradePressed(group.Product, PurchaseType.Gold);
        }
    }


    /// <summary>
    /// Level 5 is the cap; otherwise it buys the next level, so from level 2 it requests
    /// UpgradeLevel 3.
    /// </summary>
    private void OnUpgradePressed(InAppProduct item, PurchaseType purchaseType)
    {
        var currentLevel = Game.StatsData.GetUpgradeLevel(item);

        if (currentLevel == 5)
        {
            return;
        }

        OnPurchaseProduct(new ProductPurchaseType
        {
            Product = item,
            PurchaseType = purchaseType,
            Upgradable = true,
            UpgradeLevel = currentLevel + 1
        });
    }

    #endregion

    /// <summary>
    /// Only the first instance registers and subscribes; any later instance returns before adding a
    /// second OnTabChange handler.
    /// </summary>
    private void Awake()
    {
        if (!HasInstance)
        {
            Instance = this;
        }
        else
        {
            return;
        }

        ToggleButtonGroup.OnChange += OnTabChange;
    }

    private Vector3 _downPos;

    private bool _pressReset;

    public tk2dUIItem GemPageRootUiItem;

    /// <summary>
    /// On the Switch page, once a held press moves more than about 3.16 pixels (squared distance
    /// over 10), the pending presses under GemPageRootUiItem are cleared. _pressReset makes this
    /// happen once per press.
    /// </summary>
    private void Update()
    {
        if (_currentPage == Page.Switch)
        {
            if (Input.GetMouseButtonDown(0))
            {
                _downPos = Input.mousePosition;
                _pressReset = false;
            }

            if (!_pressReset && Input.GetMouseButton(0))
            {
                if ((Input.mousePosition - _downPos).sqrMagnitude > 10.0f)
                {
                    _pressReset = true;
                    tk2dUIManager.Instance.OverrideClearAllChildrenPresses(GemPageRootUiItem);
                }
            }
        }
    }

    /// <summary>
    /// Relies on the toggle order matching the Page enum.
    /// </summary>
    private void OnTabChange(tk2dUIToggleButtonGroup uiToggleButtonGroup)
    {
        ShowStorePage((Page) uiToggleButtonGroup.SelectedIndex);
    }

    /// <summary>
    /// One-shot handler: it refreshes whatever page is open so new balances show, then removes
    /// itself; OnPurchaseProduct adds it again for each purchase.
    /// </summary>
    private void OnBillingOperationClosed()
    {
        ShowStorePage(_currentPage);
        Singleton<IABManager>.Instance.BillingOperationClosed -= OnBillingOperationClosed;
    }

    /// <summary>
    /// Refreshes only on a successful transaction but always unsubscribes, so a failed purchase
    /// leaves no handler behind.
    /// </summary>
    private void OnTransactionComplete(PurchaseEvent evt)
    {
        if (evt.Success)
        {
            ShowStorePage(_currentPage);
        }
        Singleton<IABManager>.Instance.TransactionEvent -= OnTransactionComplete;
    }

    /// <summary>
    /// Every call, including the refreshes after a purchase, fires the store stat event, increments
    /// StoreScreen and saves. Pages with no case here (Switch, Hub, Xchange, None) get no setup.
    /// </summary>
    public void ShowStorePage(Page newPage)
    {
        ToggleButtonGroup.SelectedIndex = (int) newPage;
        MenuRoot.SetActive(true);
        Messaging.Stats.Fire(EventStatChange.StoreScreen);
        Game.StatsData.StoreScreen++;
        Game.SaveUtility.SaveToDisk(false);
        switch (newPage)
        {
            case Page.Upgrade:
                UpgradeItemMenu.Show();
                break;
            case Page.Item:
                InitItemPage();
                break;
            case Page.Fuel:
                InitFuelPage();
                break;
            case Page.Music:
                InitMusicPage();
                break;
        }

        // Fades the root in, using the opposite flag to the one CloseMenu uses to hide it.
        Utility.FadeGUIElements(MenuRoot, false, 0.2f, 0f);

        // Page objects cross-fade only on a change. Coming from None, the first loop finds nothing
        // to hide unless an entry is mapped to None.
        if (_currentPage != newPage)
        {
            foreach (var pageGameObject in PageGameObjects)
            {
                if (pageGameObject.Page == _currentPage)
                {
                    Utility.FadeGUIElements(pageGameObject.PageObject, true, 0.3f, 0f);
                    break;
                }
            }

            foreach (var pageGameObject in PageGameObjects)
            {
                if (pageGameObject.Page == newPage)
                {
                    Utility.FadeGUIElements(pageGameObject.PageObject, false, 0.3f, 0f);
                    break;
                }
            }
            _currentPage = newPage;
        }
    }


    /// <summary>
    /// Hides the current page object at once and sets the page back to None, so the next
    /// ShowStorePage fades in whatever page it is given.
    /// </summary>
    public void CloseMenu()
    {
        Utility.FadeGUIElements(MenuRoot, true, 0.3f, 0f);
        // The manager's handler deactivates its UI root.
        if (SingletonMono<StoreMenuManager>.HasInstance)
        {
            SingletonMono<StoreMenuManager>.Instance.OnStoreMenuClose();
        }

        foreach (var pageGameObject in PageGameObjects)
        {
            if (pageGameObject.Page == _currentPage)
            {
                pageGameObject.PageObject.SetActive(false);
                break;
            }
        }
        _currentPage = Page.None;
    }

    public ScrollArea MusicScrollArea;

    /// <summary>
    /// The scroll area gets one row per music entry.
    /// </summary>
    private void InitMusicPage()
    {
        MusicScrollArea.Init(GameDesignSettings.Instance.MusicDataBase.MusicInfos.Length, true);
    }

    /// <summary>
    /// Each handler opens its fixed page through ShowStorePage, so counting, saving and fading
    /// happen the same way as for a tab change.
    /// </summary>
    private void OnUpgradePageSelected()
    {
        ShowStorePage(Page.Upgrade);
    }

    private void OnItemPageSelected()
    {
        ShowStorePage(Page.Item);
    }

    private void OnFuelPageSelected()
    {
        ShowStorePage(Page.Fuel);
    }

    private void OnMusicPageSelected()
    {
        ShowStorePage(Page.Music);
    }

    private void OnGoldPageSelected()
    {
        ShowStorePage(Page.Switch);
    }

    private void OnXchangePageSelected()
    {
        ShowStorePage(Page.Xchange);
    }

    public ProductPurchaseButton[] ItemPurchaseButtons;

    public ProductPurchaseButton FuelRefillButton;

    public ProductPurchaseButton FuelSizeButton;

    /// <summary>
    /// Once all boosters are owned, every button is disabled. Otherwise each button is disabled if
    /// its own booster is owned. The AllItems entry is false in this branch, so that button stays
    /// enabled. Buttons whose product is not in the dictionary keep their current state.
    /// </summary>
    private void InitItemPage()
    {
        #region Item Inventory

        if (Game.StatsData.AllBoostersPurchased)
        {
            foreach (var productPurchaseButton in ItemPurchaseButtons)
            {
                productPurchaseButton.Disable = true;
            }
        }
        else
        {
            var productDic = new Dictionary<InAppProduct, bool>
            {
                {InAppProduct.TGMW2_2xCoin, Game.StatsData.BoosterItemCoin},
                {InAppProduct.TGMW2_2xLife, Game.StatsData.BoosterItemHealth},
                {InAppProduct.TGMW2_2xRecord, Game.StatsData.BoosterItemRecord},
                {InAppProduct.TGMW2_2xSkill, Game.StatsData.BoosterItemXP},
                {InAppProduct.TGMW2_AllItems, Game.StatsData.AllBoostersPurchased}
            };
        
            foreach (var productPurchaseButton in ItemPurchaseButtons)
            {
                if (productDic.ContainsKey(productPurchaseButton.Product.Product))
                {
                    productPurchaseButton.Disable = productDic[productPurchaseButton.Product.Product];
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Both buttons are enabled first so a state set on an earlier visit is cleared. Refill is then
    /// disabled when energy is full, and the time text shows "-:-:-". Size is disabled at the
    /// maximum.
    /// </summary>
    private void InitFuelPage()
    {
        Utility.SetText(ItemPageInfos.EnergyGoldPriceText, GameDesignSettings.Instance.EnergyFillPrice, true);
        Utility.SetText(ItemPageInfos.EnergyTimeText, EnergyRefillRemainingTime, true);
        FuelRefillButton.Button.enabled = true;
        FuelSizeButton.Button.enabled = true;
        if (Game.StatsData.Energy >= Game.StatsData.EnergySize)
        {
            Utility.SetText(ItemPageInfos.EnergyTimeText, "-:-:-", false);
            FuelRefillButton.Button.enabled = false;
        }

        if (Game.StatsData.EnergySize >= GameDesignSettings.MaxEnergySize)
        {
            FuelSizeButton.Button.enabled = false;
        }
    }

    /// <summary>
    /// Seconds to the next refill are the interval minus elapsed seconds modulo the interval. With
    /// an interval of 600 and 1450 seconds elapsed, 1450 % 600 = 250, leaving 350 seconds, which
    /// prints "00:05:50". When energy is full the text is "00:00:00".
    /// </summary>
    public string EnergyRefillRemainingTime
    {
        get
        {
            return (Game.StatsData.Energy < Game.StatsData.EnergySize
                ? new System.TimeSpan(0, 0,
                    GameDesignSettings.Instance.EnergyRefillInterval -
                    (int)(SingletonMono<InternetTime>.Instance.CurrentTime - Game.StatsData.EnergyLastRefillTime).TotalSeconds %
                    GameDesignSettings.Instance.EnergyRefillInterval)
                : new System.TimeSpan(0, 0, 0)).ToString();
        }
    }

    /// <summary>
    /// Bill purchases hand straight to the billing manager and listen for both the closed and the
    /// transaction events. Other types check the wallet first and listen only for the closed event.
    /// </summary>
    public void OnPurchaseProduct(ProductPurchaseType product)
    {
        if (product.PurchaseType == PurchaseType.Bill)
        {
            Singleton<IABManager>.Instance.BillingOperationClosed += OnBillingOperationClosed;
            Singleton<IABManager>.Instance.TransactionEvent += OnTransactionComplete;
            Singleton<IABManager>.Instance.PurchaseProduct(product);
        }
        else
        {
            // A custom price wins over the table. Otherwise Gold reads the gold price and any
            // other type reads the cash price for ItemName.
            var price = product.UseCustomPrice
                ? product.CustomPrice
                : product.PurchaseType == PurchaseType.Gold
                    ? Singleton<IABManager>.Instance.VirtualProductPriceTable[product.ItemName].GoldPrice
                    : Singleton<IABManager>.Instance.VirtualProductPriceTable[product.ItemName].CashPrice;
            // Gold spends gems and any other type spends cash. For example, a 500 price with 320
            // in the wallet passes a shortfall of 180.
            var wallet = product.PurchaseType == PurchaseType.Gold ? Game.StatsData.Gem : Game.StatsData.Cash;

            if (wallet < price)
            {
                ShowNotEnoughMoney(price - wallet, product);
            }
            else
            {
                Singleton<IABManager>.Instance.BillingOperationClosed += OnBillingOperationClosed;
                Singleton<IABManager>.Instance.PurchaseProduct(product);
            }
        }
    }

    public GameObject NotEnoughMoneyDialogue;

    public tk2dTextMesh NotEnoughText;

    /// <summary>
    /// The message says "Cash" only for the Cash type and "Gold" for any other.
    /// </summary>
    private void ShowNotEnoughMoney(int remain, ProductPurchaseType product)
    {
        Utility.SetText(NotEnoughText,
            string.Format("Not Enough {0}.", product.PurchaseType == PurchaseType.Cash ? "Cash" : "Gold"), false);
        NotEnoughMoneyDialogue.SetActive(true);
    }

    private void OnNotEnoughDialogueClose()
    {
        NotEnoughMoneyDialogue.SetActive(false);
    }
}

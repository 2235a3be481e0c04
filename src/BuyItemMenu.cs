/*
 * Purchase panel for garage items. SetupMenu either shows a level lock or fills in the description
 * and prices and picks which buy buttons appear, storing the item and a success callback;
 * SetupTuningMenu reuses it with tuning sprites. A buy press stores the currency and price in
 * shared fields. Buy then checks the balance, logs the expense by item category, deducts the
 * price, saves, runs the callback at most once and refreshes the main menu stats.
 */
using System;
using UnityEngine;

public class BuyItemMenu : MonoBehaviour
{
    public GameObject GoldBuyButton;
    public GameObject GoldBuyButtonCenter;
    public GameObject CashBuyButton;
    public tk2dTextMesh GoldPriceText;
    public tk2dTextMesh GoldPriceTextCenter;
    public tk2dTextMesh CashPriceText;

    private Action _onPurchaseSuccess;
    private VirtualPrice _product;
    private int _goldPrice;
    private int _cashPrice;


    public GameObject LockGroup;
    public GameObject OpenGroup;
    public GameObject NormalContentRoot;
    public GameObject TuneContentRoot;
    public tk2dTextMesh DescriptionText;
    public tk2dSprite Icon;
    public tk2dSprite TuneIcon;
    public tk2dSprite TuneLevelSprite;

    private string AssetTextNameByItemName(string itemName)
    {
        itemName = itemName.ToLower();
        if (itemName.Contains("car"))
        {
            return "MenuGarage.Car";
        }

        if (itemName.Contains("material"))
        {
            return "MenuGarage.Color";
        }

        if (itemName.Contains("body"))
        {
            return "MenuGarage.Kit";
        }

        if (itemName.Contains("wheel"))
        {
            return "MenuGarage.Wheel";
        }

        if (itemName.Contains("spoiler"))
        {
            return "MenuGarage.Spoiler";
        }

        if (itemName.Contains("music"))
        {
            return "MenuGarage.Music";
        }

        return string.Empty;
    }

    public void SetupMenu(VirtualPrice product, Action onPurchaseSuccess)
    {
        _product = product;
        // Car items keep their current icon; every other item gets the product's sprite.
        if (!product.ItemName.ToLower().Contains("car"))
        {
            Icon.SetSprite(product.SpriteName);
        }

        // In the locked branch only the lock text and the groups change, so the callback and
        // prices from any earlier setup stay as they were.
        if (Game.StatsData.Level < product.PlayerLevel)
        {
            LockGroup.SetActive(true);

            Utility.SetPlainText(DescriptionText,
                                 LocalizationManager.Instance.GetText("MenuGarage.AssetLock", product.PlayerLevel,
                                                                      LocalizationManager.Instance.GetTextWithoutNbidi(
                                                                          AssetTextNameByItemName(product.ItemName))));
            OpenGroup.SetActive(false);
        }
        else
        {
            TuneContentRoot.SetActive(false);
            NormalContentRoot.SetActive(true);

            LockGroup.SetActive(false);

            var text = LocalizationManager.Instance.GetTextWithoutNbidi(AssetTextNameByItemName(product.ItemName));

            Utility.SetPlainText(DescriptionText,
                                 LocalizationManager.Instance.GetText("MenuGarage.AssetBuying", text));
            OpenGroup.SetActive(true);

            _onPurchaseSuccess = onPurchaseSuccess;
            _cashPrice = product.CashPrice;
            Utility.SetText(CashPriceText, _cashPrice);
            // The cash button appears only for a positive cash price.
            CashBuyButton.SetActive(_cashPrice > 0);

            _goldPrice = product.GoldPrice;
            Utility.SetText(GoldPriceText, _goldPrice);
            Utility.SetText(GoldPriceTextCenter, _goldPrice);

            // Gold button layout: with no gold price both gold buttons are hidden; with both
            // prices the side gold button sits next to cash; with gold alone the centered button
            // is used. Example: gold 50 and cash 0 show only GoldBuyButtonCenter.
            if (_goldPrice <= 0)
            {
                GoldBuyButton.SetActive(false);
                GoldBuyButtonCenter.SetActive(false);
            }
            else
            {
                if (_cashPrice > 0)
                {
                    GoldBuyButton.SetActive(true);
                    GoldBuyButtonCenter.SetActive(false);
                }
                else
                {
                    GoldBuyButton.SetActive(false);
                    GoldBuyButtonCenter.SetActive(true);
                }
            }
        }
        
    }



    /// <summary>
    /// Runs the normal setup, then replaces the content with tuning icons; items above the player's
    /// level keep the locked state.
    /// </summary>
    public void SetupTuningMenu(VirtualPrice product, Action onPurchaseSuccess, int levelSpriteId, int tuneIconSpriteId)
    {
        _product = product;

        SetupMenu(product, onPurchaseSuccess);


        // Hides the normal content that SetupMenu may have turned on, so only the tuning icons
        // show.
        NormalContentRoot.SetActive(false);

        TuneIcon.SetSprite(tuneIconSpriteId);
        TuneLevelSprite.SetSprite(levelSpriteId);

        TuneContentRoot.SetActive(true);

        LockGroup.SetActive(Game.StatsData.Level < product.PlayerLevel);
        OpenGroup.SetActive(Game.StatsData.Level >= product.PlayerLevel);
    }

    /// <summary>
    /// _usingGem and _price are set by the press handlers and read by Buy and UpdateLogStats, so a
    /// press must set both before Buy runs.
    /// </summary>
    private bool _usingGem;

    private void OnGoldBuyPressed()
    {
        _usingGem = true;
        _price = _goldPrice;
        Buy();
    }

    private void OnCashBuyPressed()
    {
        _usingGem = false;
        _price = _cashPrice;
        Buy();
    }

    private int _price;

    private void Buy()
    {
        // Compares the chosen balance, gems or cash, with the stored price; on a shortfall nothing
        // is deducted, logged or saved.
        var currentPrice = _usingGem ? Game.StatsData.Gem : Game.StatsData.Cash;
        if (currentPrice < _price)
        {
            OnInsufficentMoney();
        }
        else
        {
            // Stats and analytics are logged before the deduction and use the same _price that is
            // then subtracted.
            UpdateLogStats(_product.ItemName, _usingGem);
            if (_usingGem)
            {
                Game.StatsData.Gem = Game.StatsData.Gem - _price;
            }
            else
            {
                Game.StatsData.Cash = Game.StatsData.Cash - _price;
            }
            Game.SaveUtility.SaveToDisk(false);
            OnPurchaseFinished();
            Singleton<MainMenu>.Instance.UpdateStatsInfoHud();
        }
    }

    private void UpdateLogStats(string itemName, bool gemBuy)
    {
        // Analytics names the cash currency "Coin". Expense totals are then chosen by the first
        // keyword in the order car, body, spoiler, wheel, material, so a music item such as
        // "Music_C_3" matches none and is only sent to analytics.
        Messaging.Analytic.Fire(EventAnalytic.VirtualPurchase,
                                new VirtualPurchaseInfo {ItemName = itemName, Price = _price, Currency = gemBuy ? "Gem" : "Coin"});
        itemName = itemName.ToLower();
        if (itemName.Contains("car"))
        {
            if (gemBuy)
            {
                Game.StatsData.TotalExpenseGemForCar += _price;
            }
            else
            {
                Game.StatsData.TotalExpenseCoinForCar += _price;
            }
        }
        else if (itemName.Contains("body"))
        {
            if (gemBuy)
            {
                Game.StatsData.TotalExpenseGemForKit += _price;
            }
            else
            {
                Game.StatsData.TotalExpenseCoinForKit += _price;
            }
        }
        else if (itemName.Contains("spoiler"))
        {
            if (gemBuy)
            {
                Game.StatsData.TotalExpenseGemForSpoiler += _price;
            }
            else
            {
                Game.StatsData.TotalExpenseCoinForSpoiler += _price;
            }
        }
        else if (itemName.Contains("wheel"))
        {
            if (gemBuy)
            {
                Game.StatsData.TotalExpenseGemForWheel += _price;
            }
            else
            {
                Game.StatsData.TotalExpenseCoinForWheel += _price;
            }
        }
        else if (itemName.Contains("material"))
        {
            if (gemBuy)
            {
                Game.StatsData.TotalExpenseGemForColor += _price;
            }
            else
            {
                Game.StatsData.TotalExpenseCoinForColor += _price;
            }
        }
    }

    private void OnInsufficentMoney()
    {
    }

    private void OnPurchaseFinished()
    {
        // The callback is cleared before it runs, so it fires at most once per setup, and a
        // callback that sets up the menu again keeps the callback it just stored.
        Action copy = _onPurchaseSuccess;
        _onPurchaseSuccess = null;
        if (copy != null)
        {
            copy();
        }
    }
}

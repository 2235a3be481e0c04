/*
 * Picks a weighted random special offer the player can still use, fills either the gem-pack or the
 * item-pack layout with its localized texts and prices, and starts a purchase on buy. A successful
 * purchase of that product hides the screen and notifies the end menu.
 */
using UnityEngine;

public class SpecialOfferScreen : MonoBehaviour
{
    public tk2dTextMesh OfferPriceOffText;
    public tk2dTextMesh OfferPriceText;

    public GameObject GemPackGroup;
    public tk2dTextMesh GemPackNameText;
    public tk2dTextMesh GemPackFreeGemtText;
    public tk2dTextMesh GemPackPriceText;

    public GameObject ItemPackGroup;
    public tk2dTextMesh ItemPackNameText;
    public tk2dTextMesh ItemPackPriceText;

    private SpecialOffer _offer;

    public void Show()
    {
        _offer = SelectSpecialOffer();
        SetupSpecialOfferScreen();
        gameObject.SetActive(true);
    }

    private void OnBuyPress()
    {
        // Subscribes before starting the purchase so the transaction result reaches
        // OnTransactionEvent.
        IABManager.Instance.TransactionEvent += OnTransactionEvent;
        IABManager.Instance.PurchaseProduct(new ProductPurchaseType
            {
                Product = _offer.Product,
                PurchaseType = PurchaseType.Bill
            });
    }

    private void OnTransactionEvent(PurchaseEvent purchaseEvent)
    {
        // The purchase counts only if it succeeded and its item name equals the offer's product
        // name, ignoring case.
        if (string.Equals(purchaseEvent.ItemName, _offer.Product.ToString(), System.StringComparison.CurrentCultureIgnoreCase) && purchaseEvent.Success)
        {
            Close();
        }
    }

    private void Close()
    {
        gameObject.SetActive(false);
        EndMenu.Instance.OnOfferScreenClose();
    }

    private SpecialOffer SelectSpecialOffer()
    {
        // Gem packs always join the bag; an item offer is skipped when all boosters are purchased
        // or when the player already has the booster that product grants.
        SpecialOffer[] offers = GameDesignSettings.Instance.SpecialOfferSetting.SpecialOffers;

        ShuffleBag<SpecialOffer> shuffleBag = new ShuffleBag<SpecialOffer>();


        foreach (SpecialOffer offer in offers)
        {
            if (!offer.GemPack)
            {
                if (Game.StatsData.AllBoostersPurchased)
                {
                    continue;
                }

                if (offer.Product == InAppProduct.TGMW2_2xLife && Game.StatsData.BoosterItemHealth)
                {
                    continue;
                }

                if (offer.Product == InAppProduct.TGMW2_2xRecord && Game.StatsData.BoosterItemRecord)
                {

                    continue;
                }

                if (offer.Product == InAppProduct.TGMW2_2xSkill && Game.StatsData.BoosterItemXP)
                {
                    continue;
                }

                if (offer.Product == InAppProduct.TGMW2_2xCoin && Game.StatsData.BoosterItemCoin)
                {
                    continue;
                }
            }

            // Each kept offer is weighted by its Probability, and Next returns one draw from the
            // bag.
            shuffleBag.AddEntity(offer, offer.Probability);
        }

        return shuffleBag.Next();
    }

    private void SetupSpecialOfferScreen()
    {
        // Item-pack text meshes are the default and gem packs swap in their own pair, so one set
        // of SetText calls fills either layout.
        tk2dTextMesh nameText = ItemPackNameText;
        tk2dTextMesh priceText = ItemPackPriceText;

        if (_offer.GemPack)
        {
            nameText = GemPackNameText;
            priceText = GemPackPriceText;
            Utility.SetText(GemPackFreeGemtText, LocalizationManager.Instance.GetText(_offer.FreeGemTextName), false);
        }

        // Only the group matching the offer type stays active.
        GemPackGroup.SetActive(_offer.GemPack);
        ItemPackGroup.SetActive(!_offer.GemPack);
        Utility.SetText(nameText, LocalizationManager.Instance.GetText(_offer.TitleName), false);
        Utility.SetText(priceText, LocalizationManager.Instance.GetText(_offer.PriceName), false);
        // Price and percent off are set from the offer's own strings, not looked up through
        // localization.
        Utility.SetText(OfferPriceText, _offer.Price, true);
        Utility.SetText(OfferPriceOffText, _offer.PercentOff, true);
    }
}

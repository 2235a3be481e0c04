/*
 * One row of the music store, filled from MusicStore.AvailableMusics by its position. It shows a
 * price and purchase button, or for owned tracks a block toggle. Buying spends gems, records
 * ownership under the row index and refreshes both the row and MusicManager's playlist.
 */
using UnityEngine;

public class MusicPurchaseScrollItem : ScrollItem
{
    public tk2dSprite SongIcon;
    public tk2dTextMesh ArtistName;
    public tk2dTextMesh SongName;
    public tk2dTextMesh PriceText;
    public ProductPurchaseButton PurchaseButton;
    public GameObject BoughtUI;
    public GameObject PurchaseButtonUI;
    public tk2dUIToggleButton BlockToggle;

    private int _itemIdnex;
    private MusicInfo _musicInfo;

    public override void Init (int itemIndex)
    {
        base.Init(itemIndex);

        _itemIdnex = itemIndex;
        _musicInfo = MusicStore.Instance.AvailableMusics[itemIndex];
        // Zero price counts as owned, which covers the car tracks MusicStore appends with price
        // set to 0.
        var bought = Game.StatsData.MusicsBought.ContainsKey(itemIndex) || _musicInfo.Price == 0;
        if (bought)
        {
            // The toggle is only synced for owned rows, since unowned rows hide BoughtUI.
            BlockToggle.IsOn = Game.StatsData.BlockedSongs.ContainsKey(_musicInfo.Clip.name);
        }
        BoughtUI.SetActive(bought);
        PurchaseButtonUI.SetActive(!bought);

        Utility.SetText(ArtistName , LocalizationManager.Instance.GetText(_musicInfo.ArtistName), false);
        Utility.SetText(SongName, LocalizationManager.Instance.GetText(_musicInfo.SongName), false);
        SongIcon.SetSprite(_musicInfo.IconSpriteName);
        Utility.SetText(PriceText, _musicInfo.Price, true);
        PurchaseButton.Button.enabled = !bought;
        if (!bought)
        {
            // Removing before adding keeps a single handler when Init runs again on the same row,
            // as it does after a purchase.
            PurchaseButton.Button.OnClick -= OnPurchasePress;
            PurchaseButton.Button.OnClick += OnPurchasePress;
        }
    }

    private void OnPurchasePress ()
    {
        // Short of gems, the player is sent to the gold store and nothing is charged.
        if (Game.StatsData.Gem < _musicInfo.Price)
        {
            MainMenu.Instance.OnGoldStoreMenuSelected();
        }
        else
        {
            Game.StatsData.Gem -= _musicInfo.Price;
            // The row index doubles as the MusicsBought key, which MusicManager reads as an index
            // into MusicInfos.
            Game.StatsData.MusicsBought[_itemIdnex] = true;
            Init(_itemIdnex);
            // The item is named by row, e.g. Music_4 for index 4.
            Messaging.Analytic.Fire(EventAnalytic.VirtualPurchase, new VirtualPurchaseInfo()
            {
                ItemName = string.Format("Music_{0}", _itemIdnex),
                Price = _musicInfo.Price,
                Currency = "Gem"
            });
            MusicManager.Instance.UpdateAvaialbleMusics();
            Game.SaveUtility.SaveToDisk(false);
        }

    }

    /// <summary>
    /// Either change is followed by a rebuild so the playlist drops or regains the clip.
    /// </summary>
    private void OnToggleBlockPress (tk2dUIToggleButton toggle)
    {
        if (toggle.IsOn)
        {
            MusicManager.Instance.BlockMusic(_musicInfo.Clip.name);
        }
        else
        {
            MusicManager.Instance.UnBlockMusic(_musicInfo.Clip.name);
        }
        MusicManager.Instance.UpdateAvaialbleMusics();
    }

    /// <summary>
    /// Runs once: it refreshes the row and unsubscribes itself.
    /// </summary>
    private void OnBillingOperationClosed ()
    {
        Init(_itemIdnex);
        IABManager.Instance.BillingOperationClosed -= OnBillingOperationClosed;
    }
}

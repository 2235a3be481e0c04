/*
 * Runs the energy shop, where the player spends gems on a full refill or a larger energy capacity,
 * or watches a rewarded video for one energy. Init recomputes prices and button states from
 * Game.StatsData and GameDesignSettings. It runs on Show, on each EnergyChange message, and after
 * each purchase. FixedUpdate keeps the refill countdown current while energy is below capacity.
 * The video path subscribes to GameManager's two ad-completion events for one ad and drops both in
 * the completion handler or in OnDestroy. A purchase the player can't afford sends them to a store
 * menu instead.
 */
#region

using UnityEngine;
using System;

#endregion

public class EnergyShopMenu : SingletonMono<EnergyShopMenu>
{
    public GameObject NextTimeFillGroup;
    public tk2dTextMesh NextFillTimeText;
    public EnergyItemButton FillButton;
    public EnergyItemButton SizeUpgradeButton;
    public GameObject VideoEnergyGroup;
    public GameObject VideoActive;
    public GameObject VideoDisable;
    /// <summary>
    /// Set on the first accepted video press; once true, later presses return early.
    /// </summary>
    private bool _videoEnergyPressed;

    private void Start()
    {
        // Init reruns on every EnergyChange message while this menu exists; OnDestroy pairs this
        // with UnRegister.
        Messaging.Game.Register(EventGame.EnergyChange, Init);
    }

    private void OnDestroy()
    {
        Messaging.Game.UnRegister(EventGame.EnergyChange, Init);
        // GameManager may already be gone during teardown, so Instance is only touched when
        // HasInstance is true.
        if (SingletonMono<GameManager>.HasInstance)
        {
            // OnVideoEnergyPressed wires the same handler to both events, so both must be removed
            // here.
            SingletonMono<GameManager>.Instance.AdPlayVideoComplete -= OnAdPlayVideoComplete;
            SingletonMono<GameManager>.Instance.TapSellAdComplete -= OnAdPlayVideoComplete;
        }
    }

    public void Show()
    {
        gameObject.SetActive(true);
        Init();
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void Init()
    {
        // The upgrade price is the table entry for the next size, or 0 when EnergySize + 1 is past
        // the end of EnergySizeUpgradePrices. With 4 prices and EnergySize 2, the price is entry
        // 3. With EnergySize 3, index 4 is out of range, so the price is 0, and the check below
        // treats that as no upgrade.
        SizeUpgradeButton.Price = (Game.StatsData.EnergySize + 1 < GameDesignSettings.Instance.EnergySizeUpgradePrices.Length)
            ? GameDesignSettings.Instance.EnergySizeUpgradePrices[Game.StatsData.EnergySize + 1]
            : 0;
        FillButton.Price = GameDesignSettings.Instance.EnergyFillPrice;
        
        Utility.SetText(SizeUpgradeButton.PriceText, SizeUpgradeButton.Price);
        Utility.SetText(FillButton.PriceText, FillButton.Price);
        Utility.SetText(NextFillTimeText, EnergyRefillRemainingTime);

        // Both buttons are re-enabled first, so the checks below only ever turn them off.
        FillButton.Button.enabled = true;
        SizeUpgradeButton.Button.enabled = true;
        FillButton.EnergyUI.Init(Game.StatsData.EnergySize, Game.StatsData.Energy);

        // At full energy a refill has no effect, so the countdown, the fill button and its price
        // are hidden. FixedUpdate shows the countdown again once energy falls below capacity.
        if (Game.StatsData.Energy >= Game.StatsData.EnergySize)
        {
            NextTimeFillGroup.SetActive(false);
            FillButton.Button.enabled = false;
            FillButton.PriceGroup.SetActive(false);
        }
        else
        {
            FillButton.PriceGroup.SetActive(true);
        }

        // The upgrade is disabled when there is no price or the size has reached MaxEnergySize.
        // Its gauge then shows the current size as full; otherwise it previews size + 1 as full.
        if (SizeUpgradeButton.Price <= 0 || Game.StatsData.EnergySize >= GameDesignSettings.MaxEnergySize)
        {
            SizeUpgradeButton.Button.enabled = false;
            SizeUpgradeButton.PriceGroup.SetActive(false);
            SizeUpgradeButton.EnergyUI.Init(Game.StatsData.EnergySize, Game.StatsData.EnergySize);
        }
        else
        {
            SizeUpgradeButton.EnergyUI.Init(Game.StatsData.EnergySize + 1, Game.StatsData.EnergySize + 1);
        }
        UpdateVideoEnergyButton();
    }

    private void UpdateVideoEnergyButton()
    {
        VideoEnergyGroup.SetActive(true);
        VideoActive.SetActive(SingletonMono<GameManager>.Instance.VideoEnergyAvailable());
        // VideoDisable always takes the opposite state of VideoActive, so exactly one of them
        // shows.
        VideoDisable.SetActive(!VideoActive.activeSelf);            
    }

    private void FixedUpdate()
    {
        // The countdown text is refreshed each physics step, but only while energy is below
        // capacity.
        if (Game.StatsData.Energy < Game.StatsData.EnergySize)
        {
            Utility.SetText(NextFillTimeText, EnergyRefillRemainingTime);
            NextTimeFillGroup.SetActive(true);
        }
    }

    private void OnUpgradeSizePressed()
    {
        // When the price is affordable, gems are deducted, the size grows by one and energy is
        // refilled to the new size; the result is saved and the UI rebuilt. For example, Gem 50
        // with price 30 leaves 20 gems, and size 3 becomes 4 with energy 4. Otherwise the player
        // goes to MainMenu's gold store, or, without a MainMenu, this menu hides and the
        // StoreMenuManager store opens.
        if (SizeUpgradeButton.Price <= Game.StatsData.Gem)
        {
            Game.StatsData.Gem -= SizeUpgradeButton.Price;
            Game.StatsData.EnergySize++;
            Game.StatsData.SetEnergy(Game.StatsData.EnergySize);
            Game.SaveUtility.SaveToDisk();
            Init();
        }
        else if (SingletonMono<MainMenu>.HasInstance)
        {
            SingletonMono<MainMenu>.Instance.OnGoldStoreMenuSelected();
        }
        else if (SingletonMono<StoreMenuManager>.HasInstance)
        {
            Hide();
            SingletonMono<StoreMenuManager>.Instance.ShowStoreMenu(StoreMenu.Page.Switch);
        }
    }


    private void OnFillEnergyPressed()
    {
        if (FillButton.Price <= Game.StatsData.Gem)
        {
            // The refill charges EnergyFillPrice, sets energy to EnergySize and marks
            // EnergyWasFull before saving.
            Game.StatsData.Gem -= FillButton.Price;
            Game.StatsData.SetEnergy(Game.StatsData.EnergySize);
            Game.StatsData.EnergyWasFull = true;
            Game.SaveUtility.SaveToDisk();
            Init();
        }
        else if (SingletonMono<MainMenu>.HasInstance)
        {
            SingletonMono<MainMenu>.Instance.OnGoldStoreMenuSelected();
        }
        else if (SingletonMono<StoreMenuManager>.HasInstance)
        {
            Hide();
            SingletonMono<StoreMenuManager>.Instance.ShowStoreMenu(StoreMenu.Page.Switch);
        }
    }

    public string EnergyRefillRemainingTime
    {
        get
        {
            TimeSpan timeSpan = GameManager.GetEnergyRefillRemainingTime();
            // Only Minutes and Seconds are formatted, each padded to two digits, so hours are
            // dropped: a span of 1:05:07 shows as "05:07".
            return string.Format("{0:D2}:{1:D2}", timeSpan.Minutes, timeSpan.Seconds);
        }
    }

    private void OnVideoEnergyPressed()
    {
        // The press is ignored when no video energy is available or when a press has already been
        // accepted.
        if (!SingletonMono<GameManager>.Instance.VideoEnergyAvailable()) return;
        if (_videoEnergyPressed) return;
        _videoEnergyPressed = true;
        // Removing each handler before adding it keeps exactly one subscription per event, even if
        // one is still attached from an earlier press.
        SingletonMono<GameManager>.Instance.AdPlayVideoComplete -= OnAdPlayVideoComplete;
        SingletonMono<GameManager>.Instance.AdPlayVideoComplete += OnAdPlayVideoComplete;
        SingletonMono<GameManager>.Instance.TapSellAdComplete -= OnAdPlayVideoComplete;
        SingletonMono<GameManager>.Instance.TapSellAdComplete += OnAdPlayVideoComplete;
        
        // GlobalSettings.TapsellFirst picks which ad source is tried first, and the other serves
        // as the fallback. If neither has an ad, nothing is shown.
        if (GlobalSettings.TapsellFirst)
        {
            if (SingletonMono<GameManager>.Instance.TapSellAdAvailable) 
                SingletonMono<GameManager>.Instance.ShowTapSell();
            else if (ir.adPlay.plugin.adPlay.checkAdAvailability(true))
                ir.adPlay.plugin.adPlay.showAd(true);
        }else
        {
            if (ir.adPlay.plugin.adPlay.checkAdAvailability(true))
                ir.adPlay.plugin.adPlay.showAd(true);
            else if (SingletonMono<GameManager>.Instance.TapSellAdAvailable)
                SingletonMono<GameManager>.Instance.ShowTapSell();
        }        
    }

    private void OnAdPlayVideoComplete(bool success)
    {           
        // Both events are dropped on any completion, so later ads shown elsewhere can't grant
        // energy through this menu.
        SingletonMono<GameManager>.Instance.AdPlayVideoComplete -= OnAdPlayVideoComplete;
        SingletonMono<GameManager>.Instance.TapSellAdComplete -= OnAdPlayVideoComplete;
        // Energy is granted only on success, and VideoEnergyAvailable is checked again at that
        // moment.
        if (success && SingletonMono<GameManager>.Instance.VideoEnergyAvailable()) GiveVideoEnergy();
    }

    private void GiveVideoEnergy()
    {
        Game.StatsData.EnergyWasFull = false;
        // Energy is set to exactly 1 rather than increased by one, and EnergyWasFull is cleared.
        Game.StatsData.SetEnergy(1);
        UpdateVideoEnergyButton();
        Game.SaveUtility.SaveToDisk();
    }

    /// <summary>
    /// Serializable so the inspector can assign the four fields. Price is an auto-property, which
    /// Unity doesn't serialize, so only Init sets it at runtime.
    /// </summary>
    [Serializable]
    public class EnergyItemButton
    {
        public tk2dUIItem Button;
        public GameObject PriceGroup;
        public tk2dTextMesh PriceText;
        public EnergyGUI EnergyUI;

        public int Price { get; set; }
    }
}

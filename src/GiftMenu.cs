/*
 * Runs the gift hub: per-type gift buttons, a daily gift gated by a time fetched from the network,
 * and a rewarded-ad gift served by either of two ad providers. Opening the hub refreshes the
 * buttons and starts the time check. Completion from either ad provider draws a reward, adds it to
 * gems or cash, queues the time and refreshes the hub. GiftDaily stamps a claim with the static
 * CurrentUtcTime that the time check sets.
 */
using UnityEngine;
using System.Collections;
using System;

public class GiftMenu : Menu
{
    public enum SubMenu
    {
        Hub,
        DailyGift,
    }


    public GiftButton[] GiftButtons =  null;

    public GameObject DailyGiftButtonOn = null;
    public GameObject DailyGiftButtonOff = null;

    public GameObject AdPlayGiftButtonOn = null;
    public GameObject AdPlayGiftButtonOff = null;

    public GiftDaily DailyGiftMenu = null;

    /// <summary>
    /// Holds MaxValue until the time check succeeds, and only that success can turn the daily
    /// button on.
    /// </summary>
    public static DateTime CurrentUtcTime = DateTime.MaxValue;

    public override void Start()
    {
        base.Start();

        // Removing before adding keeps at most one subscription of each handler from this menu;
        // both providers share the same two handlers.
        SingletonMono<GameManager>.Instance.AdPlayVideoComplete -= OnAdPlayVideoComplete;
        SingletonMono<GameManager>.Instance.AdPlayVideoComplete += OnAdPlayVideoComplete;

        SingletonMono<GameManager>.Instance.AdPlayAdAvailable-= OnAdPlayAdAvailable;
        SingletonMono<GameManager>.Instance.AdPlayAdAvailable+= OnAdPlayAdAvailable;


        SingletonMono<GameManager>.Instance.TapSellAdComplete -= OnAdPlayVideoComplete;
        SingletonMono<GameManager>.Instance.TapSellAdComplete += OnAdPlayVideoComplete;

        SingletonMono<GameManager>.Instance.TapSellAvailable -= OnAdPlayAdAvailable;
        SingletonMono<GameManager>.Instance.TapSellAvailable += OnAdPlayAdAvailable;
    }

    private void OnAdPlayAdAvailable()
    {
        UpdateAdPlayButton();
    }

    private void OnDestroy()
    {
        if (SingletonMono<GameManager>.HasInstance)
        {
            SingletonMono<GameManager>.Instance.AdPlayVideoComplete -= OnAdPlayVideoComplete;
            SingletonMono<GameManager>.Instance.AdPlayAdAvailable -= OnAdPlayAdAvailable;

            SingletonMono<GameManager>.Instance.TapSellAdComplete -= OnAdPlayVideoComplete;
            SingletonMono<GameManager>.Instance.TapSellAvailable -= OnAdPlayAdAvailable;
        }
    }

    /// <summary>
    /// A false result grants nothing; otherwise a fresh bag is filled from AdPlayGiftProbabilities,
    /// each entry weighted by its Probabilty, and one gift is drawn.
    /// </summary>
    private void OnAdPlayVideoComplete(bool success)
    {
        if (!success)
        {
            return;
        }

        var shuffleBag = new ShuffleBag<GameDesignSettings.GiftProbabilityPair>();
        foreach (var giftProbabilityPair in GameDesignSettings.Instance.AdPlayGiftProbabilities)
        {
            shuffleBag.AddEntity(giftProbabilityPair, giftProbabilityPair.Probabilty);
        }

        var gift = shuffleBag.Next();

        if (gift.Gem)
        {
            Game.StatsData.Gem += gift.Amount;
        }
        else
        {
            Game.StatsData.Cash += gift.Amount;
        }

        // UpdateAdPlayButton reads these queued local times to limit how often the ad reward is
        // offered.
        Game.StatsData.LastAdPlayGifts.Enqueue(DateTime.Now);

        Game.SaveUtility.SaveToDisk(false);

        InitHub();
    }
	public void Show () 
    {
        OpenMenu(SubMenu.Hub.ToString());
	}

    private void InitHub()
    {
        foreach (var giftButton in GiftButtons)
        {
            giftButton.Init();
        }

        // The daily button shows as off until the check below succeeds; if the request errors or
        // the text doesn't parse, it stays off.
        DailyGiftButtonOn.SetActive(false);
        DailyGiftButtonOff.SetActive(true);

        // Starting by name lets StopCoroutine cancel a check still running from an earlier hub
        // opening, so only one runs.
        StopCoroutine("CheckDailyGiftAvailablity");
        StartCoroutine("CheckDailyGiftAvailablity");

        UpdateAdPlayButton();
    }

    IEnumerator CheckDailyGiftAvailablity()
    {
        WWW www = new WWW("http://www.timeapi.org/utc/now");

        yield return www;

        DateTime time;
        if (string.IsNullOrEmpty(www.error) && DateTime.TryParse(www.text, out time))
        {
            CurrentUtcTime = time.ToUniversalTime();

            var canGet = CanGetDailyGift(CurrentUtcTime);

            DailyGiftButtonOn.SetActive(canGet);
            DailyGiftButtonOff.SetActive(!canGet);
        }
    }

    /// <summary>
    /// The button is on when either provider has an ad, unless three or more rewards are queued and
    /// the oldest is under 3 hours old. Only one expired entry is dropped per call: with entries 4,
    /// 2 and 1 hours old, the 4-hour one goes and the button stays on.
    /// </summary>
    private void UpdateAdPlayButton()
    {
        if (!ir.adPlay.plugin.adPlay.checkAdAvailability(true) && !SingletonMono<GameManager>.Instance.TapSellAdAvailable)
        {
            AdPlayGiftButtonOn.SetActive(false);
            AdPlayGiftButtonOff.SetActive(true);
        }
        else
        {
            AdPlayGiftButtonOn.SetActive(true);
            AdPlayGiftButtonOff.SetActive(false);
            if (Game.StatsData.LastAdPlayGifts.Count > 2)
            {
                var minDate = Game.StatsData.LastAdPlayGifts.Peek();
                if ((DateTime.Now - minDate).TotalHours >= 3)
                {
                    Game.StatsData.LastAdPlayGifts.Dequeue();
                    Game.SaveUtility.SaveToDisk(false);
                }
                else
                {
                    AdPlayGiftButtonOn.SetActive(false);
                    AdPlayGiftButtonOff.SetActive(true);
                }
            }
        }
    }

    void OnDailyGiftPress()
    {
        OpenMenu(SubMenu.DailyGift.ToString());
    }

    void OnAdPlayPress()
    {
        // TapsellFirst decides which provider is tried first; if neither has an ad, the press does
        // nothing.
        if (GlobalSettings.TapsellFirst)
        {
            if (SingletonMono<GameManager>.Instance.TapSellAdAvailable)
            {
                SingletonMono<GameManager>.Instance.ShowTapSell();
            }
            else if (ir.adPlay.plugin.adPlay.checkAdAvailability(true))
            {
                ir.adPlay.plugin.adPlay.showAd(true);
            }
        }
        else
        {
            if (ir.adPlay.plugin.adPlay.checkAdAvailability(true))
            {
                ir.adPlay.plugin.adPlay.showAd(true);
            }
            else if (SingletonMono<GameManager>.Instance.TapSellAdAvailable)
            {
                SingletonMono<GameManager>.Instance.ShowTapSell();
            }
        }
    }

    public override void OnMenuChanged()
    {
        base.OnMenuChanged();

        if (CurrentMenu == SubMenu.Hub.ToString())
        {
            InitHub();
        }

        // Opening the daily gift submenu awards the gift at once through GiftDaily.Show.
        if (CurrentMenu == SubMenu.DailyGift.ToString())
        {
            DailyGiftMenu.Show();
        }
    }

    /// <summary>
    /// Compares year, then month, then day, so a time on the same or an earlier calendar day
    /// returns false and any later day returns true, whatever the hour. A last claim late in one
    /// month and a current time early in the next returns true at the month step.
    /// </summary>
    public static bool CanGetDailyGift(DateTime currentTime)
    {
        if (currentTime.Year > Game.StatsData.LastDailyGiftTime.Year)
        {
            return true;
        }
        if (currentTime.Year < Game.StatsData.LastDailyGiftTime.Year)
        {
            return false;
        }
        if (currentTime.Month > Game.StatsData.LastDailyGiftTime.Month)
        {
            return true;
        }
        if (currentTime.Month < Game.StatsData.LastDailyGiftTime.Month)
        {
            return false;
        }
        if (currentTime.Day > Game.StatsData.LastDailyGiftTime.Day)
        {
            return true;
        }        
        
        return false;
    }



    public override void OnExit()
    {
        base.OnExit();
        SingletonMono<MainMenu>.Instance.OnMainMenu();
    }


    /// <summary>
    /// Uses InternetTime's clock rather than CurrentUtcTime and asks only the adPlay provider for
    /// an ad.
    /// </summary>
    public static bool HasAnyGift()
    {
        return CanGetDailyGift(SingletonMono<InternetTime>.Instance.CurrentTime) || ir.adPlay.plugin.adPlay.checkAdAvailability(true);
    }
}

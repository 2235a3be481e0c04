/*
 * Reveals the daily gift: each Show draws one gift from the gem-gift probability table, shows its
 * amount with a gem or coin icon, plays the gift animation and adds it to gems or cash. The claim
 * is stamped with the time GiftMenu last fetched. GiveEshantion only displays a package amount and
 * icon and changes no stats.
 */
using System;
using UnityEngine;

public class GiftDaily : MonoBehaviour
{
    public string GemIconName = string.Empty;
    public string CoinIconName = string.Empty;

    public tk2dTextMesh GiftAmountText = null;
    public tk2dSprite GiftSprite = null;

    int _giftAmount = 0;
    bool _gem = false;

    public Animation Animation = null;

    public void Show()
    {
        _hasGave = false;
        
        Animation.Rewind("gift");

        OnPress();
    }

    /// <summary>
    /// Blocks a second award from repeated presses; only Show clears it, so each Show pays exactly
    /// once.
    /// </summary>
    bool _hasGave = false;

    void OnPress()
    {
        if (_hasGave)
        {
            return;
        }

        _hasGave = true;

        var shuffleBag = new ShuffleBag<GameDesignSettings.GiftProbabilityPair>();
        foreach (var giftProbabilityPair in GameDesignSettings.Instance.GemGiftProbabilities)
        {
            shuffleBag.AddEntity(giftProbabilityPair, giftProbabilityPair.Probabilty);
        }

        var gift = shuffleBag.Next();

        _gem = gift.Gem;
        _giftAmount = gift.Amount;

        Utility.SetText(GiftAmountText, _giftAmount);

        GiftSprite.SetSprite(_gem ? GemIconName : CoinIconName);

        Animation.Play("gift");

        GiveGift(GiftMenu.CurrentUtcTime);
    }

  

    void GiveGift(DateTime currentTime)
    {
        if (_gem)
        {
            Game.StatsData.Gem += _giftAmount;
        }
        else
        {
            Game.StatsData.Cash += _giftAmount;
        }

        // CanGetDailyGift compares against this stamp, so the next gift waits for a later calendar
        // day.
        Game.StatsData.LastDailyGiftTime = currentTime;

        Game.SaveUtility.SaveToDisk(false);
    }

    public void GiveEshantion()
    {
        _gem = !SingletonMono<Eshantion>.Instance.PackageInfo.CoinType;

        Animation.Rewind("gift");

        Utility.SetText(GiftAmountText, SingletonMono<Eshantion>.Instance.PackageInfo.Amount);

        GiftSprite.SetSprite(_gem ? GemIconName : CoinIconName);

        Animation.Play("gift");
    }
}

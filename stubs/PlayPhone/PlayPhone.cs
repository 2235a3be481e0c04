// Stand-in for the PlayPhone plug-in (Plugin, MyPlay, Billing, PurchaseDetails): no PlayPhone service runs
// here. Plugin keeps its tracking count and logs; a purchase is cancelled in a later frame and a restore
// finds nothing.
using System;
using UnityEngine;

namespace PlayPhone
{
    public class PurchaseDetails
    {
        public string ItemId;
    }

    public static class Plugin
    {
        public static int TrackingCount { get; private set; }

        public static void Init()
        {
            Debug.Log("[PlayPhone] Init: no PlayPhone service on this device");
        }

        public static void IncrementTracking()
        {
            TrackingCount++;
        }

        public static void DecrementTracking()
        {
            TrackingCount--;
        }

        public static void ShowIcon()
        {
            Debug.Log("[PlayPhone] ShowIcon");
        }
    }

    public static class MyPlay
    {
        public static void UnlockAchievement(string achievementId)
        {
            Debug.Log("[PlayPhone] UnlockAchievement " + achievementId);
        }
    }

    public static class Billing
    {
        public static event Action<PurchaseDetails> OnSuccess;
        public static event Action<string> OnError;
        public static event Action OnCancel;
        public static event Action<PurchaseDetails> OnRestore;

        public static void Purchase(string itemId)
        {
            EngineLoop.Post(() =>
            {
                var handler = OnCancel;
                if (handler != null) handler();
            });
        }

        /// <summary>Nothing was bought, so OnRestore is never raised.</summary>
        public static void RestorePurchases()
        {
        }
    }
}

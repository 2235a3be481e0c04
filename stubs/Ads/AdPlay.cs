// Stand-in for the adPlay video ad plug-in (ir.adPlay.plugin.adPlay): no ad is ever available; a request to
// show one answers through the failure callback given to init, in a later frame.
using System;
using UnityEngine;

namespace ir.adPlay.plugin
{
    public static class adPlay
    {
        static Action<bool> _onVideoComplete;
        static Action _onInstallationComplete;
        static Action<bool> _onAdAvailable;
        static Action _onAdFail;

        public static bool TestMode { get; private set; }

        public static void init(string appId, string appKey, Action<bool> onVideoComplete, Action onInstallationComplete,
            Action<bool> onAdAvailable, Action onAdFail)
        {
            _onVideoComplete = onVideoComplete;
            _onInstallationComplete = onInstallationComplete;
            _onAdAvailable = onAdAvailable;
            _onAdFail = onAdFail;
        }

        public static void setTestMode(bool testMode)
        {
            TestMode = testMode;
        }

        public static bool checkAdAvailability(bool awardBase)
        {
            return false;
        }

        public static void showAd(bool awardBase)
        {
            Debug.Log("[adPlay] showAd: no ad");
            var onAdFail = _onAdFail;
            if (onAdFail != null) EngineLoop.Post(onAdFail);
        }
    }
}

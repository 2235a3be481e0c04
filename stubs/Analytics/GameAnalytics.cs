// Stand-in for the GameAnalytics SDK (GameAnalyticsSDK.GA_Design, GA_Resource): each event is written as one
// line to the log, nothing is sent.
using System.Globalization;
using UnityEngine;

namespace GameAnalyticsSDK
{
    public static class GA_Design
    {
        public static void NewEvent(string eventName)
        {
            Debug.Log("[GameAnalytics] Design " + eventName);
        }

        public static void NewEvent(string eventName, float eventValue)
        {
            Debug.Log("[GameAnalytics] Design " + eventName + " " + eventValue.ToString(CultureInfo.InvariantCulture));
        }
    }

    public static class GA_Resource
    {
        public enum GAResourceFlowType
        {
            GAResourceFlowTypeSource,
            GAResourceFlowTypeSink
        }

        /// <summary>
        /// This stub logs any currency and item type, unlike the SDK, which drops resource events
        /// whose currency or item type were not declared in its settings.
        /// </summary>
        public static void NewEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId)
        {
            Debug.Log("[GameAnalytics] Resource " + flowType + " " + currency + " " + amount.ToString(CultureInfo.InvariantCulture) + " " + itemType + " " + itemId);
        }
    }
}

// Stand-in for the Google Analytics v4 plug-in component (GoogleAnalyticsV4): each hit is written as one
// line to the log, nothing is sent.
using System.Globalization;
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
    public string bundleVersion;

    public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
    {
        Debug.Log("[GoogleAnalytics] Event " + eventCategory + " " + eventAction + " " + eventLabel + " " + value);
    }

    public void LogItem(string transactionId, string name, string sku, string category, double price, long quantity)
    {
        LogItem(transactionId, name, sku, category, price, quantity, null);
    }

    public void LogItem(string transactionId, string name, string sku, string category, double price, long quantity, string currencyCode)
    {
        Debug.Log("[GoogleAnalytics] Item " + transactionId + " " + name + " " + sku + " " + category + " " +
                  price.ToString(CultureInfo.InvariantCulture) + " x" + quantity + (currencyCode == null ? "" : " " + currencyCode));
    }
}

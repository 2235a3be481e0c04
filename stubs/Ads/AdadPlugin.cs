// Stand-in for the Adad banner plug-in (AdadPlugin): no ad is ever served; showing and hiding the banner
// is only logged.
using UnityEngine;

public static class AdadPlugin
{
    public static bool DisableAd;

    public static void CreateBannerView()
    {
    }

    public static void ShowHideBanner(bool show)
    {
        if (!show)
            Debug.Log("[Adad] hide banner");
        else if (DisableAd)
            Debug.Log("[Adad] show banner: ads disabled");
        else
            Debug.Log("[Adad] show banner: no ad");
    }
}

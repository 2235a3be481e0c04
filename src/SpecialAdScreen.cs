/*
 * Shows a promotional image and handles its three buttons, each returning to the main menu; "now"
 * also opens the ad link, and "now" and "never" store the ad's code as seen.
 */
using UnityEngine;

public class SpecialAdScreen : MonoBehaviour
{
    public Material ImageMaterial;

    public void Show()
    {
        ImageMaterial.mainTexture = GlobalSettings.Instance.SpecialAdImage;
    }

    private void OnNowPress()
    {
        Application.OpenURL(GlobalSettings.Instance.SpecialAdInfo.Link);
        MarkAsSeen();
        MainMenu.Instance.OnMainMenu();
    }

    private void OnLaterPress()
    {
        // Returns without calling MarkAsSeen, so the stored seen code stays unchanged.
        MainMenu.Instance.OnMainMenu();
    }

    private void OnNeverPress()
    {
        MarkAsSeen();
        MainMenu.Instance.OnMainMenu();
    }

    private static void MarkAsSeen()
    {
        // Stores the current ad's code and saves it to disk at once.
        Game.StatsData.SpecialAdSeenCode = GlobalSettings.Instance.SpecialAdInfo.Code;
        Game.SaveUtility.SaveToDisk(false);
    }
}

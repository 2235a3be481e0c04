/*
 * Lets the player choose swipe or tap control and pick the new-user or returning-user path. The
 * toggle's on state means swipe, stored inverted in StatsData.TapControl and saved on each toggle
 * press.
 */
#region

using UnityEngine;

#endregion

public class FirstScreen : MonoBehaviour
{
    public tk2dUIToggleButton SwipeControlToggle;
    public GameObject WantSignInScreen;
    public GameObject StartGameScreen;

    public void Start()
    {
        SwipeControlToggle.IsOn = !Game.StatsData.TapControl;
    }

    private void Apply()
    {
        Game.StatsData.TapControl = !SwipeControlToggle.IsOn;
        Game.SaveUtility.SaveToDisk();
    }

    private void OnTogglePress(tk2dUIToggleButton toggle)
    {
        Apply();
    }

    private void OnNewUserPress()
    {
        WantSignInScreen.SetActive(false);
        StartGameScreen.SetActive(true);
    }

    private void OnOldUser()
    {
        // The returning-user path goes on only when ServiceManager reports the player as
        // registered; otherwise the press does nothing.
        if (!SingletonMono<ServiceManager>.Instance.IsRegistered) return;
        SingletonMono<MainMenu>.Instance.OnOldUserEnter();
    }
}

/*
 * Shows the actions for a previewed car: customize when owned, buy otherwise, and select unless it
 * is already the current car. CarOwned must be set before ShowMenu reads it.
 */
using UnityEngine;

public class PreviewMenu : MonoBehaviour
{
    public BuyItemMenu BuyMenu;

    public GameObject CusomizeButton;
    public GameObject SelectOn;
    public GameObject SelectOff;
    public tk2dSprite CarSpecSprite;

    public bool CarOwned { get; set; }

    private int _carIndex;

    public void ShowMenu (int carIndexSelected)
    {
        _carIndex = carIndexSelected;
        CusomizeButton.SetActive(CarOwned);
        // SelectOff shows for the car already selected, SelectOn for any other.
        SelectOff.SetActive(Game.StatsData.CarIndex == _carIndex);
        SelectOn.SetActive(Game.StatsData.CarIndex != _carIndex);
        BuyMenu.gameObject.SetActive(!CarOwned);

    }

    private void OnSelectPress ()
    {
        Game.StatsData.CarIndex = _carIndex;
        Game.SaveUtility.SaveToDisk(false);
        ShowMenu(_carIndex);
        // The car's best score is sent only when the current leaderboard has no score yet, with
        // the car index as a string.
        if (!Game.StatsData.AnyScoreSubmittedToCurrentLeaderboard())
        {
            ServiceManager.Instance.SendScore(Game.StatsData.CurrentCarBestScore, Game.StatsData.CarIndex.ToString());
        }
        ServiceManager.Instance.UpdateLeaderboards();
    }
}

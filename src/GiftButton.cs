/*
 * Drives a button that opens a rating page or a link and, the first time each gift type is
 * pressed, grants that button's gems and records the type in saved stats.
 */
using UnityEngine;

public class GiftButton : MonoBehaviour 
{
    public GameObject DoneGraphic = null;
    public GiftType GiftType = GiftType.None;
    public string Url = null;
    public int GemGiveAway = 0;

	public void Init () 
    {
        if (DoneGraphic != null)
        {
            DoneGraphic.SetActive(Game.StatsData.GiftsRecieved.ContainsKey(GiftType));
        }
	}

    public void OnPress()
    {
        if (GiftType == GiftType.Bazaar)
        {
            GameManager.RateAppInBazzar();            
        }
        else
        {
            Application.OpenURL(Url);
        }

        // None never pays out, and the GiftsRecieved key makes every other type pay once, however
        // often it is pressed later.
        if (GiftType != GiftType.None && !Game.StatsData.GiftsRecieved.ContainsKey(GiftType))
        {
            Game.StatsData.Gem += GemGiveAway;
            Game.StatsData.GiftsRecieved[GiftType] = true;
            
            Game.SaveUtility.SaveToDisk(false);

            Init();
        }
    }
}

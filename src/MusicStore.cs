/*
 * Builds the store list each time it is shown: every database track followed by the car tracks the
 * player owns, then sizes the scroll area to that count for the scroll items to read by index.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MusicStore : SingletonMono<MusicStore>
{
    public ScrollArea MusicScrollArea;
    public List<MusicInfo> AvailableMusics { get; set; }

    private void Awake ()
    {
        if (!HasInstance)
            Instance = this;
    }

    public void Show ()
    {
        AvailableMusics = new List<MusicInfo>();
        AvailableMusics.AddRange(GameDesignSettings.Instance.MusicDataBase.MusicInfos);
        var carMusic = GameDesignSettings.Instance.MusicDataBase.CarMusicInfos
                .Where(cm => Game.StatsData.CarMusicIsBought(cm.CarIndex)).Cast<MusicInfo>().ToList();
        foreach (var item in carMusic)
        {
            // Setting price 0 on these shared objects makes the scroll items treat them as bought.
            item.Price = 0;
        }
        AvailableMusics.AddRange(carMusic);
        MusicScrollArea.Init(AvailableMusics.Count , true);
    }
}

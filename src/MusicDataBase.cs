/*
 * An asset listing purchasable music tracks and car-specific tracks.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using System;

public class MusicDataBase : ScriptableObject
{
    public MusicInfo[] MusicInfos;
    public CarMusicInfo[] CarMusicInfos;

    private Dictionary<int, CarMusicInfo> _carIndexMusicTable;
    /// <summary>
    /// Built on first read by keying CarMusicInfos on CarIndex and then cached. A duplicate
    /// CarIndex throws ArgumentException at that point.
    /// </summary>
    public Dictionary<int, CarMusicInfo> CarIndexMusicTable
    {
        get
        {
            if (_carIndexMusicTable == null)
            {
                _carIndexMusicTable = CarMusicInfos.ToDictionary(m => m.CarIndex);
            }
            return _carIndexMusicTable;
        }
    }
}

[Serializable]
public class MusicInfo
{
    public AudioClip Clip;
    public string ArtistName;
    public string SongName;
    public int Price;
    public string IconSpriteName;
}

[Serializable]
public class CarMusicInfo : MusicInfo
{
    public int CarIndex;
}

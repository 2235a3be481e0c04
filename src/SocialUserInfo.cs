/*
 * Holds a social user's score, rank, name and id. Assigning Picture raises PictureLoaded on every
 * set, including for null or the same texture.
 */
using System;
using LumenWorks.Framework.IO.Csv;
using UnityEngine;

public class SocialUserInfo
{
    public int Record;
    public int Rank;
    public string Name;
    public string Id;
    private Texture2D _picture;

    public Texture2D Picture
    {
        get { return _picture; }
        set
        {
            _picture = value;
            OnPictureLoaded();
        }
    }

    public event Action PictureLoaded;

    private void OnPictureLoaded()
    {
        Action handler = PictureLoaded;
        if (handler != null) handler();
    }
}

/*
 * Plays the tracks the player owns and has not blocked through one AudioSource, keeping a single
 * instance alive. The playlist is built lazily from the design database, the saved bought and
 * blocked tables and bought car music. The current track is found by the clip name saved in
 * StatsData.SelectedMusicName, so each track change writes that name, saves, and then resolves
 * index and clip from it. Play with no clip set goes through ChangeTrack, which calls Play again
 * once a clip is assigned. MusicChange is raised by Play when a clip is set and by Stop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MusicManager : SingletonMono<MusicManager>
{
    public event Action MusicChange;

    public AudioSource Source;

    public MusicInfo CurrentMusic { get; set; }

    /// <summary>
    /// If an instance is already registered, this one destroys its own GameObject and does not take
    /// over.
    /// </summary>
    private void Awake ()
    {
        if (HasInstance)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
    }

    /// <summary>
    /// The list must be loaded before GetCurrentSong indexes it.
    /// </summary>
    private void Start ()
    {
        GetMusics();

        GetCurrentSong();

        Play();
    }

    /// <summary>
    /// Null until first loaded; GetMusics fills it once, while UpdateAvaialbleMusics rebuilds it on
    /// demand.
    /// </summary>
    private MusicInfo[] _availableMusics;

    private int _trackIndex;

    /// <summary>
    /// Always rebuilds the list. With no current track nothing else happens, an empty list stops
    /// playback, and a current clip no longer in the list is skipped with Next.
    /// </summary>
    public void UpdateAvaialbleMusics ()
    {
        GetAvailableMusics();

        if (CurrentMusic == null)
            return;

        if (_availableMusics.Length == 0)
        {
            Stop();
            return;
        }

        if (!Source.isPlaying)
            Play();

        //If current music is blocked next;
        if (_availableMusics.All(m => !m.Clip.name.Equals(CurrentMusic.Clip.name)))
            Next();
    }

    private void GetAvailableMusics ()
    {
        // Free entries are written into MusicsBought under their database index, so later lookups
        // need only that table.
        for (int i = 0; i < GameDesignSettings.Instance.MusicDataBase.MusicInfos.Length; i++)
        {
            if (GameDesignSettings.Instance.MusicDataBase.MusicInfos[i].Price == 0)
                Game.StatsData.MusicsBought[i] = true;

        }
        // MusicsBought keys are used as indexes into MusicInfos, so a bought key 3 yields
        // MusicInfos[3].
        int[] boughtMusics = Game.StatsData.MusicsBought.Keys.ToArray();
        List<MusicInfo> allmusic = new List<MusicInfo>();
        for (int i = 0; i < boughtMusics.Length; i++)
            allmusic.Add(GameDesignSettings.Instance.MusicDataBase.MusicInfos[boughtMusics[i]]);
        Dictionary<int , CarMusicInfo> cars = GameDesignSettings.Instance.MusicDataBase.CarIndexMusicTable;
        foreach (var carIndex in GameDesignSettings.Instance.CarData.CarProductTable.Keys)
        {
            if (Game.StatsData.CarMusicIsBought(carIndex))
                allmusic.Add(cars[carIndex]);
        }
        // Blocked clips are filtered by name last, so a blocked track stays owned but is left out
        // of playback.
        _availableMusics = allmusic.Where(m => !MusicBlocked(m.Clip.name)).ToArray();
    }

    /// <summary>
    /// The cached list is not rebuilt here; the scroll item follows this call with
    /// UpdateAvaialbleMusics.
    /// </summary>
    public void BlockMusic (string clipName)
    {
        Game.StatsData.BlockedSongs[clipName] = true;
        Game.SaveUtility.SaveToDisk(false);

        //If current music is blocked next;
        if (CurrentMusic == null || CurrentMusic.Clip.name.Equals(clipName))
            Next();
    }

    public void UnBlockMusic (string clipName)
    {
        Game.StatsData.BlockedSongs.Remove(clipName);
        Game.SaveUtility.SaveToDisk(false);
    }

    public bool MusicBlocked (string clipName)
    {
        return Game.StatsData.BlockedSongs.ContainsKey(clipName);
    }

    [ContextMenu("Play")]
    public void Play ()
    {
        // With no clip, ChangeTrack(0) picks the saved track and calls Play again with a clip set,
        // taking the other branch.
        if (Source.clip == null)
            ChangeTrack(0);
        else
        {
            OnMusicChange();

            Source.Play();
        }
    }

    [ContextMenu("Pause")]
    public void Pause ()
    {
        Source.Pause();
    }

    public void UnPause ()
    {
        Source.UnPause();
    }

    /// <summary>
    /// Clearing clip and CurrentMusic makes the next Play start over through ChangeTrack(0).
    /// </summary>
    public void Stop ()
    {
        Source.Stop();
        Source.clip = null;
        CurrentMusic = null;
        _trackIndex = 0;
        OnMusicChange();
    }

    /// <summary>
    /// Returns -1 only for an empty list; an unknown name falls back to 0, so a removed or blocked
    /// selection resolves to the first track.
    /// </summary>
    private int GetMusicIndex (string clipName)
    {
        GetMusics();
        if (_availableMusics.Length == 0)
            return -1;
        for (int i = 0; i < _availableMusics.Length; i++)
        {
            if (_availableMusics[i].Clip.name == clipName)
                return i;
        }

        return 0;
    }

    /// <summary>
    /// The name is saved even if it is not in the list, in which case the first track plays.
    /// </summary>
    public void PlayMusic (string clipName)
    {
        if (GetMusicIndex(clipName) < 0)
        {
            return;
        }

        Game.StatsData.SelectedMusicName = clipName;
        Game.SaveUtility.SaveToDisk(false);

        PlaySelectedMuic();
    }

    /// <summary>
    /// Offsets wrap: with five tracks, index 4 plus 1 gives 5, which becomes 0; index 0 minus 1
    /// gives -1, which becomes 4.
    /// </summary>
    private void ChangeTrack (int trackOffset)
    {
        if (!CanPlayMusic())
            return;

        _trackIndex = GetMusicIndex(Game.StatsData.SelectedMusicName) + trackOffset;

        if (_trackIndex < 0)
            _trackIndex = _availableMusics.Length - 1;

        if (_trackIndex > _availableMusics.Length - 1)
            _trackIndex = 0;

        Game.StatsData.SelectedMusicName = _availableMusics[_trackIndex].Clip.name;
        Game.SaveUtility.SaveToDisk(false);

        PlaySelectedMuic();
    }

    /// <summary>
    /// CurrentMusic is resolved before the clip is assigned, so Play takes the branch that raises
    /// MusicChange.
    /// </summary>
    private void PlaySelectedMuic ()
    {
        GetCurrentSong();
        Source.clip = CurrentMusic.Clip;
        Play();

    }

    private void GetCurrentSong ()
    {
        // With an empty list the previous CurrentMusic is left unchanged.
        if (_availableMusics.Length == 0)
            return;

        _trackIndex = GetMusicIndex(Game.StatsData.SelectedMusicName);   

        CurrentMusic = _availableMusics[_trackIndex];
    }

    /// <summary>
    /// The stat event fires even when ChangeTrack returns early because nothing can play.
    /// </summary>
    [ContextMenu("Next")]
    public void Next ()
    {
        ChangeTrack(1);
        Messaging.Stats.Fire(EventStatChange.SongChange);
    }

    [ContextMenu("Previous")]
    public void Previous ()
    {
        ChangeTrack(-1);
        Messaging.Stats.Fire(EventStatChange.SongChange);
    }

    private bool CanPlayMusic ()
    {
        GetMusics();
        return _availableMusics != null && _availableMusics.Length > 0;
    }

    private void GetMusics ()
    {
        if(_availableMusics == null)
            GetAvailableMusics();
    }

    private void Update ()
    {
        UpdatePlaylist();
    }

    private void UpdatePlaylist ()
    {
        // While RepeatOnce is set the playlist never advances on its own.
        if (Game.StatsData.RepeatOnce)
            return;

        // At 99 percent, for example 198 seconds into a 200 second clip, the source still reports
        // isPlaying.
        if (Source.isPlaying && Source.time > Source.clip.length * 0.99f)
            Next();
    }

    protected virtual void OnMusicChange ()
    {
        if (MusicChange != null)
            MusicChange();
    }

}

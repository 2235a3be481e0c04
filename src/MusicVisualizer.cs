/*
 * Drives the music player screen: it shows the current song title, switches between a control
 * group and a spectrum display, and animates bars from the spectrum of MusicManager's AudioSource.
 * The bars are the children of BarAreaLowerCenter, collected once in Start. Each frame, groups of
 * spectrum samples are averaged into one scale per bar; louder groups snap a bar to a smaller
 * scale, which then eases back toward 0.95. The title follows MusicManager's MusicChange event,
 * subscribed in Start and removed in OnDestroy.
 */
using UnityEngine;

public class MusicVisualizer : SingletonMono<MusicVisualizer>
{
    /// <summary>
    /// Divisor for samples per bar; with NumSamples 32 each bar averages two samples.
    /// </summary>
    private const int NumLines = 16;

    public FFTWindow WindowType;

    public float Amplitude = 50;

    public float MaxHeight = 100f;
    public int NumSamples = 32;
    public float BarWidth;
    public float BarResetSpeed = 5;
    /// <summary>
    /// Shifts the sample window by this many bars' worth of samples, wrapping around the buffer.
    /// </summary>
    public int Offset = 6;
    /// <summary>
    /// Averaged amplitudes above this value are treated as zero.
    /// </summary>
    public float HighPassFilter = 100;

    private float[] _samples;

    public Transform BarAreaLowerCenter;
    private AudioVisualizerBar[] _audioBars;
    public AudioVisualizerBar BarPrafab;
    private bool _wasPlaying;
    public tk2dTextMesh SongNameText;
    public GameObject ControlGroup;
    public GameObject VisualizationGroup;
    public bool ControlGroupActive;

    public tk2dUIToggleButton RepeatAllToggleButton;

    private int _trackIndex;

    private AudioSource Source
    {
        get { return MusicManager.Instance.Source; }
    }

    private void ToggleRepeatOnce ()
    {
        // The flag is the inverse of the toggle: toggle on means RepeatOnce false, so MusicManager
        // keeps advancing.
        Game.StatsData.RepeatOnce = !RepeatAllToggleButton.IsOn;
        Game.SaveUtility.SaveToDisk(false);
    }

    public void ToggleMenu ()
    {
        ChangeMenu(!ControlGroupActive);
    }

    /// <summary>
    /// The control and visualization groups receive opposite flags.
    /// </summary>
    private void ChangeMenu (bool controlGroupActive)
    {
        ControlGroupActive = controlGroupActive;
        Utility.FadeGUIElements(ControlGroup, !ControlGroupActive, .3f , 0f);
        Utility.FadeGUIElements(VisualizationGroup, ControlGroupActive, .3f , 0f);
    }

    /// <summary>
    /// Resets to the visualization view without fading and starts playback if the source is idle.
    /// </summary>
    public void ShowMenu ()
    {
        ControlGroupActive = false;
        ControlGroup.SetActive(false);
        VisualizationGroup.SetActive(true);
        if (!Source.isPlaying)
            MusicManager.Instance.Play();
    }

    public void HideMenu ()
    {
    }

    private void ShowMusicStore ()
    {
        MainMenu.Instance.OnMusicStoreMenuSelected();
    }

    private void Awake ()
    {
    }

    // Use this for initialization
    private void Start ()
    {
        _samples = new float[NumSamples];

        // One bar per child, so the bar count follows the scene rather than NumLines.
        _audioBars = new AudioVisualizerBar[BarAreaLowerCenter.childCount];
        for (int i = 0; i < BarAreaLowerCenter.childCount; i++)
        {
            _audioBars[i] = BarAreaLowerCenter.GetChild(i).GetComponent<AudioVisualizerBar>();
        }

        SetBarsAtInitialState();

        // Called once directly so the title is right before any change event arrives.
        OnMusicChange();
        MusicManager.Instance.MusicChange += OnMusicChange;
    }

    private void OnDestroy ()
    {
        if (MusicManager.HasInstance)
            MusicManager.Instance.MusicChange -= OnMusicChange;
    }

    private void OnMusicChange ()
    {
        if (MusicManager.Instance.CurrentMusic != null)
        {
            string artistWithoutNbidi = LocalizationManager.Instance.GetTextWithoutNbidi(MusicManager.Instance.CurrentMusic.ArtistName);
            string songWithoutNbidi = LocalizationManager.Instance.GetTextWithoutNbidi(MusicManager.Instance.CurrentMusic.SongName);
            // The title is formatted as song, dash, artist before being passed to
            // GetLocalizedString.
            Utility.SetText(SongNameText, LocalizationManager.Instance.GetLocalizedString(string.Format("{0} - {1}", songWithoutNbidi, artistWithoutNbidi)), false);
        }
        else
        {
            Utility.SetText(SongNameText, string.Empty, false);
        }
    }

    [ContextMenu("Next")]
    private void Next ()
    {
        MusicManager.Instance.Next();
    }

    [ContextMenu("Previous")]
    private void Previous ()
    {
        MusicManager.Instance.Previous();
    }

    // Update is called once per frame
    private void Update ()
    {
        UpdateVisualization();
    }

    private void UpdateVisualization ()
    {
        if (Source == null) return;
        // After playback has run once, each idle frame puts the bars back in their resting
        // pattern.
        if (!Source.isPlaying)
        {
            if (_wasPlaying)
                SetBarsAtInitialState();
            return;
        }
        _wasPlaying = true;

        // Skips spectrum reads while the bar area is hidden.
        if (!BarAreaLowerCenter.gameObject.activeInHierarchy) return;

        Source.GetSpectrumData(_samples, 0, WindowType);

        for (int i = 0; i < _audioBars.Length; i++)
        {
            var barScale = _audioBars[i].BarTransform.localScale;
            var sampleStepSize = NumSamples / NumLines;
            float avgAmplitude = 0;
            for (int j = 0; j < sampleStepSize; j++)
            {
                int id = i * sampleStepSize + j;
                // With two samples per bar and Offset 6, bar 0 reads samples 12 and 13, and bar 10
                // reads 32 and 33, which wrap to 0 and 1.
                id = (id + (Offset * sampleStepSize)) % _samples.Length; // % id causes circular visualization 
                avgAmplitude += _samples[id];
            } // j loop
            avgAmplitude = avgAmplitude / sampleStepSize;

            float scalerMax = 1;

            // scalerMax is 1, so this is the average times Amplitude.
            float actualAmp = avgAmplitude * (scalerMax * Amplitude);
            if (actualAmp > HighPassFilter)
                actualAmp = 0;

            // Higher amplitude gives a smaller y: 0 gives 0.95, 50 with MaxHeight 100 gives 0.45,
            // and 100 or more gives -0.05.
            var newScale = new Vector3(1, 1 - Mathf.InverseLerp(0 , MaxHeight, actualAmp) - 0.05f, 1);

            // Smaller scales apply at once; otherwise the bar eases toward 0.95 at deltaTime times
            // BarResetSpeed.
            if (newScale.y < barScale.y)
            {
                _audioBars[i].BarTransform.localScale = newScale;
            }
            else
            {
                _audioBars[i].BarTransform.localScale = Vector3.Lerp(barScale, new Vector3(1f, .95f, 1f),
                   Time.deltaTime * BarResetSpeed);
            }
        }
    }

    [ContextMenu("SetBarsAtInitialState")]
    private void SetBarsAtInitialState ()
    {
        for (int i = 0; i < _audioBars.Length; i++)
        {
            // Even bars rest at 0.85 and odd bars at 0.78.
            _audioBars[i].BarTransform.localScale = new Vector3(1f, ((i % 2 == 0) ? 0.85f : 0.78f), 1f);
        }
    }

}

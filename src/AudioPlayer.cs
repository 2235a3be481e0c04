/*
 * Plays clips through a pool of AudioSource components added to this GameObject, choosing sources
 * round-robin so several clips can overlap. Awake builds the pool, and Play picks a free source,
 * growing the pool by one when all are busy. Volume, mute and mixer output are kept in fields and
 * pushed to every source, so sources added later start with the same settings. Clips are matched
 * by name when playback is checked or stopped.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;

public class AudioPlayer : MonoBehaviour
{
    public bool Loop;
    public int SimultaneousPlay = 4;
    [SerializeField]
    private float _volume = 0.75f;
    public float FadeDuration = 5f;
    private List<AudioSource> _audioSources;
    private int _sourceIndex;
    private bool _mute;
    private AudioMixerGroup _outputGroup;

    /// <summary>
    /// Setting volume updates every existing source, then stores the value that AddSource and
    /// FadeInVolume read.
    /// </summary>
    public float volume
    {
        get
        {
            return _volume;
        }
        set
        {
            DoActionOverSources(delegate(AudioSource source)
            {
                source.volume = value;
            });
            _volume = value;
        }
    }

    void Awake()
    {
        _audioSources = new List<AudioSource>(SimultaneousPlay);
        AddSource(SimultaneousPlay);
    }

    private void AddSource(int count)
    {
        for (int i = 0; i < count; i++)
        {
            AudioSource audioSource = gameObject.AddComponent<AudioSource>();
            _audioSources.Add(audioSource);

            // New sources copy the current Loop, volume, mute and output group, so a source that
            // Play adds mid-game matches the rest.
            audioSource.loop = Loop;
            audioSource.volume = volume;
            audioSource.mute = _mute;
            audioSource.playOnAwake = false;

            if (_outputGroup != null)
            {
                audioSource.outputAudioMixerGroup = _outputGroup;
            }
        }
    }

    public void SetOutput(AudioMixerGroup mixerGroup)
    {
        _outputGroup = mixerGroup;

        foreach (var source in _audioSources)
        {
            source.outputAudioMixerGroup = mixerGroup;
        }
    }

    public void Play(AudioClip audioClip, bool invertLooping = false, bool allowDuplicate = false, bool fadeIn = false)
    {
        if (audioClip == null)
        {
            return;
        }

        // Duplicates are detected by clip name through IsPlaying, not by clip reference.
        if (!allowDuplicate && IsPlaying(audioClip))
        {
            return;
        }

        var sourceIndex = _sourceIndex;

        // If the source at _sourceIndex is busy, the scan moves forward with wraparound; with 4
        // sources and index 2 busy, index 3 is tried next, then 0 and 1.
        if (_audioSources[sourceIndex].isPlaying)
        {
            var i = 0;

            while (i < _audioSources.Count)
            {
                sourceIndex = (sourceIndex + 1) % _audioSources.Count;
                i++;
                var source = _audioSources[sourceIndex];
                
                if (!source.isPlaying)
                {
                    _sourceIndex = sourceIndex;
                    break;
                }
            }

            // Every source was busy, so one more is added and used, and SimultaneousPlay is raised
            // to match the pool size.
            if (i == _audioSources.Count)
            {
                AddSource(1);
                _sourceIndex = _audioSources.Count - 1;
                SimultaneousPlay++;
            }
        }

        var audioSource = _audioSources[_sourceIndex];
        // invertLooping flips Loop for this play only; Stop(string) sets the flag back to Loop.
        audioSource.loop = (invertLooping) ? !Loop : Loop;
        audioSource.clip = audioClip;

        if (fadeIn)
        {
            audioSource.volume = 0f;
            StartCoroutine(FadeInVolume(audioSource));
        }

        audioSource.Play();

        // Advancing past the used source makes the next Play start its search at the following
        // one.
        _sourceIndex = (_sourceIndex + 1) % _audioSources.Count;
    }

    IEnumerator FadeInVolume(AudioSource source)
    {
        var startTime = Game.time;

        var t = 0f;
        
        do
        {
            // t is the elapsed Game.time as a fraction of FadeDuration, clamped to 0..1; with
            // FadeDuration 5 and volume 0.75, after 2 seconds t is 0.4 and the source plays at
            // 0.3.
            t = Mathf.InverseLerp(0, FadeDuration, Game.time - startTime);
            source.volume = Mathf.Lerp(0, volume, t);

            yield return new WaitForEndOfFrame();
        }
        while (t < 1f);

        source.volume = volume;
    }

    public bool IsPlaying(AudioClip clip)
    {
        return IsPlaying(clip.name);
    }

    public bool IsPlaying(string clipName)
    {
        foreach (var source in _audioSources)
        {
            if (source == null)
            {
                continue;
            }

            if (source.clip != null && source.isPlaying && source.clip.name == clipName)
            {
                return true;
            }
        }

        return false;
    }

    public void StopAll()
    {
        DoActionOverSources(delegate(AudioSource source)
        {
            source.Stop();
        });
    }

    public void MuteAll(bool mute)
    {
        // Stored so that sources created later by AddSource start with the same mute state.
        _mute = mute;

        DoActionOverSources(delegate(AudioSource source)
        {
            source.mute = mute;
        });
    }


    private void DoActionOverSources(System.Action<AudioSource> action)
    {
        foreach (AudioSource audioSource in _audioSources)
        {
            action(audioSource);
        }
    }

    public void Stop(string soundName)
    {
        DoActionOverSources(delegate(AudioSource audioSource) 
        {
            if (audioSource.clip != null && audioSource.clip.name == soundName)
            {
                audioSource.Stop();
                audioSource.loop = Loop;
            }
        });
    }
}

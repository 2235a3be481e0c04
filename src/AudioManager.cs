using System.Collections;
using UnityEngine;
using UnityEngine.Audio;

public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance = null;
	
    public enum AudioParameterName
    {
        MasterVolume,
        MusicVolume,
        FXVolume,
    }
	
    public AudioPlayer AmbientPlayer;
	
    public AudioPlayer FXPlayer;
	
    public AudioMixer MasterMixer;
	
    public AudioMixerGroup MusicGroup;

    public AudioMixerGroup FXGroup;
	
    /// <summary>
    /// The _mute.
    /// </summary>
    private bool _mute = false;
	
    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="AudioManager"/> mute.
    /// </summary>
    /// <value><c>true</c> if mute; otherwise, <c>false</c>.</value>
    public bool Mute
    {
        get
        {
            return _mute;
        }
		
        set
        {
            _mute = value;

            if (MasterMixer != null)
            {
                // -80 dB is treated as silent and 0 dB as full level; this only works if the mixer
                // exposes a parameter named after the enum value.
                MasterMixer.SetFloat(AudioParameterName.MasterVolume.ToString(), value ? -80 : 0);
            }
            else 
            {
                // Without a mixer the players are muted directly, one at a time.
                AmbientPlayer.MuteAll(_mute);
                FXPlayer.MuteAll(_mute);
            }
        }
    }

    /// <summary>
    /// Mutes the unmute FX.
    /// </summary>
    /// <param name="mute">If set to <c>true</c> mute.</param>
    public void MuteUnmuteFX(bool mute)
    {
        // Throws if no mixer is assigned, unlike Mute, which has a fallback.
        MasterMixer.SetFloat(AudioParameterName.FXVolume.ToString(), mute ? -80 : 0);
    }

    /// <summary>
    /// Mutes the unmute music.
    /// </summary>
    /// <param name="mute">If set to <c>true</c> mute.</param>
    public void MuteUnmuteMusic(bool mute)
    {
        MasterMixer.SetFloat(AudioParameterName.MusicVolume.ToString(), mute ? -80 : 0);
    }

    private void Awake() 
    {
        // A second manager destroys itself and the first one stays.
        if (Instance != null && Instance.GetInstanceID() != GetInstanceID())
        {
            Destroy(gameObject);
            return;
        }
        
        Instance = this;
    }
	
    private IEnumerator Start()
    {
        // Restores the saved music and effect mute flags before any output is routed.
        UpdateMuteState();

        AmbientPlayer.SetOutput(MusicGroup);
        FXPlayer.SetOutput(FXGroup);

        yield return new WaitForSeconds(5);
    }

    /// <summary>
    /// Updates the mute state.
    /// </summary>
    public void UpdateMuteState()
    {
        if (MasterMixer != null)
        {
            MuteUnmuteMusic(Game.StatsData.MusicMute);
            MuteUnmuteFX(Game.StatsData.FxMute);
        }
        else 
        {
            AmbientPlayer.MuteAll(Game.StatsData.MusicMute);
            FXPlayer.MuteAll(Game.StatsData.FxMute);
        }
    }
	
    private void OnDestroy()
    {
        // Only the live instance clears the static reference, so a destroyed duplicate leaves it
        // in place.
        if (GetInstanceID() == Instance.GetInstanceID())
        {
            Instance = null;
        }
    }
	
    /// <summary>
    /// Plaies the ambient.
    /// </summary>
    /// <param name="ambientSound">Ambient sound.</param>
    public void PlayAmbience(AudioClip ambientSound, bool allowDuplicate = false)
    {
        // Null clips are ignored so callers need no check of their own.
        if (ambientSound == null)
        {
            return;
        }
        
        AmbientPlayer.Play(ambientSound, false, allowDuplicate);
    }
	
    /// <summary>
    /// Plaies the fx.
    /// </summary>
    /// <param name="fxSound">Fx sound.</param>
    public void PlayFx(AudioClip fxSound, bool allowDuplicate = false)
    {
        if (fxSound == null)
        {
            return;
        }
        
        FXPlayer.Play(fxSound, false, allowDuplicate);
    }
	
    /// <summary>
    /// Mutes the ambient.
    /// </summary>
    /// <param name="mute">If set to <c>true</c> mute.</param>
    public void MuteAmbient(bool mute)
    {
        AmbientPlayer.MuteAll(mute);
    }
	
    /// <summary>
    /// Stops the audio.
    /// </summary>
    /// <param name="soundName">Sound name</param>
    /// <param name="isAmbient">If set to <c>true</c> stops the ambient player, otherwise the fx player.</param>
    public void StopAudio(string soundName, bool isAmbient)
    {
        AudioPlayer player = isAmbient ? AmbientPlayer : FXPlayer;
        player.Stop(soundName);
    }
	
    /// <summary>
    /// Stops all ambient.
    /// </summary>
    public void StopAllAmbient()
    {
        AmbientPlayer.StopAll();
    }
	
    /// <summary>
    /// Stops the ambient.
    /// </summary>
    /// <param name="ambientSoundName">Ambient sound name.</param>
    public void StopAmbient(string ambientSoundName) 
    {
        AmbientPlayer.Stop(ambientSoundName);
    }
}

using UnityEngine;

[System.Serializable]
public class AudioPlaybackSetting
{
    public bool Loop;

    public AudioClip Clip;

    public bool FadeInOut;
    public bool AllowDuplicate;

    /// <summary>
    /// Seconds; used only when FadeInOut is set.
    /// </summary>
    public float FadeDuration = 0.3f;

    public AudioPlaybackSetting(AudioClip clip)
    {
        Clip = clip;
    }

    /// <summary>
    /// Sets the loop.
    /// </summary>
    /// <returns>The loop.</returns>
    /// <param name="loop">If set to <c>true</c> loop.</param>
    public AudioPlaybackSetting SetLoop(bool loop)
    {
        Loop = loop;
        // Returns this so settings can be chained after creation.
        return this;
    }

    /// <summary>
    /// Sets the allow duplicate.
    /// </summary>
    /// <returns>The allow duplicate.</returns>
    public AudioPlaybackSetting SetAllowDuplicate(bool allowDuplicate)
    {
        AllowDuplicate = allowDuplicate;
        return this;
    }
    
    /// <summary>
    /// Sets the fade.
    /// </summary>
    /// <returns>The fade.</returns>
    /// <param name="fadeInOut">If set to <c>true</c> fade in out.</param>
    public AudioPlaybackSetting SetFade(bool fadeInOut)
    {      
        FadeInOut = fadeInOut;
        return this;
    }
    
    /// <summary>
    /// Sets the duration of the fade.
    /// </summary>
    /// <returns>The fade duration.</returns>
    /// <param name="fadeDuration">Fade duration.</param>
    public AudioPlaybackSetting SetFadeDuration(float fadeDuration)
    {
        FadeDuration = fadeDuration;
        return this;
    }
    
    /// <summary>
    /// Implicit conversion AudioClip to AudioPlayback Setting
    /// </summary>
    /// <returns>The from audio clip.</returns>
    /// <param name="clip">Clip.</param>
    public static implicit operator AudioPlaybackSetting(AudioClip clip)
    {
        return new AudioPlaybackSetting(clip);
    }
}

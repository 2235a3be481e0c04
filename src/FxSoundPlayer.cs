/*
 * Keeps an AudioSource in step with the game's state. On Start it registers for game-over and
 * pause messages, applies the stored effects-mute setting, waits Delay seconds and then plays.
 * Pause toggles Pause/UnPause, game over stops playback, and OnDestroy removes both handlers.
 */
using UnityEngine;
using System.Collections;

public class FxSoundPlayer : MonoBehaviour {

	public AudioSource AudioSource;
	public float Delay;

	private IEnumerator Start()
	{
		Messaging.Game.Register(EventGame.GameOver,OnGameOver);
        Messaging.Game.Register<bool>(EventGame.GamePaused, OnGamePause);
		
		// Falls back to an AudioSource on the same GameObject when none is assigned in the
		// inspector.
		if (AudioSource == null)
		{
			AudioSource = GetComponent<AudioSource>();
		}
		
		AudioSource.mute = Game.StatsData.FxMute;

		// Start runs as a coroutine, so playback begins Delay seconds after the component starts.
		yield return new WaitForSeconds(Delay);
		AudioSource.Play();

	}

    private void OnGamePause(bool paused)
    {
        if (paused)
        {
            AudioSource.Pause();
        }
        else
        {
            AudioSource.UnPause();
        }
    }

    private void OnGameOver()
    {
        AudioSource.Stop();
    }

    /// <summary>
    /// Unregisters the same handler pair that Start registered.
    /// </summary>
    private void OnDestroy()
    {
        Messaging.Game.UnRegister(EventGame.GameOver, OnGameOver);
        Messaging.Game.UnRegister<bool>(EventGame.GamePaused, OnGamePause);
    }

}

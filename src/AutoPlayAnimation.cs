using UnityEngine;

/// <summary>
/// Plays ClipToPlay by name on start, so the Animator needs a state with that name.
/// </summary>
public class AutoPlayAnimation : MonoBehaviour 
{
	public AnimationClip ClipToPlay;

	// Use this for initialization
	void Start () 
	{
		GetComponent<Animator>().Play(ClipToPlay.name);
	}
}

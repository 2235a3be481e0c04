/*
 * Wraps the Play Games platform: Start activates it with logging set by Debugable, and the other
 * members check sign-in, sign in, show leaderboards and report scores.
 */
using System;
using UnityEngine;
using GooglePlayGames;
using UnityEngine.SocialPlatforms;
using GooglePlayGames.BasicApi;

public class GPGManager : MonoBehaviour
{
    private const string LeaderboardId = "";

    private ILocalUser _user;
    public bool Debugable;

    void Start()
    {
        PlayGamesPlatform.DebugLogEnabled = Debugable;
        PlayGamesPlatform.Activate();
    }

    /// <summary>
    /// Asks the platform on each read rather than caching the sign-in state.
    /// </summary>
    public bool IsLoggedIn
    {
        get
        {
            return PlayGamesPlatform.Instance.IsAuthenticated();
        }
    }

    /// <summary>
    /// onSuccessCallback runs only when authentication succeeds; a failed sign-in calls nothing.
    /// </summary>
    public void Login(Action onSuccessCallback = null)
    {
        PlayGamesPlatform.Instance.Authenticate(delegate(bool success)
            {
                if (success)
                {
                    if (onSuccessCallback != null)
                    {
                        onSuccessCallback();
                    }
                }
            });
    }

    public void ShowLeaderboard()
    {
        PlayGamesPlatform.Instance.ShowLeaderboardUI();
    }

    /// <summary>
    /// Opens the leaderboard UI for lbId rather than calling ShowLeaderboardUI without an argument.
    /// </summary>
    public void ShowLeaderboard(string lbId)
    {
        PlayGamesPlatform.Instance.ShowLeaderboardUI(lbId);
    }

    public void UpdateScore(float score)
    {
        // Score is rounded to a whole number and sent to LeaderboardId; the result is ignored.
        PlayGamesPlatform.Instance.ReportScore(Mathf.RoundToInt(score), LeaderboardId, delegate(bool b)
            {
            });
    }
}

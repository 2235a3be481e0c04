// Stand-in for the Google Play Games plug-in (GooglePlayGames.PlayGamesPlatform, GooglePlayGames.BasicApi):
// activation works, but there is no Google account here, so sign-in and score reports answer failure
// through their callbacks in a later frame; the leaderboard UI is only logged.
using System;
using UnityEngine;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        static PlayGamesPlatform _instance;

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance
        {
            get
            {
                if (_instance == null) _instance = new PlayGamesPlatform();
                return _instance;
            }
        }

        public static PlayGamesPlatform Activate()
        {
            if (DebugLogEnabled) Debug.Log("[PlayGames] Activate");
            return Instance;
        }

        SignInStatus _status = SignInStatus.NotAuthenticated;

        public bool IsAuthenticated()
        {
            return _status == SignInStatus.Success;
        }

        public void Authenticate(Action<bool> callback)
        {
            EngineLoop.Post(() =>
            {
                _status = SignInStatus.NoAccount;
                if (DebugLogEnabled) Debug.Log("[PlayGames] Authenticate: " + _status);
                callback(false);
            });
        }

        public void ReportScore(long score, string leaderboardId, Action<bool> callback)
        {
            // No account is signed in here, so the score is not sent.
            EngineLoop.Post(() => callback(false));
        }

        public void ShowLeaderboardUI()
        {
            Debug.Log("[PlayGames] ShowLeaderboardUI");
        }

        public void ShowLeaderboardUI(string leaderboardId)
        {
            Debug.Log("[PlayGames] ShowLeaderboardUI " + leaderboardId);
        }
    }
}

namespace GooglePlayGames.BasicApi
{
    /// <summary>Outcome of the last sign-in the platform stand-in answered.</summary>
    public enum SignInStatus
    {
        NotAuthenticated,
        NoAccount,
        Success
    }
}

// Stand-in for the backend's leaderboard service client (Quaralin.GameServices.Leaderboard): scores kept per
// leaderboard in the in-process ServiceBackend; weekly, monthly and overall top lists and the caller's rank.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quaralin.GameServices.Leaderboard
{
    /// <summary>One account's best score in a period, with the metadata sent with it.</summary>
    public class UserScore
    {
        public int UserAccountNumber { get; set; }
        public string UserName { get; set; }
        public long Score { get; set; }
        public string MetaData { get; set; }
    }

    /// <summary>A row of the board around the caller; Rating is the row's rank on the whole board (1 = best).</summary>
    public class UserRating : UserScore
    {
        public long Rating { get; set; }
    }

    public class LeaderboardScores
    {
        public UserScore[] Weekly { get; set; }
        public UserScore[] Monthly { get; set; }
        public UserScore[] Overall { get; set; }
    }

    public class LeaderboardRatings
    {
        public UserRating[] Weekly { get; set; }
        public UserRating[] Monthly { get; set; }
        public UserRating[] Overall { get; set; }
    }

    public class HighScoreAndUserRating
    {
        public LeaderboardScores LeaderBoard { get; set; }
        public LeaderboardRatings LeaderboardRating { get; set; }
    }

    public class SendScoreResult
    {
        public ErrorInfo Error { get; set; }
    }

    public class SendScoreCompletedEventArgs : ServiceCompletedEventArgs<SendScoreResult> { }

    /// <summary>Error is the failure's message, empty on success.</summary>
    public class GetHighScoreAndUserRating2CompletedEventArgs : EventArgs
    {
        public string Error { get; internal set; }
        public HighScoreAndUserRating Result { get; internal set; }
    }

    public class LeaderboardService : ServiceClientBase
    {
        const string ErrorInvalidAccount = "Leaderboard.InvalidAccountOrPassword";

        public event EventHandler<SendScoreCompletedEventArgs> SendScoreCompleted;
        public event EventHandler<GetHighScoreAndUserRating2CompletedEventArgs> GetHighScoreAndUserRating2Completed;

        public void SendScoreAsync(string appCode, string leaderboardName, int accountNumber, string password, int score,
            string encryptedScore, string metaData)
        {
            SendScoreAsync(appCode, leaderboardName, accountNumber, password, score, encryptedScore, metaData, null);
        }

        /// <summary>Keeps the score of the account (number and password) on the named board; a wrong account
        /// is a service error (ErrorCode above 0).</summary>
        public void SendScoreAsync(string appCode, string leaderboardName, int accountNumber, string password, int score,
            string encryptedScore, string metaData, object userState)
        {
            var result = new SendScoreResult { Error = ErrorInfo.None };
            lock (ServiceBackend.Gate)
            {
                if (ServiceBackend.Find(accountNumber, password) == null)
                    result.Error = new ErrorInfo { ErrorCode = 3, ErrorMessage = ErrorInvalidAccount };
                else
                    ServiceBackend.AddScore(appCode, leaderboardName, accountNumber, score, metaData);
            }
            var args = Args<SendScoreCompletedEventArgs, SendScoreResult>(result, null);
            Complete(userState, () => { var h = SendScoreCompleted; if (h != null) h(this, args); });
        }

        /// <summary>The board of each period (weekly from Monday 00:00 UTC, monthly, overall) for the account
        /// (number and password; a wrong one is an Error).
        /// highScores: the top `count` rows of each period (names and metadata) in LeaderBoard;
        /// userRating: in LeaderboardRating, up to `count` rows around the caller with their ranks (empty for a
        /// period where the caller has no score); ratingNames / ratingMetaData: those rows carry names / metadata;
        /// ratingBelowUser: the rows reach below the caller too (else only the caller and the rows above).</summary>
        public void GetHighScoreAndUserRating2Async(int accountNumber, string password, string appCode, string leaderboardName,
            int count, bool highScores, bool ratingMetaData, bool userRating, bool ratingNames, bool ratingBelowUser,
            object userState)
        {
            var args = new GetHighScoreAndUserRating2CompletedEventArgs { Error = string.Empty };
            lock (ServiceBackend.Gate)
            {
                if (ServiceBackend.Find(accountNumber, password) == null)
                {
                    args.Error = ErrorInvalidAccount;
                }
                else
                {
                    var now = DateTime.UtcNow;
                    var weekly = ServiceBackend.Ranking(appCode, leaderboardName, ServiceBackend.WeekStart(now));
                    var monthly = ServiceBackend.Ranking(appCode, leaderboardName, ServiceBackend.MonthStart(now));
                    var overall = ServiceBackend.Ranking(appCode, leaderboardName, DateTime.MinValue);
                    var result = new HighScoreAndUserRating
                    {
                        LeaderBoard = new LeaderboardScores(),
                        LeaderboardRating = new LeaderboardRatings()
                    };
                    if (highScores)
                    {
                        result.LeaderBoard.Weekly = Top(weekly, count);
                        result.LeaderBoard.Monthly = Top(monthly, count);
                        result.LeaderBoard.Overall = Top(overall, count);
                    }
                    if (userRating)
                    {
                        result.LeaderboardRating.Weekly = Around(weekly, accountNumber, count, ratingNames, ratingMetaData, ratingBelowUser);
                        result.LeaderboardRating.Monthly = Around(monthly, accountNumber, count, ratingNames, ratingMetaData, ratingBelowUser);
                        result.LeaderboardRating.Overall = Around(overall, accountNumber, count, ratingNames, ratingMetaData, ratingBelowUser);
                    }
                    args.Result = result;
                }
            }
            Complete(userState, () => { var h = GetHighScoreAndUserRating2Completed; if (h != null) h(this, args); });
        }

        static UserScore[] Top(List<ServiceBackend.Entry> board, int count)
        {
            return board.Take(Math.Max(0, count)).Select(e => new UserScore
            {
                UserAccountNumber = e.Account.Number, UserName = e.Account.UserName, Score = e.Score, MetaData = e.MetaData
            }).ToArray();
        }

        static UserRating[] Around(List<ServiceBackend.Entry> board, int accountNumber, int count, bool names, bool metaData, bool below)
        {
            var me = board.FindIndex(e => e.Account.Number == accountNumber);
            if (me < 0 || count <= 0) return new UserRating[0];
            int first, last;
            if (below)
            {
                first = Math.Max(0, me - count / 2);
                last = Math.Min(board.Count - 1, first + count - 1);
                first = Math.Max(0, last - count + 1);
            }
            else
            {
                first = Math.Max(0, me - (count - 1));
                last = me;
            }
            return board.Skip(first).Take(last - first + 1).Select(e => new UserRating
            {
                UserAccountNumber = e.Account.Number,
                UserName = names ? e.Account.UserName : null,
                Score = e.Score,
                MetaData = metaData ? e.MetaData : null,
                Rating = e.Rank
            }).ToArray();
        }
    }
}

// Stand-in for the game's backend web services (Quaralin.GameServices): one in-process, in-memory backend
// that keeps accounts, leaderboard scores, cloud saves and gift (Eshantion) packages, and the base of the
// service clients, whose XAsync calls answer through their XCompleted events in the next engine frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Quaralin.GameServices
{
    /// <summary>A service-level error in a reply; ErrorCode 0 means success.</summary>
    public class ErrorInfo
    {
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }

        internal static ErrorInfo None { get { return new ErrorInfo { ErrorCode = 0, ErrorMessage = string.Empty }; } }
    }

    /// <summary>Completed-event arguments: Error is set when the call failed, else Result holds the reply.</summary>
    public class ServiceCompletedEventArgs<T> : EventArgs
    {
        public Exception Error { get; private set; }
        public T Result { get; private set; }

        internal void Set(T result, Exception error)
        {
            Result = result;
            Error = error;
        }
    }

    /// <summary>Base of the service clients: a call's reply is raised at the start of the next frame unless
    /// CancelAsync was called with its user state first.</summary>
    public abstract class ServiceClientBase
    {
        sealed class Pending
        {
            public object UserState;
            public bool Cancelled;
        }

        readonly List<Pending> _pending = new List<Pending>();

        /// <summary>Drops the replies of the pending calls made with this user state.</summary>
        public void CancelAsync(object userState)
        {
            foreach (var p in _pending)
                if (Equals(p.UserState, userState))
                    p.Cancelled = true;
        }

        internal void Complete(object userState, Action raise)
        {
            var pending = new Pending { UserState = userState };
            _pending.Add(pending);
            EngineLoop.Post(() =>
            {
                _pending.Remove(pending);
                if (!pending.Cancelled) raise();
            });
        }

        internal static TArgs Args<TArgs, T>(T result, Exception error) where TArgs : ServiceCompletedEventArgs<T>, new()
        {
            var args = new TArgs();
            args.Set(result, error);
            return args;
        }
    }

    /// <summary>The backend's state, shared by every service object. Tests: Reset(), AddEshantion(...),
    /// SetLatestVersion(...).</summary>
    public static class ServiceBackend
    {
        internal sealed class Account
        {
            public int Number;
            public string AppCode;
            public string UserName;
            public string FullName;
            public string Email;
            public string Password;
        }

        internal sealed class Submission
        {
            public int AccountNumber;
            public long Score;
            public string MetaData;
            public DateTime Time;
            public long Sequence;
        }

        internal sealed class Entry
        {
            public Account Account;
            public long Score;
            public string MetaData;
            public int Rank;
        }

        internal sealed class SavedFile
        {
            public string Description;
            public int PlayCount;
            public byte[] Content;
            public byte[] Salt;
            public DateTime Time;
        }

        internal sealed class Gift
        {
            public int Id;
            public string AppCode;
            public int AccountNumber;
            public string EshantionType;
            public int Count;
            public string ProductName;
        }

        internal static readonly object Gate = new object();
        static readonly Dictionary<int, Account> Accounts = new Dictionary<int, Account>();
        static readonly Dictionary<string, List<Submission>> Boards = new Dictionary<string, List<Submission>>();
        static readonly Dictionary<string, SavedFile> Saves = new Dictionary<string, SavedFile>();
        static readonly List<Gift> Gifts = new List<Gift>();
        static readonly System.Random Rng = new System.Random();
        static int _nextAccountNumber = 1;
        static long _sequence;
        static string _latestVersion;
        static bool _forceUpdate;

        /// <summary>Forgets every account, score, save and gift, and the version set by SetLatestVersion.</summary>
        public static void Reset()
        {
            lock (Gate)
            {
                Accounts.Clear();
                Boards.Clear();
                Saves.Clear();
                Gifts.Clear();
                _nextAccountNumber = 1;
                _sequence = 0;
                _latestVersion = null;
                _forceUpdate = false;
            }
        }

        /// <summary>Offers a gift package (Eshantion) to the game: eshantionType "Coin" gives coins, any other
        /// type a product (productName). accountNumber 0 offers it to every account, appCode null to every app.
        /// The newest package that applies is the one answered.</summary>
        public static void AddEshantion(int id, string eshantionType, int count, string productName, int accountNumber = 0, string appCode = null)
        {
            lock (Gate)
            {
                Gifts.Add(new Gift
                {
                    Id = id, EshantionType = eshantionType, Count = count, ProductName = productName,
                    AccountNumber = accountNumber, AppCode = appCode
                });
            }
        }

        /// <summary>The version CheckUpdate answers (null: the running Application.version) and whether that
        /// update is forced.</summary>
        public static void SetLatestVersion(string version, bool force)
        {
            lock (Gate)
            {
                _latestVersion = version;
                _forceUpdate = force;
            }
        }

        internal static string LatestVersionAnswer()
        {
            lock (Gate)
                return (_latestVersion ?? Application.version) + "-" + (_forceUpdate ? "FORCE" : "OPTIONAL");
        }

        // ------------------------------------------------------------------ accounts

        internal static Account Find(int accountNumber, string password)
        {
            Account a;
            if (Accounts.TryGetValue(accountNumber, out a) && a.Password == (password ?? string.Empty)) return a;
            return null;
        }

        internal static Account FindByName(string userName)
        {
            if (string.IsNullOrEmpty(userName)) return null;
            return Accounts.Values.FirstOrDefault(a => string.Equals(a.UserName, userName, StringComparison.OrdinalIgnoreCase));
        }

        internal static Account FindByEmail(string email)
        {
            if (string.IsNullOrEmpty(email)) return null;
            return Accounts.Values.FirstOrDefault(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Makes an account; an empty user name makes a guest named "Guest_" + its number.</summary>
        internal static Account Create(string appCode, string userName, string email, string fullName, string password)
        {
            var a = new Account
            {
                Number = _nextAccountNumber++,
                AppCode = appCode,
                UserName = userName,
                Email = email ?? string.Empty,
                FullName = fullName ?? string.Empty,
                Password = password ?? string.Empty
            };
            if (string.IsNullOrEmpty(a.UserName))
            {
                a.UserName = "Guest_" + a.Number;
                for (var i = 2; FindByName(a.UserName) != null; i++)
                    a.UserName = "Guest_" + a.Number + "_" + i;
            }
            Accounts[a.Number] = a;
            return a;
        }

        internal static Account RandomOther(string userName)
        {
            var others = Accounts.Values.Where(a => !string.Equals(a.UserName, userName, StringComparison.OrdinalIgnoreCase)).ToList();
            return others.Count == 0 ? null : others[Rng.Next(others.Count)];
        }

        // ------------------------------------------------------------------ leaderboards

        static string BoardKey(string appCode, string name) { return appCode + "/" + name; }

        internal static void AddScore(string appCode, string leaderboardName, int accountNumber, long score, string metaData)
        {
            List<Submission> board;
            var key = BoardKey(appCode, leaderboardName);
            if (!Boards.TryGetValue(key, out board)) Boards[key] = board = new List<Submission>();
            board.Add(new Submission
            {
                AccountNumber = accountNumber, Score = score, MetaData = metaData, Time = DateTime.UtcNow, Sequence = ++_sequence
            });
        }

        /// <summary>The board of one period, best first: each account's best score since `since` (of equal
        /// scores, the latest submission's metadata), ranked by score, then by who reached it first.</summary>
        internal static List<Entry> Ranking(string appCode, string leaderboardName, DateTime since)
        {
            List<Submission> board;
            if (!Boards.TryGetValue(BoardKey(appCode, leaderboardName), out board)) return new List<Entry>();
            var rows = board.Where(s => s.Time >= since && Accounts.ContainsKey(s.AccountNumber))
                .GroupBy(s => s.AccountNumber)
                .Select(g =>
                {
                    var best = g.Max(s => s.Score);
                    var atBest = g.Where(s => s.Score == best).ToList();
                    var latest = atBest.OrderBy(s => s.Sequence).Last();
                    var first = atBest.Min(s => s.Sequence);
                    return new { Account = Accounts[g.Key], Score = best, latest.MetaData, First = first };
                })
                .OrderByDescending(r => r.Score).ThenBy(r => r.First)
                .ToList();
            return rows.Select((r, i) => new Entry { Account = r.Account, Score = r.Score, MetaData = r.MetaData, Rank = i + 1 }).ToList();
        }

        internal static DateTime WeekStart(DateTime now)
        {
            var days = ((int)now.DayOfWeek + 6) % 7;   // weeks start on Monday (UTC)
            return now.Date.AddDays(-days);
        }

        internal static DateTime MonthStart(DateTime now) { return new DateTime(now.Year, now.Month, 1, 0, 0, 0, DateTimeKind.Utc); }

        // ------------------------------------------------------------------ saves

        static string SaveKey(string appCode, int accountNumber, string fileName) { return appCode + "/" + accountNumber + "/" + fileName; }

        internal static void Save(string appCode, int accountNumber, string fileName, string description, int playCount, byte[] content, byte[] salt)
        {
            Saves[SaveKey(appCode, accountNumber, fileName)] = new SavedFile
            {
                Description = description, PlayCount = playCount,
                Content = content == null ? null : (byte[])content.Clone(),
                Salt = salt == null ? null : (byte[])salt.Clone(),
                Time = DateTime.UtcNow
            };
        }

        internal static byte[] Load(string appCode, int accountNumber, string fileName)
        {
            SavedFile f;
            if (!Saves.TryGetValue(SaveKey(appCode, accountNumber, fileName), out f) || f.Content == null) return null;
            return (byte[])f.Content.Clone();
        }

        // ------------------------------------------------------------------ gifts

        internal static Gift GiftFor(string appCode, int accountNumber)
        {
            return Gifts.LastOrDefault(g => (g.AppCode == null || g.AppCode == appCode) &&
                                            (g.AccountNumber == 0 || g.AccountNumber == accountNumber));
        }
    }
}

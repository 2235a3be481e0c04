// Stand-in for the game's backend web services (Quaralin.GameServices): one in-process backend that keeps
// accounts, leaderboard scores, cloud saves, gift (Eshantion) packages and the latest version in a JSON data
// file, and the base of the service clients, whose XAsync calls answer through their XCompleted events in the
// next engine frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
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

    /// <summary>The backend's state, shared by every service object: the data file, read again by the first
    /// lookup of a call (Find, FindByName, RandomOther, LatestVersionAnswer) when it is not the file last read or
    /// written here, and written after each change. With no file yet, the state starts from the server
    /// content's Backend.json. Tests: Reset(), SetLatestVersion(...).</summary>
    public static class ServiceBackend
    {
        /// <summary>Setting: the data file (env GAME_BACKEND_PATH, else Backend.json in the saves folder).</summary>
        public static string DataFile = Environment.GetEnvironmentVariable("GAME_BACKEND_PATH");

        internal sealed class State
        {
            public string LatestVersion;
            public bool ForceUpdate;
            public List<Account> Accounts = new List<Account>();
            public Dictionary<string, List<Submission>> Boards = new Dictionary<string, List<Submission>>();
            public Dictionary<string, SavedFile> Saves = new Dictionary<string, SavedFile>();
            public List<Gift> Gifts = new List<Gift>();
        }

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

        /// <summary>A gift package: EshantionType "Coin" gives Count coins, any other type Count of ProductName.
        /// AccountNumber 0 offers it to every account, AppCode null to every app; the newest that applies is
        /// the one answered.</summary>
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
        static readonly System.Random Rng = new System.Random();
        static State _state;
        static string _path;
        static DateTime _fileTime;

        static List<Account> Accounts { get { return _state.Accounts; } }
        static Dictionary<string, List<Submission>> Boards { get { return _state.Boards; } }
        static Dictionary<string, SavedFile> Saves { get { return _state.Saves; } }
        static List<Gift> Gifts { get { return _state.Gifts; } }

        static void Open()
        {
            var path = DataFile ?? Path.Combine(EngineLoop.DataPath, "Backend.json");
            var time = File.GetLastWriteTimeUtc(path);
            if (_state != null && path == _path && time == _fileTime) return;
            if (File.Exists(path))
            {
                _state = JsonConvert.DeserializeObject<State>(File.ReadAllText(path));
            }
            else
            {
                _state = JsonConvert.DeserializeObject<State>(File.ReadAllText(Path.Combine(EngineLoop.ResourcesPath, "Server", "Backend.json")));
                // The shipped scores count as sent when the backend starts.
                foreach (var s in Boards.Values.SelectMany(b => b)) s.Time = DateTime.UtcNow;
            }
            _path = path;
            _fileTime = time;
        }

        internal static void Write()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
            File.WriteAllText(_path, JsonConvert.SerializeObject(_state, Formatting.Indented));
            _fileTime = File.GetLastWriteTimeUtc(_path);
        }

        /// <summary>Forgets the state, as a new process: the next call reads the data file again.</summary>
        public static void Reset()
        {
            lock (Gate)
                _state = null;
        }

        /// <summary>The version CheckUpdate answers and whether that update is forced.</summary>
        public static void SetLatestVersion(string version, bool force)
        {
            lock (Gate)
            {
                Open();
                _state.LatestVersion = version;
                _state.ForceUpdate = force;
                Write();
            }
        }

        internal static string LatestVersionAnswer()
        {
            lock (Gate)
            {
                Open();
                return _state.LatestVersion + "-" + (_state.ForceUpdate ? "FORCE" : "OPTIONAL");
            }
        }

        // ------------------------------------------------------------------ accounts

        internal static Account Find(int accountNumber, string password)
        {
            Open();
            return Accounts.FirstOrDefault(a => a.Number == accountNumber && a.Password == (password ?? string.Empty));
        }

        internal static Account FindByName(string userName)
        {
            Open();
            if (string.IsNullOrEmpty(userName)) return null;
            return Accounts.FirstOrDefault(a => string.Equals(a.UserName, userName, StringComparison.OrdinalIgnoreCase));
        }

        internal static Account FindByEmail(string email)
        {
            if (string.IsNullOrEmpty(email)) return null;
            return Accounts.FirstOrDefault(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Makes an account; an empty user name makes a guest named "Guest_" + its number.</summary>
        internal static Account Create(string appCode, string userName, string email, string fullName, string password)
        {
            var a = new Account
            {
                Number = Accounts.Count == 0 ? 1 : Accounts.Max(x => x.Number) + 1,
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
            Accounts.Add(a);
            Write();
            return a;
        }

        internal static Account RandomOther(string userName)
        {
            Open();
            var others = Accounts.Where(a => !string.Equals(a.UserName, userName, StringComparison.OrdinalIgnoreCase)).ToList();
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
                AccountNumber = accountNumber, Score = score, MetaData = metaData, Time = DateTime.UtcNow
            });
            Write();
        }

        /// <summary>The board of one period, best first: each account's best score since `since` (of equal
        /// scores, the latest submission's metadata), ranked by score, then by who reached it first.</summary>
        internal static List<Entry> Ranking(string appCode, string leaderboardName, DateTime since)
        {
            List<Submission> board;
            if (!Boards.TryGetValue(BoardKey(appCode, leaderboardName), out board)) return new List<Entry>();
            var accounts = Accounts.ToDictionary(a => a.Number);
            var rows = board.Where(s => s.Time >= since && accounts.ContainsKey(s.AccountNumber))
                .GroupBy(s => s.AccountNumber)
                .Select(g =>
                {
                    var best = g.Max(s => s.Score);
                    var atBest = g.Where(s => s.Score == best).ToList();
                    var latest = atBest.Last();
                    var first = board.IndexOf(atBest[0]);
                    return new { Account = accounts[g.Key], Score = best, latest.MetaData, First = first };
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
            Write();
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

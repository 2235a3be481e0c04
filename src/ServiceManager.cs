/*
 * Connects the game to remote account, leaderboard, save-data, eshantion and update-check
 * services, and keeps local copies of what they return. Public methods start asynchronous service
 * calls, each tagged with a userState token so a pending call can be cancelled by the same token.
 * Completion handlers mostly store results and set private flags. FixedUpdate then turns those
 * flags into the public events and callbacks, so listeners are called from the Unity update loop.
 * Init must run first; most public calls run Init instead and return until registration has
 * finished. Leaderboard fetches are limited by a minimum interval and a timeout measured on the
 * static Time clock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Quaralin.GameServices;
using Quaralin.GameServices.SaveData;
using Quaralin.GameServices.UserAccount;
using Quaralin.GameServices.Eshantion;
using UnityEngine;
using Quaralin.GameServices.Leaderboard;
using SimpleJSON;

/// <summary>
/// Scene singleton; Awake keeps the first instance and destroys any later copy, so only one object
/// owns the service clients and their event subscriptions.
/// </summary>
public class ServiceManager : SingletonMono<ServiceManager>
{
    /// <summary>
    /// Outcome of an account update, stored by AccountOnUpdateCompleted and passed to
    /// UpdateComplete listeners; registration does not use it.
    /// </summary>
    public enum ResultCode
    {
        Success                 = 0,
        ErrorDuplicateUserName  = 1,
        ErrorDuplicateEmail     = 2,
        ErrorWebRequest         = 3,

    }

    /// <summary>
    /// Passed as the application code to every service call made in this class.
    /// </summary>
    public const string AppCode = "1000";
    /// <summary>
    /// Server error messages that AccountOnUpdateCompleted compares against to tell a duplicate
    /// user name from a duplicate email.
    /// </summary>
    private const string ErrorDuplicateUserNameAdd ="UserManagment.UserAccount.Add_DuplicateUserName";
    private const string ErrorDuplicateUserNameUpdate ="UserManagment.UserAccount.Update_DuplicateUserName";
    private const string ErrorDuplicateEmailAdd ="UserManagment.UserAccount.Add_DuplicateEmail";
    private const string ErrorDuplicateEmailUpdate ="UserManagment.UserAccount.Update_DuplicateEmail";

    /// <summary>
    /// The car leaderboard name is this prefix plus Game.StatsData.CarIndex, so CarIndex 3 gives
    /// "Leaderboard.TGMW.CAR3"; each car has its own board.
    /// </summary>
    private const string MainLeaderboardNamePrefix = "Leaderboard.TGMW.CAR";
    private const string NetLeaderboardName = "Leaderboard.TGMW.Online1";
    private const string LogPrefix = "[ServiceManager] :: ";
    private const string LogNetPrefix = "[ServiceManager] :: NET :: ";
    
    // Editor
    public bool SumbmitScoreInEditor;
    /// <summary>
    /// Key given to Crypto.EncryptStringAES for the encrypted copy of each score that is sent next
    /// to the plain score.
    /// </summary>
    public string Key = "SCORE_ENCRYPTION_KEY_PLACEHOLDER";

    private UserAccountService _accountService;
    private LeaderboardService _leaderboardService;
    /// <summary>
    /// A second LeaderboardService instance, so the net board's completion events reach the Net
    /// handlers and never mix with the car board's.
    /// </summary>
    private LeaderboardService _netLeaderboardService;
    private SaveDataService _saveService;
    private EshantionService _eshantionService;

    /// <summary>
    /// Kept apart from _accountService and created with the object, so the version check has its
    /// own CheckUpdateCompleted subscription.
    /// </summary>
    private readonly UserAccountService _checkUpdateService = new UserAccountService();
    /// <summary>
    /// Result of the last successful version check; ForceUpdate reports it only once VersionChecked
    /// is also true.
    /// </summary>
    private bool _forceUpdate;
    /// <summary>
    /// Set after every successful version check, so FixedUpdate raises ForceUpdateVersion once.
    /// </summary>
    private bool _shouldForceUpdate;
    
    /// <summary>
    /// Set by the load handler and cleared by FixedUpdate when it calls RecoverSaveDataComplete
    /// with whether OnlineSaveData is non-null.
    /// </summary>
    private bool _recoverSaveDataComplete;
    public Action<bool> RecoverSaveDataComplete;
    /// <summary>
    /// Set by the user-name lookup handler and cleared by FixedUpdate when it calls
    /// AccountRestoreComplete with whether RestoredAccountInfo is non-null.
    /// </summary>
    private bool _accountRestoreComplete;
    public Action<bool> AccountRestoreComplete;

    /// <summary>
    /// These flags pass results from the service handlers to FixedUpdate; each is cleared there
    /// before its event is raised.
    /// </summary>
    private bool _registered;
    /// <summary>
    /// Local build version as one number, compared with the server's version in
    /// OnCheckUpdateCompleted.
    /// </summary>
    private int _currentVersion;
    private bool _updateCompleted;
    private ResultCode _updateResult;
    private bool _nextRivalUpdated;
    private bool _saveStats;
    /// <summary>
    /// False until registration completes or Init finds an existing account; while false, most
    /// public calls run Init and return instead.
    /// </summary>
    private bool _initialized;
    private bool _eshantionCheckd;

    private const int RetryCount = 3;
    /// <summary>
    /// True while a create-account call is pending, so repeated Register calls do not start a
    /// second one until Timeout has passed.
    /// </summary>
    private bool _registering;
    /// <summary>
    /// Time at which the pending registration started; its integer part is also the userState token
    /// used to cancel it.
    /// </summary>
    private float _registerationStartTime;
    private bool _sendingScore;
    private bool _sendingNetScore;
    /// <summary>
    /// Whole seconds of Time at the last car-score send, compared with Timeout to decide whether a
    /// repeated send may cancel it.
    /// </summary>
    private int _lastScoreSendTime;
    private int _lastNetScoreSendTime;
    
    private const int TopScoreCount = 10;
    /// <summary>
    /// Seconds that must pass after a finished leaderboard fetch before another request is made;
    /// calls inside this window reuse the cached lists.
    /// </summary>
    private const int MinTimeBetweenLeaderboardUpdates = 120;
    /// <summary>
    /// Seconds after which a pending registration, score send or leaderboard fetch may be cancelled
    /// and started again.
    /// </summary>
    private const int Timeout = 10;
    /// <summary>
    /// Wins plus losses from the last net score send; stored as the confirmed game count once the
    /// send succeeds.
    /// </summary>
    private int _netGameCountSent;
    private bool _leaderboardUpdated;
    /// <summary>
    /// Set when net board data is ready; FixedUpdate marks NetLeaderboardDataReady and raises
    /// NetLeaderboarUpdated.
    /// </summary>
    private bool _netLeaderboardUpdated;

    /// <summary>
    /// Name of the current car's board, read from CarIndex at each access.
    /// </summary>
    private string LeaderboardName
    {
        get { return MainLeaderboardNamePrefix + Game.StatsData.CarIndex; }
    }
    
    /// <summary>
    /// Every event here is raised only from FixedUpdate, never straight from a service handler.
    /// </summary>
    public event Action ForceUpdateVersion;
    public event Action Registered;
    public event Action<ResultCode> UpdateComplete;
    public event Action LeaderboarUpdated;
    public event Action NetLeaderboarUpdated;
    public event Action NextRivalUpdated;
    public event Action EshantionChecked;

    /// <summary>
    /// Car index of the last requested board; -1 makes the first UpdateLeaderboards see a change
    /// and reset its state.
    /// </summary>
    private int _lastLeaderboardIndex = -1;

    /// <summary>
    /// Copy of UnityEngine.Time.realtimeSinceStartup taken at each FixedUpdate; it stays 0 until
    /// the first FixedUpdate and is the clock for all timeouts and rate limits here.
    /// </summary>
    public static float Time { get; set; }

    /// <summary>
    /// An account counts as registered once the server has given a positive account number.
    /// </summary>
    public bool IsRegistered
    {
        get { return Game.StatsData.AccountNumber > 0; }
    }

    public bool ForceUpdate
    {
        get { return _forceUpdate && VersionChecked; }
    }

    public bool VersionChecked { get; set; }
    public SaveData1 OnlineSaveData { get; set; }
    public Info RestoredAccountInfo { get; set; }

    /// <summary>
    /// Copying the delegate first keeps it from changing between the null check and the call.
    /// </summary>
    private void OnRecoverSaveDataComplete(bool success)
    {
        var handler = RecoverSaveDataComplete;
        if (handler != null) handler(success);
    }

    private void OnAccountRestore(bool success)
    {
        var handler = AccountRestoreComplete;
        if (handler != null) handler(success);
    }

    /// <summary>
    /// Only sets a flag; FixedUpdate raises Registered and then runs OnInited.
    /// </summary>
    private void OnRegistered()
    {
        _registered = true;
    }

    /// <summary>
    /// Stores the result for FixedUpdate, which raises UpdateComplete with it.
    /// </summary>
    private void OnUpdateComplete(ResultCode resultCode)
    {
        _updateResult = resultCode;
        _updateCompleted = true;
    }

    /// <summary>
    /// A duplicate returns right after Destroy, so it never creates service clients or subscribes
    /// to their events.
    /// </summary>
    void Awake()
    {
        if (!HasInstance || Instance.GetInstanceID() == GetInstanceID())
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        _accountService = new UserAccountService();
        _leaderboardService = new LeaderboardService();
        _netLeaderboardService = new LeaderboardService();
        _saveService = new SaveDataService();
        _eshantionService = new EshantionService();

        RegisterForServiceEvents();
    }

    /// <summary>
    /// Each call starts a version check. The registration path leaves _initialized false until
    /// FixedUpdate sees the registration, so guarded calls made in the meantime run Init again;
    /// _registering keeps those repeats from creating a second account.
    /// </summary>
    public void Init()
    {
        // The version read as one number, two digits a part, as GameManager.GameVersion reads it.
        _currentVersion = GameManager.GameVersion;
        CheckForUpdate();

        // An AccountVersion of 0 sends an account that already has a number through Register
        // again, which recreates it from the stored profile name, email and password.
        if (!IsRegistered || Game.StatsData.AccountVersion == 0)
        {
            Register();
        }
        else
        {
            _initialized = true;
            OnInited();
        }
    }

    /// <summary>
    /// Starts the first round of requests once an account is ready: both boards, the eshantion
    /// check and a random name.
    /// </summary>
    private void OnInited()
    {
        UpdateLeaderboards();
        UpdateNetLeaderboard();
        CheckForEshantion();
        GetRandomAccountName();
    }

    /// <summary>
    /// Called once from Awake; both LeaderboardService instances raise the same event types, so
    /// each gets its own handlers.
    /// </summary>
    private void RegisterForServiceEvents()
    {
        _accountService.CreateCompleted += AccountOnCreateCompleted;
        _accountService.UpdateCompleted += AccountOnUpdateCompleted;
        _accountService.GetByAccountNumberCompleted += AccountOnGetByAccountNumberCompleted;
        _accountService.GetByUserNameCompleted += AccountServiceOnGetByUserNameCompleted;
        _accountService.GetRandomCompleted += AccountServiceOnGetRandomCompleted;

        _leaderboardService.SendScoreCompleted += LeaderboardOnSendScoreCompleted;
        _leaderboardService.GetHighScoreAndUserRating2Completed += LeaderboardOnGetHighScoreAndUserRatingCompleted;

        _netLeaderboardService.SendScoreCompleted += NetLeaderboardOnSendScoreCompleted;
        _netLeaderboardService.GetHighScoreAndUserRating2Completed += NetLeaderboardOnGetHighScoreAndUserRatingCompleted;

        _saveService.SaveCompleted += SaveServiceOnSaveCompleted;
        _saveService.LoadCompleted += SaveServiceOnLoadCompleted;

        _eshantionService.GetByAppCodeCompleted += EshantionServiceOnGetByAppCodeCompleted;
    }
    #region Eshantion Functions

    public EshantionInfo CurrentEshantion { get; set; }

    private void OnEhsantionChecked()
    {
        var handler = EshantionChecked;
        if (handler != null) handler();
    }

    /// <summary>
    /// CurrentEshantion is cleared before the request, so after a failed check it stays null. The
    /// "es" token cancels any earlier check that is still pending.
    /// </summary>
    public void CheckForEshantion()
    {
        if (!_initialized)
        {
            Init();
            return;
        }
        CurrentEshantion = null;
        _eshantionService.CancelAsync("es");
        _eshantionService.GetByAppCodeAsync(AppCode, Game.StatsData.AccountNumber, Game.StatsData.Password, "es");
    }

    /// <summary>
    /// EshantionChecked is raised after both success and failure; listeners tell them apart by
    /// whether CurrentEshantion is null. CoinType is true only for the exact text "Coin".
    /// </summary>
    private void EshantionServiceOnGetByAppCodeCompleted(object sender, GetByAppCodeCompletedEventArgs args)
    {
        if (args.Error == null)
        {
            CurrentEshantion = new EshantionInfo
            {
                Amount = args.Result.Count,
                ProductSku = args.Result.ProductName,
                Code = args.Result.ID,
                CoinType = args.Result.EshantionType == "Coin"
            };
        }
        _eshantionCheckd = true;

    }
#endregion

    #region SaveData functions

    /// <summary>
    /// Token 1 marks the load, so a second call cancels the pending one before starting again.
    /// </summary>
    [ContextMenu("RecoverSaveData")]
    public void RecoverSaveData()
    {
        if (!_initialized)
        {
            Init();
            return;
        }
        _saveService.CancelAsync(1);
        _saveService.LoadAsync(AppCode, Game.StatsData.AccountNumber, Game.StatsData.Password, "Save.dat", 1);
    }
    /// <summary>
    /// Token 2 marks the save. The current internet time as text, the play count, the serialized
    /// save bytes and fixed salt bytes go with the upload.
    /// </summary>
    [ContextMenu("BackupSaveData")]
    public void BackupSaveData()
    {
        if (!_initialized)
        {
            Init();
            return;
        }
        _saveService.CancelAsync(2);
        _saveService.SaveAsync(AppCode, Game.StatsData.AccountNumber, Game.StatsData.Password, "Save.dat",
                               InternetTime.Instance.CurrentTime.ToString(), Game.StatsData.PlayCount,
                               Game.SaveUtility.GetInBytes(), System.Text.Encoding.UTF8.GetBytes("SAVE_SALT_PLACEHOLDER"), 2);
    }
    /// <summary>
    /// The save result is not reported anywhere, whether or not it has an error.
    /// </summary>
    private void SaveServiceOnSaveCompleted(object sender, SaveCompletedEventArgs args)
    {
        if (args.Error != null)
        {
            return;
        }
    }

    /// <summary>
    /// A failed call and an empty SaveContent both leave OnlineSaveData null, which FixedUpdate
    /// reports as failure.
    /// </summary>
    private void SaveServiceOnLoadCompleted(object sender, LoadCompletedEventArgs args)
    {
        if (args.Error != null)
        {
            OnlineSaveData = null;
        }
        else if (args.Result.SaveContent == null)
        {
            OnlineSaveData = null;
        }
        else
        {
            OnlineSaveData = args.Result;
        }
        _recoverSaveDataComplete = true;
    }
    #endregion
    #region CheckUpdate functions

    /// <summary>
    /// Removing the handler before adding it keeps exactly one subscription however often this
    /// runs.
    /// </summary>
    public void CheckForUpdate()
    {
        _checkUpdateService.CheckUpdateCompleted -= OnCheckUpdateCompleted;
        _checkUpdateService.CheckUpdateCompleted += OnCheckUpdateCompleted;
        _checkUpdateService.CheckUpdateAsync(AppCode);
    }

    /// <summary>
    /// On a request error nothing changes and ForceUpdateVersion is not raised.
    /// </summary>
    private void OnCheckUpdateCompleted(object sender, CheckUpdateCompletedEventArgs args)
    {
        if (args.Error != null)
        {
            return;
        }

        // The result is expected as "version-flag". The first part is compared to the current
        // version read as a number the same way. The second part forces an update only if it
        // contains "FORCE" in any case. A result without a '-' makes info[1] throw.
        var info = args.Result.Split('-');
        // Set before parsing, so VersionChecked is true even if the parse below throws.
        VersionChecked = true;
        // Each dot-separated part becomes two decimal digits: "1.2.4" gives
        // ((0*100+1)*100+2)*100+4 = 10204. The comparison holds only while every part stays below
        // 100, and a non-numeric part makes int.Parse throw.
        var lastVersion = info[0].Split('.').Aggregate(0, (number, part) => number * 100 + int.Parse(part));
        // A forced update needs both an older current build and the FORCE flag. Example: current
        // 10203 and result "1.2.4-force" gives 10203 < 10204, so the update is forced.
        _forceUpdate = _currentVersion < lastVersion && info[1].ToUpper().Contains("FORCE");
        // The forced state and target version are written to the stats data so they last beyond
        // this session.
        if (_forceUpdate)
        {
            Game.StatsData.ForceUpdate = true;
            Game.StatsData.ForceUpdateVersion = lastVersion;
        }
        Game.StatsData.LastVersion = lastVersion;
        // Set on every successful check, forced or not; ForceUpdateVersion listeners must read
        // ForceUpdate to know which it is.
        _shouldForceUpdate = true;
    }

    #endregion

    /// <summary>
    /// Defers the disk write to the next FixedUpdate.
    /// </summary>
    void SaveState()
    {
        _saveStats = true;
    }

    /// <summary>
    /// Drains the flags set by service handlers in a fixed order. Each flag is cleared before its
    /// event runs, so a listener that causes the same flag to be set again is handled on a later
    /// tick.
    /// </summary>
    void FixedUpdate()
    {
        // Refreshing the clock first means the timeout checks in handlers called below see this
        // tick's time.
        Time = UnityEngine.Time.realtimeSinceStartup;

        if (_eshantionCheckd)
        {
            _eshantionCheckd = false;
            OnEhsantionChecked();
        }
        if (_saveStats)
        {
            Game.SaveUtility.SaveToDisk(true);
            _saveStats = false;
        }

        if (_recoverSaveDataComplete)
        {
            _recoverSaveDataComplete = false;
            OnRecoverSaveDataComplete(OnlineSaveData != null);
        }

        if (_accountRestoreComplete)
        {
            _accountRestoreComplete = false;
            OnAccountRestore(RestoredAccountInfo != null);
        }
        
        if (_updateCompleted)
        {
            _updateCompleted = false;
            if (UpdateComplete != null)
            {
                UpdateComplete(_updateResult);
            }
        }

        if (_registered)
        {
            _registered = false;
            if (Registered != null)
            {
                Registered();
            }

            // Only here does a new registration mark the manager initialized and start the first
            // requests.
            _initialized = true;
            OnInited();
        }

        if (_leaderboardUpdated)
        {
            _leaderboardUpdated = false;
            LeaderboardDataReady = true;
            if (LeaderboarUpdated != null)
            {
                LeaderboarUpdated();
            }
            // Each car board refresh is followed by a net board refresh, which its own rate limit
            // may answer from cache.
            UpdateNetLeaderboard();
        }

        if (_netLeaderboardUpdated)
        {
            _netLeaderboardUpdated = false;
            NetLeaderboardDataReady = true;
            if (NetLeaderboarUpdated != null)
            {
                NetLeaderboarUpdated();
            }
        }

        if (_nextRivalUpdated)
        {
            _nextRivalUpdated = false;
            if (NextRivalUpdated != null)
            {
                NextRivalUpdated();
            }
        }

        if (_shouldForceUpdate)
        {
            _shouldForceUpdate = false;
            if (ForceUpdateVersion != null) 
                ForceUpdateVersion();
        }
    }

    public string GetName()
    {
        return Game.StatsData.ProfileName;
    }

    #region Register Functions

    /// <summary>
    /// The first block cancels a registration that has been pending longer than Timeout. For
    /// example, a start at Time 25.7 uses token 25; a call at 30 returns early; a call at 36
    /// cancels token 25 and sends a new request.
    /// </summary>
    public void Register()
    {
        if (Time - _registerationStartTime > Timeout)
        {
            _accountService.CancelAsync((int)_registerationStartTime);
            _registering = false;
        }

        if (_registering) return;
        _registering = true;

        _registerationStartTime = Time;

        // An account that already has a number but an old AccountVersion is recreated with its
        // stored name, email and password.
        if (IsRegistered)
            _accountService.CreateAsync(AppCode, Game.StatsData.ProfileName, 
                Game.StatsData.Email, string.Empty, Game.StatsData.Password, (int)_registerationStartTime);
        else    // If guest account supplied, use device identifier to register
        {
            // A guest password is the first 8 characters of the device identifier, so that
            // identifier must have at least 8 characters.
            Game.StatsData.Password = SystemInfo.deviceUniqueIdentifier.Substring(0, 8);
            _accountService.CreateAsync(AppCode, string.Empty, string.Empty, string.Empty, 
                Game.StatsData.Password, (int)_registerationStartTime);
        }
    }

    /// <summary>
    /// A request error returns with _registering still true, so only a Register call after Timeout
    /// tries again. A server error code above 0 clears _registering without raising any event.
    /// </summary>
    private void AccountOnCreateCompleted(object sender, CreateCompletedEventArgs args)
    {
        if (args.Error != null)
        {
            return;
        }
        var createData = args.Result;
        if (createData.Error.ErrorCode <= 0)
        {
            var info = createData.UserAccount;

            Game.StatsData.AccountNumber = info.AccountNumber;
            Game.StatsData.ProfileName = info.UserName;
            // AccountVersion 2 keeps Init from sending this account through Register again.
            Game.StatsData.AccountVersion = 2;
            _saveStats = true;
            OnRegistered();
        }
        _registering = false;
    }

    #endregion
    #region Setter functions

    /// <summary>
    /// Sends the new name with the stored email; the stored password fills both password positions,
    /// so it is unchanged. The outcome arrives only through UpdateComplete, and no update method
    /// here writes the new value into Game.StatsData.
    /// </summary>
    public void UpdateName(string text)
    {
        if (!_initialized)
        {
            Init();
            return;
        }
        _accountService.UpdateAsync(AppCode, Game.StatsData.AccountNumber, string.Empty, Game.StatsData.Email, text,
            Game.StatsData.Password, Game.StatsData.Password);
    }

    /// <summary>
    /// Same call as UpdateName, with the new email in the email position and the stored profile
    /// name kept.
    /// </summary>
    public void UpdateEmail(string text)
    {
        if (!_initialized)
        {
            Init();
            return;
        }
        _accountService.UpdateAsync(AppCode, Game.StatsData.AccountNumber, string.Empty, text, Game.StatsData.ProfileName,
            Game.StatsData.Password, Game.StatsData.Password);
    }

    /// <summary>
    /// The new password goes in the last position and the stored one just before it.
    /// </summary>
    public void UpdatePassword(string text)
    {
        if (!_initialized)
        {
            Init();
            return;
        }
        _accountService.UpdateAsync(AppCode, Game.StatsData.AccountNumber, string.Empty, Game.StatsData.Email, Game.StatsData.ProfileName,
            Game.StatsData.Password, text);
    }
    
    #endregion
    #region Restore Account Functions

    /// <summary>
    /// Skips the initialization check, so it works before registration; the "RestoreAccount" token
    /// cancels any earlier lookup that is still pending.
    /// </summary>
    public void RestoreAccount(string userName, string password)
    {
        _accountService.CancelAsync("RestoreAccount");
        _accountService.GetByUserNameAsync(AppCode, userName, password, "RestoreAccount");
    }

    /// <summary>
    /// A request error reports ErrorWebRequest. A server error code above 0 is mapped by message:
    /// an add or update duplicate-email message gives ErrorDuplicateEmail, a duplicate-user-name
    /// message gives ErrorDuplicateUserName, and any other message gives ErrorWebRequest.
    /// </summary>
    private void AccountOnUpdateCompleted(object sender, UpdateCompletedEventArgs args)
    {
        if (args.Error != null)
        {
            OnUpdateComplete(ResultCode.ErrorWebRequest);
            return;
        }

        if (args.Result.Error != null && args.Result.Error.ErrorCode > 0)
        {
            var result = ResultCode.ErrorDuplicateUserName;
            if(args.Result.Error.ErrorMessage == ErrorDuplicateEmailAdd ||
            args.Result.Error.ErrorMessage == ErrorDuplicateEmailUpdate)
                result = ResultCode.ErrorDuplicateEmail;
            else if(args.Result.Error.ErrorMessage == ErrorDuplicateUserNameAdd ||
            args.Result.Error.ErrorMessage == ErrorDuplicateUserNameUpdate)
                result = ResultCode.ErrorDuplicateUserName;
            else result = ResultCode.ErrorWebRequest;
            
            OnUpdateComplete(result);
            return;
        }

        OnUpdateComplete(ResultCode.Success);
    }

    private void AccountOnGetByAccountNumberCompleted(object sender, GetByAccountNumberCompletedEventArgs args)
    {
    }
    
    /// <summary>
    /// Any result without a request error is stored as is, so success is judged only by whether the
    /// result is non-null.
    /// </summary>
    private void AccountServiceOnGetByUserNameCompleted(object sender, GetByUserNameCompletedEventArgs args)
    {
        if (args.Error != null)
        {
            RestoredAccountInfo = null;
        }
        else
        {
            RestoredAccountInfo = args.Result;
        }
        _accountRestoreComplete = true;
    }
    #endregion

    #region RandomDataFunctions
    /// <summary>
    /// Clearing the name first means it stays empty if the request fails.
    /// </summary>
    public void GetRandomAccountName()
    {
        RandomAccountName = string.Empty;
        _accountService.GetRandomAsync(AppCode, Game.StatsData.ProfileName, Game.StatsData.Password);
    }

    public string RandomAccountName { get; set; }

    private void AccountServiceOnGetRandomCompleted(object sender, GetRandomCompletedEventArgs args)
    {
        if (args.Error == null)
        {
            RandomAccountName = args.Result.FullName;
        }
    }
    #endregion

    #region Leaderboard Functions

    public bool LeaderboardDataReady { get; set; }
    public bool NetLeaderboardDataReady { get; set; }
    /// <summary>
    /// Three entries in the order weekly, monthly, overall, filled by the car board handler and
    /// reused by OverallRanking.
    /// </summary>
    public List<UserInfo> UserScores { get; private set; }
    public List<UserInfo> WeeklyLeaderboard { get; private set; }
    public List<UserInfo> MonthlyLeaderboard { get; private set; }
    public List<UserInfo> OverallLeaderboard { get; private set; }
    public List<UserInfo> Ratingboard { get; private set; }
    public UserInfo NextRivalInfo { get; private set; }
    public UserInfo BestRivalInfo { get; private set; }

    /// <summary>
    /// Overall rank of the player on the current car board, or -1 until three entries exist; it is
    /// also -1 when no rating was found, because the placeholder entries carry rank -1.
    /// </summary>
    public int OverallRanking
    {
        get
        {
            if (UserScores == null || UserScores.Count < 3)
                return -1;
            return UserScores[2].Rank;
        }
    }

    public List<UserInfo> NetWeeklyLeaderboard { get; private set; }
    public List<UserInfo> NetMonthlyLeaderboard { get; private set; }
    public List<UserInfo> NetOverallLeaderboard { get; private set; }
    public List<UserInfo> NetRatingboard { get; private set; }
    /// <summary>
    /// Weekly, monthly and overall net results for the player, always three entries after a net
    /// board fetch.
    /// </summary>
    public List<UserInfo> MyNetScores { get; set; }

    /// <summary>
    /// Expects MyNetScores to hold at least three entries, as the net board handler builds it;
    /// index 2 is the overall entry.
    /// </summary>
    public UserInfo MyNetScoreOverall
    {
        get
        {
            return MyNetScores[2];
        }
    }

    /// <summary>
    /// Score is cut to an integer; score 1234.7 with meta "3" gives data "1234-3". Any pending send
    /// is cancelled under the "scoreSend" token before the new one starts. The local boards are
    /// then updated at once, without waiting for the server.
    /// </summary>
    public void SendScore(float score, string meta = "0")
    {
        if (!_initialized)
        {
            Init();
            return;
        }
        string data = string.Format("{0}-{1}", (int)score, meta);
        // Resending the same data only cancels the pending send once it is older than Timeout.
        // Any send still in flight is cancelled below by "scoreSend" anyway.
        if (data.Equals(_lastScoreData))
        {
            if (_sendingScore && Time - _lastScoreSendTime > Timeout)
            {
                _leaderboardService.CancelAsync("scoreSend");
                _sendingScore = false;
            }
        }
        if (_sendingScore)
        {
            _leaderboardService.CancelAsync("scoreSend");
            _sendingScore = false;
        }
        _lastScoreData = data;
        _lastScoreSendTime = (int) Time;
        _sendingScore = true;
        _leaderboardService.SendScoreAsync(AppCode, LeaderboardName, Game.StatsData.AccountNumber,
            Game.StatsData.Password, (int) score, Crypto.EncryptStringAES(((int) score).ToString(), Key), meta, "scoreSend");
        UpdateLocalRatingboard(score);
    }

    /// <summary>
    /// Wins 3 and losses 2 give metadata {"Wins":3,"Looses":2} and a sent game count of 5. A
    /// pending send is cancelled by its token, which is the text "_lastNetScoreSendTime".
    /// </summary>
    public void SendNetScore(int score, int wins, int looses)
    {
        if (!_initialized)
        {
            Init();
            return;
        }
        _netGameCountSent = wins + looses;
        JSONClass jsonClass = new JSONClass();
        jsonClass.Add("Wins", new JSONData(wins));
        jsonClass.Add("Looses", new JSONData(looses));
        string metaData = jsonClass.ToString();
        if (metaData.Equals(_lastNetScoreData))
        {
            if (_sendingNetScore && Time - _lastNetScoreSendTime > Timeout)
            {
                _netLeaderboardService.CancelAsync("_lastNetScoreSendTime");
                _sendingNetScore = false;
            }
        }
        if (_sendingNetScore)
        {
            _netLeaderboardService.CancelAsync("_lastNetScoreSendTime");
            _sendingNetScore = false;
        }
        _lastNetScoreData = metaData;
        _lastNetScoreSendTime = (int) Time;
        _sendingNetScore = true;
        _netLeaderboardService.SendScoreAsync(AppCode, NetLeaderboardName, Game.StatsData.AccountNumber,
            Game.StatsData.Password, score, Crypto.EncryptStringAES(score.ToString(), Key), metaData, "_lastNetScoreSendTime");
        UpdateLocalNetRatingboard(score);
    }
    #endregion

    /// <summary>
    /// Applies a new score to the cached car boards so the UI can show it before the server
    /// answers. A car change starts a fresh fetch. Nothing changes until the current board has a
    /// submitted score, and if the cached data is not ready, it only starts a fetch.
    /// </summary>
    public void UpdateLocalRatingboard(float score)
    {
        if (_lastLeaderboardIndex != Game.StatsData.CarIndex)
        {
            LeaderboardDataReady = false;
            UpdateLeaderboards();
        }

        if (!Game.StatsData.AnyScoreSubmittedToCurrentLeaderboard()) return;

        if (!LeaderboardDataReady)
        {
            if (!UpdatingLeaderboard)
            {
                UpdateLeaderboards();
            }

            return;
        }

        List<UserInfo>[] leaderBoards = new List<UserInfo>[]
        {
            WeeklyLeaderboard, MonthlyLeaderboard, OverallLeaderboard, Ratingboard
        };

        // The array above was built from the earlier Ratingboard reference, so a list seeded here
        // is not in it and keeps the given score as it is.
        if (Ratingboard == null || Ratingboard.Count == 0)
        {
            Ratingboard = new List<UserInfo>();
            Ratingboard.Add(new UserInfo
            {
                AccountNumber = Game.StatsData.AccountNumber,
                Rank = 0,
                Record = score
            });
        }

        foreach (var userList in leaderBoards)
        {
            if (userList == null || userList.Count == 0) continue;
            var index = userList.FindIndex(u => u.AccountNumber == Game.StatsData.AccountNumber);
            // Only an improved record changes a list. That list is sorted by record, highest
            // first, and renumbered from its lowest rank: ranks 5, 6, 7 with records 300, 250,
            // 200, where the player moves from 200 to 280, become 300, 280, 250 with ranks 5, 6,
            // 7.
            if (index != -1 && userList[index].Record < score)
            {
                userList[index].Record = score;

                userList.Sort((u1, u2) => -1 * u1.Record.CompareTo(u2.Record));
                var minRank = userList.Min(r => r.Rank);
                for (var i = 0; i < userList.Count; i++)
                {
                    userList[i].Rank = minRank + i;
                }
            }
        }
        // All three personal entries take the new score, even where the stored record was higher.
        foreach (var user in UserScores)
        {
            user.Record = score;
        }
        UpdateRivalInfo();
    }

    /// <summary>
    /// Same local update as UpdateLocalRatingboard for the net boards, without the car-change
    /// check.
    /// </summary>
    public void UpdateLocalNetRatingboard(int score)
    {
        if (!Game.StatsData.AnyScoreSubmittedToNetLeaderboard()) return;

        if (!NetLeaderboardDataReady)
        {
            if (!UpdatingNetLeaderboard)
            {
                UpdateNetLeaderboard();
            }

            return;
        }

        List<UserInfo>[] leaderBoards = new List<UserInfo>[]
        {
            NetWeeklyLeaderboard, NetMonthlyLeaderboard, NetOverallLeaderboard, NetRatingboard
        };

        if (NetRatingboard == null || NetRatingboard.Count == 0)
        {
            NetRatingboard = new List<UserInfo>();
            NetRatingboard.Add(new UserInfo
            {
                AccountNumber = Game.StatsData.AccountNumber,
                Rank = 0,
                Record = score
            });
        }

        foreach (var userList in leaderBoards)
        {
            if (userList == null || userList.Count == 0) continue;
            var index = userList.FindIndex(u => u.AccountNumber == Game.StatsData.AccountNumber);
            if (index != -1 && userList[index].Record < score)
            {
                userList[index].Record = score;
                userList.Sort((u1, u2) => -1 * u1.Record.CompareTo(u2.Record));
                var minRank = userList.Min(r => r.Rank);
                for (var i = 0; i < userList.Count; i++)
                {
                    userList[i].Rank = minRank + i;
                }
            }
        }
        if (MyNetScores == null)
        {
            MyNetScores = new List<UserInfo>();
        }

        // Fill previous data
        for (int i = 0; i < MyNetScores.Count; i++)
        {
            var userInfo = new UserInfo();
            userInfo.Record = score;
            MyNetScores[i] = userInfo;
        }
    }


    /// <summary>
    /// _sendingScore is cleared on every completion. After a request error, clearing _lastScoreData
    /// keeps the next identical send from counting as a repeat. A server error code above 0 leaves
    /// the car's submitted flag unset.
    /// </summary>
    private void LeaderboardOnSendScoreCompleted(object sender, SendScoreCompletedEventArgs result)
    {
        _sendingScore = false;
        if (result.Error != null)
        {
            _lastScoreData = string.Empty;
            return;
        }
        if (result.Result.Error != null && result.Result.Error.ErrorCode > 0)
        {
            return;
        }
        Game.StatsData.ScoreSubmittedIds[Game.StatsData.CarIndex] = true;

        if (Ratingboard == null || Ratingboard.Count < 2 || NextRivalInfo == null)
        {
            // We have Unreliable data
            CancelLeaderboardUpdate();
            // A negative start time fails the "> 0" test in UpdateLeaderboards, so the minimum
            // interval is skipped and a fetch starts at once.
            _leaderboardUpdateStartTime = -MinTimeBetweenLeaderboardUpdates;
            UpdateLeaderboards();
        }

        // Should be submit only once
        SaveState();
    }

    /// <summary>
    /// On success, entry 1000 of ScoreSubmittedIds is set, the sent game count is stored, and the
    /// net board is always fetched again without waiting for the minimum interval.
    /// </summary>
    private void NetLeaderboardOnSendScoreCompleted(object sender, SendScoreCompletedEventArgs result)
    {
        _sendingNetScore = false;
        if (result.Error != null)
        {
            _lastNetScoreData = string.Empty;
            return;
        }
        if (result.Result.Error != null && result.Result.Error.ErrorCode > 0)
        {
            return;
        }
        Game.StatsData.ScoreSubmittedIds[1000] = true;
        Game.StatsData.NetLastSubmittedScoreGameCount = _netGameCountSent;

        CancelNetLeaderboardUpdate();
        _netLeaderboardUpdateStartTime = -MinTimeBetweenLeaderboardUpdates;
        UpdateNetLeaderboard();
        // Should be submit only once
        SaveState();
    }

    /// <summary>
    /// Set while a fetch is pending. A failed fetch returns from its handler without clearing it,
    /// so the next UpdateLeaderboards after Timeout cancels that fetch and sends another.
    /// </summary>
    public bool UpdatingLeaderboard { get; private set; }
    public bool UpdatingNetLeaderboard { get; private set; }
    private string _lastScoreData = string.Empty;
    private string _lastNetScoreData = string.Empty;
    /// <summary>
    /// -1 means no fetch has started, so the first request skips the rate limit; a fetch started
    /// while Time is still 0 also leaves the limit off for the next call.
    /// </summary>
    private float _leaderboardUpdateStartTime = -1;
    private float _netLeaderboardUpdateStartTime = -1;

    /// <summary>
    /// After a car change, the cached data is marked not ready and any pending fetch is cancelled.
    /// For a pending fetch older than Timeout, it is cancelled and sent again; a newer pending
    /// fetch makes this return. With no fetch pending, a call within
    /// MinTimeBetweenLeaderboardUpdates only flags the cached data as updated: a fetch at 50
    /// answers a call at 100 from cache, while a call at 171 fetches again.
    /// </summary>
    public void UpdateLeaderboards()
    {
        if (!_initialized)
        {
            Init();
            return;
        }
        if (_lastLeaderboardIndex != Game.StatsData.CarIndex)
        {
            LeaderboardDataReady = false;
            if (UpdatingLeaderboard)
            {
                CancelLeaderboardUpdate();
            }
            _leaderboardUpdateStartTime = -1;
            _lastLeaderboardIndex = Game.StatsData.CarIndex;
        }

        if (_leaderboardUpdateStartTime > 0)
        {
            if (UpdatingLeaderboard)
            {
                if (Time - _leaderboardUpdateStartTime > Timeout)
                {
                    CancelLeaderboardUpdate();
                }
            }
            else
            {
                if (Time - _leaderboardUpdateStartTime < MinTimeBetweenLeaderboardUpdates)
                {
                    _leaderboardUpdated = true;
                    return;
                }
            }
        }
        if (UpdatingLeaderboard) return;
        UpdatingLeaderboard = true;
        _leaderboardUpdateStartTime = Time;
        var mainLeaderboardName = MainLeaderboardNamePrefix + Game.StatsData.CarIndex;
        // The integer part of the start time is the token that CancelLeaderboardUpdate cancels.
        _leaderboardService.GetHighScoreAndUserRating2Async(
            Game.StatsData.AccountNumber, Game.StatsData.Password, AppCode,
            mainLeaderboardName, TopScoreCount, true, false, true, true, false, (int)_leaderboardUpdateStartTime);
    }

    /// <summary>
    /// Same timeout and rate-limit steps as UpdateLeaderboards for the single net board, with no
    /// car-change step.
    /// </summary>
    public void UpdateNetLeaderboard()
    {
        if (!_initialized)
        {
            Init();
            return;
        }

        if (_netLeaderboardUpdateStartTime > 0)
        {
            if (UpdatingNetLeaderboard)
            {
                if (Time - _netLeaderboardUpdateStartTime > Timeout)
                {
                    CancelNetLeaderboardUpdate();
                }
            }
            else
            {
                if (Time - _netLeaderboardUpdateStartTime < MinTimeBetweenLeaderboardUpdates)
                {
                    _netLeaderboardUpdated = true;
                    return;
                }
            }
        }
        if (UpdatingNetLeaderboard) return;
        UpdatingNetLeaderboard = true;
        _netLeaderboardUpdateStartTime = Time;
        _netLeaderboardService.GetHighScoreAndUserRating2Async(
            Game.StatsData.AccountNumber, Game.StatsData.Password, AppCode,
            NetLeaderboardName, TopScoreCount, true, true, true, true, true, (int)_netLeaderboardUpdateStartTime);
    }

    /// <summary>
    /// Cancels by the token taken from the current start time, so the start time must not change
    /// while a fetch is pending.
    /// </summary>
    private void CancelLeaderboardUpdate()
    {
        _leaderboardService.CancelAsync((int)_leaderboardUpdateStartTime);
        UpdatingLeaderboard = false;
    }

    private void CancelNetLeaderboardUpdate()
    {
        _netLeaderboardService.CancelAsync((int)_netLeaderboardUpdateStartTime);
        UpdatingNetLeaderboard = false;
    }

    /// <summary>
    /// Builds the weekly, monthly and overall lists with ranks 1 upward in server order. A request
    /// error returns with UpdatingLeaderboard still set.
    /// </summary>
    private void LeaderboardOnGetHighScoreAndUserRatingCompleted(object sender, GetHighScoreAndUserRating2CompletedEventArgs result)
    {
        if (!string.IsNullOrEmpty(result.Error))
        {
            return;
        }

        var leaderboard = result.Result.LeaderBoard;
        var ratings = result.Result.LeaderboardRating;

        if (leaderboard.Weekly != null && leaderboard.Weekly.Length > 0)
        {
            WeeklyLeaderboard = leaderboard.Weekly.Select((score, index) =>
                                                          new UserInfo
                                                              {
                                                                  AccountNumber = score.UserAccountNumber,
                                                                  Record        = (float)score.Score,
                                                                  Name          = score.UserName,
                                                                  Rank          = index + 1,
                                                                  MetaData      = score.MetaData
                                                              }).ToList();
        }
        else
        {
            WeeklyLeaderboard = new List<UserInfo>();
        }

        if (leaderboard.Monthly != null && leaderboard.Monthly.Length > 0)
        {
            MonthlyLeaderboard = leaderboard.Monthly.Select((score, index) =>
                                                            new UserInfo
                                                                {
                                                                    AccountNumber = score.UserAccountNumber,
                                                                    Record        = (float)score.Score,
                                                                    Name          = score.UserName,
                                                                    Rank          = index + 1,
                                                                    MetaData      = score.MetaData
                                                                }).ToList();
        }
        else
        {
            MonthlyLeaderboard = new List<UserInfo>();
        }

        if (leaderboard.Overall != null && leaderboard.Overall.Length > 0)
        {
            OverallLeaderboard = leaderboard.Overall.Select((score, index) =>
                                                            new UserInfo
                                                                {
                                                                    AccountNumber = score.UserAccountNumber,
                                                                    Record        = (float)score.Score,
                                                                    Name          = score.UserName,
                                                                    Rank          = index + 1,
                                                                    MetaData      = score.MetaData
                                                                }).ToList();
        }
        else
        {
            OverallLeaderboard = new List<UserInfo>();
        }
        // With no submitted score, or no overall ratings, the best local score is sent if none was
        // submitted, and the personal entries get rank -1. The handler still reports the data as
        // ready, with no rival.
        if (!Game.StatsData.AnyScoreSubmittedToCurrentLeaderboard() ||
            ratings.Overall == null || ratings.Overall.Length == 0)
        {
            if (!Game.StatsData.AnyScoreSubmittedToCurrentLeaderboard())
                SendScore(Game.StatsData.CurrentCarBestScore, Game.StatsData.CarIndex.ToString());
            UserScores = new List<UserInfo>
                {
                    new UserInfo {Record = Game.StatsData.CurrentCarBestScore, Rank = -1},
                    new UserInfo {Record = Game.StatsData.CurrentCarBestScore, Rank = -1},
                    new UserInfo {Record = Game.StatsData.CurrentCarBestScore, Rank = -1}
                };

            NextRivalInfo = null;
            UpdatingLeaderboard = false;
            _leaderboardUpdated = true;
            LeaderboardDataReady = true;
            return;
        }


        // Rating entries keep the server's rating as their rank, unlike the top lists, which are
        // numbered by position.
        Ratingboard = ratings.Overall.Select(rb => new UserInfo
                                                       {
                                                           Name          = rb.UserName,
                                                           MetaData      = rb.MetaData,
                                                           AccountNumber = rb.UserAccountNumber,
                                                           Rank          = (int)rb.Rating,
                                                           Record        = (float)rb.Score
                                                       }).ToList();

        UserScores = new List<UserInfo>();

        // The player's weekly, monthly and overall rating entries, or null where the player has
        // none; a missing entry gives record 0 and rank 0.
        var myWeekly = ratings.Weekly != null ? ratings.Weekly.FirstOrDefault(r => r.UserAccountNumber == Game.StatsData.AccountNumber) : null;
        var myMonthly = ratings.Monthly != null ? ratings.Monthly.FirstOrDefault(r => r.UserAccountNumber == Game.StatsData.AccountNumber) : null;
        var myOverall = ratings.Overall != null ? ratings.Overall.FirstOrDefault(r => r.UserAccountNumber == Game.StatsData.AccountNumber) : null;

        UserScores.Add(new UserInfo { Record = myWeekly != null ? (float)myWeekly.Score : 0, Rank = myWeekly != null ? (int)myWeekly.Rating : 0 });
        UserScores.Add(new UserInfo { Record = myMonthly != null ? (float)myMonthly.Score : 0, Rank = myMonthly != null ? (int)myMonthly.Rating : 0 });
        UserScores.Add(new UserInfo { Record = myOverall != null ? (float)myOverall.Score : 0, Rank = myOverall != null ? (int)myOverall.Rating : 0 });

        _leaderboardUpdated = true;
        LeaderboardDataReady = true;

        UpdatingLeaderboard = false;

        // Index 0 is the weekly entry; a local best of 5000 against a weekly record of 4800 sends
        // the best score again.
        if (Game.StatsData.CurrentCarBestScore > UserScores[0].Record)
            SendScore(Game.StatsData.CurrentCarBestScore, Game.StatsData.CarIndex.ToString());

        UpdateRivalInfo();
    }

    /// <summary>
    /// Like the car board handler, and it also reads wins and losses from each entry's JSON
    /// metadata, using 0 and 0 when the metadata is empty.
    /// </summary>
    private void NetLeaderboardOnGetHighScoreAndUserRatingCompleted(object sender, GetHighScoreAndUserRating2CompletedEventArgs result)
    {
        if (!string.IsNullOrEmpty(result.Error))
        {
            return;
        }
        var leaderboard = result.Result.LeaderBoard;
        var ratings = result.Result.LeaderboardRating;

        if (leaderboard.Weekly != null && leaderboard.Weekly.Length > 0)
        {
            NetWeeklyLeaderboard = leaderboard.Weekly.Select((score, index) =>
            {
                int wins = 0;
                int looses = 0;
                if (!string.IsNullOrEmpty(score.MetaData))
                {
                    JSONNode metaInfo = JSONNode.Parse(score.MetaData);
                    wins = metaInfo["Wins"].AsInt;
                    looses = metaInfo["Looses"].AsInt;
                }
                return new UserInfo
                {
                    AccountNumber = score.UserAccountNumber,
                    Record = (float)score.Score,
                    Name = score.UserName,
                    Rank = index + 1,
                    MetaData = score.MetaData,
                    NetWinCount = wins,
                    NetLooseCount = looses
                };
            }).ToList();
        }
        else
        {
            NetWeeklyLeaderboard = new List<UserInfo>();
        }

        if (leaderboard.Monthly != null && leaderboard.Monthly.Length > 0)
        {
            NetMonthlyLeaderboard = leaderboard.Monthly.Select((score, index) =>
            {
                int wins = 0;
                int looses = 0;
                if (!string.IsNullOrEmpty(score.MetaData))
                {
                    JSONNode metaInfo = JSONNode.Parse(score.MetaData);
                    wins = metaInfo["Wins"].AsInt;
                    looses = metaInfo["Looses"].AsInt;
                }
                return new UserInfo
                {
                    AccountNumber = score.UserAccountNumber,
                    Record = (float)score.Score,
                    Name = score.UserName,
                    Rank = index + 1,
                    MetaData = score.MetaData,
                    NetWinCount = wins,
                    NetLooseCount = looses
                };
            }).ToList();
        }
        else
        {
            NetMonthlyLeaderboard = new List<UserInfo>();
        }

        if (leaderboard.Overall != null && leaderboard.Overall.Length > 0)
        {
            NetOverallLeaderboard = leaderboard.Overall.Select((score, index) =>
            {
                int wins = 0;
                int looses = 0;
                if (!string.IsNullOrEmpty(score.MetaData))
                {
                    JSONNode metaInfo = JSONNode.Parse(score.MetaData);
                    wins = metaInfo["Wins"].AsInt;
                    looses = metaInfo["Looses"].AsInt;
                }
                return new UserInfo
                {
                    AccountNumber = score.UserAccountNumber,
                    Record = (float)score.Score,
                    Name = score.UserName,
                    Rank = index + 1,
                    MetaData = score.MetaData,
                    NetWinCount = wins,
                    NetLooseCount = looses
                };
            }).ToList();
        }
        else
        {
            NetOverallLeaderboard = new List<UserInfo>();
        }


        // Three blank entries are made first, so MyNetScoreOverall can be read even when the
        // player has no rating.
        MyNetScores = new List<UserInfo>();
        for (int i = 0; i < 3; i++)
        {
            MyNetScores.Add(new UserInfo());
        }
        // With no submitted net score, or no overall ratings, local totals are sent if nothing was
        // submitted, and the blank entries are kept.
        if (!Game.StatsData.AnyScoreSubmittedToNetLeaderboard() ||
            ratings.Overall == null || ratings.Overall.Length == 0)
        {
            if (!Game.StatsData.AnyScoreSubmittedToNetLeaderboard())
            {
                SendNetScore(Game.StatsData.NetScore, Game.StatsData.NetWinCount, Game.StatsData.NetLooseCount);
            }
            UpdatingNetLeaderboard = false;
            NetLeaderboardDataReady = true;
            _netLeaderboardUpdated = true;
            return;
        }

        var myWeekly = ratings.Weekly != null ? ratings.Weekly.FirstOrDefault(r => r.UserAccountNumber == Game.StatsData.AccountNumber) : null;
        var myMonthly = ratings.Monthly != null ? ratings.Monthly.FirstOrDefault(r => r.UserAccountNumber == Game.StatsData.AccountNumber) : null;
        var myOverall = ratings.Overall != null ? ratings.Overall.FirstOrDefault(r => r.UserAccountNumber == Game.StatsData.AccountNumber) : null;

        if (myWeekly != null)
        {
            MyNetScores[0].Record = (int)myWeekly.Score;
            MyNetScores[0].Rank = (int)myWeekly.Rating;
            int wins = 0;
            int looses = 0;
            if (!string.IsNullOrEmpty(myWeekly.MetaData))
            {
                JSONNode metaInfo = JSONNode.Parse(myWeekly.MetaData);
                wins = metaInfo["Wins"].AsInt;
                looses = metaInfo["Looses"].AsInt;
            }
            MyNetScores[0].NetLooseCount = looses;
            MyNetScores[0].NetWinCount = wins;
        }

        if (myMonthly != null)
        {
            MyNetScores[1].Record = (int)myMonthly.Score;
            MyNetScores[1].Rank = (int)myMonthly.Rating;
            int wins = 0;
            int looses = 0;
            if (!string.IsNullOrEmpty(myMonthly.MetaData))
            {
                JSONNode metaInfo = JSONNode.Parse(myMonthly.MetaData);
                wins = metaInfo["Wins"].AsInt;
                looses = metaInfo["Looses"].AsInt;
            }
            MyNetScores[1].NetLooseCount = looses;
            MyNetScores[1].NetWinCount = wins;
        }

        if (myOverall != null)
        {
            MyNetScores[2].Record = (int)myOverall.Score;
            MyNetScores[2].Rank = (int)myOverall.Rating;
            int wins = 0;
            int looses = 0;
            if (!string.IsNullOrEmpty(myOverall.MetaData))
            {
                JSONNode metaInfo = JSONNode.Parse(myOverall.MetaData);
                wins = metaInfo["Wins"].AsInt;
                looses = metaInfo["Looses"].AsInt;
            }
            MyNetScores[2].NetLooseCount = looses;
            MyNetScores[2].NetWinCount = wins;
        }

        // Something missing in the game data... resubmit play data...
        if (MyNetScores != null &&  MyNetScoreOverall.NetGameCount <
            Game.StatsData.NetLastSubmittedScoreGameCount)
        {
            SendNetScore(Game.StatsData.NetScore, Game.StatsData.NetWinCount, Game.StatsData.NetLooseCount);
        }
        // Update local data to game data....
        else
        {
            Game.StatsData.NetRank = MyNetScoreOverall.Rank;
            Game.StatsData.NetWinCount = MyNetScoreOverall.NetWinCount;
            Game.StatsData.NetLooseCount = MyNetScoreOverall.NetLooseCount;
            Game.StatsData.NetScore = (int)MyNetScoreOverall.Record;
        }

        NetLeaderboardDataReady = true;

        UpdatingNetLeaderboard = false;

        _netLeaderboardUpdated = true;
    }

    /// <summary>
    /// Always clears both rivals first. BestRivalInfo is the first rating entry. NextRivalInfo is
    /// the entry just above the player, so the player at index 3 gets index 2. NextRivalUpdated is
    /// flagged only when the player appears in the list.
    /// </summary>
    public void UpdateRivalInfo()
    {
        NextRivalInfo = null;
        BestRivalInfo = null;
        if (!Game.StatsData.AnyScoreSubmittedToCurrentLeaderboard()) return;
        if (Ratingboard == null || Ratingboard.Count == 0) return;

        var me = Ratingboard.FindIndex(r => r.AccountNumber == Game.StatsData.AccountNumber);
        BestRivalInfo = Ratingboard[0];


        if (me == -1) return;
        // At the top of the list with a rank above 1, there is nobody above to show, so a fetch is
        // requested, which the rate limit may answer from cache.
        if (me == 0)
        {
            if (Ratingboard[me].Rank > 1)
            {
                UpdateLeaderboards(); // Data is not up to date
            }
        }
        else
        {
            NextRivalInfo = Ratingboard[me - 1];
        }
        _nextRivalUpdated = true;
    }

    #region Fake Functions
    /// <summary>
    /// Sets fixed account data, waits two seconds and flags registration, so FixedUpdate raises
    /// Registered without the account service.
    /// </summary>
    private IEnumerator FakeRegister()
    {
        Game.StatsData.AccountNumber = 110;
        Game.StatsData.ProfileName = "Guest_110";
        yield return new WaitForSeconds(2.0f);
        OnRegistered();
    }

    /// <summary>
    /// Gives six entries after two seconds, with records scaled by type; the last is the current
    /// player at rank 104.
    /// </summary>
    private IEnumerator FakeLeaderboardResponse(Action<List<SocialUserInfo>> callback, int type)
    {
        var userInfos = new List<SocialUserInfo>
            {
                new SocialUserInfo
                    {
                        Id = "1001",
                        Name = "Racer1",
                        Rank = 1,
                        Record = 1900 * type
                    },
                new SocialUserInfo
                    {
                        Id = "1002",
                        Name = "Racer2",
                        Rank = 2,
                        Record = 1900 * type
                    },
                new SocialUserInfo
                    {
                        Id = "1003",
                        Name = "Racer3",
                        Rank = 3,
                        Record = 1900 * type
                    },
                new SocialUserInfo
                    {
                        Id = "1004",
                        Name = "Racer4",
                        Rank = 102,
                        Record = 1000 * type
                    },
                new SocialUserInfo
                    {
                        Id = "1005",
                        Name = "Racer5",
                        Rank = 103,
                        Record = 900 * type
                    },
                new SocialUserInfo
                    {
                        Id = Game.StatsData.AccountNumber.ToString(),
                        Name = GetName(),
                        Rank = 104,
                        Record = 800 * type
                    }
            };
        yield return new WaitForSeconds(2.0f);
        callback.Invoke(userInfos);
    }

    #endregion
    #region Test Functions

    /// <summary>
    /// Subscribes AfterRegister so it runs once the registration completes.
    /// </summary>
    [ContextMenu("Test Create User")]
    private void TestUser()
    {
        Registered += AfterRegister;
        Register();
    }

    /// <summary>
    /// AccountVersion 0 makes the next Init send this account through Register again, with the
    /// stored name, email and password; the data is written to disk at once.
    /// </summary>
    [ContextMenu("Test Old Account")]
    private void TestOldAccount()
    {
        Game.StatsData.AccountVersion = 0;
        Game.StatsData.Gem = 156;
        Game.StatsData.SetXP(2650);

        Game.StatsData.Email = "tester1@mail.example";
        Game.StatsData.ProfileName = "TestPlayer01";
        Game.StatsData.Password = "12345678";
        Game.SaveUtility.SaveToDisk(false);
    }

    /// <summary>
    /// Sends straight to a board named "Leaderboard1" as account 2 with no token, leaving the
    /// score-send bookkeeping untouched.
    /// </summary>
    [ContextMenu("Test Score")]
    private void TestScore()
    {
        _leaderboardService.SendScoreAsync(AppCode, "Leaderboard1", 2, "333", 999, 
            Crypto.EncryptStringAES("999", Key), "test meta data");
    }

    [ContextMenu("Test Leaderboard")]
    private void TestLeaderboard()
    {
        SendScore(150);
    }

    [ContextMenu("Tes Net Leaderboard")]
    private void TestNetLeaderboard()
    {
        SendNetScore(1200, 3, 2);
    }

    /// <summary>
    /// Unsubscribes itself first so it runs for only one registration, then updates the account
    /// with "Test Friend" in the position where UpdateName passes an empty string.
    /// </summary>
    private void AfterRegister()
    {
        Registered -= AfterRegister;
        _accountService.UpdateAsync(AppCode, Game.StatsData.AccountNumber, "Test Friend", string.Empty
            , Game.StatsData.ProfileName, Game.StatsData.Password, Game.StatsData.Password);
    }

    /// <summary>
    /// Unity's Invoke looks the method up by name on this component with no delay, so this only
    /// reaches methods of this class.
    /// </summary>
    private void InvokeAction(Action action)
    {
        Invoke(action.Method.Name, 0);
    }
    #endregion
}

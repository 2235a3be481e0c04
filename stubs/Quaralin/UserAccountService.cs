// Stand-in for the backend's user account service client (Quaralin.GameServices.UserAccount): accounts made,
// changed and found in the in-process ServiceBackend, and the version check.
using System;
using UnityEngine;

namespace Quaralin.GameServices.UserAccount
{
    /// <summary>An account as the service answers it. FullName is the account's full name, or its user name
    /// where none was given.</summary>
    public class Info
    {
        public int AccountNumber { get; set; }
        public string UserName { get; set; }
        public string FullName { get; set; }

        internal static Info From(ServiceBackend.Account a)
        {
            return new Info
            {
                AccountNumber = a.Number,
                UserName = a.UserName,
                FullName = string.IsNullOrEmpty(a.FullName) ? a.UserName : a.FullName
            };
        }
    }

    public class CreateResult
    {
        public ErrorInfo Error { get; set; }
        public Info UserAccount { get; set; }
    }

    public class UpdateResult
    {
        public ErrorInfo Error { get; set; }
    }

    public class CreateCompletedEventArgs : ServiceCompletedEventArgs<CreateResult> { }
    public class UpdateCompletedEventArgs : ServiceCompletedEventArgs<UpdateResult> { }
    public class GetByAccountNumberCompletedEventArgs : ServiceCompletedEventArgs<Info> { }
    public class GetByUserNameCompletedEventArgs : ServiceCompletedEventArgs<Info> { }
    public class GetRandomCompletedEventArgs : ServiceCompletedEventArgs<Info> { }
    /// <summary>Result: "latestVersion-flag"; the flag is "FORCE" when the update is forced.</summary>
    public class CheckUpdateCompletedEventArgs : ServiceCompletedEventArgs<string> { }

    public class UserAccountService : ServiceClientBase
    {
        const string ErrorDuplicateUserNameAdd = "UserManagment.UserAccount.Add_DuplicateUserName";
        const string ErrorDuplicateEmailAdd = "UserManagment.UserAccount.Add_DuplicateEmail";
        const string ErrorDuplicateUserNameUpdate = "UserManagment.UserAccount.Update_DuplicateUserName";
        const string ErrorDuplicateEmailUpdate = "UserManagment.UserAccount.Update_DuplicateEmail";
        const string ErrorInvalidAccount = "UserManagment.UserAccount.InvalidAccountOrPassword";

        public event EventHandler<CreateCompletedEventArgs> CreateCompleted;
        public event EventHandler<UpdateCompletedEventArgs> UpdateCompleted;
        public event EventHandler<GetByAccountNumberCompletedEventArgs> GetByAccountNumberCompleted;
        public event EventHandler<GetByUserNameCompletedEventArgs> GetByUserNameCompleted;
        public event EventHandler<GetRandomCompletedEventArgs> GetRandomCompleted;
        public event EventHandler<CheckUpdateCompletedEventArgs> CheckUpdateCompleted;

        /// <summary>Makes an account. An empty user name makes a guest account named by the service; a user name
        /// or email already taken is a service error (ErrorCode above 0).</summary>
        public void CreateAsync(string appCode, string userName, string email, string fullName, string password, object userState)
        {
            var result = new CreateResult { Error = ErrorInfo.None };
            lock (ServiceBackend.Gate)
            {
                if (ServiceBackend.FindByName(userName) != null)
                    result.Error = new ErrorInfo { ErrorCode = 1, ErrorMessage = ErrorDuplicateUserNameAdd };
                else if (ServiceBackend.FindByEmail(email) != null)
                    result.Error = new ErrorInfo { ErrorCode = 2, ErrorMessage = ErrorDuplicateEmailAdd };
                else
                    result.UserAccount = Info.From(ServiceBackend.Create(appCode, userName, email, fullName, password));
            }
            var args = Args<CreateCompletedEventArgs, CreateResult>(result, null);
            Complete(userState, () => { var h = CreateCompleted; if (h != null) h(this, args); });
        }

        /// <summary>Changes an account found by number and password. An empty full name, email, user name or
        /// new password keeps the one it has.</summary>
        public void UpdateAsync(string appCode, int accountNumber, string fullName, string email, string userName,
            string password, string newPassword)
        {
            var result = new UpdateResult { Error = ErrorInfo.None };
            lock (ServiceBackend.Gate)
            {
                var account = ServiceBackend.Find(accountNumber, password);
                var byName = ServiceBackend.FindByName(userName);
                var byEmail = ServiceBackend.FindByEmail(email);
                if (account == null)
                    result.Error = new ErrorInfo { ErrorCode = 3, ErrorMessage = ErrorInvalidAccount };
                else if (byName != null && byName != account)
                    result.Error = new ErrorInfo { ErrorCode = 1, ErrorMessage = ErrorDuplicateUserNameUpdate };
                else if (byEmail != null && byEmail != account)
                    result.Error = new ErrorInfo { ErrorCode = 2, ErrorMessage = ErrorDuplicateEmailUpdate };
                else
                {
                    if (!string.IsNullOrEmpty(fullName)) account.FullName = fullName;
                    if (!string.IsNullOrEmpty(email)) account.Email = email;
                    if (!string.IsNullOrEmpty(userName)) account.UserName = userName;
                    if (!string.IsNullOrEmpty(newPassword)) account.Password = newPassword;
                    ServiceBackend.Write();
                }
            }
            var args = Args<UpdateCompletedEventArgs, UpdateResult>(result, null);
            Complete(null, () => { var h = UpdateCompleted; if (h != null) h(this, args); });
        }

        /// <summary>The account with this user name and password; an unknown user or a wrong password is an Error.</summary>
        public void GetByUserNameAsync(string appCode, string userName, string password, object userState)
        {
            Info info = null;
            lock (ServiceBackend.Gate)
            {
                var account = ServiceBackend.FindByName(userName);
                if (account != null && account.Password == (password ?? string.Empty)) info = Info.From(account);
            }
            var args = Args<GetByUserNameCompletedEventArgs, Info>(info,
                info == null ? new Exception(ErrorInvalidAccount) : null);
            Complete(userState, () => { var h = GetByUserNameCompleted; if (h != null) h(this, args); });
        }

        /// <summary>A random account other than the named one; an Error when there is none.</summary>
        public void GetRandomAsync(string appCode, string userName, string password)
        {
            Info info = null;
            lock (ServiceBackend.Gate)
            {
                var account = ServiceBackend.RandomOther(userName);
                if (account != null) info = Info.From(account);
            }
            var args = Args<GetRandomCompletedEventArgs, Info>(info,
                info == null ? new Exception("UserManagment.UserAccount.GetRandom_NoAccount") : null);
            Complete(null, () => { var h = GetRandomCompleted; if (h != null) h(this, args); });
        }

        /// <summary>Answers the latest version and its force flag kept by the backend.</summary>
        public void CheckUpdateAsync(string appCode)
        {
            var args = Args<CheckUpdateCompletedEventArgs, string>(ServiceBackend.LatestVersionAnswer(), null);
            Complete(null, () => { var h = CheckUpdateCompleted; if (h != null) h(this, args); });
        }
    }
}

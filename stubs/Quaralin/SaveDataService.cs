// Stand-in for the backend's cloud save service client (Quaralin.GameServices.SaveData): files kept per
// account in the in-process ServiceBackend and loaded back.
using System;

namespace Quaralin.GameServices.SaveData
{
    /// <summary>A loaded save; SaveContent is null where the account has no such file.</summary>
    public class SaveData1
    {
        public byte[] SaveContent { get; set; }
    }

    public class SaveCompletedEventArgs : ServiceCompletedEventArgs<bool> { }
    public class LoadCompletedEventArgs : ServiceCompletedEventArgs<SaveData1> { }

    public class SaveDataService : ServiceClientBase
    {
        const string ErrorInvalidAccount = "SaveData.InvalidAccountOrPassword";

        public event EventHandler<SaveCompletedEventArgs> SaveCompleted;
        public event EventHandler<LoadCompletedEventArgs> LoadCompleted;

        /// <summary>Keeps the file under the account (number and password; a wrong one is an Error), replacing
        /// the one of the same name.</summary>
        public void SaveAsync(string appCode, int accountNumber, string password, string fileName, string description,
            int playCount, byte[] content, byte[] salt, object userState)
        {
            Exception error = null;
            lock (ServiceBackend.Gate)
            {
                if (ServiceBackend.Find(accountNumber, password) == null)
                    error = new Exception(ErrorInvalidAccount);
                else
                    ServiceBackend.Save(appCode, accountNumber, fileName, description, playCount, content, salt);
            }
            var args = Args<SaveCompletedEventArgs, bool>(error == null, error);
            Complete(userState, () => { var h = SaveCompleted; if (h != null) h(this, args); });
        }

        /// <summary>The file saved under the account (number and password; a wrong one is an Error).</summary>
        public void LoadAsync(string appCode, int accountNumber, string password, string fileName, object userState)
        {
            Exception error = null;
            SaveData1 data = null;
            lock (ServiceBackend.Gate)
            {
                if (ServiceBackend.Find(accountNumber, password) == null)
                    error = new Exception(ErrorInvalidAccount);
                else
                    data = new SaveData1 { SaveContent = ServiceBackend.Load(appCode, accountNumber, fileName) };
            }
            var args = Args<LoadCompletedEventArgs, SaveData1>(data, error);
            Complete(userState, () => { var h = LoadCompleted; if (h != null) h(this, args); });
        }
    }
}

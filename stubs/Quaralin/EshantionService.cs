// Stand-in for the backend's gift-package (Eshantion) service client (Quaralin.GameServices.Eshantion):
// answers the newest package the backend offers to the app and account (the shipped data offers one of coins to
// every account).
using System;

namespace Quaralin.GameServices.Eshantion
{
    /// <summary>A gift package: EshantionType "Coin" gives Count coins, else Count of the product ProductName.</summary>
    public class EshantionPackage
    {
        public int ID { get; set; }
        public string EshantionType { get; set; }
        public int Count { get; set; }
        public string ProductName { get; set; }
    }

    public class GetByAppCodeCompletedEventArgs : ServiceCompletedEventArgs<EshantionPackage> { }

    public class EshantionService : ServiceClientBase
    {
        public event EventHandler<GetByAppCodeCompletedEventArgs> GetByAppCodeCompleted;

        /// <summary>The newest package offered to this app and account (number and password); an Error when
        /// there is none or the account is wrong.</summary>
        public void GetByAppCodeAsync(string appCode, int accountNumber, string password, object userState)
        {
            Exception error = null;
            EshantionPackage package = null;
            lock (ServiceBackend.Gate)
            {
                if (ServiceBackend.Find(accountNumber, password) == null)
                {
                    error = new Exception("Eshantion.InvalidAccountOrPassword");
                }
                else
                {
                    var gift = ServiceBackend.GiftFor(appCode, accountNumber);
                    if (gift == null)
                        error = new Exception("Eshantion.NotFound");
                    else
                        package = new EshantionPackage
                        {
                            ID = gift.Id, EshantionType = gift.EshantionType, Count = gift.Count, ProductName = gift.ProductName
                        };
                }
            }
            var args = Args<GetByAppCodeCompletedEventArgs, EshantionPackage>(package, error);
            Complete(userState, () => { var h = GetByAppCodeCompleted; if (h != null) h(this, args); });
        }
    }
}

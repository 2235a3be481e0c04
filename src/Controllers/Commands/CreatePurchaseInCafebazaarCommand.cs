/*
 * Serializable data holder for one store purchase record, tagged with app code, version and
 * identifiers; it has no logic.
 */
namespace Controllers.Commands
{
    using System;

    [Serializable]
    public class CreatePurchaseInCafebazaarCommand
    {
        public CreatePurchaseInCafebazaarCommand()
        {
        }

        public int AppCode { get; set; }

        public float AppVersion { get; set; }

        public string DeviceId { get; set; }

        /// <summary>
        /// Appguid differs in case from AppGuid in the other commands, so a case-sensitive
        /// serializer emits a different field name for it.
        /// </summary>
        public string Appguid { get; set; }

        public string UnityGuid { get; set; }

        public string OrderId { get; set; }

        public string PackageName { get; set; }

        public string ProductId { get; set; }

        public long PurchaseTime { get; set; }

        public int PurchaseState { get; set; }

        public string DeveloperPayload { get; set; }

        public string PurchaseToken { get; set; }
    }
}

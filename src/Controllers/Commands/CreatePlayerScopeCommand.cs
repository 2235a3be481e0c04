/*
 * Serializable data holder for a snapshot of a player's state, tagged with device and install
 * identifiers, app code and version. It has no logic: every property is set by whoever builds it,
 * and nothing here checks that the totals agree with one another.
 */
namespace Controllers.Commands
{
    using System;

    [Serializable]
    public class CreatePlayerScopeCommand
    {
        public CreatePlayerScopeCommand()
        {
        }

        public string DeviceName { get; set; }

        public string DeviceId { get; set; }

        public string AppGuid { get; set; }

        public string UnityGuid { get; set; }

        public int AppCode { get; set; }

        public float AppVersion { get; set; }

        /// <summary>
        /// The Current properties hold present values, while the Total properties that follow hold
        /// counts built up by the sender.
        /// </summary>
        public int CurrentSession { get; set; }

        public int CurrentLevel { get; set; }

        public int CurrentCoin { get; set; }

        public int CurrentGem { get; set; }

        public int TotalPurchase { get; set; }

        public int TotalCoin { get; set; }

        public int TotalGem { get; set; }

        public int TotalPlay { get; set; }

        public int TotalCheat { get; set; }

        public int TotalPurchaseCoin { get; set; }

        /// <summary>
        /// Expense totals come in coin and gem pairs for each item category, from car through extra
        /// health. Each member of a pair is set on its own, so one currency can be filled while the
        /// other stays 0.
        /// </summary>
        public int TotalExpenseCoin { get; set; }

        public int TotalExpenseGem { get; set; }

        public int TotalExpenseGemForCar { get; set; }

        public int TotalExpenseCoinForCar { get; set; }

        public int TotalExpenseGemForKit { get; set; }

        public int TotalExpenseCoinForKit { get; set; }

        public int TotalExpenseGemForWheel { get; set; }

        public int TotalExpenseCoinForWheel { get; set; }

        public int TotalExpenseCoinForSpoiler { get; set; }

        public int TotalExpenseGemForSpoiler { get; set; }

        public int TotalExpenseCoinForColor { get; set; }

        public int TotalExpenseGemForColor { get; set; }

        public int TotalExpenseCoinFor2XCoin { get; set; }

        public int TotalExpenseGemFor2XCoin { get; set; }

        public int TotalExpenseCoinFor2XDistance { get; set; }

        public int TotalExpenseGemFor2XDistance { get; set; }

        public int TotalExpenseCoinForExtraHealth { get; set; }

        public int TotalExpenseGemForExtraHealth { get; set; }

        /// <summary>
        /// The units of TotalPlayTime are not set here and follow whatever the sender writes.
        /// </summary>
        public int TotalPlayTime { get; set; }

        public int TotalSession { get; set; }

        public int TotalPlayLevel { get; set; }
    }
}

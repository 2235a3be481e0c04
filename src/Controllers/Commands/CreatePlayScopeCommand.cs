/*
 * Serializable data holder for one play's results, tagged with app code and version. It carries
 * the play time, session, level, score, duration, finish state, coins, car name and rate,
 * continues, and two free-form strings. It only holds values; whoever creates it decides what each
 * field means.
 */
namespace Controllers.Commands
{
    using System;

    [Serializable]
    public class CreatePlayScopeCommand
    {
        public CreatePlayScopeCommand()
        {
        }

        public DateTime PlayTime { get; set; }

        public int AppCode { get; set; }

        public long AppVersion { get; set; }

        public int Session { get; set; }

        public int GameLevel { get; set; }

        public int Score { get; set; }

        public int DurationTime { get; set; }

        public int FinishState { get; set; }

        public int Coin { get; set; }

        public string CarName { get; set; }

        public int CarRate { get; set; }

        public int NumberOfContinue { get; set; }

        public int ChunkSuddenDeath { get; set; }

        public string ChunkDamage { get; set; }

        public string StartItems { get; set; }
    }
}

/*
 * Connects each counter to the Messaging.Stats channel for its TypeToCount and seeds its starting
 * count. Two flags choose the handler: item counters receive MessageItemStatsCounter messages and
 * filter by item, while others receive a plain signal or an int; incremental counters add one per
 * message, others take the sent value. Seeding runs on both register and unregister. SingleRun
 * counters start at zero; others start from the saved lifetime stat minus a baseline stored per
 * achievement and stat, so they count only what happened since they were first seeded.
 */
using System.Collections.Generic;

public class StatsCounterInitializer : AchievementManager.IStatsCounterInitializer
{
    private Dictionary<EventStatChange, int> _statsTable;

    /// <summary>
    /// Explicit interface implementation, reachable only through the interface, as
    /// AchievementManager calls it.
    /// </summary>
    void AchievementManager.IStatsCounterInitializer.SetupGameStatCounterListener(StatsCounter condition, bool register)
    {
        if (condition.ItemCounter)
        {
            if (condition.Incremental)
            {
                if (register)
                {
                    Messaging.Stats.Register<MessageItemStatsCounter>(condition.TypeToCount, condition.IncreamentItem);
                }
                else
                {
                    Messaging.Stats.UnRegister<MessageItemStatsCounter>(condition.TypeToCount, condition.IncreamentItem);
                }
            }
            else
            {
                if (register)
                {
                    Messaging.Stats.Register<MessageItemStatsCounter>(condition.TypeToCount, condition.SetCountItem);
                }
                else
                {
                    Messaging.Stats.UnRegister<MessageItemStatsCounter>(condition.TypeToCount, condition.SetCountItem);
                }
            }

        }
        else
        {
            if (condition.Incremental)
            {
                if (register)
                {
                    // Non-item incremental counters use the parameterless handler, one step per
                    // message.
                    Messaging.Stats.Register(condition.TypeToCount, condition.Increament);
                }
                else
                {
                    Messaging.Stats.UnRegister(condition.TypeToCount, condition.Increament);
                }
            }
            else
            {
                if (register)
                {
                    // Non-incremental counters take the int payload as the absolute count.
                    Messaging.Stats.Register<int>(condition.TypeToCount, condition.SetCount);
                }
                else
                {
                    Messaging.Stats.UnRegister<int>(condition.TypeToCount, condition.SetCount);
                }
            }

        }

        // Assigning the count runs CheckForCompletion, so a seeded counter already at its goal
        // raises CompletedEvent right here to whatever handlers are attached.
        if (!condition.SingleRun)
        {
            condition.SetCount(GetConditionInitialValue(condition));
        }
        else
        {
            condition.CurrentCount = 0;
        }
    }

    /// <summary>
    /// Owner must be set on the counter, since the baseline key uses Owner.Name for every type
    /// except LevelChange. Values come from Game.StatsData.
    /// </summary>
    public static int GetConditionInitialValue(StatsCounter condition)
    {
        SaveData statsData = Game.StatsData;
        if (condition.ItemCounter)
        {
            var statName = string.Format("{0}-{1}", condition.TypeToCount, condition.ItemToCount);

            int lifeTimeVal = 0;
            // Only ItemCollected and AssetBought have per-item tables; any other item type leaves
            // the lifetime value at 0.
            if (condition.TypeToCount == EventStatChange.ItemCollected &&
                statsData.ItemCollectedCountTable.ContainsKey(condition.ItemToCount))
            {
                lifeTimeVal = statsData.ItemCollectedCountTable[condition.ItemToCount];
            }
            if (condition.TypeToCount == EventStatChange.AssetBought &&
                statsData.ItemBoughtCountTable.ContainsKey(condition.ItemToCount))
            {
                lifeTimeVal = statsData.ItemBoughtCountTable[condition.ItemToCount];
            }

            // If this is a missiondaily(not safe to check start =>check level change) and the start value not saved, save it
            int startVal = 0;
            // LevelChange has no baseline, so it returns the full saved level: level 7 seeds 7.
            if (condition.TypeToCount != EventStatChange.LevelChange)
            {
                // The first seeding stores the current total and saves at once, so the baseline
                // survives a restart. It is keyed by achievement name and stat, so each counter of
                // one achievement has its own.
                var key = string.Format("{0}-{1}", condition.Owner.Name, statName);
                if (!statsData.CounterMissionStartingValueTable.ContainsKey(key))
                {
                    statsData.CounterMissionStartingValueTable[key] = lifeTimeVal;
                    Game.SaveUtility.SaveToDisk(true);
                }
                startVal = statsData.CounterMissionStartingValueTable[key];
            }

            // Example: a lifetime value of 12 at the first seeding stores baseline 12 and returns
            // 0; once the total reaches 15 it returns 3.
            return (lifeTimeVal - startVal);
        }
        
        // Built on each call from the saved totals. Some stats share a source: DistanceCovered and
        // DistanceCoveredTotal both read DistanceCovered, and TakeoverCompleted reads
        // OvertakeCount.
        Dictionary<EventStatChange, int> statsTable = new Dictionary<EventStatChange, int>();

        statsTable.Add(EventStatChange.BossFightPassed, statsData.BossFightPassed);
        statsTable.Add(EventStatChange.Busted, statsData.Busted);
        statsTable.Add(EventStatChange.DistanceCovered, statsData.DistanceCovered);
        statsTable.Add(EventStatChange.DistanceCoveredTotal, statsData.DistanceCovered);
        statsTable.Add(EventStatChange.DistanceCoveredWithoutHit, statsData.DistanceCoveredWithoutHit);
        statsTable.Add(EventStatChange.DistanceCoveredWithoutHitTotal, statsData.DistanceCoveredWithoutHit);
        statsTable.Add(EventStatChange.NitroUsed, statsData.NitroUsed);
        statsTable.Add(EventStatChange.PassUnderKameon, statsData.PassUnderKameon);
        statsTable.Add(EventStatChange.PlayerCrashed, statsData.PlayerCrashed);
        statsTable.Add(EventStatChange.PlayerHit, statsData.PlayerHit);
        statsTable.Add(EventStatChange.PoliceMadeToCrash, statsData.PoliceMadeToCrash);
        statsTable.Add(EventStatChange.PoliceTakeover, statsData.PoliceTakeover);
        statsTable.Add(EventStatChange.PoliceTakeoverNitro, statsData.PoliceTakeoverNitro);
        statsTable.Add(EventStatChange.TakeoverCompleted, statsData.OvertakeCount);
        statsTable.Add(EventStatChange.HardHit, statsData.HardHit);
        statsTable.Add(EventStatChange.SoftHit, statsData.SoftHit);
        statsTable.Add(EventStatChange.BossFightPassedBackPolice, statsData.BossFightPassedBackPolice);
        statsTable.Add(EventStatChange.BossFightPassedFrontPolice, statsData.BossFightPassedFrontPolice);
        statsTable.Add(EventStatChange.BossFightPassedHelicopter, statsData.BossFightPassedHelicopter);

        statsTable.Add(EventStatChange.CoinCollect, statsData.CoinCollect);
        statsTable.Add(EventStatChange.InfoScreen, statsData.InfoScreen);
        statsTable.Add(EventStatChange.SettingScreen, statsData.SettingScreen);
        statsTable.Add(EventStatChange.MissionScreen, statsData.MissionScreen);
        statsTable.Add(EventStatChange.StoreScreen, statsData.StoreScreen);
        statsTable.Add(EventStatChange.Jump, statsData.JumpCount);
        statsTable.Add(EventStatChange.LevelChange, statsData.Level);
        statsTable.Add(EventStatChange.SongChange, statsData.SongChange);

        statsTable.Add(EventStatChange.InvincItemCarHit, statsData.InvincItemCarHit);
        statsTable.Add(EventStatChange.PoliceItemCarHit, statsData.PoliceItemCarHit);
        statsTable.Add(EventStatChange.RollerItemHit, statsData.RollerItemCarHit);
        statsTable.Add(EventStatChange.ScoreBoostRecord, statsData.RecordByScoreBoosterActive);
        statsTable.Add(EventStatChange.AnyItemCollected, statsData.AnyItemCollectCount);
    
        statsTable.Add(EventStatChange.PoliceBlockageTakenOver, statsData.PoliceBlockageTakenOver);


        // If this is a missiondaily(not safe to check start =>check level change) and the start value not saved, save it
        int startValue = 0;
        // Same per-achievement and per-stat baseline rule as for item counters.
        if (condition.TypeToCount != EventStatChange.LevelChange)
        {
            // The key has the form Name-TypeToCount, so each stat of each achievement keeps its
            // own baseline.
            var key = string.Format("{0}-{1}", condition.Owner.Name, condition.TypeToCount);
            if (!statsData.CounterMissionStartingValueTable.ContainsKey(key))
            {
                // Indexing throws KeyNotFoundException for a TypeToCount that is not in the table
                // above.
                statsData.CounterMissionStartingValueTable[key] = statsTable[condition.TypeToCount];
                Game.SaveUtility.SaveToDisk(true);
            }
            startValue = statsData.CounterMissionStartingValueTable[key];
        }

        // Returns progress since the baseline: a saved total of 40 with baseline 25 seeds 15.
        return (statsTable[condition.TypeToCount] - startValue);
    }
}

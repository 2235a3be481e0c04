/*
 * Produces the display text for each game statistic the stats screen shows. Show builds the lookup
 * table once, then sizes the scroll area from the inspector-set descriptions. GetStatValueString
 * returns the text for one stat. Each table entry is a delegate, not a stored string, so it reads
 * the current values from Game.StatsData and the design settings at the moment it is asked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class StatsMenu : SingletonMono<StatsMenu>
{
    public ScrollArea ScrollArea;
    /// <summary>
    /// Row list edited in the inspector; its length sets how many rows Show asks the scroll area
    /// for.
    /// </summary>
    public GameStatDescription[] GameStatDescriptions;

    /// <summary>
    /// Stays null until Init runs, so GetStatValueString must not be called before Show.
    /// </summary>
    private Dictionary<GameStat, Func<string>> _gameStatValueFuncTable;
    private bool _inited;

    /// <summary>
    /// Runs its body only once because of _inited; later calls return at once and keep the same
    /// delegates.
    /// </summary>
    private void Init()
    {
        if (_inited)
        {
            return;
        }

        _inited = true;
        _gameStatValueFuncTable = new Dictionary<GameStat, Func<string>>();
        _gameStatValueFuncTable[GameStat.PlayCount] = () => string.Format("{0}", Game.StatsData.PlayCount);
        _gameStatValueFuncTable[GameStat.BestRecord] = () => string.Format("{0}", Game.StatsData.BestRecord);
        _gameStatValueFuncTable[GameStat.TotalRecord] = () => string.Format("{0}", Game.StatsData.TotalRecord);
        _gameStatValueFuncTable[GameStat.SoftCrashCount] = () => string.Format("{0}", Game.StatsData.SoftHit);
        _gameStatValueFuncTable[GameStat.HardCrashCount] = () => string.Format("{0}", Game.StatsData.HardHit);
        _gameStatValueFuncTable[GameStat.OvertakeCount] = () => string.Format("{0}", Game.StatsData.OvertakeCount);
        // Gives completed count over total missions, for example 3 of 10 missions gives "3/10",
        // with no spaces around the slash.
        _gameStatValueFuncTable[GameStat.MissionsCompleted] =
            () =>
                string.Format("{0}/{1}", Game.StatsData.CompletedMissionLevelTable.Count,
                    GameDesignSettings.Instance.LevelDefinition.Missions.Count);
        _gameStatValueFuncTable[GameStat.JumpCount] = () => string.Format("{0}", Game.StatsData.JumpCount);
        _gameStatValueFuncTable[GameStat.NitroUseCount] = () => string.Format("{0}", Game.StatsData.NitroUsed);
        _gameStatValueFuncTable[GameStat.BustedCount] = () => string.Format("{0}", Game.StatsData.BossFightLoose);
        // Adds the values of every entry in the collected-items table; an empty table gives "0".
        _gameStatValueFuncTable[GameStat.ItemUseCount] =
            () => string.Format("{0}", Game.StatsData.ItemCollectedCountTable.Sum(t => t.Value));
        _gameStatValueFuncTable[GameStat.PassUnderKameonCount] =
            () => string.Format("{0}", Game.StatsData.PassUnderKameon);
        // The table is keyed by the tag name as a string; when the police item was never collected
        // the key is absent and the text is "0" instead of a lookup failure.
        _gameStatValueFuncTable[GameStat.PoliceItemCount] =
            () =>
                string.Format("{0}",
                    Game.StatsData.ItemCollectedCountTable.ContainsKey(TagNames.ItemPoliceTransform.ToString())
                        ? Game.StatsData.ItemCollectedCountTable[TagNames.ItemPoliceTransform.ToString()]
                        : 0);
        _gameStatValueFuncTable[GameStat.PoliceItemCarHitCount] =
            () => string.Format("{0}", Game.StatsData.PoliceItemCarHit);
        _gameStatValueFuncTable[GameStat.InvincItemCount] =
            () =>
                string.Format("{0}",
                    Game.StatsData.ItemCollectedCountTable.ContainsKey(TagNames.ItemInvincibility.ToString())
                        ? Game.StatsData.ItemCollectedCountTable[TagNames.ItemInvincibility.ToString()]
                        : 0);
        _gameStatValueFuncTable[GameStat.InvincItemCarHitCount] =
            () => string.Format("{0}", Game.StatsData.InvincItemCarHit);
        // These purchase stats use "owned / total" with spaces around the slash, unlike the
        // missions stat.
        _gameStatValueFuncTable[GameStat.CarPurchaseCount] =
            () =>
                string.Format("{0} / {1}", Game.StatsData.NumberOwnedCars(),
                    GameDesignSettings.Instance.CarData.CarProducts.Count);
        // Bodies are compared against the same product count as cars, one body per car product.
        _gameStatValueFuncTable[GameStat.BodyPurchaseCount] =
            () =>
                string.Format("{0} / {1}", Game.StatsData.NumberOwnedBodies(),
                    GameDesignSettings.Instance.CarData.CarProducts.Count);
        // Wheels and spoilers allow four per car product, so 6 car products gives a total of 24,
        // shown as "x / 24".
        _gameStatValueFuncTable[GameStat.WheelPurchaseCount] =
            () =>
                string.Format("{0} / {1}", Game.StatsData.NumberOwnedWheels(),
                    GameDesignSettings.Instance.CarData.CarProducts.Count*4);
        _gameStatValueFuncTable[GameStat.SpoilerPurchaseCount] =
            () =>
                string.Format("{0} / {1}", Game.StatsData.NumberOwnedSpoilers(),
                    GameDesignSettings.Instance.CarData.CarProducts.Count*4);
    }


    /// <summary>
    /// A stat with no entry in the table gives an empty string; if Init has not run, the table is
    /// null and this line throws.
    /// </summary>
    public string GetStatValueString(GameStat stat)
    {
        return _gameStatValueFuncTable.ContainsKey(stat) ? _gameStatValueFuncTable[stat]() : string.Empty;
    }

    /// <summary>
    /// Init must come first so the table exists before any value is asked for.
    /// </summary>
    public void Show()
    {
        Init();
        ScrollArea.Init(GameStatDescriptions.Length, true);
    }
}

[Serializable]
public class GameStatDescription
{
    public string Title;
    public GameStat StatType;
}

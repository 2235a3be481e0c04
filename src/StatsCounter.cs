/*
 * Counts one stat toward GoalCount, compared by GoalCondition, and raises CompletedEvent whenever
 * a count change leaves it completed. Every count change goes through CurrentCount, which
 * re-evaluates completion, so the event fires on each qualifying update and not just the first.
 * Reset drops all CompletedEvent subscribers and zeroes the count. The item methods count only
 * messages whose item matches ItemToCount.
 */
using System;
using UnityEngine;

[Serializable]
public class StatsCounter
{
    [NonSerialized] public AchievementDefinition Owner;
    public event Action CompletedEvent;

    /// <summary>
    /// Goes negative once the count passes the goal.
    /// </summary>
    public int Remaining { get { return GoalCount - CurrentCount; } }

    public int PercentCompleted
    {
        // Not clamped: 3 of 4 gives 75, while 6 of 4 gives 150.
        get { return Mathf.RoundToInt(((float)CurrentCount / (float)GoalCount) * 100); }
    }

    private bool _completed;
    // ReSharper disable once InconsistentNaming
    public bool Completed
    {
        get { return _completed; }
        set
        {
            // Setting false raises nothing; setting true raises CompletedEvent every time.
            _completed = value;
            if (_completed)
            {
                OnCompleted();
            }
        }
    }

    private void OnCompleted()
    {
        if (CompletedEvent != null)
        {
            CompletedEvent();
        }
    }

    /// <summary>
    /// Chooses whether UpdateCount adds the value or sets it, and which handler the initializer
    /// registers.
    /// </summary>
    public bool Incremental = true;

    /// <summary>
    /// When true, the initializer starts the count at 0 instead of from saved stats.
    /// </summary>
    public bool SingleRun = true;

    private int _currentCount;
    public int CurrentCount
    {
        get { return _currentCount; }
        set
        {
            _currentCount = value;
            CheckForCompletion();
        }
    }

    // ReSharper disable once InconsistentNaming
    public bool HasProgress = true;

    public void Reset()
    {
        // Subscribers are dropped before the count is zeroed, so a counter complete at zero does
        // not notify them.
        CompletedEvent = null;
        SetCount(0);
    }

    // Assuming count for incremental counters and actual value for non incremental counters
    public void UpdateCount(int count)
    {
        if (Incremental)
        {
            IncreaseCount(count);
        }
        else
        {
            SetCount(count);
        }
    }

    public void SetCount(int count)
    {
        CurrentCount = count;
    }

    public void IncreaseCount(int amount)
    {
        CurrentCount += amount;
    }

    public void Increament()
    {
        CurrentCount += 1;
    }

    private void CheckForCompletion()
    {
        bool completed = false;
        switch (GoalCondition)
        {
            case Condition.Less:
                // Example: a GreaterOrEqual goal of 10 is met at 10 but not at 9, while a Less
                // goal of 3 is met at 0. Enum values outside the five cases throw.
                completed = CurrentCount < GoalCount;
                break;
            case Condition.LessOrEqual:
                completed = CurrentCount <= GoalCount;
                break;
            case Condition.Equal:
                completed = CurrentCount == GoalCount;
                break;
            case Condition.GreaterOrEqual:
                completed = CurrentCount >= GoalCount;
                break;
            case Condition.Greater:
                completed = CurrentCount > GoalCount;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        Completed = completed;
    }

    public EventStatChange TypeToCount;
    public bool ItemCounter = false;
    public string ItemToCount;
    // ReSharper disable once InconsistentNaming
    public int GoalCount;
    public Condition GoalCondition;

    public void IncreamentItem(MessageItemStatsCounter message)
    {
        // Adds one per matching message and ignores message.Value.
        if (message.Item == ItemToCount)
        {
            Increament();
        }
    }

    public void SetCountItem(MessageItemStatsCounter message)
    {
        if (message.Item == ItemToCount)
        {
            // Takes message.Value as the absolute count.
            SetCount(message.Value);
        }
    }
}

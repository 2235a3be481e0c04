/*
 * Describes one achievement as a set of positive counters that must all complete and a set of
 * negative counters that must not, and turns the counters' completion events into one completion
 * or failure event. Init resets the counters and attaches handlers. Each positive completion
 * rechecks the whole set. Each negative completion either resets everything (CanBeReseted) or
 * marks the achievement failed, detaches it and raises AchievementFailed. Achieved latches on the
 * first completion, so AchievementCompleted is raised only while Achieved is still false.
 */
using System;
using UnityEngine;

[Serializable]
public class AchievementDefinition
{
    public string Name = string.Empty;
    public int Id;

    public string Title;
    public string Description;
    /// <summary>
    /// Latched true by the first completion and never cleared here; while it is true, further
    /// completions raise nothing.
    /// </summary>
    public bool Achieved;

    public StatsCounter[] ConditionsToHappen;
    public StatsCounter[] ConditionsToNotHappen;
    /// <summary>
    /// When true, a negative counter completing restarts progress instead of failing the
    /// achievement.
    /// </summary>
    public bool CanBeReseted = false;

    public event Action<AchievementDefinition> AchievementFailed;

    public event Action<AchievementDefinition> AchievementCompleted;
    private bool _failed;
    private bool _completed;

    public bool Completed
    {
        get { return _completed; }
        // Setting false only clears the flag. Setting true calls OnAchievementCompleted each time,
        // and that method does the once-only check.
        set
        {
            _completed = value;
            if (_completed)
            {
                OnAchievementCompleted();
            }
        }
    }

    private void OnAchievementCompleted()
    {
        if (Achieved)
        {
            return;
        }
        Achieved = true;
        if (AchievementCompleted != null)
        {
            AchievementCompleted(this);
        }
    }

    private void OnAchievementFailed()
    {
        if (AchievementFailed != null)
        {
            AchievementFailed(this);
        }
    }

    /// <summary>
    /// Both condition arrays must be non-null when registering or unregistering. Reset already
    /// clears each counter's CompletedEvent, so handlers are never doubled. Only registering
    /// clears a failure; unregistering keeps it.
    /// </summary>
    public void Init(bool register = true)
    {
        // Counts are zeroed before handlers are attached, so a counter that is already complete at
        // zero (a Less or LessOrEqual goal) signals nobody here.
        Reset();
        if (register)
        {
            _failed = false;
            foreach (var clauseCounter in ConditionsToNotHappen)
            {
                clauseCounter.CompletedEvent += OnNegativeCompleted;
            }
            foreach (var clauseCounter in ConditionsToHappen)
            {
                clauseCounter.CompletedEvent += CheckForCompletion;
            }
        }
        else
        {
            foreach (var clauseCounter in ConditionsToNotHappen)
            {
                clauseCounter.CompletedEvent -= OnNegativeCompleted;
            }
            foreach (var clauseCounter in ConditionsToHappen)
            {
                clauseCounter.CompletedEvent -= CheckForCompletion;
            }            
        }
    }

    /// <summary>
    /// Completes only if every positive counter is completed and no negative one is. Example: with
    /// two positives and one done, the result is false without the negatives being looked at.
    /// </summary>
    private void CheckForCompletion()
    {
        bool allStatsCompleted = true;
        foreach (var clauseCounter in ConditionsToHappen)
        {
            if (!clauseCounter.Completed)
            {
                allStatsCompleted = false;
                break;
            }
        }

        // If all positive conditions are done, the negative conditions will be checked
        if (allStatsCompleted)
        {
            foreach (var clauseCounter in ConditionsToNotHappen)
            {
                if (clauseCounter.Completed)
                {
                    allStatsCompleted = false;
                    break;
                }
            }
        }

        Completed = allStatsCompleted;
    }

    public bool HasProgress()
    {
        // Returns true only when every positive counter has HasProgress set, and also true for an
        // empty array.
        foreach (var clauseCounter in ConditionsToHappen)
        {
            if (!clauseCounter.HasProgress)
            {
                return false;
            }
        }
        return true;
    }

    public int PercentCompleted()
    {
        // Averages the positive counters' percentages and rounds the result: 50 and 100 give 150 /
        // 2 = 75. Percentages above 100 from overshooting counters are not capped here.
        int percentCompleted = 0;
        foreach (var clauseCounter in ConditionsToHappen)
        {
            percentCompleted += clauseCounter.PercentCompleted;
        }
        return Mathf.RoundToInt(((float) percentCompleted / ConditionsToHappen.Length));
    }
    public bool IsValid()
    {
        // Valid means not failed and no negative counter currently completed; positive counters
        // are not checked.
        if (_failed)
        {
            return false;
        }

        foreach (var condition in ConditionsToNotHappen)
        {
            if (condition.Completed)
            {
                return false;
            }
        }
        return true;
    }

    public void Reset()
    {
        if (ConditionsToHappen != null)
        {
            foreach (var counter in ConditionsToHappen)
            {
                counter.Reset();
            }
        }
        if (ConditionsToNotHappen != null)
        {
            foreach (var counter in ConditionsToNotHappen)
            {
                counter.Reset();
            }
        }
    }

    private void OnNegativeCompleted()
    {
        // Reset zeroes every counter and also clears each counter's CompletedEvent, so after this
        // branch the counters no longer call back into this achievement until Init runs again.
        if (CanBeReseted)
        {
            Reset();
        }
        else
        {
            // The flag is set before Init(false), which leaves it alone, so IsValid reports false
            // afterwards. The failed event is raised last, once the counters are detached.
            _failed = true;
            Init(false);
            OnAchievementFailed();
        }
    }


}

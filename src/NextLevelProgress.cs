/*
 * Shows the XP thresholds of the current and next level, refreshing on level or XP change messages
 * and unregistering both handlers on destroy.
 */
using UnityEngine;

public class NextLevelProgress : MonoBehaviour 
{
    public tk2dTextMesh CurrentProgressText;
    public tk2dTextMesh NextLevelText;

	void Awake () 
	{
        OnLevelChange();
        Messaging.Game.Register(EventGame.LevelChange, OnLevelChange);
        Messaging.Game.Register(EventGame.XPChange, OnLevelChange);
	}

    private void OnLevelChange()
    {
        int currentLevel = Game.StatsData.Level;
        // The next level is clamped to the last table index, so at max level both numbers show the
        // final entry. maxXp never drops below minXp.
        int nextLevel = Mathf.Min(currentLevel + 1, GameDesignSettings.Instance.PlayerLevelsXp.Length - 1);
        int minXp = GameDesignSettings.Instance.PlayerLevelsXp[currentLevel];
        int maxXp = Mathf.Max(minXp, GameDesignSettings.Instance.PlayerLevelsXp[nextLevel]);
        Utility.SetText(CurrentProgressText, string.Format("{0} / {1}", minXp, maxXp));
        Utility.SetText(NextLevelText, nextLevel);
    }

    void OnDestroy()
    {
        Messaging.Game.UnRegister(EventGame.LevelChange, OnLevelChange);
        Messaging.Game.UnRegister(EventGame.XPChange, OnLevelChange);
    }
}

/*
 * On each fixed step, shows the player's final speed rounded to an integer and the whole seconds
 * of Game.time.
 */
using UnityEngine;

public class DebugInfoHud : MonoBehaviour
{
    public tk2dTextMesh SpeedText;
    public tk2dTextMesh DelayText;
    public tk2dTextMesh ChunkText;

    void FixedUpdate()
    {
        SpeedText.text = Mathf.RoundToInt(Player.Instance.FinalSpeed).ToString();
        SpeedText.Commit();

        Utility.SetText(DelayText, (int)Game.time, false);
    }
}

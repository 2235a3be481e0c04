/*
 * A single level button; setting State swaps its background sprite using a state-to-sprite-name
 * table.
 */
#region

using System.Collections.Generic;
using UnityEngine;

#endregion

public class LevelSelectionButton : MonoBehaviour
{
    public tk2dTextMesh LevelNumberText;
    public tk2dSprite ButtonBackground;
    public tk2dUIItem Button;

    private LevelState _state;

    private readonly Dictionary<LevelState, string> _levelStateSpriteNameTable = new Dictionary<LevelState, string>
    {
        {LevelState.Locked, "box"},
        {LevelState.Open, "box"},
        {LevelState.Completed, "box"},
    };

    public LevelState State
    {
        get { return _state; }
        set
        {
            _state = value;
            // The lookup throws KeyNotFoundException for any LevelState missing from the table.
            ButtonBackground.SetSprite(_levelStateSpriteNameTable[_state]);
        }
    }
}

/*
 * Shows the player's gem count in a text mesh, filling it at start and refreshing it on each
 * gem-change message until destroyed.
 */
using UnityEngine;

public class GemHud : MonoBehaviour
{
    public tk2dTextMesh GemText;
    
    private void Start()
    {
        OnGemChanged();
        Messaging.Game.Register(EventGame.GemChange, OnGemChanged);
    }

    private void OnGemChanged()
    {        
        Utility.SetText(GemText, Game.StatsData.Gem);        
    }

    private void OnDestroy()
    {
        Messaging.Game.UnRegister(EventGame.GemChange, OnGemChanged);
    }
}

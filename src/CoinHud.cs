/*
 * Shows the player's cash in a text mesh and refreshes it at start and on each CoinChange event;
 * OnDestroy unregisters the handler that Start registered.
 */
using UnityEngine;

public class CoinHud : MonoBehaviour
{
    public tk2dTextMesh CoinText;

    private void Start()
    {
        OnCoinChanged();
        Messaging.Game.Register(EventGame.CoinChange, OnCoinChanged);
    }

    private void OnCoinChanged()
    {
        Utility.SetText(CoinText, Game.StatsData.Cash);
    }

    private void OnDestroy()
    {
        Messaging.Game.UnRegister(EventGame.CoinChange, OnCoinChanged);
    }
}

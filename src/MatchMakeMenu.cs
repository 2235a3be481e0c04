using System.Collections;
using UnityEngine;

/// <summary>
/// Online match screen: the player's card and a wait for a rival, then the rival's card. Once a
/// rival (or the bot) joins, the race scene is loaded after StartDelay seconds.
/// </summary>
public class MatchMakeMenu : SingletonMono<MatchMakeMenu>
{
    public float StartDelay = 3f;

    public GameObject WaitingGroup;
    public GameObject RivalGroup;

    public tk2dTextMesh PlayerNameText;
    public tk2dTextMesh PlayerWinRateText;
    public tk2dTextMesh PlayerRankText;

    public tk2dTextMesh RivalNameText;
    public tk2dTextMesh RivalWinRateText;
    public tk2dTextMesh RivalRankText;

    public void ShowMenu()
    {
        Reset();
        SetPlayerInfo(PlayerNameText, PlayerWinRateText, PlayerRankText, Game.StatsData.ProfileName, MultiplayerManager.MyWinRate, MultiplayerManager.MyRank);
    }

    /// <summary>
    /// Back to waiting: the rival card is hidden and a pending race start is dropped.
    /// </summary>
    public void Reset()
    {
        StopAllCoroutines();
        WaitingGroup.SetActive(true);
        RivalGroup.SetActive(false);
    }

    /// <summary>
    /// The race starts only while this screen is showing; a rival found after the player left
    /// starts nothing.
    /// </summary>
    public void OtherCarJoined(string name, int winRate, int rank)
    {
        SetPlayerInfo(RivalNameText, RivalWinRateText, RivalRankText, name, winRate, rank);
        WaitingGroup.SetActive(false);
        RivalGroup.SetActive(true);

        if (gameObject.activeInHierarchy)
        {
            StopAllCoroutines();
            StartCoroutine(StartRace());
        }
    }

    private IEnumerator StartRace()
    {
        yield return new WaitForSeconds(StartDelay);
        SingletonMono<MultiplayerManager>.Instance.LoadGameScene();
    }

    /// <summary>
    /// A rank of 0 or below means none is known yet and shows "-".
    /// </summary>
    private static void SetPlayerInfo(tk2dTextMesh nameText, tk2dTextMesh winRateText, tk2dTextMesh rankText, string playerName, int winRate, int rank)
    {
        Utility.SetText(nameText, LocalizationManager.Instance.GetLocalizedString(playerName));
        Utility.SetText(winRateText, winRate, true);
        if (rank > 0)
        {
            Utility.SetText(rankText, rank, true);
        }
        else
        {
            Utility.SetText(rankText, "-");
        }
    }

    private void OnCancelPressed()
    {
        StopAllCoroutines();
        if (SingletonMono<MultiplayerManager>.Instance.MatchMaking)
        {
            SingletonMono<MultiplayerManager>.Instance.CancelMatchMake();
        }
        SingletonMono<MainMenu>.Instance.OnBackButtonPressed();
    }
}

/*
 * Fills one leaderboard row from a UserInfo: assigning UserInfo redraws score, name, rank and car
 * label at once. Init takes the entry at its index from the leaderboard manager's current list, so
 * that list must be filled before rows are created. Names pass through NBidi's logical-to-visual
 * conversion so right-to-left text displays in order, and the local account's row is highlighted
 * and shows the locally known name.
 */
using LumenWorks.Framework.IO.Csv;
using UnityEngine;
using NBidi;

public class LeaderboarTileItem : ScrollItem
{
    public GameObject SpecialUserBackground;
    public tk2dTextMesh ScoreText;
    public tk2dTextMesh NameText;
    public tk2dTextMesh RankText;
    public tk2dTextMesh CarNameText;

    private UserInfo _userInfo;

    public UserInfo UserInfo
    {
        get { return _userInfo; }
        set
        {
            _userInfo = value;
            UpdateUI();
        }
    }

    private void UpdateUI()
    {
        Utility.SetText(ScoreText, UserInfo.Record);
        Utility.SetText(NameText, NBidi.NBidi.LogicalToVisual(UserInfo.Name),false);
        Utility.SetText(RankText, UserInfo.Rank);
        if (!LeaderboardManager.Instance.NetLeaderboard)
        {
            int carIndex = 0;
            // When MetaData is empty or not an integer, carIndex stays 0. An index above the last
            // car, such as 7 with 5 cars, also falls back to 0.
            if (!string.IsNullOrEmpty(UserInfo.MetaData) && int.TryParse(UserInfo.MetaData,out carIndex))
            {
                if (carIndex > GameDesignSettings.Instance.CarData.CarProducts.Count-1)
                {
                    carIndex = 0;
                }
            }
            Utility.SetPlainText(CarNameText, NBidi.NBidi.LogicalToVisual(GameDesignSettings.Instance.CarData.CarProductTable[carIndex].Name));
        }
        else
        {
            Utility.SetPlainText(CarNameText, string.Empty);
            
        }
        SpecialUserBackground.SetActive(false);
        if (UserInfo.AccountNumber == Game.StatsData.AccountNumber)
        {
            Utility.SetText(NameText,ServiceManager.Instance.GetName(),false);
            SpecialUserBackground.SetActive(true);
        }
    }

    public override void Init(int itemIndex)
    {
        UserInfo = LeaderboardManager.Instance.CurrentLeaderboardUserInfos[itemIndex];
    }
}

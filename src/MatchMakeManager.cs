/*
 * Static Photon helpers that join or create two-player rooms keyed by a player's rate. CreateRoom
 * publishes the rate as a lobby-visible room property, and JoinRandomMatch filters lobby rooms on
 * that property within a band taken from the current car's match-making settings.
 */
using System;
using System.Globalization;

using ExitGames.Client.Photon;

public class MatchMakeManager
{
    public static float MaxDeviation { get { return GameDesignSettings.Instance.NetMatchMaxDeviationPercent; } }

    public static string RoomNameFromPlayerId(string playerId)
    {
        return string.Format("Room_{0}", playerId);
    }

    public static void JoinRandomMatch(int rate)
    {
        var carData = GameDesignSettings.Instance.CarData.CarProductTable[Game.StatsData.CarIndex];
        var matchMakeSettings = carData.MatchMakeSettings;
        var selectedSetting = matchMakeSettings[0];
        var matchCount = Game.StatsData.GetNetCarMatchCount(Game.StatsData.CarIndex);
        // Picks the first setting whose UpToMatchCount covers the car's match count, treating 0 or
        // less as no limit; if none matches, the first setting stays selected.
        for (int i = 0; i < matchMakeSettings.Length; i++)
        {
            if (matchCount <= (matchMakeSettings[i].UpToMatchCount > 0 ? matchMakeSettings[i].UpToMatchCount : int.MaxValue))
            {
                selectedSetting = matchMakeSettings[i];
                break;
            }
        }

        // Example: rate 1000 with Range.Min 0.1 and Range.Max 0.2 gives a band of 900 to 1200.
        // InvariantCulture keeps a '.' decimal separator on any device locale.
        var filter = string.Format(CultureInfo.InvariantCulture, "{0} BETWEEN {1} AND {2}",
            RoomPropNames.Rate,
            rate - (rate * selectedSetting.Range.Min),
            rate + (rate * selectedSetting.Range.Max));

        PhotonNetwork.JoinRandomRoom(null, 2, MatchmakingMode.FillRoom, MultiplayerManager.Lobby, filter);
    }

    public static void JoinFriend(string friendId)
    {
        PhotonNetwork.JoinRoom(RoomNameFromPlayerId(friendId));
    }

    public static void JoinRoom(string roomName)
    {
        PhotonNetwork.JoinRoom(roomName);
    }

    public static void CreateRoom(string playerId, int rate, bool visible = true)
    {
        // The room name comes from the player id so JoinFriend can find it. Listing Rate in
        // customRoomPropertiesForLobby is what lets the filter in JoinRandomMatch match the room.
        var roomOptions = new RoomOptions { 
            maxPlayers = 2,
            customRoomProperties = new Hashtable { { RoomPropNames.Rate, rate } },
            customRoomPropertiesForLobby = new[] { RoomPropNames.Rate },
            isVisible = visible };
        PhotonNetwork.CreateRoom(RoomNameFromPlayerId(playerId), roomOptions, MultiplayerManager.Lobby);
    }
}

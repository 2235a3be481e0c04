/*
 * Runs a two-player competitive race over Photon. It connects, tries to join a random room,
 * creates its own room after repeated join failures, and falls back to an offline bot opponent on
 * a player cap, a connect failure or a timeout. Readiness flags decide when the race starts: both
 * scenes must be loaded, and the master's match info must reach the other client through the
 * PublishMatchInfo and ReciveMatchInfo RPCs. Results are swapped by RPC and scored in
 * OnNetGameFinish. Reset must run before each match; StartNetGame and StartRematchGame both call
 * it.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using Newtonsoft.Json;


public class MultiplayerManager : SingletonMono<MultiplayerManager> {
	/// <summary>
	/// InitLog builds _logPath from this prefix plus the current file time and ".txt".
	/// </summary>
	private const string LogPathBase = "C:\\TGnetGameLog_";

	public bool ForceTestRoom;

	/// <summary>
	/// Filled lazily by the PhotonView property.
	/// </summary>
	private PhotonView _photonView;
	public static bool QuitOnLogout;
	private static TypedLobby m_Lobby;
	private string _logPath;
	public bool LogStats;
	private string _botName;
	/// <summary>
	/// For the three timers, -1 means inactive; Update only checks a timer whose value is zero or
	/// more.
	/// </summary>
	private float _connectStartTime = - 1;
	/// <summary>
	/// Counts seconds since this client created a room and is waiting for an opponent; it grows by
	/// scaled deltaTime in Update.
	/// </summary>
	private float _roomCreationTimer = - 1;
	private bool _matchMakeDone;
	private float _matchMakeStartTime = - 1;
	/// <summary>
	/// Counts failed joins in a row; Reset sets it back to zero.
	/// </summary>
	private int _joinRandomTryCounter;
	private bool _started;
	/// <summary>
	/// The five _other* indices describe the opponent's car. LoadOtherCarModel or CreateBotCar
	/// fills them, and OnNetGameFinish reads them for the match log.
	/// </summary>
	private int _otherCarIndex;
	private int _otherBodyIndex;
	private int _otherWheelIndex;
	private int _otherSpoilerIndex;
	private int _otherMaterialIndex;
	private bool _startingNetGame;
	/// <summary>
	/// _gameInfoGenerated and _gameInfoRequestRecived let PublishMatchInfo and InitOwnGame meet in
	/// either order on the master.
	/// </summary>
	private bool _gameInfoGenerated;
	private bool _gameInfoRequestRecived;
	/// <summary>
	/// Both scene flags must be true before TriggerStart goes on.
	/// </summary>
	private bool _sceneLoadComplete;
	private bool _otherSceneLoadComplete;

	/// <summary>
	/// Set by OnNetGameFinish; a disconnect before it ends the race, and one after it only notifies
	/// EndMenu.
	/// </summary>
	private bool _finish;

	/// <summary>
	/// One flag per role (master or other), so RematchRequestCount is between 0 and 2.
	/// </summary>
	private bool _masterRematch;
	private bool _otherRematch;
	private bool _wasMaster;
	private string _rematchRoomName;
	/// <summary>
	/// Makes TriggerRematch send StartRematchGame at most once per match.
	/// </summary>
	private bool _rematchTriggered;

	public static bool IsHost = false;

	public float BotOffset {
		get {
			return GameDesignSettings.Instance.NetBotOffset;
		}
	}

	public IntRange BotWinRateRange {
		get {
			return GameDesignSettings.Instance.NetBotWinRateRange;
		}
	}

	public FloatRange BotRankRange {
		get {
			return GameDesignSettings.Instance.NetBotRankRange;
		}
	}

	public float WinnerBotChance {
		get {
			return GameDesignSettings.Instance.NetWinnerBotChance;
		}
	}

	public int MaxWaitForMatchMake{
		get{
			return GameDesignSettings.Instance.NetMaxWaitForMatchMake;
		}
	}

	public int JoinRandomTryCount{
		get{
			return GameDesignSettings.Instance.NetJoinRandomTryCount;
		}
	}

	private int MaxCCU {
		get{
			return SingletonMono<GlobalSettings>.Instance.MaxCcu;
		}
	}
	/// <summary>
	/// True when Photon's global player count reaches the MaxCcu setting; StartNetGame then skips
	/// matchmaking and builds a bot match.
	/// </summary>
	private bool MaxCCUReached {
		get{
			return PhotonNetwork.countOfPlayers >= MaxCCU;
		}
	}

	private PhotonView PhotonView {
		get {
			if(_photonView == null){
				_photonView = GetComponent<PhotonView>();
			}
			return _photonView;
		}
	}

	public static bool IsConnected {
		get {
			// Offline mode counts as not connected, so after a bot match StartNetGame calls
			// Connect again.
			return ! PhotonNetwork.offlineMode && PhotonNetwork.connectionState == ConnectionState.Connected;
		}
	}

	public static TypedLobby Lobby {
		get {
			// Created on first access and reused after that.
			if( m_Lobby == null ){
				m_Lobby = new TypedLobby("TGMWLobby", LobbyType.SqlLobby);
			}
			return m_Lobby;
		}
	}

	public static double GameStartTime { get; set; }
	/// <summary>
	/// Seconds since StartGame in Photon server time, so both clients read roughly the same value.
	/// </summary>
	public static double CurrentTime {
		get {
			return PhotonNetwork.time - GameStartTime;
		}
	}


	#region Unity Callbacks
	
	private void Awake(){
		// The first instance registers as the singleton; a duplicate destroys itself at once and
		// returns before it touches the PhotonView.
		if(! SingletonMono<MultiplayerManager>.HasInstance) {
            SingletonMono<MultiplayerManager>.Instance = this;
        } else if(SingletonMono<MultiplayerManager>.Instance.GetInstanceID() != GetInstanceID()){
			DestroyImmediate(gameObject);
			return;
		}

		// This view is not created through PhotonNetwork.Instantiate, so a fixed ID lets RPCs from
		// one client reach the same manager on the other.
		PhotonView.viewID = 1;
		PhotonNetwork.sendRateOnSerialize = 1;
        PhotonNetwork.sendRate = 1;
	}

	public void PrintLogStats(string tagg){
	}
	#endregion

	#region Photon Callbacks


	public void Connect() {
		// Any state other than Disconnected returns at once, so a repeated call never starts a
		// second connection.
		if(PhotonNetwork.connectionState != ConnectionState.Disconnected){
			return;
		}
		// No lobby is joined automatically; OnConnectedToMaster drives the next step.
		PhotonNetwork.autoJoinLobby = false;
		// Starts the connect timeout that Update checks against MaxWaitForMatchMake.
		_connectStartTime = Time.realtimeSinceStartup;

		try {
			PhotonNetwork.ConnectUsingSettings("1.0");
		} catch (System.Exception) {
		}
	}

	public void Disconnect(){
		if(!PhotonNetwork.connected){
			return;
		}
		PhotonNetwork.Disconnect();
	}

	private void OnConnectedToPhoton() {
		_connectStartTime = -1;
		if(IsHost){
			return;
		}
		UpdatePlayerData();
	}

	/// <summary>
	/// Publishes the local profile name and car setup as player custom properties. The opponent
	/// reads them back in OnJoinedRoom or OnPhotonPlayerConnected through LoadOtherCarModel, so
	/// these keys and their value types must match what that method unboxes.
	/// </summary>
	public static void UpdatePlayerData() {
		PhotonNetwork.playerName = Game.StatsData.ProfileName;
		PhotonPlayer player = PhotonNetwork.player;
			var hash=new ExitGames.Client.Photon.Hashtable();
			hash.Add(RoomPropNames.CarIndex, Game.StatsData.CarIndex);
			hash.Add(RoomPropNames.BodyIndex, Game.StatsData.CarState.SelectedBody);
			hash.Add(RoomPropNames.WheelIndex, Game.StatsData.CarState.SelectedWheel);
			hash.Add(RoomPropNames.SpoilerIndex, Game.StatsData.CarState.SelectedSpoiler);
			hash.Add(RoomPropNames.MaterialIndex, Game.StatsData.CarState.SelectedMaterial);
			hash.Add(RoomPropNames.WinRate, MyWinRate);
			hash.Add(RoomPropNames.Rank, MyRank);
		hash.Add(RoomPropNames.RecordSpeed,Player.RecordSpeedMin);
		hash.Add(RoomPropNames.Rate, Game.StatsData.CarState.CarRate);
			player.customProperties=hash;
	}

	public static int MyRank {
		get {
			// Uses the leaderboard rank once ServiceManager has it loaded, and the saved NetRank
			// until then.
			if(SingletonMono<ServiceManager>.Instance.NetLeaderboardDataReady){
				return SingletonMono<ServiceManager>.Instance.MyNetScoreOverall.Rank;
			} else {
				return Game.StatsData.NetRank;
			}
		}
	}

	public static int MyWinRate {
		get {
			// Integer percent, truncated: 7 wins in 20 games gives 0.35 × 100 = 35. With no games
			// played it returns the stored NetWinRate and does not divide by zero.
			if(Game.StatsData.NetGameCount > 0){
				return (int)(((double)Game.StatsData.NetWinCount / (double)Game.StatsData.NetGameCount)*100);
			} else {
				return Game.StatsData.NetWinRate;
			}
		}
	}

	private void OnConnectedToMaster() {
		if(LogStats){
			PrintLogStats("OnConnectedToMaster");
		}

		if(PhotonNetwork.offlineMode) {
			return;
		}

		// Set when StartNetGame had to connect first. Calling StartNetGame again now finds
		// IsConnected true and goes on to matchmaking.
		if(_startingNetGame){
			StartNetGame();
		}
		_startingNetGame = false;
	}

	private void OnJoinedLobby() {
	}

	private void OnPhotonCreateRoomFailed() {
		if(LogStats){
			PrintLogStats("OnPhotonCreateRoomFailed");
		}
		// A failed room creation goes straight to a bot match.
		CreateBotMatch();

		if(IsHost){
			return;
		}
	}

	private void OnPhotonJoinRoomFailed(){
		if(LogStats){
			PrintLogStats(string.Format("OnPhotonJoinRoomFailed ({0}) ", _joinRandomTryCounter));
		}
		// With JoinRandomTryCount 3, the first two failures schedule another JoinRandom, and the
		// third creates a room, so there are three join attempts before hosting.
		_joinRandomTryCounter ++;
		if(_joinRandomTryCounter >= JoinRandomTryCount){
			CreateRoom();
		} else {
			// The name comes from a delegate, so the Invoke string follows the method if it is
			// renamed; the random 0.75 to 1.25 s delay spreads out retries.
			string method = (new System.Action(JoinRandom)).Method.Name;
			Invoke(method, UnityEngine.Random.Range(0.75f, 1.25f));
		}
		if(IsHost){
			return;
		}
	}

	private void OnPhotonRandomJoinFailed(object[] codeAndMsg){
		if(LogStats){
			PrintLogStats("OnPhotonRandomJoinFailed");
		}
		// A failed random join is handled the same way as a failed named join.
		OnPhotonJoinRoomFailed();
	}

	private void OnCreatedRoom() {
		if(LogStats){
			PrintLogStats("OnCreatedRoom");
		}
		// Starts the wait for an opponent; an offline room has none to wait for.
		if(! PhotonNetwork.offlineMode){
			_roomCreationTimer =0;
		}
	}
	
	// Update is called once per frame
	void Update () {
		// Three timeouts, each ending in a bot match. The room wait uses scaled deltaTime; the
		// connect and overall limits use realtimeSinceStartup, so timeScale does not affect them.
		// With MaxWaitForMatchMake 20, the room wait and the connect wait each last 20 s, and the
		// whole matchmaking lasts at most 40 s.
		if(_roomCreationTimer >= 0){
			_roomCreationTimer += Time.deltaTime;
			if(_roomCreationTimer > MaxWaitForMatchMake){
				ResetTimers();
				CancelMatchMake();
				CreateBotMatch();
			}
		}

		if(_connectStartTime >= 0 && Time.realtimeSinceStartup - _connectStartTime > MaxWaitForMatchMake){
			ResetTimers();
			_startingNetGame = false;
			PhotonNetwork.Disconnect();
			CreateBotMatch();
		}

		// The overall limit only applies until an opponent or a bot is found.
		if(! _matchMakeDone){
			if(_matchMakeStartTime >= 0 && Time.realtimeSinceStartup - _matchMakeStartTime > MaxWaitForMatchMake * 2){
				ResetTimers();
				CancelMatchMake();
				CreateBotMatch();
			}
		}
	}

	/// <summary>
	/// Called before each fallback so the same timeout does not fire again on the next frame.
	/// </summary>
	private void ResetTimers(){
		_connectStartTime = -1;
		_roomCreationTimer = -1;
		_matchMakeStartTime = -1;
	}

	public bool WinnerBot { get; set; }
	/// <summary>
	/// With BotOffset 0.1 and WinnerBot true, Up is 1.1 and Down is 0.9: OnNetGameFinish gives the
	/// bot a 10% higher record and a 10% shorter finish time. With WinnerBot false, the factors
	/// swap.
	/// </summary>
	public float BotScoreUpModifier { get { return WinnerBot ? 1 + BotOffset : 1 - BotOffset; } }
	public float BotScoreDownModifier { get { return ! WinnerBot ? 1 + BotOffset : 1 - BotOffset; } }
	/// <summary>
	/// Leaves any room, disconnects and switches to offline mode. _otherSceneLoadComplete is preset
	/// because no peer will send OtherSceneLoaded.
	/// </summary>
	private void CreateBotMatch(){
		_matchMakeDone = true;
		LogStats = false;
		GameDesignSettings.Instance.GameMode = GameMode.Competetive;
		if(PhotonNetwork.room != null){
			PhotonNetwork.room.open = false;
			PhotonNetwork.LeaveRoom();
		}
		PhotonNetwork.Disconnect();
		PhotonNetwork.offlineMode = true;
		_otherSceneLoadComplete = true;
		// The first bot gets "Guest" plus an eight-digit random number; later bots take
		// ServiceManager's RandomAccountName, and GetRandomAccountName is called each time.
		if(string.IsNullOrEmpty(_botName)){
			_botName = "Guest" + UnityEngine.Random.Range(10000000, 99999999);
		} else {
			_botName = SingletonMono<ServiceManager>.Instance.RandomAccountName;
		}
		SingletonMono<ServiceManager>.Instance.GetRandomAccountName();

		WinnerBot = UnityEngine.Random.value < WinnerBotChance;
		// Left empty here; OnNetGameFinish fills it from MyResult.
		OtherResult = new NetGameResult();

		CreateBotCar();
		// A rank of zero or less counts as 200. With a range of 0.8 to 1.2, rank 200 gives a bot
		// rank between 160 and 240, rounded.
		int myRank = (MyRank > 0 ? MyRank : 200);
		int botRank = Mathf.RoundToInt(UnityEngine.Random.Range(BotRankRange.Min * myRank, myRank * BotRankRange.Max));
		SingletonMono<MatchMakeMenu>.Instance.OtherCarJoined(
			_botName,
			Random.Range(BotWinRateRange.Min, BotWinRateRange.Max),
			botRank
			);
	}

	/// <summary>
	/// Builds the same property table a real opponent would publish. A winning bot takes a car with
	/// a higher GarageIndex, and a losing bot takes the car one GarageIndex lower. Each falls back
	/// to the player's own car when no such car exists, or when the player's body index is 0
	/// (winner) or BossFightLoose is 1 (loser).
	/// </summary>
	private void CreateBotCar(){
		var hash=new ExitGames.Client.Photon.Hashtable();
		CarProduct carData = GameDesignSettings.Instance.CarData.CarProductTable[Game.StatsData.CarIndex];
		if(WinnerBot){
			// FirstOrDefault returns the first match in CarProducts order, which need not be the
			// closest higher GarageIndex.
			CarProduct bestCar = GameDesignSettings.Instance.CarData.CarProducts.FirstOrDefault(c=>c.GarageIndex > carData.GarageIndex);
			if(Game.StatsData.CarState.SelectedBody == 0 || bestCar == null){
				hash.Add(RoomPropNames.CarIndex, Game.StatsData.CarIndex);
				hash.Add(RoomPropNames.BodyIndex, 1);
				hash.Add(RoomPropNames.WheelIndex, 4);
				hash.Add(RoomPropNames.SpoilerIndex, 4);
				hash.Add(RoomPropNames.MaterialIndex, 4);
			} else {
				hash.Add(RoomPropNames.CarIndex, bestCar.Index);
				hash.Add(RoomPropNames.BodyIndex, 0);
				hash.Add(RoomPropNames.WheelIndex, Random.Range(0, 5));
				hash.Add(RoomPropNames.SpoilerIndex, Random.Range(0, 5));
				hash.Add(RoomPropNames.MaterialIndex, Random.Range(0, 5));
			}
		} else {
			CarProduct lesserCar = GameDesignSettings.Instance.CarData.CarProducts.FirstOrDefault(c=>c.GarageIndex == carData.GarageIndex - 1);
			if(Game.StatsData.BossFightLoose == 1 || lesserCar == null){
				hash.Add(RoomPropNames.CarIndex, Game.StatsData.CarIndex);
				hash.Add(RoomPropNames.BodyIndex, 0);
				// Integer Random.Range excludes its upper bound, so the +1 lets the bot roll up to
				// the player's own part: SelectedWheel 2 gives 0, 1 or 2.
				hash.Add(RoomPropNames.WheelIndex, Random.Range(0, Game.StatsData.CarState.SelectedWheel + 1));
				hash.Add(RoomPropNames.SpoilerIndex, Random.Range(0, Game.StatsData.CarState.SelectedSpoiler + 1));
				hash.Add(RoomPropNames.MaterialIndex, Random.Range(0, Game.StatsData.CarState.SelectedMaterial + 1));
			} else {
				hash.Add(RoomPropNames.CarIndex, lesserCar.Index);
				hash.Add(RoomPropNames.BodyIndex, Random.Range(0, 2));
				hash.Add(RoomPropNames.WheelIndex, Random.Range(0, 5));
				hash.Add(RoomPropNames.SpoilerIndex, Random.Range(0, 5));
				hash.Add(RoomPropNames.MaterialIndex, Random.Range(0, 5));
			}
		}
		// Read back from the table so the indices match whichever branch filled it.
		_otherCarIndex = (int)hash[RoomPropNames.CarIndex];
		_otherBodyIndex = (int)hash[RoomPropNames.BodyIndex];
		_otherWheelIndex = (int)hash[RoomPropNames.WheelIndex];
		_otherSpoilerIndex = (int)hash[RoomPropNames.SpoilerIndex];
		_otherMaterialIndex = (int)hash[RoomPropNames.MaterialIndex];
		hash.Add(RoomPropNames.Rate, CarProduct.CalculateCarRate(_otherCarIndex, _otherBodyIndex, _otherWheelIndex, _otherSpoilerIndex, _otherMaterialIndex));

		// The bot uses the player's own record speed.
		hash.Add(RoomPropNames.RecordSpeed, Player.RecordSpeedMin);

		LoadOtherCarModel(hash);
	}

	public void LoadGameScene(){
		if(LogStats){
			PrintLogStats("LoadGameScene");
		}
		// Stops dispatching incoming network messages while the scene changes; OnLevelWasLoaded
		// turns the queue back on.
		PhotonNetwork.isMessageQueueRunning = false;
		// With a Game present, as in a rematch, the game restarts itself; otherwise the main menu
		// starts it.
		if(SingletonMono<Game>.HasInstance){
			SingletonMono<Game>.Instance.OnRestart();
		} else {
			SingletonMono<MainMenu>.Instance.OnStartSelected();
		}
	}

	private void OnJoinedRoom() {
		if(LogStats){
			PrintLogStats("OnJoinedRoom");
		}

		// The master is the room creator and learns of its opponent in OnPhotonPlayerConnected;
		// only the joining client reads the master's properties here.
		if(PhotonNetwork.isMasterClient){
			return;
		}
		_matchMakeDone = true;
		if(! PhotonNetwork.isMasterClient){
			ExitGames.Client.Photon.Hashtable props = PhotonNetwork.masterClient.customProperties;
			LoadOtherCarModel(props);
			// These casts expect the master to have published WinRate and Rank as ints through
			// UpdatePlayerData.
			int winrate = (int)PhotonNetwork.masterClient.customProperties[RoomPropNames.WinRate];
			int rank = (int)PhotonNetwork.masterClient.customProperties[RoomPropNames.Rank];
			SingletonMono<MatchMakeMenu>.Instance.OtherCarJoined(
				PhotonNetwork.masterClient.name,
				winrate,
				rank
				);
		}
	}

	/// <summary>
	/// Only reacts in competitive mode, and only continues on MainScene. The master, or the offline
	/// player, generates match info, and each side spawns its replica: networked online, local
	/// offline.
	/// </summary>
	private void OnLevelWasLoaded(int level){
		if(Game.Mode != GameMode.Competetive){
			return;
		}
		PhotonNetwork.isMessageQueueRunning = true;
		if(! Application.loadedLevelName.Equals("MainScene")){
			return;
		}
		Time.timeScale = 1;
		if( PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode) {
			InitOwnGame();
		}
		if(PhotonNetwork.offlineMode){
			Instantiate(Resources.Load("NetworkPlayerReplica", typeof(GameObject)));
		} else {
			PhotonNetwork.Instantiate("NetworkPlayerReplica", Vector3.zero, Quaternion.identity, 0);
		}
	}

	public void RequestMatchInfo(){
		// The master answers at once if its info is ready; otherwise InitOwnGame answers later
		// because _gameInfoRequestRecived is set.
		PhotonView.RPC((new System.Action(PublishMatchInfo)).Method.Name, PhotonTargets.MasterClient);
	}

	private void OnDisconnectedFromPhoton(){
		OnSelfDisconnect();
	}

	/// <summary>
	/// Only reaches Game when a networked race is running.
	/// </summary>
	private static void OnSelfDisconnect(){
		if(SingletonMono<Game>.HasInstance){
			if(SingletonMono<Game>.Instance.NetGameRunning){
				SingletonMono<Game>.Instance.OnNetGameDisconnect();
			}
		}
	}

	private void OnFailedToConnectToPhoton(DisconnectCause cause){
		if(IsHost){
			return;
		}
		// A failed connect ends matchmaking and falls back to a bot match.
		MatchMaking = false;
		PhotonNetwork.Disconnect();
		_connectStartTime = -1;
		_startingNetGame = false;
		CreateBotMatch();
	}

	private void OnConnectionFail(DisconnectCause cause){
		if(IsHost){
			return;
		}
	}

	private void OnLeftRoom() {
		OnSelfDisconnect();

		if(IsHost){
			return;
		}
	}

	private void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer) {
		// An opponent who leaves mid-race is marked disconnected and the game ends, so
		// OnNetGameFinish scores it as a win for this player.
		if(SingletonMono<Game>.HasInstance && ! _finish){
			OtherResult = new NetGameResult(){ Disconnect = true };
			SingletonMono<Game>.Instance.EndGame();
		}
		if(_finish && SingletonMono<EndMenu>.HasInstance){
			SingletonMono<EndMenu>.Instance.OnNetMatchLeft();
		}
	}
	
	private void OnPhotonPlayerConnected(PhotonPlayer newPlayer) {
		if(LogStats){
			PrintLogStats("OnPhotonPlayerConnected");
		}
		// An opponent arrived, so the room wait stops and the overall timeout no longer applies.
		_roomCreationTimer = -1;
		_matchMakeDone = true;
		// Skips the local player and any player without published car properties.
		if(! newPlayer.isLocal && newPlayer.customProperties.ContainsKey(RoomPropNames.CarIndex)){
			ExitGames.Client.Photon.Hashtable props = newPlayer.customProperties;
			LoadOtherCarModel(props);
			int winrate = (int)newPlayer.customProperties[RoomPropNames.WinRate];
			int rank = (int)newPlayer.customProperties[RoomPropNames.Rank];
			SingletonMono<MatchMakeMenu>.Instance.OtherCarJoined(
				newPlayer.name,
				winrate,
				rank
				);
		}

		// The master closes and hides the room so a third player cannot join.
		if(PhotonNetwork.isMasterClient && ! newPlayer.isMasterClient){
			PhotonNetwork.room.open = false;
			PhotonNetwork.room.visible = false;
		}
	}

	public float OtherCarRecordSpeed { get; private set; }
	public int OtherCarRate { get; private set; }
	/// <summary>
	/// Each of the seven keys must be present with the matching boxed type, or the unboxing casts
	/// throw; UpdatePlayerData and CreateBotCar write them.
	/// </summary>
	private void LoadOtherCarModel(ExitGames.Client.Photon.Hashtable props){
		_otherCarIndex = (int)props[RoomPropNames.CarIndex];
		_otherBodyIndex = (int)props[RoomPropNames.BodyIndex];
		_otherWheelIndex = (int)props[RoomPropNames.WheelIndex];
		_otherSpoilerIndex = (int)props[RoomPropNames.SpoilerIndex];
		_otherMaterialIndex = (int)props[RoomPropNames.MaterialIndex];
		OtherCarRate = (int)props[RoomPropNames.Rate];
		OtherCarRecordSpeed = (float)props[RoomPropNames.RecordSpeed];
		SingletonMono<GarageMenu>.Instance.LoadNetCarModel(_otherCarIndex, _otherBodyIndex, _otherWheelIndex, _otherSpoilerIndex, _otherMaterialIndex);
	}

	#endregion

	#region Match Make

	public bool Started {
		get {
			return _started;
		}
	}

	public bool MatchMaking { get; private set; }
	/// <summary>
	/// After Reset, a disconnected client connects and comes back here through OnConnectedToMaster.
	/// A connected client publishes its data, then builds a bot match, joins the test room or joins
	/// a random room.
	/// </summary>
	public void StartNetGame(){
		Reset();
		MatchMaking = true;
		_matchMakeStartTime = Time.realtimeSinceStartup;
		GameDesignSettings.Instance.GameMode = GameMode.Competetive;
		if(LogStats){
			InitLog();
			PrintLogStats("StartNetGame");
		}
		if(! IsConnected){
			_startingNetGame = true;
			Connect();
		} else {
			_startingNetGame = false;
			UpdatePlayerData();
			// At the player cap, or with the server marked offline, no room is tried.
			if(MaxCCUReached || ! GlobalSettings.NetGameServerOnline){
				CreateBotMatch();
			} else if(ForceTestRoom){
				JoinTestRoom();
			} else {
				JoinRandom();
			}
		}
	}

	/// <summary>
	/// Also cancels any JoinRandom retry still waiting, so it cannot fire after cancelling.
	/// </summary>
	public void CancelMatchMake(){
		CancelJoin();
		_startingNetGame = false;
		if(PhotonNetwork.inRoom){
			PhotonNetwork.LeaveRoom();
		}
		PhotonNetwork.Disconnect();
	}

	private void CancelJoin(){
		CancelInvoke((new System.Action(JoinRandom)).Method.Name);
	}

	private void InitLog(){
        PhotonNetwork.networkingPeer.DebugOut = ExitGames.Client.Photon.DebugLevel.ALL;
        PhotonNetwork.networkingPeer.TrafficStatsEnabled = true;
        PhotonNetwork.networkingPeer.TrafficStatsReset();
		_logPath = LogPathBase + System.DateTime.Now.ToFileTime() + ".txt";
	}

	/// <summary>
	/// Clears all per-match state. offlineMode is reset so a previous bot match does not carry into
	/// a new network match.
	/// </summary>
	private void Reset(){
		_matchMakeDone = false;
		_matchMakeStartTime = -1;
		_finish = false;
		_rematchTriggered = false;
		_roomCreationTimer = -1;
		_startingNetGame = false;
		_joinRandomTryCounter = 0;
		MyResult = OtherResult = null;
		Ready = false;
		_started = false;
		PhotonNetwork.offlineMode = false;
		if(SingletonMono<MatchMakeMenu>.HasInstance){
			SingletonMono<MatchMakeMenu>.Instance.Reset();
		}
		_masterRematch = _otherRematch = false;
		// Clears the replica references so ReplicasReady does not see last match's objects.
		NetworkPlayerReplica.OtherReplica = null;
		NetworkPlayerReplica.MyReplica = null;
		_gameInfoRequestRecived = false;
		_gameInfoGenerated = false;
		_sceneLoadComplete = _otherSceneLoadComplete = false;
		_roomCreationTimer = -1;
		_connectStartTime = -1;
	}

	private void JoinRandom(){
		if(LogStats){
			PrintLogStats("JoinRandom");
		}
		MatchMakeManager.JoinRandomMatch(Game.StatsData.CarState.CarRate);
	}

	private void JoinTestRoom(){
		if(LogStats){
			PrintLogStats("JoinRandom");
		}
		MatchMakeManager.JoinRoom("Room_TestRoom");
	}

	private void JoinRematchRoom(){
		if(LogStats){
			PrintLogStats("JoinRematchRoom");
		}
		MatchMakeManager.JoinRoom(_rematchRoomName);
	}

	private void CreateRoom(){
		if(LogStats){
			PrintLogStats("CreateRoom");
		}
		if(ForceTestRoom){
			MatchMakeManager.CreateRoom("TestRoom", 999999999, true);
			return;
		}
		// Online rooms are named after the account number and carry the player's car rate.
		MatchMakeManager.CreateRoom(Game.StatsData.AccountNumber.ToString(), Game.StatsData.CarState.CarRate, true);
	}


	private void CreateRematchRoom(string roomName){
		if(LogStats){
			PrintLogStats("CreateRematchRoom");
		}
		MatchMakeManager.CreateRoom(roomName, Game.StatsData.CarState.CarRate, false);
	}

	[PunRPC]
	private void PublishMatchInfo(){
		if(LogStats){
			PrintLogStats("> PublishMatchInfo");
		}
		_gameInfoRequestRecived = true;
		if(_gameInfoGenerated){
			PhotonView.RPC((new System.Action<string>(ReciveMatchInfo)).Method.Name, PhotonTargets.Others,
			               Utility.SerilizeObjectAsText<CompetetiveGameInfo>(GameDesignSettings.Instance.CompetetiveGameInfo));
		}
		if(LogStats){
			PrintLogStats("PublishMatchInfo >");
		}
	}

	[PunRPC]
	private void ReciveMatchInfo(string matchInfo){
		if(LogStats){
			PrintLogStats("ReciveMatchInfo");
		}
		InitNetGame(matchInfo);
	}

	[PunRPC]
	private void StartGame(){
		if(LogStats){
			PrintLogStats("StartGame");
		}
		MatchMaking = false;
		Game.StatsData.NetCarMatchCountTable[Game.StatsData.CarIndex] = Game.StatsData.GetNetCarMatchCount(Game.StatsData.CarIndex) + 1;
		_started = true;
		Game.StatsData.SetEnergy(Game.StatsData.Energy-1);
		Game.SaveUtility.SaveToDisk(false);
		GameStartTime = PhotonNetwork.time;		
		SingletonMono<Game>.Instance.StartNetGame();
	}

	public bool Ready { get; set; }
	/// <summary>
	/// GoalRecord is the averaged record speed times a random duration: own 30 and other 40 give
	/// 35, and a duration of 60 gives 2100. Offline, only the player's own speed is used.
	/// </summary>
	public void InitOwnGame(){
		MatchMaking = false;
		CompetetiveGameInfo info = Singleton<ChunkManager>.Instance.CreateCompetetiveGameInfo();
		info.SuperItemStartIndex = UnityEngine.Random.Range(0, GameDesignSettings.Instance.NetSuperItemBasket.Count);
		GameDesignSettings.Instance.GameMode = GameMode.Competetive;
		GameDesignSettings.Instance.CompetetiveGameInfo = info;
		float ownRecordSpeed = Player.RecordSpeedMin;
		if(! PhotonNetwork.offlineMode){
			ownRecordSpeed = (ownRecordSpeed + OtherCarRecordSpeed) * 0.5f;
		}
		GameDesignSettings.Instance.CompetetiveGameInfo.GoalRecord = Mathf.RoundToInt(ownRecordSpeed * UnityEngine.Random.Range(GameDesignSettings.Instance.NetGameDurationRange.Min, GameDesignSettings.Instance.NetGameDurationRange.Max));
		Ready = true;
		_gameInfoGenerated = true;
		if(_gameInfoRequestRecived){
			PublishMatchInfo();
		}
	}

	public void InitNetGame(string gameInfo){
		// Client side: it stores the info, reports its own scene as loaded, then tries to start.
		GameDesignSettings.Instance.GameMode = GameMode.Competetive;
		GameDesignSettings.Instance.CompetetiveGameInfo = Utility.DeserializeObjectFromText<CompetetiveGameInfo>(gameInfo);
		Ready = true;
		OnGameSceneLoaded();
		TriggerStart();
	}

	/// <summary>
	/// Returns until every gate is met. _started is set before the RPC so later calls cannot send
	/// StartGame twice; offline mode skips the replica check.
	/// </summary>
	public void TriggerStart(){
		if(_started){
			return;
		}
		if(! Ready){
			return;
		}
		if(! NetworkPlayerReplica.ReplicasReady && ! PhotonNetwork.offlineMode){
			return;
		}
		if(! _sceneLoadComplete || ! _otherSceneLoadComplete){
			return;
		}
		_started = true;
		if(PhotonNetwork.offlineMode){
			StartGame();
		} else {
			PhotonView.RPC((new System.Action(StartGame)).Method.Name, PhotonTargets.AllViaServer);
		}
	}

	public NetGameResult MyResult { get; set; }
	public NetGameResult OtherResult { get; set; }

	public void OnNetGameOver(NetGameResult result){
		if(LogStats){
			PrintLogStats("OnNetGameOver");
		}
		MyResult = result;
		string resultData = Utility.SerilizeObjectAsText<NetGameResult>(result);
		// The master sends to the others and the client sends to the master, so each side gets the
		// opponent's result.
		if(! PhotonNetwork.offlineMode){
			PhotonView.RPC((new System.Action<string>(RecieveOtherResult)).Method.Name, PhotonNetwork.isMasterClient == true ? PhotonTargets.Others : PhotonTargets.MasterClient, resultData);
		}
		// Online with no opponent result yet, the wait screen shows; offline, the bot result
		// already exists.
		if(! PhotonNetwork.offlineMode && OtherResult == null){
			Singleton<EndMenu>.Instance.ShowNetGameWaitScreen();
		} else {
			OnNetGameFinish();
		}
	}

	[PunRPC]
	private void RecieveOtherResult(string resultData){
		if(LogStats){
			PrintLogStats("RecieveOtherResult");
		}

		NetGameResult result = Utility.DeserializeObjectFromText<NetGameResult>(resultData);
		OtherResult = result;
		// If this side has not finished, the local game is ended through Game.OnGameOver;
		// otherwise both results are present and scoring runs.
		if(MyResult == null){
			SingletonMono<Game>.Instance.OnGameOver();
		} else {
			OnNetGameFinish();
		}
	}

	[PunRPC]
	private void OtherSceneLoaded(){
		if(LogStats){
			PrintLogStats("OtherSceneLoaded");
		}
		_otherSceneLoadComplete = true;
		// Starts only if this side has loaded too; otherwise OnGameSceneLoaded will see the flag.
		if(_sceneLoadComplete){
			TriggerStart();
		}
	}

	public void OnNetGameFinish(){
		if(LogStats){
			PrintLogStats("OnNetGameFinish");
		}
		_finish = true;
		// Offline, the bot's result comes from the player's own result, scaled by the WinnerBot
		// modifiers.
		if(PhotonNetwork.offlineMode){
			OtherResult.Record = MyResult.Record * BotScoreUpModifier;

			OtherResult.Crashed = false;
			OtherResult.Disconnect = false;
			OtherResult.FinishTime = MyResult.FinishTime * BotScoreDownModifier;
		}
		bool crash = MyResult.Crashed || OtherResult.Crashed;
		bool disconnect = MyResult.Disconnect || OtherResult.Disconnect;
		bool win = false;
		// A disconnect wins only if the opponent disconnected. A crash wins if this player did not
		// crash, or if both crashed and the opponent's record is lower (both crashed, 500 against
		// 400 wins). Otherwise the earlier finish wins.
		if(disconnect){
			win = OtherResult.Disconnect;
		} else if (crash){
			win = ! MyResult.Crashed || (OtherResult.Crashed && OtherResult.Record < MyResult.Record);
		} else {
			win = MyResult.FinishTime < OtherResult.FinishTime;
		}
		int scoreGain = 0;
		int cashGain = 0;
		if(win){
			Game.StatsData.NetWinCount ++;
			// A win earns the opponent's car rate as score and floor(percent × own car rate) as
			// cash: 0.1 × 255 gives 25.
			scoreGain = OtherCarRate;
			Game.StatsData.NetScore += scoreGain;
			cashGain = Mathf.FloorToInt(GameDesignSettings.Instance.NetGameWinCoinRewardPercent * Game.StatsData.CarState.CarRate);
			Game.StatsData.Cash += cashGain;			
		} else {
			Game.StatsData.NetLooseCount ++;
		}
		SingletonMono<ServiceManager>.Instance.SendNetScore(Game.StatsData.NetScore, Game.StatsData.NetWinCount, Game.StatsData.NetLooseCount);
		Game.SaveUtility.SaveToDisk(false);
		Singleton<EndMenu>.Instance.InitNetGameResult(win, crash, disconnect, MyResult.FinishTime, OtherResult.FinishTime, scoreGain, cashGain);

		// Only the master sends the match log, so a two-player match is logged once.
		if(PhotonNetwork.isMasterClient){
			var myCarProduct = SingletonMono<DataHolder>.Instance.CarData.CarProductTable[Game.StatsData.CarIndex];
			var otherCarProduct = SingletonMono<DataHolder>.Instance.CarData.CarProductTable[_otherCarIndex];

			// Enum subtraction gives an int offset: +2 for a crash, +4 for a disconnect. A loss by
			// crash is 2 + 2 = 4, LooseByCrash; a crash takes precedence over a disconnect.
			int result = win ? (int)GameResultLogCode.WinByRecord : (int)GameResultLogCode.LooseByRecord;
			if(crash) result += GameResultLogCode.WinByCrash - GameResultLogCode.WinByRecord;
			else if(disconnect) result += GameResultLogCode.WinByDc - GameResultLogCode.WinByRecord;

			CreateOnlineCompetitionCommand log = new CreateOnlineCompetitionCommand{
				CarIndex1 = Game.StatsData.CarIndex,
				CarIndex2 = _otherCarIndex,
				CarName1 = GameDesignSettings.Instance.CarData.CarProductTable[Game.StatsData.CarIndex].Name,
				CarName2 = GameDesignSettings.Instance.CarData.CarProductTable[_otherCarIndex].Name,
				CarRate1 = Game.StatsData.CarState.CarRate,
				CarRate2 = OtherCarRate,
				BodyRate1 = myCarProduct.BodyPrices[Game.StatsData.CarState.SelectedBody].CarRateValue,
				BodyRate2 = otherCarProduct.BodyPrices[_otherBodyIndex].CarRateValue,
				WheelRate1 = myCarProduct.WheelPrices[Game.StatsData.CarState.SelectedWheel].CarRateValue,
				WheelRate2 = otherCarProduct.WheelPrices[_otherWheelIndex].CarRateValue,
				SpoilerRate1 = myCarProduct.SpoilerPrices[Game.StatsData.CarState.SelectedSpoiler].CarRateValue,
				SpoilerRate2 = otherCarProduct.SpoilerPrices[_otherSpoilerIndex].CarRateValue,
				MaterialRate1 = myCarProduct.SportMaterialPrices[Game.StatsData.CarState.SelectedMaterial].CarRateValue,
				MaterialRate2 = otherCarProduct.SportMaterialPrices[_otherMaterialIndex].CarRateValue,
				Result = result,
				HardCrash1 = MyResult.Crashed,
				HardCrash2 = OtherResult.Crashed,
				SoftCrash1 = MyResult.SoftCrash,
				SoftCrash2 = OtherResult.SoftCrash,
			};
			if(PhotonNetwork.offlineMode){
				log.CarName2 = "BOT_" + log.CarName2;
			}
			SingletonMono<VelveVelLog>.Instance.SendNetGameLog(log);
		}
	}

	public int RematchRequestCount {
		get {
			int count = 0;
			if(_masterRematch){
				count ++;
			}
			if(_otherRematch){
				count ++;
			}
			return count;
		}
	}

	public void RequestRematch(){
		if(LogStats){
			PrintLogStats("RequestRematch");
		}
		_wasMaster = PhotonNetwork.isMasterClient;
		// The rematch room name is the current room name plus "_RM".
		_rematchRoomName = PhotonNetwork.room.name + "_RM";
		PhotonView.RPC((new System.Action<bool>(RematchRequestRecieved)).Method.Name, PhotonTargets.AllViaServer, PhotonNetwork.isMasterClient);
	}

	[PunRPC]
    public void RematchRequestRecieved(bool master){
		if(LogStats){
			PrintLogStats("RematchRequestRecieved");
		}
		if(_masterRematch && master){
			return;
		}
		if(_otherRematch && ! master){
			return;
		}
		if(master){
			_masterRematch = true;
		} else {
			_otherRematch = true;
		}
		SingletonMono<EndMenu>.Instance.UpdateRematchRequestUI();
		if(PhotonNetwork.isMasterClient && _masterRematch && _otherRematch){
			Invoke((new System.Action(TriggerRematch)).Method.Name, 1);
		}
	}

	[PunRPC]
	private void StartRematchGame(){
		if(LogStats){
			PrintLogStats("StartRematchGame");
		}
		// Runs on every client: it clears match state and reloads the game scene.
		Reset();
		LoadGameScene();
	}

	private void TriggerRematch(){
		if(_rematchTriggered){
			return;
		}
		_rematchTriggered = true;
		PhotonView.RPC((new System.Action(StartRematchGame)).Method.Name, PhotonTargets.AllViaServer);
	}

	[PunRPC]
	private void StartRematch(){
		if(LogStats){
			PrintLogStats("StartRematch");
		}
		// Only reloads when a Game instance exists.
		if(SingletonMono<Game>.HasInstance){
			LoadGameScene();
		}
	}

	/// <summary>
	/// The first side to load tells its peer. The second side finds the flag set and calls
	/// TriggerStart, whose StartGame RPC reaches both sides, so the first never needs a reply.
	/// </summary>
	public void OnGameSceneLoaded(){
		_sceneLoadComplete = true;
		if(_otherSceneLoadComplete){
			TriggerStart();
		} else {PhotonView.RPC((new System.Action(OtherSceneLoaded)).Method.Name, PhotonNetwork.isMasterClient == true ? PhotonTargets.Others : PhotonTargets.MasterClient);
		}
	}

	#endregion

	/// <summary>
	/// Win and lose codes come in pairs per cause, with a step of 2 between causes, which is what
	/// the arithmetic in OnNetGameFinish relies on.
	/// </summary>
	private enum GameResultLogCode{
		WinByRecord = 1,
		LooseByRecord = 2,
		WinByCrash = 3,
		LooseByCrash = 4,
		WinByDc = 5,
		LooseByDc = 6
	}
}

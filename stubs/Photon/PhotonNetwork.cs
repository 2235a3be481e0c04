// Stand-in for the Photon PUN networking plug-in: PhotonNetwork, the client of a Photon cloud in which
// no other player ever is. Connecting succeeds, no room can be joined (none exists), a created room
// holds only the local player, and the callbacks reach every active MonoBehaviour by name in a later
// frame, as PUN sends them.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;

public static class PhotonNetwork
{
    enum ClientState { Disconnected, Connecting, ConnectedToMaster, JoinedLobby, Joining, Joined, Leaving, Disconnecting }

    const short NoRandomMatchFound = 32760;
    const short GameDoesNotExist = 32758;

    static ClientState _state = ClientState.Disconnected;
    static bool _offlineMode;
    static Room _room;
    static int _session;
    static int _lastViewNumber;
    static bool _messageQueueRunning = true;
    static readonly List<Action> _held = new List<Action>();
    static readonly PhotonPlayer _player = new PhotonPlayer(true, -1, "");
    static readonly ServerSettings _serverSettings = new ServerSettings();
    static readonly NetworkingPeer _peer = new NetworkingPeer();

    public static bool autoJoinLobby = true;
    public static int sendRate = 20;
    public static int sendRateOnSerialize = 10;

    public static ServerSettings PhotonServerSettings { get { return _serverSettings; } }
    public static NetworkingPeer networkingPeer { get { return _peer; } }

    public static PhotonPlayer player { get { return _player; } }

    public static string playerName
    {
        get { return _player.name; }
        set { _player.name = value; }
    }

    /// <summary>Server time in seconds; offline the game clock (Time.time).</summary>
    public static double time
    {
        get { return _offlineMode ? Time.time : Time.realtimeSinceStartup; }
    }

    public static ConnectionState connectionState
    {
        get
        {
            if (_offlineMode) return ConnectionState.Connected;
            switch (_state)
            {
                case ClientState.Disconnected: return ConnectionState.Disconnected;
                case ClientState.Connecting: return ConnectionState.Connecting;
                case ClientState.Disconnecting: return ConnectionState.Disconnecting;
                default: return ConnectionState.Connected;
            }
        }
    }

    /// <summary>True when operations can be sent: on the master server, in a lobby or room, or offline.</summary>
    public static bool connected
    {
        get { return _offlineMode || (_state != ClientState.Disconnected && _state != ClientState.Connecting && _state != ClientState.Disconnecting); }
    }

    static bool OnMasterServer { get { return _state == ClientState.ConnectedToMaster || _state == ClientState.JoinedLobby; } }

    public static Room room { get { return _room; } }
    public static bool inRoom { get { return _room != null; } }

    public static PhotonPlayer masterClient
    {
        get
        {
            if (_offlineMode) return _player;
            return _room == null ? null : _room.MasterClient;
        }
    }

    public static bool isMasterClient
    {
        get { return _offlineMode || (_room != null && _room.MasterClient == _player); }
    }

    /// <summary>Players online in this application: only the local one, while connected.</summary>
    public static int countOfPlayers
    {
        get { return !_offlineMode && connected ? 1 : 0; }
    }

    internal static bool IsPlayerInRoom(int id)
    {
        return _room != null && _room.Players.Any(p => p.ID == id);
    }

    /// <summary>Offline, rooms are local and the callbacks come without a server. Going offline needs a
    /// client that is not connected; it raises OnConnectedToMaster.</summary>
    public static bool offlineMode
    {
        get { return _offlineMode; }
        set
        {
            if (value == _offlineMode) return;
            if (value && connected)
            {
                Debug.LogError("Can't start OFFLINE mode while connected!");
                return;
            }
            if (value && _state == ClientState.Connecting)
            {
                ++_session;
                _state = ClientState.Disconnected;
            }
            _offlineMode = value;
            _room = null;
            _player.ID = -1;
            if (value) Later(() => SendMonoMessage("OnConnectedToMaster"));
        }
    }

    /// <summary>While false, what arrives from the server (callbacks, RPCs via the server) waits; it is
    /// delivered once it is set true again.</summary>
    public static bool isMessageQueueRunning
    {
        get { return _messageQueueRunning; }
        set
        {
            _messageQueueRunning = value;
            if (!value) return;
            var held = _held.ToArray();
            _held.Clear();
            foreach (var action in held) EngineLoop.Post(() => Deliver(action));
        }
    }

    // ---------------------------------------------------------------- connection

    /// <summary>Connects to the cloud: OnConnectedToPhoton next frame, then OnConnectedToMaster (or, with
    /// autoJoinLobby, OnJoinedLobby) the frame after.</summary>
    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (_offlineMode)
        {
            offlineMode = false;
            Debug.LogWarning("ConnectUsingSettings() disabled the offline mode. No longer offline.");
        }
        if (_state != ClientState.Disconnected)
        {
            Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while in state 'Disconnected'. Current state: " + _state);
            return false;
        }
        _state = ClientState.Connecting;
        var session = ++_session;
        Later(() =>
        {
            if (session != _session) return;
            SendMonoMessage("OnConnectedToPhoton");
            Later(() =>
            {
                if (session != _session) return;
                ArriveOnMaster();
            });
        });
        return true;
    }

    static void ArriveOnMaster()
    {
        if (autoJoinLobby)
        {
            _state = ClientState.JoinedLobby;
            SendMonoMessage("OnJoinedLobby");
        }
        else
        {
            _state = ClientState.ConnectedToMaster;
            SendMonoMessage("OnConnectedToMaster");
        }
    }

    /// <summary>Leaves any room and disconnects: OnDisconnectedFromPhoton next frame. Offline, it ends
    /// the offline mode.</summary>
    public static void Disconnect()
    {
        if (_offlineMode)
        {
            offlineMode = false;
            Later(() => SendMonoMessage("OnDisconnectedFromPhoton"));
            return;
        }
        if (_state == ClientState.Disconnected || _state == ClientState.Disconnecting) return;
        _room = null;
        _player.ID = -1;
        _state = ClientState.Disconnecting;
        var session = ++_session;
        Later(() =>
        {
            if (session != _session) return;
            _state = ClientState.Disconnected;
            SendMonoMessage("OnDisconnectedFromPhoton");
        });
    }

    // ---------------------------------------------------------------- rooms

    /// <summary>No room exists to join: OnPhotonRandomJoinFailed(code, message) next frame.</summary>
    public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers, MatchmakingMode matchingType, TypedLobby typedLobby, string sqlLobbyFilter)
    {
        if (_offlineMode)
        {
            if (_room != null)
            {
                Debug.LogError("JoinRandomRoom failed. In offline mode you still have to leave a room to enter another.");
                return false;
            }
            EnterOfflineRoom("offline room", null, false);
            return true;
        }
        if (!CanJoin("JoinRandomRoom")) return false;
        FailJoin("OnPhotonRandomJoinFailed", NoRandomMatchFound, "No match found");
        return true;
    }

    /// <summary>No room of that name exists: OnPhotonJoinRoomFailed(code, message) next frame.</summary>
    public static bool JoinRoom(string roomName)
    {
        if (_offlineMode)
        {
            if (_room != null)
            {
                Debug.LogError("JoinRoom failed. In offline mode you still have to leave a room to enter another.");
                return false;
            }
            EnterOfflineRoom(roomName, null, false);
            return true;
        }
        if (!CanJoin("JoinRoom")) return false;
        if (string.IsNullOrEmpty(roomName))
        {
            Debug.LogError("JoinRoom failed. A roomname is required. If you don't know one, how will you join?");
            return false;
        }
        FailJoin("OnPhotonJoinRoomFailed", GameDoesNotExist, "Game does not exist");
        return true;
    }

    /// <summary>Creates a room with the local player as its only member and master client:
    /// OnCreatedRoom and OnJoinedRoom next frame.</summary>
    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (_offlineMode)
        {
            if (_room != null)
            {
                Debug.LogError("CreateRoom failed. In offline mode you still have to leave a room to enter another.");
                return false;
            }
            EnterOfflineRoom(roomName, roomOptions, true);
            return true;
        }
        if (!CanJoin("CreateRoom")) return false;
        _state = ClientState.Joining;
        var session = _session;
        Later(() =>
        {
            if (session != _session) return;
            _room = new Room(string.IsNullOrEmpty(roomName) ? Guid.NewGuid().ToString() : roomName, roomOptions);
            _player.ID = 1;
            _room.Players.Add(_player);
            _state = ClientState.Joined;
            SendMonoMessage("OnCreatedRoom");
            SendMonoMessage("OnJoinedRoom");
        });
        return true;
    }

    /// <summary>Leaves the room: OnLeftRoom next frame, then back on the master server
    /// (OnConnectedToMaster, or OnJoinedLobby with autoJoinLobby).</summary>
    public static bool LeaveRoom()
    {
        if (_offlineMode)
        {
            _room = null;
            _player.ID = -1;
            Later(() => SendMonoMessage("OnLeftRoom"));
            return true;
        }
        if (_room == null)
        {
            Debug.LogWarning("PhotonNetwork.room is null. You don't have to call LeaveRoom() when you're not in one. State: " + _state);
            return false;
        }
        _room = null;
        _player.ID = -1;
        _state = ClientState.Leaving;
        var session = _session;
        Later(() => SendMonoMessage("OnLeftRoom"));
        Later(() =>
        {
            if (session != _session) return;
            ArriveOnMaster();
        });
        return true;
    }

    static bool CanJoin(string operation)
    {
        if (OnMasterServer) return true;
        Debug.LogError(operation + " failed. Client is not on Master Server or not yet ready to call operations. Wait for callback: OnJoinedLobby or OnConnectedToMaster. State: " + _state);
        return false;
    }

    static void FailJoin(string callback, short code, string message)
    {
        var before = _state;
        _state = ClientState.Joining;
        var session = _session;
        Later(() =>
        {
            if (session != _session) return;
            _state = before;
            SendMonoMessage(callback, new object[] { code, message });
        });
    }

    static void EnterOfflineRoom(string roomName, RoomOptions options, bool created)
    {
        _room = new Room(roomName, options);
        _player.ID = 1;
        _room.Players.Add(_player);
        Later(() =>
        {
            if (created) SendMonoMessage("OnCreatedRoom");
            SendMonoMessage("OnJoinedRoom");
        });
    }

    // ---------------------------------------------------------------- objects

    /// <summary>Instantiates the prefab Resources.Load(prefabName) for the local player: its PhotonViews
    /// get the player's view ids and OnPhotonInstantiate(PhotonMessageInfo) is sent to it.</summary>
    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group)
    {
        if (!connected || _room == null)
        {
            Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room. Current state: " + _state);
            return null;
        }
        var prefab = Resources.Load(prefabName, typeof(GameObject)) as GameObject;
        if (prefab == null)
        {
            Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder (and not in a subfolder)");
            return null;
        }
        if (prefab.GetComponent<PhotonView>() == null)
        {
            Debug.LogError("Failed to Instantiate prefab:" + prefabName + ". Prefab must have a PhotonView component.");
            return null;
        }
        var go = (GameObject)UnityEngine.Object.Instantiate(prefab, position, rotation);
        var views = go.GetComponentsInChildren<PhotonView>(true);
        foreach (var view in views)
            view.viewID = _player.ID * PhotonView.MaxViewIds + (_lastViewNumber++ % (PhotonView.MaxViewIds - 1)) + 1;
        go.SendMessage("OnPhotonInstantiate", new PhotonMessageInfo(_player, time, views[0]), SendMessageOptions.DontRequireReceiver);
        return go;
    }

    // ---------------------------------------------------------------- delivery

    /// <summary>Runs an answer of the server at the start of the next frame, or once the message queue
    /// runs again.</summary>
    internal static void Later(Action action)
    {
        EngineLoop.Post(() => Deliver(action));
    }

    static void Deliver(Action action)
    {
        if (!_messageQueueRunning)
        {
            _held.Add(action);
            return;
        }
        action();
    }

    /// <summary>Sends a callback by name to every active GameObject with a MonoBehaviour, as PUN does.</summary>
    static void SendMonoMessage(string methodName, object parameter = null)
    {
        var targets = new HashSet<GameObject>();
        foreach (var mb in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
            if (mb.gameObject != null) targets.Add(mb.gameObject);
        foreach (var go in targets)
            if (go != null) go.SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
    }
}

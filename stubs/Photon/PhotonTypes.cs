// Stand-in for the Photon PUN networking plug-in: its small types (players, rooms, lobbies, options,
// states, the RPC attribute, message info, the serialization stream, server settings and the peer).
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine;

/// <summary>Marks a method that PhotonView.RPC may call by name.</summary>
[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute
{
}

public enum PhotonTargets
{
    Others = 1,
    MasterClient = 2,
    AllViaServer = 5
}

public enum ConnectionState
{
    Disconnected,
    Connecting,
    Connected,
    Disconnecting
}

/// <summary>Why a connection failed or dropped; passed to OnFailedToConnectToPhoton/OnConnectionFail,
/// which this stand-in never raises (connecting always succeeds).</summary>
public enum DisconnectCause
{
}

public enum LobbyType : byte
{
    Default = 0,
    SqlLobby = 2
}

public enum MatchmakingMode : byte
{
    FillRoom = 0
}

public class TypedLobby
{
    public string Name;
    public LobbyType Type;

    public TypedLobby(string name, LobbyType type)
    {
        Name = name;
        Type = type;
    }
}

public class RoomOptions
{
    public byte maxPlayers;
    public bool isVisible = true;
    public Hashtable customRoomProperties;
    public string[] customRoomPropertiesForLobby;
}

/// <summary>The room the local client is in.</summary>
public class Room
{
    internal readonly List<PhotonPlayer> Players = new List<PhotonPlayer>();
    internal readonly Hashtable CustomProperties = new Hashtable();
    internal readonly byte MaxPlayers;

    internal Room(string roomName, RoomOptions options)
    {
        name = roomName;
        open = true;
        visible = options == null || options.isVisible;
        if (options != null)
        {
            MaxPlayers = options.maxPlayers;
            if (options.customRoomProperties != null)
                foreach (var pair in options.customRoomProperties) CustomProperties[pair.Key] = pair.Value;
        }
    }

    public string name { get; private set; }
    public bool open { get; set; }
    public bool visible { get; set; }

    internal PhotonPlayer MasterClient { get { return Players.Count > 0 ? Players[0] : null; } }
}

public class PhotonPlayer
{
    internal int ID;
    Hashtable _customProperties = new Hashtable();

    internal PhotonPlayer(bool isLocal, int id, string name)
    {
        this.isLocal = isLocal;
        ID = id;
        this.name = name;
    }

    public string name { get; set; }
    public bool isLocal { get; private set; }

    public Hashtable customProperties
    {
        get { return _customProperties; }
        set { _customProperties = value ?? new Hashtable(); }
    }

    public bool isMasterClient { get { return PhotonNetwork.masterClient == this; } }

    public override string ToString() { return string.Format("#{0:00} '{1}'", ID, name); }
}

/// <summary>Who sent a message (RPC, instantiation, serialization) and when.</summary>
public struct PhotonMessageInfo
{
    public readonly PhotonPlayer sender;
    public readonly double timestamp;
    public readonly PhotonView photonView;

    internal PhotonMessageInfo(PhotonPlayer sender, double timestamp, PhotonView view)
    {
        this.sender = sender;
        this.timestamp = timestamp;
        photonView = view;
    }
}

/// <summary>What OnPhotonSerializeView writes to (owner) or reads from (remote copy): values in order.</summary>
public class PhotonStream
{
    readonly Queue<object> _values = new Queue<object>();
    readonly bool _write;

    public PhotonStream(bool write)
    {
        _write = write;
    }

    public bool isWriting { get { return _write; } }
    public bool isReading { get { return !_write; } }

    public void SendNext(object value)
    {
        if (!_write)
        {
            Debug.LogError("Error: you cannot write/send to a stream that is in reading mode");
            return;
        }
        _values.Enqueue(value);
    }

    public object ReceiveNext()
    {
        if (_write)
        {
            Debug.LogError("Error: you cannot read this stream that you are writing!");
            return null;
        }
        return _values.Count > 0 ? _values.Dequeue() : null;
    }

    /// <summary>Writes the value when writing, else replaces it with the next value read.</summary>
    public void Serialize(ref float value)
    {
        if (_write)
        {
            SendNext(value);
        }
        else if (_values.Count > 0)
        {
            value = (float)ReceiveNext();
        }
    }
}

/// <summary>The settings ConnectUsingSettings uses.</summary>
public class ServerSettings
{
    public string ServerAddress;
}

/// <summary>The client peer under PhotonNetwork: its log level and traffic statistics.</summary>
public class NetworkingPeer
{
    internal float TrafficStatsStart;

    public DebugLevel DebugOut = DebugLevel.ERROR;
    public bool TrafficStatsEnabled { get; set; }

    public void TrafficStatsReset()
    {
        TrafficStatsStart = Time.realtimeSinceStartup;
    }
}

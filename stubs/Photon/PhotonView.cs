// Stand-in for the Photon PUN networking plug-in: Photon.MonoBehaviour and PhotonView (a networked
// object's id, owner and RPCs).
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Photon
{
    /// <summary>A MonoBehaviour with the PhotonView of its GameObject at hand.</summary>
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        public PhotonView photonView { get { return GetComponent<PhotonView>(); } }
    }
}

/// <summary>Identifies a networked object: viewID = owner's player id * 1000 + a number (scene objects
/// have owner 0); the owner's client is the one for which isMine is true.</summary>
public class PhotonView : Photon.MonoBehaviour
{
    internal const int MaxViewIds = 1000;

    int _viewID;
    internal int ownerId;

    public int viewID
    {
        get { return _viewID; }
        set
        {
            _viewID = value;
            ownerId = value / MaxViewIds;
        }
    }

    /// <summary>True on the owner's client; a scene object, or one whose owner is not in the room,
    /// belongs to the master client.</summary>
    public bool isMine
    {
        get
        {
            var local = PhotonNetwork.player;
            if (ownerId != 0 && ownerId == local.ID) return true;
            return !PhotonNetwork.IsPlayerInRoom(ownerId) && PhotonNetwork.isMasterClient;
        }
    }

    /// <summary>Calls a [PunRPC] method on the components of this GameObject on the target clients.
    /// Only the local client exists, so Others reaches no one; MasterClient runs here when this client
    /// is the master; AllViaServer runs here when the server echoes it (the next frame).</summary>
    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        if (!PhotonNetwork.connected)
        {
            Debug.LogError("Cannot send messages when not connected. Either connect to Photon OR use offline mode!");
            return;
        }
        if (PhotonNetwork.room == null)
        {
            Debug.LogWarning("Cannot send RPCs in Lobby! RPC dropped.");
            return;
        }
        if (parameters == null) parameters = new object[0];
        switch (target)
        {
            case PhotonTargets.MasterClient:
                if (PhotonNetwork.isMasterClient) ExecuteRpc(methodName, parameters);
                break;
            case PhotonTargets.AllViaServer:
                PhotonNetwork.Later(() =>
                {
                    if (this != null) ExecuteRpc(methodName, parameters);
                });
                break;
        }
    }

    void ExecuteRpc(string methodName, object[] parameters)
    {
        var found = false;
        foreach (var mb in gameObject.GetComponents<UnityEngine.MonoBehaviour>())
        {
            var method = FindRpc(mb.GetType(), methodName, parameters);
            if (method == null) continue;
            found = true;
            try
            {
                method.Invoke(mb, parameters);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }
        if (!found)
        {
            Debug.LogError(string.Format("PhotonView with ID {0} has no method \"{1}\" marked with the [PunRPC] property! Args: {2}",
                viewID, methodName, string.Join(", ", parameters.Select(p => p == null ? "null" : p.GetType().Name))));
        }
    }

    static MethodInfo FindRpc(Type type, string methodName, object[] parameters)
    {
        for (var t = type; t != null && t != typeof(UnityEngine.MonoBehaviour); t = t.BaseType)
        {
            foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (m.Name != methodName || !m.IsDefined(typeof(PunRPC), true)) continue;
                var ps = m.GetParameters();
                if (ps.Length != parameters.Length) continue;
                var fits = true;
                for (var i = 0; i < ps.Length; i++)
                {
                    var p = parameters[i];
                    if (p == null ? ps[i].ParameterType.IsValueType : !ps[i].ParameterType.IsInstanceOfType(p)) fits = false;
                }
                if (fits) return m;
            }
        }
        return null;
    }
}

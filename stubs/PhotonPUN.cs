// Stand-in for the Photon PUN 2 client and the cloud's rooms, in this process; callbacks are called at once.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Realtime;

namespace Photon.Pun;

public class ServerSettings
{
    public AppSettings AppSettings = new();
}

public static class PhotonNetwork
{
    public static readonly ServerSettings PhotonServerSettings = new();
    public static readonly Dictionary<string, Room> CloudRooms = new();
    public static readonly Player LocalPlayer = new();
    public static bool OfflineMode;
    public static int SerializationRate = 10;
    public static TypedLobby CurrentLobby { get; private set; }
    public static Room CurrentRoom { get; private set; }
    public static bool InRoom => CurrentRoom != null;
    internal static readonly List<object> Targets = new();
    static bool connected;
    static bool Ready => connected && !InRoom;

    public static void AddCallbackTarget(object target) => Targets.Add(target);

    static void Call(Action<MonoBehaviourPunCallbacks> callback)
    {
        foreach (var target in Targets.OfType<MonoBehaviourPunCallbacks>().ToList()) callback(target);
    }

    // the host's part: a new client
    public static void Reset()
    {
        Targets.Clear();
        CurrentRoom = null;
        connected = false;
    }

    public static bool ConnectUsingSettings()
    {
        if (connected) return false;
        connected = true;
        Call(t => t.OnConnectedToMaster());
        return true;
    }

    public static bool JoinLobby(TypedLobby lobby)
    {
        if (!Ready) return false;
        CurrentLobby = lobby;
        Call(t => t.OnJoinedLobby());
        return true;
    }

    public static bool CreateRoom(string roomName)
    {
        if (!Ready) return false;
        if (CloudRooms.TryAdd(roomName, new Room { Name = roomName })) Enter(roomName, true);
        else Call(t => t.OnCreateRoomFailed(32766, "Game already exists"));
        return true;
    }

    public static bool JoinRoom(string roomName)
    {
        if (!Ready) return false;
        if (CloudRooms.ContainsKey(roomName)) Enter(roomName, false);
        else Call(t => t.OnJoinRoomFailed(32758, "Game does not exist"));
        return true;
    }

    static void Enter(string roomName, bool created)
    {
        CurrentRoom = CloudRooms[roomName];
        CurrentRoom.Players.Add(LocalPlayer);
        if (created) Call(t => t.OnCreatedRoom());
        Call(t => t.OnJoinedRoom());
    }
}

public class MonoBehaviourPunCallbacks : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// The stub registers every instance in its constructor and never removes it. PUN adds callback
    /// targets in OnEnable and removes them in OnDisable.
    /// </summary>
    public MonoBehaviourPunCallbacks() => PhotonNetwork.AddCallbackTarget(this);
    public virtual void OnConnectedToMaster() { }
    public virtual void OnJoinedLobby() { }
    public virtual void OnCreatedRoom() { }
    public virtual void OnCreateRoomFailed(short returnCode, string message) { }
    public virtual void OnJoinedRoom() { }
    public virtual void OnJoinRoomFailed(short returnCode, string message) { }
}

public interface IPunObservable
{
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
}

public interface IPunOwnershipCallbacks
{
    void OnOwnershipRequest(PhotonView targetView, Player requestingPlayer);
    void OnOwnershipTransfered(PhotonView targetView, Player previousOwner);
    void OnOwnershipTransferFailed(PhotonView targetView, Player senderOfFailedRequest);
}

/// <summary>
/// Empty here, while PUN's PhotonMessageInfo carries the sender and the send time.
/// </summary>
public struct PhotonMessageInfo { }

public class PhotonView
{
    public Player Owner;
    public bool IsMine => Owner == PhotonNetwork.LocalPlayer;

    public void TransferOwnership(Player newOwner)
    {
        var previous = Owner;
        Owner = newOwner;
        foreach (var target in PhotonNetwork.Targets.OfType<IPunOwnershipCallbacks>().ToList()) target.OnOwnershipTransfered(this, previous);
    }
}

// a byte goes as 'b' and itself; a registered type as 'c', code, length and bytes
public class PhotonStream
{
    readonly StreamBuffer buffer;
    public bool IsWriting { get; }
    public bool IsReading => !IsWriting;

    public PhotonStream(bool write, byte[] incoming = null)
    {
        IsWriting = write;
        buffer = write ? new StreamBuffer() : new StreamBuffer(incoming);
    }

    public byte[] ToArray() => buffer.ToArray();

    public void SendNext(object obj)
    {
        if (obj is byte value)
        {
            buffer.Write([(byte)'b', value]);
            return;
        }
        var custom = PhotonPeer.CustomTypes.Single(t => t.type == obj.GetType());
        var body = new StreamBuffer();
        short length = custom.write(body, obj);
        buffer.Write([(byte)'c', custom.code]);
        buffer.Write(BitConverter.GetBytes(length));
        buffer.Write(body.ToArray(), 0, length);
    }

    public object ReceiveNext()
    {
        var head = new byte[2];
        buffer.ReadExactly(head);
        if (head[0] == 'b') return head[1];
        var length = new byte[2];
        buffer.ReadExactly(length);
        return PhotonPeer.CustomTypes.Single(t => t.code == head[1]).read(buffer, BitConverter.ToInt16(length));
    }
}

using System.Linq;
using ExitGames.Client.Photon;
using Meldator.NeoRetroBox;
using Meldator.NeoRetroBox.Example;
using Photon.Pun;
using Photon.Realtime;
using Xunit;

public class JobTests
{
    /// <summary>
    /// This player is never the local player, so views it owns are read by this process. xUnit
    /// builds a new test object per test, so each test gets a new player.
    /// </summary>
    readonly Player other = new Player();

    static void Start(PhotonRoomManager.Mode mode, string roomName)
    {
        // Reset clears callback targets, so managers from earlier tests stop hearing callbacks.
        // CloudRooms is not cleared, so rooms outlive a test, which is why each test uses its own
        // room names.
        PhotonNetwork.Reset();
        new PhotonRoomManager { mode = mode, roomName = roomName }.SendMessage("Start");
    }

    static PhotonPUN2NetworkCommunicationController Controller(Player owner)
    {
        var controller = new PhotonPUN2NetworkCommunicationController { photonView = new PhotonView { Owner = owner } };
        controller.Setup(new NetworkData(), new NetworkSerializationController());
        // Every controller starts with the two-byte frame 1, 2 queued.
        controller.networkSerializationController.QueueFrame([1, 2]);
        return controller;
    }

    static byte[] Write(IPunObservable writer)
    {
        var stream = new PhotonStream(true);
        writer.OnPhotonSerializeView(stream, default);
        return stream.ToArray();
    }

    [Fact]
    public void RoomManagerHostsOrJoinsTheNamedRoom()
    {
        Start(PhotonRoomManager.Mode.HostGame, "Hosted");
        Assert.Equal("RetroBox", PhotonNetwork.CurrentLobby.Name);
        Assert.Equal("Hosted", PhotonNetwork.CurrentRoom.Name);

        // The seeded room already holds the other player, so joining it brings the count to two.
        // The name "Missing" is absent, so that join fails and leaves the client outside any room.
        PhotonNetwork.CloudRooms["Joined"] = new Room { Players = { other } };
        Start(PhotonRoomManager.Mode.JoinGame, "Missing");
        Assert.False(PhotonNetwork.InRoom);
        Start(PhotonRoomManager.Mode.JoinGame, "Joined");
        Assert.Equal(2, PhotonNetwork.CurrentRoom.PlayerCount);
    }

    [Fact]
    public void QueuedFramesGoFromTheOwnerToTheOtherPlayerOnly()
    {
        Start(PhotonRoomManager.Mode.HostGame, "Frames");
        var writer = Controller(PhotonNetwork.LocalPlayer);
        writer.networkSerializationController.QueueFrame([3]);
        var reader = Controller(other);
        // The expected output of a pass that carries no frames is the single byte 0.
        var zero = new PhotonStream(true);
        zero.SendNext((byte)0);
        // The owner writes no frames while it is alone in the room, even with two frames queued.
        Assert.Equal(zero.ToArray(), Write(writer));
        PhotonNetwork.CurrentRoom.Players.Add(other);
        // After the other player joins, the reader still writes nothing, because it does not own
        // its view.
        Assert.Equal(zero.ToArray(), Write(reader));

        ((IPunObservable)reader).OnPhotonSerializeView(new PhotonStream(false, Write(writer)), default);
        var received = reader.networkSerializationController;
        Assert.Equal(2, received.ReceivedFrameCount);
        Assert.Equal([[1, 2], [3]], new[] { received.GetByteArray(0), received.GetByteArray(1) }.Select(frame => frame.bytes[..frame.length]));
        // After a pass that writes frames, the writer's queue is empty, because sent frames are
        // removed.
        Assert.Equal(0, writer.networkSerializationController.SyncFrameCount);
    }

    [Fact]
    public void DeserializeReadsOnlyWhatTheStreamHolds()
    {
        // The stated length is 5, but the stream holds only 2 bytes, and the message keeps just
        // those 2.
        var message = (PhotonFrameBufferMessage)PhotonFrameBufferMessage.Deserialize(new StreamBuffer([7, 8]), 5);
        Assert.Equal([7, 8], message.bytes);
        Assert.Equal(2, message.length);
    }

    [Fact]
    public void OwnershipTransferIsReportedUntilStop()
    {
        var local = PhotonNetwork.LocalPlayer;
        var controller = Controller(local);
        (Player, Player) reported = default;
        controller.OnOwnershipTransfered = (owner, previous) => reported = (owner, previous);
        // The callback receives the new owner first and the previous owner second.
        controller.photonView.TransferOwnership(other);
        Assert.Equal((other, local), reported);
        Assert.True(controller.IsOwnedByPlayer(other));

        reported = default;
        // After Stop, an ownership change is no longer reported to the callback.
        controller.Stop();
        controller.photonView.TransferOwnership(local);
        Assert.Equal(default, reported);
    }
}

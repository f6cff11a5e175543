// The example start: plays Unity, Photon and the other player around the scripts.
using System;
using System.Linq;
using System.Text;
using Meldator.NeoRetroBox;
using Meldator.NeoRetroBox.Example;
using Photon.Pun;
using Photon.Realtime;

// With "join" as the first argument the manager joins a room; otherwise it keeps its default mode.
// A second argument names the room, and each later argument becomes one frame. For example, "join
// Lobby hi yo" sends the frames "hi" and "yo".
var manager = new PhotonRoomManager();
var other = new Player();
if (args.FirstOrDefault() == "join")
{
    manager.mode = PhotonRoomManager.Mode.JoinGame;
    // The room is seeded with the room name the manager has at this point, and it already holds
    // the other player.
    PhotonNetwork.CloudRooms[manager.roomName] = new Room { Name = manager.roomName, Players = { other } };
}
if (args.Length > 1) manager.roomName = args[1];
// The manager's Start is called by name. If hosting or joining fails, InRoom stays false and the
// run ends at the next line.
manager.SendMessage("Start");
if (!PhotonNetwork.InRoom) return;
// A host's room starts with only the local player. The writer writes no frames until another
// player is in the room, as the tests show.
if (manager.mode == PhotonRoomManager.Mode.HostGame) PhotonNetwork.CurrentRoom.Players.Add(other);

// Ownership picks the roles: the locally owned view writes and the view owned by the other player
// reads.
var writer = new PhotonPUN2NetworkCommunicationController { photonView = new PhotonView { Owner = PhotonNetwork.LocalPlayer } };
var reader = new PhotonPUN2NetworkCommunicationController { photonView = new PhotonView { Owner = other } };
foreach (var controller in new[] { writer, reader }) controller.Setup(new NetworkData { LogMessages = true }, new NetworkSerializationController());
foreach (var frame in args.Skip(2)) writer.networkSerializationController.QueueFrame(Encoding.UTF8.GetBytes(frame));

// One serialization pass. The writer fills a writing stream, and the reader reads those bytes from
// a reading stream.
var stream = new PhotonStream(true);
((IPunObservable)writer).OnPhotonSerializeView(stream, default);
((IPunObservable)reader).OnPhotonSerializeView(new PhotonStream(false, stream.ToArray()), default);
for (int i = 0; i < reader.networkSerializationController.ReceivedFrameCount; i++)
{
    var frame = reader.networkSerializationController.GetByteArray(i);
    // The frame's length bounds the text, because a reused buffer can be longer than the frame.
    Console.WriteLine($"Received: {Encoding.UTF8.GetString(frame.bytes, 0, frame.length)}");
}

writer.OnOwnershipTransfered = (owner, previous) => Console.WriteLine($"Owner {previous} -> {owner}, writing={writer.IsLocalWriting}");
writer.photonView.TransferOwnership(other);

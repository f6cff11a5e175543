// Stand-in for the Photon client's types that PhotonPUN.cs builds on.
using System;
using System.Collections.Generic;
using System.IO;

namespace ExitGames.Client.Photon
{
    public delegate short SerializeStreamMethod(StreamBuffer outStream, object customObject);
    public delegate object DeserializeStreamMethod(StreamBuffer inStream, short length);

    public class StreamBuffer : MemoryStream
    {
        public StreamBuffer() { }
        public StreamBuffer(byte[] bytes) : base(bytes) { }
        public new int Length => (int)base.Length;
        public new int Position => (int)base.Position;
    }

    public class PhotonPeer
    {
        internal static readonly List<(Type type, byte code, SerializeStreamMethod write, DeserializeStreamMethod read)> CustomTypes = new();

        public static bool RegisterType(Type customType, byte code, SerializeStreamMethod serializeMethod, DeserializeStreamMethod constructor)
        {
            if (CustomTypes.Exists(t => t.type == customType || t.code == code)) return false;
            CustomTypes.Add((customType, code, serializeMethod, constructor));
            return true;
        }
    }
}

namespace Photon.Realtime
{
    public class AppSettings
    {
        public string AppVersion;
    }

    public enum LobbyType { Default }

    public class TypedLobby
    {
        public string Name;
        public TypedLobby(string name, LobbyType type) => Name = name;
    }

    public class Player
    {
        static int created;
        /// <summary>
        /// Each Player gets the next number from a counter when it is constructed, unlike Photon,
        /// where the server assigns ActorNumber when a player joins a room.
        /// </summary>
        public readonly int ActorNumber = ++created;
        public override string ToString() => $"Player #{ActorNumber}";
    }

    public class Room
    {
        public string Name;
        public readonly List<Player> Players = new();
        public int PlayerCount => Players.Count;
    }
}

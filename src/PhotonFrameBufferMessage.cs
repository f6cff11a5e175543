/*
 * Wraps one frame's bytes as a Photon custom type. Serialize writes the first length bytes and
 * returns that count, and Deserialize reads up to the declared length, clamped to what is left in
 * the stream.
 */
using System;
using ExitGames.Client.Photon;

namespace Meldator.NeoRetroBox
{
    public class PhotonFrameBufferMessage
    {
        public byte[] bytes;
        public short length;

        public static short Serialize(StreamBuffer outStream, object msg)
        {
            var data = (PhotonFrameBufferMessage)msg;
            outStream.Write(data.bytes, 0, data.length);
            return data.length;
        }

        public static object Deserialize(StreamBuffer inStream, short length)
        {
            var data = new PhotonFrameBufferMessage();
            // Example: a declared length of 100 with 60 bytes left in the stream gives a size of
            // 60, and a negative amount left gives 0.
            int size = Math.Max(0, Math.Min(length, inStream.Length - inStream.Position));
            data.bytes = new byte[size];
            int read = size > 0 ? inStream.Read(data.bytes, 0, size) : 0;
            // Uses the count actually read, which can be smaller than size.
            data.length = (short)Math.Max(0, read);
            return data;            
        }
    }
}

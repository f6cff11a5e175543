/*
 * Keeps two lists of frames. QueueFrame copies each outgoing frame onto the end of the send queue.
 * A writer reads queued frames by index and removes the sent ones from the front. Received frames
 * go into buffers handed out by index, which are kept and reused across reads.
 */
using System;
using System.Collections.Generic;

namespace Meldator.NeoRetroBox
{
    public class NetworkSerializationController
    {
        readonly List<ReusableByteArray> sendQueue = new();
        readonly List<ReusableByteArray> received = new();

        // frames delivered by the last read
        public int ReceivedFrameCount;

        // at most 255 frames a message
        public byte SyncFrameCount => (byte)Math.Min(sendQueue.Count, byte.MaxValue);

        public void QueueFrame(byte[] bytes)
        {
            var frame = new ReusableByteArray();
            // The caller's array is copied, so changing it afterwards does not alter the queued
            // frame.
            frame.CloneArray(bytes, bytes.Length);
            sendQueue.Add(frame);
        }

        public ReusableByteArray GetByteArrayForFrame(int index) => sendQueue[index];

        public void RemoveSentFrames(int count) => sendQueue.RemoveRange(0, count);

        public ReusableByteArray GetByteArray(int index)
        {
            while (received.Count <= index) received.Add(new ReusableByteArray());
            return received[index];
        }
    }
}

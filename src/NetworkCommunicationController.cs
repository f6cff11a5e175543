/*
 * Base class for a script that carries serialized frames between players. Setup stores the shared
 * settings and a serialization controller, then runs the OnSetup hook. Subclasses report through
 * the three abstract flags whether traffic is active and whether this side writes or reads. The
 * post-write hook drops the sent frames from the queue, and the post-read hook records how many
 * frames arrived.
 */
using UnityEngine;

namespace Meldator.NeoRetroBox
{
    public abstract class NetworkCommunicationController : MonoBehaviour
    {
        public NetworkData networkData;
        public NetworkSerializationController networkSerializationController;

        public abstract bool IsCommunicationActive { get; }
        public abstract bool IsLocalWriting { get; }
        public abstract bool IsLocalReading { get; }

        /// <summary>
        /// Call this before any write or read, because both post hooks go through
        /// networkSerializationController.
        /// </summary>
        public void Setup(NetworkData data, NetworkSerializationController serializationController)
        {
            networkData = data;
            networkSerializationController = serializationController;
            OnSetup();
        }

        public void Stop() => OnStop();

        protected virtual void OnSetup() { }
        protected virtual void OnStop() { }

        /// <summary>
        /// Sending is gated only on the subclass's active flag; this method does not consult the
        /// rate limit in NetworkData.
        /// </summary>
        protected bool CanSend() => IsCommunicationActive;

        protected virtual void OnPreWrite() { }
        /// <summary>
        /// The count must not exceed the number of queued frames, or RemoveRange throws. Sent
        /// frames leave from the front, so queue order is kept.
        /// </summary>
        protected virtual void OnPostWrite(int count) => networkSerializationController.RemoveSentFrames(count);

        protected virtual void OnPreRead() { }
        /// <summary>
        /// Only a count is stored; the frame data stays in the reusable buffers handed out by
        /// GetByteArray.
        /// </summary>
        protected virtual void OnPostRead(int count) => networkSerializationController.ReceivedFrameCount = count;
    }
}

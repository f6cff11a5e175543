/*
 * Sends frame sync data for NetworkCommunicationController over PUN. The owner of photonView
 * writes frame buffers into the view's serialization stream, and other clients read them back into
 * networkSerializationController. OnSetup registers PhotonFrameBufferMessage under customMessageId
 * and adds this object as a callback target so the ownership callbacks reach it. Each update
 * carries a one-byte frame count followed by that many frame messages, and the reader relies on
 * that layout. OnStop drops the ownership subscribers.
 */
using System;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace Meldator.NeoRetroBox
{
    public class PhotonPUN2NetworkCommunicationController : NetworkCommunicationController, IPunObservable, IPunOwnershipCallbacks
    {
        // type code for custom messages
        public byte customMessageId = 240;

        /// <summary>
        /// IsMine on this view decides whether the local side writes or reads.
        /// </summary>
        [Header("Photon")]
        public PhotonView photonView;
        
        /// <summary>
        /// The larger of the two rates, so a serialization rate of 10 with a limit of 20 gives 20.
        /// </summary>
        public float MessageRate => Mathf.Max(PhotonNetwork.SerializationRate, networkData.SendRateLimit);

        // callbacks
        public Action<Player, Player> OnOwnershipTransfered;
        
        // check abstract properties
        public override bool IsCommunicationActive => !PhotonNetwork.OfflineMode && PhotonNetwork.InRoom && photonView.IsMine && PhotonNetwork.CurrentRoom.PlayerCount > 1;
        /// <summary>
        /// In offline mode the local side counts as the writer, so frames are produced even without
        /// a room.
        /// </summary>
        public override bool IsLocalWriting => PhotonNetwork.OfflineMode || (PhotonNetwork.InRoom && photonView.IsMine);
        /// <summary>
        /// Reading needs a room and a view that another client owns.
        /// </summary>
        public override bool IsLocalReading => !PhotonNetwork.OfflineMode && PhotonNetwork.InRoom && !photonView.IsMine;
        
        // init controller and register photon custom type
        protected override void OnSetup()
        {
            base.OnSetup();            
            // Without this call, PUN would not call the IPunOwnershipCallbacks methods on this
            // object.
            PhotonNetwork.AddCallbackTarget(this);
            
            // register custom types
            PhotonPeer.RegisterType(
                typeof(PhotonFrameBufferMessage),
                customMessageId,
                PhotonFrameBufferMessage.Serialize,
                PhotonFrameBufferMessage.Deserialize                       
            );            
        }

        protected override void OnStop()
        {
            base.OnStop();
            
            // Callbacks that arrive after stopping then invoke nothing.
            OnOwnershipTransfered = null;
        }

        // write frames to or read frames from the stream
        void IPunObservable.OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.IsWriting)
            {                
                // Starts at zero so that, when sending is not allowed, a single zero byte still
                // goes out and readers treat it as no frames.
                byte syncCount = 0;

                if (CanSend())
                {
                    OnPreWrite();

                    // Write number of frames
                    syncCount = networkSerializationController.SyncFrameCount;                                    
                    // The count goes out as one byte, so one update can hold at most 255 frames.
                    stream.SendNext(syncCount);
                        
                    for (int i = 0; i < syncCount; i++)
                    {
                        // Get frame bytes
                        ReusableByteArray frameBytes = networkSerializationController.GetByteArrayForFrame(i);

                        // Wrap bytes in object
                        var data = new PhotonFrameBufferMessage();
                        // Serialize writes exactly data.length bytes of data.bytes, so both must
                        // describe the same frame.
                        data.length = (short)frameBytes.length;
                        data.bytes = new byte[frameBytes.length];
                        frameBytes.CopyIntoArray(data.bytes, 0);
                                                                        
                        // Send buffer
                        stream.SendNext(data);                                               

                        if (networkData.LogMessages)
                        {                              
                            Debug.Log($"NetworkSerialization.SerializedFrame [{i}/{syncCount}]. length={frameBytes.length}");
                        }
                    }

                    // Passes the number of frames that were just sent.
                    OnPostWrite(syncCount);
                }
                else
                {                    
                    // send dummy packet
                    stream.SendNext(syncCount);                                        
                }
            }
            else if (stream.IsReading)
            {                
                // The first value is always this count, including the zero sent when no frames go
                // out.
                byte frameCount = (byte)stream.ReceiveNext();
                // A zero count skips OnPreRead and OnPostRead, so empty updates leave the read
                // state as it was.
                if (frameCount > 0)
                {             
                    OnPreRead();

                    // Frames arrive in write order, so received frame i fills slot i of the
                    // serialization controller.
                    for (int i = 0; i < frameCount; i++)
                    {
                        // receive frame bytes
                        var data = (PhotonFrameBufferMessage)stream.ReceiveNext();

                        // copy to our repl                        
                        networkSerializationController.GetByteArray(i).CloneArray(data.bytes, data.length);                                
                    }

                    OnPostRead(frameCount);
                }
            }
        }
   
        // ownership
        void IPunOwnershipCallbacks.OnOwnershipRequest(PhotonView targetView, Player requestingPlayer)
        {            
        }

        void IPunOwnershipCallbacks.OnOwnershipTransfered(PhotonView targetView, Player previousOwner)
        {
            // PUN reports ownership changes for every view, and only changes to this controller's
            // view are forwarded.
            if (photonView.Equals(targetView))
            {                
                if (networkData.LogMessages)
                {
                    Debug.Log($"[RetroPhoton] OnOwnershipTransfered. view={targetView}, previousOwner={previousOwner}");
                }

                // The new owner is passed first and the previous owner second.
                OnOwnershipTransfered?.Invoke(targetView.Owner, previousOwner);
            }
        }

        void IPunOwnershipCallbacks.OnOwnershipTransferFailed(PhotonView targetView, Player senderOfFailedRequest)
        {            
        }
                
        /// <summary>
        /// Compares the view's current owner with the given player.
        /// </summary>
        public bool IsOwnedByPlayer(Player player)
        {
            return photonView.Owner.Equals(player);
        }
    }
}

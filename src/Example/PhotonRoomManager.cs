/*
 * Connects to Photon with the project settings when the scene starts, joins a default-type lobby
 * named "RetroBox" once the master server is reached, and then creates or joins the room named by
 * roomName, depending on mode. Each step is started from the callback of the one before it, so the
 * order is Start, then OnConnectedToMaster, then OnJoinedLobby, then the room callbacks. Results
 * are only logged, and a failed step ends the sequence without a retry.
 */
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace Meldator.NeoRetroBox.Example
{
    public class PhotonRoomManager : MonoBehaviourPunCallbacks
    {
        /// <summary>
        /// Read in OnJoinedLobby to decide whether this client creates the room or joins one that
        /// already exists.
        /// </summary>
        public enum Mode
        {
            HostGame,            
            JoinGame
        }
        
        public string roomName = "RetroBoxExample";
        public Mode mode;
        
        #region MonoBehaviour
        void Start()
        {          
            // AppVersion is set before ConnectUsingSettings so this connection uses it, and Photon
            // only matches clients that share the same version string.
            PhotonNetwork.PhotonServerSettings.AppSettings.AppVersion = "RetroBoxVersion";
            // A true result only means the connect request started; success shows up later as
            // OnConnectedToMaster.
            var result = PhotonNetwork.ConnectUsingSettings();
            Debug.Log($"PhotonRoomManager.Start. OK? {result}");
        }
        #endregion

        #region PUN Callbacks

        public override void OnConnectedToMaster()
        {
            Debug.Log("OnConnectedToMaster");

            var lobby = new TypedLobby("RetroBox", LobbyType.Default);
            PhotonNetwork.JoinLobby(lobby);
        }

        public override void OnJoinedLobby()
        {
            Debug.Log($"OnJoinedLobby '{PhotonNetwork.CurrentLobby.Name}'");

            if (mode == Mode.HostGame)
            {
                Debug.Log($"Creating room... '{roomName}'");
                
                // try to create new room
                var result = PhotonNetwork.CreateRoom(roomName);
                // False means the request could not be sent, so no room callback follows.
                if (!result)
                {
                    Debug.Log("Photon CreateRoom failed");
                    return;
                }         
            }
            else
            {
                Debug.Log($"Joining room... '{roomName}'");
                
                // try to join existing room
                var result = PhotonNetwork.JoinRoom(roomName);
                // If the server rejects the join, that arrives later in OnJoinRoomFailed rather
                // than here.
                if (!result)
                {
                    Debug.Log("Photon JoinRoom failed");
                }         
            }             
        }

        public override void OnCreatedRoom()
        {            
            Debug.Log($"OnCreatedRoom '{PhotonNetwork.CurrentRoom.Name}'");
        }        
               
        /// <summary>
        /// Logged only; the client stays in the lobby.
        /// </summary>
        public override void OnCreateRoomFailed(short returnCode, string message)
        {
            Debug.Log($"Photon CreateRoom failed code='{returnCode}' message='{message}'");
        }

        public override void OnJoinedRoom()
        {
            Debug.Log($"OnJoinedRoom '{PhotonNetwork.CurrentRoom.Name}' PlayerCount={PhotonNetwork.CurrentRoom.PlayerCount}");
        }
        
        public override void OnJoinRoomFailed(short returnCode, string message)
        {
            Debug.Log($"Photon JoinRoom failed code='{returnCode}' message='{message}'");
        }
        
        #endregion
    }
}

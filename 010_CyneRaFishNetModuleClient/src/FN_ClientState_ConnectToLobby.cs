/*
 * Client state that connects to the lobby server. Enter takes the ServerInfo passed as state data,
 * stores it on the blackboard as the current server and starts a client connection to it, provided
 * both FishNet components were found. The outcome arrives through the transport's connection-state
 * callback, which raises a lobby event and completes the state with true or false.
 */
using Custom.Editor;
using FishNet.Managing.Client;
using FishNet.Transporting;
using CyneRa.FishNetModule.Common;
using UnityEngine;

namespace CyneRa.FishNetModule.Client
{
    public class FN_ClientState_ConnectToLobby : FN_ClientState_Base
    {
        public new const string StateName = nameof(FN_ClientState_ConnectToLobby);
        [InspectorReadOnly]
        [SerializeField] protected ServerInfo _defaultLobbyServerInfo;
        public override string GetStateName => StateName;

        public override void Enter(object dataObj)
        {
            base.Enter(dataObj);
            Debug.Log($"[<color=blue>FN_ClientFSM</color>]: <color=green>entering FN_ClientState_ConnectToLobby</color>");

            // The state data is expected to be a ServerInfo; it is kept for the connection step
            // and stored as the current server.
            _defaultLobbyServerInfo = dataObj as ServerInfo;

            if (_localTransporter == null || _localClientManager == null) return;
            InitLobbyServerConnection();
        }

        #region CONNECTION
        private void InitLobbyServerConnection()
        {
            string address = _defaultLobbyServerInfo.serverAddress;
            // An empty or null address falls back to localhost; the port is used as given.
            if (string.IsNullOrEmpty(address)) address = "localhost";            

            // ConnectToRoom later reads this entry to reuse the lobby address for the game server.
            _localDataBlackBoard.TryAddData(FN_ClientConstants.FN_ClientKey_CurrentServerInfo, _defaultLobbyServerInfo);

            Debug.Log($"[FN_ClientFSM]: _localClientManager is {(_localClientManager != null ? "Set" : "Null")}");
            Debug.Log($"[FN_ClientFSM]: _localTransporter is {(_localTransporter != null ? "Set" : "Null")}");

            Debug.Log($"[FN_ClientFSM]: _localTransporter status = {_localTransporter.GetConnectionState(false)}");
            // The result is not known here; it is reported later through
            // OnLocalClientConnectionState.
            _localClientManager.StartConnection(address, _defaultLobbyServerInfo.serverPort);
            Debug.Log($"[FN_ClientFSM]: _localTransporter status = {_localTransporter.GetConnectionState(false)}");
        }

        public override void OnLocalClientConnectionState(ClientConnectionStateArgs args)
        {
            base.OnLocalClientConnectionState(args);

            // Starting and Stopping are ignored; only the final Started or Stopped state decides
            // the result.
            switch (args.ConnectionState)
            {
                case LocalConnectionState.Started:  // start lobby successfully
                    _localEventNotifier.NotifyEvent(FN_ClientConstants.FN_ClientEvent_OnLobbyServerConnected, args);
                    _localEventNotifier.NotifyEvent(EventConstants.OnStateComplete, true);
                    break;
                // A failure is reported with the failed event and completes the state with false, leaving
                // the timeout code for the error state.
                case LocalConnectionState.Stopped: // failed to start
                    _localEventNotifier.NotifyEvent(FN_ClientConstants.FN_ClientEvent_OnConnectLobbyServerFailed, args);
                    _localDataBlackBoard.TryAddData(FN_ClientConstants.FN_ClientKey_RequestErrorCode, 1);
                    _localEventNotifier.NotifyEvent(EventConstants.OnStateComplete, false);
                    break;
            }
        }
        #endregion
    }
}

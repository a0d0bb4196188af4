/*
 * Client state that asks the lobby for a room and then moves the connection to the game server.
 * Enter sends a room request over the RPC notifier, and the lobby's reply arrives through
 * OnRPCEventNotified. A success reply is stored as the current server and starts a coroutine that
 * stops the lobby connection, waits for Stopped, pauses one second, connects to the game server
 * and waits for Started, each wait bounded by _maxTimeOut. Any failure records an error code and
 * completes the state with false; Exit reports joined or failed from _errorCode.
 */
using System.Collections;
using System.Collections.Generic;
using Custom.Editor;
using FishNet.Managing.Client;
using FishNet.Transporting;
using CyneRa.FishNetModule.Common;
using UnityEngine;

namespace CyneRa.FishNetModule.Client
{
    public class FN_ClientState_ConnectToRoom : FN_ClientState_Base
    {
        public new const string StateName = nameof(FN_ClientState_ConnectToRoom);

        [Header("Settings")]
        [SerializeField] private float _maxTimeOut = 10f;

        /// <summary>
        /// Zero means success; set to 1 on a timeout, 8 on missing server info, or to the lobby's
        /// own code, and read by Exit.
        /// </summary>
        private int _errorCode = 0;
        private ServerInfo _targetGameServerInfo;
        private Coroutine _redirectToGameServerCoroutine;
        /// <summary>
        /// Set by the first success reply and cleared only on Exit, so repeated replies do not
        /// start a second redirect.
        /// </summary>
        private bool _isRedirecting = false;

        public override string GetStateName => StateName;

        public override void Enter(object dataObj)
        {
            base.Enter(dataObj);

            Debug.Log($"[<color=blue>FN_ClientFSM</color>]: <color=green>entering FN_ClientState_ConnectToRoom</color>");

            // Clears any redirect coroutine left over from an earlier visit before the new request
            // goes out.
            StopDirectCoroutine();
            _rpcEventNotifier.NotifyEvent("FN_RPC_ClientEvent_RequestRoom", dataObj);
        }

        public override void Exit(object dataObj)
        {
            StopDirectCoroutine();

            // This must run before base.Exit, whose DisposeRuntimeDatas resets _errorCode and
            // _targetGameServerInfo; after it, every exit would look like a success with no server
            // info.
            if (_errorCode == 0)
            {
                _localEventNotifier.NotifyEvent(FN_ClientConstants.FN_ClientEvent_OnGameRoomJoined, _targetGameServerInfo);
            }
            else
            {
                _localEventNotifier.NotifyEvent(FN_ClientConstants.FN_ClientEvent_OnJoinGameRoomFailed, _errorCode);
            }

            base.Exit(dataObj);
        }

        protected override void DisposeRuntimeDatas()
        {
            base.DisposeRuntimeDatas();
            _errorCode = 0;
            _targetGameServerInfo = null;
            _isRedirecting = false;
        }

        #region RPC RECEIVER CALLBACKS
        protected override void OnRPCEventNotified(string eventName, object eventData)
        {
            base.OnRPCEventNotified(eventName, eventData);

            // Null or empty event names are ignored, and names other than the two replies fall
            // through the switch.
            if (string.IsNullOrEmpty(eventName)) return;

            switch (eventName)
            {
                case "FN_RPC_ClientEvent_OnLobbyReplyCreateOrJoinRoomRequest": // reply join room request
                    // The payload must be a GameServerRequest here, and the failure payload must
                    // be a boxed int, because both use direct casts.
                    OnLobbyReplyToJoinRoom((GameServerRequest)eventData);
                    break;
                case "FN_RPC_ClientEvent_OnLobbyReplyCreateOrJoinRoomRequestFailed": // reply join room failed
                    OnLobbyReplyJoinOrCreateRoomFailed((int)eventData);
                    break;
            }            
        }

        private void OnLobbyReplyToJoinRoom(GameServerRequest request)
        {
            if (!_localDataBlackBoard.TryGetData(FN_ClientConstants.FN_ClientKey_CurrentServerInfo, out object serverInfoObject))
            {
                Debug.LogError($"[FN_ClientFSM]: server info not found...");

                _errorCode = 8;
                _localDataBlackBoard.TryAddData(FN_ClientConstants.FN_ClientKey_RequestErrorCode, _errorCode);
                _localEventNotifier.NotifyEvent(EventConstants.OnStateComplete, false);
                return;
            }

            // The server info check above runs first, so a missing entry fails the state even for
            // a repeated reply.
            if (_isRedirecting) return;
            _isRedirecting = true;

            var tempServerInfo = serverInfoObject as ServerInfo;
            // The reply's address is replaced by the lobby's address, so only the port and other
            // fields come from the reply: a lobby on host H and a reply with port 7771 lead to a
            // connection to H on port 7771.
            request.gameServerInfo.serverAddress = tempServerInfo.serverAddress;

            _localEventNotifier.NotifyEvent(FN_ClientConstants.FN_ClientEvent_OnRecevieRoomRequestReply, request);
            // Overwrites the lobby entry under the same key; the coroutine reads it back after the
            // disconnect.
            _localDataBlackBoard.TryAddData(FN_ClientConstants.FN_ClientKey_CurrentServerInfo, request.gameServerInfo);
            RedirectToGameServer();
        }

        private void OnLobbyReplyJoinOrCreateRoomFailed(int errorCode)
        {
            _errorCode = errorCode;

            Debug.LogError($"[FN_ClientFSM]: failed to join or create room - error code = {_errorCode}");

            _localDataBlackBoard.TryAddData(FN_ClientConstants.FN_ClientKey_RequestErrorCode, _errorCode);
            _localEventNotifier.NotifyEvent(EventConstants.OnStateComplete, false);
        }
        #endregion

        #region CHANGE_SERVER
        private void StopDirectCoroutine()
        {
            // Nothing to stop when no redirect is running; clearing the field afterwards lets
            // RedirectToGameServer, Enter and Exit call this freely.
            if (_redirectToGameServerCoroutine == null) return;

            StopCoroutine(_redirectToGameServerCoroutine);
            _redirectToGameServerCoroutine = null;
        }

        private void RedirectToGameServer()
        {
            StopDirectCoroutine();
            _redirectToGameServerCoroutine = StartCoroutine(RedirectToGameServerIEnum());
        }

        private IEnumerator RedirectToGameServerIEnum()
        {
            // disconnect from current server
            _localClientManager.StopConnection();
            // waitting until client stopped
            float tempTimeOutTimer = 0f;
            // The state is read once before the loop, so an already stopped client skips the wait.
            // Each frame adds Time.deltaTime; with the default 10 seconds at 60 frames per second
            // the loop gives up after about 600 frames.
            LocalConnectionState tempLocalConnState = _localTransporter.GetConnectionState(false);
            while (tempLocalConnState != LocalConnectionState.Stopped)
            {
                tempTimeOutTimer += Time.deltaTime;

                tempLocalConnState = _localTransporter.GetConnectionState(false);

                if (tempTimeOutTimer >= _maxTimeOut)
                {
                    _errorCode = 1;

                    Debug.LogError($"[FN_ClientFSM]: disconnect from the lobby server timed out...");
                    _localDataBlackBoard.TryAddData(FN_ClientConstants.FN_ClientKey_RequestErrorCode, _errorCode);
                    _localEventNotifier.NotifyEvent(EventConstants.OnStateComplete, false);
                    yield break;
                }

                yield return null;
            }

            // get saved game server info from blackboard
            if (!_localDataBlackBoard.TryGetData(FN_ClientConstants.FN_ClientKey_CurrentServerInfo, out object gameServerInfoObject))
            {
                _errorCode = 8;

                Debug.LogError($"[FN_ClientFSM]: game server info not found...");
                _localDataBlackBoard.TryAddData(FN_ClientConstants.FN_ClientKey_RequestErrorCode, _errorCode);
                _localEventNotifier.NotifyEvent(EventConstants.OnStateComplete, false);
                yield break;
            }

            // wait 1second
            yield return new WaitForSeconds(1f);

            // try connect to target room and wait for connection complete
            _targetGameServerInfo = gameServerInfoObject as ServerInfo;
            _localClientManager.StartConnection(
                string.IsNullOrEmpty(_targetGameServerInfo.serverAddress) ? "localhost" : _targetGameServerInfo.serverAddress,
                _targetGameServerInfo.serverPort
            );
            // waitting until client started
            tempTimeOutTimer = 0f;
            tempLocalConnState = _localTransporter.GetConnectionState(false);
            // Same bounded wait as the disconnect, this time for Started; the timer was reset
            // above, so each wait gets its own _maxTimeOut.
            while (tempLocalConnState != LocalConnectionState.Started)
            {
                tempTimeOutTimer += Time.deltaTime;

                tempLocalConnState = _localTransporter.GetConnectionState(false);

                if (tempTimeOutTimer >= _maxTimeOut)
                {
                    _errorCode = 1;

                    Debug.LogError($"[FN_ClientFSM]: connect to game server timed out...");
                    _localDataBlackBoard.TryAddData(FN_ClientConstants.FN_ClientKey_RequestErrorCode, _errorCode);
                    _localEventNotifier.NotifyEvent(EventConstants.OnStateComplete, false);
                    yield break;
                }

                yield return null;
            }

            // _errorCode is still 0 here, so Exit will raise the joined event with
            // _targetGameServerInfo.
            _localEventNotifier.NotifyEvent(EventConstants.OnStateComplete, true);
        }
        #endregion
    }
}

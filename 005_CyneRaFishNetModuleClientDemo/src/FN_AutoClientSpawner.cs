/*
 * Runs one client automatically through three stages: connecting to the lobby, creating or joining
 * a game room, and requesting a networked object. A single coroutine started in Start drives the
 * stages. Before each stage's call to `_localClient`, the coroutine sets `_localState` to a
 * waiting value. It then polls every frame until the event handler moves the state forward. The
 * handler advances the state only when it holds the matching waiting value, so events arriving out
 * of order are ignored. Each wait gives up after `_timeOutLimit` seconds, logging an error and
 * ending the coroutine. Random 1–3 second pauses separate the stages.
 */
using Custom.Editor;
using Custom.PriorityEventService;

using FishNet;
using FishNet.Transporting;

using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using CyneRa.FishNetModule.Common;

namespace CyneRa.FishNetModule.Client.Demo
{
    public class FN_AutoClientSpawner : MonoBehaviour
    {
        // --------------------[Inspector Properties]

        #region Inspector Editor Properties

        [Header("Components")]
        [SerializeField] private FN_ClientFSM _localClient;
        /// <summary>
        /// Source of the lobby-connected, room-joined and object-spawned events that move
        /// `_localState` forward.
        /// </summary>
        [SerializeField] private EventNotifier _externalEventNotifier;
        
        [Header("Settings")]
        [SerializeField] private ServerInfo _targeLobbyInfo;
        [SerializeField] private string _defaultRoomName;
        /// <summary>
        /// Seconds each wait loop may last, counted separately per stage; with 30, the lobby, room
        /// and spawn waits each get up to 30 seconds.
        /// </summary>
        float _timeOutLimit = 30.0f;

        [Header("Runtime")]
        [InspectorReadOnly][SerializeField] private AutoSpawnerStatusType _localState;

        #endregion

        // --------------------[Private Variables]

        #region Private Variables

        Coroutine _autoConnectServerCorotuine;

        #endregion

        // --------------------[Inner Classes / Enums]

        #region Client Status

        enum AutoSpawnerStatusType
        {
            /// <summary>
            /// Default value before the coroutine first sets Initializing.
            /// </summary>
            None,

            Initializing,
            JoiningLobbyServer,
            OnLobbyJoined,

            DelayJoinRoom,
            JoiningGameRoom,
            OnGameRoomJoined,

            DelaySpawnAutoClient,
            RequestingClientObject,
            AutoClientSpawned,
        }

        #endregion

        // --------------------[Unity Injections]

        #region Unity Native Methods 

        private void Start()
        {
            // The listener is attached before the coroutine starts so no stage event can be
            // missed.
            InitListener(true);
            InitAutoJoinServerProcess();
        }

        private void OnDestroy()
        {
            InitListener(false);
        }

        #endregion

        // --------------------[Private Methods]

        #region Event Service 

        private void InitListener(bool isAdd)
        {
            // Removing first prevents a double subscription; with false, the handler is only
            // detached.
            _externalEventNotifier.OnEventNotified -= OnExternalEventNotified;

            if (isAdd == false) { return; }
            _externalEventNotifier.OnEventNotified += OnExternalEventNotified;
        }

        private void OnExternalEventNotified(string eventName, object eventData)
        {
            if (string.IsNullOrEmpty(eventName)) { return; }

            switch (eventName)
            {
                case FN_ClientEvent_Common.FN_ClientEvent_OnLobbyServerConnected:
                    // A lobby event outside the lobby wait is ignored, for example one arriving
                    // after a timeout has already left the state elsewhere.
                    if (_localState != AutoSpawnerStatusType.JoiningLobbyServer) { break; }

                    _localState = AutoSpawnerStatusType.OnLobbyJoined;               
                    break;

                case FN_ClientEvent_Common.FN_ClientEvent_OnGameRoomJoined:
                    if (_localState != AutoSpawnerStatusType.JoiningGameRoom) { break; }

                    _localState = AutoSpawnerStatusType.OnGameRoomJoined;              
                    break;

                case FN_Event_Common.FN_Event_OnNetworkObjectSpawned:
                    
                    // Any spawn event ends the wait; the object in the payload is not inspected.
                    if (_localState != AutoSpawnerStatusType.RequestingClientObject) { break; }
                    _localState = AutoSpawnerStatusType.AutoClientSpawned;

                    break;
            }
        }

        #endregion

        #region Process Flows 

        private void InitAutoJoinServerProcess()
        {
            // Stops a running coroutine so two runs never write `_localState` at the same time.
            if (_autoConnectServerCorotuine != null)
            {
                StopCoroutine(_autoConnectServerCorotuine);
                _autoConnectServerCorotuine = null;
            }

            _autoConnectServerCorotuine = StartCoroutine(InitAutoJoinServerProcessIEum());
        }

        private IEnumerator InitAutoJoinServerProcessIEum()
        {
            #region Prepare For Connection

            Debug.Log("[<color=blue>FN_AutoClientSpawner</color>]: <color=green> initializing auto client spawner</color>");

            _localState = AutoSpawnerStatusType.Initializing;
            // The lobby address is stored with the IPv6 address type before any connection
            // attempt.
            _localClient.SetLobbyAddress(
                _targeLobbyInfo.serverAddress,
                _targeLobbyInfo.serverPort,
                IPAddressType.IPv6);
            
            yield return new WaitForSeconds(UnityEngine.Random.Range(1.0f, 3.0f));

            #endregion

            #region Connecting Lobby Server

            Debug.Log("[<color=blue>FN_AutoClientSpawner</color>]: <color=green> joining lobby server...</color>");

            // The state is set before the connect call so an event raised during that call still
            // finds the waiting value.
            _localState = AutoSpawnerStatusType.JoiningLobbyServer;
            _localClient.ConnectToLobbyServer(null);

            float tempTimer = 0.0f;

            // Polls once per frame; `tempTimer` adds scaled `Time.deltaTime`, so the timeout
            // counts game time, not real time.
            while (_localState != AutoSpawnerStatusType.OnLobbyJoined)
            {
                tempTimer += Time.deltaTime;

                if (tempTimer > _timeOutLimit)
                {
                    Debug.LogError("[FN_AutoClientSpawner]: connection time out, process abort...");
                    // Ending here leaves `_localState` at JoiningLobbyServer, so a late lobby
                    // event still sets OnLobbyJoined, but nothing continues the process.
                    yield break;
                }

                yield return null;
            }

            Debug.Log("[<color=blue>FN_AutoClientSpawner</color>]: <color=green> lobby connected.</color>");

            #endregion

            #region Connecting Game Server

            yield return new WaitForSeconds(UnityEngine.Random.Range(1.0f, 3.0f));
            Debug.Log("[<color=blue>FN_AutoClientSpawner</color>]: <color=green> joining game server...</color>");

            _localState = AutoSpawnerStatusType.JoiningGameRoom;

            // Three fixed key/value pairs sent with the room request as custom room data.
            Dictionary<string, string> defaultCustomRoomData = new Dictionary<string, string>()
            {
                {"Test01", "Value01"},
                {"Test02", "Value02"},
                {"Test03", "Value03"}
            };

            _localClient.CreateOrJoinGameRoom(
                _defaultRoomName,
                28,
                true,
                defaultCustomRoomData
                );

            // The timer is reset so the room wait gets its own full `_timeOutLimit`.
            tempTimer = 0.0f;

            while (_localState != AutoSpawnerStatusType.OnGameRoomJoined)
            {
                tempTimer += Time.deltaTime;

                if (tempTimer > _timeOutLimit)
                {
                    Debug.LogError("[FN_AutoClientSpawner]: connection time out, process abort...");
                    yield break;
                }

                yield return null;
            }

            Debug.Log("[<color=blue>FN_AutoClientSpawner</color>]: <color=green> room " + _defaultRoomName + " connected.</color>");

            #endregion

            #region Spawn Object

            yield return new WaitForSeconds(UnityEngine.Random.Range(1.0f, 3.0f));
            Debug.Log("[<color=blue>FN_AutoClientSpawner</color>]: <color=green> requesting client object...</color>");

            // Each position axis is drawn from -2 to 2, each Euler angle from -180 to 180 degrees,
            // and each scale axis from 0.5 to 2.
            Vector3 posOffset = new Vector3(UnityEngine.Random.Range(-2.0f, 2.0f), UnityEngine.Random.Range(-2.0f, 2.0f), UnityEngine.Random.Range(-2.0f, 2.0f));
            Vector3 rotOffset = new Vector3(UnityEngine.Random.Range(-180.0f, 180.0f), UnityEngine.Random.Range(-180.0f, 180.0f), UnityEngine.Random.Range(-180.0f, 180.0f));
            Vector3 scaleOffset = new Vector3(UnityEngine.Random.Range(0.5f, 2.0f), UnityEngine.Random.Range(0.5f, 2.0f), UnityEngine.Random.Range(0.5f, 2.0f));

            // Set before SpawnObject for the same reason as the earlier stages: a spawn event
            // raised inside the call must find RequestingClientObject.
            _localState = AutoSpawnerStatusType.RequestingClientObject;
            _localClient.SpawnObject(new FN_ClientNetworkObjectData()
            {
                uniqueId = Guid.NewGuid().ToString(),
                objectId = "benchmarkObject",
                syncTransform = true,
                syncAnimator = true,
                position = posOffset,
                rotation = Quaternion.Euler(rotOffset),
                scale = scaleOffset
            });

            tempTimer = 0.0f;

            // This is the last wait; once it passes, only the completion log remains and the
            // coroutine ends.
            while (_localState != AutoSpawnerStatusType.AutoClientSpawned)
            {
                tempTimer += Time.deltaTime;

                if (tempTimer > _timeOutLimit)
                {
                    Debug.LogError("[FN_AutoClientSpawner]: connection time out, process abort...");
                    yield break;
                }

                yield return null;
            }

            Debug.Log("[<color=blue>FN_AutoClientSpawner</color>]: <color=green>auto client spawn completed...</color>");

            #endregion
        }

        #endregion
    }
}

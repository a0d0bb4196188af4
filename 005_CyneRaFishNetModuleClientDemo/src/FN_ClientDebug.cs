/*
 * Keeps a short on-screen log of client networking events and attaches a demo animator to newly
 * spawned objects that sync animation. One handler listens on two event notifiers. For each
 * recognised key it appends a timestamped line to `_debugConsoleLogs`. OnGUI trims the oldest line
 * and draws the rest as a single label. On a spawn, the handler also instantiates
 * `_animatorDemoPrefab` under the object and passes its Animator to the object's
 * `FN_ClientNetworkAnimator`, when that component exists and the object's data asks for animator
 * sync.
 */
using System.Collections.Generic;

using Custom.Editor;
using Custom.PriorityEventService;

using FishNet.Connection;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using FishNet.Transporting;

using UnityEngine;

using CyneRa.FishNetModule.Common;

namespace CyneRa.FishNetModule.Client.Demo
{
    public class FN_ClientDebug : MonoBehaviour
    {
        // --------------------[Inspector Properties]

        #region Inspector Editor Properties

        [Header("Components")]
        [SerializeField] private EventNotifier _externalEventNotifier;
        /// <summary>
        /// Listens with the same handler as `_externalEventNotifier`, so a key raised on either
        /// notifier is logged.
        /// </summary>
        [SerializeField] private EventNotifier _customContentEventNotifier;
        /// <summary>
        /// Instantiated once for each spawned object that syncs its animator; it must carry an
        /// Animator component for SetAnimator to receive one.
        /// </summary>
        [SerializeField] private GameObject _animatorDemoPrefab;
        [SerializeField] private DataBlackboard _externalDataBlackBoard;

        /// <summary>
        /// The timestamped lines shown by OnGUI, oldest first.
        /// </summary>
        [Header("Runtime Datas")]
        [InspectorReadOnly][SerializeField] private List<string> _debugConsoleLogs = new List<string>();

        #endregion

        // --------------------[UI Visible]

        #region UI Visible

        private void OnGUI()
        {
            // At most one line is removed per OnGUI call: with 5 lines the oldest is dropped and 4
            // are drawn, and if several lines arrive between calls they are trimmed one per call.
            if (_debugConsoleLogs.Count >= 5)
            {
                _debugConsoleLogs.RemoveAt(0);
            }

            // Screen rectangle 800 by 500 pixels, placed 5 pixels from the top-left corner.
            Rect debugConsoleRect = new Rect(5, 5, 800, 500);
            string logContent = string.Empty;

            if (_debugConsoleLogs == null) { return; }

            if (_debugConsoleLogs.Count == 0) { return; }
            foreach (string text in _debugConsoleLogs)
            {
                // Lines are joined with the platform newline so the label shows one entry per row.
                logContent += text + System.Environment.NewLine;
            }

            GUI.Label(debugConsoleRect, logContent);
        }

        #endregion

        // --------------------[Unity Injections]

        #region Unity Native Methods

        private void Awake()
        {
            InitClientSideEventListeners(true);
        }

        private void OnDestroy()
        {
            InitClientSideEventListeners(false);
        }

        #endregion

        // --------------------[Event Service]

        #region Event Service 

        private void InitClientSideEventListeners(bool isAdd)
        {
            // Both notifiers are detached before any attach, so repeated calls with true never add
            // the handler twice.
            _externalEventNotifier.OnEventNotified -= OnExternalEventNotified;
            _customContentEventNotifier.OnEventNotified -= OnExternalEventNotified;

            if (isAdd == false) { return; }
            _externalEventNotifier.OnEventNotified += OnExternalEventNotified;
            _customContentEventNotifier.OnEventNotified += OnExternalEventNotified;
        }

        private void OnExternalEventNotified(string key, object eventData)
        {
            if (string.IsNullOrEmpty(key)) { return; }

            switch (key)
            {
                case FN_ClientEvent_Common.FN_ClientEvent_OnLobbyServerConnected:

                    // Timestamps use two-digit year, month, day, hour, minute and second joined by
                    // dashes.
                    _debugConsoleLogs.Add("[" + System.DateTime.Now.ToString("yy-MM-dd-HH-mm-ss") + "][FN_Client]: connected to LobbyServer");
                    break;

                case FN_ClientEvent_Common.FN_ClientEvent_OnRecevieRequestReply:

                    // The payload is read as a GameServerRequest, and its game server name and
                    // address are logged.
                    GameServerRequest gameRequest = eventData as GameServerRequest;
                    _debugConsoleLogs.Add("[" + System.DateTime.Now.ToString("yy-MM-dd-HH-mm-ss") + "][FN_Client]: received reply to join " + gameRequest.gameServerInfo.serverName + " with address " + gameRequest.gameServerInfo.serverAddress);
                    break;

                case FN_ClientEvent_Common.FN_ClientEvent_OnGameRoomJoined:

                    ServerInfo joinedRoomInfo = eventData as ServerInfo;
                    _debugConsoleLogs.Add("[" + System.DateTime.Now.ToString("yy-MM-dd-HH-mm-ss") + "][FN_Client]: joined room " + joinedRoomInfo.serverName);
                    break;

                case FN_ClientEvent_Common.FN_ClientEvent_OnJoinGameRoomFailed:

                    // The payload is unboxed as an int error code.
                    int errorCode = (int)eventData;
                    _debugConsoleLogs.Add(string.Format("[{0}][FN_Client]: failed to join room, error code = {1}", System.DateTime.Now.ToString("yy-MM-dd-HH-mm-ss"), errorCode));
                    break;

                case FN_ClientEvent_Common.FN_ClientEvent_OnConnectionStateChanged:

                    // The payload is cast to ConnectionStatusType, and string.Format writes the
                    // enum value into the line.
                    ConnectionStatusType testData = (ConnectionStatusType)eventData;
                    _debugConsoleLogs.Add(string.Format("[{0}][FN_Client]: connection status changed to - {1}", System.DateTime.Now.ToString("yy-MM-dd-HH-mm-ss"), testData));
                    break;

                case FN_Event_Common.FN_Event_OnNetworkObjectSpawned:

                    FN_ClientNetworkObject spawnedObject = (FN_ClientNetworkObject)eventData;
                    // The animator is attached before the spawn line is logged.
                    HandlesAnimator(spawnedObject);
                    _debugConsoleLogs.Add(string.Format("[{0}][FN_Client]: object {1} from owner {2} spawned...", System.DateTime.Now.ToString("yy-MM-dd-HH-mm-ss"), spawnedObject.ObjectId, spawnedObject.OwnerId));
                    break;

                case FN_Event_Common.FN_Event_OnNetworkObjectDeSpawned:

                    FN_ClientNetworkObject despawnedObject = (FN_ClientNetworkObject)eventData;
                    _debugConsoleLogs.Add(string.Format("[{0}][FN_Client]: object {1} from owner {2} de-spawned...", System.DateTime.Now.ToString("yy-MM-dd-HH-mm-ss"), despawnedObject.ObjectId, despawnedObject.OwnerId));
                    break;

                case FN_ClientEvent_Common.FN_RPC_ClientEvent_OnCustomContentCalled:

                    (string callCode, RPCTargetType targetType, NetworkConnection senderId)? testCall =
                        eventData as (string callCode, RPCTargetType targetType, NetworkConnection senderId)?;

                    if (testCall == null) { return; }
                    if (testCall == null) { return; }
                    // A null sender prints an empty string; otherwise ClientId is cast to object
                    // so both branches of the conditional share a type.
                    _debugConsoleLogs.Add(string.Format("[{0}][FN_Client]: received custom call {1} | {2} | from clientId = {3}", System.DateTime.Now.ToString("yy-MM-dd-HH-mm-ss"), testCall.Value.callCode, testCall.Value.targetType, (testCall.Value.senderId == null) ? string.Empty : (object)testCall.Value.senderId.ClientId));
                    break;

                case FN_ClientEvent_Common.FN_ClientEvent_OnNetworkPlayerListChanged:
                    // Only the number of entries in the player dictionary is logged.
                    SyncDictionary<int, GameRoomPlayerInfo> tempData1 = (SyncDictionary<int, GameRoomPlayerInfo>)eventData;
                    if (tempData1 == null) { return; }

                    _debugConsoleLogs.Add(string.Format("[{0}][FN_Client]: player info updated | {1} |", System.DateTime.Now.ToString("yy-MM-dd-HH-mm-ss"), tempData1.Count));
                    break;

                // This key is matched by its literal text.
                case "FN_RPC_ClientEvent_OnNetworkBlackboardDataChanged":
                    SyncDictionary<int, FN_SharedDataBucket> tempData2 = (SyncDictionary<int, FN_SharedDataBucket>)eventData;
                    if (tempData2 == null) { return; }

                    _debugConsoleLogs.Add(string.Format("[{0}][FN_Client]: custom data updated | {1} |", System.DateTime.Now.ToString("yy-MM-dd-HH-mm-ss"), tempData2.Count));
                    break;
            }
        }

        /// <summary>
        /// Attaches the demo animator only when the object exists, has LocalData with
        /// `syncAnimator` set, and carries an `FN_ClientNetworkAnimator`; otherwise it does
        /// nothing.
        /// </summary>
        private void HandlesAnimator(FN_ClientNetworkObject spawnedNetworkObject)
        {
            if (spawnedNetworkObject == null) { return; }
            if (spawnedNetworkObject.LocalData == null) { return; }

            if (spawnedNetworkObject.LocalData.syncAnimator == false) { return; }
            FN_ClientNetworkAnimator spawnedNetworkAnimator = spawnedNetworkObject.GetComponent<FN_ClientNetworkAnimator>();
            if (spawnedNetworkAnimator == null) { return; }

            // Instantiated as a child of the spawned object's transform, so the instance moves
            // with that object.
            GameObject animObjectInstance = GameObject.Instantiate(_animatorDemoPrefab, spawnedNetworkObject.transform);

            Animator animatorComponent = animObjectInstance.GetComponent<Animator>();
            // The network animator component receives the Animator from the new instance.
            spawnedNetworkAnimator.SetAnimator(animatorComponent);
        }

        #endregion
    }
}

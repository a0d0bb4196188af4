/*
 * IMGUI debug panel that drives an FN_ClientFSM: three text fields (a shared text value, lobby
 * address, port) plus buttons to connect, request a room, disconnect, spawn an object, send a
 * custom call, update player info and add or remove custom data. Each OnGUI pass draws the fields,
 * then the buttons in a fixed order. Connect Server is always shown; Request Room only while
 * ConnectedToLobby; the other buttons while ConnectedToLobby or ConnectedToGame. _textValue is
 * reused as room name, object id, call payload, player info and custom-data key and value. A
 * context menu entry switches the transport to None.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Custom.PriorityEventService;
using FishNet.Connection;
using FishNet.Object.Synchronizing;
using FishNet.Transporting;
using CyneRa.FishNetModule.Common;
using UnityEngine;

namespace CyneRa.FishNetModule.Client.Demo
{
    public class FN_ClientDebug_Inputs : MonoBehaviour
    {
        // ---------------------------------------------------
        // serialize fields
        // ---------------------------------------------------
        #region Serialize Fields
        [Header("Components")] 
        [SerializeField] private FN_ClientFSM _client;
        [SerializeField] private DataBlackboard _externalBlackBoard;

        [Header("Settings")] 
        [SerializeField] private Rect _inputTextRect = new Rect(10, 70, 200, 50);
        [SerializeField] private Rect _inputServerAddressRect = new Rect(10, 140, 200, 50);
        [SerializeField] private Rect _inputServerPortRect = new Rect(10, 210, 200, 30);
        [SerializeField] private Rect _joinServerBtnRect = new Rect(10, 300, 200, 50);
        [SerializeField] private Rect _joinGameBtnRect = new Rect(10, 370, 200, 50);
        [SerializeField] private Rect _disconnectBtnRect = new Rect(210, 300, 200, 50);
        [SerializeField] private Rect _customCallBtnRect = new Rect(10, 440, 200, 50);

        [SerializeField] private Rect _updatePlayerInfoBtnRect = new Rect(210, 440, 200, 50);
        [SerializeField] private Rect _updateCustomDataBtnRect = new Rect(410, 440, 200, 50);
        [SerializeField] private Rect _removeCustomDataEntryBtnRect = new Rect(610, 440, 200, 50);
        [SerializeField] private Rect _spawnObjectBtnRect = new Rect(10, 510, 200, 50);

        [SerializeField] private RPCTargetType _rpcTargetType = RPCTargetType.Server;
        [SerializeField] private string _textValue = "Test";

        [SerializeField] private string _lobbyAddress = "localhost";
        [SerializeField] private string _serverPortText = "7770";
        #endregion

        // ---------------------------------------------------
        // event methods
        // ---------------------------------------------------
        #region Event Methods
        private void OnGUI()
        {
            // Fields come first so a button pressed in the same pass already uses any text just
            // typed.
            DebugInput_ServerAddress();
            
            DebugButton_ConnectToServer();
            DebugButton_RequestGameRoom();
            DebugButton_Disconnect();
            
            DebugButton_SpawnObjectWithData();
            
            DebugButton_CustomCall();

            DebugButton_UpdatePlayerInfo();
            DebugButton_UpdateCustomData();
            DebugButton_RemoveCustomDataEntry();
        }

        /// <summary>
        /// Compares field values before and after drawing and pushes any address or port change to
        /// SetLobbyAddress in the same pass.
        /// </summary>
        private void DebugInput_ServerAddress()
        {
            // Get the old values
            var oldAddress = _lobbyAddress;
            ushort oldPort;
            // If the port text does not parse, oldPort stays 0 and an address change waits until
            // the port text parses again.
            var oldPortValid = ushort.TryParse(_serverPortText, out oldPort);

            // Draw the new widget
            _textValue = GUI.TextField(_inputTextRect, _textValue);
            // TextField returns the edited string, so reassigning the fields is what lets the
            // before/after comparison see an edit.
            _lobbyAddress = GUI.TextField(_inputServerAddressRect, _lobbyAddress);
            _serverPortText = GUI.TextField(_inputServerPortRect, _serverPortText);

            // Address was modified
            if (oldAddress != _lobbyAddress && oldPortValid)
            {
                Debug.Log("[FN_ClientDebug_Inputs]: modified the lobby server address.");
                _client.SetLobbyAddress(_lobbyAddress, oldPort, IPAddressType.IPv6);
            }

            // Port was modified
            ushort newPort;
            // Example: port text changed from "7770" to "7771" sends the current address with
            // 7771; text such as "abc" fails to parse and sends nothing. If address and port both
            // change in one pass, SetLobbyAddress is called twice, the second time with the new
            // port.
            if (ushort.TryParse(_serverPortText, out newPort) && oldPort != newPort)
            {
                Debug.Log("[FN_ClientDebug_Inputs]: modified the lobby server address.");
                _client.SetLobbyAddress(_lobbyAddress, newPort, IPAddressType.IPv6);
            }
        }

        private void DebugButton_ConnectToServer()
        {
            if (GUI.Button(_joinServerBtnRect, "Connect Server") == false) return;

            _client.ConnectToLobbyServer();
        }

        private void DebugButton_RequestGameRoom()
        {
            // check connection status
            if (_client.ConnectionStatus != ConnectionStatusType.ConnectedToLobby) return;

            if (GUI.Button(_joinGameBtnRect, "Request Room") == false) return;

            // The three filter pairs are fixed and sent with every request.
            var filters = new Dictionary<string, string>
            {
                { "Test01", "Value01" },
                { "Test02", "Value02" },
                { "Test03", "Value03" },
            };

            _client.CreateOrJoinGameRoom(_textValue, 28, true, filters);
        }

        private void DebugButton_Disconnect()
        {
            // Disconnect is offered only while connected to the lobby or to a game.
            if (_client.ConnectionStatus != ConnectionStatusType.ConnectedToLobby &&
                _client.ConnectionStatus != ConnectionStatusType.ConnectedToGame) return;

            if (GUI.Button(_disconnectBtnRect, "Disconnect") == false) return;

            _client.DisconnectFromServer();
        }

        private void DebugButton_SpawnObjectWithData()
        {
            // check connection status
            if (_client.ConnectionStatus != ConnectionStatusType.ConnectedToLobby &&
                _client.ConnectionStatus != ConnectionStatusType.ConnectedToGame) return;

            if (GUI.Button(_spawnObjectBtnRect, "SpawnObject") == false) return;

            // Each axis is drawn separately: position in [-2, 2], Euler angles in [-180, 180]
            // turned into a quaternion below, and scale in [0.5, 2].
            var randPosition = new Vector3(UnityEngine.Random.Range(-2.0f, 2.0f), UnityEngine.Random.Range(-2.0f, 2.0f),
                UnityEngine.Random.Range(-2.0f, 2.0f));
            var randRotation = new Vector3(UnityEngine.Random.Range(-180.0f, 180.0f),
                UnityEngine.Random.Range(-180.0f, 180.0f), UnityEngine.Random.Range(-180.0f, 180.0f));
            var randScale = new Vector3(UnityEngine.Random.Range(0.5f, 2.0f), UnityEngine.Random.Range(0.5f, 2.0f),
                UnityEngine.Random.Range(0.5f, 2.0f));

            // A fresh Guid string gives each press its own uniqueId, while objectId comes from the
            // shared text field, so repeated presses share an objectId.
            var objectData = new FN_ClientNetworkObjectData
            {
                uniqueId = Guid.NewGuid().ToString(),
                objectId = _textValue,
                syncTransform = true,
                syncAnimator = true,
                position = randPosition,
                rotation = Quaternion.Euler(randRotation),
                scale = randScale
            };
            _client.SpawnObject(objectData);
        }

        private void DebugButton_CustomCall()
        {
            // check connection status
            if (_client.ConnectionStatus != ConnectionStatusType.ConnectedToLobby &&
                _client.ConnectionStatus != ConnectionStatusType.ConnectedToGame) return;

            if (GUI.Button(_customCallBtnRect, "CustomCall") == false) return;

            object data;
            // The target connection comes from the player list stored on the blackboard; if the
            // key is missing, the list holds one entry or fewer, or the first id has no client
            // entry, targetConnection stays null.
            var result = _externalBlackBoard.TryGetData("FN_DataKey_PlayerList", out data);
            NetworkConnection targetConnection = null;
            if (result && data != null)
            {
                var sourceList = (SyncDictionary<int, GameRoomPlayerInfo>)data;
                if (sourceList != null && sourceList.Count > 1)
                {
                    // Takes the first key the Keys enumeration yields, copied into a list first.
                    var firstId = new List<int>(sourceList.Keys).FirstOrDefault();

                    if (_client.LocalClientManager.Clients.ContainsKey(firstId))
                    {
                        targetConnection = _client.LocalClientManager.Clients[firstId];
                    }
                }
            }

            // The call goes out with the chosen _rpcTargetType whether or not a target connection
            // was found.
            _client.SendCustomCalls(_textValue, _rpcTargetType, targetConnection);
        }

        private void DebugButton_UpdatePlayerInfo()
        {
            if (_client.ConnectionStatus != ConnectionStatusType.ConnectedToLobby &&
                _client.ConnectionStatus != ConnectionStatusType.ConnectedToGame) return;

            if (GUI.Button(_updatePlayerInfoBtnRect, "UpdatePlayerInfo") == false) return;

            // The shared text field is the whole player-info payload.
            _client.AddOrUpdatePlayerInfo(_textValue);
        }

        private void DebugButton_UpdateCustomData()
        {
            // check connection status
            if (_client.ConnectionStatus != ConnectionStatusType.ConnectedToLobby &&
                _client.ConnectionStatus != ConnectionStatusType.ConnectedToGame) return;

            // check button status
            if (GUI.Button(_updateCustomDataBtnRect, "UpdateCustomData") == false) return;

            // A single entry whose key and jsonData are both the text value, so the matching
            // remove button below can remove it with the same text.
            var newData = new Dictionary<string, CustomDataContainer>
            {
                { _textValue, new CustomDataContainer { jsonData = _textValue } }
            };

            _client.AddOrUpdateCustomData(newData);
        }

        private void DebugButton_RemoveCustomDataEntry()
        {
            // check connection status
            if (_client.ConnectionStatus != ConnectionStatusType.ConnectedToLobby &&
                _client.ConnectionStatus != ConnectionStatusType.ConnectedToGame) return;

            // check button status
            if (GUI.Button(_removeCustomDataEntryBtnRect, "RemoveCustomDataEntry") == false) return;

            // Removes the custom-data entry whose key equals the current text value.
            _client.RemoveCustomDataEntry(_textValue);
        }
        #endregion

        // ---------------------------------------------------
        // other methods
        // ---------------------------------------------------
        #region Other Methods
        [ContextMenu("DebugButton_SetOffline")]
        private void DebugButton_SetOffline() => _client.SetTransporter(ClientTransportType.None);
        #endregion
    }
}

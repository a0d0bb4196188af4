/*
 * Connects the scene's named events to the FishNet client state machine that this class extends.
 * Requests that arrive through OnExternalEventNotified are unpacked from eventData and turned into
 * base-class calls: connecting, joining a room, spawning, sharing player data or sending custom
 * RPCs. Network notifications that arrive through OnCustomContentEventNotified are copied into
 * plain dictionaries, cached on _planetCollabBlackBoard under fixed keys, and re-raised through
 * _externalEventNotifier, so listeners get ordinary Dictionary values rather than SyncDictionary
 * ones. The blackboard is the shared state: it holds the local shared-data dictionary, the player
 * list, everyone's shared data, and, while a client runs, the local client id and connection.
 */
using System;
using FishNet.Connection;
using FishNet.Object.Synchronizing;
using CyneRa.FishNetModule.Client;
using CyneRa.FishNetModule.Common;
using Custom.PriorityEventService;
using System.Collections.Generic;
using UnityEngine;

namespace CyneRa.PlanetCollabScene
{
    public class PlanetCollabFishNetHandler : FN_ClientFSM
    {
        #region Components

        /// <summary>
        /// The blackboard keeps this handler's state between events; every key this class reads or
        /// writes starts with PlanetCollab_.
        /// </summary>
        [Header("Planet Components")]
        [SerializeField] private DataBlackboard _planetCollabBlackBoard;

        #endregion
        
        #region External Event Management
        
        /// <summary>
        /// The base handler runs first for every event, even one with an empty name, so this
        /// override only adds the PlanetCollab cases; names that match no case do nothing here.
        /// </summary>
        protected override void OnExternalEventNotified(string eventName, object eventData)
        {
            base.OnExternalEventNotified(eventName, eventData);
            if (string.IsNullOrEmpty(eventName)) return;

            switch (eventName)
            {
                case "PlanetCollab_TryConnectToFishNetLobby":
                    // A payload that is not a ServerInfo reaches ConnectToLobbyServer as null,
                    // because as yields null instead of throwing.
                    ConnectToLobbyServer(eventData as ServerInfo);
                    break;
                
                case "PlanetCollab_TryCreateOrJoinGameRoom":
                    var createOrJoinRequest = eventData as CreateOrJoinRoomRequest;
                    // A wrong or missing payload is dropped silently here, unlike the lobby case,
                    // which still makes the call.
                    if (createOrJoinRequest == null) return;
                    CreateOrJoinGameRoom(createOrJoinRequest.roomName, createOrJoinRequest.playerLimit, 
                        createOrJoinRequest.visibility, createOrJoinRequest.customSettings);
                    break;

                case "PlanetCollab_TryDisconnectFromServer":
                    DisconnectFromServer();
                    break;
                
                case "PlanetCollab_TrySpawnFishNetObject":
                    // This is a direct cast, so eventData must already be an
                    // FN_ClientNetworkObjectData; any other type throws InvalidCastException.
                    SpawnObject((FN_ClientNetworkObjectData) eventData);
                    break;
                
                case "PlanetCollab_TryAddOrUpdateLocalPlayerInfo":
                    var localPlayerName = eventData as string;
                    if (string.IsNullOrEmpty(localPlayerName)) return;
                    
                    AddOrUpdatePlayerInfo(localPlayerName);
                    break;
                
                case "PlanetCollab_TryUpdateLocalPlayerSharedData":
                    // The payload must be a boxed (string key, CustomDataContainer) tuple; any
                    // other type makes as return null, and the event is ignored.
                    var rawTuple = eventData as System.ValueTuple<string, CustomDataContainer>?;
                    if(rawTuple == null) return;
                    if (!rawTuple.HasValue) return;
                    
                    // The whole accumulated dictionary is stored and sent, not just the changed
                    // entry: with {"color": A} stored and the event ("size", B), both TryAddData
                    // and AddOrUpdateCustomData get {"color": A, "size": B}.
                    var localSharedDatasToShare = new Dictionary<string, CustomDataContainer>();
                    if (!_planetCollabBlackBoard.TryGetData("PlanetCollab_GameRoom_LocalCustomDatasToShare", out var savedLocalCustomData))
                    {
                        localSharedDatasToShare = new Dictionary<string, CustomDataContainer>();
                    }
                    else
                    {
                        // This is a direct cast, so the value stored under this key must be a
                        // Dictionary<string, CustomDataContainer>.
                        localSharedDatasToShare = (Dictionary<string, CustomDataContainer>)savedLocalCustomData;
                    }

                    // A repeated key replaces its earlier container, so each key holds one value
                    // at most.
                    if (localSharedDatasToShare.ContainsKey(rawTuple.Value.Item1))
                    {
                        localSharedDatasToShare[rawTuple.Value.Item1] = rawTuple.Value.Item2;
                    }
                    else
                    {
                        localSharedDatasToShare.Add(rawTuple.Value.Item1, rawTuple.Value.Item2);   
                    }
                    
                    _planetCollabBlackBoard.TryAddData("PlanetCollab_GameRoom_LocalCustomDatasToShare", localSharedDatasToShare);
                    AddOrUpdateCustomData(localSharedDatasToShare);
                    break;
                
                case "PlanetCollab_TryRemoveLocalPlayerSharedData":
                    // Removal does nothing when the key is empty, when nothing is stored yet, when
                    // the stored value has another type, or when the key is absent;
                    // RemoveCustomDataEntry runs only after the entry was found locally.
                    var keyToRemove = eventData as string;
                    if(string.IsNullOrEmpty(keyToRemove))return;

                    if (!_planetCollabBlackBoard.TryGetData("PlanetCollab_GameRoom_LocalCustomDatasToShare",
                            out var localSharedData)) return;
                    if (localSharedData is not Dictionary<string,CustomDataContainer> asDictionary)return;

                    if (!asDictionary.ContainsKey(keyToRemove))return;

                    asDictionary.Remove(keyToRemove);
                    RemoveCustomDataEntry(keyToRemove);
                    break;
                
                case "PlanetCollab_UserAction_SendCustomRPC":
                    // The payload is a boxed (content, RPCTargetType) tuple, and SendCustomCalls
                    // always gets null as its third argument from this path.
                    var nullableTuple =
                        eventData as System.ValueTuple<string, RPCTargetType>?;

                    if (!nullableTuple.HasValue)
                            return;
                        
                        
                    var tuple = nullableTuple.Value;
                        
                    if (string.IsNullOrEmpty(tuple.Item1)) return;
                    
                    SendCustomCalls(tuple.Item1, tuple.Item2, null);
                    break;
            }
        }
        
        protected override void OnCustomContentEventNotified(string eventName, object eventData)
        {
            if (string.IsNullOrEmpty(eventName)) return;

            switch (eventName)
            {
                // Incoming custom RPCs arrive as (content, target type, sender connection) and are
                // decoded in HandlePlanetCollab_RPC_Calls.
                case "FN_RPC_ClientEvent_OnCustomContentCalled":
                    var nullableTuple =
                        eventData as System.ValueTuple<string, RPCTargetType, NetworkConnection>?;

                    if (!nullableTuple.HasValue)
                        return;
                        
                        
                    var tuple = nullableTuple.Value;
                    
                    HandlePlanetCollab_RPC_Calls(tuple.Item1, tuple.Item2, tuple.Item3);
                    break;

                case "FN_ClientEvent_OnNetworkPlayerListChanged":
                    // The SyncDictionary entries are copied one by one into a new Dictionary, so
                    // later changes to the SyncDictionary don't alter which entries the cached and
                    // broadcast value holds.
                    var playerListContainer = (SyncDictionary<int, GameRoomPlayerInfo>)eventData;
                    if(playerListContainer == null)return;
                    var playerList = new List<int>(playerListContainer.Keys);

                    var finalCachePlayerListDictionary = new Dictionary<int, GameRoomPlayerInfo>();
                    foreach (var playerKey in playerList)
                    {
                        var data = playerListContainer[playerKey];
                        finalCachePlayerListDictionary.Add(playerKey, data);
                    }
                    
                    _planetCollabBlackBoard.TryAddData("PlanetCollab_GameRoom_ActivePlayerList",
                        finalCachePlayerListDictionary);
                    _externalEventNotifier.NotifyEvent("PlanetCollab_RPC_OnNetworkPlayerListChanged",
                        finalCachePlayerListDictionary);
                    break;
                
                case "FN_RPC_ClientEvent_OnNetworkBlackboardDataChanged":
                    
                    // Each FN_SharedDataBucket is flattened with ToDictionary, which gives a
                    // nested map: a bucket holding "color" → A under key 3 becomes {3: {"color":
                    // A}}.
                    var newSharedData =
                        (SyncDictionary<int, FN_SharedDataBucket>)eventData;
                    if(newSharedData == null)return;
                    var dictionaryKeyList = new List<int>(newSharedData.Keys);
                    var dataByIdDictionary = new Dictionary<int, Dictionary<string, CustomDataContainer>>();
                    foreach (var playerKey in dictionaryKeyList)
                    {
                        var data = newSharedData[playerKey];
                        dataByIdDictionary.Add(playerKey, data.ToDictionary());
                    }

                    _planetCollabBlackBoard.TryAddData("PlanetCollab_GameRoom_AllSharedCustomDatas",
                        dataByIdDictionary);
                    _externalEventNotifier.NotifyEvent("PlanetCollab_RPC_OnNetworkBlackboardDataChanged",
                        dataByIdDictionary);
                    
                    break;
                
                // Network start and stop notifications are re-raised unchanged under the same
                // names.
                case "FN_ClientEvent_OnStartNetwork":
                    _externalEventNotifier.NotifyEvent("FN_ClientEvent_OnStartNetwork", eventData);
                    break;
                
                case "FN_ClientEvent_OnStopNetwork":
                    _externalEventNotifier.NotifyEvent("FN_ClientEvent_OnStopNetwork", eventData);
                    break;
                
                case "FN_ClientEvent_OnStartClient":
                    // The id and the connection are cached before the notification goes out, so
                    // listeners of FN_ClientEvent_OnStartClient can already read them from the
                    // blackboard.
                    _planetCollabBlackBoard.TryAddData("PlanetCollab_LocalFishNetClientId",
                        LocalClientManager.Connection.ClientId);
                    _planetCollabBlackBoard.TryAddData("PlanetCollab_LocalClientNetworkConnection",
                        LocalClientManager.Connection);
                    _externalEventNotifier.NotifyEvent("FN_ClientEvent_OnStartClient", eventData);
                    break;
                
                case "FN_ClientEvent_OnStopClient":
                    // Both entries are removed before listeners hear that the client stopped, so
                    // they find them already cleared.
                    _planetCollabBlackBoard.TryRemoveData("PlanetCollab_LocalFishNetClientId");
                    _planetCollabBlackBoard.TryRemoveData("PlanetCollab_LocalClientNetworkConnection");
                    _externalEventNotifier.NotifyEvent("FN_ClientEvent_OnStopClient", eventData);
                    break;
            }
        }

        #endregion

        #region Internal Event handling

        /// <summary>
        /// Turns raw RPC content into a scene event. The parsed payload's targetMethod becomes the
        /// event name, and the data is a (serializedParameters, targetType, senderConn) tuple that
        /// listeners must unpack. Content that parses to a null payload is dropped without a log.
        /// </summary>
        private void HandlePlanetCollab_RPC_Calls(string customContent, RPCTargetType targetType, NetworkConnection senderConn)
        {
            var payload = PlanetRPC_ContentPayload.ParseValue(customContent);
            if(payload == null) return;
            
            _externalEventNotifier.NotifyEvent(payload.targetMethod, 
                (payload.serializedParameters, targetType, senderConn));
        }

        #endregion
    }
}

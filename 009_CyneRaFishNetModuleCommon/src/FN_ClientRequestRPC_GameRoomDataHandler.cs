/*
 * Turns local named events into server RPCs that write a client's player name or custom data into
 * two synced dictionaries keyed by client id. The server changes these dictionaries and marks
 * entries dirty, and FishNet then replicates them. On clients, each completed batch of changes is
 * passed on as an external event and stored on the external blackboard under a fixed key.
 * Listeners are attached in OnStartNetwork and detached in OnStopNetwork. The server drops a
 * client's entries when its connection stops.
 */
using System.Collections.Generic;
using Custom.Editor;
using Custom.PriorityEventService;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using FishNet.Transporting;
using UnityEngine;

namespace CyneRa.FishNetModule.Common
{
	public class FN_ClientRequestRPC_GameRoomDataHandler : NetworkBehaviour
	{
		[Header("Components")]
		[SerializeField] private EventNotifier _rpcEventNotifier;
		[SerializeField] private EventNotifier _externalEventnotifier;
		[SerializeField] private DataBlackboard _externalDataBlackboard;

		[Header("Settings")]
		[SerializeField] private bool _isDebugMode;

		/// <summary>
		/// Both dictionaries are keyed by the sending connection's ClientId, so each client has at
		/// most one entry in each. The server fills them in the RPCs below and removes them on
		/// disconnect.
		/// </summary>
		public readonly SyncDictionary<int, GameRoomPlayerInfo> PlayerInfos = new ();
		public readonly SyncDictionary<int, FN_SharedDataBucket> SharedDataBoard = new ();

		#region Override Methods...
		public override void OnStartNetwork()
		{
			base.OnStartNetwork();

			InitDataListeners(true);
			InitRPCEventListener(true);
		}

		public override void OnStopNetwork()
		{
			base.OnStopNetwork();

			InitDataListeners(false);
			InitRPCEventListener(false);
		}
		#endregion

		#region Network Data Change Method...
		/// <summary>
		/// Unsubscribing before subscribing means a repeated call with true still leaves one
		/// subscription, and a call with false only detaches.
		/// </summary>
		private void InitDataListeners(bool isAdd)
		{
			PlayerInfos.OnChange -= OnPlayerInfoListChanged;
			SharedDataBoard.OnChange -= OnSharedDataBlackboardChanged;

			if (isAdd)
			{
				PlayerInfos.OnChange += OnPlayerInfoListChanged;
				SharedDataBoard.OnChange += OnSharedDataBlackboardChanged;
			}
		}

		void OnPlayerInfoListChanged(SyncDictionaryOperation op, int clientIdKey, GameRoomPlayerInfo value, bool asServer)
		{
			// Both change callbacks ignore the server-side invocation and wait for the Complete
			// operation. Clients therefore hear once per received batch, not once per Add, Set or
			// Remove. The whole dictionary is forwarded, not the single changed value.
			if (asServer)
				return;

			if (op != SyncDictionaryOperation.Complete)
				return;

			if(_isDebugMode) Debug.Log($"<color=blue>[FN_ClientRequestRPC_GameRoomDataHandler]</color>" +
			                           $" <color=green> PlayerInfoList changed | {op} | {clientIdKey} |</color>");

			if (_externalEventnotifier != null)
				_externalEventnotifier.NotifyEvent($"FN_ClientEvent_OnNetworkPlayerListChanged", PlayerInfos);

			if (_externalDataBlackboard != null)
				_externalDataBlackboard.TryAddData($"FN_DataKey_PlayerList", PlayerInfos);
		}

		void OnSharedDataBlackboardChanged(SyncDictionaryOperation op, int clientIdKey, FN_SharedDataBucket value, bool asServer)
		{
			if (asServer)
				return;

			if (op != SyncDictionaryOperation.Complete)
				return;

			if(_isDebugMode) Debug.Log($"<color=blue>[FN_ClientRequestRPC_GameRoomDataHandler]</color>" +
			                           $" <color=green> SharedCustomData changed | {op} | {clientIdKey} |</color>");
			if (_externalEventnotifier != null)
				_externalEventnotifier.NotifyEvent($"FN_RPC_ClientEvent_OnNetworkBlackboardDataChanged", SharedDataBoard);

			if (_externalDataBlackboard != null)
				_externalDataBlackboard.TryAddData($"FN_DataKey_SharedCustomDatas", SharedDataBoard);
		}
		#endregion

		#region RPC Event Methods...
		private void InitRPCEventListener(bool isAdd)
		{
			_rpcEventNotifier.OnEventNotified -= OnRPCEventNotified;

			if (isAdd)
				_rpcEventNotifier.OnEventNotified += OnRPCEventNotified;
		}

		/// <summary>
		/// Dispatches on the exact event name and ignores unknown names. Each branch checks its
		/// payload locally before any RPC is sent.
		/// </summary>
		void OnRPCEventNotified(string eventName, object eventData)
		{
			if (string.IsNullOrEmpty(eventName))
				return;

			switch(eventName)
			{
				case "FN_RPC_ClientEvent_AddOrUpdateBlackboardData": RequestToAddOrUpdateCustomDatas(eventData); break;
				case "FN_RPC_ClientEvent_RemoveBlackboardData": RequestToRemoveCustomDataEntry(eventData); break;
				case "FN_RPC_ClientEvent_AddOrUpdatePlayerInfo": RequestServerToAddOrUpdatePlayerInfo(eventData); break;
			}
		}

		void RequestServerToAddOrUpdatePlayerInfo(object eventData)
		{
			// The payload must be the player name as a string. Any other type becomes null through
			// the as-cast, so it and an empty name are logged as errors and no RPC goes out.
			var playerName = eventData as string;

			if (string.IsNullOrEmpty(playerName))
			{
				Debug.LogError($"[FN_ClientRequestRPC_GameRoomDataHandler]: invalid player info data...");
				return;
			}

			RequestServerToAddOrUpdatePlayerInfo_RPC(playerName);
		}

		void RequestToAddOrUpdateCustomDatas(object eventData)
		{
			var newCustomDatas = (Dictionary<string, CustomDataContainer>)eventData;

			if (newCustomDatas == null)
				return;

			RequestServerToAddOrUpdateCustomData_RPC(newCustomDatas);
		}

		void RequestToRemoveCustomDataEntry(object eventData)
		{
			var key = (string)eventData;

			if (string.IsNullOrEmpty(key))
				return;

			RequestServerToRemoveCustomDataEntry_RPC(key);
		}
		#endregion

		#region RPC HandleMethods...
		/// <summary>
		/// RequireOwnership = false lets any client call this, and FishNet fills caller with the
		/// sending connection, so a client can only write its own bucket. The bucket is created on
		/// first use and then filled in place. The SyncDictionary does not see in-place changes, so
		/// Dirty is needed to resend that key.
		/// </summary>
		[ServerRpc(RequireOwnership = false)]
		public void RequestServerToAddOrUpdateCustomData_RPC(Dictionary<string, CustomDataContainer> customData, NetworkConnection caller=null)
		{
			#region LOGICS...
			if(!SharedDataBoard.ContainsKey(caller.ClientId))
				SharedDataBoard[caller.ClientId] = new FN_SharedDataBucket();

			SharedDataBoard[caller.ClientId].FromDictionary(customData);
			SharedDataBoard.Dirty(caller.ClientId);
			#endregion
		}

		[ServerRpc(RequireOwnership = false)]
		public void RequestServerToRemoveCustomDataEntry_RPC(string key, NetworkConnection caller=null)
		{
			#region VALIDATIONS...
			// A removal request from a client that has no bucket does nothing.
			if (SharedDataBoard.Count == 0)
				return;

			if(!SharedDataBoard.TryGetValue(caller.ClientId, out var node))
				return;

			if(node == null)
				return;
			#endregion

			#region LOGICS...
			node.RemoveEntry(key);
			SharedDataBoard.Dirty(caller.ClientId);
			#endregion
		}

		[ServerRpc(RequireOwnership = false)]
		public void RequestServerToAddOrUpdatePlayerInfo_RPC(string playerName, NetworkConnection caller=null)
		{
			#region LOGICS...
			// Assigning by ClientId replaces any earlier entry, so a second request with a new
			// name overwrites the first.
			PlayerInfos[caller.ClientId] = new GameRoomPlayerInfo(caller.ClientId, playerName);

			PlayerInfos.Dirty(caller.ClientId);
			#endregion
		}
		#endregion

		#region Connection Extension Methods...
		public override void OnStartServer()
		{
			// Disconnect cleanup is subscribed only on the server, where the dictionaries are
			// changed. Removing the handler before adding it prevents a double subscription if the
			// server starts again.
			ServerManager.OnRemoteConnectionState -= ServerManagerOnOnRemoteConnectionState;
			ServerManager.OnRemoteConnectionState += ServerManagerOnOnRemoteConnectionState;
		}

		public override void OnStopServer()
		{
			ServerManager.OnRemoteConnectionState -= ServerManagerOnOnRemoteConnectionState;
		}

		private void ServerManagerOnOnRemoteConnectionState(NetworkConnection conn, RemoteConnectionStateArgs args)
		{
			// Only the Stopped state clears data. Clearing both dictionaries replicates to the
			// remaining clients, so the leaver's entries disappear from their lists too.
			if (args.ConnectionState != RemoteConnectionState.Stopped)
				return;

			PlayerInfos.Remove(conn.ClientId);
			SharedDataBoard.Remove(conn.ClientId);
		}
		#endregion
	}
}

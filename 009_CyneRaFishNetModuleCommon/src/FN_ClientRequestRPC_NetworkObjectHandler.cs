/*
 * Lets the client that owns this handler ask the server to spawn or despawn networked copies of a
 * template prefab, each identified by a string uniqueId. Named events from the RPC notifier are
 * checked on the owner and sent as owner-only server RPCs. Spawn requests wait in a pending
 * dictionary, and a server coroutine instantiates and spawns them one at a time every 0.1 s,
 * giving ownership to the requesting connection. Spawned objects are tracked by uniqueId, so
 * duplicates are refused and despawns can find their target. A second coroutine drains a queue of
 * ids to despawn at the same pace. Both loops start and stop with the server.
 */
using System.Collections;
using System.Collections.Generic;
using Custom.Editor;
using Custom.PriorityEventService;
using FishNet;
using FishNet.Object;
using UnityEngine;

namespace CyneRa.FishNetModule.Common
{
	public class FN_ClientRequestRPC_NetworkObjectHandler : NetworkBehaviour
	{
		[Header("Components")]
		[SerializeField] protected EventNotifier _rpcEventNotifier;
		[SerializeField] protected GameObject _clientNetworkObjectTemplatePrefab;

		[Header("Runtime Datas")]
		[SerializeField, InspectorReadOnly, Tooltip ("Client-Side: indicates the handler is local or remote.")] 
		private bool _isMine;
		
		[SerializeField, InspectorReadOnly, Tooltip ("Server-Side: tracks the spawned objects.")] 
		private Dictionary<string, FN_ClientNetworkObject> _spawnedObjects = new ();

		/// <summary>
		/// Pending spawns keyed by uniqueId, each holding the request data and the connection that
		/// will own the object. Keying by id merges repeated requests for the same object.
		/// </summary>
		Dictionary<string, (FN_ClientNetworkObjectData, FishNet.Connection.NetworkConnection)> 
			_candidateSpawnRequests = new ();
		Queue<string> _candidateDespawnRequests = new ();
		
		Coroutine _candidateSpawnProcessLoop;
		Coroutine _candidateDespawnProcessLoop;
		
		/// <summary>
		/// A single cached WaitForSeconds is reused by every yield in both loops, so waiting
		/// allocates no new instance.
		/// </summary>
		WaitForSeconds _defaultProcessCooldown = new WaitForSeconds(0.1f);
		
		#region Override Methods...
		public override void OnStartNetwork()
		{
			base.OnStartNetwork();
			_isMine = Owner.IsLocalClient;
			InitRPCEventListener(true);
		}

		public override void OnStopNetwork()
		{
			base.OnStopNetwork();
			InitRPCEventListener(false);
		}

		public override void OnStartServer()
		{
			base.OnStartServer();

			InitCandidateSpawnRequestsLoop();
			InitCandidateDespawnRequestsLoop();
		}

		public override void OnStopServer()
		{
			base.OnStopServer();

			StopCandidateSpawnRequestsLoop();
			StopCandidateDespawnRequestsLoop();
		}
		#endregion
		
		#region Event Methods...
		private void InitRPCEventListener(bool isAdd)
		{
			_rpcEventNotifier.OnEventNotified -= OnRPCEventNotified;

			if (isAdd)
				_rpcEventNotifier.OnEventNotified += OnRPCEventNotified;
		}

		void OnRPCEventNotified(string eventName, object eventData)
		{
			if (string.IsNullOrEmpty(eventName))
				return;

			switch(eventName)
			{
				// The direct casts require the payload type to match the event name:
				// FN_ClientNetworkObjectData for spawn and string for despawn.
				case "FN_RPC_ClientEvent_RequestToSpawnObject": RequestServerToSpawnObject((FN_ClientNetworkObjectData)eventData); break;
				case "FN_RPC_ClientEvent_RequestToDespawnObject": RequestServerToDespawnObject((string)eventData); break;
			}
		}
		#endregion

		#region RPC Handle Methods...
		/// <summary>
		/// RequireOwnership = true lets only the owning client invoke this, and ownerConn is that
		/// caller, who will own the spawned object. Requests whose id is already spawned or already
		/// pending are dropped, so repeats before the loop reaches them do nothing.
		/// </summary>
		[ServerRpc(RequireOwnership = true)]
		private void RequestServerToSpawnObject_RPC(FN_ClientNetworkObjectData requestData, 
			FishNet.Connection.NetworkConnection ownerConn=null)
		{
			#region VALIDATIONS...
			if (string.IsNullOrEmpty(requestData.uniqueId))
				return;

			if (string.IsNullOrEmpty(requestData.objectId))
				return;

			if (_spawnedObjects != null && _spawnedObjects.ContainsKey(requestData.uniqueId))
				return;
			#endregion

			#region LOGICS...
			if (_candidateSpawnRequests.ContainsKey(requestData.uniqueId))
				return;
			
			_candidateSpawnRequests.Add(requestData.uniqueId, (requestData, ownerConn));
			#endregion
		}

		private void RequestServerToSpawnObject(FN_ClientNetworkObjectData requestData)
		{
			// Non-owners return here, matching the RPC's ownership requirement.
			if (!IsOwner)
				return;

			if(string.IsNullOrEmpty(requestData.objectId))
				return;

			RequestServerToSpawnObject_RPC(requestData);
		}

		/// <summary>
		/// Unlike spawning, despawn is not queued here. The entry is removed from the registry
		/// first, and then the object is destroyed across the network. Unknown or already removed
		/// ids are ignored, so a repeated request does nothing.
		/// </summary>
		[ServerRpc(RequireOwnership = true)]
		private void RequestServerToDespawnObject_RPC(string networkObjectUniqueId,
			FishNet.Connection.NetworkConnection ownerConn=null)
		{
			#region VALIDATIONS...
			if (string.IsNullOrEmpty(networkObjectUniqueId))
				return;

			if (_spawnedObjects == null)
				return;

			if (_spawnedObjects.Count == 0)
				return;

			if (!_spawnedObjects.ContainsKey(networkObjectUniqueId))
				return;
			#endregion
			
			#region LOGICS...
			var targetObject = _spawnedObjects[networkObjectUniqueId];
			_spawnedObjects.Remove(networkObjectUniqueId);
			
			InstanceFinder.ServerManager.Despawn(targetObject.LocalNetworkObject, DespawnType.Destroy);
			#endregion
		}

		private void RequestServerToDespawnObject(string networkObjectUniqueId)
		{
			if (!IsOwner)
				return;

			if(string.IsNullOrEmpty(networkObjectUniqueId))
				return;

			RequestServerToDespawnObject_RPC(networkObjectUniqueId);
		}
		#endregion
		
		#region Handshake Methods...
		private void InitCandidateSpawnRequestsLoop()
		{
			// Stopping any earlier loop first keeps a single spawn coroutine even if the server
			// starts twice.
			StopCandidateSpawnRequestsLoop();
			_candidateSpawnProcessLoop = StartCoroutine(CandidateRequestsLoopIEum());
		}

		private void StopCandidateSpawnRequestsLoop()
		{
			if (_candidateSpawnProcessLoop == null)
				return;

			StopCoroutine(_candidateSpawnProcessLoop);
			_candidateSpawnProcessLoop = null;
		}

		private IEnumerator CandidateRequestsLoopIEum()
		{
			while (true)
			{
				if(_candidateSpawnRequests == null)
				{
					yield return _defaultProcessCooldown;
					continue;
				}
				
				if(_candidateSpawnRequests.Count == 0)
				{
					yield return _defaultProcessCooldown;
					continue;
				}

				// Iterating over a snapshot of the keys lets the loop remove entries, and lets
				// RPCs add new ones during its yields, without invalidating the enumerator.
				// Example: with three ids pending, the snapshot holds three, one is spawned per
				// 0.1 s wait, and the pass takes about 0.3 s. An id added mid-pass waits for the
				// next snapshot.
				var currentIds = new List<string>(_candidateSpawnRequests.Keys);

				foreach (var id in currentIds)
				{
					if (!_candidateSpawnRequests.ContainsKey(id))
						continue;

					var requestData = _candidateSpawnRequests[id];
					var targetClientData = requestData.Item1;
					var ownerConn = requestData.Item2;

					// An id that became registered after it was queued is discarded instead of
					// being spawned twice.
					if (_spawnedObjects.ContainsKey(targetClientData.uniqueId))
					{
						_candidateSpawnRequests.Remove(id);
						continue;
					}
					
					var newObj = Instantiate(_clientNetworkObjectTemplatePrefab, targetClientData.position, targetClientData.rotation);
					newObj.transform.localScale = targetClientData.scale;

					// The template prefab must carry an FN_ClientNetworkObject, because the
					// request data is applied through it and despawn later uses its
					// LocalNetworkObject.
					var clientNetworkObject = newObj.GetComponent<FN_ClientNetworkObject>();
					targetClientData.hasInitialized = true;
					clientNetworkObject.SetData(targetClientData);
					
					// The id is registered before Spawn, so from this point on it counts as taken
					// for new requests.
					_spawnedObjects.Add(targetClientData.uniqueId, clientNetworkObject);
					
					InstanceFinder.ServerManager.Spawn(newObj, ownerConn);
					_candidateSpawnRequests.Remove(id);
					yield return _defaultProcessCooldown;
				}		
			}
		}
		
		private void InitCandidateDespawnRequestsLoop()
		{
			StopCandidateDespawnRequestsLoop();
			_candidateDespawnProcessLoop = StartCoroutine(CandidateDespawnRequestsLoopIEum());
		}

		private void StopCandidateDespawnRequestsLoop()
		{
			if (_candidateDespawnProcessLoop == null)
				return;

			StopCoroutine(_candidateDespawnProcessLoop);
			_candidateDespawnProcessLoop = null;
		}

		private IEnumerator CandidateDespawnRequestsLoopIEum()
		{
			while (true)
			{
				if(_candidateDespawnRequests == null)
				{
					yield return _defaultProcessCooldown;
					continue;
				}
				
				if(_candidateDespawnRequests.Count == 0)
				{
					yield return _defaultProcessCooldown;
					continue;
				}

				// Each pass handles at most one id, so the queue drains one entry per 0.1 s. Ids
				// that are empty or not in the registry are dropped after the wait and not
				// retried.
				var targetId = _candidateDespawnRequests.Dequeue(); 
				
				if(string.IsNullOrEmpty(targetId))
				{
					yield return _defaultProcessCooldown;
					continue;
				}
				
				if(_spawnedObjects == null)
				{
					yield return _defaultProcessCooldown;
					continue;
				}

				if(_spawnedObjects.Count == 0)
				{
					yield return _defaultProcessCooldown;
					continue;
				}

				if(!_spawnedObjects.ContainsKey(targetId))
				{
					yield return _defaultProcessCooldown;
					continue;
				}
				
				var targetObject = _spawnedObjects[targetId];
				// The entry is removed from the registry before Despawn, the same order as the
				// direct despawn RPC.
				_spawnedObjects.Remove(targetId);
					
				InstanceFinder.ServerManager.Despawn(targetObject.LocalNetworkObject, DespawnType.Destroy);
				yield return _defaultProcessCooldown;
			}
		}
		#endregion
	}
}

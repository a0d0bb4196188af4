// Stand-in for FishNet.Object.NetworkObject (FishNet, asset store): the network identity of a spawned object (its id,
// owner and NetworkManager) and the NetworkBehaviours on it and its children, in a fixed order that is the same on the
// server and on every client; it starts and stops their network callbacks and carries their synchronized state.
using System;
using System.Collections.Generic;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Object.Synchronizing.Internal;
using FishNet.Serializing;
using FishNet.Transporting;
using UnityEngine;

namespace FishNet.Object
{
    public class NetworkObject : MonoBehaviour
    {
        /// <summary>The index of the prefab this object was made from in PrefabObjects (copied with the object).</summary>
        internal int m_PrefabId = -1;

        [NonSerialized] int m_ObjectId = -1;
        [NonSerialized] NetworkConnection m_Owner;
        [NonSerialized] NetworkManager m_NetworkManager;
        [NonSerialized] bool m_ServerInitialized;
        [NonSerialized] bool m_ClientInitialized;
        [NonSerialized] NetworkBehaviour[] m_Behaviours;

        public int ObjectId { get { return m_ObjectId; } }

        public NetworkConnection Owner { get { return m_Owner ?? NetworkConnection.Empty; } }

        public int OwnerId { get { return Owner.ClientId; } }

        public bool IsOwner { get { return m_ClientInitialized && Owner.IsLocalClient; } }

        public NetworkManager NetworkManager { get { return m_NetworkManager; } }

        public bool IsServerInitialized { get { return m_ServerInitialized; } }

        public bool IsClientInitialized { get { return m_ClientInitialized; } }

        #region Stand-in plumbing
        internal NetworkBehaviour[] Behaviours
        {
            get { return m_Behaviours ?? (m_Behaviours = GetComponentsInChildren<NetworkBehaviour>(true)); }
        }

        internal NetworkBehaviour GetBehaviour(int index)
        {
            return index >= 0 && index < Behaviours.Length ? Behaviours[index] : null;
        }

        internal void Initialize(NetworkManager manager, int objectId, NetworkConnection owner, bool asServer)
        {
            m_NetworkManager = manager;
            m_ObjectId = objectId;
            m_Owner = owner;
            // Drops the cached list so the behaviours are collected again from this object and its
            // children, inactive ones included, in hierarchy order. That position is the Behaviour
            // index packets carry, so server and client need the same hierarchy.
            m_Behaviours = null;
            for (int i = 0; i < Behaviours.Length; i++) Behaviours[i].InitializeNetwork(this, i, asServer);
            if (asServer) m_ServerInitialized = true;
            else m_ClientInitialized = true;
        }

        internal void Deinitialize(bool asServer)
        {
            if (asServer) m_ServerInitialized = false;
            else m_ClientInitialized = false;
        }

        /// <summary>OnStartNetwork on every behaviour, then OnStartServer or OnStartClient.</summary>
        internal void StartCallbacks(bool asServer)
        {
            foreach (NetworkBehaviour nb in Behaviours) LoopbackNetwork.Guard(nb.OnStartNetwork);
            foreach (NetworkBehaviour nb in Behaviours) LoopbackNetwork.Guard(asServer ? (Action)nb.OnStartServer : nb.OnStartClient);
        }

        /// <summary>OnStopServer or OnStopClient on every behaviour, then OnStopNetwork.</summary>
        internal void StopCallbacks(bool asServer)
        {
            foreach (NetworkBehaviour nb in Behaviours) if (nb != null) LoopbackNetwork.Guard(asServer ? (Action)nb.OnStopServer : nb.OnStopClient);
            foreach (NetworkBehaviour nb in Behaviours) if (nb != null) LoopbackNetwork.Guard(nb.OnStopNetwork);
        }

        IEnumerable<SyncBase> SyncTypes()
        {
            foreach (NetworkBehaviour nb in Behaviours)
                foreach (SyncBase syncType in nb.SyncTypes) yield return syncType;
        }

        internal LoopbackPacket SpawnPacket()
        {
            var writer = new Writer();
            foreach (SyncBase syncType in SyncTypes()) syncType.WriteFull(writer);
            return new LoopbackPacket
            {
                Kind = LoopbackPacket.Kinds.Spawn,
                ObjectId = m_ObjectId,
                PrefabId = m_PrefabId,
                OwnerId = OwnerId,
                Position = transform.position,
                Rotation = transform.rotation,
                Scale = transform.localScale,
                Payload = writer.GetArraySegment().ToArray()
            };
        }

        internal void ReadSpawnState(LoopbackPacket packet)
        {
            var reader = new Reader(packet.Payload, m_NetworkManager, false);
            foreach (SyncBase syncType in SyncTypes()) syncType.ReadFull(reader);
        }

        internal void RaiseInitialSyncChanges()
        {
            foreach (SyncBase syncType in SyncTypes()) LoopbackNetwork.Guard(syncType.RaiseInitial);
        }

        internal void ResetSyncChanges()
        {
            foreach (SyncBase syncType in SyncTypes()) syncType.ResetPending();
        }

        internal void ReadSyncChanges(LoopbackPacket packet)
        {
            NetworkBehaviour nb = GetBehaviour(packet.Behaviour);
            if (nb == null || packet.Index < 0 || packet.Index >= nb.SyncTypes.Count) return;
            nb.SyncTypes[packet.Index].ReadDelta(new Reader(packet.Payload, m_NetworkManager, false));
        }
        #endregion
    }
}

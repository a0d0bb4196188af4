// Stand-in for FishNet.Object.NetworkBehaviour (FishNet, asset store): the base of networked scripts: ownership,
// which side a copy is (server or client), the managers, and the network callbacks (OnStartNetwork, OnStartServer,
// OnStartClient and their stops). Its RPC methods are routed by RpcLinker, its synchronized fields (SyncVar, SyncList,
// SyncDictionary) are found here and sent by the server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Managing.Client;
using FishNet.Managing.Server;
using FishNet.Object.Synchronizing.Internal;
using UnityEngine;

namespace FishNet.Object
{
    public abstract class NetworkBehaviour : MonoBehaviour
    {
        [NonSerialized] NetworkObject m_NetworkObject;
        [NonSerialized] int m_BehaviourIndex;
        [NonSerialized] List<SyncBase> m_SyncTypes;

        protected NetworkBehaviour()
        {
            // Harmony-patches the RPC methods of this type and its bases when the first instance
            // is made. FishNet instead rewrites them at build time by code generation, so its
            // constructor links nothing.
            RpcLinker.Link(GetType());
        }

        public NetworkObject NetworkObject
        {
            get
            {
                if (m_NetworkObject == null) m_NetworkObject = GetComponentInParent<NetworkObject>(true);
                return m_NetworkObject;
            }
        }

        public NetworkManager NetworkManager { get { return NetworkObject == null ? null : NetworkObject.NetworkManager; } }

        public ServerManager ServerManager { get { return NetworkManager == null ? null : NetworkManager.ServerManager; } }

        public bool IsServerInitialized { get { return NetworkObject != null && NetworkObject.IsServerInitialized; } }

        public bool IsClientInitialized { get { return NetworkObject != null && NetworkObject.IsClientInitialized; } }

        public NetworkConnection Owner { get { return NetworkObject == null ? NetworkConnection.Empty : NetworkObject.Owner; } }

        public int OwnerId { get { return Owner.ClientId; } }

        public bool IsOwner { get { return NetworkObject != null && NetworkObject.IsOwner; } }

        public int ObjectId { get { return NetworkObject == null ? -1 : NetworkObject.ObjectId; } }

        /// <summary>This side's client connection (the connection of no client, id -1, on a server).</summary>
        public NetworkConnection LocalConnection
        {
            get
            {
                ClientManager client = NetworkManager == null ? null : NetworkManager.GetComponent<ClientManager>();
                return client == null ? NetworkConnection.Empty : client.Connection;
            }
        }

        public virtual void OnStartNetwork() { }
        public virtual void OnStopNetwork() { }
        public virtual void OnStartServer() { }
        public virtual void OnStopServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopClient() { }

        #region Stand-in plumbing
        internal int BehaviourIndex { get { return m_BehaviourIndex; } }

        internal List<SyncBase> SyncTypes { get { return m_SyncTypes ?? (m_SyncTypes = FindSyncTypes()); } }

        internal void InitializeNetwork(NetworkObject nob, int index, bool asServer)
        {
            m_NetworkObject = nob;
            m_BehaviourIndex = index;
            for (int i = 0; i < SyncTypes.Count; i++) SyncTypes[i].InitializeInstance(this, i, asServer);
        }

        /// <summary>The synchronized fields, base class first, in declaration order.</summary>
        List<SyncBase> FindSyncTypes()
        {
            var chain = new List<Type>();
            // Sync fields are found here by reflection on first use, whereas FishNet registers
            // them through code generation. The list position is the sync index that packets
            // carry, so both sides must see the same fields.
            for (Type t = GetType(); t != null && t != typeof(NetworkBehaviour); t = t.BaseType) chain.Insert(0, t);
            var found = new List<SyncBase>();
            foreach (Type t in chain)
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).OrderBy(f => f.MetadataToken))
                    if (typeof(SyncBase).IsAssignableFrom(field.FieldType) && field.GetValue(this) is SyncBase syncType)
                        found.Add(syncType);
            return found;
        }
        #endregion
    }
}

// Stand-in for FishNet.Managing.NetworkManager (FishNet, asset store): one side of the network (a server, a client, or
// both) with its ServerManager, ClientManager and TransportManager on the same object, and the prefabs it can spawn.
// Each stand-in server and client of this process is its own NetworkManager.
using System.Collections.Generic;
using FishNet.Managing.Client;
using FishNet.Managing.Object;
using FishNet.Managing.Server;
using FishNet.Managing.Transporting;
using FishNet.Serializing;
using UnityEngine;

namespace FishNet.Managing
{
    public sealed class NetworkManager : MonoBehaviour
    {
        static readonly List<NetworkManager> s_Instances = new List<NetworkManager>();

        [SerializeField] private PrefabObjects _spawnablePrefabs;

        [System.NonSerialized] ServerManager m_ServerManager;
        [System.NonSerialized] ClientManager m_ClientManager;
        [System.NonSerialized] TransportManager m_TransportManager;

        internal static IReadOnlyList<NetworkManager> Instances { get { return s_Instances; } }

        public PrefabObjects SpawnablePrefabs { get { return _spawnablePrefabs; } set { _spawnablePrefabs = value; } }

        public ServerManager ServerManager { get { return Get(ref m_ServerManager); } }

        public ClientManager ClientManager { get { return Get(ref m_ClientManager); } }

        public TransportManager TransportManager { get { return Get(ref m_TransportManager); } }

        T Get<T>(ref T field) where T : UnityEngine.Component
        {
            if (field == null) field = GetComponent<T>();
            if (field == null && this != null) field = gameObject.AddComponent<T>();
            return field;
        }

        private void Awake()
        {
            if (!s_Instances.Contains(this)) s_Instances.Add(this);
            GeneratedSerializers.EnsureLoaded();
        }

        private void OnDestroy()
        {
            s_Instances.Remove(this);
        }
    }
}

// Stand-in for FishNet.Component.Spawning.PlayerSpawner (FishNet, asset store): on a server, spawns a copy of the player
// prefab for each client that connects, owned by that client.
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Managing.Server;
using FishNet.Object;
using UnityEngine;

namespace FishNet.Component.Spawning
{
    public class PlayerSpawner : MonoBehaviour
    {
        [SerializeField] private NetworkObject _playerPrefab;

        [System.NonSerialized] ServerManager m_ServerManager;

        public void SetPlayerPrefab(NetworkObject nob) { _playerPrefab = nob; }

        private void OnEnable()
        {
            NetworkManager manager = GetComponentInParent<NetworkManager>();
            if (manager == null) return;
            m_ServerManager = manager.ServerManager;
            // Spawns on a stub-only hook fired once the server has sent the client its objects,
            // not after the client loads its start scenes as in FishNet.
            m_ServerManager.ClientReady += SpawnPlayer;
        }

        private void OnDisable()
        {
            if (m_ServerManager != null) m_ServerManager.ClientReady -= SpawnPlayer;
            m_ServerManager = null;
        }

        void SpawnPlayer(NetworkConnection conn)
        {
            if (_playerPrefab == null)
            {
                Debug.LogWarning($"Player prefab is empty and cannot be spawned for connection {conn.ClientId}.");
                return;
            }
            NetworkObject nob = Instantiate(_playerPrefab, transform.position, Quaternion.identity);
            m_ServerManager.Spawn(nob, conn);
        }
    }
}

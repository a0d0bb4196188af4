// Stand-in for FishNet.Managing.Object.PrefabObjects (FishNet, asset store): the network object prefabs a NetworkManager
// can spawn; a prefab's id is its index here, so the server and its clients list the same prefabs in the same order.
// Prefabs here are inactive template objects (there are no prefab assets): a spawned copy is activated when spawned.
using System.Collections.Generic;
using FishNet.Object;
using UnityEngine;

namespace FishNet.Managing.Object
{
    public class PrefabObjects : ScriptableObject
    {
        [SerializeField] private List<NetworkObject> _prefabs = new List<NetworkObject>();

        public void AddObject(NetworkObject networkObject)
        {
            networkObject.m_PrefabId = _prefabs.Count;
            _prefabs.Add(networkObject);
        }

        public NetworkObject GetObject(bool asServer, int id)
        {
            return id >= 0 && id < _prefabs.Count ? _prefabs[id] : null;
        }
    }
}

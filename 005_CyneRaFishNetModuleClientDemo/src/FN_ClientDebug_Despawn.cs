/*
 * Owner-only debug button that asks the scene's FN_ClientFSM to despawn the parent network object,
 * identified by LocalData.uniqueId. Update fills both references lazily until found.
 */
using CyneRa.FishNetModule.Common;
using UnityEngine;

namespace CyneRa.FishNetModule.Client.Demo
{
    public class FN_ClientDebug_Despawn : MonoBehaviour
    {
        [Header("Components")] 
        [SerializeField] private FN_ClientNetworkObject _clientNetworkObject;
        [SerializeField] private FN_ClientFSM _localClientFSM;

        private void Update()
        {
            // FindObjectOfType scans the whole scene, repeated each frame until a result is found.
            if (_localClientFSM == null)
                _localClientFSM = FindObjectOfType<FN_ClientFSM>();

            if (_clientNetworkObject == null)
                _clientNetworkObject = (FN_ClientNetworkObject)GetComponentInParent(typeof(FN_ClientNetworkObject));
        }

        private void OnGUI()
        {
            if (_clientNetworkObject == null) return;
            if (_clientNetworkObject.IsOwner == false) return;
            var spawnObjectBtnRect = new Rect(410, 510, 200, 50);

            if (GUI.Button(spawnObjectBtnRect, "Despawn Object") == false) return;

            DespawnObject();
        }

        [ContextMenu("Despawn")]
        private void DespawnObject()
        {
            if (_localClientFSM == null) return;
            if (_clientNetworkObject == null) return;
            // Ownership is checked again because the context menu skips OnGUI's check.
            if (_clientNetworkObject.IsOwner == false) return;

            _localClientFSM.DespawnObject(_clientNetworkObject.LocalData.uniqueId);
        }
    }
}

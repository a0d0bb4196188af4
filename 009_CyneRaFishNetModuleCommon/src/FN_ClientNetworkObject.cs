/*
 * Carries a networked object's synced data record and announces the object's network lifecycle.
 * SetData writes the SyncVar, and LocalData reads its current value. OnStartNetwork and
 * OnStopNetwork post spawned and despawned events, with this component as the payload, through the
 * assigned EventNotifier, and skip them when none is set. When the gizmo flag is on, OnGUI draws
 * the record's objectId as a label centred over the object on screen.
 */
using Custom.PriorityEventService;
using FishNet.Component.Transforming;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using FishNet.Transporting;
using UnityEngine;


namespace CyneRa.FishNetModule.Common
{
    public class FN_ClientNetworkObject : NetworkBehaviour
    {
        public readonly SyncVar<FN_ClientNetworkObjectData> _localData = new SyncVar<FN_ClientNetworkObjectData>();

        public FN_ClientNetworkObjectData LocalData
        {
            get
            {
                return this._localData.Value;
            }
        }

        public NetworkObject LocalNetworkObject
        {
            get
            {
                return this._localNetworkObject;
            }
        }

        [Header("Client Components")]
        [SerializeField]
        protected NetworkObject _localNetworkObject;
        [SerializeField]
        protected NetworkTransform _localNetworkTransform;
        [SerializeField]
        protected EventNotifier _externalEventNotifier;
        [SerializeField]
        protected GameObject _debugVisualObject;


        [Header("Debug Settings")]
        [Tooltip("Toggle debug gizmo on the scene object.")]
        [SerializeField]
        protected bool _showDebugGizmo = false;
        [Tooltip("Width of the label")]
        [SerializeField]
        protected int _gizmoLabelWidth = 100;
        [Tooltip("Height of the label")]
        [SerializeField]
        protected int _gizmoLabelHeight = 20;


        public virtual void SetData(FN_ClientNetworkObjectData toData) 
        {
            _localData.Value = toData;
        }

        public virtual void SetEventNotifier(EventNotifier newNotifier) 
        {
            this._externalEventNotifier = newNotifier;
        }

        public override void OnStartNetwork()
        {
            base.OnStartNetwork();

            // The null-conditional call means no event is posted when no notifier has been
            // assigned before spawn.
            _externalEventNotifier?.NotifyEvent("FN_Event_OnNetworkObjectSpawned", this);
        }

        public override void OnStopNetwork()
        {
            base.OnStopNetwork();

            _externalEventNotifier?.NotifyEvent("FN_Event_OnNetworkObjectDeSpawned", this);
        }

        private void OnGUI()
        {
            // Runs every GUI event; the debug object is toggled only when one is assigned.
            if (_debugVisualObject != null)
                _debugVisualObject.SetActive(this._showDebugGizmo);
            // The debug object has already been synced to the flag above, so returning here still
            // hides it when the flag is off.
            if (this._showDebugGizmo == false)
            {
                return;
            }
            
            // Projects the object's world position into pixel coordinates, with y measured from
            // the bottom of the screen.
            Vector3 targetPos = Camera.main.WorldToScreenPoint(gameObject.transform.position);

            // GUI y runs downward, so the screen y is flipped. For a 100 by 20 label, a point at
            // (400, 300) on a 1080-pixel-high screen gives Rect(350, 770, 100, 20). The text reads
            // Not Initialized when there is no record or objectId is empty.
            GUI.Label(new Rect(targetPos.x - this._gizmoLabelWidth / 2, Screen.height - targetPos.y - this._gizmoLabelHeight / 2, this._gizmoLabelWidth, this._gizmoLabelHeight), (LocalData == null || string.IsNullOrEmpty(LocalData.objectId) == true) ? "Not Initialized" : LocalData.objectId);
        }
    }
}

/*
 * Lifts a design object so it sits on the ground. On entering, it reads the LOD object and raises
 * the parent PlanetDesignObject by the upper bound of the mesh. It then finishes the state at once
 * with success. No events are subscribed, so Exit adds nothing to the base behaviour.
 */
using Custom.Editor;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.ActionDrivenObject
{
    public class PlanetDesignObject_SnapPosition : PlanetDesignObject_Base
    {
        public const string StateName = nameof(PlanetDesignObject_SnapPosition);

        public override string GetStateName => StateName;

        [Header("Runtime"), InspectorReadOnly, SerializeField]
        protected GameObject _lodObject;

        public override void Enter(object dataObj)
        {
            Debug.Log("[<color=blue>PlanetDesignObject</color>]: <color=green>entering PlanetDesignObject_SnapPosition</color>");

            base.Enter(dataObj);

            ParseExternalComponents();

            ApplySnapGround();
        }

        public override void Exit(object dataObj)
        {
            base.Exit(dataObj);
        }

        public override void Dispose()
        {
            base.Dispose();
            _externalEventNotifier = null;
            _externalDataBlackboard = null;
            _planetDesignInfo = null;
        }

        protected override void ParseExternalComponents()
        {
            base.ParseExternalComponents();
            if (!_localDataBlackBoard.TryGetData("DataKey_LODObject", out object lodObj))
            {
                Debug.LogError("[PlanetDesignObject_SnapPosition]: unable to parse external data blackboard...");
                return;
            }
            _lodObject = lodObj as GameObject;
        }

        private void ApplySnapGround()
        {
            var lodMeshFilter = _lodObject.GetComponentInChildren<MeshFilter>();
            var planetDesignObject = _lodObject.GetComponentInParent<PlanetDesignObject>();

            // The mesh's local bounds max is scaled by this state object's lossyScale, and the z
            // component is added to the world y. For example, a bounds.max.z of 0.5 with a
            // lossyScale.z of 2 lifts the object by 1.
            Vector3 maxScale = Vector3.Scale(lodMeshFilter.sharedMesh.bounds.max, transform.lossyScale);
            var newPos = new Vector3(planetDesignObject.gameObject.transform.position.x, planetDesignObject.gameObject.transform.position.y + maxScale.z, planetDesignObject.gameObject.transform.position.z);

            planetDesignObject.gameObject.transform.position = newPos;
            // Completion is signalled synchronously, inside Enter, right after the move.
            _localEventNotifier.NotifyEvent("OnStateComplete", true);
        }
    }
}

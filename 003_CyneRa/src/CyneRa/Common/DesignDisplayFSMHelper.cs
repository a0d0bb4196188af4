using CyneRa.Legacy;
using Custom.PriorityEventService;
using UnityEngine;

namespace CyneRa.Common
{
    /// <summary>
    /// Shared steps of the design display states: reading the run's references from the
    /// blackboard, moving a mesh's origin to its geometry centre, and setting layers.
    /// </summary>
    public static class DesignDisplayFSMHelper
    {
        /// <summary>
        /// Reads the design id, design, design root, canvas and settings. The id and the design
        /// root are required: without them an error completion is reported and false returned.
        /// </summary>
        public static bool GetDesignDisplayRuntimeReferences(in DataBlackboard blackboard, in EventNotifier notifier, out string designId, out DesignInfo designInfo, out Transform designRoot, out ShapeCanvas shapeCanvas, out DesignDisplayFSMSettings settings)
        {
            designId = null;
            designInfo = null;
            designRoot = null;
            shapeCanvas = null;
            settings = null;

            if (blackboard == null)
            {
                return false;
            }

            if (blackboard.TryGetData(DesignDisplayFSMConstants.DesignDisplayFSM_DesignInfo, out object info)) designInfo = info as DesignInfo;
            if (blackboard.TryGetData(DesignDisplayFSMConstants.DesignDisplayFSM_ShapeCanvas, out object canvas)) shapeCanvas = canvas as ShapeCanvas;
            if (blackboard.TryGetData(DesignDisplayFSMConstants.DesignDisplayFSM_Settings, out object settingsObj)) settings = settingsObj as DesignDisplayFSMSettings;
            if (blackboard.TryGetData(DesignDisplayFSMConstants.DesignDisplayFSM_DesignRoot, out object root)) designRoot = root as Transform;
            if (blackboard.TryGetData(DesignDisplayFSMConstants.DesignDisplayFSM_DesignId, out object id)) designId = id as string;

            if (string.IsNullOrEmpty(designId) || designRoot == null)
            {
                Debug.LogError("[DesignDisplayFSM]: design id or design root not found...");
                notifier?.NotifyEvent("OnStateComplete", false);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Moves the vertices so the mesh's bounds are centred on its origin.
        /// </summary>
        public static void ShiftOriginToGeometryOrigin(Mesh mesh)
        {
            if (mesh == null || mesh.vertexCount == 0)
            {
                return;
            }

            mesh.RecalculateBounds();
            Vector3 centre = mesh.bounds.center;
            var vertices = mesh.vertices;
            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i] -= centre;
            }

            mesh.vertices = vertices;
            mesh.RecalculateBounds();
        }

        /// <summary>Sets the layer of the object and all its children.</summary>
        public static void SetNestedLayer(GameObject target, int layer)
        {
            if (target == null)
            {
                return;
            }

            foreach (var child in target.GetComponentsInChildren<Transform>(true))
            {
                child.gameObject.layer = layer;
            }
        }

        /// <summary>The layer index of a one-layer mask value (lowest set bit); 0 for an empty mask.</summary>
        public static int ToLayer(this int layerMaskValue)
        {
            if (layerMaskValue == 0)
            {
                return 0;
            }

            int layer = 0;
            while ((layerMaskValue & 1) == 0)
            {
                layerMaskValue >>= 1;
                layer++;
            }

            return layer;
        }
    }
}

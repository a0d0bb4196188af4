/*
 * Context-wheel action that deletes every selected sketch point as one recorded action and then
 * rebuilds the affected geometry.
 */
using System.Collections.Generic;
using Custom.ContextWheel;
using CyneRa.Actions;
using Sketch.Core;
using Sketch.UI.Core;
using Sketch.UI.ContextWheel;
using UnityEngine;

namespace Sketch.Data.ContextWheel
{
    [CreateAssetMenu(fileName = "CPointDeleteAction", menuName = "CustomContextWheel/Actions/CPointDeleteAction", order = 1)]
    public class SketchCPointDeleteAction : SketchContextWheelBaseAction
    {
        public override void OnActionClick(GenericContextWheel parentContextWheel, GenericContextWheelButton parentBtn)
        {
            base.OnActionClick(parentContextWheel, parentBtn);
            DeletedAllSelectedCPoints();
        }

        /// <summary>
        /// Static, so it can be called without a wheel. It returns at once when nothing is
        /// selected, and selected items that are not point interactables are skipped.
        /// </summary>
        public static void DeletedAllSelectedCPoints()
        {
            if (!SketchInteractableSelection.Instance.HasSelection)
                return;

            var nodes = new List<SketchPlanePoint>();
            foreach (var interactable in SketchInteractableSelection.Instance.AllOfType<SketchCPointInteractable>())
                nodes.Add(interactable.parentCPoint.RefNodeData);

            // All node data goes into one action, so the whole batch is executed, written to
            // history and announced once, in that order.
            var deleteNodeAction = new SketchAction_DeleteNode(DrawingManager.CurrentSketchSurface, nodes);
            deleteNodeAction.InstantExecute();
            deleteNodeAction.ApplyToHistory();
            deleteNodeAction.NotifyChanges();

            // Once the data has changed, the gizmo targets are cleared and the splines and polygon
            // mesh of the current surface are rebuilt.
            SketchCameraManager.TransformGizmo2D.ClearTargets(true);
            SketchOnSurface.RebuildSplinesOnSurface(DrawingManager.CurrentSketchSurface);
            SketchOnSurface.RebuildPolyMeshOnSurface(DrawingManager.CurrentSketchSurface, false);
        }
    }
}

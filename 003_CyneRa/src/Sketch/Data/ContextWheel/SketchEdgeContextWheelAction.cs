/*
 * Handles a click on an edge's context-wheel button. It reads the edge stored on the wheel and
 * resolves the edge's two end nodes on its surface. Then, by the action type set on the asset, it
 * adds a permanent length dimension between them, inserts a node into the edge, or removes the
 * edge as an undoable action. Each click ends in the base action's handling, whether or not a case
 * ran.
 */
using Custom.ContextWheel;
using CyneRa.Actions;
using Sketch.Components;
using Sketch.Core;
using Sketch.UI.ContextWheel;
using UnityEngine;

namespace Sketch.Data.ContextWheel
{
    [CreateAssetMenu(fileName = "EdgeContextWheelAction", menuName = "CustomContextWheel/Actions/EdgeContextWheelAction", order = 1)]
    public class SketchEdgeContextWheelAction : SketchContextWheelBaseAction
    {
        public EdgeContextWheelActionType actionType;

        public override void OnActionClick(GenericContextWheel parentContextWheel, GenericContextWheelButton parentBtn)
        {
            // The wheel must be a SketchEdgeContextWheel holding a SketchSceneEdge; otherwise an
            // as-cast gives null and the member access throws.
            var edge = (parentContextWheel as SketchEdgeContextWheel).CustomData as SketchSceneEdge;

            SketchPlanePoint startPoint = GraphNodeConstraintManager.Instance.TryGetNode(edge.StartNodeId, edge.TargetSurfaceId);
            SketchPlanePoint endPoint = GraphNodeConstraintManager.Instance.TryGetNode(edge.EndNodeId, edge.TargetSurfaceId);

            // Every case needs both end nodes and a loaded, non-null surface; if any lookup fails,
            // only the base handling runs.
            if (startPoint != null && endPoint != null && DrawingManager.LoadedSurfaces.ContainsKey(edge.TargetSurfaceId))
            {
                var targetSurface = DrawingManager.LoadedSurfaces[edge.TargetSurfaceId];

                if (targetSurface != null)
                {
                    switch (actionType)
                    {
                        case EdgeContextWheelActionType.AddConstraint:

                            GraphDimensionManager.Instance.DrawLineDimensionByPositions_Perm(startPoint, endPoint, targetSurface.SurfaceData, targetSurface.ConstraintSpawnRoot);

                            break;
                        case EdgeContextWheelActionType.AddNode:

                            edge.AddNodeToEdge();

                            break;
                        case EdgeContextWheelActionType.RemoveEdge:

                            DeleteSelectedObject(edge);

                            break;
                    }
                }
            }

            base.OnActionClick(parentContextWheel, parentBtn);
        }

        protected override void DeleteSelectedObject(UnityEngine.Object targetObject)
        {
            SketchAction_RemoveEdge removeEdgeAction = new SketchAction_RemoveEdge(targetObject as SketchSceneEdge);

            // Executes the removal, stores it in the history, then notifies, the same three-step
            // sequence the other wheel actions use.
            removeEdgeAction.InstantExecute();
            removeEdgeAction.ApplyToHistory();
            removeEdgeAction.NotifyChanges();

            SketchOnSurface.RebuildPolyMeshOnSurface(DrawingManager.CurrentSketchSurface);
        }
    }
}

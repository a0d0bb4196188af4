/*
 * Handles a click on a line constraint's context-wheel button. It resolves the constraint's start
 * and end nodes. If both exist, it either puts the constraint into its editing state or removes it
 * from the constraint graph and records the removal. The base click handling follows in all cases.
 */
using Custom.ContextWheel;
using Custom.Tool;
using Sketch.Components;
using Sketch.Core;
using Sketch.Helper;
using Sketch.UI.ContextWheel;
using UnityEngine;

namespace Sketch.Data.ContextWheel
{
    [CreateAssetMenu(fileName = "VisualConstraintAction", menuName = "CustomContextWheel/Actions/VisualConstraintAction", order = 1)]
    public class SketchVisualConstraintAction : SketchContextWheelBaseAction
    {
        public ContextWheelConstraintActionType actionType;

        public override void OnActionClick(GenericContextWheel parentContextWheel, GenericContextWheelButton parentBtn)
        {
            // The wheel must be a SketchConstraintContextWheel holding a VisualLineConstraint,
            // since its ids are read on the next lines.
            var targetConstraint = (parentContextWheel as SketchConstraintContextWheel).CustomData as VisualLineConstraint;

            var startNode = GraphNodeConstraintManager.Instance.TryGetNode(targetConstraint.StartPointId, targetConstraint.SurfaceId);
            var endNode = GraphNodeConstraintManager.Instance.TryGetNode(targetConstraint.EndPointId, targetConstraint.SurfaceId);

            if (startNode != null && endNode != null && targetConstraint != null)
            {
                switch (actionType)
                {
                    case ContextWheelConstraintActionType.AddConstraint:

                        break;
                    case ContextWheelConstraintActionType.EditConstraint:

                        targetConstraint.CurrentState = VisualConstraintState.Editing;

                        break;
                    case ContextWheelConstraintActionType.RemoveConstraint:

                        // The key is built from both nodes' unique ids and the constraint type,
                        // and the constraint is removed under the start node's id.
                        string constraintKey = PlaneConstraintGraph.GetConstraintKey(startNode.UniqueID, endNode.UniqueID, targetConstraint.ConstraintType);

                        GraphNodeConstraintManager.Instance.RemoveConstraint(startNode.UniqueID, constraintKey);

                        // The record carries surface, constraint id, both point ids, type and
                        // value, so it describes the removed constraint in full.
                        SketchRecordsManager.Instance.RecordAction_RemovePointConstraint(targetConstraint.SurfaceId, targetConstraint.UniqueId, targetConstraint.StartPointId, targetConstraint.EndPointId, targetConstraint.ConstraintType, targetConstraint.ConstraintValue);

                        break;
                }
            }

            base.OnActionClick(parentContextWheel, parentBtn);
        }
    }
}

/*
 * Removes one painted edge between two nodes, together with the constraints on it and the graph
 * link. The constructor stores the edge and copies its end ids. Execute finds both nodes through
 * the constraint manager using the edge's surface id, then removes the constraints tied to the
 * edge and records the edge removal. After that it unlinks the nodes, marks the edge removed in
 * the graph, drops it from PaintedEdges and destroys its object. ApplyToHistory routes graph and
 * constraint records to their records-manager calls.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DataModel;
using Sketch.Components;
using Sketch.Core;
using Sketch.Helper;
using UnityEngine;

namespace CyneRa.Actions
{
    public class SketchAction_RemoveEdge : SketchAction
    {
        public SketchSceneEdge TargetNodeEdge { get; private set; }
        public GraphNodeConstraintManager LocalConstraintManager { get; private set; }

        public string EdgeStartNodeId { get; private set; }
        public string EdgeEndNodeId { get; private set; }

        public SketchAction_RemoveEdge(SketchSceneEdge targetSketchEdge)
            : base(DrawingManager.Instance, SketchRecordsManager.Instance)
        {
            LocalConstraintManager = GraphNodeConstraintManager.Instance;
            TargetNodeEdge = targetSketchEdge;

            // The edge must be non-null, since its end ids are read here in the constructor.
            EdgeStartNodeId = TargetNodeEdge.StartNodeId;
            EdgeEndNodeId = TargetNodeEdge.EndNodeId;
        }


        public override async UniTask Execute(Action<bool, object> onExecuteComplete)
        {
            var startNodeId = TargetNodeEdge.StartNodeId;
            var endNodeId = TargetNodeEdge.EndNodeId;

            // Nodes are looked up by id within the edge's own surface. The `as` cast yields null
            // for a node that is not a GraphSketchNode.
            var tempStartNode =
                LocalConstraintManager.TryGetNode(startNodeId, TargetNodeEdge.TargetSurfaceId) as GraphSketchNode;
            var tempEndNode =
                LocalConstraintManager.TryGetNode(endNodeId, TargetNodeEdge.TargetSurfaceId) as GraphSketchNode;

            var tempTargetSurface = TargetNodeEdge.TargetSurface;


            // Constraint records are added before the edge-removal record, so they come first in
            // ActionRecords.
            var constraintActions =
                LocalConstraintManager.RemoveConstraintsFromEdge(tempTargetSurface, startNodeId, endNodeId);
            ActionRecords.AddRange(constraintActions);


            // Record this deletion...
            var removeEdgeAction = SketchRecordsManager.CreateAddOrRemoveEdgesAction(tempTargetSurface,
                new List<(GraphSketchNode, GraphSketchNode)>() { (tempStartNode, tempEndNode) }, true);
            // The edge-removal record is created while the two nodes are still linked; the
            // unlinking follows it.
            ActionRecords.Add(removeEdgeAction);


            tempStartNode.RemoveNeighbor(endNodeId);
            tempEndNode.RemoveNeighbor(startNodeId);
            tempTargetSurface.SurfaceData.SurfaceConstraintGraph.MarkEdgeRemoved(startNodeId, endNodeId);
            // The map entry is removed by the edge's own UniqueId, not by an id derived from the
            // node pair as the other actions do.
            tempTargetSurface.PaintedEdges.Remove(TargetNodeEdge.UniqueId);
            TargetNodeEdge.CleanUp();
            // CleanUp runs before Unity's Destroy, which takes effect at the end of the frame.
            UnityEngine.Object.Destroy(TargetNodeEdge.gameObject);

            // This method has no validation branch, so once it completes it always reports true,
            // true.
            onExecuteComplete?.Invoke(true, true);
        }


        /// <summary>
        /// Graph records and point-constraint records are recorded separately. Any other type is
        /// logged and skipped.
        /// </summary>
        public override void ApplyToHistory()
        {
            for (int i = 0; i < ActionRecords.Count; i++)
            {
                var tempItem = ActionRecords[i];

                if (tempItem is SketchRecordGraphNodesAction)
                {
                    var tempAction = tempItem as SketchRecordGraphNodesAction;
                    LocalRecordsManager.RecordAction_SketchRecordGraphNodesAction(tempAction);
                }
                else if (tempItem is SketchRecordPointConstraintAction)
                {
                    var tempAction = tempItem as SketchRecordPointConstraintAction;
                    LocalRecordsManager.RecordAction_RemovePointConstraint(tempAction);
                }
                else
                {
                    Debug.LogError("SketchAction_AddNode: incorrect action type");
                }
            }
        }

        public override void NotifyChanges()
        {
            OnNotified?.Invoke(this, ActionRecords);
        }
    }
}

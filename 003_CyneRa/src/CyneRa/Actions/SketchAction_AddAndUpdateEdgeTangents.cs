/*
 * Smooths a node's curve by giving it matching tangents, computed from the node itself and its
 * previous and next neighbours in the surface constraint graph. The two edges meeting at the node
 * (previous→current and current→next) are then rewritten through nested
 * SketchAction_AddOrUpdateEdge actions run inline. Their undo records go into the overall list and
 * also into one list per edge. Because of those per-edge lists, ApplyToHistory can merge and
 * record each edge's changes as its own history entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using DataModel;
using UnityEngine;
using Sketch.Core;
using Sketch.Helper;
using Sketch.Components;
using Sketch.Tool;

namespace CyneRa.Actions
{
public class SketchAction_AddAndUpdateEdgeTangents : SketchAction
    {
        public SketchOnSurface TargetSurface { get; private set; }
        /// <summary>
        /// All three ids must be keys in the surface's NodePoints; Execute checks this before
        /// reading them.
        /// </summary>
        public string PreviousNodeId { get; private set; }
        public string CurrentNodeId { get; private set; }
        public string NextNodeId { get; private set; }
        public Vector3 TangentInValue { get; private set; }
        public Vector3 TangentOutValue { get; private set; }

        /// <summary>
        /// Kept apart from ActionRecords so that each edge's records can be merged on their own in
        /// ApplyToHistory.
        /// </summary>
        public List<SketchRecordActionGeneric> PreviousToCurrentEdgeActionRecords { get; private set; }
        public List<SketchRecordActionGeneric> CurrentToNextEdgeActionRecords { get; private set; }
        public SketchAction_AddAndUpdateEdgeTangents(SketchOnSurface targetSurface, string previousNodeId, string currentNodeId, string nextNodeId) : base(DrawingManager.Instance, SketchRecordsManager.Instance)
        {
            this.TargetSurface = targetSurface;
            this.PreviousNodeId = previousNodeId;
            this.CurrentNodeId = currentNodeId;
            this.NextNodeId = nextNodeId;
            this.PreviousToCurrentEdgeActionRecords = new List<SketchRecordActionGeneric>();
            this.CurrentToNextEdgeActionRecords = new List<SketchRecordActionGeneric>();
        }
        public override async UniTask Execute(Action<bool, object> onExecuteComplete)
        {
            // Any missing surface, graph, node or painted-edge table makes the whole action a
            // no-op. Indexing into NodePoints below relies on these ContainsKey checks.
            var invalidConditions =
                TargetSurface == null ||
                TargetSurface.SurfaceData == null ||
                TargetSurface.SurfaceData.SurfaceConstraintGraph == null ||
                TargetSurface.SurfaceData.SurfaceConstraintGraph.NodePoints == null ||
                !TargetSurface.SurfaceData.SurfaceConstraintGraph.NodePoints.ContainsKey(this.PreviousNodeId) ||
                !TargetSurface.SurfaceData.SurfaceConstraintGraph.NodePoints.ContainsKey(this.CurrentNodeId) ||
                !TargetSurface.SurfaceData.SurfaceConstraintGraph.NodePoints.ContainsKey(this.NextNodeId) ||
                TargetSurface.PaintedEdges == null;


            if (invalidConditions)
            {
                // A status of true with data false reports that nothing was changed. A successful
                // run reports true with data true, so callers tell the two apart by the second
                // value.
                onExecuteComplete?.Invoke(true, false);
                return;
            }
            SketchPlanePoint tempPreviousNode = TargetSurface.SurfaceData.SurfaceConstraintGraph.NodePoints[PreviousNodeId];
            SketchPlanePoint tempCurrentNode = TargetSurface.SurfaceData.SurfaceConstraintGraph.NodePoints[CurrentNodeId];
            SketchPlanePoint tempNextNode = TargetSurface.SurfaceData.SurfaceConstraintGraph.NodePoints[NextNodeId];

            (Vector3 tangentIn, Vector3 tangentOut) = BezierCurveHelper.GetSmoothedTangents(tempPreviousNode.ToVec2, tempCurrentNode.ToVec2, tempNextNode.ToVec2);
            this.TangentInValue = tangentIn;
            this.TangentOutValue = tangentOut;

            //Execute on the two edges, based on the given start-out and in-end tagnets, considering the node is possibily the start node or the end node of an edge.
            (string, string, string) PreviousToCurrentEdgeDetail = GraphHashHelper.GenerateGraphEdgeId(tempPreviousNode.UniqueID, tempCurrentNode.UniqueID);

            (string, string, string) CurrentToNextEdgeDetail = GraphHashHelper.GenerateGraphEdgeId(tempCurrentNode.UniqueID, tempNextNode.UniqueID);

            // GenerateGraphEdgeId returns the edge key as Item1 and the stored start and end node
            // ids as Item2 and Item3. Their order need not match the argument order, so each
            // edge's orientation is checked before tangents are assigned.
            SketchSceneEdge tempPreviousToCurrEdge = TargetSurface.PaintedEdges[PreviousToCurrentEdgeDetail.Item1];
            // If the previous node is the stored start, the edge keeps its existing start tangent
            // and tangentIn becomes its end tangent. If the edge is stored the other way round,
            // tangentIn becomes the start tangent and the existing end tangent is kept. Either
            // way, only the tangent at the current node's end changes.
            SketchAction_AddOrUpdateEdge addOrUpdateAction = new(TargetSurface,
                startNodeId: PreviousToCurrentEdgeDetail.Item2,
                endNodeId: PreviousToCurrentEdgeDetail.Item3,
                startTangent: PreviousToCurrentEdgeDetail.Item2 == tempPreviousNode.UniqueID ? tempPreviousToCurrEdge.EdgeInfo.StartTangent.ToVec3() : tangentIn,
                endTangent: PreviousToCurrentEdgeDetail.Item2 == tempPreviousNode.UniqueID ? tangentIn : tempPreviousToCurrEdge.EdgeInfo.EndTangent.ToVec3());

            // On the second edge, tangentOut goes to whichever end is the current node, and the
            // other end is given Vector3.zero. The existing tangent is not read here, unlike on
            // the first edge.
            SketchAction_AddOrUpdateEdge addOrUpdateAction2 = new(TargetSurface,
                startNodeId: CurrentToNextEdgeDetail.Item2,
                endNodeId: CurrentToNextEdgeDetail.Item3,
                startTangent: CurrentToNextEdgeDetail.Item2 == tempCurrentNode.UniqueID ? tangentOut : Vector3.zero,
                endTangent: CurrentToNextEdgeDetail.Item2 == tempCurrentNode.UniqueID ? Vector3.zero : tangentOut);

            // Each nested action runs synchronously, so its ActionRecords are already filled when
            // they are copied into the overall list and the per-edge list.
            addOrUpdateAction.InstantExecute();
            ActionRecords.AddRange(addOrUpdateAction.ActionRecords);
            PreviousToCurrentEdgeActionRecords.AddRange(addOrUpdateAction.ActionRecords);

            addOrUpdateAction2.InstantExecute();
            ActionRecords.AddRange(addOrUpdateAction2.ActionRecords);
            CurrentToNextEdgeActionRecords.AddRange(addOrUpdateAction2.ActionRecords);

            onExecuteComplete?.Invoke(true, true);
        }

        public override void ApplyToHistory()
        {
            // The as-cast turns any record that is not a SketchRecordGraphNodesAction into null
            // before merging. When a merge fails, that edge adds nothing to history, while the
            // other edge is still tried.
            if (SketchRecordsManager.TryMergeActions(PreviousToCurrentEdgeActionRecords.Select(x => x as SketchRecordGraphNodesAction).ToList(), out SketchRecordGraphNodesAction mergedRecordAction))
            {
                SketchRecordsManager.Instance.RecordAction_SketchRecordGraphNodesAction(mergedRecordAction);
            }

            if (SketchRecordsManager.TryMergeActions(CurrentToNextEdgeActionRecords.Select(x => x as SketchRecordGraphNodesAction).ToList(), out SketchRecordGraphNodesAction mergedRecordAction2))
            {
                SketchRecordsManager.Instance.RecordAction_SketchRecordGraphNodesAction(mergedRecordAction2);
            }
        }

        public override void NotifyChanges()
        {
            // Subscribers receive the two per-edge record lists as a tuple, ordered
            // previous→current first and current→next second.
            OnNotified?.Invoke(this, (this.PreviousToCurrentEdgeActionRecords, this.CurrentToNextEdgeActionRecords));
        }
    }
}

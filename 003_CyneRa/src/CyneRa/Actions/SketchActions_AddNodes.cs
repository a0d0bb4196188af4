/*
 * Builds sketch graph nodes on a surface from world positions and records undo history for them.
 * SketchAction_AddNode maps one world point into the surface's local 2D space and adds it to the
 * constraint graph. On success it spawns and links a scene CPoint for the node and emits one
 * add-node record. SketchAction_AddClosedNodesCycle runs AddNode inline for each candidate and
 * joins the accepted nodes in order with edge actions. It then closes the loop and merges every
 * collected record into a single history entry.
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
using Sketch.Components.UI;

namespace CyneRa.Actions
{
public class SketchAction_AddClosedNodesCycle : SketchAction
    {
        public SketchOnSurface TargetSurface { get; private set; }
        public List<Vector3> CandidateWorldPositionsToAdd { get; private set; }

        /// <summary>
        /// Holds only the nodes the graph accepted, in candidate order; rejected positions leave
        /// gaps that the edges skip over.
        /// </summary>
        public List<GraphSketchNode> AddedNewGraphNodes { get; private set; }

        public SketchAction_AddClosedNodesCycle(SketchOnSurface targetSurface, List<Vector3> candidateWorldPositionsToAdd) : base(DrawingManager.Instance, SketchRecordsManager.Instance)
        {
            this.TargetSurface = targetSurface;
            this.CandidateWorldPositionsToAdd = candidateWorldPositionsToAdd;
            AddedNewGraphNodes = new List<GraphSketchNode>();
        }

        public override async UniTask Execute(Action<bool, object> onExecuteComplete)
        {
            // These early returns never invoke the callback, so an InstantExecute caller gets
            // (false, null) for a missing surface, a missing list or too few candidates.
            if (TargetSurface == null)
                return;

            if (CandidateWorldPositionsToAdd == null)
                return;

            // A cycle needs at least three candidates, so lists of zero, one or two positions are
            // ignored.
            if (CandidateWorldPositionsToAdd.Count <= 2)
                return;

            for (int i = 0; i < CandidateWorldPositionsToAdd.Count; i++)
            {
                Vector3 worldPos = CandidateWorldPositionsToAdd[i];
                // An empty assigned id makes AddNode generate a fresh hash id for each node.
                SketchAction_AddNode addNodeAction = new(TargetSurface, worldPos, "");
                addNodeAction.InstantExecute();

                // The pair stays null when the graph rejects the node, so a rejected position
                // contributes neither records nor edges.
                if (addNodeAction.ResultGraphNodePair != null)
                {
                    AddedNewGraphNodes.Add(addNodeAction.ResultGraphNodePair.nodeValue);
                    ActionRecords.AddRange(addNodeAction.ActionRecords);

                    // Once at least two nodes are accepted, the newest is joined to the one
                    // accepted before it.
                    if (AddedNewGraphNodes.Count > 1)
                    {
                        SketchAction_AddOrUpdateEdge addEdgeAction = new SketchAction_AddOrUpdateEdge(
                            targetSurface: TargetSurface,
                            startNodeId: AddedNewGraphNodes[AddedNewGraphNodes.Count-2].UniqueID,
                            endNodeId: AddedNewGraphNodes[AddedNewGraphNodes.Count-1].UniqueID);
                        addEdgeAction.InstantExecute();

                        ActionRecords.AddRange(addEdgeAction.ActionRecords);
                    }
                }
            }

            // The closing edge joins the last accepted node back to the first once at least
            // three nodes were accepted.
            if (AddedNewGraphNodes.Count > 2)
            {
                // For candidates A, B, C, D that are all accepted, the loop adds edges A→B, B→C
                // and C→D, and this adds D→A. If B is rejected, the edges are A→C and C→D, then
                // D→A. If only two nodes are accepted, there is a single edge and no closing edge.
                SketchAction_AddOrUpdateEdge addEdgeAction2 = new SketchAction_AddOrUpdateEdge(
                targetSurface: TargetSurface,
                startNodeId: AddedNewGraphNodes[AddedNewGraphNodes.Count-1].UniqueID,
                endNodeId: AddedNewGraphNodes[0].UniqueID);

                addEdgeAction2.InstantExecute();
                ActionRecords.AddRange(addEdgeAction2.ActionRecords);
            }
            // The callback data is the list of accepted nodes, not the edges.
            onExecuteComplete?.Invoke(true, AddedNewGraphNodes);
        }

        public override void ApplyToHistory()
        {
            // All node and edge records of the cycle are merged into one entry, so a single undo
            // removes the whole cycle. If the merge fails, an error is logged and nothing is
            // recorded.
            if (SketchRecordsManager.TryMergeActions(ActionRecords.Select(x => x as SketchRecordGraphNodesAction).ToList(), out SketchRecordGraphNodesAction mergedRecordAction) == false)
            {
                Debug.LogError($"{GetType().Name}: merge action failed");
                return;
            }

            LocalRecordsManager.RecordAction_SketchRecordGraphNodesAction(mergedRecordAction);

        }

        public override void NotifyChanges()
        {
            OnNotified?.Invoke(this, this.ActionRecords);
        }
    }

/// <summary>
/// Pairs a graph node with the scene CPoint created for it, and is returned as AddNode's result.
/// </summary>
public class GraphNodePointPair
{
    public GraphSketchNode nodeValue;
    public CPoint cpointValue;
}

/// <summary>
/// Adds one node to a surface's constraint graph and creates its scene point.
/// </summary>
public class SketchAction_AddNode : SketchAction
    {
        public SketchOnSurface LocalSketchSurface { get; private set; }
        public Vector3 CandidateWorldPositionToAdd { get; private set; }

        public string AssignedNodeUniqueId { get; private set; }
        public GraphNodePointPair ResultGraphNodePair { get; private set; }

        public SketchAction_AddNode(SketchOnSurface targetSurface, Vector3 candidateWorldPosToAdd, string assignedId = "") : base(DrawingManager.Instance, SketchRecordsManager.Instance)
        {
            this.LocalSketchSurface = targetSurface;
            this.CandidateWorldPositionToAdd = candidateWorldPosToAdd;
            this.AssignedNodeUniqueId = assignedId;
        }
        public override async UniTask Execute(Action<bool, object> onExecuteComplete)
        {
            // The world position is turned into a 2D position relative to the surface transform,
            // which becomes the node's X and Y.
            Vector2 mappedNodePosition = SketchPlanePoint.GetNodeLocalPosFromSurface(LocalSketchSurface.transform, CandidateWorldPositionToAdd);

            GraphSketchNode nodeToAdd = new GraphSketchNode()
            {
                UniqueID = string.IsNullOrEmpty(AssignedNodeUniqueId) ? GraphHashHelper.GetNodeHashId() : AssignedNodeUniqueId,
                X = mappedNodePosition.x,
                Y = mappedNodePosition.y
            };


            // When the graph refuses the node, the callback gets (true, null): nothing is
            // instantiated, no record is made and ResultGraphNodePair stays null.
            if (LocalSketchSurface.SurfaceData.SurfaceConstraintGraph.TryAddNode(nodeToAdd) == false)
            {
                onExecuteComplete?.Invoke(true, null);
                return;
            }

            // The CPoint is spawned at the original world position with the surface's rotation,
            // then parented under the surface's CPointRoot.
            CPoint paintedNodePoint = GameObject.Instantiate(SketchDrawingResourceManager.SceneCPointPrefab, CandidateWorldPositionToAdd, LocalSketchSurface.transform.rotation).GetComponent<CPoint>();
            paintedNodePoint.transform.parent = LocalSketchSurface.CPointRoot;
            // The node and its CPoint reference each other, so either can be reached from the
            // other.
            paintedNodePoint.RefNodeData = nodeToAdd;
            nodeToAdd.GeneratedCPoint = paintedNodePoint;
            // The point is registered by its UniqueNodeId, so the surface can find the painted
            // point from a node id.
            LocalSketchSurface.PaintedCPoints.Add(paintedNodePoint.UniqueNodeId, paintedNodePoint);

            // A single add-node record describes this node for undo.
            SketchRecordGraphNodesAction addRecord = SketchRecordsManager.CreateAddNodeAction(LocalSketchSurface, nodeToAdd, null);

            ActionRecords.Add(addRecord);

            ResultGraphNodePair = new()
            {
                nodeValue = nodeToAdd,
                cpointValue = paintedNodePoint
            };

            onExecuteComplete?.Invoke(true, ResultGraphNodePair);
        }

        public override void ApplyToHistory()
        {
            // Unlike the cycle action, each record is pushed to history separately without
            // merging. Any record of another type is logged as an error and skipped.
            for (int i = 0; i < ActionRecords.Count; i++)
            {
                var record = ActionRecords[i];
                
                if (record is SketchRecordGraphNodesAction)
                {
                    SketchRecordGraphNodesAction recordAction = record as SketchRecordGraphNodesAction;
                    LocalRecordsManager.RecordAction_SketchRecordGraphNodesAction(recordAction);
                }
                else
                {
                    Debug.LogError("SketchAction_AddNode: incorrect action type");
                }
            }
        }

        public override void NotifyChanges()
        {
            // Subscribers receive the plain list of records collected by this action.
            OnNotified?.Invoke(this, this.ActionRecords);
        }
    }
}

/*
 * Splits an existing painted edge between two graph nodes by inserting a new node at a world
 * position. Execute checks both node ids against the surface's constraint graph and the
 * painted-edge map. It then removes the old edge from both neighbor lists, the graph and the map,
 * and destroys its object. Next it runs SketchAction_AddNode and two SketchAction_AddOrUpdateEdge
 * actions in place, so the new node is linked to each original end. ActionRecords collects, in
 * order, the edge removal, the node-creation records and one merged edge-addition record.
 * ApplyToHistory forwards each record to the local records manager, and NotifyChanges broadcasts
 * the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using DataModel;
using Sketch.Components;
using Sketch.Components.UI;
using Sketch.Core;
using Sketch.Helper;
using UnityEngine;

namespace CyneRa.Actions
{
    public class SketchAction_AddNodeBetweenNodes : SketchAction
    {
        public SketchOnSurface TargetSurface { get; private set; }
        public string StartNodeId { get; private set; }
        public string EndNodeId { get; private set; }
        public Vector3 WorldSpawnPosition { get; private set; }
        public GraphNodePointPair ResultGraphNodePair { get; private set; }

        public SketchAction_AddNodeBetweenNodes(SketchOnSurface targetSurface, string startNodeId, string endNodeId,
            Vector3 worldSpawnPosition)
            : base(DrawingManager.Instance, SketchRecordsManager.Instance)
        {
            TargetSurface = targetSurface;
            StartNodeId = startNodeId;
            EndNodeId = endNodeId;
            WorldSpawnPosition = worldSpawnPosition;
        }


        public override async UniTask Execute(Action<bool, object> onExecuteComplete)
        {
            // Any failed check leaves isValid false. The two ContainsKey checks below test isValid
            // first, so a null TargetSurface is never dereferenced.
            bool isValid = true;
            if (TargetSurface == null)
                isValid = false;

            if (string.IsNullOrEmpty(StartNodeId))
                isValid = false;

            if (string.IsNullOrEmpty(EndNodeId))
                isValid = false;

            // Check if these points exists already...
            if (isValid && !TargetSurface.SurfaceData.SurfaceConstraintGraph.NodePoints.ContainsKey(StartNodeId))
                isValid = false;

            if (isValid && !TargetSurface.SurfaceData.SurfaceConstraintGraph.NodePoints.ContainsKey(EndNodeId))
                isValid = false;

            if (!isValid)
            {
                // Invalid input still reports true, but with null data. The success paths pass
                // ResultGraphNodePair instead.
                onExecuteComplete?.Invoke(true, null);
                return;
            }

            // The `as` cast yields null if the stored point is not a GraphSketchNode, and the
            // RemoveNeighbor calls below use these values directly.
            GraphSketchNode tempStartNode =
                TargetSurface.SurfaceData.SurfaceConstraintGraph.NodePoints[StartNodeId] as GraphSketchNode;
            GraphSketchNode tempEndNode =
                TargetSurface.SurfaceData.SurfaceConstraintGraph.NodePoints[EndNodeId] as GraphSketchNode;

            // Try get edge from paintedEdges...
            var (edgeId, _, _) = GraphHashHelper.GenerateGraphEdgeId(StartNodeId, EndNodeId);
            // The edge id comes from the two node ids. If no painted edge exists for that pair,
            // the action ends before any change or record is made.
            if (!TargetSurface.PaintedEdges.ContainsKey(edgeId))
            {
                onExecuteComplete?.Invoke(true, null);
                return;
            }

            SketchSceneEdge tempSketchSceneEdge = TargetSurface.PaintedEdges[edgeId];

            // Record this deletion...
            var removeEdgeAction = SketchRecordsManager.CreateAddOrRemoveEdgesAction(TargetSurface,
                new List<(GraphSketchNode, GraphSketchNode)>() { (tempStartNode, tempEndNode) }, true);
            // This removal record is built while both nodes still list each other as neighbors,
            // because the unlinking comes after it.
            ActionRecords.Add(removeEdgeAction);

            tempStartNode.RemoveNeighbor(EndNodeId);
            tempEndNode.RemoveNeighbor(StartNodeId);

            // The graph is told the edge is gone before the painted object is dropped and
            // destroyed. CleanUp runs before Unity's Destroy, which takes effect at the end of the
            // frame.
            TargetSurface.SurfaceData.SurfaceConstraintGraph.MarkEdgeRemoved(StartNodeId, EndNodeId);
            TargetSurface.PaintedEdges.Remove(edgeId);
            tempSketchSceneEdge.CleanUp();
            UnityEngine.Object.Destroy(tempSketchSceneEdge.gameObject);

            SketchAction_AddNode tempAction = new SketchAction_AddNode(TargetSurface, WorldSpawnPosition, "");
            tempAction.InstantExecute();

            // If node creation yields no pair, the old edge stays removed and its removal record
            // stays in ActionRecords. The callback again gets null data.
            if (tempAction.ResultGraphNodePair == null)
            {
                onExecuteComplete?.Invoke(true, null);
                return;
            }

            ResultGraphNodePair = tempAction.ResultGraphNodePair;

            // The node-creation records go after the edge removal, so the history holds the
            // changes in the order they were made.
            ActionRecords.AddRange(tempAction.ActionRecords);


            // This builds two edges, start to new node and new node to end. The three-argument
            // constructor sets both tangents to Vector3.zero.
            var tempExecute1 = new SketchAction_AddOrUpdateEdge(TargetSurface, tempStartNode.UniqueID,
                ResultGraphNodePair.nodeValue.UniqueID);
            var tempExecute2 = new SketchAction_AddOrUpdateEdge(TargetSurface, ResultGraphNodePair.nodeValue.UniqueID,
                tempEndNode.UniqueID);

            tempExecute1.InstantExecute();
            tempExecute2.InstantExecute();


            // Records from both nested actions are cast with `as`, so any record of another type
            // becomes null in this list.
            var actions = new List<SketchRecordGraphNodesAction>();
            actions.AddRange(tempExecute1.ActionRecords.Select(x => x as SketchRecordGraphNodesAction));
            actions.AddRange(tempExecute2.ActionRecords.Select(x => x as SketchRecordGraphNodesAction));

            // If merging fails, the new node is already linked and its pair is reported, but no
            // edge-addition record is added to ActionRecords.
            if (!SketchRecordsManager.TryMergeActions(actions, out SketchRecordGraphNodesAction mergedEdgeAction))
            {
                onExecuteComplete?.Invoke(true, ResultGraphNodePair);
                return;
            }

            ActionRecords.Add(mergedEdgeAction);
            onExecuteComplete?.Invoke(true, ResultGraphNodePair);
        }

        public override void ApplyToHistory()
        {
            // Every record is expected to be a SketchRecordGraphNodesAction. Any other type is
            // logged as an error and skipped.
            for (int i = 0; i < ActionRecords.Count; i++)
            {
                var tempItem = ActionRecords[i];

                if (tempItem is SketchRecordGraphNodesAction)
                {
                    var tempAction = tempItem as SketchRecordGraphNodesAction;
                    LocalRecordsManager.RecordAction_SketchRecordGraphNodesAction(tempAction);
                }
                else
                {
                    Debug.LogError("SketchAction_AddNodeBetweenNodes: incorrect action type");
                }
            }
        }

        public override void NotifyChanges()
        {
            OnNotified?.Invoke(this, ActionRecords);
        }
    }
}

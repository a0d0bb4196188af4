/*
 * Connects two nodes of a surface's constraint graph with a drawn edge, or updates the tangents of
 * the edge that already joins them. Execute checks the surface, its data, graph, node map and both
 * ids. It then chooses UpdateExistingEdge when the start node already lists the end node as a
 * neighbor, and CreateNewEdge otherwise. Both paths store per-node tangents and mark the edge
 * dirty. They also find or instantiate the SketchSceneEdge in PaintedEdges, rebuild it, and append
 * one add-edge record to ActionRecords. ApplyToHistory sends those records to the local records
 * manager, and NotifyChanges broadcasts them.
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
using Sketch.Tool;
using UnityEngine;

namespace CyneRa.Actions
{
    public class SketchAction_AddOrUpdateEdge : SketchAction
    {
        public SketchOnSurface TargetSurface { get; private set; }
        public string StartNodeId { get; private set; }
        public string EndNodeId { get; private set; }

        public Vector3 StartTangent { get; private set; }
        public Vector3 EndTangent { get; private set; }


        /// <summary>
        /// Tangents are stored per end. StartTangent goes into the start node's info toward the end
        /// node, and EndTangent goes into the end node's info toward the start node.
        /// </summary>
        public SketchAction_AddOrUpdateEdge(SketchOnSurface targetSurface, string startNodeId, string endNodeId,
            Vector3 startTangent, Vector3 endTangent)
            : base(DrawingManager.Instance, SketchRecordsManager.Instance)
        {
            TargetSurface = targetSurface;
            StartNodeId = startNodeId;
            EndNodeId = endNodeId;
            StartTangent = startTangent;
            EndTangent = endTangent;
        }

        /// <summary>
        /// This form is for callers with no tangents; both are set to Vector3.zero.
        /// </summary>
        public SketchAction_AddOrUpdateEdge(SketchOnSurface targetSurface, string startNodeId, string endNodeId)
            : base(DrawingManager.Instance, SketchRecordsManager.Instance)
        {
            TargetSurface = targetSurface;
            StartNodeId = startNodeId;
            EndNodeId = endNodeId;
            StartTangent = Vector3.zero;
            EndTangent = Vector3.zero;
        }

        public override async UniTask Execute(Action<bool, object> onExecuteComplete)
        {
            // Each check after the first tests isValid before it runs. The chain therefore stops
            // at the first null member, and later members are never dereferenced.
            bool isValid = true;
            if (TargetSurface == null)
                isValid = false;

            if (isValid && TargetSurface.SurfaceData == null)
                isValid = false;

            if (isValid && TargetSurface.SurfaceData.SurfaceConstraintGraph == null)
                isValid = false;

            if (isValid && TargetSurface.SurfaceData.SurfaceConstraintGraph.NodePoints == null)
                isValid = false;

            if (isValid && !TargetSurface.SurfaceData.SurfaceConstraintGraph.NodePoints.ContainsKey(StartNodeId))
                isValid = false;

            if (isValid && !TargetSurface.SurfaceData.SurfaceConstraintGraph.NodePoints.ContainsKey(EndNodeId))
                isValid = false;

            if (!isValid)
            {
                // A failed check reports true with false as data, while the normal path at the end
                // reports true with true.
                onExecuteComplete?.Invoke(true, false);
                return;
            }

            GraphSketchNode tempStartNode =
                TargetSurface.SurfaceData.SurfaceConstraintGraph.NodePoints[StartNodeId] as GraphSketchNode;
            GraphSketchNode tempEndNode =
                TargetSurface.SurfaceData.SurfaceConstraintGraph.NodePoints[EndNodeId] as GraphSketchNode;

            // Whether the edge exists is decided only by the start node's neighbor list.
            if (tempStartNode.ConnectedNeighbors.Contains(tempEndNode.UniqueID))
            {
                UpdateExistingEdge(TargetSurface, tempStartNode, tempEndNode, StartTangent, EndTangent);
            }
            else
            {
                CreateNewEdge(TargetSurface, tempStartNode, tempEndNode, StartTangent, EndTangent);
            }

            onExecuteComplete?.Invoke(true, true);
        }

        public override void ApplyToHistory()
        {
            // Only SketchRecordGraphNodesAction records are expected here. Other types are logged
            // and skipped.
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
                    Debug.LogError("SketchAction_AddEdges: incorrect action type");
                }
            }
        }

        public override void NotifyChanges()
        {
            OnNotified?.Invoke(this, ActionRecords);
        }


        // Private section to hold onto the logic of the main API execution...

        private void CreateNewEdge(SketchOnSurface tempTargetSurface, GraphSketchNode tempStartNode,
            GraphSketchNode tempEndNode, Vector3 startTangentValue, Vector3 endTangentValue)
        {
            // Update the respective nodes from their neighbors...
            tempStartNode.AddNeighbor(tempEndNode.UniqueID);
            // Links are added in both directions, matching the paired RemoveNeighbor calls the
            // removal actions make. The pair is then marked dirty in the graph.
            tempEndNode.AddNeighbor(tempStartNode.UniqueID);
            tempTargetSurface.SurfaceData.SurfaceConstraintGraph.MarkEdgeDirty(tempStartNode.UniqueID,
                tempEndNode.UniqueID);

            // Each node stores its tangent keyed by the other node's id, converted to the
            // serializable vector form.
            tempStartNode.AddOrUpdateEdgeInfo(tempEndNode.UniqueID, startTangentValue.ToSerializeVec3());
            tempEndNode.AddOrUpdateEdgeInfo(tempStartNode.UniqueID, endTangentValue.ToSerializeVec3());


            // The edge info is read after the neighbors and tangents are written. Its RefEdgeId is
            // the key used in PaintedEdges.
            GraphEdgeInfoContainer tempEdgeInfo = SketchRecordsManager.GetEdgeInfoFromNode(
                tempTargetSurface.SurfaceData.SurfaceConstraintGraph, (tempStartNode, tempEndNode));

            SketchSceneEdge tempEdge = null;
            // An existing non-null painted edge is reused. A missing key or a null value leads to
            // a new object built from the edge prefab and parented under the surface's EdgeRoot.
            if (tempTargetSurface.PaintedEdges.TryGetValue(tempEdgeInfo.RefEdgeId, out var temp) && temp != null)
            {
                tempEdge = temp;
            }
            else
            {
                GameObject tempEdgeObj = UnityEngine.Object.Instantiate(SketchDrawingResourceManager.EdgePrefab,
                    Vector3.zero,
                    Quaternion.identity);
                tempEdge = tempEdgeObj.GetComponent<SketchSceneEdge>();
                tempEdgeObj.transform.parent = tempTargetSurface.EdgeRoot;
            }

            // BuildEdge runs on reused and new objects alike, so the drawn edge is rebuilt from
            // the current nodes and edge info either way.
            tempEdge.BuildEdge(tempTargetSurface, tempEdgeInfo, tempStartNode, tempEndNode);

            // Assigning by key adds a new entry or replaces the existing one for this edge id.
            tempTargetSurface.PaintedEdges[tempEdgeInfo.RefEdgeId] = tempEdge;

            // Record this addition...
            var addEdgeAction = SketchRecordsManager.CreateAddOrRemoveEdgesAction(tempTargetSurface,
                new List<(GraphSketchNode, GraphSketchNode)>() { (tempStartNode, tempEndNode) }, false);
            // The final false argument selects the add form of the record; the removal actions
            // pass true.
            ActionRecords.Add(addEdgeAction);
        }

        /// <summary>
        /// Updates the tangents and the drawn edge of an existing connection.
        /// </summary>
        /// <param name="tempTargetSurface"></param>
        /// <param name="tempStartNode"></param>
        /// <param name="tempEndNode"></param>
        /// <param name="startTangentValue"></param>
        /// <param name="endTangentValue"></param>
        private void UpdateExistingEdge(SketchOnSurface tempTargetSurface, GraphSketchNode tempStartNode,
            GraphSketchNode tempEndNode, Vector3 startTangentValue, Vector3 endTangentValue)
        {
            // Tangents are written first and the pair is marked dirty after. No neighbor links are
            // touched, because the edge already exists.
            tempStartNode.AddOrUpdateEdgeInfo(tempEndNode.UniqueID, startTangentValue.ToSerializeVec3());
            tempEndNode.AddOrUpdateEdgeInfo(tempStartNode.UniqueID, endTangentValue.ToSerializeVec3());

            tempTargetSurface.SurfaceData.SurfaceConstraintGraph.MarkEdgeDirty(tempStartNode.UniqueID,
                tempEndNode.UniqueID);

            // As in the create path, the edge info is read after the writes, and its RefEdgeId
            // locates the painted edge.
            GraphEdgeInfoContainer tempEdgeInfo = SketchRecordsManager.GetEdgeInfoFromNode(
                tempTargetSurface.SurfaceData.SurfaceConstraintGraph, (tempStartNode, tempEndNode));

            SketchSceneEdge tempEdge = null;
            // As in the create path, a stored entry that is null is treated as missing.
            if (tempTargetSurface.PaintedEdges.TryGetValue(tempEdgeInfo.RefEdgeId, out var temp) && temp != null)
            {
                tempEdge = temp;
            }
            else
            {
                GameObject tempEdgeObj = UnityEngine.Object.Instantiate(SketchDrawingResourceManager.EdgePrefab,
                    Vector3.zero,
                    Quaternion.identity);
                tempEdge = tempEdgeObj.GetComponent<SketchSceneEdge>();
                tempEdgeObj.transform.parent = tempTargetSurface.EdgeRoot;
                // Assigning by key overwrites a null entry left for this line.
                tempTargetSurface.PaintedEdges[tempEdgeInfo.RefEdgeId] = tempEdge;
            }


            // Rebuilding the existing or newly created object redraws the edge with the updated
            // tangents.
            tempEdge.BuildEdge(tempTargetSurface, tempEdgeInfo, tempStartNode, tempEndNode);

            // Record this update...
            var addEdgeAction = SketchRecordsManager.CreateAddOrRemoveEdgesAction(tempTargetSurface,
                new List<(GraphSketchNode, GraphSketchNode)>() { (tempStartNode, tempEndNode) }, false);
            // An update produces the same add-edge record for the pair as a new edge does.
            ActionRecords.Add(addEdgeAction);
        }
    }
}

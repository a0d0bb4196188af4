/*
 * Deletes a list of sketch points from a surface, together with their constraints and painted
 * edges. Execute requires a surface and a non-empty list, then calls DeleteNodes. For each node,
 * DeleteNodes first removes constraints through the constraint manager. It then builds one
 * node-removal record before any node is detached. Finally it destroys each painted edge to a
 * neighbor, removes the node from the graph and the painted control points, and clears its spawned
 * objects. ActionRecords ends with the constraint records followed by the node-removal record, and
 * ApplyToHistory routes each kind to its own records-manager call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using DataModel;
using Sketch.Components;
using Sketch.Core;
using Sketch.Helper;
using UnityEngine;

namespace CyneRa.Actions
{
    public class SketchAction_DeleteNode : SketchAction
    {
        public List<SketchPlanePoint> DeleteCandidateNodes { get; private set; }
        public GraphNodeConstraintManager LocalConstraintManager { get; private set; }
        public SketchOnSurface LocalSketchSurface { get; private set; }

        public SketchAction_DeleteNode(SketchOnSurface targetSurface, List<SketchPlanePoint> deleteCandidates)
            : base(DrawingManager.Instance, SketchRecordsManager.Instance)
        {
            // The constraint manager is taken from its singleton when the action is constructed.
            LocalConstraintManager = GraphNodeConstraintManager.Instance;
            LocalSketchSurface = targetSurface;
            DeleteCandidateNodes = deleteCandidates;
        }

        public override async UniTask Execute(Action<bool, object> onExecuteComplete)
        {
            bool isValidAction = true;
            if (LocalSketchSurface == null)
                isValidAction = false;

            if (DeleteCandidateNodes == null)
                isValidAction = false;
            else if (DeleteCandidateNodes.Count <= 0)
                isValidAction = false;

            if (!isValidAction)
            {
                // Invalid input reports true with false as data; a completed deletion reports
                // true, true.
                onExecuteComplete?.Invoke(true, false);
                return;
            }


            DeleteNodes(LocalSketchSurface, DeleteCandidateNodes);

            onExecuteComplete?.Invoke(true, true);
        }

        /// <summary>
        /// Repeats Execute's surface and list checks. It returns without any change or record on a
        /// null surface or a null or empty list.
        /// </summary>
        private void DeleteNodes(SketchOnSurface targetSurface, List<SketchPlanePoint> pointsToDelete)
        {
            if (targetSurface == null)
                return;


            if (pointsToDelete == null)
                return;

            if (pointsToDelete.Count <= 0)
                return;


            // Points that are not GraphSketchNode become null through the `as` cast, and the loops
            // below use them directly.
            List<GraphSketchNode> templateNodesToDelete =
                pointsToDelete.Select(x => x as GraphSketchNode).ToList();

            // Constraints are removed with one call per node, each passing a one-element id list.
            // The returned records are appended in node order.
            foreach (var value in templateNodesToDelete)
            {
                var constraintsActions = LocalConstraintManager.RemoveConstraintFromNodes(targetSurface,
                    new List<string>() { value.UniqueID });

                ActionRecords.AddRange(constraintsActions);
            }


            // The removal record is built for all nodes at once, before any node loses its edges
            // or leaves the graph.
            var removeNodesAction =
                SketchRecordsManager.CreateAddOrRemoveNodesAction(targetSurface, templateNodesToDelete, true);

            foreach (var item in templateNodesToDelete)
            {
                // Each neighbor gives an edge id derived from the pair. If two deleted nodes share
                // an edge, only the first one finds it, because its map entry is removed at that
                // point.
                foreach (var neighborId in item.ConnectedNeighbors)
                {
                    // Try get edge from paintedEdges...
                    var (edgeId, _, _) = GraphHashHelper.GenerateGraphEdgeId(item.UniqueID, neighborId);
                    if (targetSurface.PaintedEdges.TryGetValue(edgeId, out SketchSceneEdge tempSketchSceneEdge))
                    {
                        targetSurface.PaintedEdges.Remove(edgeId);
                        // The map entry is removed even when its value is null. Only a non-null
                        // edge object is cleaned up and destroyed.
                        if (tempSketchSceneEdge != null)
                        {
                            tempSketchSceneEdge.CleanUp();
                            UnityEngine.Object.Destroy(tempSketchSceneEdge.gameObject);
                        }
                    }
                }

                // Perform removals...
                targetSurface.SurfaceData.SurfaceConstraintGraph.TryRemoveNodeAndUpdateNeighbors(item.UniqueID);
                // The node's painted control point entry is removed by id after the graph removal.
                targetSurface.PaintedCPoints.Remove(item.UniqueID);

                item.ClearSpawnedCPointObjects();
            }

            // The node-removal record is added last, after every constraint record.
            ActionRecords.Add(removeNodesAction);
        }


        public override void ApplyToHistory()
        {
            // Graph records and point-constraint records go to separate records-manager calls. Any
            // other type is logged and skipped.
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
                    Debug.LogError("SketchAction_DeleteNodes: incorrect action type");
                }
            }
        }

        public override void NotifyChanges()
        {
            OnNotified?.Invoke(this, ActionRecords);
        }
    }
}

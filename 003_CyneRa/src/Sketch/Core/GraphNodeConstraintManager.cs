/*
 * Keeps the active plane constraint graph for the surface being sketched on and routes node moves
 * and constraint edits through it, turning graph changes into events that listeners use to refresh
 * visuals. InitGraph selects or creates the graph for a surface and must run first; until then the
 * move and constraint methods return Fail, false or null. Moves are staged by the graph and then
 * committed together by ConfirmNodeMovesToGraph, which raises one position event per batch.
 * SketchAction notifications are turned into OnGraphChanged calls that carry the ids of the nodes
 * each action touched.
 */
using CyneRa.Actions;
using Sketch.Components;
using Sketch.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Sketch.Core
{
    public class GraphNodeConstraintManager : MonoBehaviour
    {
        /// <summary>
        /// Singleton reference set by the first instance to wake; later instances remove their own
        /// component in Awake.
        /// </summary>
        public static GraphNodeConstraintManager Instance;
        /// <summary>
        /// Root transform of the surface whose graph is current; it is passed as the first argument
        /// of the position and constraint events.
        /// </summary>
        public Transform CurrrentGraphRefSurfaceTranform { get; private set; }
        public PlaneConstraintGraph CurrentConstraintGraph { get; private set; }
        /// <summary>
        /// Keyed by SurfaceData.UniqueId, so switching back to a surface already loaded reuses its
        /// stored graph instead of building a new one.
        /// </summary>
        public Dictionary<string, SurfaceData> LoadedSurfaceDatas { get; set; } = new Dictionary<string, SurfaceData>();

        /// <summary>
        /// Receives the ids of the nodes affected by a sketch action; it is invoked directly, not
        /// through a null-conditional call.
        /// </summary>
        public Action<List<string>> OnGraphChanged;
        public Action<Transform, PlaneConstraintGraph, Dictionary<string, Vector2>> OnGraphNodePosChanged;
        public Action<Transform, PlaneConstraintGraph, string, string, bool> OnNodeConstraintAddOrRemoved;
        public Action<Transform, PlaneConstraintGraph, string, string> OnNodeConstraintModified;

        public bool showDebugLog = false;

        private void Awake()
        {
            // Destroy(this) removes only this component, not its GameObject, so the first manager
            // stays the Instance.
            if (Instance != null)
            {
                Destroy(this);
                return;
            }

            Instance = this;
        }

        void Start()
        {
            // Removing before adding keeps this handler registered at most once on the static
            // event.
            SketchAction.OnNotified -= OnActionNotified;
            SketchAction.OnNotified += OnActionNotified;
        }

        private void OnDestroy()
        {
            SketchAction.OnNotified -= OnActionNotified;
        }

        //update visual by graph node data
        void ConfirmNodeMovesToGraph() 
        {
            var nodesToBeMoved = new List<string>(CurrentConstraintGraph.NodePoints.Keys);
            var nodesToBeMovedRefreshPos = new Dictionary<string, Vector2>();

            foreach (var node in nodesToBeMoved)
            {
                // Only nodes whose ConfirmPreparedMove reports true are collected, each with the
                // position it outputs.
                if (CurrentConstraintGraph.NodePoints[node].ConfirmPreparedMove(out Vector2 confirmMove))
                {
                    nodesToBeMovedRefreshPos.Add(node, confirmMove);
                }
            }
            // The graph is marked and the event raised once for the whole batch, and not at all
            // when nothing moved.
            if(nodesToBeMovedRefreshPos.Count > 0)
            {
                CurrentConstraintGraph.MarkNodesMoved(nodesToBeMovedRefreshPos.Keys);
                OnGraphNodePosChanged?.Invoke(CurrrentGraphRefSurfaceTranform, CurrentConstraintGraph, nodesToBeMovedRefreshPos);
            }
        }

        //This method handles by distributing to different solutions according to different actions.
        //When new actions are added, remember add `else if (sender is XXAction)` 
        void OnActionNotified(object sender, object data)
        {
            // Each branch collects the node ids the action touched; for example, the edge-tangent
            // action reports its previous, current and next node ids.
            if (sender is SketchAction_AddNode)
            {
                var action = sender as SketchAction_AddNode;
                OnGraphChanged(new List<string> { action.ResultGraphNodePair.nodeValue.UniqueID });
            }
            else if (sender is SketchAction_AddNodeBetweenNodes)
            {
                var action = sender as SketchAction_AddNodeBetweenNodes;
                OnGraphChanged(new List<string> { action.ResultGraphNodePair.nodeValue.UniqueID });
            }
            else if (sender is SketchAction_AddAndUpdateEdgeTangents)
            {
                var action = sender as SketchAction_AddAndUpdateEdgeTangents;
                OnGraphChanged(new List<string> { action.PreviousNodeId, action.CurrentNodeId, action.NextNodeId });
            }
            else if (sender is SketchAction_AddClosedNodesCycle)
            {
                var action = sender as SketchAction_AddClosedNodesCycle;
                OnGraphChanged(action.AddedNewGraphNodes.Select(x => x.UniqueID).ToList());
            }
            else if (sender is SketchAction_AddOrUpdateEdge)
            {
                var action = sender as SketchAction_AddOrUpdateEdge;
                OnGraphChanged(new List<string> { action.StartNodeId, action.EndNodeId });
            }
            else if (sender is SketchAction_DeleteNode)
            {
                var action = sender as SketchAction_DeleteNode;
                OnGraphChanged(action.DeleteCandidateNodes.Select(x => x.UniqueID).ToList());
            }
            else if (sender is SketchAction_RemoveEdge)
            {
                var action = sender as SketchAction_RemoveEdge;
                OnGraphChanged(new List<string> { action.EdgeStartNodeId, action.EdgeEndNodeId });
            }
            else
            {
                // Unknown action types are logged and raise no event.
                Debug.LogError("OnActionNotified: unsupported sender");
            }
        }

        public void InitGraph(SurfaceData targetSurface)
        {
            // A surface already loaded keeps its existing graph; only the current transform and
            // graph pointers are switched.
            if (LoadedSurfaceDatas.ContainsKey(targetSurface.UniqueId)) //continue to use graph, changing to another surface
            {
                CurrrentGraphRefSurfaceTranform = targetSurface.SurfaceRootTransform;
                CurrentConstraintGraph = targetSurface.SurfaceConstraintGraph;
                return;
            }

            CurrrentGraphRefSurfaceTranform = targetSurface.SurfaceRootTransform;
            // A surface seen for the first time gets a fresh empty graph, replacing any graph it
            // already held.
            targetSurface.SurfaceConstraintGraph = new PlaneConstraintGraph();
            CurrentConstraintGraph = targetSurface.SurfaceConstraintGraph;

            // The ContainsKey check above keeps Add from meeting a duplicate key.
            LoadedSurfaceDatas.Add(targetSurface.UniqueId, targetSurface);
        }

        //this is used when drag or pinch points on surface to prepocess before move, not directly manipulate visual
        //manipulate visual will be done after confirm
        public SketchNodeMoveStatusType TryMoveNode(string sourceUniqueId, Vector2 moveToPos)
        {
            if (CurrentConstraintGraph == null)
            {
                return SketchNodeMoveStatusType.Fail;
            }

            if (!CurrentConstraintGraph.NodePoints.ContainsKey(sourceUniqueId))
            {
                return SketchNodeMoveStatusType.Fail;
            }

            // The target position becomes an offset: a node at (2,3) moved to (5,3) gives
            // moveValue (3,0).
            Vector2 oriPos = CurrentConstraintGraph.NodePoints[sourceUniqueId].ToVec2;
            Vector2 moveValue = moveToPos - oriPos;

            var result = CurrentConstraintGraph.TryMovePoint(sourceUniqueId, new HashSet<string>(), moveValue);
            // Staged moves are committed only on Success; any other status returns without
            // touching the node positions.
            if (result == SketchNodeMoveStatusType.Success)
            {
                ConfirmNodeMovesToGraph();
            }

            return result;
        }


        //move dict will be verified and preprocesssed stage by stage, so visual will not be modified
        public SketchNodeMoveStatusType TryMoveNodes(Dictionary<string, Vector2> nodesMoveDict)
        {
            if (nodesMoveDict == null)
            {
                return SketchNodeMoveStatusType.Fail;
            }

            if(nodesMoveDict.Count == 0)
            {
                return SketchNodeMoveStatusType.Fail;
            }

            // Dictionary values are target positions, not offsets, and each entry is committed
            // before the next is tried. The loop stops at the first non-Success result, and moves
            // already committed stay applied.
            foreach (var kvp in nodesMoveDict)
            {
                var result = TryMoveNode(kvp.Key, kvp.Value);
                if (result != SketchNodeMoveStatusType.Success)
                {
                    return result;
                }
            }

            return SketchNodeMoveStatusType.Success;
        }

        public List<DataModel.SketchRecordPointConstraintAction> RemoveConstraintFromNodes(SketchOnSurface targetSurface, List<string> nodesToBeRemoved)
        {
            if (CurrentConstraintGraph == null)
            {
                return null;
            }



            // Matching constraints are gathered first and removed only after the scan of the spawn
            // root's children is complete.
            var willBeDeletedConstraintUIds = new List<VisualLineConstraint>();
            for (int i = 0; i < targetSurface.ConstraintSpawnRoot.childCount; i++)
            {
                var child = targetSurface.ConstraintSpawnRoot.GetChild(i);
                if (child.GetComponent<VisualLineConstraint>() is var lineConstraint && lineConstraint != null)
                {
                    // A constraint is selected when either of its ends is among the listed nodes.
                    if (nodesToBeRemoved.Contains(lineConstraint.StartPointId) || nodesToBeRemoved.Contains(lineConstraint.EndPointId))
                    {
                        willBeDeletedConstraintUIds.Add(lineConstraint);
                    }
                }
            }

            var result = new List<DataModel.SketchRecordPointConstraintAction>();

            foreach (var willBeDeletedLineConstraint in willBeDeletedConstraintUIds)
            {
                // GetConstraintKeys yields one key per endpoint, so the constraint is removed from
                // both the start node and the end node.
                var keys = PlaneConstraintGraph.GetConstraintKeys(willBeDeletedLineConstraint.StartPointId, willBeDeletedLineConstraint.EndPointId, willBeDeletedLineConstraint.ConstraintType);
                RemoveConstraint(willBeDeletedLineConstraint.StartPointId, keys.Item1);
                RemoveConstraint(willBeDeletedLineConstraint.EndPointId, keys.Item2);

                // One record is built for each removed visual constraint, keeping its type and
                // value; the list is empty when nothing matched.
                var removeConstraintAction = SketchRecordsManager.CreateRemoveConstraintAction(targetSurface.SurfaceId, willBeDeletedLineConstraint.UniqueId, willBeDeletedLineConstraint.StartPointId, willBeDeletedLineConstraint.EndPointId,
                     willBeDeletedLineConstraint.ConstraintType, willBeDeletedLineConstraint.ConstraintValue);
                result.Add(removeConstraintAction);
            }

            return result;
        }

        //remove constraint of any edge between start node and end node
        public List<DataModel.SketchRecordPointConstraintAction> RemoveConstraintsFromEdge(SketchOnSurface targetSurface, string startNodeId, string endNodeId)
        {
            if (CurrentConstraintGraph == null)
            {
                return null;
            }

            var willBeDeletedConstraintUIds = new List<VisualLineConstraint>();
            for (int i = 0; i < targetSurface.ConstraintSpawnRoot.childCount; i++)
            {
                var child = targetSurface.ConstraintSpawnRoot.GetChild(i);
                if (child.GetComponent<VisualLineConstraint>() is var lineConstraint && lineConstraint != null)
                {
                    // Direction is ignored: a constraint stored as A→B or as B→A both match the
                    // edge A–B.
                    if ((lineConstraint.StartPointId == startNodeId && lineConstraint.EndPointId == endNodeId) ||
                        (lineConstraint.StartPointId == endNodeId && lineConstraint.EndPointId == startNodeId))
                    {
                        willBeDeletedConstraintUIds.Add(lineConstraint);
                    }
                }
            }

            var result = new List<DataModel.SketchRecordPointConstraintAction>();

            foreach (var willBeDeletedLineConstraint in willBeDeletedConstraintUIds)
            {
                var keys = PlaneConstraintGraph.GetConstraintKeys(willBeDeletedLineConstraint.StartPointId, willBeDeletedLineConstraint.EndPointId, willBeDeletedLineConstraint.ConstraintType);
                RemoveConstraint(willBeDeletedLineConstraint.StartPointId, keys.Item1);
                RemoveConstraint(willBeDeletedLineConstraint.EndPointId, keys.Item2);

                var removeConstraintAction = SketchRecordsManager.CreateRemoveConstraintAction(targetSurface.SurfaceId, willBeDeletedLineConstraint.UniqueId, willBeDeletedLineConstraint.StartPointId, willBeDeletedLineConstraint.EndPointId,
                     willBeDeletedLineConstraint.ConstraintType, willBeDeletedLineConstraint.ConstraintValue);
                result.Add(removeConstraintAction);
            }

            return result;
        }


        /// <summary>
        /// Looks the node up in any loaded surface's graph, not only the current one, and returns
        /// null at the first missing step.
        /// </summary>
        public SketchPlanePoint TryGetNode(string nodeUniqueId, string targetSurfaceId)
        {
            if (!LoadedSurfaceDatas.ContainsKey(targetSurfaceId))
            {
                return null;
            }

            SurfaceData data = LoadedSurfaceDatas[targetSurfaceId];
            if (data == null)
            {
                return null;
            }

            PlaneConstraintGraph targetGraph = data.SurfaceConstraintGraph;
            if (targetGraph == null)
            {
                return null;
            }

            if (targetGraph.NodePoints == null)
            {
                return null;
            }
            if (targetGraph.NodePoints.Count == 0)
            {
                return null;
            }

            if (string.IsNullOrEmpty(nodeUniqueId))
            {
                return null;
            }

            if (!targetGraph.NodePoints.ContainsKey(nodeUniqueId))
            {
                return null;
            }

            return targetGraph.NodePoints[nodeUniqueId];
        }

        public bool AddConstraint(string sourceNodeId, string targetNodeId, PointConstraintType type, float constraintValue)
        {
            if (CurrentConstraintGraph == null)
            {
                return false;
            }

            if (CurrentConstraintGraph.TryAddConstraint(sourceNodeId, targetNodeId, type, constraintValue))
            {
                // The key is rebuilt from the same inputs so the event names the constraint that
                // was just added.
                string addedUniqueId = PlaneConstraintGraph.GetConstraintKey(sourceNodeId, targetNodeId, type);
                OnNodeConstraintAddOrRemoved?.Invoke(CurrrentGraphRefSurfaceTranform, CurrentConstraintGraph, sourceNodeId, addedUniqueId, true);
                // Commits whatever moves the graph staged for the new constraint and raises the
                // position event if any node moved.
                ConfirmNodeMovesToGraph();

                return true;
            }

            return false;
        }


        public bool RemoveConstraint(string sourcePointId,  string constraintUniqueId)
        {
            if (CurrentConstraintGraph == null)
            {
                return false;
            }

            // Removing a constraint commits no moves, so only the add-or-removed event is raised.
            if (CurrentConstraintGraph.TryRemoveConstraint(sourcePointId, constraintUniqueId))
            {
                OnNodeConstraintAddOrRemoved?.Invoke(CurrrentGraphRefSurfaceTranform, CurrentConstraintGraph, sourcePointId, constraintUniqueId, false);

                return true;
            }

            return false;
        }

        public bool ModifyConstraintValue(string sourceNodeId, string targetNodeId, PointConstraintType type, float newConstraintValue)
        {
            if(CurrentConstraintGraph == null)
            {
                return false;
            }

            var status = CurrentConstraintGraph.TryModifyConstraintValue(sourceNodeId, targetNodeId, type, newConstraintValue);

            string uniqueId = PlaneConstraintGraph.GetConstraintKey(sourceNodeId, targetNodeId, type);
            switch (status)
            {
                case SketchConstraintModifyStatusType.Success:
                    // Moves are committed before OnNodeConstraintModified is raised, so listeners
                    // see the new positions first.
                    ConfirmNodeMovesToGraph();
                    OnNodeConstraintModified?.Invoke(CurrrentGraphRefSurfaceTranform, CurrentConstraintGraph, sourceNodeId, targetNodeId);

                    return true;
                case SketchConstraintModifyStatusType.AddNewConstraintFailed:
                    //this will cause target constraint to be deleted from constraint dictionary
                    OnNodeConstraintAddOrRemoved?.Invoke(CurrrentGraphRefSurfaceTranform, CurrentConstraintGraph, sourceNodeId, uniqueId, false);
                    break;
                case SketchConstraintModifyStatusType.RemoveConstraintFailed:
                    //this will not cause target constraint to be deleted from constraint dictionary
                    break;
            }

            // Every outcome except Success returns false.
            return false;
        }

        public void RemoveAllConstraints()
        {
            if (CurrentConstraintGraph == null)
            {
                return;
            }
            // The graph's constraints are reset, but no constraint event is raised.
            CurrentConstraintGraph.ResetConstraints();
        }

        public void ClearAndReset()
        {
            // After this, the constraint methods fail until InitGraph runs again;
            // CurrrentGraphRefSurfaceTranform is left as it was.
            LoadedSurfaceDatas.Clear();
            CurrentConstraintGraph = null;
        }
    }
}

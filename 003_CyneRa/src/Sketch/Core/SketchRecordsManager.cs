/*
 * Keeps the undo and redo history of sketch edits for one loaded surface as two stacks and replays
 * entries against the scene. Recording methods build a record, push it onto the undo stack and
 * clear the redo stack. Undo and redo move the top entry between the stacks and pass it to
 * PerformAction, which picks a handler by RecordType to add or remove nodes and edges, move nodes
 * or change point constraints, then rebuild splines and meshes. ReloadExistingRecords and
 * RebuildRecords split a surface's saved record list into the stacks, and
 * SaveLoadedRecordDataToSurface writes them back in the same order.
 */
using System.Collections.Generic;
using System.Linq;
using DataModel;
using CyneRa.Actions;
using Sketch.Core.FSM;
using Sketch.Helper;
using Sketch.Tool;
using UnityEngine;

namespace Sketch.Core
{
    /// <summary>
    /// This management class will handle all the record function for all drawing action record.
    /// </summary>
    public class SketchRecordsManager : MonoBehaviour
    {
        #region Instance

        /// <summary>
        /// Set by the first instance to run Awake; a later instance removes its own component and
        /// leaves this reference pointing at the first one.
        /// </summary>
        public static SketchRecordsManager Instance;

        #endregion

        /// <summary>
        /// The top entry is the next action to redo, that is, the most recently undone one.
        /// TryUndoAction pushes here, and ReloadExistingRecords fills it in reverse so the record
        /// right after CurrentActionIndex ends on top.
        /// </summary>
        public Stack<SketchRecordActionGeneric> LoadedRedoActions = new Stack<SketchRecordActionGeneric>();

        /// <summary>
        /// The top entry is the newest applied action. Records are pushed oldest first, so the
        /// bottom entry is the oldest.
        /// </summary>
        public Stack<SketchRecordActionGeneric> LoadedUndoActions = new Stack<SketchRecordActionGeneric>();

        /// <summary>
        /// The surface whose record list the stacks were loaded from and are saved back into. It is
        /// set by ReloadExistingRecords and RebuildRecords and set to null by ClearAndReset.
        /// </summary>
        public Data.SurfaceData LoadedSurfaceData;

        /// <summary>
        /// Receives the undo stack count first and the redo stack count second. TryAddAction does
        /// not raise it, so each RecordAction method raises it itself after a successful add.
        /// </summary>
        public System.Action<int, int> OnRecordActionChanged;

        #region Monobehavior methods
        /// <summary>
        /// Only one manager becomes Instance; Destroy(this) removes just this component, not its
        /// GameObject.
        /// </summary>
        void Awake()
        {
            if(Instance != null)
            {
                Destroy(this);
                return;
            }
            Instance = this;
        }

        void Start()
        {
            // The keyboard shortcut listener is registered here and removed again in OnDestroy, so
            // shortcuts only reach a live manager.
            InitListener(true);
        }

        void OnDestroy()
        {
            InitListener(false);
        }

        #endregion

        #region Event service handler

        /// <summary>
        /// The listener is always removed first; with false the method stops there, and with true
        /// it is added back with 0 as the last argument, so a call with true does not leave a
        /// second copy of this handler behind.
        /// </summary>
        void InitListener(bool isAdd)
        {
            SketchEventService.RemoveListener("SketchKeyboardShortcutEventTriggered", OnSketchEventTriggeredListener);
            if (!isAdd)
            {
                return;
            }
            SketchEventService.AddListener("SketchKeyboardShortcutEventTriggered", OnSketchEventTriggeredListener, 0);
        }

        /// <summary>
        /// Handles undo and redo shortcuts only while a DrawingManager exists, the sketch is not in
        /// a stereo state, and the current state is a 2D base state. Any other CustomStringData
        /// value is ignored.
        /// </summary>
        void OnSketchEventTriggeredListener(Custom.PriorityEventService.CustomEventData eData)
        {
            //if we have no drawing manager we can't undo/redo
            if (!DrawingManager.Instance)
            {
                return;
            }

            //if we are in stereocamera mode , we can't undo/redo
            if (SketchStateHandler.IsStereoState(DrawingManager.CurrentSketchState, true))
            {
                return;
            }
            
            // The pattern match also binds curState, which the undo branch needs to check for
            // extruded shapes and to show the warning popup.
            if (DrawingManager.SketchStateHandler.CurrentState is not SketchDrawingState_2DBaseState curState)
            {
                return;
            }

            string actionString= eData.CustomStringData;
            switch (actionString)
            {
                case "SketchEvent_Undo":
                    // An empty undo stack ends here before any extruded-shape check, so no popup
                    // is shown when there is nothing to undo.
                    if (LoadedUndoActions == null || LoadedUndoActions.Count <= 0)
                    {
                        break;
                    }
                    // Once the user has accepted a change to an extruded shape's base, later undos
                    // skip the check and run at once.
                    if (SketchDrawingState_2DBaseState.IsUserAllowingChange)
                    {
                        TryUndoAction();
                        break;
                    }
                    // Peek leaves the action on the stack; it is only popped inside TryUndoAction,
                    // which may run later from the popup's confirm callback.
                    SketchRecordActionGeneric reference = LoadedUndoActions.Peek();
                    bool showConfirmPopup = curState.ValidateIfExtrudedShapeBaseModified(reference);
                    if (showConfirmPopup)
                    {
                        // The confirm callback undoes and then sets the allow flag, so later undos
                        // take the direct path above. The cancel callback is null, so declining
                        // leaves both stacks unchanged.
                        curState.ShowExtrudedShapeModifiedWarningPopup(()=>
                        {
                            TryUndoAction();
                            SketchDrawingState_2DBaseState.SetUserAllowChange(true);
                        },null);
                        break;
                    }
                    TryUndoAction();
                    break;
                // Redo has no state or extruded-shape check here; TryRedoAction itself returns
                // false on an empty redo stack.
                case "SketchEvent_Redo":
                    TryRedoAction();
                    break;
            }
        }
        #endregion

        #region Perform record action

        /// <summary>
        /// Applies an action forward when isUndo is false and its inverse when true. Node records
        /// swap add and remove, moves choose FromPos or ToPos, and RemoveConstraint flips the flag
        /// so that undoing a removal adds the constraint back. Record types without a case do
        /// nothing.
        /// </summary>
        void PerformAction(SketchRecordActionGeneric actionToPerform, bool isUndo, bool isMassLoading)
        {
            switch (actionToPerform.RecordType)
            {
                case SketchRecordType.RemoveNode :
                    SketchRecordGraphNodesAction removedNodes = actionToPerform as SketchRecordGraphNodesAction;
                    if (isUndo)
                    {
                        AddNewOrExistingNodesToSurfaceAction(removedNodes, isMassLoading);
                    }
                    else
                    {
                        RemoveNodesFromSurfaceAction(removedNodes, isMassLoading);
                    }
                    break;
                case SketchRecordType.CreateNode :
                    SketchRecordGraphNodesAction createdNodes = actionToPerform as SketchRecordGraphNodesAction;
                    if (isUndo)
                    {
                        RemoveNodesFromSurfaceAction(createdNodes, isMassLoading);
                    }
                    else
                    {
                        AddNewOrExistingNodesToSurfaceAction(createdNodes, isMassLoading);
                    }
                    break;
                case SketchRecordType.MoveNode :
                    SketchRecordNodesMoveAction moveNodeAction = actionToPerform as SketchRecordNodesMoveAction;
                    MoveNodesAction(moveNodeAction, isUndo, isMassLoading);
                    break;
                case SketchRecordType.CreateConstraint :
                    SketchRecordPointConstraintAction createConstraintAction = actionToPerform as SketchRecordPointConstraintAction;
                    AddOrRemovePointConstraintAction(createConstraintAction, isUndo, isMassLoading);
                    break;
                case SketchRecordType.ModifiedConstraint :
                    SketchRecordModifyPointConstraintAction modifyConstraintAction = actionToPerform as SketchRecordModifyPointConstraintAction;
                    ModifyPointConstraintAction(modifyConstraintAction, isUndo, isMassLoading);
                    break;
                case SketchRecordType.RemoveConstraint :
                    SketchRecordPointConstraintAction removeConstraintAction = actionToPerform as SketchRecordPointConstraintAction;
                    // For a removal record, doing it deletes (isDeleting true) and undoing it
                    // redraws the constraint (isDeleting false).
                    AddOrRemovePointConstraintAction(removeConstraintAction, !isUndo, isMassLoading);
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Loads a record onto the undo stack when isUndo is true and onto the redo stack
        /// otherwise. It returns false without pushing when the same object or the same
        /// UniqueActionId is already on that stack, so duplicate ids in a saved list are dropped.
        /// PerformAction receives the inverted flag: undo stack entries are applied forward, and
        /// redo stack entries would be applied as undos. The shown callers always pass
        /// loadWithoutPerform true for the redo stack.
        /// </summary>
        bool TryLoadActionToStack(SketchRecordActionGeneric newAction,bool isUndo, bool loadWithoutPerform, bool isMassLoading = false)
        {
            if (isUndo)
            {
                if (LoadedUndoActions.Contains(newAction) 
                    || LoadedUndoActions.Any(x => x.UniqueActionId == newAction.UniqueActionId))
                {
                    return false;
                }
                LoadedUndoActions.Push(newAction);
                if (!loadWithoutPerform)
                {
                    PerformAction(newAction, !isUndo, isMassLoading);
                }
                return true;
            }

            if (LoadedRedoActions.Contains(newAction) || LoadedRedoActions.Any(x => x.UniqueActionId == newAction.UniqueActionId))
            {
                return false;
            }

            LoadedRedoActions.Push(newAction);
            if (!loadWithoutPerform)
            {
                PerformAction(newAction, !isUndo, isMassLoading);
            }
            return true;
        }


        #region Action handle
        /// <summary>
        /// Removes the edges listed in the record, then the listed nodes that still exist in the
        /// graph. The mesh is rebuilt only outside mass loading. Used to undo a create record and
        /// to redo a remove record.
        /// </summary>
        void RemoveNodesFromSurfaceAction(SketchRecordGraphNodesAction tempRemovalActionRecord, bool isMassLoading=false)
        {
            // The surface id must be present in LoadedSurfaces, since this indexer lookup has no
            // ContainsKey guard in front of it.
            SketchOnSurface targetSurface = DrawingManager.LoadedSurfaces[tempRemovalActionRecord.RefParentSurfaceId];

            if (tempRemovalActionRecord.EdgeInfoDict != null && tempRemovalActionRecord.EdgeInfoDict.Count > 0)
            {
                foreach (KeyValuePair<string, GraphEdgeInfoContainer> pair in tempRemovalActionRecord.EdgeInfoDict)
                {
                    string refEdgeId = pair.Key;
                    // Edges or nodes that are already gone are skipped, so replaying a removal
                    // twice does not fail on missing ids. While mass loading, the edges are in the
                    // graph data only (painted once the load is done), so they are removed there.
                    if (!targetSurface.PaintedEdges.ContainsKey(refEdgeId))
                    {
                        if (isMassLoading)
                        {
                            targetSurface.SurfaceData.SurfaceConstraintGraph.TryRemoveEdge(pair.Value.StartNodeId, pair.Value.EndNodeId);
                        }
                        continue;
                    }
                    // A painted edge is removed through SketchAction_RemoveEdge, so its scene
                    // object and the graph change together.
                    Sketch.Components.SketchSceneEdge targetEdge = targetSurface.PaintedEdges[refEdgeId];
                    SketchAction_RemoveEdge tempRemoveEdgeAction = new SketchAction_RemoveEdge(targetEdge);
                    tempRemoveEdgeAction.InstantExecute(); //for updating graph state at the same time
                }
            }

            if (tempRemovalActionRecord.NodesInfoDict != null && tempRemovalActionRecord.NodesInfoDict.Count > 0)
            {
                // Ids are copied into a list first, and ids already missing from the graph are
                // skipped, so SketchAction_DeleteNode only receives points that still exist.
                List<string> nodesNeedRemove = new List<string>(tempRemovalActionRecord.NodesInfoDict.Keys);
                List<SketchPlanePoint> nodesCandidates = new List<SketchPlanePoint>();
                foreach (string refNodeId in nodesNeedRemove)
                {
                    if (!targetSurface.SurfaceData.SurfaceConstraintGraph.NodePoints.ContainsKey(refNodeId))
                    {
                        continue;
                    }
                    SketchPlanePoint candidate = targetSurface.SurfaceData.SurfaceConstraintGraph.NodePoints[refNodeId];
                    nodesCandidates.Add(candidate);
                }
                SketchAction_DeleteNode tempRemoveNodeAction = new SketchAction_DeleteNode(targetSurface, nodesCandidates);
                tempRemoveNodeAction.InstantExecute();//for updating graph state at the same time
            }

            if (!isMassLoading)
            {
                SketchOnSurface.RebuildPolyMeshOnSurface(targetSurface);
            }
        }

        /// <summary>
        /// Puts the recorded nodes and edges back on their surface and returns quietly if the
        /// surface is not loaded. While mass loading it writes graph data only; otherwise it goes
        /// through scene actions and rebuilds the mesh.
        /// </summary>
        void AddNewOrExistingNodesToSurfaceAction(SketchRecordGraphNodesAction tempNodeAction, bool isMassLoading=false)
        {
            if (!DrawingManager.LoadedSurfaces.ContainsKey(tempNodeAction.RefParentSurfaceId))
            {
                return;
            }

            SketchOnSurface targetSurface = DrawingManager.LoadedSurfaces[tempNodeAction.RefParentSurfaceId];
            Dictionary<string, GraphNodeInfoContainer> nodeInfosNeedAdd = tempNodeAction.NodesInfoDict;
            Dictionary<string, GraphEdgeInfoContainer> edgeInfosNeedAdd = tempNodeAction.EdgeInfoDict;
            if (isMassLoading)
            {
                AddNewOrExistingNodesToSurfaceDataOnly(targetSurface, nodeInfosNeedAdd, edgeInfosNeedAdd);
                return;
            }

            // Nodes are added before edges, so an edge whose two end nodes are in the same record
            // finds them both present. Each node is created with its recorded id and world
            // position.
            foreach (KeyValuePair<string, GraphNodeInfoContainer> pair in nodeInfosNeedAdd)
            {
                GraphNodeInfoContainer node = pair.Value;
                SketchAction_AddNode tempAddNodeAction = new SketchAction_AddNode(targetSurface, node.WorldPos.ToVec3(), node.RefNodeId);
                tempAddNodeAction.InstantExecute();
            }

            foreach (KeyValuePair<string, GraphEdgeInfoContainer> pair in edgeInfosNeedAdd)
            {
                GraphEdgeInfoContainer edge = pair.Value;
                // Each edge is rebuilt from its recorded end ids and both tangents, so undoing a
                // removal restores the curve shape as well as the connection.
                SketchAction_AddOrUpdateEdge tempAddEdgeAction = new SketchAction_AddOrUpdateEdge(targetSurface, edge.StartNodeId, edge.EndNodeId, edge.StartTangent.ToVec3(), edge.EndTangent.ToVec3());
                tempAddEdgeAction.InstantExecute();
            }

            if (!isMassLoading)
            {
                SketchOnSurface.RebuildPolyMeshOnSurface(targetSurface);
            }
        }

        /// <summary>
        /// Rebuilds nodes and edges in the constraint graph alone, with no scene objects.
        /// FinalizeMassLoadedSurface repaints them afterward. Nodes whose id already exists are
        /// left as they are, so replaying the same record twice does not duplicate them.
        /// </summary>
        void AddNewOrExistingNodesToSurfaceDataOnly(SketchOnSurface targetSurface, Dictionary<string, GraphNodeInfoContainer> nodeInfos, Dictionary<string, GraphEdgeInfoContainer> edgeInfos)
        {
            if (targetSurface == null || targetSurface.SurfaceData == null)
            {
                return;
            }

            var graph = targetSurface.SurfaceData.SurfaceConstraintGraph;
            if (graph == null || graph.NodePoints == null)
            {
                return;
            }

            if (nodeInfos != null)
            {
                foreach (KeyValuePair<string, GraphNodeInfoContainer> pair in nodeInfos)
                {
                    GraphNodeInfoContainer node = pair.Value;
                    if (node == null || string.IsNullOrEmpty(node.RefNodeId))
                    {
                        continue;
                    }

                    if (graph.NodePoints.ContainsKey(node.RefNodeId))
                    {
                        continue;
                    }

                    // A missing WorldPos falls back to the world origin, which is then converted
                    // to the surface's local 2D coordinates like any other position.
                    Vector3 worldPos = node.WorldPos != null ? node.WorldPos.ToVec3() : Vector3.zero;
                    Vector2 localPos = SketchPlanePoint.GetNodeLocalPosFromSurface(targetSurface.transform, worldPos);
                    GraphSketchNode newNode = new GraphSketchNode
                    {
                        UniqueID = node.RefNodeId,
                        X = localPos.x,
                        Y = localPos.y
                    };
                    graph.TryAddNode(newNode);
                }
            }

            if (edgeInfos != null)
            {
                foreach (KeyValuePair<string, GraphEdgeInfoContainer> pair in edgeInfos)
                {
                    GraphEdgeInfoContainer edge = pair.Value;
                    if (edge == null ||
                        string.IsNullOrEmpty(edge.StartNodeId) ||
                        string.IsNullOrEmpty(edge.EndNodeId))
                    {
                        continue;
                    }

                    // Edges whose end nodes are absent or are not GraphSketchNode instances are
                    // skipped rather than creating dangling links.
                    if (!graph.NodePoints.ContainsKey(edge.StartNodeId) ||
                        !graph.NodePoints.ContainsKey(edge.EndNodeId))
                    {
                        continue;
                    }

                    GraphSketchNode nodeA = graph.NodePoints[edge.StartNodeId] as GraphSketchNode;
                    GraphSketchNode nodeB = graph.NodePoints[edge.EndNodeId] as GraphSketchNode;
                    if (nodeA == null || nodeB == null)
                    {
                        continue;
                    }

                    // Each neighbor link is added only when missing, so both nodes list each other
                    // exactly once even if the edge was already present.
                    if (!nodeA.ConnectedNeighbors.Contains(nodeB.UniqueID))
                    {
                        nodeA.AddNeighbor(nodeB.UniqueID);
                    }

                    if (!nodeB.ConnectedNeighbors.Contains(nodeA.UniqueID))
                    {
                        nodeB.AddNeighbor(nodeA.UniqueID);
                    }

                    // The start node stores StartTangent toward the end node and the end node
                    // stores EndTangent toward the start node, which matches how
                    // GetEdgeInfoFromNode reads them back.
                    nodeA.AddOrUpdateEdgeInfo(nodeB.UniqueID, edge.StartTangent.ToVec3().ToSerializeVec3());
                    nodeB.AddOrUpdateEdgeInfo(nodeA.UniqueID, edge.EndTangent.ToVec3().ToSerializeVec3());
                    // Marking the edge dirty lets the later spline rebuild in
                    // FinalizeMassLoadedSurface pick up an edge that was added without scene
                    // actions.
                    graph.MarkEdgeDirty(nodeA.UniqueID, nodeB.UniqueID);
                }
            }

        }

        /// <summary>
        /// Moves recorded nodes to their old positions on undo or their new positions on redo. It
        /// returns early on a null or empty record, an unloaded surface or a missing graph, and
        /// skips node ids the graph no longer has.
        /// </summary>
        void MoveNodesAction(SketchRecordNodesMoveAction tempMoveNodeAction, bool isUndo, bool isMassLoading=false)
        {
            if (tempMoveNodeAction.NodesMoveDict == null)
            {
                return;
            }

            if (tempMoveNodeAction.NodesMoveDict.Count == 0)
            {
                return;
            }

            if (!DrawingManager.LoadedSurfaces.ContainsKey(tempMoveNodeAction.RefParentSurfaceId))
            {
                return;
            }

            SketchOnSurface targetSurface = DrawingManager.LoadedSurfaces[tempMoveNodeAction.RefParentSurfaceId];
            if (targetSurface == null || targetSurface.SurfaceData == null || targetSurface.SurfaceData.SurfaceConstraintGraph == null)
            {
                return;
            }

            PlaneConstraintGraph targetGraph = targetSurface.SurfaceData.SurfaceConstraintGraph;
            Dictionary<string, Vector2> moveTargetMap = new Dictionary<string, Vector2>();
            foreach (KeyValuePair<string, PositionChangeContainer> pair in tempMoveNodeAction.NodesMoveDict)
            {
                string nodeId = pair.Key;
                PositionChangeContainer container = pair.Value;
                if (string.IsNullOrEmpty(nodeId))
                {
                    continue;
                }

                if (!targetGraph.NodePoints.ContainsKey(nodeId))
                {
                    continue;
                }

                // The target comes from FromPos on undo and ToPos on redo. For example, a node
                // moved from (0,0) to (2,1) is sent to (0,0) on undo and (2,1) on redo; a null
                // container or vector keeps the node at its current position.
                SerializableVector2 sVec = null;
                if (container != null)
                {
                    sVec = isUndo ? container.FromPos : container.ToPos;
                }

                Vector2 fallback = targetGraph.NodePoints[nodeId].ToVec2;
                Vector2 moveTarget = sVec != null ? sVec.ToVec2() : fallback;
                moveTargetMap[nodeId] = moveTarget;
            }

            // If every id was skipped there is nothing to move, so the constraint manager and the
            // rebuilds are not called.
            if (moveTargetMap.Count == 0)
            {
                return;
            }

            // The move goes through the constraint manager singleton rather than by setting
            // positions directly, then the graph is told which nodes moved.
            GraphNodeConstraintManager.Instance.TryMoveNodes(moveTargetMap);
            targetGraph.MarkNodesMoved(moveTargetMap.Keys);

            if (!isMassLoading)
            {
                SketchOnSurface.RebuildSplinesOnSurface(targetSurface);
            }

            if (!isMassLoading)
            {
                SketchOnSurface.RebuildPolyMeshOnSurface(targetSurface);
            }
        }

        /// <summary>
        /// With isDeleting true it removes the constraint found from its start id, end id and type.
        /// Otherwise it looks up both nodes on the record's surface and redraws a confirmed
        /// permanent line dimension under the recorded visual id. Nothing happens if the surface is
        /// not loaded or either node is missing.
        /// </summary>
        void AddOrRemovePointConstraintAction(SketchRecordPointConstraintAction tempConstraintAction, bool isDeleting, bool isMassLoading = false)
        {
            if (DrawingManager.LoadedSurfaces.ContainsKey(tempConstraintAction.RefParentSurfaceId))
            {
                if (isDeleting)
                {
                    //remove the constraint
                    string constraintKey = PlaneConstraintGraph.GetConstraintKey(tempConstraintAction.StartPointId,
                        tempConstraintAction.EndPointId,
                        (PointConstraintType)(tempConstraintAction.ConstraintType));
                    //used for removing constraint action
                    GraphNodeConstraintManager.Instance.RemoveConstraint(tempConstraintAction.StartPointId,
                        constraintKey);
                    return;
                }

                SketchOnSurface targetSurface = DrawingManager.LoadedSurfaces[tempConstraintAction.RefParentSurfaceId];
                Data.SurfaceData sData = targetSurface.SurfaceData;
                GraphSketchNode startNode = GraphNodeConstraintManager.Instance.TryGetNode(tempConstraintAction.StartPointId,tempConstraintAction.RefParentSurfaceId) as GraphSketchNode;
                GraphSketchNode endNode = GraphNodeConstraintManager.Instance.TryGetNode(tempConstraintAction.EndPointId,tempConstraintAction.RefParentSurfaceId) as GraphSketchNode;

                if (startNode == null || endNode == null)
                {
                    return;
                }

                GraphDimensionManager.Instance.DrawLineDimensionByPositions_Perm(startNode, endNode, sData,
                    targetSurface.ConstraintSpawnRoot, tempConstraintAction.RefVisualConstraintId,
                    Sketch.Components.VisualConstraintState.Confirmed, true);
            }
        }

        /// <summary>
        /// Sets a point constraint to its old value (ConstraintValue) on undo or its new value
        /// (ModifiedValue) on redo. For example, a record of 5 changed to 8 sets 5 on undo and 8 on
        /// redo.
        /// </summary>
        void ModifyPointConstraintAction(SketchRecordModifyPointConstraintAction tempModifiedConstraintAction, bool isUndo, bool isMassLoading=false)
        {
            if (DrawingManager.LoadedSurfaces.ContainsKey(tempModifiedConstraintAction.RefParentSurfaceId))
            {
                // While mass loading there are no visual constraints to update, so the value is
                // changed in the constraint data from the record's own ids and type.
                if (isMassLoading)
                {
                    GraphNodeConstraintManager.Instance.ModifyConstraintValue(tempModifiedConstraintAction.StartPointId, tempModifiedConstraintAction.EndPointId, (PointConstraintType)tempModifiedConstraintAction.ConstraintType, isUndo ? tempModifiedConstraintAction.ConstraintValue : tempModifiedConstraintAction.ModifiedValue);
                    return;
                }

                Sketch.Components.VisualLineConstraint targetConstraint = null;
                SketchOnSurface targetSurface = DrawingManager.LoadedSurfaces[tempModifiedConstraintAction.RefParentSurfaceId];
                // Searches the direct children of ConstraintSpawnRoot for the visual constraint
                // whose UniqueId matches the record. When none matches, no value changes, but
                // splines and mesh are still rebuilt below.
                for (int i = 0; i < targetSurface.ConstraintSpawnRoot.childCount; i++)
                {
                    Sketch.Components.VisualLineConstraint vConstraint = targetSurface.ConstraintSpawnRoot.GetChild(i).GetComponent<Sketch.Components.VisualLineConstraint>();
                    if (vConstraint == null)
                    {
                        continue;
                    }
                    if (vConstraint.UniqueId != tempModifiedConstraintAction.RefVisualConstraintId)
                    {
                        continue;
                    }
                    targetConstraint = vConstraint;
                    break;
                }


                if (isUndo)
                {
                    if (targetConstraint != null)
                    {
                        // Once found, the visual constraint's own end ids and type are used, and
                        // its transform is refreshed only when ModifyConstraintValue reports
                        // success.
                        if (GraphNodeConstraintManager.Instance.ModifyConstraintValue(targetConstraint.StartPointId, targetConstraint.EndPointId, targetConstraint.ConstraintType, tempModifiedConstraintAction.ConstraintValue))
                        {
                            targetConstraint.ForceUpdateTransform();
                        }
                    }
                }
                else
                {
                    if (targetConstraint != null)
                    {
                        if (GraphNodeConstraintManager.Instance.ModifyConstraintValue(targetConstraint.StartPointId, targetConstraint.EndPointId, targetConstraint.ConstraintType, tempModifiedConstraintAction.ModifiedValue))
                        {
                            targetConstraint.ForceUpdateTransform();
                        }
                    }
                }

                if (!isMassLoading)
                {
                    SketchOnSurface.RebuildSplinesOnSurface(targetSurface);
                }

                if (!isMassLoading)
                {
                    SketchOnSurface.RebuildPolyMeshOnSurface(targetSurface);
                }
            }
        }

        /// <summary>
        /// Finishes a mass replay: the nodes written as data only are repainted, then splines and
        /// finally the poly mesh are rebuilt from the updated graph. It does nothing for an empty
        /// id, an unloaded surface or a missing graph.
        /// </summary>
        void FinalizeMassLoadedSurface(string surfaceId)
        {
            if (string.IsNullOrEmpty(surfaceId))
            {
                return;
            }

            if (!DrawingManager.LoadedSurfaces.ContainsKey(surfaceId))
            {
                return;
            }

            SketchOnSurface targetSurface = DrawingManager.LoadedSurfaces[surfaceId];
            if (targetSurface == null || targetSurface.SurfaceData == null || targetSurface.SurfaceData.SurfaceConstraintGraph == null)
            {
                return;
            }

            targetSurface.RepaintNodes();
            SketchOnSurface.RebuildSplinesOnSurface(targetSurface);
            SketchOnSurface.RebuildPolyMeshOnSurface(targetSurface, true);
        }
        #endregion

        /// <summary>
        /// Loads a surface's saved records onto the stacks without applying any of them, so the
        /// surface must already be in the state its CurrentActionIndex describes.
        /// CurrentActionIndex must lie between 0 and the record count for GetRange to accept it.
        /// For example, with 5 records and index 3, records 0 to 2 go onto undo with 2 on top, and
        /// records 3 and 4 go onto redo with 3 on top.
        /// </summary>
        public void ReloadExistingRecords(Data.SurfaceData surfaceDataToLoad)
        {
            if(surfaceDataToLoad == null)
            {
                return;
            }

            LoadedRedoActions.Clear();
            LoadedUndoActions.Clear();
            LoadedSurfaceData = surfaceDataToLoad;
            List<SketchRecordActionGeneric> unDoList = LoadedSurfaceData.SurfaceActionRecords.GetRange(0, LoadedSurfaceData.CurrentActionIndex);
            List<SketchRecordActionGeneric> reDoList = LoadedSurfaceData.SurfaceActionRecords.GetRange(LoadedSurfaceData.CurrentActionIndex, LoadedSurfaceData.SurfaceActionRecords.Count - LoadedSurfaceData.CurrentActionIndex);

            for (int i=0; i< unDoList.Count; i++)
            {
                TryLoadActionToStack(unDoList[i], true,true);
            }
            // The redo list is pushed backward so its first entry, the next action to redo, ends
            // on top of the stack.
            for (int i=reDoList.Count-1; i>=0; i--)
            {
                TryLoadActionToStack(reDoList[i],false, true);
            }
            OnRecordActionChanged?.Invoke(LoadedUndoActions.Count, LoadedRedoActions.Count);
        }

        //Reload and perform the actions, used for ClassroomRedraw or something need to reload the actions greatly
        public void RebuildRecords(Data.SurfaceData surfaceDataToLoad)
        {
            if(surfaceDataToLoad == null)
            {
                return;
            }

            LoadedRedoActions.Clear();
            LoadedUndoActions.Clear();

            //we need to validate the records first due to the error fixing 
            surfaceDataToLoad.SurfaceActionRecords = RecordActionHelper.ValidateActions(surfaceDataToLoad);

            LoadedSurfaceData = surfaceDataToLoad;
            List<SketchRecordActionGeneric> unDoList = LoadedSurfaceData.SurfaceActionRecords.GetRange(0, LoadedSurfaceData.CurrentActionIndex);
            List<SketchRecordActionGeneric> reDoList = LoadedSurfaceData.SurfaceActionRecords.GetRange(LoadedSurfaceData.CurrentActionIndex, LoadedSurfaceData.SurfaceActionRecords.Count - LoadedSurfaceData.CurrentActionIndex);

            //loading records to undo and redo stack for future use
            //we need to sure the order of the records
            for (int i=0; i< unDoList.Count; i++)
            {
                // Undo entries are applied forward in their saved order while mass loading, so
                // each one changes graph data only and rendering waits until the end.
                TryLoadActionToStack(unDoList[i], true,false,true);
            }
            for (int i = reDoList.Count - 1; i >= 0; i--)
            {
                // Redo entries are stacked but not applied, because they describe changes that
                // were undone when the surface was saved.
                TryLoadActionToStack(reDoList[i], false, true, true);
            }

            //major node data assembly done
            //we nee to rebuild the spline and repaint the node
            FinalizeMassLoadedSurface(LoadedSurfaceData.UniqueId);
            OnRecordActionChanged?.Invoke(LoadedUndoActions.Count, LoadedRedoActions.Count);
        }

        /// <summary>
        /// Before save surface data, we need to save the Undo and Redo stack to surface too.
        /// </summary>
        public void SaveLoadedRecordDataToSurface()
        {
            if (LoadedUndoActions == null)
            {
                return;
            }
            if (LoadedRedoActions == null)
            {
                return;
            }
            // When both stacks are empty, the loaded surface's records are cleared and this
            // returns early.
            if (LoadedUndoActions.Count == 0 && LoadedRedoActions.Count == 0)
            {
                if (LoadedSurfaceData != null)
                {
                    LoadedSurfaceData.CurrentActionIndex = 0;
                    LoadedSurfaceData.SurfaceActionRecords.Clear();
                }
                return;
            }

            LoadedSurfaceData.CurrentActionIndex = LoadedUndoActions.Count;
            LoadedSurfaceData.SurfaceActionRecords.Clear();

            // A stack enumerates from top to bottom, so the undo side is reversed to get oldest
            // first, while the redo side is used as enumerated so the next redo comes first.
            List<SketchRecordActionGeneric> tempUndoList = new List<SketchRecordActionGeneric>(LoadedUndoActions.Reverse());
            List<SketchRecordActionGeneric> tempRedoList = new List<SketchRecordActionGeneric>(LoadedRedoActions.ToList());

            LoadedSurfaceData.SurfaceActionRecords.AddRange(tempUndoList);
            LoadedSurfaceData.SurfaceActionRecords.AddRange(tempRedoList);
        }

        /// <summary>
        /// Empties both stacks and drops the surface reference without touching that surface's
        /// saved records and without raising OnRecordActionChanged.
        /// </summary>
        public void ClearAndReset()
        {
            LoadedRedoActions.Clear();
            LoadedUndoActions.Clear();
            LoadedSurfaceData = null;
        }

        /// <summary>
        /// Try add and record an action. It will clear all redo action.
        /// If try to Add action on loaded surface, make sure you call SaveToSurface function after done.
        /// </summary>
        /// <param name="newAction"></param>
        /// <param name="loadWithoutPerform"></param>
        /// <returns></returns>
        public bool TryAddAction(SketchRecordActionGeneric newAction,bool loadWithoutPerform)
        {
            // A record whose object or UniqueActionId is already on the undo stack is rejected, so
            // recording it again leaves the history unchanged.
            if (LoadedUndoActions.Contains(newAction) 
                || LoadedUndoActions.Any(x => x.UniqueActionId == newAction.UniqueActionId))
            {
                return false;
            }
            LoadedUndoActions.Push(newAction);
            // A new action starts a new branch of history, so every pending redo is discarded.
            LoadedRedoActions.Clear();

            if (!loadWithoutPerform)
            {
                // The RecordAction methods pass loadWithoutPerform true because the edit has
                // already been applied in the scene; only the record is stored.
                PerformAction(newAction, false, false);
            }
            return true;
        }

        /// <summary>
        /// Try to remove an action by the action Id, along with the actions stacked above it.
        /// </summary>
        /// <param name="actionId"></param>
        /// <returns></returns>
        public bool TryRemoveAction(int actionId)
        {
            bool foundInUndo = LoadedUndoActions.Any(x => x.UniqueActionId == actionId);
            bool foundInRedo = LoadedRedoActions.Any(x => x.UniqueActionId == actionId);
            if (foundInUndo)
            {
                LoadedRedoActions.Clear();

                SketchRecordActionGeneric current = LoadedUndoActions.Pop();

                //we also need to pop the items below our desired action
                while (current.UniqueActionId != actionId && LoadedUndoActions.Count > 0)
                {
                    current = LoadedUndoActions.Pop();
                }
                OnRecordActionChanged?.Invoke(LoadedUndoActions.Count, LoadedRedoActions.Count);
                return true;
            }

            if (foundInRedo)
            {
                // On the redo side only entries at and above the match are popped, and the undo
                // stack is left as it is.
                SketchRecordActionGeneric current = LoadedRedoActions.Pop();

                //we also need to pop the items below our desired action
                while (current.UniqueActionId != actionId && LoadedRedoActions.Count > 0)
                {
                    current = LoadedRedoActions.Pop();
                }
                OnRecordActionChanged?.Invoke(LoadedUndoActions.Count, LoadedRedoActions.Count);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Do a Redo action
        /// </summary>
        /// <param name="autoAddToUndo"></param>
        /// <returns></returns>
        public bool TryRedoAction(bool autoAddToUndo = true)
        {
            if (LoadedRedoActions.Count == 0)
            {
                return false;
            }

            SketchRecordActionGeneric redoAction = LoadedRedoActions.Pop();
            if (autoAddToUndo)
            {
                LoadedUndoActions.Push(redoAction);
            }
            PerformAction(redoAction, false, false);
            OnRecordActionChanged?.Invoke(LoadedUndoActions.Count, LoadedRedoActions.Count);
            return true;
        }

        /// <summary>
        /// Do a Undo action
        /// </summary>
        /// <param name="autoAddToRedo"></param>
        /// <returns></returns>
        public bool TryUndoAction(bool autoAddToRedo = true)
        {
            if (LoadedUndoActions.Count == 0)
            {
                return false;
            }

            SketchRecordActionGeneric undoAction = LoadedUndoActions.Pop();
            if (autoAddToRedo)
            {
                LoadedRedoActions.Push(undoAction);
            }
            PerformAction(undoAction, true, false);
            OnRecordActionChanged?.Invoke(LoadedUndoActions.Count, LoadedRedoActions.Count);
            return true;
        }

        //Main functions
        /// <summary>
        /// Record a merged nodes action record. this record contains single or multiple removed nodes info, usually create when erasing, also "DO NOT" contains their edges info
        /// </summary>
        /// <param name="actionRecord"></param>
        public void RecordAction_SketchRecordGraphNodesAction(SketchRecordGraphNodesAction actionRecord)
        {
            if (actionRecord == null)
            {
                return;
            }

            if (TryAddAction(actionRecord,true))
            {
                OnRecordActionChanged?.Invoke(LoadedUndoActions.Count, LoadedRedoActions.Count);
            }
        }

        /// <summary>
        /// Record a adding nodes action record. this record contains only single node info it create when a node added, also "DO NOT" contains their edges info
        /// </summary>
        /// <param name="nodeToAdd"></param>
        public void RecordAction_AddNode(SketchOnSurface targetSurface, GraphSketchNode nodeToAdd, GraphSketchNode lastNeighborNode)
        {
            // The node and, when given, its edge to the last neighbor must already be in the
            // surface graph, because CreateAddNodeAction reads their position and tangents from
            // there.
            SketchRecordGraphNodesAction tempAddNodesAction = CreateAddNodeAction(targetSurface, nodeToAdd, lastNeighborNode);
            if (TryAddAction(tempAddNodesAction,true))
            {
                OnRecordActionChanged?.Invoke(LoadedUndoActions.Count, LoadedRedoActions.Count);
            }
        }


        /// <summary>
        /// Record action that Add Node with edges. usually happens when loading a surface
        /// </summary>
        /// <param name="targetSurface"></param>
        /// <param name="addedNodesWithEdges"></param>
        public void RecordAction_AddNodesWithEdges(SketchOnSurface targetSurface, List<GraphSketchNode> addedNodesWithEdges)
        {
            if (targetSurface == null)
            {
                return;
            }

            if (addedNodesWithEdges == null)
            {
                return;
            }

            if (addedNodesWithEdges.Count == 0)
            {
                return;
            }

            // The record is a CreateNode record that also holds every edge touching the given
            // nodes, so undoing it removes those edges before removing the nodes.
            SketchRecordGraphNodesAction tempAddNodesAction = CreateAddOrRemoveNodesAction(targetSurface,addedNodesWithEdges);
            if (TryAddAction(tempAddNodesAction, true))
            {
                OnRecordActionChanged?.Invoke(LoadedUndoActions.Count, LoadedRedoActions.Count);
            }

        }


        /// <summary>
        /// Record a adding edges action record. this record contains single or multiple removed edges info
        /// </summary>
        /// <param name="edgesToBeAdded"></param>
        public void RecordAction_AddEdges(SketchOnSurface targetSurface, List<(GraphSketchNode, GraphSketchNode)> edgesToBeAdded)
        {
            if (edgesToBeAdded == null)
            {
                return;
            }

            if (edgesToBeAdded.Count == 0)
            {
                return;
            }

            // Edge records reuse the node record types: adding edges gives a CreateNode record
            // with edge entries, so its undo goes through RemoveNodesFromSurfaceAction.
            SketchRecordGraphNodesAction tempEdgesAction = CreateAddOrRemoveEdgesAction(targetSurface, edgesToBeAdded);
            if (TryAddAction(tempEdgesAction, true))
            {
                OnRecordActionChanged?.Invoke(LoadedUndoActions.Count, LoadedRedoActions.Count);
            }
        }

        /// <summary>
        /// Record a removing edges action record. this record contains single or multiple removed edges info
        /// </summary>
        /// <param name="edgesToBeRemoved"></param>
        public void RecordAction_RemoveEdges(SketchOnSurface targetSurface, List<(GraphSketchNode,GraphSketchNode)> edgesToBeRemoved)
        {
            if (edgesToBeRemoved == null)
            {
                return;
            }

            if (edgesToBeRemoved.Count == 0)
            {
                return;
            }

            // Passing true makes this a RemoveNode record, so its undo puts the edges back through
            // AddNewOrExistingNodesToSurfaceAction with their saved tangents.
            SketchRecordGraphNodesAction tempEdgesAction = CreateAddOrRemoveEdgesAction(targetSurface, edgesToBeRemoved,true);
            if (TryAddAction(tempEdgesAction, true))
            {
                OnRecordActionChanged?.Invoke(LoadedUndoActions.Count, LoadedRedoActions.Count);
            }
        }


        /// <summary>
        /// Record merged graph nodes MOVE action. this record contains single or multiple moved nodes info
        /// </summary>
        /// <param name="tempNodesMoveDict"></param>
        public void RecordAction_MoveNodes(string refParentSurfaceId,Dictionary<string, PositionChangeContainer> tempNodesMoveDict)
        {
            if (tempNodesMoveDict == null)
            {
                return;
            }

            if (tempNodesMoveDict.Count == 0)
            {
                return;
            }

            // The dictionary is copied into a new one, so the caller may change or clear its own
            // dictionary later; the PositionChangeContainer entries themselves are shared.
            SketchRecordNodesMoveAction actionRecord = new SketchRecordNodesMoveAction(SketchRecordHelper.GetUniqueHashId());
            actionRecord.RefParentSurfaceId = refParentSurfaceId;
            actionRecord.NodesMoveDict = new Dictionary<string, PositionChangeContainer>(tempNodesMoveDict);

            if (TryAddAction(actionRecord, true))
            {
                OnRecordActionChanged?.Invoke(LoadedUndoActions.Count, LoadedRedoActions.Count);
            }
        }

        /// <summary>
        /// Record a constraint CREATE action record. this record contains one constraint info
        /// </summary>
        public void RecordAction_AddPointConstraint(string refSurfaceId, int visualConstraintId, string startPointId, string endPointId, PointConstraintType type, float constraintValue)
        {
            // Unlike the modify and remove variants, RecordType is not set here, so this record
            // keeps the type its constructor gives it.
            SketchRecordPointConstraintAction tempAddConstraint = new SketchRecordPointConstraintAction(SketchRecordHelper.GetUniqueHashId(), refSurfaceId, visualConstraintId, startPointId, endPointId, (int)type, constraintValue);
            if (TryAddAction(tempAddConstraint, true))
            {
                OnRecordActionChanged?.Invoke(LoadedUndoActions.Count, LoadedRedoActions.Count);
            }
        }

        /// <summary>
        /// Record a constraint MODIFY action record. this record contains one constraint info with modified value
        /// </summary>
        public void RecordAction_ModifyPointConstraint(string refSurfaceId, int visualConstraintId, string startPointId, string endPointId, PointConstraintType type, float constraintValue, float modifiedValue)
        {
            SketchRecordModifyPointConstraintAction tempModifyConstraint = new SketchRecordModifyPointConstraintAction(SketchRecordHelper.GetUniqueHashId(), refSurfaceId, visualConstraintId, startPointId, endPointId, (int)type, constraintValue, modifiedValue);
            // RecordType is set so PerformAction sends this record to ModifyPointConstraintAction,
            // which picks the old or new value by direction.
            tempModifyConstraint.RecordType = SketchRecordType.ModifiedConstraint;
            if (TryAddAction(tempModifyConstraint, true))
            {
                OnRecordActionChanged?.Invoke(LoadedUndoActions.Count, LoadedRedoActions.Count);
            }
        }


        /// <summary>
        /// Record a constraint REMOVE action record. this record contains one constraint info
        /// </summary>
        public void RecordAction_RemovePointConstraint(string refSurfaceId, int visualConstraintId, string startPointId, string endPointId, PointConstraintType type, float constraintValue)
        {
            SketchRecordPointConstraintAction tempRemoveConstraint = new SketchRecordPointConstraintAction(SketchRecordHelper.GetUniqueHashId(), refSurfaceId, visualConstraintId, startPointId, endPointId, (int)type, constraintValue);
            // The RemoveConstraint type makes PerformAction invert the direction, so undoing this
            // record redraws the constraint.
            tempRemoveConstraint.RecordType = SketchRecordType.RemoveConstraint;
            if (TryAddAction(tempRemoveConstraint, true))
            {
                OnRecordActionChanged?.Invoke(LoadedUndoActions.Count, LoadedRedoActions.Count);
            }
        }

        /// <summary>
        /// Records a removal built in advance, for example by CreateRemoveConstraintAction, and
        /// ignores null.
        /// </summary>
        public void RecordAction_RemovePointConstraint(SketchRecordPointConstraintAction removeConstraintRecord)
        {
            if (removeConstraintRecord == null)
            {
                return;
            }
            if (TryAddAction(removeConstraintRecord, true))
            {
                OnRecordActionChanged?.Invoke(LoadedUndoActions.Count, LoadedRedoActions.Count);
            }
        }

        /// <summary>
        /// Combines several node records into one. It fails on a null or empty list, on types other
        /// than CreateNode and RemoveNode, or on mixed types or surfaces. A single record is
        /// returned as it is, with its own id and no type check. Otherwise a new record with a
        /// fresh id is built, and for keys found in more than one input the first entry wins,
        /// because TryAdd keeps an existing key.
        /// </summary>
        public static bool TryMergeActions(List<SketchRecordGraphNodesAction> actionsToBeMerged,out SketchRecordGraphNodesAction mergedAction)
        {
            mergedAction = null;
            if (actionsToBeMerged == null)
            {
                return false;
            }
            if (actionsToBeMerged.Count == 0)
            {
                return false;
            }
            if (actionsToBeMerged.Count == 1)
            {
                mergedAction = actionsToBeMerged[0];
                return true;
            }

            //making sure records are the same, if not merge failed
            SketchRecordType uniqueType = actionsToBeMerged[0].RecordType;
            string uniqueParentId = actionsToBeMerged[0].RefParentSurfaceId;
            //can not merge if not node action
            if (uniqueType != SketchRecordType.CreateNode && uniqueType != SketchRecordType.RemoveNode)
            {
                return false;
            }

            for (int i = 1; i < actionsToBeMerged.Count; i++)
            {
                SketchRecordGraphNodesAction tempAction = actionsToBeMerged[i];
                if (tempAction.RecordType != uniqueType)
                {
                    return false;
                }
                if (tempAction.RefParentSurfaceId != uniqueParentId)
                {
                    return false;
                }
            }

            mergedAction = new SketchRecordGraphNodesAction(SketchRecordHelper.GetUniqueHashId());
            mergedAction.RefParentSurfaceId = uniqueParentId;
            mergedAction.RecordType = uniqueType;

            for (int i = 0; i < actionsToBeMerged.Count; i++)
            {
                SketchRecordGraphNodesAction tempAction = actionsToBeMerged[i];
                if (tempAction.NodesInfoDict != null && tempAction.NodesInfoDict.Count > 0)
                {
                    foreach (KeyValuePair<string, GraphNodeInfoContainer> pair in tempAction.NodesInfoDict)
                    {
                        mergedAction.NodesInfoDict.TryAdd(pair.Key, pair.Value);
                    }
                }
                if (tempAction.EdgeInfoDict != null && tempAction.EdgeInfoDict.Count > 0)
                {
                    foreach (KeyValuePair<string, GraphEdgeInfoContainer> pair in tempAction.EdgeInfoDict)
                    {
                        mergedAction.EdgeInfoDict.TryAdd(pair.Key, pair.Value);
                    }
                }
            }


            return true;
        }

        /// <summary>
        /// Builds a CreateNode record for one node with its world position on the surface and, when
        /// a neighbor is given, the edge joining them. The edge must already exist in the graph,
        /// because both tangents are read from the nodes' EdgeTangentInValues.
        /// </summary>
        public static SketchRecordGraphNodesAction CreateAddNodeAction(SketchOnSurface targetSurface, GraphSketchNode nodeToAdd,GraphSketchNode neighborNode)
        {
            SketchRecordGraphNodesAction tempAddNodesAction = new SketchRecordGraphNodesAction(SketchRecordHelper.GetUniqueHashId());
            tempAddNodesAction.RefParentSurfaceId = targetSurface.SurfaceId;
            tempAddNodesAction.RecordType = SketchRecordType.CreateNode;
            //first create new info for undo, undo is remove a node
            GraphNodeInfoContainer nodeToAddContainer = new GraphNodeInfoContainer();
            nodeToAddContainer.RefNodeId = nodeToAdd.UniqueID;
            nodeToAddContainer.WorldPos = nodeToAdd.GetNodeWorldPositionFromSurface(targetSurface.transform).ToSerializeVec3();
            tempAddNodesAction.NodesInfoDict.Add(nodeToAdd.UniqueID, nodeToAddContainer);

            //the node itself did not cache the edge info, so we need to take care of it manually
            if (neighborNode != null)
            {
                GraphEdgeInfoContainer tempItem = GetEdgeInfoFromNode(targetSurface.SurfaceData.SurfaceConstraintGraph, (neighborNode, nodeToAdd));
                tempAddNodesAction.EdgeInfoDict.Add(tempItem.RefEdgeId, tempItem);
            }

            return tempAddNodesAction;
        }

        /// <summary>
        /// Returns null for a null or empty list; otherwise the record holds every given node plus
        /// every edge touching any of them, including edges to nodes outside the list.
        /// </summary>
        public static SketchRecordGraphNodesAction CreateAddOrRemoveNodesAction(SketchOnSurface targetSurface, List<GraphSketchNode> nodesCandidates, bool isRemoval = false)
        {
            if (nodesCandidates == null)
            {
                return null;
            }

            if (nodesCandidates.Count == 0)
            {
                return null;
            }

            SketchRecordGraphNodesAction tempAddNodesAction = new SketchRecordGraphNodesAction(SketchRecordHelper.GetUniqueHashId());
            tempAddNodesAction.RefParentSurfaceId = targetSurface.SurfaceId;
            tempAddNodesAction.RecordType = isRemoval ? SketchRecordType.RemoveNode : SketchRecordType.CreateNode;

            //first create new info for undo, undo is remove a node
            foreach (GraphSketchNode node in nodesCandidates)
            {
                GraphNodeInfoContainer nodeToAdd = new GraphNodeInfoContainer();
                nodeToAdd.RefNodeId = node.UniqueID;
                nodeToAdd.WorldPos = node.GetNodeWorldPositionFromSurface(targetSurface.transform).ToSerializeVec3();
                tempAddNodesAction.NodesInfoDict.Add(node.UniqueID, nodeToAdd);
            }
            tempAddNodesAction.EdgeInfoDict = GetEdgeInfoFromNodes(targetSurface.SurfaceData.SurfaceConstraintGraph, nodesCandidates.Select(x => x.UniqueID).ToList());

            return tempAddNodesAction;
        }

        /// <summary>
        /// Builds an edge-only record with one entry per node pair, keyed by the edge id
        /// GraphHashHelper produces. isRemoval chooses RemoveNode or CreateNode, which decides
        /// whether undo adds or removes the edges.
        /// </summary>
        public static SketchRecordGraphNodesAction CreateAddOrRemoveEdgesAction(SketchOnSurface targetSurface, List<(GraphSketchNode, GraphSketchNode)> edgeNodePairs,bool isRemoval = false)
        {
            SketchRecordGraphNodesAction tempAddNodesAction = new SketchRecordGraphNodesAction(SketchRecordHelper.GetUniqueHashId());
            tempAddNodesAction.RefParentSurfaceId = targetSurface.SurfaceId;
            tempAddNodesAction.RecordType = isRemoval ? SketchRecordType.RemoveNode : SketchRecordType.CreateNode;

            Dictionary<string,GraphEdgeInfoContainer> orderedTargetNodePairs = new Dictionary<string, GraphEdgeInfoContainer>();
            foreach (var (nodeA, nodeB) in edgeNodePairs)
            {
                var tempItem = GetEdgeInfoFromNode(targetSurface.SurfaceData.SurfaceConstraintGraph, (nodeA, nodeB));
                orderedTargetNodePairs.Add(tempItem.RefEdgeId,tempItem);
            }

            tempAddNodesAction.EdgeInfoDict = orderedTargetNodePairs;

            return tempAddNodesAction;
        }

        public static SketchRecordPointConstraintAction CreateRemoveConstraintAction(string refSurfaceId, int visualConstraintId, string startPointId, string endPointId, PointConstraintType type, float constraintValue)
        {
            SketchRecordPointConstraintAction tempRemoveConstraint = new SketchRecordPointConstraintAction(SketchRecordHelper.GetUniqueHashId(), refSurfaceId, visualConstraintId, startPointId, endPointId, (int)type, constraintValue);
            tempRemoveConstraint.RecordType = SketchRecordType.RemoveConstraint;
            return tempRemoveConstraint;
        }




        /// <summary>
        /// Generate a Dictionary that contains all results of edgeInfo containers by targetSurfaceGraph object and nodeIdGroup
        /// </summary>
        /// <param name="targetSurfaceGraph"></param>
        /// <param name="nodeIdsGroup"></param>
        /// <returns></returns>
        public static Dictionary<string,GraphEdgeInfoContainer> GetEdgeInfoFromNodes(PlaneConstraintGraph targetSurfaceGraph,List<string> nodeIdsGroup)
        {
            Dictionary<string,(string,string)> edgeNodePairInfo = new Dictionary<string, (string,string)>();
            foreach (string nodeId in nodeIdsGroup)
            {
                if (!targetSurfaceGraph.NodePoints.ContainsKey(nodeId))
                {
                    continue;
                }
                SketchPlanePoint targetNode = targetSurfaceGraph.NodePoints[nodeId];
                foreach (string nbNodeId in targetNode.ConnectedNeighbors)
                {
                    var hashResult = GraphHashHelper.GenerateGraphEdgeId(nodeId, nbNodeId);
                    if (!edgeNodePairInfo.ContainsKey(hashResult.Item1))
                    {
                        edgeNodePairInfo.Add(hashResult.Item1, (hashResult.Item2,hashResult.Item3));
                    }
                }
            }

            Dictionary<string,GraphEdgeInfoContainer> orderedTargetNodePair = new Dictionary<string, GraphEdgeInfoContainer>();
            foreach (KeyValuePair<string, (string, string)> pair in edgeNodePairInfo)
            {
                string edgeRefId = pair.Key;
                string startNodeId = pair.Value.Item1;
                string endNodeId = pair.Value.Item2;
                if (!targetSurfaceGraph.NodePoints.ContainsKey(startNodeId) || !targetSurfaceGraph.NodePoints.ContainsKey(endNodeId))
                {
                    continue;
                }
                GraphSketchNode startNode = targetSurfaceGraph.NodePoints[startNodeId] as GraphSketchNode;
                GraphSketchNode endNode = targetSurfaceGraph.NodePoints[endNodeId] as GraphSketchNode;
                var startTangent = startNode.EdgeTangentInValues[endNodeId];
                var endTangent = endNode.EdgeTangentInValues[startNodeId];
                GraphEdgeInfoContainer queryResult = new GraphEdgeInfoContainer
                {
                    RefEdgeId = edgeRefId,
                    StartNodeId = startNodeId,
                    EndNodeId = endNodeId,
                    StartTangent = startTangent.TangentInValue,
                    EndTangent = endTangent.TangentInValue
                };
                orderedTargetNodePair.Add(edgeRefId,queryResult);
            }
            return orderedTargetNodePair;
        }

        /// <summary>
        /// Start and end follow the order GenerateGraphEdgeId returns, not the order of the pair
        /// passed in. It returns null when either end node is missing from the graph, and the two
        /// nodes must already be joined, because each node's tangent toward the other is looked up
        /// by id.
        /// </summary>
        public static GraphEdgeInfoContainer GetEdgeInfoFromNode(PlaneConstraintGraph targetSurfaceGraph, (GraphSketchNode,GraphSketchNode) nodePair)
        {
            var hashResult = GraphHashHelper.GenerateGraphEdgeId(nodePair.Item1.UniqueID, nodePair.Item2.UniqueID);
            string refHashId = hashResult.Item1;
            string startNodeId = hashResult.Item2;
            string endNodeId = hashResult.Item3;
            if (!targetSurfaceGraph.NodePoints.ContainsKey(startNodeId))
            {
                return null;
            }
            if (!targetSurfaceGraph.NodePoints.ContainsKey(endNodeId))
            {
                return null;
            }

            GraphSketchNode startNode = targetSurfaceGraph.NodePoints[startNodeId] as GraphSketchNode;
            GraphSketchNode endNode = targetSurfaceGraph.NodePoints[endNodeId] as GraphSketchNode;
            var startTangent = startNode.EdgeTangentInValues[endNodeId];
            var endTangent = endNode.EdgeTangentInValues[startNodeId];
            GraphEdgeInfoContainer queryResult = new GraphEdgeInfoContainer
            {
                RefEdgeId = refHashId,
                StartNodeId = startNodeId,
                EndNodeId = endNodeId,
                StartTangent = startTangent.TangentInValue,
                EndTangent = endTangent.TangentInValue
            };
            return queryResult;
        }
    }
}

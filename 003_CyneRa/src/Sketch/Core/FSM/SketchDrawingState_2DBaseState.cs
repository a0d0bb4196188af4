/*
 * Shared base for the 2D sketch drawing states. On Enter it captures the current sketch surface
 * and subscribes to graph and constraint events from GraphNodeConstraintManager, and on Exit it
 * unsubscribes. It gives derived states helpers to snap points to a unit grid, draw dimension
 * lines between candidate corners, commit those corners as a closed node cycle, and add one node
 * with an edge to earlier nodes while recording undo entries. Static flags shared by every state
 * record whether an edit touched nodes that solid or split-map shapes depend on. When such an edit
 * is first found, a confirmation popup is queued; answering no undoes the last action and clears
 * the flag.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.ProBuilder;
using Sketch.Components;
using System;
using System.Linq;
using DataModel;
using CyneRa.Actions;
using CyneRa.Legacy;
using Sketch.Helper;
using Custom.Tool;
using SmartLocalization;
using Sketch.UI;
using CyneRa.Common;

namespace Sketch.Core.FSM
{
    public class SketchDrawingState_2DBaseState : SketchDrawingState
    {
        #region Properties

        /// <summary>
        /// Static, so it is shared across all state instances. Once set, the graph listeners return
        /// early and the validators skip further lookups until SetExtrudedShapeModifiedFlag(false)
        /// clears it together with ReferencedShapeIds.
        /// </summary>
        public static bool HasModifiedExtrudedShape { get; private set; }

        /// <summary>
        /// Set only through SetUserAllowChange; while it is true, the popup validator returns at
        /// once without checking nodes or asking the user again.
        /// </summary>
        public static bool IsUserAllowingChange { get; private set; } = false;

        /// <summary>
        /// The validators add at most one shape ID between clears: the first node found to be
        /// referenced sets HasModifiedExtrudedShape, and that flag stops the lookups for the
        /// remaining nodes.
        /// </summary>
        public static HashSet<int> ReferencedShapeIds { get; private set; } = new HashSet<int>();

        public GameObject FocusObj { get; set; }
        public CPoint CurrentMovingCPoint { get; set; }

        public SketchOnSurface FocusedSurface { get; private set; }

        /// <summary>
        /// Corner positions collected by derived states before they are committed;
        /// ReconstructSplineFromCorners empties the list whether or not it succeeds.
        /// </summary>
        public List<Vector3> DrawingCandidateCorners { get; set; } = new List<Vector3>();

        public static System.Action OnShapeFinished;
        public static System.Action<int> OnPointAdded;
        public static System.Action OnDeSelectedPoints;
        public static System.Action OnPropertyButtonClicked;
        public static System.Action<int> OnSetPolygonSideCount;
        public static System.Action<SubDrawingMode> OnChangeDrawingMode;
        public static System.Action<string, float, float> OnSet2DCoordinates;
        public static System.Action<SketchUserActionType> OnUserActionChanged;
        public static System.Action<float, float> OnSet2DBoundingBoxSize;
        public static System.Action<float, bool> OnRequestSet2DBoundingBoxSize;
        /// <summary>
        /// The empty default means PlayFirstTimeTutorialVideo does nothing unless a derived state
        /// overrides this key or the caller passes an override.
        /// </summary>
        public virtual string TutorialKey => string.Empty;
        #endregion

        #region TickMethods

        public SketchDrawingState_2DBaseState(SketchStateType _nextState) : base(_nextState)
        {
            NextState = _nextState;
        }

        public override void Enter()
        {
            base.Enter();
            // Captured once per Enter and kept until the next Enter; several helpers below read
            // DrawingManager.CurrentSketchSurface directly instead.
            FocusedSurface = DrawingManager.CurrentSketchSurface;
            InitOrResetListeners(true);
        }

        public override void Exit()
        {
            base.Exit();
            InitOrResetListeners(false);
        }

        public void RefreshGraphTracking()
        {
            // Rebuilds the constraint graph from the current surface's data.
            GraphNodeConstraintManager.Instance.InitGraph(DrawingManager.CurrentSketchSurface.SurfaceData);
        }

        /// <summary>
        /// Converts the point to surface-local space, rounds x and z to the nearest whole unit
        /// while keeping y, and snaps only if the point lies within 0.25 of that grid point. For
        /// example, local (2.2,0,3.1) gives (2,0,3) at a distance of about 0.22, so it snaps;
        /// (2.3,0,3.2) is about 0.36 away, so the original point is returned, round-tripped through
        /// local space. With snapping off, the input is returned unchanged.
        /// </summary>
        protected (Vector3 position, bool isSnapped) SnapToGrid(Vector3 worldPosition)
        {
            if (!DrawingManager.SnapToGrid)
            {
                return (worldPosition, false);
            }
            Vector3 paintPosLocalized = DrawingManager.CurrentSketchSurface.transform.InverseTransformPoint(worldPosition);
            Vector3 gridPointPos = new Vector3(Mathf.Round(paintPosLocalized.x / 1f) * 1f,
                                                paintPosLocalized.y,
                                                Mathf.Round(paintPosLocalized.z / 1f) * 1f);
            if (Vector3.Distance(paintPosLocalized, gridPointPos) <= 0.25f)
            {
                return (DrawingManager.CurrentSketchSurface.transform.TransformPoint(gridPointPos), true);
            }
            return (DrawingManager.CurrentSketchSurface.transform.TransformPoint(paintPosLocalized), false);
        }

        #endregion

        #region Model Update Methods

        /// <summary>
        /// Draws one segment between each pair of consecutive corners, so fewer than two corners
        /// draw nothing from the loop. When closed is true, the last corner is also joined back to
        /// the first.
        /// </summary>
        public virtual void DrawLineDimensions(bool closed)
        {
            for (int i = 1; i < DrawingCandidateCorners.Count; i++)
            {
                GraphDimensionManager.Instance.DrawLineByPosition_Frame(DrawingCandidateCorners[i - 1], DrawingCandidateCorners[i], 1);
            }
            if (closed)
            {
                GraphDimensionManager.Instance.DrawLineByPosition_Frame(DrawingCandidateCorners[DrawingCandidateCorners.Count - 1], DrawingCandidateCorners[0], 1);
            }
        }

        /// <summary>
        /// Returns true only if both the corner count and the count of distinct corners exceed
        /// minSize; the default of 2 needs at least three different positions. For example, [A,B,A]
        /// has a count of 3 but only 2 distinct corners, so it fails. Distinct uses Vector3.Equals,
        /// which compares components exactly, so nearly coincident corners still count as distinct.
        /// A null list returns false.
        /// </summary>
        protected bool AreCornersDistinct(int minSize = 2)
        {
            if (DrawingCandidateCorners == null)
            {
                return false;
            }
            if (DrawingCandidateCorners.Count <= minSize)
            {
                return false;
            }
            if (DrawingCandidateCorners.Distinct().ToList().Count <= minSize)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns null when the corners are too few or repeated. Otherwise it executes the
        /// closed-cycle action, pushes it to history and notifies listeners, then returns the
        /// generated CPoints in the order the action reports its new nodes. The corner list is
        /// cleared on both paths, so each batch of corners is used at most once.
        /// </summary>
        public List<CPoint> ReconstructSplineFromCorners()
        {
            if (!AreCornersDistinct())
            {
                DrawingCandidateCorners.Clear();
                return null;
            }
            // Co-locate shape initial vertices
            SketchAction_AddClosedNodesCycle _action = new SketchAction_AddClosedNodesCycle(FocusedSurface, DrawingCandidateCorners);
            _action.InstantExecute();
            _action.ApplyToHistory();
            _action.NotifyChanges();
            DrawingCandidateCorners.Clear();
            return _action.AddedNewGraphNodes.Select(x => x.GeneratedCPoint).ToList();
        }


        /// <summary>
        /// Adds the node first; if that yields no node, it returns (null, null) and records
        /// nothing. With no previous node, only the node addition is recorded. With exactly one
        /// previous node, or in Broken tangent mode, the new node is joined to the previous one by
        /// an edge with zero tangents, and the node and edge records are merged into one undo
        /// entry. Otherwise a three-node action updates the previous edge's tangents and adds the
        /// new edge. In every case the returned pair is the newly added node and its CPoint.
        /// </summary>
        public (GraphSketchNode _node, CPoint _cPoint) AddSinglePointToGraphAndSceneWithEdge(SketchOnSurface targetSurface,
                                                                            Vector3 worldSpawnPosition,
                                                                            GraphSketchNode lastNeighborNode,
                                                                            GraphSketchNode secondLastNeighborNode
                                                                            )
        {
            List<SketchRecordActionGeneric> _actionRecords = new List<SketchRecordActionGeneric>();
            SketchAction_AddNode _action = new SketchAction_AddNode(targetSurface, worldSpawnPosition);
            _action.InstantExecute();
            if (_action.ResultGraphNodePair == null)
            {
                return (null, null);
            }
            _actionRecords.AddRange(_action.ActionRecords);
            if (lastNeighborNode == null)
            {
                // An entry is recorded only when TryMergeActions succeeds in producing a merged
                // record from the collected records.
                if (SketchRecordsManager.TryMergeActions(_actionRecords.Select(x => x as SketchRecordGraphNodesAction).ToList(), out SketchRecordGraphNodesAction _recordsToBeAdded))
                {
                    SketchRecordsManager.Instance.RecordAction_SketchRecordGraphNodesAction(_recordsToBeAdded);
                }
                return (_action.ResultGraphNodePair.nodeValue, _action.ResultGraphNodePair.cpointValue);
            }
            // With a single previous node there is no earlier edge to adjust, and in Broken mode
            // the tangents are not tied across nodes, so a plain edge with zero tangents is used.
            if ((lastNeighborNode != null && secondLastNeighborNode == null) || DrawingManager.SketchTangentMode == UnityEngine.Splines.TangentMode.Broken)
            {
                SketchAction_AddOrUpdateEdge _newCurrentEdgeAction = new SketchAction_AddOrUpdateEdge(targetSurface,
                                                                                                lastNeighborNode.UniqueID,
                                                                                                _action.ResultGraphNodePair.nodeValue.UniqueID,
                                                                                                Vector3.zero,
                                                                                                Vector3.zero);
                _newCurrentEdgeAction.InstantExecute();
                _actionRecords.AddRange(_newCurrentEdgeAction.ActionRecords);
                if (SketchRecordsManager.TryMergeActions(_actionRecords.Select(x => x as SketchRecordGraphNodesAction).ToList(), out SketchRecordGraphNodesAction _recordsToBeAdded))
                {
                    SketchRecordsManager.Instance.RecordAction_SketchRecordGraphNodesAction(_recordsToBeAdded);
                }
                return (_action.ResultGraphNodePair.nodeValue, _action.ResultGraphNodePair.cpointValue);
            }
            SketchAction_AddAndUpdateEdgeTangents _addEdgeAction = new SketchAction_AddAndUpdateEdgeTangents(FocusedSurface,
                                                                                            secondLastNeighborNode.UniqueID,
                                                                                            lastNeighborNode.UniqueID,
                                                                                            _action.ResultGraphNodePair.nodeValue.UniqueID);
            _addEdgeAction.InstantExecute();
            _actionRecords.AddRange(_addEdgeAction.CurrentToNextEdgeActionRecords);
            // The records for the previous-to-current edge are recorded as their own entry, before
            // a second entry that holds the new node together with the current-to-new edge.
            if (SketchRecordsManager.TryMergeActions(_addEdgeAction.PreviousToCurrentEdgeActionRecords.Select(x => x as SketchRecordGraphNodesAction).ToList(), out SketchRecordGraphNodesAction _recordsAddingEdge))
            {
                SketchRecordsManager.Instance.RecordAction_SketchRecordGraphNodesAction(_recordsAddingEdge);
            }
            if (SketchRecordsManager.TryMergeActions(_actionRecords.Select(x => x as SketchRecordGraphNodesAction).ToList(), out SketchRecordGraphNodesAction _recordsAddingPoint))
            {
                SketchRecordsManager.Instance.RecordAction_SketchRecordGraphNodesAction(_recordsAddingPoint);
            }
            return (_action.ResultGraphNodePair.nodeValue, _action.ResultGraphNodePair.cpointValue);
        }

        #endregion

        #region Utility Methods
        /// <summary>
        /// Always unsubscribes first, so repeated calls with true never register the handlers
        /// twice; calling with false leaves none registered. The handlers are instance methods, so
        /// each state instance manages only its own subscriptions.
        /// </summary>
        private void InitOrResetListeners(bool to)
        {
            GraphNodeConstraintManager.Instance.OnGraphChanged -= OnGraphNodeAddOrRemoveListener;
            GraphNodeConstraintManager.Instance.OnGraphNodePosChanged -= OnGraphNodePositionChangeListener;
            GraphNodeConstraintManager.Instance.OnNodeConstraintAddOrRemoved -= OnGraphConstraintAddOrRemoveListener;
            GraphNodeConstraintManager.Instance.OnNodeConstraintModified -= OnGraphConstraintModifyListener;
            if (to)
            {
                GraphNodeConstraintManager.Instance.OnGraphChanged += OnGraphNodeAddOrRemoveListener;
                GraphNodeConstraintManager.Instance.OnGraphNodePosChanged += OnGraphNodePositionChangeListener;
                GraphNodeConstraintManager.Instance.OnNodeConstraintAddOrRemoved += OnGraphConstraintAddOrRemoveListener;
                GraphNodeConstraintManager.Instance.OnNodeConstraintModified += OnGraphConstraintModifyListener;
            }
        }

        /// <summary>
        /// Each graph listener turns its event arguments into a list of affected node IDs and
        /// passes it to the popup validator. While the flag is set, every listener returns early,
        /// so the popup is queued at most once until the flag is cleared.
        /// </summary>
        private void OnGraphNodeAddOrRemoveListener(List<string> nodeChangeList)
        {
            if (HasModifiedExtrudedShape)
            {
                return;
            }
            ValidateIfExtrudedShapeBaseModified_WithPopup(nodeChangeList, null);
        }

        private void OnGraphNodePositionChangeListener(Transform surfaceTranform,
                                                    PlaneConstraintGraph targetConstraintGraph,
                                                    Dictionary<string, Vector2> nodeChangeDict)
        {
            if (HasModifiedExtrudedShape)
            {
                return;
            }
            ValidateIfExtrudedShapeBaseModified_WithPopup(nodeChangeDict.Keys.ToList(), null);
        }
        private void OnGraphConstraintAddOrRemoveListener(Transform surfaceTranform,
                                                        PlaneConstraintGraph targetConstraintGraph,
                                                        string sourceNodeId,
                                                        string constraintKey,
                                                        bool isAdded)
        {
            if (HasModifiedExtrudedShape)
            {
                return;
            }
            ValidateIfExtrudedShapeBaseModified_WithPopup(new List<string> { sourceNodeId }, null);
        }

        private void OnGraphConstraintModifyListener(Transform surfaceTranform,
                                                        PlaneConstraintGraph targetConstraintGraph,
                                                        string sourceNodeId,
                                                        string targetNodeId)
        {
            if (HasModifiedExtrudedShape)
            {
                return;
            }
            // A changed constraint between two nodes counts as touching both of them.
            ValidateIfExtrudedShapeBaseModified_WithPopup(new List<string> { sourceNodeId, targetNodeId }, null);
        }

        /// <summary>
        /// Maps a history record to the node IDs it touches: node and edge IDs for point add or
        /// remove, moved node IDs for a point move, and both endpoints for the listed constraint
        /// records. Any other record type returns false without touching the flag. If the flag was
        /// already set by an earlier change, every handled record type returns true.
        /// </summary>
        public bool ValidateIfExtrudedShapeBaseModified(SketchRecordActionGeneric actionToPerform)
        {
            switch (actionToPerform.RecordType)
            {
                case SketchRecordType.REMOVE_POINT:
                    {
                        SketchRecordGraphNodesAction _action = actionToPerform as SketchRecordGraphNodesAction;
                        if (ValidateIfExtrudedShapeBaseModified(_action.NodesInfoDict.Keys.ToList(), _action.EdgeInfoDict.Keys.ToList()))
                        {
                            return HasModifiedExtrudedShape;
                        }
                        return false;
                    }
                case SketchRecordType.ADD_POINT:
                    {
                        SketchRecordGraphNodesAction _action = actionToPerform as SketchRecordGraphNodesAction;
                        if (ValidateIfExtrudedShapeBaseModified(_action.NodesInfoDict.Keys.ToList(), _action.EdgeInfoDict.Keys.ToList()))
                        {
                            return HasModifiedExtrudedShape;
                        }
                        return false;
                    }
                case SketchRecordType.POINT_MOVE:
                    {
                        SketchRecordNodesMoveAction _action = actionToPerform as SketchRecordNodesMoveAction;
                        if (ValidateIfExtrudedShapeBaseModified(_action.NodesMoveDict.Keys.ToList(), null))
                        {
                            return HasModifiedExtrudedShape;
                        }
                        return false;
                    }
                case SketchRecordType.ENFORCE_UNILINEAR_CONSTRAINT:
                    {
                        SketchRecordPointConstraintAction _action = actionToPerform as SketchRecordPointConstraintAction;
                        if (ValidateIfExtrudedShapeBaseModified(new List<string> { _action.StartPointId, _action.EndPointId}, null))
                        {
                            return HasModifiedExtrudedShape;
                        }
                        return false;
                    }
                case SketchRecordType.ENFORCE_PERPENDICULARITY_CONSTRAINT:
                    {
                        SketchRecordModifyPointConstraintAction _action = actionToPerform as SketchRecordModifyPointConstraintAction;
                        if (ValidateIfExtrudedShapeBaseModified(new List<string> { _action.StartPointId, _action.EndPointId }, null))
                        {
                            return HasModifiedExtrudedShape;
                        }
                        return false;
                    }
                case SketchRecordType.ENFORCE_PARALLELISM_CONSTRAINT:
                    {
                        SketchRecordPointConstraintAction _action = actionToPerform as SketchRecordPointConstraintAction;
                        if (ValidateIfExtrudedShapeBaseModified(new List<string> { _action.StartPointId, _action.EndPointId }, null))
                        {
                            return HasModifiedExtrudedShape;
                        }
                        return false;
                    }
                default:
                    {
                        return false;
                    }
            }
        }

        /// <summary>
        /// Expands each known edge ID into its start and end node IDs, appending them to the
        /// caller's nodeIds list itself; unknown edge IDs are skipped. The list is then
        /// deduplicated. Nodes are checked only while DrawingManager.Instance exists and the flag
        /// is still clear, so the first referenced node sets the flag and records its shape ID, and
        /// later nodes are not checked. The result is the flag, which may already have been true on
        /// entry.
        /// </summary>
        public bool ValidateIfExtrudedShapeBaseModified(List<string> nodeIds, List<string> edgeIds)
        {
            SketchOnSurface _currentSketchOnSurface = DrawingManager.CurrentSketchSurface;
            if (edgeIds != null)
            {
                foreach (string _edgeId in edgeIds)
                {
                    if (_currentSketchOnSurface.PaintedEdges.ContainsKey(_edgeId))
                    {
                        SketchSceneEdge sketchSceneEdge = _currentSketchOnSurface.PaintedEdges[_edgeId];
                        nodeIds.Add(sketchSceneEdge.StartNodeId);
                        nodeIds.Add(sketchSceneEdge.EndNodeId);
                    }
                }
            }
            nodeIds = nodeIds.Distinct().ToList();
            foreach (string nodeId in nodeIds)
            {
                if (DrawingManager.Instance && !HasModifiedExtrudedShape)
                {
                    if (DrawingManager.SketchDesignDataHandler.IsInfluencedBySolidShapes(_currentSketchOnSurface, nodeId, out int referenceableShapeId))
                    {
                        SetExtrudedShapeModifiedFlag(true);
                        ReferencedShapeIds.Add(referenceableShapeId);
                    }
                }
            }
            return HasModifiedExtrudedShape;
        }

        /// <summary>
        /// If the user has already allowed changes, it returns the current flag without checking.
        /// Otherwise, when a referenced node is found, it queues a popup and returns true before
        /// the user answers. Answering yes allows further changes and keeps the flag set; answering
        /// no undoes the last recorded action and clears the flag along with the recorded shape
        /// IDs.
        /// </summary>
        private bool ValidateIfExtrudedShapeBaseModified_WithPopup(List<string> nodeIds, List<string> edgeIds)
        {
            if (IsUserAllowingChange)
            {
                return HasModifiedExtrudedShape;
            }
            bool _isModified = ValidateIfExtrudedShapeBaseModified(nodeIds, edgeIds);
            if (!_isModified)
            {
                return HasModifiedExtrudedShape;
            }
            ShowExtrudedShapeModifiedWarningPopup(() =>
            {
                SetUserAllowChange(true);
            },
            () => {
                SketchRecordsManager.Instance.TryUndoAction(true);
                SetExtrudedShapeModifiedFlag(false);
            });
            return HasModifiedExtrudedShape;
        }

        /// <summary>
        /// Builds a localized title and body for the message popup and queues it with the yes and
        /// no callbacks. Queuing means the callbacks run later, after this method has returned.
        /// </summary>
        public void ShowExtrudedShapeModifiedWarningPopup(System.Action onYesClickAction, System.Action onNoClickAction)
        {
            SketchMessageInfoContainer _container = new SketchMessageInfoContainer
            {
                TitleTextLocalised = LanguageManager.Instance.GetTextValue("LabelInfo"),
                BodyTextLocalised = LanguageManager.Instance.GetTextValue("PopupLabelExtrudeModified"),
                Mode = 1,
                OnYesAction = onYesClickAction,
                OnNoAction = onNoClickAction,
            };
            PopupGenerator.QueuePopupWithData("SketchMessagePopup", _container);
        }

        /// <summary>
        /// Works like the node check above but asks whether a split map references each node. Edge
        /// IDs are not expanded and duplicates are not removed, and it stops recording shape IDs
        /// after the first hit.
        /// </summary>
        public bool ValidateExtrudedSplitMapChanges(List<string> nodeIds)
        {
            foreach (string nodeId in nodeIds)
            {
                if (DrawingManager.Instance && !HasModifiedExtrudedShape)
                {
                    if (DrawingManager.SketchDesignDataHandler.IsReferencedBySplitMap(DrawingManager.CurrentSketchSurface, nodeId, out int referenceableShapeId))
                    {
                        SetExtrudedShapeModifiedFlag(true);
                        ReferencedShapeIds.Add(referenceableShapeId);
                    }
                }
            }
            return HasModifiedExtrudedShape;
        }

        /// <summary>
        /// Setting the flag to true keeps the collected shape IDs; clearing it also empties
        /// ReferencedShapeIds, so the next detection starts fresh.
        /// </summary>
        public static void SetExtrudedShapeModifiedFlag(bool to)
        {
            if(to)
            {
                HasModifiedExtrudedShape = to;
                return;
            }
            HasModifiedExtrudedShape = to;
            ReferencedShapeIds.Clear();
        }

        /// <summary>
        /// Sets IsUserAllowingChange directly; the popup's yes callback calls this with true.
        /// </summary>
        public static void SetUserAllowChange(bool to)
        {
            IsUserAllowingChange = to;
        }


        /// <summary>
        /// An override key takes precedence over TutorialKey. A PlayerPrefs entry keyed by user ID
        /// and tutorial key, for example user 42 with key "Circle" giving "42_Circle", is 0 until
        /// the video has been offered, since GetInt returns 0 for a missing key. The key is marked
        /// and saved only when a link exists for it, and it is marked before the popup is queued,
        /// so each user sees each video at most once.
        /// </summary>
        protected void PlayFirstTimeTutorialVideo(string overrideKey = "")
        {
            string _targetTutorialKey = TutorialKey;
            if (!string.IsNullOrEmpty(overrideKey))
            {
                _targetTutorialKey = overrideKey;
            }
            if (string.IsNullOrEmpty(_targetTutorialKey))
            {
                return;
            }
            string _newKey = $"{SocialManager.Instance.m_nUserID}_{_targetTutorialKey}";
            if (PlayerPrefs.GetInt(_newKey) != 0)
            {
                return;
            }
            if (!TutorialVideoLinkHelper.TutorialLinks.ContainsKey(_targetTutorialKey))
            {
                return;
            }
            string _targetVid = TutorialVideoLinkHelper.TutorialLinks[_targetTutorialKey];
            PlayerPrefs.SetInt(_newKey, 1);
            PlayerPrefs.Save();
            string _titleString = LanguageManager.Instance.GetTextValue("LabelAdvancedModuleTutorials");
            string _okString = LanguageManager.Instance.GetTextValue("EnterVideoRoom2");
            PopupGenerator.QueuePopupWithData("SketchUnityVideoPopup", (_titleString, _okString, _targetVid));
        }


        #endregion


        /// <summary>
        /// None is -1, so the remaining modes number from 0: CenterDragCircle is 0 and
        /// ThreePointRectangle is 5.
        /// </summary>
        public enum SubDrawingMode
        {
            None = -1,
            CenterDragCircle,
            TwoPointCircle,
            ThreePointCircle,
            CenterDragRectangle,
            TwoPointRectangle,
            ThreePointRectangle,
        }

        public const int DeselectControlPointFingerCount = 3;
    }
}

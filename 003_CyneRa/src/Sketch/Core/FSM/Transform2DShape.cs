/*
 * Lets the user select, drag and box-select the control points of the current sketch surface, and
 * move them with a 2D transform gizmo, turning each finished move into a move record. Enter
 * subscribes either the mouse handlers or the touch handlers together with the gizmo callbacks,
 * and Exit removes that same set, so the two must stay paired. Each press takes one of three
 * paths: a hit on a gizmo handle is left to the gizmo, a control-point hit starts a timed drag,
 * and any other press starts a marque rectangle. Both drag paths compute target positions for the
 * tracked nodes and hand them to the constraint manager. When a move ends they record the from/to
 * containers and refresh the cached edges. _nodeDragPosDict holds the starting positions of the
 * selected nodes, and RestartNodesDragPositionTracking rebuilds it after each selection change and
 * each committed move.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommandUndoRedo;
using CyneRa.Common;
using Custom.ContextWheel;
using Custom.Tool;
using DataModel;
using Sketch.Components;
using Sketch.Helper;
using Sketch.UI;
using Sketch.UI.ContextWheel;
using Sketch.UI.Core;
using RuntimeGizmos;
using UnityEngine;

namespace Sketch.Core.FSM
{
    /// <summary>
    /// 2D shape transform.
    /// Handles CPoint dragging, marque selection, move records, touch/mouse input.
    /// </summary>
    public class Transform2DShape : SketchDrawingState_2DBaseState
    {
        #region === CPoint Dragging ===

        /// <summary>
        /// Vector2.negativeInfinity marks "not set". EndControlPointDrag records a move only when
        /// the x of both the start and the end is set, so a press that never got past the drag
        /// delay records nothing.
        /// </summary>
        private Vector2 _startDragPos = Vector2.negativeInfinity;
        private Vector2 _endDragPos = Vector2.negativeInfinity;
        /// <summary>
        /// Offset from _startDragPos to the current snapped position, added to each tracked node's
        /// FromPos on every drag frame.
        /// </summary>
        private Vector2 _dragPosDiff = Vector2.negativeInfinity;
        /// <summary>
        /// Seconds of Time.deltaTime that must build up before a held press starts moving the
        /// point. Time only builds up on frames where the drag ray hits a surface or an edge, so a
        /// short click selects without moving.
        /// </summary>
        private float _dragTriggerDelay = 0.1f;
        private float _dragTriggerTimer = 0.0f;
        /// <summary>
        /// Maps a node id to a container whose FromPos is the node's position when tracking last
        /// restarted. The drag fills in ToPos, and the whole dictionary is passed to the move
        /// record.
        /// </summary>
        private Dictionary<string, PositionChangeContainer> _nodeDragPosDict = new Dictionary<string, PositionChangeContainer>();
        /// <summary>
        /// Set to true as soon as DragControlPoint runs, and cleared when a drag ends, on deselect
        /// and when the gizmo commits a command.
        /// </summary>
        public static bool IsDraggingCPoint { get; private set; }

        #endregion

        #region === Marque Selection ===

        /// <summary>
        /// World-space corners of the marque: the point where the press hit the surface and the
        /// last point the drag hit.
        /// </summary>
        private Vector3 _marquePosition1;
        private Vector3 _marquePosition2;
        /// <summary>
        /// True from the start of a marque until it completes. The mouse handlers check it before
        /// the control-point drag; the touch handlers check it after.
        /// </summary>
        private bool _isDragging;

        #endregion

        #region === Input Mode ===

        /// <summary>
        /// Captured on Enter so that Exit unsubscribes the same handler set that Enter subscribed.
        /// </summary>
        private bool _usingMouseInput;

        #endregion

        #region === Gizmo ===

        /// <summary>
        /// Snapshot of _nodeDragPosDict taken on the first non-zero gizmo movement. Gizmo moves
        /// fill in its ToPos values, and the gizmo command listener records it.
        /// </summary>
        private Dictionary<string, PositionChangeContainer> _gizmoDragPosDict = new Dictionary<string, PositionChangeContainer>();

        #endregion

        public Transform2DShape(SketchStateType _nextState) : base(_nextState)
        {
            // Passed to Toggle2DTransformGizmo on both Enter and Exit.
            StateType = SketchStateType.Move2DPoint;
        }

        #region === FSM Lifecycle ===

        public override void Enter()
        {
            base.Enter();

            AdvanceModuleUIManager.ShowView("SketchView");
            SketchCameraManager.Instance.SwitchTo(SketchModuleCamType.SketchCamera);

            RefreshGraphTracking();

            // Make the polygon shapes of the current surface interactable
            if (DrawingManager.CurrentSketchSurface != null)
                DrawingManager.CurrentSketchSurface.SetPolygonShapesInteractableMode(true);

            SketchCPointInteractable.IsInDisplayingMode = true;

            /// Toggle gizmo
            SketchCameraManager.Instance.Toggle2DTransformGizmo(
                true, StateType,
                OnTargetMoved,
                OnTransformGizmoCommandChangedListener);

            // DeselectNodes also runs when OnDeSelectedPoints is raised elsewhere; Exit removes
            // this subscription.
            OnDeSelectedPoints += DeselectNodes;

            /// Determine input mode
            _usingMouseInput = PlatformDetectionHelper.UseMouseInput;

            if (_usingMouseInput)
            {
                // Mouse path: the left button's press, hold and release drive selection, dragging
                // and the marque; a right press runs the conditional deselect.
                IT_Gesture.onMouse1DownE += LeftMouseDownHandler;
                IT_Gesture.onMouse1E += LeftMouseHandler;
                IT_Gesture.onMouse1UpE += LeftMouseUpHandler;
                IT_Gesture.onMouse2DownE += RightMouseDownHandler;
            }
            else
            {
                // Touch path: a short tap reselects, and the start, position and end of a drag
                // drive the control-point drag or the marque.
                IT_Gesture.onShortTapE += TouchTapHandler;
                IT_Gesture.onDraggingStartE += TouchDownHandler;
                IT_Gesture.onTouchPosE += TouchDragHandler;
                IT_Gesture.onDraggingEndE += TouchUpHandler;
            }
        }

        public override void Exit()
        {
            base.Exit();

            // Removes gizmo targets, the tracked positions and the global selection before the
            // state is left.
            DeselectNodes();

            SketchCPointInteractable.IsInDisplayingMode = false;

            SketchCameraManager.Instance.Toggle2DTransformGizmo(
                false, StateType, OnTargetMoved,
                OnTransformGizmoCommandChangedListener);

            OnDeSelectedPoints -= DeselectNodes;

            if (_usingMouseInput)
            {
                IT_Gesture.onMouse1DownE -= LeftMouseDownHandler;
                IT_Gesture.onMouse1E -= LeftMouseHandler;
                IT_Gesture.onMouse1UpE -= LeftMouseUpHandler;
                IT_Gesture.onMouse2DownE -= RightMouseDownHandler;
            }
            else
            {
                IT_Gesture.onShortTapE -= TouchTapHandler;
                IT_Gesture.onDraggingStartE -= TouchDownHandler;
                IT_Gesture.onTouchPosE -= TouchDragHandler;
                IT_Gesture.onDraggingEndE -= TouchUpHandler;
            }
        }

        public override void ResetStateVariables()
        {
            DeselectNodes();
        }

        #endregion

        #region === Mouse Input Handlers ===

        private void RightMouseDownHandler(Vector2 pos)
        {
            if (UICanvasHelper.IsPointerOnUI("UI")) return;
            // Deselects only when the ray hits a drawing surface and no control point; see
            // DeselectAllNodes.
            DeselectAllNodes();
        }

        private void LeftMouseDownHandler(Vector2 pos)
        {
            if (UICanvasHelper.IsPointerOnUI("UI")) return;

            // Gizmo is handling input -> skip
            if (SketchCameraManager.TransformGizmo2D != null &&
                SketchCameraManager.TransformGizmo2D.NearAxis != Axis.None)
            {
                return;
            }

            // A control-point hit sets FocusObj and restarts tracking; a miss clears FocusObj, the
            // delay timer and both drag sentinels.
            SelectControlPoints();

            // If a point is in focus, the press becomes a control-point drag; otherwise the
            // selection is cleared and a marque starts at this press.
            if (FocusObj != null) return;

            DeselectNodes();
            RegisterMarqueStart();
        }

        private void LeftMouseHandler(Vector2 pos)
        {
            if (UICanvasHelper.IsPointerOnUI("UI")) return;

            // While a marque is active, holding the button moves its second corner; otherwise it
            // drags the point in focus. Only one of the two runs per event.
            if (_isDragging)
                RegisterMarqueDrag();
            else if (FocusObj && CurrentMovingCPoint != null)
                DragControlPoint();
        }

        private void LeftMouseUpHandler(Vector2 pos)
        {
            // Has no UI check, so a release over UI still completes a marque or ends a point drag.
            if (_isDragging)
                RegisterMarqueCompleted();
            else if (FocusObj)
                EndControlPointDrag();
        }

        #endregion

        #region === Touch Input Handlers ===

        private void TouchTapHandler(Vector2 pos)
        {
            if (UICanvasHelper.IsPointerOnUI("UI")) return;

            // Gizmo is moving -> skip
            if (SketchCameraManager.TransformGizmo2D.IsTransforming)
                return;

            // Touch is over gizmo -> skip
            if (SketchCameraManager.TransformGizmo2D.WouldClaimMouseDown())
                return;

            // Unlike the mouse path, a tap first runs the conditional deselect and then selects
            // whatever control point lies under the pointer.
            DeselectAllNodes();
            SelectControlPoints();
        }

        private void TouchDownHandler(DragInfo dragInfo)
        {
            if (SketchCameraManager.TransformGizmo2D.IsTransforming)
                return;

            if (SketchCameraManager.TransformGizmo2D.WouldClaimMouseDown())
                return;

            // Same sequence as a tap. A marque starts only when no control point was hit, and
            // there is no unconditional DeselectNodes as in the mouse path.
            DeselectAllNodes();
            SelectControlPoints();

            if (FocusObj == null)
                RegisterMarqueStart();
        }

        private void TouchDragHandler(Vector2 pos)
        {
            if (UICanvasHelper.IsPointerOnUI("UI")) return;

            if (SketchCameraManager.TransformGizmo2D.IsTransforming)
                return;

            // Touch checks the point drag before the marque, the reverse of the order in
            // LeftMouseHandler.
            if (FocusObj && CurrentMovingCPoint != null)
                DragControlPoint();
            else if (_isDragging)
                RegisterMarqueDrag();
        }

        private void TouchUpHandler(DragInfo dragInfo)
        {
            // Ends a point drag first if a point is in focus, and completes a marque only
            // otherwise.
            if (FocusObj)
                EndControlPointDrag();
            else if (_isDragging)
                RegisterMarqueCompleted();
        }

        #endregion

        #region === Marque Selection ===

        private void RegisterMarqueStart()
        {
            if (PhysicsHelper.RaycastDidHitAny(
                    SketchCameraManager.Instance.SketchCamera.ScreenPointToRay(Input.mousePosition),
                    new List<string> { "DrawingSurface" },
                    out RaycastHit hit))
            {
                // Both corners start at the hit point, so the rectangle begins with zero size.
                _marquePosition1 = hit.point;
                _marquePosition2 = hit.point;
            }

            // Set whether or not the ray hit; after a miss the corners keep their values from the
            // previous marque.
            _isDragging = true;
        }

        private void RegisterMarqueDrag()
        {
            if (!_isDragging) return;

            if (PhysicsHelper.RaycastDidHit(
                    SketchCameraManager.Instance.SketchCamera.ScreenPointToRay(Input.mousePosition),
                    "DrawingSurface",
                    out RaycastHit hit))
            {
                // A drag that leaves the surface keeps the second corner where the ray last hit.
                _marquePosition2 = hit.point;
            }
        }

        private void RegisterMarqueCompleted()
        {
            if (_isDragging)
            {
                // Corners are compared in surface-local space, where the surface plane is x/z, so
                // local z serves as the 2D y axis.
                Vector3 pos1Local = FocusedSurface.transform.InverseTransformPoint(_marquePosition1);
                Vector3 pos2Local = FocusedSurface.transform.InverseTransformPoint(_marquePosition2);

                // Example: local corners (1,0,4) and (3,0,2) give x from 1 to 3 and y from 2 to 4.
                // A point at local (2,0,3) is selected; one at (1,0,3) is not, because the bounds
                // are strict.
                float xMin = pos1Local.x < pos2Local.x ? pos1Local.x : pos2Local.x;
                float xMax = pos1Local.x > pos2Local.x ? pos1Local.x : pos2Local.x;
                float yMin = pos1Local.z < pos2Local.z ? pos1Local.z : pos2Local.z;
                float yMax = pos1Local.z > pos2Local.z ? pos1Local.z : pos2Local.z;

                int selectCount = 0;
                // Tests every node of the current constraint graph, and each one must be a
                // GraphSketchNode with a generated CPoint.
                foreach (var item in GraphNodeConstraintManager.Instance.CurrentConstraintGraph.NodePoints.Values)
                {
                    CPoint targetCPoint = (item as GraphSketchNode).GeneratedCPoint;

                    Vector3 cPointLocalPos = FocusedSurface.transform.InverseTransformPoint(targetCPoint.transform.position);
                    if (xMin < cPointLocalPos.x && cPointLocalPos.x < xMax &&
                        yMin < cPointLocalPos.z && cPointLocalPos.z < yMax)
                    {
                        (targetCPoint.LocalInteractable as SketchCPointInteractable).OnMarqueSelect();
                        SketchCameraManager.TransformGizmo2D.ClearAndAddTarget(targetCPoint.transform);
                        selectCount++;
                    }
                }

                Debug.Log("iOS Test: Selected Count: " + selectCount);

                // Tracking is rebuilt from the new selection. More than one point reports
                // ShapeSelected, exactly one reports PointSelected, and zero raises no event.
                if (selectCount > 0)
                {
                    RestartNodesDragPositionTracking();
                    OnUserActionChanged?.Invoke(selectCount > 1 ?
                        SketchUserActionType.ShapeSelected : SketchUserActionType.PointSelected);
                }
            }

            // Cleared even when no marque was active.
            _isDragging = false;
        }

        #endregion

        #region === Control Point Selection & Drag ===

        private void SelectControlPoints()
        {
            // Control points are found on the 3DScene layer and told apart from other objects by
            // the ControlPoint tag.
            LayerMask cPointLayer = LayerMask.GetMask("3DScene");

            if (Physics.Raycast(
                    SketchCameraManager.Instance.SketchCamera.ScreenPointToRay(Input.mousePosition),
                    out var hit,
                    Mathf.Infinity,
                    cPointLayer))
            {
                if (hit.collider.gameObject.CompareTag("ControlPoint"))
                {
                    Debug.Log("iOS Test: Tapped On Control Point");

                    var cPointInteractable = hit.collider.gameObject.GetComponent<SketchCPointInteractable>();
                    // A hit counts only if the object has SketchCPointInteractable and
                    // context-wheel interaction is allowed; otherwise the method falls through to
                    // the reset below.
                    if (cPointInteractable != null && GenericContextWheelInteractable.AllowInteractable)
                    {
                        FocusObj = hit.collider.gameObject;
                        CurrentMovingCPoint = FocusObj.GetComponent<CPoint>();

                        // Gizmo targets are cleared before this point is added, so the gizmo holds
                        // only this point.
                        SketchCameraManager.TransformGizmo2D.ClearTargets();

                        // Start of the drag offset, in the node's 2D coordinates, the same space
                        // as the x/z values DragControlPoint takes from the snapped hit.
                        _startDragPos = CurrentMovingCPoint.RefNodeData.ToVec2;

                        // True when the selection holds more than one control point, and that case
                        // is reported as a shape selection.
                        bool restricted = RestartNodesDragPositionTracking();
                        SketchCameraManager.TransformGizmo2D.AddTarget(FocusObj.transform);

                        OnUserActionChanged?.Invoke(restricted ?
                            SketchUserActionType.ShapeSelected : SketchUserActionType.PointSelected);

                        Vector3 localPos = DrawingManager.CurrentSketchSurface.transform.InverseTransformPoint(FocusObj.transform.position);
                        // Publishes the node id and its 2D node coordinates.
                        OnSet2DCoordinates?.Invoke(
                            CurrentMovingCPoint.RefNodeData.UniqueID,
                            CurrentMovingCPoint.RefNodeData.ToVec2.x,
                            CurrentMovingCPoint.RefNodeData.ToVec2.y);
                        return;
                    }
                }
            }

            // Reached on any miss. Clears the focus, the delay timer and both sentinels so that no
            // stale drag can be recorded.
            FocusObj = null;
            CurrentMovingCPoint = null;
            _dragTriggerTimer = 0.0f;
            _startDragPos = Vector2.negativeInfinity;
            _endDragPos = Vector2.negativeInfinity;
        }

        private void DragControlPoint()
        {
            // Don't drag CPoint while gizmo is active
            if (SketchCameraManager.TransformGizmo2D.IsTransforming)
                return;

            Ray ray = SketchCameraManager.Instance.SketchCamera.ScreenPointToRay(Input.mousePosition);
            // Set before the delay check, so the flag alone does not mean a point moved;
            // EndControlPointDrag also requires _endDragPos to be set.
            IsDraggingCPoint = true;

            if (PhysicsHelper.RaycastDidHitAny(
                    ray,
                    new List<string> { "DrawingSurface", "Edge" },
                    out RaycastHit hit))
            {
                if (hit.collider.gameObject.CompareTag("DrawingSurface") ||
                    hit.collider.gameObject.CompareTag("Edge"))
                {
                    // Until the accumulated delay is exceeded, frames only add to the timer; the
                    // point moves from the first qualifying frame after that.
                    if (_dragTriggerTimer > _dragTriggerDelay)
                    {
                        // Snap to grid
                        var (snappedPoint, _) = SnapToGrid(hit.point);
                        Vector3 surfaceLocalPos = DrawingManager.CurrentSketchSurface.transform.InverseTransformPoint(snappedPoint);

                        if (CurrentMovingCPoint != null)
                        {
                            // Snapped hit in surface-local x/z, the same space as
                            // RefNodeData.ToVec2.
                            _endDragPos = new Vector2(surfaceLocalPos.x, surfaceLocalPos.z);
                            // The offset is measured from the press position, not from the
                            // previous frame, so recomputing it every frame does not add up.
                            _dragPosDiff = _endDragPos - _startDragPos;

                            if (_nodeDragPosDict.Count > 0)
                            {
                                var newPositionsDict = new Dictionary<string, Vector2>();

                                foreach (var item in _nodeDragPosDict)
                                {
                                    // Example: a start of (1,1) and an end of (1.5,2) give an
                                    // offset of (0.5,1), so a tracked node with FromPos (3,0) is
                                    // asked to move to (3.5,1).
                                    Vector2 movedPos = new Vector2(item.Value.FromPos.x, item.Value.FromPos.y) + _dragPosDiff;
                                    item.Value.SetToPos(movedPos.x, movedPos.y);
                                    newPositionsDict.Add(item.Key, movedPos);
                                }

                                // All tracked nodes go to the constraint manager as one batch
                                // request.
                                if (GraphNodeConstraintManager.Instance.TryMoveNodes(newPositionsDict) == SketchNodeMoveStatusType.Success)
                                    IsDraggingCPoint = true;

                                // Coordinates are published only when exactly one node is tracked.
                                if (_nodeDragPosDict.Count == 1)
                                {
                                    Vector2 updatedPos = CurrentMovingCPoint.RefNodeData.ToVec2;
                                    OnSet2DCoordinates?.Invoke(
                                        CurrentMovingCPoint.RefNodeData.UniqueID,
                                        updatedPos.x, updatedPos.y);
                                }
                            }
                            else
                            {
                                // With no tracked nodes, only the focused node is moved, straight
                                // to the snapped position.
                                if (GraphNodeConstraintManager.Instance.TryMoveNode(
                                        CurrentMovingCPoint.RefNodeData.UniqueID, _endDragPos) == SketchNodeMoveStatusType.Success)
                                {
                                    Vector2 updatedPos = CurrentMovingCPoint.RefNodeData.ToVec2;
                                    OnSet2DCoordinates?.Invoke(
                                        CurrentMovingCPoint.RefNodeData.UniqueID,
                                        updatedPos.x, updatedPos.y);

                                    IsDraggingCPoint = true;
                                }
                            }
                        }

                        // Refreshes visible edges for every tracked node, or for only the focused
                        // one when nothing is tracked.
                        FocusedSurface.UpdateVisibleEdges(
                            _nodeDragPosDict.Count > 0
                                ? _nodeDragPosDict.Keys.ToList()
                                : new List<string> { CurrentMovingCPoint.UniqueNodeId });
                    }
                    else
                    {
                        _dragTriggerTimer += Time.deltaTime;
                    }
                }
            }
        }

        private void EndControlPointDrag()
        {
            // While the gizmo is transforming, nothing is recorded here; moves the gizmo makes are
            // recorded by its command listener.
            if (SketchCameraManager.TransformGizmo2D.IsTransforming)
            {
                // Gizmo transform handles move commit
            }
            else
            {
                if (IsDraggingCPoint)
                {
                    // Both sentinels are set only if the drag got past the delay and hit a surface
                    // or edge at least once, so a plain click records nothing.
                    if (!float.IsNegativeInfinity(_startDragPos.x) && !float.IsNegativeInfinity(_endDragPos.x))
                    {
                        // The record receives containers whose FromPos was set when tracking
                        // started and whose ToPos was set during the drag.
                        SketchRecordsManager.Instance.RecordAction_MoveNodes(
                            DrawingManager.CurrentSketchSurface.SurfaceData.UniqueId,
                            _nodeDragPosDict);

                        _startDragPos = Vector2.negativeInfinity;
                        _endDragPos = Vector2.negativeInfinity;

                        var constraintGraph = DrawingManager.CurrentSketchSurface.SurfaceData.SurfaceConstraintGraph;
                        // Moved nodes are marked, and the cached line segments of the painted
                        // edges are rebuilt from the new positions.
                        constraintGraph.MarkNodesMoved(_nodeDragPosDict.Keys);

                        GraphNodeHelper.RefreshCachedLineSegmentsForMovedNodes(
                            constraintGraph,
                            FocusedSurface.PaintedEdges,
                            FocusedSurface.PaintedCPoints);

                        // Tracking restarts from the positions the drag left behind, with new
                        // containers, so a following gizmo move cannot change the recorded ones.
                        RestartNodesDragPositionTracking();
                    }
                }

                // The polygon mesh is rebuilt on every release that the gizmo is not handling,
                // whether or not a point moved.
                SketchOnSurface.RebuildPolyMeshOnCurrentSurface();
            }

            // Drag state is cleared on both release paths, gizmo or not.
            SketchOnSurface.LastClickedCPoint = null;

            CurrentMovingCPoint = null;
            _dragTriggerTimer = 0f;

            FocusObj = null;

            IsDraggingCPoint = false;
        }

        /// <summary>
        /// Deselects only when the ray hits a drawing surface and no control point; a click that
        /// hits neither leaves the selection unchanged.
        /// </summary>
        private void DeselectAllNodes()
        {
            {
                // raycast to see if a control point is hit, deselection is not triggered
                if (PhysicsHelper.RaycastDidHitAny(
                    SketchCameraManager.Instance.SketchCamera.ScreenPointToRay(Input.mousePosition),
                    new List<string>() { "ControlPoint" },
                    out RaycastHit raycastHit_3D))
                {
                    return;
                }

                // raycast to see if a drawing surface is hit, if so, deselect selected nodes
                if (PhysicsHelper.RaycastDidHitAny(
                        SketchCameraManager.Instance.SketchCamera.ScreenPointToRay(Input.mousePosition),
                        new List<string>() { "DrawingSurface" },
                        out RaycastHit raycastHit_Surface))
                {
                    if (raycastHit_Surface.collider.gameObject.CompareTag("DrawingSurface"))
                    {
                        DeselectNodes();
                    }
                }
            }
        }

        #endregion

        #region === Update & Keyboard ===

        public override void Update()
        {
            base.Update();

            // ESC deselect
            if (!PopupGenerator.IsPopupDisplaying && (Input.GetKeyDown(KeyCode.Escape) || Input.touchCount == 3))
            {
                // Escape, or three touches at once, clears the selection unless a popup is
                // showing.
                DeselectNodes();
            }
            else if (SketchCameraManager.TransformGizmo2D.IsTransforming)
            {
                // While the gizmo is transforming, the marque frame is not drawn.
                return;
            }

            // The marque frame is redrawn every frame while a marque is active.
            if (_isDragging)
                HandleDragging();
        }

        private void DeselectNodes()
        {
            // With a point in focus, only its transform leaves the gizmo; otherwise all gizmo
            // targets are cleared.
            if (FocusObj)
                SketchCameraManager.TransformGizmo2D.RemoveTarget(FocusObj.transform);
            else
                SketchCameraManager.TransformGizmo2D.ClearTargets();

            // Only the point-drag tracking is cleared; _gizmoDragPosDict is cleared by the next
            // RestartNodesDragPositionTracking.
            _nodeDragPosDict.Clear();

            SketchOnSurface.LastClickedCPoint = null;
            CurrentMovingCPoint = null;
            FocusObj = null;

            // Clears the global selection and tells listeners that nothing is selected.
            SketchInteractableElement.SetSelectedObjects(null);
            OnUserActionChanged?.Invoke(SketchUserActionType.None);

            IsDraggingCPoint = false;
        }

        #endregion

        #region === CPoint Restart Drag Tracking ===

        /// <summary>
        /// Rebuilds both tracking dictionaries from the current interactable selection, keying the
        /// parent CPoint of each selected control point by its node id. Returns false when nothing
        /// is selected and true when more than one control point is selected.
        /// </summary>
        private bool RestartNodesDragPositionTracking()
        {
            var targetCPoints = new List<CPoint>();

            // Clearing the gizmo snapshot makes the next gizmo move take a fresh copy.
            _gizmoDragPosDict.Clear();
            _nodeDragPosDict.Clear();

            if (!SketchInteractableSelection.Instance.HasSelection)
                return false;

            var selectedCPoints = SketchInteractableSelection.Instance.AllOfType<SketchCPointInteractable>();
            bool boolHasRestictedNodes = selectedCPoints.Count > 1;

            targetCPoints.AddRange(selectedCPoints.Select(x => x.parentCPoint));

            if (targetCPoints.Count <= 0)
                return boolHasRestictedNodes;

            foreach (var item in targetCPoints)
            {
                // FromPos is the node's current 2D position. Dictionary.Add throws if two selected
                // interactables share a node id.
                _nodeDragPosDict.Add(item.UniqueNodeId, new PositionChangeContainer
                {
                    FromPos = item.RefNodeData.ToSerializableVec2
                });
            }

            return boolHasRestictedNodes;
        }

        #endregion

        #region === Marque Visual ===

        private void HandleDragging()
        {
            DrawLineDimensions();
        }

        /// <summary>
        /// Draws the marque as four lines on the surface. The two missing corners are built in
        /// surface-local space at y 0 and converted back to world space; local corners (1,0,4) and
        /// (3,0,2) give (1,0,2) and (3,0,4).
        /// </summary>
        private void DrawLineDimensions()
        {
            Vector3 movingPos1 = _marquePosition1;
            Vector3 movingPos2 = _marquePosition2;

            Vector3 pos1Local = FocusedSurface.transform.InverseTransformPoint(movingPos1);
            Vector3 pos2Local = FocusedSurface.transform.InverseTransformPoint(movingPos2);

            Vector3 pos3Local = new Vector3(pos1Local.x, 0f, pos2Local.z);
            Vector3 pos4Local = new Vector3(pos2Local.x, 0f, pos1Local.z);

            Vector3 pos3 = FocusedSurface.transform.TransformPoint(pos3Local);
            Vector3 pos4 = FocusedSurface.transform.TransformPoint(pos4Local);

            GraphDimensionManager.Instance.DrawLineByPosition_Frame(movingPos1, pos3);
            GraphDimensionManager.Instance.DrawLineByPosition_Frame(pos3, movingPos2);
            GraphDimensionManager.Instance.DrawLineByPosition_Frame(movingPos2, pos4);
            GraphDimensionManager.Instance.DrawLineByPosition_Frame(pos4, movingPos1);
        }

        #endregion

        #region === Gizmo Listeners ===

        /// <summary>
        /// Gizmo callback carrying the world-space movement of this step; a zero movement is
        /// ignored.
        /// </summary>
        private void OnTargetMoved(string id, Vector3 movementAmount)
        {
            if (movementAmount.magnitude > 0f)
            {
                // The first non-zero movement copies the dictionary before the nodes are moved
                // by that same movement.
                if (_gizmoDragPosDict.Count == 0)
                {
                    _gizmoDragPosDict = new Dictionary<string, PositionChangeContainer>(_nodeDragPosDict);
                }
                // Stays empty when nothing was tracked; the gizmo then moves no nodes, and the
                // next call copies the tracking dictionary again.
                if (_gizmoDragPosDict.Count > 0)
                {
                    // World movement is converted to surface-local space and reduced to x/z.
                    Vector3 localMoveAmount = DrawingManager.CurrentSketchSurface.transform.InverseTransformVector(movementAmount);
                    Vector2 deltaAmt = new Vector2(localMoveAmount.x, localMoveAmount.z);

                    var newPositionsDict = new Dictionary<string, Vector2>();
                    foreach (var item in _gizmoDragPosDict)
                    {
                        var curNode = GraphNodeConstraintManager.Instance.TryGetNode(item.Key, DrawingManager.CurrentSketchSurface.SurfaceData.UniqueId) as GraphSketchNode;
                        // Each step adds to the node's current position, not its FromPos, so gizmo
                        // steps add up. Example: a local step of (0.2,0,-0.1) moves a node at
                        // (1,1) to (1.2,0.9).
                        Vector2 movedPos = curNode.ToVec2 + deltaAmt;
                        newPositionsDict.Add(item.Key, movedPos);

                        // Overwritten on each step, so ToPos ends up holding the last requested
                        // position.
                        _gizmoDragPosDict[item.Key].ToPos = new SerializableVector2(movedPos.x, movedPos.y);
                    }

                    if (GraphNodeConstraintManager.Instance.TryMoveNodes(newPositionsDict) == SketchNodeMoveStatusType.Success)
                        IsDraggingCPoint = true;

                    // The coordinates shown are the first tracked node's CPoint position as
                    // SketchCamera-local x/y, not the node coordinates published by the point
                    // drag.
                    string referenceKey = _gizmoDragPosDict.FirstOrDefault().Key;
                    var referenceValue = _gizmoDragPosDict[referenceKey];
                    var refernceNode = GraphNodeConstraintManager.Instance.TryGetNode(referenceKey, DrawingManager.CurrentSketchSurface.SurfaceData.UniqueId) as GraphSketchNode;

                    Vector3 cPointLocalPos = SketchCameraManager.Instance.SketchCamera.transform.InverseTransformPoint(refernceNode.GeneratedCPoint.transform.position);

                    OnSet2DCoordinates?.Invoke(referenceKey, cPointLocalPos.x, cPointLocalPos.y);
                    FocusedSurface.UpdateVisibleEdges(_gizmoDragPosDict.Keys.ToList());
                }
            }
        }

        /// <summary>
        /// Runs when the gizmo hands over its command. Only a CommandGroup is examined, and the
        /// drag flag is cleared in every case.
        /// </summary>
        private void OnTransformGizmoCommandChangedListener(ICommand transformGizmoDataChange)
        {
            IsDraggingCPoint = false;

            if (transformGizmoDataChange is CommandGroup)
            {
                var cmdGroup = transformGizmoDataChange as CommandGroup;
                foreach (var cmd in cmdGroup.commands)
                {
                    var transformCommand = cmd as TransformCommand;
                    if (transformCommand != null && transformCommand.TargetTransform.GetComponent<CPoint>() != null)
                    {
                        // A move is committed only for CPoint transforms that moved more than
                        // 0.001 world units.
                        Vector3 posDiff = transformCommand.OldValues.position - transformCommand.NewValues.position;
                        float epsilon = 0.001f;

                        if (posDiff.magnitude > epsilon)
                        {
                            // Records the gizmo snapshot, whose ToPos values hold the last
                            // positions set by OnTargetMoved.
                            SketchRecordsManager.Instance.RecordAction_MoveNodes(
                                DrawingManager.CurrentSketchSurface.SurfaceData.UniqueId,
                                _gizmoDragPosDict);

                            var constraintGraph = DrawingManager.CurrentSketchSurface.SurfaceData.SurfaceConstraintGraph;
                            constraintGraph.MarkNodesMoved(_gizmoDragPosDict.Keys);

                            GraphNodeHelper.RefreshCachedLineSegmentsForMovedNodes(
                                constraintGraph,
                                DrawingManager.CurrentSketchSurface.PaintedEdges,
                                DrawingManager.CurrentSketchSurface.PaintedCPoints);

                            SketchOnSurface.RebuildPolyMeshOnCurrentSurface();
                            // Restarting tracking clears the gizmo snapshot and takes new FromPos
                            // values for the next move.
                            RestartNodesDragPositionTracking();
                        }
                    }
                }
            }
        }

        #endregion
    }
}

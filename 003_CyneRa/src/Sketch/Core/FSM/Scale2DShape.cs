/*
 * Lets the user pick control points on a 2D sketch surface, by clicking one or dragging a marquee
 * rectangle, and then move or scale them. Enter subscribes mouse or touch handlers, gizmo
 * callbacks and bounding-box size requests, and Exit removes them again and clears the selection.
 * Each selection change restarts tracking: _nodeDragPosDict gets a container with the current
 * FromPos of every selected node. Cursor drags and gizmo drags then fill in ToPos, push the new
 * positions through GraphNodeConstraintManager, and record the containers with
 * SketchRecordsManager when the move ends. Each frame, Update draws either the marquee rectangle
 * or a bounding box symmetric around the selection centroid, with a ruler.
 */
using System.Collections.Generic;
using System.Linq;
using CommandUndoRedo;
using DataModel;
using RuntimeGizmos;
using Sketch.Components;
using Sketch.Components.UI;
using Sketch.Helper;
using Sketch.UI.ContextWheel;
using Sketch.UI.Core;
using UnityEngine;

namespace Sketch.Core.FSM
{
    /// <summary>
    /// The behaviour lives in the Enter, Update, Exit and ResetStateVariables overrides, plus the
    /// input and gizmo callbacks that Enter subscribes.
    /// </summary>
    public class Scale2DShape : SketchDrawingState_2DBaseState
    {
        /// <summary>
        /// Lower and upper bounds used by Get2DScaleSnapStep. A configured step of 0.05 becomes
        /// 0.1, and a step of 0.5 becomes 0.25.
        /// </summary>
        private const float Min2DScaleSnapStep = 0.1f;
        private const float Max2DScaleSnapStep = 0.25f;
        /// <summary>
        /// Smallest full width or height that a drag can ask for before snapping is applied.
        /// </summary>
        private const float MinScaleDimension = 0.1f;
        /// <summary>
        /// Equals 0.05. It is the lower clamp for target half-extents in the center-handle path and
        /// in ComputeAxisScale.
        /// </summary>
        private const float MinScaleHalfExtent = MinScaleDimension * 0.5f;

        public override string TutorialKey
        {
            get { return "2DTool_Scale"; }
        }

        /// <summary>
        /// Static, so it can be read without an instance. It is set while a cursor or gizmo move is
        /// applied, and cleared by EndControlPointDrag, DeselectNodes and gizmo release.
        /// EndControlPointDrag records an action only while it is true.
        /// </summary>
        public static bool IsDraggingCPoint { get; private set; }


        #region Values

        /// <summary>
        /// Keyed by node id. FromPos is captured when the selection changes, and ToPos is written
        /// during cursor drags and, through the shared containers, during gizmo drags. Cursor drags
        /// add the drag delta to every FromPos.
        /// </summary>
        private Dictionary<string, PositionChangeContainer> _nodeDragPosDict = new();
        /// <summary>
        /// Rebuilt on every gizmo callback as a copy of _nodeDragPosDict. Its values are the same
        /// container objects, because they are classes (their ToPos is assigned through dictionary
        /// entries). Writes made through this copy therefore also show in _nodeDragPosDict.
        /// </summary>
        private Dictionary<string, PositionChangeContainer> _gizmoDragPosDict = new();

        /// <summary>
        /// Marquee corners in world space. Both start at the surface hit point on press, and only
        /// the second one follows the cursor.
        /// </summary>
        private Vector3 _marquePosition1;
        private Vector3 _marquePosition2;

        /// <summary>
        /// True between marquee start and completion. While true, Update draws the marquee instead
        /// of the bounding box, and left-drag events update the marquee instead of moving a point.
        /// </summary>
        private bool _isDragging;
        /// <summary>
        /// Cached in Enter so that Exit removes exactly the handler set that Enter added.
        /// </summary>
        private bool _usingMouseInput;

        // Captured at the start of a group scale drag.
        private bool _isInScaleDrag;
        /// <summary>
        /// Mean of the snapshot positions, in surface-local 2D coordinates. It is the fixed anchor
        /// about which every frame of a group scale is computed.
        /// </summary>
        private Vector2 _scaleStartCentroid2D;
        /// <summary>
        /// Zero when all selected points share one x value. ComputeAxisScale then returns 1, so
        /// horizontal handles leave the group unchanged.
        /// </summary>
        private float _scaleStartSymHalfWidth; // max horizontal half-extent of selection from centroid
        private float _scaleStartSymHalfHeight; // max vertical   half-extent of selection from centroid
        /// <summary>
        /// Start positions by node id. Each scale frame recomputes positions from this snapshot
        /// rather than from current positions, so rounding and constraint adjustments do not
        /// compound over the drag.
        /// </summary>
        private readonly Dictionary<string, Vector2> _scaleStartPositions = new();
        /// <summary>
        /// Sum of the world-space movement of the center handle since the drag started. It is
        /// cleared on capture and on release.
        /// </summary>
        private Vector3 _cumulativeScaleMovementWorld;

        // Amplifies the cumulative gizmo movement used by center-handle
        // (RuntimeGizmos.Axis.Any) scale drags.
        private const float GizmoDragSensitivity = 1.5f;

        // Frame of the last applied scale, so the scale is applied at most once per frame.
        private int _lastAppliedScaleFrame = -1;

        /// <summary>
        /// NaN makes the first Mathf.Approximately comparison fail, so the first computed scale of
        /// a drag is always applied.
        /// </summary>
        private Vector2 _lastAppliedScale = new(float.NaN, float.NaN);

        // Offset between the initially grabbed cursor point and the symmetric
        // centroid half-extent, computed once at drag start. Without this, the
        // first mouse delta collapses to 0 once clamped to MinScaleHalfExtent,
        // so the bounding box jumps and then freezes until the cursor moves
        // farther than the grab offset.
        private float _scaleGrabOffsetX;
        /// <summary>
        /// Example: centroid x is 0, the start half width is 1, and the handle is grabbed at x 1.3,
        /// giving an offset of 0.3. Moving the cursor to x 1.8 then gives a half extent of 1.5,
        /// which is a scale of 1.5 instead of a jump at the first frame.
        /// </summary>
        private float _scaleGrabOffsetY;

        /// <summary>
        /// Negative infinity marks "not set". EndControlPointDrag checks only the x component to
        /// decide whether a drag produced positions.
        /// </summary>
        private Vector2 _startDragPos = Vector2.negativeInfinity;
        private Vector2 _endDragPos = Vector2.negativeInfinity;
        /// <summary>
        /// End minus start in surface-local coordinates. Cursor drags add it to each tracked
        /// FromPos.
        /// </summary>
        private Vector2 _dragPosDiff = Vector2.negativeInfinity;

        /// <summary>
        /// Accumulates Time.deltaTime while a point is held. Movement starts only once it exceeds
        /// DragTriggerDelay, so short clicks do not move points. EndControlPointDrag resets it.
        /// </summary>
        private float _dragTriggerTimer;

        /// <summary>
        /// Seconds. At 60 fps this is about six or seven frames of holding before a point follows
        /// the cursor.
        /// </summary>
        private const float DragTriggerDelay = 0.1f;

        #endregion


        /// <summary>
        /// The next state goes to the base class, and StateType is fixed so the gizmo toggle calls
        /// in Enter and Exit pass this state's type.
        /// </summary>
        public Scale2DShape(SketchStateType _nextState) : base(_nextState)
        {
            StateType = SketchStateType.Scale2DShape;
        }

        public override void Enter()
        {
            base.Enter();

            SketchCameraManager.Instance.SwitchTo(SketchModuleCamType.SketchCamera);

            RefreshGraphTracking();

            SketchCPointInteractable.IsInDisplayingMode = true;

            // The gizmo is enabled with OnTargetScaled as its movement callback, and with the
            // command listener that records finished gizmo moves to history.
            SketchCameraManager.Instance.Toggle2DTransformGizmo(true, StateType, OnTargetScaled,
                OnTransformGizmoCommandChangedListener);

            OnDeSelectedPoints += DeselectNodes;

            // Removing before adding keeps at most one subscription of this handler, even if Enter
            // runs again before Exit.
            TransformGizmo2D.OnTransformingChanged -= OnGizmoTransformingChanged;
            TransformGizmo2D.OnTransformingChanged += OnGizmoTransformingChanged;

            OnRequestSet2DBoundingBoxSize -= HandleRequestSetBoundingBoxSize;
            OnRequestSet2DBoundingBoxSize += HandleRequestSetBoundingBoxSize;

            // Only one input path is wired. Mouse buttons drive point picking and the marquee on
            // desktop, while drag events drive only the marquee on touch.
            _usingMouseInput = PlatformDetectionHelper.UseMouseInput;
            if (_usingMouseInput)
            {
                IT_Gesture.onMouse1DownE += LeftMouseDownHandler;
                IT_Gesture.onMouse1E += LeftMouseHandler;
                IT_Gesture.onMouse1UpE += LeftMouseUpHandler;

                IT_Gesture.onMouse2DownE += RightMouseDownHandler;
            }
            else
            {
                IT_Gesture.onDraggingStartE += TouchDownHandler;
                IT_Gesture.onTouchPosE += TouchDragHandler;
                IT_Gesture.onDraggingEndE += TouchUpHandler;
            }

            PlayFirstTimeTutorialVideo("");
        }

        public override void Exit()
        {
            base.Exit();

            // Clears gizmo targets, drag tracking and the selection before the listeners are
            // removed, so no callback runs against a cleared state.
            DeselectNodes();

            if (SketchDrawingResourceManager.Sketch2DRuler != null)
            {
                SketchDrawingResourceManager.Sketch2DRuler.Hide();
            }

            SketchCPointInteractable.IsInDisplayingMode = false;

            SketchCameraManager.Instance.Toggle2DTransformGizmo(false, StateType, OnTargetScaled,
                OnTransformGizmoCommandChangedListener);

            OnDeSelectedPoints -= DeselectNodes;

            TransformGizmo2D.OnTransformingChanged -= OnGizmoTransformingChanged;

            OnRequestSet2DBoundingBoxSize -= HandleRequestSetBoundingBoxSize;
            // Broadcasting a zero size tells listeners there is no bounding box once the state is
            // left.
            OnSet2DBoundingBoxSize?.Invoke(0f, 0f);

            // Uses the flag cached in Enter, so the same handlers are removed that were added.
            if (_usingMouseInput)
            {
                IT_Gesture.onMouse1DownE -= LeftMouseDownHandler;
                IT_Gesture.onMouse1E -= LeftMouseHandler;
                IT_Gesture.onMouse1UpE -= LeftMouseUpHandler;

                IT_Gesture.onMouse2DownE -= RightMouseDownHandler;
            }
            else
            {
                IT_Gesture.onDraggingStartE -= TouchDownHandler;
                IT_Gesture.onTouchPosE -= TouchDragHandler;
                IT_Gesture.onDraggingEndE -= TouchUpHandler;
            }
        }

        /// <summary>
        /// Resetting this state only means dropping the current selection and the per-drag
        /// references.
        /// </summary>
        public override void ResetStateVariables()
        {
            DeselectNodes();
        }

        #region Controls

        /// <summary>
        /// Right-click outside UI clears the selection, but only when DeselectAllNodes finds the
        /// drawing surface under the cursor.
        /// </summary>
        private void RightMouseDownHandler(Vector2 pos)
        {
            if (CyneRa.Common.UICanvasHelper.IsPointerOnUI("UI")) return;
            DeselectAllNodes();
        }

        /// <summary>
        /// The order matters. UI hits are ignored, hovering a gizmo handle leaves the press to the
        /// gizmo, and a control point under the cursor starts a point drag. Only otherwise is the
        /// selection cleared and a marquee started.
        /// </summary>
        private void LeftMouseDownHandler(Vector2 pos)
        {
            if (CyneRa.Common.UICanvasHelper.IsPointerOnUI("UI")) return;

            // NearAxis is not None while a gizmo handle is hovered. Returning here keeps a marquee
            // from starting under a gizmo drag.
            if (SketchCameraManager.TransformGizmo2D != null &&
                SketchCameraManager.TransformGizmo2D.NearAxis != Axis.None) return;

            if (TrySelectControlPointUnderCursor()) return;

            DeselectNodes();
            RegisterMarqueStart();
        }

        /// <summary>
        /// While the button is held, an active marquee takes precedence. A point drag happens only
        /// when TrySelectControlPointUnderCursor set both FocusObj and CurrentMovingCPoint.
        /// </summary>
        private void LeftMouseHandler(Vector2 pos)
        {
            if (CyneRa.Common.UICanvasHelper.IsPointerOnUI("UI")) return;
            if (_isDragging) RegisterMarqueDrag();
            else if (FocusObj && CurrentMovingCPoint != null) DragControlPoint();
        }

        /// <summary>
        /// No UI check here, so a release over UI still completes the marquee or ends the point
        /// drag.
        /// </summary>
        private void LeftMouseUpHandler(Vector2 pos)
        {
            if (_isDragging) RegisterMarqueCompleted();
            else if (FocusObj) EndControlPointDrag();
        }

        /// <summary>
        /// Touch start never picks a single point. It clears the selection through DeselectAllNodes
        /// and starts a marquee, unless the gizmo is busy or a handle is hovered.
        /// </summary>
        private void TouchDownHandler(DragInfo dragInfo)
        {
            if (SketchCameraManager.TransformGizmo2D.IsTransforming) return;
            if (SketchCameraManager.TransformGizmo2D != null &&
                SketchCameraManager.TransformGizmo2D.NearAxis != Axis.None) return;
            DeselectAllNodes();
            RegisterMarqueStart();
        }

        /// <summary>
        /// Only the marquee's second corner moves. The corner stays unchanged while the touch is
        /// over UI.
        /// </summary>
        void TouchDragHandler(Vector2 pos)
        {
            if (CyneRa.Common.UICanvasHelper.IsPointerOnUI("UI")) return;

            RegisterMarqueDrag();
        }

        /// <summary>
        /// Ends the marquee only if one is active, so drag-end events from gizmo use are ignored.
        /// </summary>
        void TouchUpHandler(DragInfo dragInfo)
        {
            if (_isDragging)
                RegisterMarqueCompleted();
        }

        /// <summary>
        /// A control point under the cursor keeps the selection, even if the drawing surface is
        /// also hit. Otherwise the selection is cleared only when the hit object is tagged
        /// DrawingSurface.
        /// </summary>
        private void DeselectAllNodes()
        {
            Ray ray = SketchCameraManager.Instance.SketchCamera.ScreenPointToRay(Input.mousePosition);

            RaycastHit hit;

            if (PhysicsHelper.RaycastDidHitAny(ray, new List<string>() { "ControlPoint" }, out hit))
            {
                return;
            }
            else if (PhysicsHelper.RaycastDidHitAny(ray, new List<string>() { "DrawingSurface" }, out hit))
            {
                if (hit.collider.gameObject.CompareTag("DrawingSurface"))
                    DeselectNodes();
            }
        }

        /// <summary>
        /// Raycasts against the 3DScene layer only, so the nearest hit on that layer must itself be
        /// a control point. Returns true when the press was taken by a point, which makes
        /// LeftMouseDownHandler skip the marquee.
        /// </summary>
        private bool TrySelectControlPointUnderCursor()
        {
            int sketchLayer = LayerMask.GetMask("3DScene");

            Ray ray = SketchCameraManager.Instance.SketchCamera.ScreenPointToRay(Input.mousePosition);

            if (!Physics.Raycast(ray, out RaycastHit hit, Mathf.Infinity, sketchLayer))
                return false;

            if (!hit.collider.gameObject.CompareTag("ControlPoint"))
                return false;

            SketchCPointInteractable interactable = hit.collider.gameObject.GetComponent<SketchCPointInteractable>();
            // The context wheel's AllowInteractable flag can veto picking, and the press then
            // falls through to a marquee.
            if (interactable == null || Custom.ContextWheel.GenericContextWheelInteractable.AllowInteractable == false)
                return false;

            FocusObj = hit.collider.gameObject;
            CurrentMovingCPoint = FocusObj.GetComponent<CPoint>();
            // Targets are cleared before the selection changes. AddAllSelectedAsGizmoTargets below
            // rebuilds them from the final selection.
            SketchCameraManager.TransformGizmo2D.ClearTargets(true);

            // The drag delta in DragControlPoint is measured from this surface-local node
            // position, not from the first cursor hit.
            _startDragPos = CurrentMovingCPoint.RefNodeData.ToVec2;

            // Keep an existing selection that already contains the clicked point.
            if (!SketchInteractableSelection.Instance.HasObject(interactable))
            {
                SketchInteractableElement.SetSelectedObjects(
                    new List<SketchInteractableElement>() { interactable }, false);
            }

            // Tracking must restart after the selection is settled, so that _nodeDragPosDict holds
            // exactly the selected nodes with their present positions as FromPos.
            bool hasMultipleSelections = RestartNodesDragPositionTracking();
            AddAllSelectedAsGizmoTargets();

            OnUserActionChanged?.Invoke(
                hasMultipleSelections
                    ? SketchUserActionType.TwoNodesSelected
                    : SketchUserActionType.OneNodeSelected);

            // Shows the clicked point's own coordinates, even when it joins a larger existing
            // selection.
            OnSet2DCoordinates?.Invoke(CurrentMovingCPoint.RefNodeData.UniqueID,
                CurrentMovingCPoint.RefNodeData.ToVec2.x, CurrentMovingCPoint.RefNodeData.ToVec2.y);

            return true;
        }

        private void RegisterMarqueStart()
        {
            if (PhysicsHelper.RaycastDidHitAny(SketchCameraManager.Instance.SketchCamera.ScreenPointToRay(
                    Input.mousePosition), new List<string>() { "DrawingSurface" }, out RaycastHit hit))
            {
                // Both corners start at the same hit, so the marquee begins as an empty rectangle.
                _marquePosition1 = hit.point;
                _marquePosition2 = hit.point;
            }

            _isDragging = true;
        }

        private void RegisterMarqueDrag()
        {
            // The second corner updates only while the ray hits the drawing surface. Off the
            // surface it keeps the last hit.
            if (PhysicsHelper.RaycastDidHit(SketchCameraManager.Instance.SketchCamera.ScreenPointToRay(
                    Input.mousePosition), "DrawingSurface", out RaycastHit hit))
            {
                _marquePosition2 = hit.point;
            }
        }

        /// <summary>
        /// Plain arithmetic mean. Example: (0,0), (2,0) and (1,3) give (1,1). Every caller checks
        /// for at least two points first.
        /// </summary>
        private Vector2 CalculateCentroid(IReadOnlyCollection<Vector2> points)
        {
            float sumX = points.Sum(p => p.x);
            float sumY = points.Sum(p => p.y);

            float avgX = sumX / points.Count;
            float avgY = sumY / points.Count;

            return new Vector2(avgX, avgY);
        }

        void RegisterMarqueCompleted()
        {
            // Guards against a second completion for the same marquee.
            if (!_isDragging)
                return;

            // Cleared first, so Update returns to drawing the bounding box from the next frame on.
            _isDragging = false;

            // Point selection was cleared on press (mouse) or by DeselectAllNodes (touch), so the
            // marked points usually form the new selection.
            List<CPoint> nodeList = GetControlPointsInMarquee(_marquePosition1, _marquePosition2);

            foreach (var cPoint in nodeList)
            {
                (cPoint.LocalInteractable as SketchCPointInteractable).OnMarqueSelect();
            }

            // With nothing inside the marquee, no gizmo targets are added and no action is
            // broadcast.
            if (nodeList.Count <= 0) return;

            // Gizmo targets and tracking are rebuilt from the selection manager, not from
            // nodeList.
            AddAllSelectedAsGizmoTargets();

            RestartNodesDragPositionTracking();

            OnUserActionChanged?.Invoke(nodeList.Count > 1
                ? SketchUserActionType.TwoNodesSelected
                : SketchUserActionType.OneNodeSelected);
        }

        /// <summary>
        /// Moves the held point, or the whole tracked selection, to follow the cursor over the
        /// drawing surface or an edge. Nothing moves while the gizmo is transforming or before the
        /// trigger delay has passed.
        /// </summary>
        private void DragControlPoint()
        {
            if (SketchCameraManager.TransformGizmo2D.IsTransforming) return;

            Ray ray = SketchCameraManager.Instance.SketchCamera.ScreenPointToRay(Input.mousePosition);

            // Set before the hit checks, so the flag is already true when EndControlPointDrag runs
            // after any held movement.
            IsDraggingCPoint = true;

            // Check if the ray hits the drawing surface or an edge
            if (PhysicsHelper.RaycastDidHitAny(ray, new List<string> { "DrawingSurface", "Edge" }, out RaycastHit hit))
            {
                if (!hit.collider.gameObject.CompareTag("DrawingSurface") &&
                    !hit.collider.gameObject.CompareTag("Edge")) //skip if ruins selection of sketch
                    return;
            }
            else
            {
                return;
            }

            // The delay check comes after the ray check, so time spent with the cursor off the
            // surface does not count toward the delay.
            if (_dragTriggerTimer <= DragTriggerDelay)
            {
                _dragTriggerTimer += Time.deltaTime;
            }
            else
            {
                // Snapping, when enabled, works on the world hit point before it is converted to
                // surface-local coordinates.
                Vector3 dragPoint = SnapToGrid(hit.point).Item1;

                // Convert to surface's local coordinate system
                Vector3 localDragPoint = FocusedSurface.transform.InverseTransformPoint(dragPoint);

                // Check if the dragged point is valid
                if (CurrentMovingCPoint == null) return;

                // Local x and z form the 2D node coordinate, and local y is dropped.
                Vector2 toPos = new Vector2(localDragPoint.x, localDragPoint.z);
                _endDragPos = toPos;
                _dragPosDiff = (_endDragPos - _startDragPos);

                // With tracked nodes, every one moves by the same delta from its FromPos. Example:
                // start (1,1) and cursor (1.5,2) give a delta of (0.5,1), so a node from (3,0)
                // goes to (3.5,1).
                if (_nodeDragPosDict.Count > 0)
                {
                    Dictionary<string, Vector2> selectedNodes = new Dictionary<string, Vector2>();
                    // Update positions based on the calculated difference
                    foreach (KeyValuePair<string, PositionChangeContainer> nodeData in _nodeDragPosDict)
                    {
                        Vector2 posDiff = new Vector2(nodeData.Value.FromPos.x, nodeData.Value.FromPos.y) +
                                          _dragPosDiff;

                        // The container's ToPos becomes the recorded end position when
                        // EndControlPointDrag records the move.
                        nodeData.Value.SetToPos(posDiff.x, posDiff.y);

                        selectedNodes.Add(nodeData.Key, posDiff);
                    }

                    // All nodes are moved in one request. A failed move does not clear the flag
                    // that was set earlier.
                    if (GraphNodeConstraintManager.Instance.TryMoveNodes(selectedNodes) ==
                        SketchNodeMoveStatusType.Success)
                    {
                        IsDraggingCPoint = true;
                    }

                    // Coordinates are shown only when a single node is tracked, read back from the
                    // node after the constraint manager has placed it.
                    if (_nodeDragPosDict.Count == 1)
                    {
                        Vector2 localPos = CurrentMovingCPoint.RefNodeData.ToVec2;
                        OnSet2DCoordinates?.Invoke(CurrentMovingCPoint.RefNodeData.UniqueID, localPos.x, localPos.y);
                    }
                }
                else
                {
                    // Without tracked nodes, only the grabbed point moves, directly to the cursor
                    // position.
                    SketchNodeMoveStatusType result =
                        GraphNodeConstraintManager.Instance.TryMoveNode(
                            CurrentMovingCPoint.RefNodeData.UniqueID, toPos);

                    if (result == SketchNodeMoveStatusType.Success)
                    {
                        Vector2 localPos = CurrentMovingCPoint.RefNodeData.ToVec2;
                        OnSet2DCoordinates?.Invoke(CurrentMovingCPoint.RefNodeData.UniqueID, localPos.x, localPos.y);

                        IsDraggingCPoint = true;
                    }
                }

                // Only edges touching the moved nodes are refreshed.
                FocusedSurface.UpdateVisibleEdges(_nodeDragPosDict.Count > 0
                    ? _nodeDragPosDict.Keys.ToList()
                    : new List<string>() { CurrentMovingCPoint.UniqueNodeId });
            }
        }

        /// <summary>
        /// Ends a cursor drag. Recording requires a real move: the flag set, a start position, and
        /// an end position written after the trigger delay. All per-drag references are cleared
        /// whether or not anything was recorded.
        /// </summary>
        void EndControlPointDrag()
        {
            if (!SketchCameraManager.TransformGizmo2D.IsTransforming)
            {
                bool hasStartPos = !float.IsNegativeInfinity(_startDragPos.x);
                bool hasEndPos = !float.IsNegativeInfinity(_endDragPos.x);

                if (IsDraggingCPoint && hasStartPos && hasEndPos)
                {
                    string surfaceId = DrawingManager.CurrentSketchSurface.SurfaceData.UniqueId;

                    // Records the containers whose FromPos came from the last tracking restart and
                    // whose ToPos came from this drag.
                    SketchRecordsManager.Instance.RecordAction_MoveNodes(surfaceId, _nodeDragPosDict);

                    _startDragPos = Vector2.negativeInfinity;
                    _endDragPos = Vector2.negativeInfinity;

                    PlaneConstraintGraph planeConstraintGraph =
                        DrawingManager.CurrentSketchSurface.SurfaceData.SurfaceConstraintGraph;

                    // Only the moved node ids are marked, so line-segment caching is refreshed for
                    // those nodes.
                    planeConstraintGraph.MarkNodesMoved(_nodeDragPosDict.Keys);
                    GraphNodeHelper.RefreshCachedLineSegmentsForMovedNodes(
                        planeConstraintGraph,
                        FocusedSurface.PaintedEdges,
                        FocusedSurface.PaintedCPoints);

                    // Tracking restarts from the positions the drag left behind, with new
                    // containers, so a following gizmo move cannot change the recorded ones.
                    RestartNodesDragPositionTracking();
                }

                // Runs whenever the gizmo is idle, including after a plain click with no movement.
                SketchOnSurface.RebuildPolyMeshOnCurrentSurface();
            }

            // These resets run even while the gizmo is transforming, so a release during a gizmo
            // drag still drops the held point.
            SketchOnSurface.LastClickedCPoint = null;
            CurrentMovingCPoint = null;
            _dragTriggerTimer = 0f;
            FocusObj = null;
            IsDraggingCPoint = false;
        }

        /// <summary>
        /// Collects the control points strictly inside the marquee, tested in surface-local x and
        /// z. Example: corners at local (2,5) and (0,1) give x in (0,2) and z in (1,5), and a point
        /// exactly on an edge is left out.
        /// </summary>
        private List<CPoint> GetControlPointsInMarquee(Vector3 marqueePositionFirst,
            Vector3 marqueePositionSecond)
        {
            List<CPoint> nodes = new List<CPoint>();

            Vector3 tracePoint1 = FocusedSurface.transform.InverseTransformPoint(marqueePositionFirst);
            Vector3 tracePoint2 = FocusedSurface.transform.InverseTransformPoint(marqueePositionSecond);
            // Min and max are taken per axis, so the marquee works in any drag direction.
            float minX = tracePoint1.x < tracePoint2.x ? tracePoint1.x : tracePoint2.x;
            float maxX = tracePoint1.x > tracePoint2.x ? tracePoint1.x : tracePoint2.x;
            float minY = tracePoint1.z < tracePoint2.z ? tracePoint1.z : tracePoint2.z;
            float maxY = tracePoint1.z > tracePoint2.z ? tracePoint1.z : tracePoint2.z;

            // Scans every node of the current constraint graph. Each node is cast to
            // GraphSketchNode to reach its generated control point.
            foreach (SketchPlanePoint planePoint in GraphNodeConstraintManager.Instance.CurrentConstraintGraph.NodePoints.Values)
            {
                CPoint cPoint = (planePoint as GraphSketchNode).GeneratedCPoint;
                Vector3 localPos = FocusedSurface.transform.InverseTransformPoint(cPoint.transform.position);

                if (minX < localPos.x && localPos.x < maxX && minY < localPos.z && localPos.z < maxY)
                {
                    nodes.Add(cPoint);
                }
            }

            return nodes;
        }

        #endregion

        #region Methods
        
        /// <summary>
        /// Escape, or a three-finger touch, clears the selection unless a popup is showing.
        /// Returning skips drawing for that frame.
        /// </summary>
        public override void Update()
        {
            base.Update();

            //keyboard input
            if (!Custom.Tool.PopupGenerator.IsPopupDisplaying)
            {
                if (Input.GetKeyDown(KeyCode.Escape) || Input.touchCount == 3)
                {
                    DeselectNodes();
                    return;
                }
            }

            // Exactly one overlay is drawn per frame: the marquee while dragging, otherwise the
            // selection bounding box.
            if (_isDragging) HandleDragging();
            else DrawSelectionBoundingBoxRuler();
        }
        
        /// <summary>
        /// Clears gizmo targets, cursor-drag tracking, the focused point and the selection, then
        /// broadcasts no action, a zero size and a hidden ruler.
        /// </summary>
        private void DeselectNodes()
        {
            SketchCameraManager.TransformGizmo2D.ClearTargets(true);
            _nodeDragPosDict.Clear();
            SketchOnSurface.LastClickedCPoint = null;
            CurrentMovingCPoint = null;
            FocusObj = null;
            SketchInteractableElement.SetSelectedObjects(null, false);
            OnUserActionChanged?.Invoke(SketchUserActionType.None);
            OnSet2DBoundingBoxSize?.Invoke(0f, 0f);

            if (SketchDrawingResourceManager.Sketch2DRuler != null)
            {
                SketchDrawingResourceManager.Sketch2DRuler.Hide();
            }

            IsDraggingCPoint = false;
        }

        private void HandleDragging()
        {
            DrawLineDimensions();
        }

        /// <summary>
        /// Draws the marquee as four lines on the surface plane. Example: local corners (0,0,0) and
        /// (2,0,3) give the other two corners (0,0,3) and (2,0,0).
        /// </summary>
        private void DrawLineDimensions()
        {
            Vector3 position1 = _marquePosition1;
            Vector3 position2 = _marquePosition2;

            Vector3 tracePoint1 = FocusedSurface.transform.InverseTransformPoint(position1);
            Vector3 tracePoint2 = FocusedSurface.transform.InverseTransformPoint(position2);
            // y is forced to 0 so the derived corners lie on the surface plane, even if the hit
            // points were slightly off it.
            Vector3 tracePoint3 = new Vector3(tracePoint1.x, 0f, tracePoint2.z);
            Vector3 tracePoint4 = new Vector3(tracePoint2.x, 0f, tracePoint1.z);
            Vector3 newPos3 = FocusedSurface.transform.TransformPoint(tracePoint3);
            Vector3 newPos4 = FocusedSurface.transform.TransformPoint(tracePoint4);

            GraphDimensionManager.Instance.DrawLineByPosition_Frame(position1, newPos3, 1);
            GraphDimensionManager.Instance.DrawLineByPosition_Frame(newPos3, position2, 1);
            GraphDimensionManager.Instance.DrawLineByPosition_Frame(position2, newPos4, 1);
            GraphDimensionManager.Instance.DrawLineByPosition_Frame(newPos4, position1, 1);
        }

        /// <summary>
        /// Redrawn every frame from current positions. The box is centered on the centroid rather
        /// than spanning min to max. Example: x values 0, 1 and 4 give centroid 5/3 and a half
        /// width of 7/3, so the shown width is about 4.67, not 4. This matches the anchor used for
        /// scaling.
        /// </summary>
        private void DrawSelectionBoundingBoxRuler()
        {
            // Fewer than two selected points give no box, so the ruler is hidden.
            if (!TryComputeSymmetricHalfExtents(out float hw, out float hh, out Vector2 c))
            {
                if (SketchDrawingResourceManager.Sketch2DRuler != null)
                {
                    SketchDrawingResourceManager.Sketch2DRuler.Hide();
                }

                return;
            }

            float fullWidth = hw * 2f;
            float fullHeight = hh * 2f;

            // Centroid-relative corners (symmetric around the scale anchor).
            Transform surfaceT = FocusedSurface.transform;
            Vector3 cornerBL = surfaceT.TransformPoint(new Vector3(c.x - hw, 0f, c.y - hh));
            Vector3 cornerBR = surfaceT.TransformPoint(new Vector3(c.x + hw, 0f, c.y - hh));
            Vector3 cornerTL = surfaceT.TransformPoint(new Vector3(c.x - hw, 0f, c.y + hh));
            Vector3 cornerTR = surfaceT.TransformPoint(new Vector3(c.x + hw, 0f, c.y + hh));

            GraphDimensionManager.Instance.DrawLineByPosition_Frame(cornerBL, cornerBR, 1);
            GraphDimensionManager.Instance.DrawLineByPosition_Frame(cornerBR, cornerTR, 1);
            GraphDimensionManager.Instance.DrawLineByPosition_Frame(cornerTR, cornerTL, 1);
            GraphDimensionManager.Instance.DrawLineByPosition_Frame(cornerTL, cornerBL, 1);

            if (SketchDrawingResourceManager.Sketch2DRuler != null)
            {
                // Width is measured bottom-left to bottom-right,
                // height bottom-left to top-left.
                SketchDrawingResourceManager.Sketch2DRuler.ShowBoundingBoxRuler(
                    cornerBL, cornerBR, fullWidth, -surfaceT.forward,
                    cornerBL, cornerTL, fullHeight, -surfaceT.right,
                    surfaceT);
            }
        }

        #endregion

        #region Gizmo transform

        /// <summary>
        /// Captures the scale baseline when a gizmo drag starts and resets the
        /// scale drag state when it ends.
        /// </summary>
        private void OnGizmoTransformingChanged(bool isTransforming)
        {
            // A press captures the baseline. A release clears it, so the next drag takes a fresh
            // snapshot of the positions left behind.
            if (isTransforming)
            {
                CaptureScaleDragStart();
            }
            else
            {
                _isInScaleDrag = false;
                _cumulativeScaleMovementWorld = Vector3.zero;
                _lastAppliedScale = new Vector2(float.NaN, float.NaN);
                IsDraggingCPoint = false;
            }
        }

        /// <summary>
        /// Snapshots the selected positions, centroid, half-extents and grab offsets for a group
        /// scale. State is reset first, so a failed capture (fewer than two points) leaves
        /// _isInScaleDrag false and the group scale path does nothing.
        /// </summary>
        private void CaptureScaleDragStart()
        {
            _scaleStartPositions.Clear();
            _cumulativeScaleMovementWorld = Vector3.zero;
            _isInScaleDrag = false;
            _lastAppliedScale = new Vector2(float.NaN, float.NaN);
            _lastAppliedScaleFrame = -1;

            if (!SketchInteractableSelection.Instance.HasSelection)
                return;

            List<SketchCPointInteractable> selectedPoints =
                SketchInteractableSelection.Instance.AllOfType<SketchCPointInteractable>();
            if (selectedPoints.Count < 2)
                return;

            foreach (SketchCPointInteractable interactable in selectedPoints)
            {
                CPoint cp = interactable.parentCPoint;
                if (cp == null) continue;
                // The indexer replaces entries, so a node listed twice counts once.
                _scaleStartPositions[cp.UniqueNodeId] = cp.RefNodeData.ToVec2;
            }

            if (_scaleStartPositions.Count < 2)
                return;

            _scaleStartCentroid2D = CalculateCentroid(_scaleStartPositions.Values.ToList());

            // Track both axes independently so non-uniform starting bounding
            // boxes are preserved through the drag.
            _scaleStartSymHalfWidth = 0f;
            _scaleStartSymHalfHeight = 0f;
            // Example: start points (0,0) and (4,2) give centroid (2,1), a half width of 2 and a
            // half height of 1.
            foreach (Vector2 p in _scaleStartPositions.Values)
            {
                _scaleStartSymHalfWidth =
                    Mathf.Max(_scaleStartSymHalfWidth, Mathf.Abs(p.x - _scaleStartCentroid2D.x));
                _scaleStartSymHalfHeight =
                    Mathf.Max(_scaleStartSymHalfHeight, Mathf.Abs(p.y - _scaleStartCentroid2D.y));
            }

            // Capture the offset between the grabbed cursor point and the
            // symmetric bounding-box half-extent so the first per-frame delta
            // doesn't clamp to zero (which would freeze the box until the
            // cursor moved past the MinScaleHalfExtent floor).
            _scaleGrabOffsetX = 0f;
            _scaleGrabOffsetY = 0f;
            // If the cursor cannot be placed on the surface, both offsets stay 0 and the cursor's
            // raw distance is used.
            if (TryGetCursorSurfaceLocal(out Vector2 grabCursorLocal))
            {
                // The offset is negative when the handle is grabbed inside the box, and positive
                // when it is grabbed outside.
                _scaleGrabOffsetX = Mathf.Abs(grabCursorLocal.x - _scaleStartCentroid2D.x)
                                    - _scaleStartSymHalfWidth;
                _scaleGrabOffsetY = Mathf.Abs(grabCursorLocal.y - _scaleStartCentroid2D.y)
                                    - _scaleStartSymHalfHeight;
            }

            _isInScaleDrag = true;
        }

        /// <summary>
        /// Gizmo 2D Transform callback. A single selected node is translated;
        /// a group is scaled about the selection centroid captured at drag start.
        /// The center handle (RuntimeGizmos.Axis.Any) scales uniformly from the
        /// cumulative gizmo movement, other handles scale one surface-local axis
        /// from the cursor position. Each target scale is recomputed from the
        /// start snapshot, so it can shrink back as well as grow.
        /// </summary>
        private void OnTargetScaled(string id, Vector3 movementAmount)
        {
            // A zero movement carries nothing to apply.
            if (movementAmount.magnitude <= 0)
            {
                return;
            }

            // Captures on the first movement when no capture has succeeded since the last release.
            if (!_isInScaleDrag)
            {
                CaptureScaleDragStart();
            }

            // A new dictionary over the same containers, so tracking restarts made elsewhere do
            // not change which nodes this drag writes to.
            _gizmoDragPosDict = new Dictionary<string, PositionChangeContainer>(_nodeDragPosDict);

            // With at most one tracked node, the gizmo translates instead of scaling.
            if (_gizmoDragPosDict.Count <= 1)
            {
                TranslateSingleNode(movementAmount);
                return;
            }

            if (!_isInScaleDrag)
            {
                return;
            }

            // Only the first callback in a frame is used. In the center-handle path, only that
            // call's movement is added to the cumulative sum.
            if (Time.frameCount == _lastAppliedScaleFrame)
            {
                return;
            }

            _lastAppliedScaleFrame = Time.frameCount;

            Axis nearAxis = SketchCameraManager.TransformGizmo2D != null
                ? SketchCameraManager.TransformGizmo2D.NearAxis
                : Axis.None;

            Vector2 targetScale;

            if (nearAxis == Axis.Any)
            {
                // Center-handle drag: scale uniformly by the cumulative movement,
                // amplified by GizmoDragSensitivity.
                _cumulativeScaleMovementWorld += movementAmount;

                // Example: half width 2 and half height 1 give an average of 1.5. A cumulative
                // local delta of x 0.4 and z 0.2 averages 0.3, which becomes 0.45 after the 1.5
                // sensitivity. The new average is 1.95, so both axes scale by 1.3 when snapping is
                // off.
                Vector3 surfaceLocalDelta =
                    DrawingManager.CurrentSketchSurface.transform.InverseTransformVector(
                        _cumulativeScaleMovementWorld);
                // Use the average of X and Z so a diagonal grab keeps a
                // roughly 1:1 aspect rather than blowing up along the
                // larger of the two axes.
                float avgCumulativeWorldDelta =
                    (surfaceLocalDelta.x + surfaceLocalDelta.z) * 0.5f;

                float originalAvgHalf =
                    (_scaleStartSymHalfWidth + _scaleStartSymHalfHeight) * 0.5f;
                float extraScale =
                    avgCumulativeWorldDelta * GizmoDragSensitivity;
                float newAvgHalf = SnapHalfExtent(
                    Mathf.Max(MinScaleHalfExtent, originalAvgHalf + extraScale),
                    originalAvgHalf);
                // A zero-sized start leaves the scale at 1 instead of dividing by zero.
                float sx = originalAvgHalf > Mathf.Epsilon
                    ? newAvgHalf / originalAvgHalf
                    : 1f;
                targetScale = new Vector2(sx, sx);
            }
            else
            {
                // Without a cursor position on the surface, this frame is skipped. The frame stamp
                // is already set, so later calls in the same frame are skipped as well.
                if (!TryGetCursorSurfaceLocal(out Vector2 cursorLocal))
                {
                    return;
                }

                // Relative to the start centroid, and taken as an absolute value, so dragging to
                // either side of the centroid grows the box the same way.
                Vector2 cursorDelta = cursorLocal - _scaleStartCentroid2D;

                if (nearAxis == Axis.Y)
                {
                    // Example: start half height 1, grab offset 0.2 and cursor dy 1.7 give 1.5, so
                    // sy is 1.5 when snapping is off.
                    float sy = ComputeAxisScale(
                        Mathf.Abs(cursorDelta.y) - _scaleGrabOffsetY,
                        _scaleStartSymHalfHeight);
                    targetScale = new Vector2(1f, sy);
                }
                else
                {
                    // Axis.X and any other handle scale horizontally.
                    float sx = ComputeAxisScale(
                        Mathf.Abs(cursorDelta.x) - _scaleGrabOffsetX,
                        _scaleStartSymHalfWidth);
                    targetScale = new Vector2(sx, 1f);
                }
            }

            // An unchanged target scale is not sent again, which avoids repeated moves and edge
            // refreshes while snapping holds the size.
            if (Mathf.Approximately(targetScale.x, _lastAppliedScale.x) &&
                Mathf.Approximately(targetScale.y, _lastAppliedScale.y))
            {
                return;
            }

            _lastAppliedScale = targetScale;

            Dictionary<string, Vector2> newPositions = new Dictionary<string, Vector2>();
            // Each position is centroid plus scaled offset. Example: centroid (2,1), start point
            // (4,2) and scale (1.5,1) give (5,2).
            foreach (KeyValuePair<string, Vector2> kv in _scaleStartPositions)
            {
                Vector2 offset = kv.Value - _scaleStartCentroid2D;
                Vector2 newPos = _scaleStartCentroid2D + new Vector2(offset.x * targetScale.x, offset.y * targetScale.y);
                newPositions[kv.Key] = newPos;

                // ToPos is written into the shared containers, which the command listener later
                // records.
                if (_gizmoDragPosDict.TryGetValue(kv.Key, out PositionChangeContainer container))
                {
                    container.ToPos = new SerializableVector2(newPos.x, newPos.y);
                }
            }

            if (GraphNodeConstraintManager.Instance.TryMoveNodes(newPositions) ==
                SketchNodeMoveStatusType.Success)
            {
                IsDraggingCPoint = true;
            }

            // Dictionary order decides which node's coordinates are shown. The position is taken
            // in the sketch camera's local space, not the surface's.
            string firstNodeId = _gizmoDragPosDict.Keys.FirstOrDefault();
            if (firstNodeId != null)
            {
                GraphSketchNode scaledNode =
                    GraphNodeConstraintManager.Instance.TryGetNode(firstNodeId,
                        DrawingManager.CurrentSketchSurface.SurfaceData.UniqueId) as GraphSketchNode;
                if (scaledNode != null)
                {
                    Vector3 localPos =
                        SketchCameraManager.Instance.SketchCamera.transform.InverseTransformPoint(
                            scaledNode.GeneratedCPoint.transform.position);
                    OnSet2DCoordinates?.Invoke(firstNodeId, localPos.x, localPos.y);
                }
            }

            FocusedSurface.UpdateVisibleEdges(_gizmoDragPosDict.Keys.ToList());

            // Example: a half width of 2 scaled by 1.3 gives a broadcast width of 5.2.
            float finalWidth = _scaleStartSymHalfWidth * 2f * targetScale.x;
            float finalHeight = _scaleStartSymHalfHeight * 2f * targetScale.y;
            OnSet2DBoundingBoxSize?.Invoke(finalWidth, finalHeight);
        }

        /// <summary>
        /// Computes the scale factor for a single surface-local axis from the
        /// cursor's half-extent, clamped to MinScaleHalfExtent and snapped by
        /// SnapHalfExtent, relative to the starting half-extent.
        /// </summary>
        private float ComputeAxisScale(float cursorHalfExtent, float startSymHalfExtent)
        {
            // The clamp runs before snapping. Example: a cursor half extent of 0.02 becomes 0.05,
            // which is a scale of 0.05 against a start of 1 with snapping off.
            float targetHalfExtent = SnapHalfExtent(
                Mathf.Max(MinScaleHalfExtent, cursorHalfExtent),
                startSymHalfExtent);
            // Checked after the snap, so a zero start extent always returns 1 whatever the cursor
            // did.
            if (startSymHalfExtent <= Mathf.Epsilon)
            {
                return 1f;
            }

            return targetHalfExtent / startSymHalfExtent;
        }

        /// <summary>
        /// Resolves the mouse cursor's current position into the drawing
        /// surface's local 2D coordinate system, falling back to the surface
        /// plane when no drawing surface or edge is hit.
        /// </summary>
        private bool TryGetCursorSurfaceLocal(out Vector2 cursorLocal)
        {
            cursorLocal = Vector2.zero;

            Transform surfaceTransform = DrawingManager.CurrentSketchSurface.transform;
            Ray ray = SketchCameraManager.Instance.SketchCamera.ScreenPointToRay(Input.mousePosition);

            Vector3 cursorWorld;
            // Hitting the surface or an edge gives the exact point. Otherwise the ray is
            // intersected with the surface plane through its position and up axis.
            if (PhysicsHelper.RaycastDidHitAny(ray, new List<string> { "DrawingSurface", "Edge" },
                    out RaycastHit hit))
            {
                cursorWorld = hit.point;
            }
            else
            {
                cursorWorld = RuntimeGizmos.Geometry.LinePlaneIntersect(
                    ray.origin, ray.direction,
                    surfaceTransform.position,
                    surfaceTransform.up);
                // An exact zero vector from the intersection is taken to mean there is no usable
                // point.
                if (cursorWorld == Vector3.zero)
                {
                    return false;
                }
            }

            Vector3 local = surfaceTransform.InverseTransformPoint(cursorWorld);
            // Local x and z map to the 2D node coordinate, as in the other conversions.
            cursorLocal = new Vector2(local.x, local.z);
            return true;
        }

        private void TranslateSingleNode(Vector3 movementAmount)
        {
            // With no tracked node, such as right after deselection, a gizmo move changes nothing.
            if (_gizmoDragPosDict.Count == 0)
            {
                return;
            }

            string surfaceId = DrawingManager.CurrentSketchSurface.SurfaceData.UniqueId;

            // World movement is turned into a surface-local vector, not a point, so only direction
            // and length matter.
            Vector3 localMovement =
                DrawingManager.CurrentSketchSurface.transform.InverseTransformVector(movementAmount);

            Vector2 localMovementVec2 = new Vector2(localMovement.x, localMovement.z);
            Dictionary<string, Vector2> newPositions = new Dictionary<string, Vector2>();
            foreach (KeyValuePair<string, PositionChangeContainer> kv in _gizmoDragPosDict)
            {
                GraphSketchNode node =
                    GraphNodeConstraintManager.Instance.TryGetNode(kv.Key, surfaceId) as GraphSketchNode;
                if (node == null)
                {
                    continue;
                }

                // Adds to the node's current position rather than its FromPos, so each callback
                // applies only its own increment. Example: a node at (1,1) with local movement
                // (0.2,0) goes to (1.2,1).
                Vector2 newPos = node.ToVec2 + localMovementVec2;
                newPositions[kv.Key] = newPos;
                // Overwritten on every callback, so ToPos ends at the last applied position for
                // the recorded action.
                kv.Value.ToPos = new SerializableVector2(newPos.x, newPos.y);
            }

            if (GraphNodeConstraintManager.Instance.TryMoveNodes(newPositions) ==
                SketchNodeMoveStatusType.Success)
            {
                IsDraggingCPoint = true;
            }

            string firstNodeId = _gizmoDragPosDict.Keys.FirstOrDefault();
            if (firstNodeId != null)
            {
                GraphSketchNode movedNode =
                    GraphNodeConstraintManager.Instance.TryGetNode(firstNodeId,
                        surfaceId) as GraphSketchNode;
                if (movedNode != null)
                {
                    Vector3 localPos =
                        SketchCameraManager.Instance.SketchCamera.transform.InverseTransformPoint(
                            movedNode.GeneratedCPoint.transform.position);
                    OnSet2DCoordinates?.Invoke(firstNodeId, localPos.x, localPos.y);
                }
            }

            FocusedSurface.UpdateVisibleEdges(_gizmoDragPosDict.Keys.ToList());
        }

        /// <summary>
        /// When snap-to-grid is enabled, rounds the target half-extent so the
        /// resulting full width/height lands on a multiple of the current 2D
        /// scale snap step (AdvanceModuleHelper.SnapRuntimeSettings.ScaleStep,
        /// clamped to [Min2DScaleSnapStep, Max2DScaleSnapStep]). Growth anchors
        /// at the next multiple above the original size, shrinkage at the next
        /// multiple below it, and whole steps are then added or removed for the
        /// rest of the drag.
        /// A delta below a tenth of the step returns the original half-extent.
        /// </summary>
        private float SnapHalfExtent(float targetHalfExtent, float originalHalfExtent)
        {
            // With grid snapping off, the raw target is returned unchanged.
            if (!DrawingManager.SnapToGrid)
            {
                return targetHalfExtent;
            }

            float snapStep = Get2DScaleSnapStep();
            if (snapStep <= 0f)
            {
                return targetHalfExtent;
            }

            float targetSize = targetHalfExtent * 2f;
            float originalSize = originalHalfExtent * 2f;
            float rawDiff = targetSize - originalSize;

            // Use a fraction of the snap step as the dead zone so small
            // movements compare as "no real movement". Recomputing the new
            // value each frame instead of accumulating keeps the bounding box
            // size on a multiple of the step throughout the drag and allows
            // the size to shrink back when the cursor moves toward the centroid.
            float deadZone = snapStep * 0.1f;
            // Example with step 0.25 and original size 1.2: a target size of 1.22 differs by 0.02,
            // which is below 0.025, so the original half extent 0.6 is returned.
            if (Mathf.Abs(rawDiff) < deadZone)
            {
                return originalHalfExtent;
            }

            float snappedSize;
            if (rawDiff > 0f)
            {
                // Growing: anchor to the next multiple of the snap step above
                // the original size, then add whole steps for the cursor
                // delta, rounding to the nearest step.
                float anchor = Mathf.Ceil((originalSize + deadZone) / snapStep) * snapStep;
                // Example with step 0.25 and original size 1.2: a target size of 1.6 gives anchor
                // ceil(4.9)*0.25 = 1.25 and added floor(1.4+0.5) = 1. The size is 1.5, so the half
                // extent is 0.75.
                float added = Mathf.Floor((targetSize - anchor) / snapStep + 0.5f);
                if (added < 0f) added = 0f;
                snappedSize = anchor + added * snapStep;
            }
            else
            {
                // Shrinking: anchor to the multiple of the snap step below
                // the original size, then step DOWN for the cursor's
                // pull-back, rounding to the nearest step.
                float anchor = Mathf.Floor((originalSize - deadZone) / snapStep) * snapStep;
                // Example with step 0.25 and original size 1.2: a target size of 0.8 gives anchor
                // floor(4.7)*0.25 = 1.0 and removed floor(0.8+0.5) = 1. The size is 0.75, so the
                // half extent is 0.375.
                float removed = Mathf.Floor((anchor - targetSize) / snapStep + 0.5f);
                if (removed < 0f) removed = 0f;
                snappedSize = anchor - removed * snapStep;
            }

            // Minimum bounding box is one snap step wide so the shape can't
            // collapse below a usable scale.
            if (snappedSize < snapStep) snappedSize = snapStep;

            // Callers work in half-extents, so the snapped full size is halved.
            return snappedSize * 0.5f;
        }

        private static float Get2DScaleSnapStep()
        {
            // NaN or non-positive settings fall back to the largest step before clamping. For
            // example, 0 gives 0.25 and 0.2 stays 0.2.
            float step = AdvanceModuleHelper.SnapRuntimeSettings.ScaleStep;
            if (float.IsNaN(step) || step <= 0f)
                step = Max2DScaleSnapStep;
            return Mathf.Clamp(step, Min2DScaleSnapStep, Max2DScaleSnapStep);
        }

        /// <summary>
        /// Listen to Transform Gizmo 2D, command recorded to history stack
        /// </summary>
        /// <param name="transformGizmoDataChange"></param>
        private void OnTransformGizmoCommandChangedListener(ICommand transformGizmoDataChange)
        {
            if (transformGizmoDataChange is CommandGroup)
            {
                CommandGroup commandGroup = transformGizmoDataChange as CommandGroup;

                if (commandGroup != null)
                {
                    foreach (ICommand command in commandGroup.commands)
                    {
                        if (command is TransformCommand)
                        {
                            TransformCommand cmdGizmo2D = command as TransformCommand;

                            if (cmdGizmo2D.TargetTransform.GetComponent<CPoint>() != null)
                            {
                                // Old minus new gives the same magnitude as new minus old, and
                                // only the magnitude is compared.
                                Vector3 posDiff = cmdGizmo2D.OldValues.position - cmdGizmo2D.NewValues.position;

                                Debug.Log("Testing: oldvalues " + cmdGizmo2D.OldValues.position);
                                Debug.Log("Testing: newvalues " + cmdGizmo2D.NewValues.position);

                                float minTotalMovementConfig = 0.001f;

                                if (posDiff.magnitude > minTotalMovementConfig)
                                {
                                    // Record command
                                    string surfaceId = DrawingManager.CurrentSketchSurface.SurfaceData.UniqueId;
                                    // FromPos comes from the last tracking restart. ToPos was
                                    // written by OnTargetScaled or TranslateSingleNode during the
                                    // drag.
                                    SketchRecordsManager.Instance.RecordAction_MoveNodes(surfaceId, _gizmoDragPosDict);

                                    PlaneConstraintGraph planeConstraintGraph =
                                        DrawingManager.CurrentSketchSurface.SurfaceData.SurfaceConstraintGraph;

                                    // Marks the nodes and refreshes cached segments before the
                                    // splines and the poly mesh are rebuilt from them.
                                    planeConstraintGraph.MarkNodesMoved(_gizmoDragPosDict.Keys);
                                    GraphNodeHelper.RefreshCachedLineSegmentsForMovedNodes(
                                        planeConstraintGraph,
                                        DrawingManager.CurrentSketchSurface.PaintedEdges,
                                        DrawingManager.CurrentSketchSurface.PaintedCPoints);

                                    SketchOnSurface.RebuildSplinesOnCurrentSurface();
                                    SketchOnSurface.RebuildPolyMeshOnCurrentSurface();

                                    // Record new starting dictionary position
                                    RestartNodesDragPositionTracking();

                                    return;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds every selected control point to the transform gizmo's target
        /// list and broadcasts the resulting bounding box size.
        /// </summary>
        private void AddAllSelectedAsGizmoTargets()
        {
            // Cleared first, so the targets match the selection exactly. With no selection, the
            // method returns without broadcasting a size.
            SketchCameraManager.TransformGizmo2D.ClearTargets(true);

            if (!SketchInteractableSelection.Instance.HasSelection)
                return;

            List<SketchCPointInteractable> selectedPoints =
                SketchInteractableSelection.Instance.AllOfType<SketchCPointInteractable>();

            foreach (SketchCPointInteractable interactable in selectedPoints)
            {
                CPoint cp = interactable.parentCPoint;
                // Selected interactables without a parent control point are skipped.
                if (cp == null) continue;
                SketchCameraManager.TransformGizmo2D.AddTarget(cp.transform, true);
            }

            BroadcastBoundingBoxSize();
        }

        /// <summary>
        /// Computes the selection centroid and the largest horizontal and
        /// vertical distances of the selected points from it.
        /// </summary>
        private bool TryComputeSymmetricHalfExtents(out float halfWidth, out float halfHeight, out Vector2 centroid)
        {
            // Outputs are zeroed first, so callers get zeros when the method returns false.
            halfWidth = 0f;
            halfHeight = 0f;
            centroid = Vector2.zero;

            if (!SketchInteractableSelection.Instance.HasSelection)
                return false;

            List<SketchCPointInteractable> selectedPoints =
                SketchInteractableSelection.Instance.AllOfType<SketchCPointInteractable>();

            List<Vector2> pts = new List<Vector2>();
            foreach (SketchCPointInteractable interactable in selectedPoints)
            {
                CPoint cp = interactable.parentCPoint;
                if (cp == null) continue;
                pts.Add(cp.RefNodeData.ToVec2);
            }

            // Fewer than two usable points give no box, which makes the overlay, the size
            // broadcast and size requests all do nothing.
            if (pts.Count < 2)
                return false;

            centroid = CalculateCentroid(pts);
            foreach (Vector2 p in pts)
            {
                halfWidth = Mathf.Max(halfWidth, Mathf.Abs(p.x - centroid.x));
                halfHeight = Mathf.Max(halfHeight, Mathf.Abs(p.y - centroid.y));
            }

            return true;
        }

        private void BroadcastBoundingBoxSize()
        {
            if (TryComputeSymmetricHalfExtents(out float halfWidth, out float halfHeight, out Vector2 centroid))
            {
                // The full size is twice the symmetric half-extent, so it can be larger than the
                // points' actual span.
                OnSet2DBoundingBoxSize?.Invoke(halfWidth * 2f, halfHeight * 2f);
                return;
            }

            // Zero means there is no box to show.
            OnSet2DBoundingBoxSize?.Invoke(0f, 0f);
        }

        /// <summary>
        /// Scales the selection about its centroid so that its width or height
        /// matches the requested size.
        /// </summary>
        private void HandleRequestSetBoundingBoxSize(float targetSize, bool isWidth)
        {
            // Scales one axis about the current centroid to reach a typed size. Example: a current
            // width of 4 (half width 2) and a target of 6 give a ratio of 1.5 on x only.
            if (!TryComputeSymmetricHalfExtents(out float halfWidth, out float halfHeight, out Vector2 centroid))
                return;

            float currentSize = isWidth ? halfWidth * 2f : halfHeight * 2f;
            // A degenerate axis cannot be scaled by a ratio, and a zero or negative target is
            // ignored.
            if (currentSize <= Mathf.Epsilon || targetSize <= Mathf.Epsilon)
                return;

            // Differences under 0.01 are treated as already matching.
            if (Mathf.Abs(targetSize - currentSize) < 0.01f)
                return;

            float ratio = targetSize / currentSize;
            Vector2 scale = isWidth ? new Vector2(ratio, 1f) : new Vector2(1f, ratio);
            ApplyAbsoluteScaleAndRecord(centroid, scale);
        }

        private void ApplyAbsoluteScaleAndRecord(Vector2 centroid, Vector2 scale)
        {
            // Unlike gizmo drags, this builds its own from/to containers from current positions
            // and records them as one action.
            string surfaceId = DrawingManager.CurrentSketchSurface.SurfaceData.UniqueId;

            List<SketchCPointInteractable> selectedPoints =
                SketchInteractableSelection.Instance.AllOfType<SketchCPointInteractable>();

            Dictionary<string, PositionChangeContainer> moveRecords =
                new Dictionary<string, PositionChangeContainer>();
            Dictionary<string, Vector2> newPositions = new Dictionary<string, Vector2>();

            foreach (SketchCPointInteractable interactable in selectedPoints)
            {
                CPoint cp = interactable.parentCPoint;
                if (cp == null) continue;

                Vector2 fromPos = cp.RefNodeData.ToVec2;
                Vector2 offset = fromPos - centroid;
                Vector2 toPos = centroid + new Vector2(offset.x * scale.x, offset.y * scale.y);

                moveRecords[cp.UniqueNodeId] = new PositionChangeContainer()
                {
                    FromPos = new SerializableVector2(fromPos.x, fromPos.y),
                    ToPos = new SerializableVector2(toPos.x, toPos.y)
                };
                newPositions[cp.UniqueNodeId] = toPos;
            }

            // Needs at least two nodes, matching the group-only rule of the bounding box.
            if (newPositions.Count < 2)
                return;

            // Nothing is recorded or rebuilt when the constraint manager rejects the move.
            if (GraphNodeConstraintManager.Instance.TryMoveNodes(newPositions) !=
                SketchNodeMoveStatusType.Success)
                return;

            SketchRecordsManager.Instance.RecordAction_MoveNodes(surfaceId, moveRecords);

            PlaneConstraintGraph planeConstraintGraph =
                DrawingManager.CurrentSketchSurface.SurfaceData.SurfaceConstraintGraph;

            planeConstraintGraph.MarkNodesMoved(moveRecords.Keys);
            GraphNodeHelper.RefreshCachedLineSegmentsForMovedNodes(
                planeConstraintGraph,
                FocusedSurface.PaintedEdges,
                FocusedSurface.PaintedCPoints);

            SketchOnSurface.RebuildSplinesOnCurrentSurface();
            SketchOnSurface.RebuildPolyMeshOnCurrentSurface();

            // Broadcasts the size measured after the move, which can differ from the request if
            // constraints adjusted the positions.
            BroadcastBoundingBoxSize();
        }

        /// <summary>
        /// Records the current positions of the selected control points as the
        /// start of a new drag. Returns whether more than one point is selected.
        /// </summary>
        private bool RestartNodesDragPositionTracking()
        {
            List<CPoint> selectedCPoints = new List<CPoint>();

            _gizmoDragPosDict.Clear();
            _nodeDragPosDict.Clear();

            if (!SketchInteractableSelection.Instance.HasSelection)
                return false;

            List<SketchCPointInteractable> selectedPoints =
                SketchInteractableSelection.Instance.AllOfType<SketchCPointInteractable>();

            // Counted from the selected interactables, before their control points are collected.
            bool hasMultipleSelections = selectedPoints.Count > 1;

            selectedCPoints.AddRange(selectedPoints.Select(x => x.parentCPoint));

            if (selectedCPoints.Count <= 0)
                return hasMultipleSelections;

            foreach (CPoint cPoint in selectedCPoints)
            {
                // A new container per node, so containers recorded by an earlier action are not
                // written to by later drags.
                _nodeDragPosDict.Add(cPoint.UniqueNodeId,
                    new PositionChangeContainer() { FromPos = cPoint.RefNodeData.ToSerializableVec2 });
            }

            return hasMultipleSelections;
        }

        #endregion
    }
}

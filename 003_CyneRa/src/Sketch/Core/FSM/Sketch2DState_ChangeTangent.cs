/*
 * Lets the user pick an edge on the focused sketch surface and reshape it by dragging its tangent
 * handles. Releasing the left button over an "Edge"-tagged collider on the "3DScene" layer starts
 * tracking that edge: the surface's tangent points are shown and their change events are routed to
 * this state. Releasing the right button, or leaving the state, stops tracking and hides the
 * points. Each handle move becomes an offset from the matching node, is dropped if it differs from
 * the stored tangent by 0.1 or less, and otherwise is applied as an edge update followed by a
 * rebuild of the surface mesh.
 */
using UnityEngine;
using UnityEngine.ProBuilder;
using Sketch.Components;
using CyneRa.Actions;
using CyneRa.Common;
using Sketch.UI.ContextWheel;


namespace Sketch.Core.FSM
{
    public class Sketch2DState_ChangeTangent : SketchDrawingState_2DBaseState
    {
        #region Properties

        /// <summary>
        /// Edge whose tangents are being edited; null means nothing is tracked, and the tangent
        /// listener then ignores every event.
        /// </summary>
        public SketchSceneEdge TargetEdge { get; private set; } 

        #endregion

        #region TickMethods

        public Sketch2DState_ChangeTangent(SketchStateType _nextState) : base(_nextState)
        {
            NextState = _nextState;
            StateType = SketchStateType.ChangeSketchTangent;
        }

        public override void Enter()
        {
            base.Enter();
        }

        public override void Exit()
        {
            base.Exit();
            // Clearing tracking here hides the tangent points and unsubscribes the listener, so
            // handle moves made after leaving the state no longer edit the edge.
            UpdateTrackingTangents(FocusedSurface, null);
        }

        public override void Update()
        {
            base.Update();
            // Releases over UI are ignored, so pressing a panel button neither picks nor drops an
            // edge.
            if (UICanvasHelper.IsPointerOnUI("UI"))
            {
                return;
            }
            if (Input.GetMouseButtonUp(0))
            {
                // A left release that hits nothing, or hits a collider without the "Edge" tag,
                // leaves the current tracking as it is; only a right release clears it.
                if (Physics.Raycast(SketchCameraManager.Instance.SketchCamera.ScreenPointToRay(Input.mousePosition), out RaycastHit _hitInfo, float.PositiveInfinity, LayerMask.GetMask("3DScene")) && _hitInfo.collider.gameObject.CompareTag("Edge"))
                {
                    SketchEdgeInteractable _interactable = _hitInfo.collider.gameObject.GetComponent<SketchEdgeInteractable>();
                    // The hit object is expected to carry a SketchEdgeInteractable; the newly
                    // picked edge replaces any edge already tracked.
                    UpdateTrackingTangents(FocusedSurface, _interactable.parentEdge);
                }
            }
            else if (Input.GetMouseButtonUp(1))
            {
                UpdateTrackingTangents(FocusedSurface, null);
            }
        }

        /// <summary>
        /// Always unsubscribes first, so calling this repeatedly with true never adds the handler
        /// twice, and calling it with false leaves it detached from both tangent points. A null
        /// surface is a no-op.
        /// </summary>
        private void InitOrRemoveTPointListeners(SketchOnSurface targetSurface, bool to)
        {
            if (targetSurface == null)
            {
                return;
            }
            SceneTangentPoint _startTPoint = targetSurface.tangentStartPoint;
            SceneTangentPoint _endTPoint = targetSurface.tangentEndPoint;
            _startTPoint.OnTangentValueChanged -= OnTangentValueChangedListener;
            _endTPoint.OnTangentValueChanged -= OnTangentValueChangedListener;
            if (to)
            {
                _startTPoint.OnTangentValueChanged += OnTangentValueChangedListener;
                _endTPoint.OnTangentValueChanged += OnTangentValueChangedListener;
            }
        }

        /// <summary>
        /// Tears down the current tracking before setting up the new one, so at most one edge is
        /// tracked at a time. Passing a null edge only clears. Teardown acts on the surface passed
        /// in, which the callers always give as FocusedSurface.
        /// </summary>
        private void UpdateTrackingTangents(SketchOnSurface targetSurface, SketchSceneEdge edgeToTrack)
        {
            // Clear previously tracked tangent if one is tracked
            if (TargetEdge != null)
            {
                // Runs only when an edge was tracked, so clearing when nothing is tracked leaves
                // the surface's tangent points untouched.
                targetSurface.ToggleEdgeTangentPoints(false);
                InitOrRemoveTPointListeners(targetSurface, false);
                TargetEdge = null;
            }
            if (edgeToTrack == null)
            {
                return;
            }
            TargetEdge = edgeToTrack;
            targetSurface.ToggleEdgeTangentPoints(true);
            InitOrRemoveTPointListeners(targetSurface, true);
            // Refresh selected edge tangent
            targetSurface.RefreshEdgeTangentPointStatus(TargetEdge);
        }

        /// <summary>
        /// isTangentIn means the end-side handle moved and is measured from the edge's end node;
        /// otherwise the start-side handle is measured from the start node. The handle position is
        /// surface-local, so subtracting the node's XZ position gives the tangent relative to that
        /// node. For example, a node at (2,0,3) with the handle at (3,0,3) gives a tangent of
        /// (1,0,0).
        /// </summary>
        private void OnTangentValueChangedListener(bool isTangentIn, Vector3 tangentLocalPosition)
        {
            if (TargetEdge == null)
            {
                return;
            }
            string _selectedCPointId = isTangentIn ? TargetEdge.EndNodeId : TargetEdge.StartNodeId;
            // If the node has no painted CPoint on the focused surface, the event is dropped and
            // the edge stays unchanged.
            if (!FocusedSurface.PaintedCPoints.TryGetValue(_selectedCPointId, out CPoint _currentAssociatedCPoint))
            {
                return;
            }
            Vector3 newTangentPos = tangentLocalPosition - _currentAssociatedCPoint.RefNodeData.ToVec3_XZ;
            // Moves of 0.1 units or less from the stored tangent create no edge update.
            if (Vector3.Distance(isTangentIn ? TargetEdge.EdgeInfo.EndTangent.ToVec3() : TargetEdge.EdgeInfo.StartTangent.ToVec3(), newTangentPos) <= 0.1f)
            {
                return;
            }
            // Only the tangent on the dragged side changes; the other side's tangent is passed
            // through unchanged from the current EdgeInfo.
            if (isTangentIn)
            {
                SketchAction_AddOrUpdateEdge _action = new SketchAction_AddOrUpdateEdge(FocusedSurface,
                TargetEdge.StartNodeId,
                TargetEdge.EndNodeId,
                TargetEdge.EdgeInfo.StartTangent.ToVec3(),
                newTangentPos);
                _action.InstantExecute();
            }
            else
            {
                SketchAction_AddOrUpdateEdge _action = new SketchAction_AddOrUpdateEdge(FocusedSurface,
                TargetEdge.StartNodeId,
                TargetEdge.EndNodeId,
                newTangentPos,
                TargetEdge.EdgeInfo.EndTangent.ToVec3());
                _action.InstantExecute();
            }
            // The mesh is rebuilt after either branch, so the surface geometry reflects the new
            // tangent.
            SketchOnSurface.RebuildPolyMeshOnSurface(FocusedSurface, false);
        }
        #endregion
    }
}

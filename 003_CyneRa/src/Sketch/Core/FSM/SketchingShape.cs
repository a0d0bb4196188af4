/*
 * Draws a connected shape on the focused surface, one node per click. A click on the surface adds
 * a node linked to the last one. A click on an existing control point either closes the shape onto
 * it, adding an edge if the two are not yet neighbours, or starts a new shape from it when nothing
 * is in progress. The last two added points are tracked through a two-slot history, and that
 * history decides whether an edge gets tangents. While a point is pending, every frame draws a
 * preview segment, its length and its angle to the snapped cursor. A property-button event,
 * subscribed in Enter and removed in Exit, finishes the current shape.
 */
using CyneRa.Actions;
using System.Collections.Generic;
using Sketch.Components;
using Sketch.Helper;
using Sketch.UI.ContextWheel;
using UnityEngine;
using UnityEngine.Splines;
using Custom.Tool;
using Sketch.Components.UI;
using CyneRa.Common;
using System;

namespace Sketch.Core.FSM
{
    public class SketchingShape : SketchDrawingState_2DBaseState
    {
        /// <summary>
        /// Together these two fields form a two-slot history that only the CachedLastAddedCPoint
        /// setter writes.
        /// </summary>
        private CPoint _cachedLastAddedCPoint;
        private CPoint _cachedSecondLastAddedCPoint;

        public override string TutorialKey => "2DTool_Line";
        public CPoint LastAddedCPoint { get; set; }
        public CPoint CachedLastAddedCPoint
        {
            get { return _cachedLastAddedCPoint; }
            // Setting a point shifts the previous one into the second slot. Setting A and then B
            // leaves B as last and A as second-last. Setting null clears both slots, so a finished
            // shape never keeps a stale second-last point.
            set 
            { 
                _cachedSecondLastAddedCPoint = _cachedLastAddedCPoint;
                _cachedLastAddedCPoint = value;
                if ( _cachedLastAddedCPoint == null )
                {
                    _cachedSecondLastAddedCPoint = null;
                }
            }
        }
        public CPoint CachedSecondLastAddedCPoint => _cachedSecondLastAddedCPoint;
        /// <summary>
        /// MinValue makes the first click's elapsed time huge, so the rapid-click guard can never
        /// block it.
        /// </summary>
        float _lastDrawingClickTime = float.MinValue;
        /// <summary>
        /// This is the window, in unscaled seconds, during which a click on a control point right
        /// after the previous click is ignored.
        /// </summary>
        const float RapidClickFinishGuardSeconds = 0.35f;

        public SketchingShape(SketchStateType _nextState) : base(_nextState)
        {
            StateType = SketchStateType.SketchingShape;
        }

        public override void Enter()
        {
            base.Enter();

            RefreshGraphTracking();
            ResetStateVariables();

            // The listener is removed before it is added, so re-entering the state never
            // subscribes it twice.
            SketchDrawingState_2DBaseState.OnPropertyButtonClicked -= OnPropertyButtonClickListener;
            SketchDrawingState_2DBaseState.OnPropertyButtonClicked += OnPropertyButtonClickListener;

            // Broken tangent mode passes an empty key, while the other modes play the spline
            // tutorial.
            if (DrawingManager.SketchTangentMode == TangentMode.Broken)
            {
                PlayFirstTimeTutorialVideo("");
                return;
            }

            PlayFirstTimeTutorialVideo("2DTool_Spline");
        }

        public override void Update()
        {
            base.Update();

            if ( UICanvasHelper.IsPointerOnUI("UI") )
            {
                return;
            }

            if ( PopupGenerator.IsPopupDisplaying == false && Input.GetKeyDown(KeyCode.Escape) )
            {
                return;
            }

            // Touch counts above one are ignored, so multi-finger gestures do not add points.
            if ( Input.GetMouseButtonDown(0) && Input.touchCount <= 1 )
            {
                // The elapsed time is measured against the previous click before the timestamp is
                // overwritten.
                float clickElapsedTime = Time.unscaledTime - _lastDrawingClickTime;
                _lastDrawingClickTime = Time.unscaledTime;
                CurrentMovingCPoint = null;

                var needToUpdateChanges = false;
                var ray = SketchCameraManager.Instance.SketchCamera.ScreenPointToRay(UnityEngine.Input.mousePosition);

                if (UnityEngine.Physics.Raycast(ray, out UnityEngine.RaycastHit hit, UnityEngine.Mathf.Infinity,
                    UnityEngine.LayerMask.GetMask("3DScene")))
                {
                    var snapInfo = SnapToGrid(hit.point);
                    // With grid snapping on, the ray is cast again from 2 units before the snapped
                    // position along the same direction. The tag check then reflects what lies
                    // under the snapped spot, and the click is dropped if nothing is there.
                    if (DrawingManager.SnapToGrid && !UnityEngine.Physics.Raycast(new Ray(snapInfo.position - ray.direction * 2, ray.direction), out hit, UnityEngine.Mathf.Infinity,
                            UnityEngine.LayerMask.GetMask("3DScene")))
                        return;

                    if (hit.collider.gameObject.CompareTag("DrawingSurface"))
                    {
                        // The nodes of the last and second-last points are passed to the helper,
                        // or null when those slots are empty, so the first click of a shape
                        // creates a node with no predecessor.
                        var newNodeInfo = AddSinglePointToGraphAndSceneWithEdge(FocusedSurface, snapInfo.position, CachedLastAddedCPoint == null ? null : CachedLastAddedCPoint.RefNodeData, CachedSecondLastAddedCPoint == null ? null : CachedSecondLastAddedCPoint.RefNodeData);
                        FocusObj = newNodeInfo._cPoint.gameObject;

                        this.LastAddedCPoint = newNodeInfo._cPoint;
                        // Going through the setter pushes the former last point into the
                        // second-last slot.
                        CachedLastAddedCPoint = LastAddedCPoint;
                    }
                    else if (hit.collider.gameObject.CompareTag("ControlPoint"))
                    {
                        // Prevent accidental self-close when the press lands on the previous anchor
                        // right after the user has just created the shape with a rapid first click.
                        if (LastAddedCPoint != null && clickElapsedTime < RapidClickFinishGuardSeconds)
                        {
                            return;
                        }

                        FocusObj = hit.collider.gameObject;
                        Debug.Log("Clicked Existing Node");
                        if (LastAddedCPoint != null)
                        {
                            var cAdded = LastAddedCPoint.GetComponent<CPoint>();
                            var cToBeConnected = FocusObj.GetComponent<CPoint>();

                            // Clicking the point that was just added finishes the shape without
                            // adding an edge.
                            if (cAdded.UniqueNodeId == cToBeConnected.UniqueNodeId)
                            {
                                FinishDrawingCurrentLine();
                                needToUpdateChanges = true;
                            }
                            else
                            {
                                // An edge is added only if the clicked point is not already a
                                // neighbour. In both cases the shape is finished afterwards.
                                if (!cToBeConnected.RefNodeData.ConnectedNeighbors.Contains(cAdded.UniqueNodeId))
                                {
                                    // A straight edge with zero tangents is used in Broken mode or
                                    // when only one point exists. Otherwise the tangent action
                                    // receives the second-last, last and clicked points. Each
                                    // action is run, recorded in history and then announced, in
                                    // that order.
                                    if (DrawingManager.SketchTangentMode == TangentMode.Broken || CachedSecondLastAddedCPoint == null )
                                    {
                                        var action = new SketchAction_AddOrUpdateEdge(DrawingManager.CurrentSketchSurface, cAdded.UniqueNodeId, cToBeConnected.UniqueNodeId, Vector3.zero, Vector3.zero);
                                        action.InstantExecute();
                                        action.ApplyToHistory();
                                        action.NotifyChanges();
                                    }
                                    else
                                    {
                                        var action = new SketchAction_AddAndUpdateEdgeTangents(FocusedSurface, CachedSecondLastAddedCPoint.UniqueNodeId, CachedLastAddedCPoint.UniqueNodeId, cToBeConnected.UniqueNodeId);
                                        action.InstantExecute();
                                        action.ApplyToHistory();
                                        action.NotifyChanges();
                                    }
                                }
                                FinishDrawingCurrentLine();
                                needToUpdateChanges = true;
                            }
                        }
                        else
                        {
                            // With no shape in progress, the clicked point becomes the start of a
                            // new shape. The return skips the mesh rebuild and the extrusion
                            // check, because nothing changed.
                            var CPointToBeConnected = FocusObj.GetComponent<CPoint>();
                            this.CachedLastAddedCPoint = this.LastAddedCPoint = CPointToBeConnected;
                            return;
                        }
                    }

                    // The polygon mesh is rebuilt after a point is added or a shape is closed.
                    SketchOnSurface.RebuildPolyMeshOnCurrentSurface();

                    // OnPointAdded fires only when the shape was not just finished, and it
                    // receives the surface's painted point count.
                    if (!needToUpdateChanges)
                        OnPointAdded?.Invoke(FocusedSurface.PaintedCPoints.Count);

                    // After FinishDrawingCurrentLine the history is reset to null, so the
                    // extrusion check runs only for plain point additions.
                    if ( CachedLastAddedCPoint != null )
                    {
                        // If the new node changes the split map of an extruded shape and the user
                        // has not yet allowed it, a popup asks. Allowing sets the permission,
                        // while disallowing undoes the last action and clears the modified flag.
                        if ( ValidateExtrudedSplitMapChanges(new List<string>() { CachedLastAddedCPoint.RefNodeData.UniqueID }) )
                        {
                            if (IsUserAllowingChange == false)
                            {
                                ShowExtrudedShapeModifiedWarningPopup( () => {
                                    // Allow
                                    SetUserAllowChange(true);
                                }, () => {
                                    // Disallow
                                    SketchRecordsManager.Instance.TryUndoAction(true);
                                    SetExtrudedShapeModifiedFlag(false);
                                }); 
                            }
                        }
                    }
                }
                else
                {
                    if (FocusObj)
                    {
                        if (Input.GetMouseButtonUp(0) && Input.touchCount <= 1)
                        {
                            SketchOnSurface.RebuildSplinesOnCurrentSurface();
                            SketchDrawingState_2DBaseState.OnShapeFinished?.Invoke();

                            FocusObj = null;
                        }
                    }
                }
            }

            // This preview runs every frame, clicked or not, for as long as a point is pending.
            if ( LastAddedCPoint != null )
            {
                if ( Input.touchCount <= 1 )
                {
                    if (PhysicsHelper.RaycastDidHit(
                        SketchCameraManager.Instance.SketchCamera.ScreenPointToRay(UnityEngine.Input.mousePosition),
                        "DrawingSurface", out UnityEngine.RaycastHit hit))
                    {
                        var snapInfo = SnapToGrid(hit.point);
                        // The angle readout needs three points, so with a second-last point the
                        // real previous segment is used.
                        if (CachedSecondLastAddedCPoint != null)
                        {
                            GraphDimensionManager.Instance.DrawLineByPosition_Frame(LastAddedCPoint.transform.position, snapInfo.position);
                            GraphDimensionManager.Instance.DrawLineDimensionByPositions_Frame(LastAddedCPoint.transform.position, snapInfo.position, DrawingManager.CurrentSketchSurface.transform, 1f);
                            GraphDimensionManager.Instance.DrawLineAngles_Frame(CachedSecondLastAddedCPoint.transform.position, LastAddedCPoint.transform.position, snapInfo.position, DrawingManager.CurrentSketchSurface.transform);
                        }
                        else
                        {
                            // With only one point, a point one unit along the surface's right axis
                            // stands in for the previous point, so the first segment's angle is
                            // measured from that axis.
                            var substituteForPrevPoint = LastAddedCPoint.transform.position + DrawingManager.CurrentSketchSurface.transform.right;
                            GraphDimensionManager.Instance.DrawLineByPosition_Frame(LastAddedCPoint.transform.position, snapInfo.position);
                            GraphDimensionManager.Instance.DrawLineDimensionByPositions_Frame(LastAddedCPoint.transform.position, snapInfo.position, DrawingManager.CurrentSketchSurface.transform, 1f);
                            GraphDimensionManager.Instance.DrawLineAngles_Frame(substituteForPrevPoint, LastAddedCPoint.transform.position, snapInfo.position, DrawingManager.CurrentSketchSurface.transform);
                        }

                        // A turquoise indicator marks a snapped cursor and a charcoal one marks a
                        // free cursor.
                        if (snapInfo.isSnapped)
                            GraphDimensionManager.Instance.DrawMouseIndicator_Frame(snapInfo.position, 0.1f, DrawingManager.CurrentSketchSurface.transform, SketchDrawingResourceManager.ME_Turquoise);
                        else
                            GraphDimensionManager.Instance.DrawMouseIndicator_Frame(snapInfo.position, 0.1f, DrawingManager.CurrentSketchSurface.transform, SketchDrawingResourceManager.ME_Charcoal);                        
                    }
                }
            }
        }

        public void FinishDrawingCurrentLine()
        {
            ResetStateVariables();
            // The event fires after the reset, so its listeners see an empty history.
            OnShapeFinished?.Invoke();
        }

        void OnPropertyButtonClickListener()
        {
            FinishDrawingCurrentLine();
        }

        public override void Exit()
        {
            base.Exit();

            SketchDrawingState_2DBaseState.OnPropertyButtonClicked -= OnPropertyButtonClickListener;
        }

        /// <summary>
        /// Setting CachedLastAddedCPoint to null also clears the second-last slot through the
        /// setter.
        /// </summary>
        public override void ResetStateVariables()
        {
            base.ResetStateVariables();
            this.LastAddedCPoint = null;
            CachedLastAddedCPoint = null;
            FocusObj = null;
        }
    }
}

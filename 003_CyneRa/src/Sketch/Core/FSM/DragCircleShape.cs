/*
 * Turns presses, drags and clicks on the drawing surface into a circle on the current sketch
 * surface. The circle is sampled as a ring of points and handed to the base state's spline
 * reconstruction. Each frame, Update reads the mouse: a press records a grid-snapped point,
 * holding moves the latest point, and release computes the centre and radius for the active
 * sub-mode before building the ring and rebuilding the surface mesh. The sub-mode arrives through
 * OnChangeDrawingMode, which Enter subscribes to and Exit unsubscribes from. Dimension previews
 * are drawn while dragging, and for every placed point in three-point mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyneRa.Common;
using Sketch.Components;
using Sketch.Helper;
using Unity.Mathematics;
using UnityEngine;
using Sketch.Components.UI;

namespace Sketch.Core.FSM
{
    public class DragCircleShape : SketchDrawingState_2DBaseState
    {
        public override string TutorialKey => "2DTool_Circle";

        /// <summary>
        /// Picks the construction rule used on release: default(SubDrawingMode) means centre then
        /// edge point, TwoPointCircle means diameter ends, and ThreePointCircle means a circle
        /// through three points. None makes Update drop all input.
        /// </summary>
        public SubDrawingMode circleMode;
        /// <summary>
        /// Set on press or hold and cleared on finalize, on None, or when a hold finds no points;
        /// it gates HandleDragging.
        /// </summary>
        private bool _isDragging = false;
        
        public DragCircleShape(SketchStateType _nextState) :
            base(_nextState)
        {
            StateType = SketchStateType.DragCircleShape;
        }

        public override void Enter()
        {
            base.Enter();
        
            RefreshGraphTracking();

            // Removing the handler before adding it keeps repeated Enter calls from subscribing
            // SetCircleSubType twice.
            SketchDrawingState_2DBaseState.OnChangeDrawingMode -= SetCircleSubType;
            SketchDrawingState_2DBaseState.OnChangeDrawingMode += SetCircleSubType;
            
            PlayFirstTimeTutorialVideo("");
        }

        public override void Update()
        {
            base.Update();

            // Leaving the sub-mode at None discards any half-placed points every frame.
            if (circleMode == SubDrawingMode.None)
            {
                DrawingCandidateCorners.Clear();
                _isDragging = false;
                return;
            }

            // Block raw screen-space touches that land over a UI canvas.
            if (UICanvasHelper.IsPointerOnUI("UI"))
                return;

            // === MOUSE DOWN: First click - place first corner ===
            if (Input.GetMouseButtonDown(0) && Input.touchCount <= 1)
            {
                // A press that misses the surface adds no point, but still sets dragging; the next
                // hold frame then sees zero points and clears it.
                if (Helper.PhysicsHelper.RaycastDidHit(Camera.main.ScreenPointToRay(Input.mousePosition), "DrawingSurface",
                        out var hit))
                {
                    var snap = SnapToGrid(hit.point);
                    Vector3 first = snap.position;
                    DrawingCandidateCorners.Add(first);
                }

                _isDragging = true;
            }
            // === MOUSE MOVE: Update preview ===
            else if (Input.GetMouseButton(0) && Input.touchCount <= 1)
            {
                // Block preview updates when mouse ended over UI
                if (UICanvasHelper.IsPointerOnUI("UI"))
                    return;
                    
                if (DrawingCandidateCorners.Count == 0)
                {
                    _isDragging = false;
                    return;
                }

                // In three-point mode, holding moves nothing until the third press has added a
                // third point; from then on it drags that third point.
                if (circleMode == SubDrawingMode.ThreePointCircle && DrawingCandidateCorners.Count < 3)
                {
                    return;
                }

                if (Helper.PhysicsHelper.RaycastDidHit(Camera.main.ScreenPointToRay(Input.mousePosition), "DrawingSurface",
                        out var hit))
                {
                    var snap = SnapToGrid(hit.point);
                    
                    if (circleMode == SubDrawingMode.ThreePointCircle)
                    {
                        DrawingCandidateCorners[2] = snap.position;
                    }
                    else
                    {
                        // The first hold frame appends the second point, and later frames
                        // overwrite it. A quick click leaves one point, so the next press supplies
                        // the second point instead.
                        if (DrawingCandidateCorners.Count == 1)
                            DrawingCandidateCorners.Add(snap.position);
                        else
                            DrawingCandidateCorners[1] = snap.position;
                    }
                }

                _isDragging = true;
            }
            // === MOUSE UP: Second click - finalize ===
            else if (Input.GetMouseButtonUp(0) && Input.touchCount <= 1)
            {
                // Release without enough points keeps the placed points, so separate clicks can
                // build the circle over several presses.
                if (DrawingCandidateCorners.Count < 2)
                {
                    return;
                }
                if (DrawingCandidateCorners.Count < 3 && circleMode == SubDrawingMode.ThreePointCircle)
                {
                    return;
                }

                List<float3> coords = new List<float3>();

                // The finished circle always lies in the plane of this surface's right and forward
                // axes, whatever plane the picked points span.
                Transform referenceFrame = DrawingManager.CurrentSketchSurface.transform;
                Vector3 centerPos = Vector3.zero;
                float radius = 1;
                
                if (circleMode == default(SubDrawingMode))
                {
                    centerPos = DrawingCandidateCorners[0];
                    // Example: centre (0,0,0) and edge point (3,0,4) give radius 5.
                    radius = Vector3.Distance(centerPos, DrawingCandidateCorners[1]);
                }
                else if (circleMode == SubDrawingMode.TwoPointCircle)
                {
                    Vector3 p1 = DrawingCandidateCorners[0];
                    Vector3 p2 = DrawingCandidateCorners[1];
                    // Example: p1 (0,0,0) and p2 (4,0,0) give centre (2,0,0) and radius 2.
                    centerPos = p1 + (p2 - p1) * 0.5f;
                    radius = Vector3.Distance(p1, p2) * 0.5f;
                }
                else if (circleMode == SubDrawingMode.ThreePointCircle)
                {
                    if (DrawingCandidateCorners.Count == 3)
                    {
                        Vector3 p1 = DrawingCandidateCorners[0];
                        Vector3 p2 = DrawingCandidateCorners[1];
                        Vector3 p3 = DrawingCandidateCorners[2];

                        // Solves for the circumcentre as p1 + s·edge1 + t·edge2, which is equally
                        // distant from all three points. Example: p1 (0,0,0), p2 (2,0,0), p3
                        // (0,0,2) give d1 = d2 = 4, dot = 0, det = 16 and s = t = 0.5, so the
                        // centre is (1,0,1) and the radius is √2.
                        Vector3 edge1 = p2 - p1;
                        Vector3 edge2 = p3 - p1;

                        float d1 = Vector3.Dot(edge1, edge1);
                        float d2 = Vector3.Dot(edge2, edge2);
                        float dot = Vector3.Dot(edge1, edge2);

                        // Collinear or coincident points make det zero. invDet then becomes
                        // infinite and the centre comes out NaN or infinite, which the radius
                        // check below rejects.
                        float det = d1 * d2 - dot * dot;
                        float invDet = 0.5f / det;

                        float s = invDet * d2 * (d1 - dot);
                        float t = invDet * d1 * (d2 - dot);

                        centerPos = p1 + edge1 * s + edge2 * t;
                        radius = Vector3.Distance(centerPos, p1);
                    }
                }

                // Circles that are too small or degenerate are dropped, and the whole placement
                // resets.
                if (radius < 0.1f || float.IsNaN(radius) || float.IsInfinity(radius))
                {
                    DrawingCandidateCorners.Clear();
                    FocusObj = null;
                    _isDragging = false;
                    return;
                }

                Vector3 axisX = referenceFrame.right * radius;
                Vector3 axisZ = referenceFrame.forward * radius;

                // Steps of 0.3 radians sample about 21 points, from 0 to about 6.0 radians. The
                // start point is not repeated at the end.
                for (float angle = 0; angle < 2 * Mathf.PI; angle += 0.3f)
                {
                    Vector3 offset = Mathf.Cos(angle) * axisX + Mathf.Sin(angle) * axisZ;
                    Vector3 pos = centerPos + offset;
                    coords.Add(pos);
                }

                // The ring replaces the picked points, because ReconstructSplineFromCorners reads
                // DrawingCandidateCorners.
                DrawingCandidateCorners.Clear();
                foreach (var point in coords)
                {
                    DrawingCandidateCorners.Add(point);
                }

                // Reverses the sampling order, so the points run from the highest angle back to 0.
                DrawingCandidateCorners.Reverse();
                
                List<CPoint> fitResult = ReconstructSplineFromCorners();
                
                FocusObj = null;

                // The mesh is rebuilt before the corners are cleared and dragging is reset, so the
                // next press starts a new circle.
                SketchOnSurface.RebuildPolyMeshOnCurrentSurface();
                DrawingCandidateCorners.Clear();
                _isDragging = false;

                if (fitResult != null && fitResult.Count > 0)
                {
                    // Warns only when the new spline's node ids would change extruded shapes and
                    // the user hasn't already allowed such changes. Accepting sets that
                    // permission; declining undoes the action and clears the modified flag.
                    if (ValidateExtrudedSplitMapChanges(fitResult.Select(x => x.UniqueNodeId).ToList())
                        && !SketchDrawingState_2DBaseState.IsUserAllowingChange)
                    {
                        ShowExtrudedShapeModifiedWarningPopup(
                            () => SketchDrawingState_2DBaseState.SetUserAllowChange(true),
                            () =>
                            {
                                SketchRecordsManager.Instance.TryUndoAction(true);
                                SketchDrawingState_2DBaseState.SetExtrudedShapeModifiedFlag(false);
                            });
                    }
                }
            }

            // Preview dimension lines on each drag frame (before release)
            if (_isDragging)
            {
                // Runs after the input branches, so it previews the points as they stand after
                // this frame's press or drag.
                HandleDragging();
            }

            // Always preview dimensions for 3-point circle (mouse click style)
            if (circleMode == SubDrawingMode.ThreePointCircle)
            {
                // Marks every placed point, even when the mouse is not held, because three-point
                // circles are built from separate clicks.
                foreach (var corner in DrawingCandidateCorners)
                {
                    GraphDimensionManager.Instance.DrawMouseIndicator_Frame(corner, 0.1f,
                        DrawingManager.CurrentSketchSurface.transform,
                        SketchDrawingResourceManager.ME_Turquoise);
                }
                if (DrawingCandidateCorners.Count == 3)
                {
                    GraphDimensionManager.Instance.DrawCircleDimensionsFrom3Points_Frame(
                        DrawingCandidateCorners[0], DrawingCandidateCorners[1], DrawingCandidateCorners[2],
                        DrawingManager.CurrentSketchSurface.transform, 0.5f);
                }
                else if (PlatformDetectionHelper.UseMouseInput && DrawingCandidateCorners.Count == 2
                    && PhysicsHelper.RaycastDidHit(Camera.main.ScreenPointToRay(Input.mousePosition), "DrawingSurface", out var threeHit))
                {
                    var snap = SnapToGrid(threeHit.point);
                    GraphDimensionManager.Instance.DrawMouseIndicator_Frame(snap.position, 0.1f,
                        DrawingManager.CurrentSketchSurface.transform,
                        SketchDrawingResourceManager.ME_Turquoise);
                    GraphDimensionManager.Instance.DrawCircleDimensionsFrom3Points_Frame(
                        DrawingCandidateCorners[0], DrawingCandidateCorners[1], snap.position,
                        DrawingManager.CurrentSketchSurface.transform, 0.5f);
                }
            }
        }
        
        public override void Exit()
        {
            // Unsubscribing here stops mode changes from reaching this state while another state
            // is active.
            SketchDrawingState_2DBaseState.OnChangeDrawingMode -= SetCircleSubType;
            base.Exit();
        }

        /// <summary>
        /// Called while the user is actively dragging — draws dimension lines on every frame
        /// before finalisation, so the user can see the live circle measurements.
        /// </summary>
        private void HandleDragging()
        {
            // Without mouse input, three-point circles get no drag preview
            if (!PlatformDetectionHelper.UseMouseInput && circleMode == SubDrawingMode.ThreePointCircle)
            {
                return;
            }

            DrawCircleDimensions(true);
        }

        private void SetCircleSubType(SubDrawingMode mode)
        {
            // Ignores sub-modes that belong to other tools, so circleMode only ever holds a circle
            // mode or None.
            if (mode != SubDrawingMode.None && mode != default(SubDrawingMode)
                && mode != SubDrawingMode.TwoPointCircle && mode != SubDrawingMode.ThreePointCircle)
            {
                return;
            }
            
            if (mode == SubDrawingMode.None)
            {
                DrawingCandidateCorners.Clear();
                _isDragging = false;
            }

            circleMode = mode;
        }

        private void DrawCircleDimensions(bool closed)
        {
            // Only centre and two-point modes are drawn here; three-point previews are drawn
            // directly in Update.
            if (DrawingCandidateCorners.Count() == 2)
            {
                if (circleMode == default(SubDrawingMode))
                {
                    GraphDimensionManager.Instance.DrawCircleDimensionsFromCentre_Frame(DrawingCandidateCorners[0], DrawingCandidateCorners[1],
                        DrawingManager.CurrentSketchSurface.transform, 0.5f);
                }
                else if (circleMode == SubDrawingMode.TwoPointCircle )
                {
                    GraphDimensionManager.Instance.DrawCircleDimensionsFrom2Points_Frame(DrawingCandidateCorners[0], DrawingCandidateCorners[1],
                        DrawingManager.CurrentSketchSurface.transform, 0.5f);
                }
            }
        }
    }
}

/*
 * Builds a rectangle on the current sketch surface in one of three sub-modes, driven by mouse
 * presses, drags and releases. In two-point mode, the press sets one corner and the drag sets the
 * opposite corner. In centre-drag mode, the press sets the centre and the drag sets a corner
 * mirrored through it. In three-point mode, two clicks fix one edge and a third press-drag sets
 * the width. All modes share the DrawingCandidateCorners list, which holds four corners in loop
 * order once the shape is complete. On release that list is turned into splines, the surface mesh
 * is rebuilt, and the list is cleared. The sub-mode arrives through the OnChangeDrawingMode event
 * only while the state is entered.
 */
using CyneRa.Common;
using Sketch;
using Sketch.Components;
using Sketch.Components.UI;
using Sketch.Helper;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Splines;

namespace Sketch.Core.FSM
{
    public class DragRectangleShape : SketchDrawingState_2DBaseState
    {
        private bool _isDragging = false;

        public override string TutorialKey => "2DTool_Rectangle";

        /// <summary>
        /// This field selects which corner construction Update and the preview use. The value None
        /// suspends drawing and clears any shape in progress.
        /// </summary>
        public SubDrawingMode rectangleMode = SubDrawingMode.TwoPointRectangle;

        /// <summary>
        /// This holds the first corner placed. In centre-drag mode it stays fixed as the centre
        /// that the dragged corner is mirrored through.
        /// </summary>
        private Vector3 _centrePosition = Vector3.zero;
        public DragRectangleShape(SketchStateType _nextState) : base(_nextState)
        {
            StateType = SketchStateType.DragRectangleShape;
        }

        public override void Enter()
        {
            base.Enter();
            RefreshGraphTracking();
            OnChangeDrawingMode -= SetRectangleSubType;
            OnChangeDrawingMode += SetRectangleSubType;
            PlayFirstTimeTutorialVideo("");
        }

        /// <summary>
        /// The mode event is shared with other tools, so any mode that is not a rectangle mode or
        /// None is ignored. Switching to None drops the shape in progress.
        /// </summary>
        private void SetRectangleSubType(SubDrawingMode mode)
        {
            if (mode != SubDrawingMode.None &&
                mode != SubDrawingMode.CenterDragRectangle &&
                mode != SubDrawingMode.TwoPointRectangle &&
                mode != SubDrawingMode.ThreePointRectangle)
            {
                return;
            }

            rectangleMode = mode;

            if (rectangleMode == SubDrawingMode.None)
            {
                DrawingCandidateCorners.Clear();
                _isDragging = false;
                _centrePosition = Vector3.zero;
            }
        }

        public override void Update()
        {
            base.Update();

            // While the mode is None, every frame discards any partial input, so nothing carries
            // over once a rectangle mode is chosen again.
            if (rectangleMode == SubDrawingMode.None)
            {
                DrawingCandidateCorners.Clear();
                _isDragging = false;
                _centrePosition = Vector3.zero;
                return;
            }

            // This check comes before all input branches and the previews, so a pointer over the
            // UI blocks every input branch and preview in that frame.
            if (UICanvasHelper.IsPointerOnUI("UI"))
            {
                return;
            }

            if (Input.GetMouseButtonDown(0) && Input.touchCount <= 1)
            {
                // The press also accepts hits on control points, so a corner can start on an
                // existing point.
                if (PhysicsHelper.RaycastDidHitAny(SketchCameraManager.Instance.SketchCamera.ScreenPointToRay(Input.mousePosition), new List<string>{"DrawingSurface", "ControlPoint"}, out RaycastHit hit))
                {
                    var snapWorldPos = SnapToGrid(hit.point);
                    // This is the third click of a three-point rectangle, and the cursor now sets
                    // the width off the fixed first edge.
                    if (rectangleMode == SubDrawingMode.ThreePointRectangle && DrawingCandidateCorners.Count >= 2)
                    {
                        var corners = ComputeThreePointFinalCorners(snapWorldPos.position);

                        // The first third press appends corners 2 and 3. Later presses only
                        // overwrite them, so the list stays at four.
                        if (DrawingCandidateCorners.Count == 2)
                        {
                            DrawingCandidateCorners.Add(corners.finalCornerThree);
                            DrawingCandidateCorners.Add(corners.finalCornerFour);
                        }
                        else
                        {
                            DrawingCandidateCorners[2] = corners.finalCornerThree;
                            DrawingCandidateCorners[3] = corners.finalCornerFour;
                        }
                    }
                    else
                    {
                        // In three-point mode this branch places the first two clicks. In the
                        // other modes it places the pivot or the centre.
                        DrawingCandidateCorners.Add(snapWorldPos.position);
                        _centrePosition = DrawingCandidateCorners[0];
                    }
                }

                // Start dragging
                _isDragging = true;
            }
            else if (Input.GetMouseButton(0) && Input.touchCount <= 1)
            {
                if (DrawingCandidateCorners.Count == 0)
                {
                    _isDragging = false;
                    return;
                }
                // Continue dragging
                if (rectangleMode == SubDrawingMode.ThreePointRectangle && DrawingCandidateCorners.Count < 4)
                {
                    return;
                }

                Ray ray = SketchCameraManager.Instance.SketchCamera.ScreenPointToRay(Input.mousePosition);
                if (PhysicsHelper.RaycastDidHit(ray, "DrawingSurface", out RaycastHit hit))
                {
                    var snapWorldPos = SnapToGrid(hit.point);
                    if (rectangleMode == SubDrawingMode.ThreePointRectangle)
                    {
                        var corners = ComputeThreePointFinalCorners(snapWorldPos.position);
                        DrawingCandidateCorners[2] = corners.finalCornerThree;
                        DrawingCandidateCorners[3] = corners.finalCornerFour;
                    }
                    else if (DrawingCandidateCorners.Count == 1)
                    {
                        DrawingCandidateCorners.Add(snapWorldPos.position);
                        DrawingCandidateCorners.Add(snapWorldPos.position);
                        DrawingCandidateCorners.Add(snapWorldPos.position);
                    }
                    else if (rectangleMode == SubDrawingMode.TwoPointRectangle)
                    {
                        var localTransform = DrawingManager.CurrentSketchSurface.transform;


                        // The rectangle is built in surface-local space so that its sides follow
                        // the surface axes. Example: pivot (0,0,0) and drag (2,0,1) give corner 1
                        // at (0,0,1) and corner 3 at (2,0,0), so the order 0, 1, 2, 3 forms a
                        // loop.
                        var pivotPos = localTransform.InverseTransformPoint(DrawingCandidateCorners[0]);
                        DrawingCandidateCorners[2] = snapWorldPos.position;

                        var localDragPos = localTransform.InverseTransformPoint(DrawingCandidateCorners[2]);
                        // The local y of the mixed corners is set to 0, which puts those corners
                        // on the plane where the surface's local y is 0.
                        var localCorner3 = new Vector3(pivotPos.x, 0, localDragPos.z);
                        var localCorner4 = new Vector3(localDragPos.x, 0, pivotPos.z);

                        DrawingCandidateCorners[1] = localTransform.TransformPoint(localCorner3);
                        DrawingCandidateCorners[3] = localTransform.TransformPoint(localCorner4);
                    }
                    else if (rectangleMode == SubDrawingMode.CenterDragRectangle)
                    {
                        Debug.Log("Center Drag");
                        var localTransform = DrawingManager.CurrentSketchSurface.transform;

                        DrawingCandidateCorners[2] = snapWorldPos.position;
                        // The pivot is the drag point mirrored through the centre. Example: centre
                        // (1,0,1) and drag (3,0,2) give a pivot of (-1,0,0).
                        DrawingCandidateCorners[0] = _centrePosition + (_centrePosition - DrawingCandidateCorners[2]);

                        var pivotPos = localTransform.InverseTransformPoint(DrawingCandidateCorners[0]);
                        var localDragPos = localTransform.InverseTransformPoint(DrawingCandidateCorners[2]);
                        var localCorner3 = new Vector3(pivotPos.x, 0, localDragPos.z);
                        var localCorner4 = new Vector3(localDragPos.x, 0, pivotPos.z);

                        DrawingCandidateCorners[1] = localTransform.TransformPoint(localCorner3);
                        DrawingCandidateCorners[3] = localTransform.TransformPoint(localCorner4);
                    }
                }


                _isDragging = true;
            }
            else if (Input.GetMouseButtonUp(0) && Input.touchCount <= 1)
            {
                // Releasing after the first or second three-point click keeps those points for the
                // next click.
                if (rectangleMode == SubDrawingMode.ThreePointRectangle && DrawingCandidateCorners.Count < 4)
                {
                    return;
                }
                // End dragging
                if (DrawingCandidateCorners.Count >= 4)
                {
                    var edgeOne = Vector3.Distance(DrawingCandidateCorners[0], DrawingCandidateCorners[1]);
                    var edgeTwo = Vector3.Distance(DrawingCandidateCorners[1], DrawingCandidateCorners[2]);
                    if (edgeOne < 0.1f || edgeTwo < 0.1f)
                    {
                        //To small rectangle dimensions
                        DrawingCandidateCorners.Clear();
                        FocusObj = null;
                        _isDragging = false;
                        return;
                    }
                }
                // This is set before the splines are rebuilt. In Unity Splines, Broken mode lets a
                // knot's two tangents differ, which allows sharp corners.
                DrawingManager.SketchTangentMode = TangentMode.Broken;
                var candidateSplines = ReconstructSplineFromCorners();

                FocusObj = null;
                SketchOnSurface.RebuildPolyMeshOnCurrentSurface();
                DrawingCandidateCorners.Clear();
                _isDragging = false;

                // If the new splines touch an extruded shape and changes are not yet allowed, a
                // popup asks. Accepting allows changes, and declining undoes the last recorded
                // action and clears the modified flag.
                if (candidateSplines != null && candidateSplines.Count > 0)
                {
                    var changedSplitIndices = candidateSplines.Select(x => x.UniqueNodeId).ToList();
                    if (ValidateExtrudedSplitMapChanges(changedSplitIndices))
                    {
                        if (!IsUserAllowingChange)
                        {
                            // show check if use want modify shape
                            ShowExtrudedShapeModifiedWarningPopup(
                                () =>
                                {
                                    SetUserAllowChange(true);
                                },
                                () =>
                                {
                                    SketchRecordsManager.Instance.TryUndoAction(true);
                                    SetExtrudedShapeModifiedFlag(false);
                                }
                                );
                        }
                    }
                }
            }

            if (_isDragging)
            {
                HandleDragging();
            }

            // The three-point previews follow the cursor between clicks, when no button needs to
            // be held.
            if (rectangleMode == SubDrawingMode.ThreePointRectangle)
            {
                foreach (var cornerPoint in DrawingCandidateCorners)
                {
                    GraphDimensionManager.Instance.DrawMouseIndicator_Frame(cornerPoint, 0.1f, DrawingManager.CurrentSketchSurface.transform, SketchDrawingResourceManager.ME_Turquoise);
                }

                #region  Pre Third Point
                // After the first click, a line and its length are drawn from that point to the
                // snapped cursor.
                if (DrawingCandidateCorners.Count == 1)
                {
                    Ray ray = UnityEngine.Camera.main.ScreenPointToRay(Input.mousePosition);
                    if (PhysicsHelper.RaycastDidHit(ray, "DrawingSurface", out RaycastHit hit))
                    {
                        var snapWorldPos = SnapToGrid(hit.point);
                        GraphDimensionManager.Instance.DrawMouseIndicator_Frame(snapWorldPos.position, 0.1f, DrawingManager.CurrentSketchSurface.transform, SketchDrawingResourceManager.ME_Turquoise);
                        GraphDimensionManager.Instance.DrawLineByPosition_Frame(DrawingCandidateCorners[0], snapWorldPos.position, 1);
                        GraphDimensionManager.Instance.DrawLineDimensionByPositions_Frame(DrawingCandidateCorners[0], snapWorldPos.position, DrawingManager.CurrentSketchSurface.transform, 1f, 0.5f, true);
                    }
                }

                #endregion Pre Third Point

                #region Post Third Point - Mouse
                // Follow mouse
                if (PlatformDetectionHelper.UseMouseInput && DrawingCandidateCorners.Count == 2)
                {
                    // After the second click, with mouse input only, the rectangle that a third
                    // click would make is previewed from the cursor.
                    Ray ray = UnityEngine.Camera.main.ScreenPointToRay(Input.mousePosition);
                    if (PhysicsHelper.RaycastDidHit(ray, "DrawingSurface", out RaycastHit hit))
                    {
                        var snapWorldPos = SnapToGrid(hit.point);
                        var corners = ComputeThreePointFinalCorners(snapWorldPos.position);
                        GraphDimensionManager.Instance.DrawMouseIndicator_Frame(snapWorldPos.position, 0.1f, DrawingManager.CurrentSketchSurface.transform, SketchDrawingResourceManager.ME_Turquoise);
                        GraphDimensionManager.Instance.DrawLineByPosition_Frame(DrawingCandidateCorners[1], corners.finalCornerThree, 1);
                        GraphDimensionManager.Instance.DrawLineByPosition_Frame(corners.finalCornerThree, corners.finalCornerFour, 1);
                        GraphDimensionManager.Instance.DrawLineByPosition_Frame(corners.finalCornerFour, DrawingCandidateCorners[0], 1);
                        GraphDimensionManager.Instance.DrawRectangleDimensions_Frame(DrawingCandidateCorners[0], corners.finalCornerFour, DrawingCandidateCorners[1], DrawingManager.CurrentSketchSurface.transform, -1f);

                    }
                }
                #endregion Post Third Point - Mouse
            }
        }

        /// <summary>
        /// Returns corners 2 and 3 for the fixed edge from corner 0 to corner 1. Only the cursor's
        /// offset perpendicular to that edge is kept. Example: corners (0,0,0) and (2,0,0) with the
        /// cursor at (5,0,3) give corners (2,0,3) and (0,0,3). The along-edge part 3 is dropped. If
        /// both corners coincide, the perpendicular is zero, so the projection is zero and the new
        /// corners fall back onto the edge points.
        /// </summary>
        private (Vector3 finalCornerThree, Vector3 finalCornerFour) ComputeThreePointFinalCorners(Vector3 thirdPointWorldPos)
        {
            var localTransform = DrawingManager.CurrentSketchSurface.transform;
            var Pos1 = localTransform.InverseTransformPoint(DrawingCandidateCorners[0]);
            var Pos2 = localTransform.InverseTransformPoint(DrawingCandidateCorners[1]);

            var edgeDir = Pos1 - Pos2;

            // Get perpendicular direction in the XZ plane
            var edgeDir2D = new Vector2(edgeDir.x, edgeDir.z);
            // Vector2.Perpendicular turns the edge 90 degrees counter-clockwise. The result is
            // still a line through corner 1, so the projection gives the same point whichever way
            // it faces.
            var perpendicular2D = Vector2.Perpendicular(edgeDir2D);
            var perpendicularDir = new Vector3(perpendicular2D.x, 0f, perpendicular2D.y);

            // The third point is made local through the current sketch surface, like the other
            // corners.
            var draggingPoint = localTransform.InverseTransformPoint(thirdPointWorldPos);

            // Project point to the perpendicular line passing through pos2
            var projected = Vector3.Project(draggingPoint - Pos2, perpendicularDir);
            // The same offset is applied to both edge ends, which keeps the shape a rectangle with
            // corners in loop order.
            draggingPoint = Pos2 + projected;
            var draggingPointCornerFour = Pos1 + projected;

            return (
                localTransform.TransformPoint(draggingPoint),
                localTransform.TransformPoint(draggingPointCornerFour)
            );
        }

        private void HandleDragging()
        {
            DrawLineDimensions(true);
        }

        public override void DrawLineDimensions(bool closed)
        {
            // A single point has no edge to draw.
            if (DrawingCandidateCorners == null || DrawingCandidateCorners.Count == 0 || DrawingCandidateCorners.Count == 1)
            {
                return;
            }

            if (rectangleMode == SubDrawingMode.CenterDragRectangle)
            {
                GraphDimensionManager.Instance.DrawCircleIndicator_Frame(_centrePosition, 0.05f, DrawingManager.CurrentSketchSurface.transform);
            }

            // With exactly two points, the loop runs once and draws the open edge between them.
            if (DrawingCandidateCorners.Count == 2)
            {
                for (int i = 0; i < DrawingCandidateCorners.Count - 1; i++)
                {
                    GraphDimensionManager.Instance.DrawLineByPosition_Frame(DrawingCandidateCorners[i], DrawingCandidateCorners[i + 1], 1);
                }
            }
            else if (DrawingCandidateCorners.Count > 2)
            {
                for (int i = 0; i < DrawingCandidateCorners.Count - 1; i++)
                {
                    GraphDimensionManager.Instance.DrawLineByPosition_Frame(DrawingCandidateCorners[i], DrawingCandidateCorners[i + 1], 1);
                }

                GraphDimensionManager.Instance.DrawLineByPosition_Frame(DrawingCandidateCorners[DrawingCandidateCorners.Count - 1], DrawingCandidateCorners[0], 1);
            }

            // Corners 0, 3 and 1 are passed as start, end and rotation reference for the
            // side-length labels.
            if (DrawingCandidateCorners.Count >= 4)
            {
                var StartCorner = DrawingCandidateCorners[0];
                var EndCorner = DrawingCandidateCorners[DrawingCandidateCorners.Count - 1];
                var RotationEntity = DrawingCandidateCorners[1];


                GraphDimensionManager.Instance.DrawRectangleDimensions_Frame(StartCorner, EndCorner, RotationEntity, DrawingManager.CurrentSketchSurface.transform, -1f);
                
                
            }
        }

        public override void Exit()
        {
            OnChangeDrawingMode -= SetRectangleSubType;
            base.Exit();
        }
    }
}

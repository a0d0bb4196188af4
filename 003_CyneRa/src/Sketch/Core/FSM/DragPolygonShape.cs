/*
 * Turns a press-drag-release on the drawing surface into a regular polygon: the press fixes the
 * centre, the drag sets the radius and the direction of the first vertex, and the release builds
 * the corners. DrawingCandidateCorners is the shared working list. During the drag it holds the
 * snapped centre and the snapped drag point, and those two values drive the preview drawn each
 * frame. On release the list is refilled with the polygon's corners and turned into splines by
 * ReconstructSplineFromCorners, and then the mesh is rebuilt. The side count arrives through the
 * OnSetPolygonSideCount event only while the state is entered.
 */
using CyneRa.Common;
using Sketch;
using Sketch.Components;
using Sketch.Components.UI;
using Sketch.Helper;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Sketch.Core.FSM
{
    public class DragPolygonShape : SketchDrawingState_2DBaseState
    {
        /// <summary>
        /// True from a press until the release, or until a held frame finds no centre. While it is
        /// true, each Update ends by drawing the preview dimensions.
        /// </summary>
        private bool _isDragging = false;

        public override string TutorialKey => "2DTool_Polygon";
        /// <summary>
        /// This is the raw surface hit of the press, while the stored first corner is its snapped
        /// copy. It is paired with _circumferenceHitPoint only to find the polygon's orientation.
        /// </summary>
        private Vector3 _centreHitPoint;
        private Vector3 _circumferenceHitPoint;
        private int _sideCount = 3;
        /// <summary>
        /// The preview writes a degree value into this field and the release path writes a radian
        /// value, so it is recomputed before every use.
        /// </summary>
        private float _rotatedAngle = 30;

        public DragPolygonShape(SketchStateType _nextState) : base(_nextState)
        {
            StateType = SketchStateType.DragPolygonShape;
        }

        public void OnSetNumberOfSides(int sideCount)
        {
            _sideCount = sideCount;
        }

        public override void Enter()
        {
            base.Enter();
            StateStage = Event.Update;
            RefreshGraphTracking();
            // Removing before adding keeps the handler registered once, even if Enter runs again
            // before Exit.
            OnSetPolygonSideCount -= OnSetNumberOfSides;
            OnSetPolygonSideCount += OnSetNumberOfSides;

            PlayFirstTimeTutorialVideo("");
        }

        public override void Update()
        {
            base.Update();
            if (Input.GetMouseButtonDown(0) && Input.touchCount <= 1)
            {
                if (UICanvasHelper.IsPointerOnUI("UI"))
                {
                    return;
                }


                // Start dragging
                Ray ray = UnityEngine.Camera.main.ScreenPointToRay(Input.mousePosition);
                // Only a surface hit starts a shape. A miss still sets _isDragging, and the next
                // held frame then finds no centre and resets it.
                if (PhysicsHelper.RaycastDidHit(ray, "DrawingSurface", out RaycastHit hit))
                {
                    var snapWorldPos = SnapToGrid(hit.point);
                    DrawingCandidateCorners.Add(snapWorldPos.position);
                    _centreHitPoint = hit.point;
                }

                _isDragging = true;
            }
            else if (Input.GetMouseButton(0) && Input.touchCount <= 1)
            {
                if (UICanvasHelper.IsPointerOnUI("UI"))
                {
                    return;
                }
                // No centre was recorded on the press, so there is nothing to drag from.
                if (DrawingCandidateCorners.Count == 0)
                {
                    _isDragging = false;
                    return;
                }
                Ray ray = UnityEngine.Camera.main.ScreenPointToRay(Input.mousePosition);
                if (PhysicsHelper.RaycastDidHit(ray, "DrawingSurface", out RaycastHit hit))
                {
                    var snapWorldPos = SnapToGrid(hit.point);
                    // The drag point is added once and then replaced each frame, so the list holds
                    // at most two points while dragging.
                    if (DrawingCandidateCorners.Count == 1)
                    {
                        DrawingCandidateCorners.Add(snapWorldPos.position);
                    }
                    else
                    {
                        DrawingCandidateCorners[1] = snapWorldPos.position;
                    }
                    _circumferenceHitPoint = snapWorldPos.position;
                }

                // Continue dragging
                _isDragging = true;
            }
            else if (Input.GetMouseButtonUp(0) && Input.touchCount <= 1)
            {
                // End dragging
                if (DrawingCandidateCorners.Count < 2)
                {
                    // A click with no drag draws nothing; its centre is dropped so the next press
                    // starts a fresh shape.
                    DrawingCandidateCorners.Clear();
                    _isDragging = false;
                    return;
                }


                var centrePosition = DrawingCandidateCorners[0];
                var radius = Vector3.Distance(centrePosition, DrawingCandidateCorners[1]);
                // The diameter must reach 0.1 units. For example, a radius of 0.04 gives 0.08, so
                // the press is dropped without building anything.
                if (radius * 2 < 0.1f)
                {
                    // Radius less than 10 centimeter tooo small
                    DrawingCandidateCorners.Clear();
                    FocusObj = null;
                    _isDragging = false;
                    return;
                }
                else
                {

                    DrawingCandidateCorners.Clear();
                    var tx = DrawingManager.CurrentSketchSurface.transform;
                    // The angle runs from the surface's right axis to the drag direction, in
                    // radians, about -up. Cross(right, forward) is -up in Unity, so positive
                    // angles turn right toward forward, the same sense as the cos/sin terms below.
                    // As a result the first corner lies along the drag direction.
                    _rotatedAngle = Mathf.Deg2Rad * Vector3.SignedAngle(tx.right, _circumferenceHitPoint - _centreHitPoint, -tx.up);
                    var polygonCorners = new List<Vector3>();
                    Vector3 vector_x = tx.right * radius;
                    Vector3 vector_y = tx.forward * radius;
                    // With 6 sides, each step is 60 degrees, which is about 1.047 radians.
                    var angle_delta = Mathf.Deg2Rad * (360f / _sideCount);
                    var currentAngle = 0f;

                    for (int i = 0; i < _sideCount; i++)
                    {
                        // Example: with 4 sides, radius 1 and a rotation of 0, the corners fall at
                        // centre+right, centre+forward, centre-right and centre-forward.
                        Vector3 cornerPos = centrePosition + (Mathf.Cos(currentAngle + _rotatedAngle) * vector_x) + (Mathf.Sin(currentAngle + _rotatedAngle) * vector_y);
                        polygonCorners.Add(cornerPos);
                        DrawingCandidateCorners.Add(cornerPos);
                        currentAngle += angle_delta;
                    }

                    // The corners are reversed so that the splines are rebuilt in the opposite
                    // winding to the one generated.
                    DrawingCandidateCorners.Reverse();
                    var candidateSplines = ReconstructSplineFromCorners();

                    FocusObj = null;
                    SketchOnSurface.RebuildPolyMeshOnCurrentSurface();
                    DrawingCandidateCorners.Clear();
                    _isDragging = false;

                    // If the new splines touch an extruded shape and the user has not already
                    // allowed changes, a popup asks. Accepting allows changes, and declining
                    // undoes the last recorded action and clears the modified flag.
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
            }

            if (_isDragging)
            {
                HandleDragging();
            }
        }

        public override void Exit()
        {
            OnSetPolygonSideCount -= OnSetNumberOfSides;
            base.Exit();
        }

        private void HandleDragging()
        {
            DrawPolygonDimensions(true);
        }

        public void DrawPolygonDimensions(bool closed)
        {
            if (DrawingCandidateCorners.Count() == 2)
            {
                // Here the angle is in degrees and measured about +up, which is the form passed to
                // the polygon dimension drawer.
                _rotatedAngle = Vector3.SignedAngle(DrawingManager.CurrentSketchSurface.transform.right, _circumferenceHitPoint - _centreHitPoint, DrawingManager.CurrentSketchSurface.transform.up);
                GraphDimensionManager.Instance.DrawPolygonDimensions_Frame(DrawingCandidateCorners[0], _sideCount, Vector3.Distance(DrawingCandidateCorners[0], DrawingCandidateCorners[1]), _rotatedAngle, DrawingManager.CurrentSketchSurface.transform, 0.5f);
            }
        }

    }
}

/*
 * A Unity singleton that draws dimension annotations on a sketch plane and manages one pending
 * permanent line constraint. The `_Frame` methods draw for a single frame. Shapes draws through
 * the camera passed to Init, inside `Draw.Command` blocks. Linefy polylines are drawn with the
 * sketch camera from SketchCameraManager and disposed one frame later by a coroutine. The
 * composite drawers (rectangle, circles, polygon) add their own geometry, then hand off to
 * DrawLineDimensionByPositions_Frame, which draws the extension lines, arrowed dimension line and
 * distance label. The `_Perm` path instantiates a constraint prefab and either confirms it at once
 * or holds it as the pending constraint until its confirmed or deleted event fires.
 */
using System.Collections;
using System.Collections.Generic;
using Linefy;
using Shapes;
using Sketch.Components;
using Sketch.Components.UI;
using Sketch.Data;
using Sketch.Helper;
using Sketch.UI;
using TMPro;
using UnityEngine;
using Draw = Shapes.Draw;

namespace Sketch.Core
{
    public class GraphDimensionManager : MonoBehaviour
    {
        /// <summary>
        /// Set by the first Awake. Any later instance destroys only its own component
        /// (Destroy(this)), not its GameObject.
        /// </summary>
        public static GraphDimensionManager Instance;
        #region Settings

        [Header("Text/border Settings")]
        public float defaultFontSize = 4.5f;
        public Vector2 defaultTextBorderSizeRect = new Vector2(1.5f, 0.7f);
        public float defaultTextBorderCornerRadius = 0.1f;

        [Header("Line Settings")] 
        public int defaultDimensionLineThickness = 2;
        /// <summary>
        /// Used for polygon edges, and multiplied by overrideThickness in DrawLineByPosition_Frame
        /// (default 1 gives 4).
        /// </summary>
        public int defaultPreviewLineThickness = 4;
        /// <summary>
        /// End cap applied only to the Shapes Draw.Line calls in DrawExtrudeDimensions_Frame.
        /// </summary>
        public LineEndCap defaultEndCapType;
        
        [Header("Angle Settings")]
        public float defaultAngleOffsetDist = 2f;
        /// <summary>
        /// Arcs and angle labels are skipped when the capped arc radius is not greater than this.
        /// </summary>
        public float defaultMinDistToDrawAngles = 0.5f;
        /// <summary>
        /// Extra distance past the arc radius at which the angle label is placed.
        /// </summary>
        public float defaultAngleLabelOffsetDist = 1f;

        /// <summary>
        /// Relies on Unity's implicit bool conversion for objects. It is false until Init is
        /// called, and also false once the camera object is destroyed.
        /// </summary>
        public bool Initialized => _currentDrawCam;
        public Camera CurrentDrawCam => _currentDrawCam;

        private Camera _currentDrawCam;

        #endregion

        #region Prefabs

        [Header("Prefabs")]
        [SerializeField] private GameObject _visualLineConstraintPrefab;

        #endregion

        #region Test

        [Header("Test Settings")] public float tempFacingRotAngle = 0;

        #endregion
        
        #region Runtime Objects
        
        /// <summary>
        /// Holds at most one constraint that has been placed but not yet confirmed. While it is
        /// set, DrawLineDimensionByPositions_Perm refuses to create another.
        /// </summary>
        public VisualLineConstraint CurrentActiveUnconfirmedConstraint { get; private set; }
        
        #endregion

        #region Unity Funcs

        private void Awake() {
            if (Instance != null) {
                Destroy(this);
                return;
            }

            Instance = this;
        }

        #endregion

        #region Init Funcs

        /// <summary>
        /// Stores the camera targeted by Shapes draw commands. The Linefy lines are drawn with
        /// SketchCameraManager's camera instead.
        /// </summary>
        public void Init(Camera cam) {
            _currentDrawCam = cam;
        }

        #endregion

        #region Correctly Oriented Grid Plane Versions

        /// <summary>
        /// Draws the dimension between the XZ projections of two plane points, with a 0.5 label
        /// offset and the label shown.
        /// </summary>
        public void DrawDimensionByNodes_Frame(SketchPlanePoint start, SketchPlanePoint end, Transform sketchPlane, float offset) {
            DrawLineDimensionByPositions_Frame(start.ToVec3_XZ, end.ToVec3_XZ, sketchPlane, offset, 0.5f, true);
        }

        /// <summary>
        /// Builds a fresh two-vertex polyline on every call and draws it for this frame on the
        /// "3DScene" layer. A coroutine then disposes it, so the caller must repeat the call every
        /// frame to keep the line visible.
        /// </summary>
        public void DrawLine_ByLinefy(Vector3 startWorldPos, Vector3 endWorldPos, Color lineColour,  int lineWidth = 2, bool addArrowHead = false) {
            Linefy.Polyline polyline = new Polyline(0);
            polyline.transparent = true;
            polyline.AddVertex(new PolylineVertex(startWorldPos, lineColour, lineWidth));
            polyline.AddVertex(new PolylineVertex(endWorldPos, lineColour, lineWidth));
            polyline.Draw(Matrix4x4.identity, SketchCameraManager.Instance.SketchCamera, LayerMask.NameToLayer("3DScene"));
            // The coroutine needs this component to be active. Each call creates a new polyline,
            // so disposing it stops them from piling up frame after frame.
            StartCoroutine(FreeLinefyLineOneFrameLaterCoroutine(polyline));
            
            // The arrowhead is a second polyline running from 0.1 units back along the line to the
            // tip. Its width tapers from ten times lineWidth down to lineWidth, which forms a
            // wedge. If start equals end, the direction normalizes to zero and the wedge collapses
            // to a point.
            if (addArrowHead) {
                Vector3 dirToTip = (endWorldPos - startWorldPos).normalized;
                Linefy.Polyline polyline2 = new Polyline(0);
                polyline2.AddVertex(new PolylineVertex(endWorldPos - dirToTip * 0.1f, lineColour, lineWidth * 10));
                polyline2.AddVertex(new PolylineVertex(endWorldPos, lineColour, lineWidth));
                polyline2.Draw(Matrix4x4.identity, SketchCameraManager.Instance.SketchCamera, LayerMask.NameToLayer("3DScene"));
                StartCoroutine(FreeLinefyLineOneFrameLaterCoroutine(polyline2));
            }
        }

        /// <summary>
        /// Yields once, so the line survives the frame in which it was drawn, then disposes it.
        /// </summary>
        public static IEnumerator FreeLinefyLineOneFrameLaterCoroutine(Linefy.Drawable line) {
            yield return null;
            line.Dispose();
        }

        public void DrawLineByPosition_Frame(Vector3 startWorldPos, Vector3 endWorldPos,
            int overrideThickness = 1)
        {
            DrawLine_ByLinefy(startWorldPos, endWorldPos, SketchDrawingResourceManager.DefaultGizmoColour,
                defaultPreviewLineThickness * overrideThickness);
        }

        /// <summary>
        /// Rotating the plane's rotation 90° about X turns the plane's forward axis onto its down
        /// axis. This puts the ring's normal along the plane's up axis, so the ring lies flat on
        /// the plane.
        /// </summary>
        public void DrawCircleIndicator_Frame(Vector3 centre, float radius, Transform sketchPlaneTransform) {
            
            using(Draw.Command(_currentDrawCam, UnityEngine.Rendering.CameraEvent.AfterEverything))
            {
                Quaternion orientation = sketchPlaneTransform.rotation * Quaternion.Euler(Vector3.right * 90);
                Draw.Ring(centre, orientation, radius, SketchDrawingResourceManager.DefaultGizmoColour); // center, direction, radius
            }
        }
        
        /// <summary>
        /// Draws a thin ring plus a crosshair along the plane's forward and right axes. Each
        /// crosshair arm extends 1.5 radii to either side, so each line is 3 radii long. The
        /// crosshair lines go through Linefy, not the Shapes command.
        /// </summary>
        public void DrawMouseIndicator_Frame(Vector3 centre, float radius, Transform sketchPlaneTransform, Color colour) {
            
            using(Draw.Command(_currentDrawCam, UnityEngine.Rendering.CameraEvent.AfterEverything))
            {
                Quaternion orientation = sketchPlaneTransform.rotation * Quaternion.Euler(Vector3.right * 90);
                Draw.Ring(centre, orientation, radius, 0.01f, colour); // center, direction, radius
                DrawLine_ByLinefy(centre  - sketchPlaneTransform.forward * radius * 1.5f, centre + sketchPlaneTransform.forward * radius * 1.5f,
                    SketchDrawingResourceManager.ME_Turquoise,  defaultDimensionLineThickness);
                DrawLine_ByLinefy(centre  - sketchPlaneTransform.right * radius * 1.5f, centre + sketchPlaneTransform.right * radius * 1.5f,
                    SketchDrawingResourceManager.ME_Turquoise,  defaultDimensionLineThickness);

            }
        }

        /// <summary>
        /// Both endpoints are lifted one unit along the plane's up axis before anything is drawn.
        /// Nothing is drawn while no draw camera has been set.
        /// </summary>
        public void DrawLineDimensionByPositions_Frame(Vector3 startWorldPos, Vector3 endWorldPos, Transform sketchPlaneTransform, float offsetDist, float labelOffset = 0.5f, bool withLabel = true) {
            startWorldPos += sketchPlaneTransform.up;
            endWorldPos += sketchPlaneTransform.up;
            
            if (_currentDrawCam != null) {
                Vector3 relativePos = endWorldPos - startWorldPos;
                float distBetween = Vector3.Distance(startWorldPos, endWorldPos);

                Vector3 normalOnSurface = sketchPlaneTransform.up;
                // This is the in-plane perpendicular to the segment. Swapping start and end, or
                // negating offsetDist, places the dimension on the opposite side.
                Vector3 normalDir = Vector3.Cross(relativePos, normalOnSurface).normalized;

                float rotAngle = Math3d.SignedVectorAngle(sketchPlaneTransform.right, relativePos, sketchPlaneTransform.up);
                // Sets the gap left in the dimension line for the label; it grows with zoom. For
                // example, orthographic size 5 gives 0.2*5+0.8 = 1.8.
                float fontSize = 0.2f * SketchCameraManager.Instance.SketchCamera.orthographicSize + 0.8f;
                Vector3 lineDir = relativePos.normalized;
                Vector3 pointOnLineParallelToStartLine = startWorldPos + normalDir * offsetDist;
                // Each broken half is (distBetween - gap)/2 long. For example, a distance of 4
                // with a gap of 1.8 gives two 1.1-unit pieces, leaving 1.8 free in the middle.
                Vector3 pointOnBrokenLineNearStartLine =
                    startWorldPos + lineDir * ((distBetween - fontSize) / 2) + normalDir * offsetDist;
                Vector3 pointOnBrokenLineNearEndLine =
                    endWorldPos - lineDir * ((distBetween - fontSize) / 2) + normalDir * offsetDist;
                Vector3 pointOnLineParallelToEndLine = endWorldPos + normalDir * offsetDist;

                // If the segment is not longer than the gap, the line is not split.
                bool shouldBreakLine = distBetween - fontSize > 0;
                
                using (Draw.Command(_currentDrawCam, UnityEngine.Rendering.CameraEvent.AfterEverything)) {
                    DrawLine_ByLinefy(startWorldPos, pointOnLineParallelToStartLine, SketchDrawingResourceManager.DefaultGizmoColour, defaultDimensionLineThickness);
                    DrawLine_ByLinefy(pointOnLineParallelToEndLine, endWorldPos, SketchDrawingResourceManager.DefaultGizmoColour, defaultDimensionLineThickness);

                    if (shouldBreakLine) {
                        // Each half is drawn from the inner end toward the extension line, so the
                        // arrowheads point outward at the extension lines.
                        DrawLine_ByLinefy(pointOnBrokenLineNearStartLine, pointOnLineParallelToStartLine, SketchDrawingResourceManager.DefaultGizmoColour, defaultDimensionLineThickness, true);
                        DrawLine_ByLinefy(pointOnBrokenLineNearEndLine, pointOnLineParallelToEndLine, SketchDrawingResourceManager.DefaultGizmoColour, defaultDimensionLineThickness, true);
                    }
                    else {
                        // Unbroken case: one line from start side to end side, with a single
                        // arrowhead at the end side.
                        DrawLine_ByLinefy(pointOnLineParallelToStartLine, pointOnLineParallelToEndLine, SketchDrawingResourceManager.DefaultGizmoColour, defaultDimensionLineThickness, true);
                    }
                }

                // Labels are skipped for segments of 0.1 or shorter.
                if (withLabel && distBetween > 0.1f) {
                    float labelOffsetMag = labelOffset + offsetDist;
                    Vector3 labelOffsetStart = startWorldPos + normalDir * labelOffsetMag;
                    Vector3 labelOffsetEnd = endWorldPos + normalDir * labelOffsetMag;
                    // A broken line puts the text in its gap at the line's midpoint. An unbroken
                    // line puts it further out by labelOffset, clear of the line.
                    Vector3 halfTextborderPos = shouldBreakLine ? (pointOnLineParallelToStartLine + pointOnLineParallelToEndLine) / 2 : (labelOffsetEnd + labelOffsetStart) / 2;

                    Vector3 camDirOnPlane = (_currentDrawCam.transform.position - sketchPlaneTransform.position).normalized;
                    float cameraTextRotAlignAngle = Math3d.SignedVectorAngle( _currentDrawCam.transform.right,relativePos, camDirOnPlane);
                    // If the segment points more than 90° away from the camera's right axis
                    // (measured around the camera-to-plane direction), the text is flipped 180° so
                    // it does not read upside down.
                    bool reverseText = cameraTextRotAlignAngle <= 90 && cameraTextRotAlignAngle >= -90 ? false : true;
                    
                    // The distance is converted for display, shown to two decimals with the unit
                    // suffix, and drawn without a border.
                    DrawLineDimensionLabels_Frame(halfTextborderPos, sketchPlaneTransform, -rotAngle,
                        defaultTextBorderSizeRect, SketchDrawingResourceManager.DefaultGizmoColour,  ImperialUnitHelper.ToDisplayValue(distBetween).ToString("F2") + DrawingManager.GetUnitSuffix(), false, reverseText);
                }
            }
        }

        /// <summary>
        /// Draws text, and optionally a rounded border, lying on the sketch plane and rotated by
        /// rotAngle degrees within it.
        /// </summary>
        public void DrawLineDimensionLabels_Frame(Vector3 centerPos, Transform sketchPlaneTransform, float rotAngle, Vector2 size,
            Color textColor, string text, bool withBorder = true, bool reverseText = false, float additionalRotation = 0, float overrideFontSize = float.NaN) {

            // Text size grows with zoom. For example, orthographic size 5 gives 0.6*5+0.24 = 3.24.
            float fontSize = 0.6f * SketchCameraManager.Instance.SketchCamera.orthographicSize + 0.24f;    
            // Non-finite angles (NaN or infinity) draw nothing.
            if (!float.IsFinite(rotAngle)) {
                return;
            }

            if (_currentDrawCam != null) {
                using (Draw.Command(_currentDrawCam, UnityEngine.Rendering.CameraEvent.AfterEverything)) {
                    Quaternion sketchPlaneRot = sketchPlaneTransform.rotation * Quaternion.Euler(Vector3.right * 90);
                    // The border uses this rotation, which holds only the plane rotation and
                    // rotAngle.
                    Quaternion textRot = sketchPlaneRot * Quaternion.Euler(Vector3.forward * rotAngle);
                    // The text uses this rotation, which adds additionalRotation and, when
                    // reverseText is set, a 180° turn.
                    Quaternion borderRot = sketchPlaneRot * Quaternion.Euler(Vector3.forward * (rotAngle + additionalRotation)) *
                                           (reverseText ? Quaternion.Euler(Vector3.forward * 180) : Quaternion.Euler(Vector3.forward * 0));

                    if (withBorder) {
                        Draw.RectangleBorder(centerPos, textRot, size, defaultDimensionLineThickness,
                            defaultTextBorderCornerRadius, textColor);
                    }

                    Draw.Text(centerPos, borderRot, text, fontSize, textColor);
                }
            }
        }

        /// <summary>
        /// Measures width (topLeft to topRight) and height (topLeft to botLeft) as two linear
        /// dimensions.
        /// </summary>
        public void DrawRectangleDimensions_Frame(Vector3 topLeft, Vector3 topRight, Vector3 botLeft,
            Transform sketchPlaneTransform, float offset) {
            Vector3 widthRelative = topRight - topLeft;
            // Angles are rounded to whole degrees so they can be compared exactly with 0 and 90
            // when choosing a side.
            float widthRotAngle =
                Mathf.RoundToInt(Math3d.SignedVectorAngle(sketchPlaneTransform.right, widthRelative, sketchPlaneTransform.up));
            Vector3 height2Relative = botLeft - topLeft;
            float heightRotAngle = Mathf.RoundToInt(Math3d.SignedVectorAngle(sketchPlaneTransform.right, height2Relative,
                sketchPlaneTransform.up));

            // For example, with width along the plane's right axis (0) and height at 90, this
            // gives widthOffset = -offset and heightOffset = +offset. Any other rounded angle
            // flips the matching factor, which keeps the dimensions outside the rectangle as it is
            // dragged in different directions.
            float widthOffset = offset * (widthRotAngle == 0 ? -1 : 1) *
                                (heightRotAngle == 90 ? 1 : -1);
            float heightOffset = -offset * (widthRotAngle == 0 ? 1 : -1) *
                                 (heightRotAngle == 90 ? -1 : 1);
            // Label offsets are half the line offsets, with the same signs, and are added to them
            // inside DrawLineDimensionByPositions_Frame.
            float widthLabelOffset = 0.5f * offset * (widthRotAngle == 0 ? -1 : 1) *
                                     (heightRotAngle == 90 ? 1 : -1);
            float heightLabelOffset = -0.5f * offset * (widthRotAngle == 0 ? 1 : -1) *
                                      (heightRotAngle == 90 ? -1 : 1);

            DrawLineDimensionByPositions_Frame(topLeft, topRight, sketchPlaneTransform, widthOffset, widthLabelOffset);
            DrawLineDimensionByPositions_Frame(topLeft, botLeft, sketchPlaneTransform, heightOffset, heightLabelOffset);
        }

        public void DrawExtrudeDimensions_Frame(Vector3 basePositionOfSolid, Vector3 topPositionOfSolid, float heightOffset,
            Transform sketchPlaneTransform) {
            // Both points are shifted along world Y, not along the plane's up axis.
            Vector3 baseDimensionPos = basePositionOfSolid + (new Vector3(0, heightOffset, 0));
            Vector3 topDimensionPos = topPositionOfSolid + (new Vector3(0, heightOffset, 0));

            Vector3 middlePoint = baseDimensionPos + (topDimensionPos - baseDimensionPos) * 0.5f;
            Vector3 mainRelative = topDimensionPos - baseDimensionPos;

            float height = Vector3.Distance(baseDimensionPos, topDimensionPos);
            float mainRotAngle =
                Math3d.SignedVectorAngle(sketchPlaneTransform.right, mainRelative, sketchPlaneTransform.up);

            Vector3 arrowHeadDir = new Vector3(0, 1, 0);
            
            using (Draw.Command(_currentDrawCam, UnityEngine.Rendering.CameraEvent.AfterEverything)) {
                // Dashing is part of Shapes' static draw state, so it is switched off right after
                // the dimension line. Without that, the leader lines would be dashed as well.
                Draw.UseDashes = true;
                Draw.Line(baseDimensionPos, topDimensionPos, defaultDimensionLineThickness, defaultEndCapType, SketchDrawingResourceManager.DefaultGizmoColour);
                Draw.UseDashes = false;
                Draw.Line(basePositionOfSolid, baseDimensionPos, defaultDimensionLineThickness, defaultEndCapType, SketchDrawingResourceManager.DefaultGizmoColour);
                Draw.Line(topPositionOfSolid, topDimensionPos, defaultDimensionLineThickness, defaultEndCapType, SketchDrawingResourceManager.DefaultGizmoColour);
                // The height label is always drawn with reverseText set.
                DrawLineDimensionLabels_Frame(middlePoint, sketchPlaneTransform, -mainRotAngle,
                    defaultTextBorderSizeRect, SketchDrawingResourceManager.DefaultGizmoColour, ImperialUnitHelper.ToDisplayValue(height).ToString("F2") + DrawingManager.GetUnitSuffix(), false, true);
                // Each arrowhead is a triangle with its tip at the dimension end, 0.1 deep along
                // the line and ±0.1 wide along world Y.
                Draw.Triangle(baseDimensionPos, baseDimensionPos + mainRelative.normalized * 0.1f + arrowHeadDir * 0.1f, baseDimensionPos + mainRelative.normalized * 0.1f - arrowHeadDir * 0.1f, SketchDrawingResourceManager.DefaultGizmoColour);
                Draw.Triangle(topDimensionPos, topDimensionPos - mainRelative.normalized * 0.1f +arrowHeadDir * 0.1f, topDimensionPos - mainRelative.normalized * 0.1f - arrowHeadDir * 0.1f, SketchDrawingResourceManager.DefaultGizmoColour);
            }
        }

        /// <summary>
        /// Draws a radius line and the ring, then dimensions the radius.
        /// </summary>
        public void DrawCircleDimensionsFromCentre_Frame(Vector3 centre, Vector3 pointOnCircumference, Transform sketchPlaneTransform, float offset) {
            Vector3 relativePos = pointOnCircumference - centre;
            float rotAngle =
                Mathf.RoundToInt(Math3d.SignedVectorAngle(sketchPlaneTransform.right, relativePos, sketchPlaneTransform.up));
            // The offset flips only when the radius points exactly along the plane's right axis
            // after rounding. The label offset magnitude stays 0.5 whatever the offset.
            float offsetFinal = offset * (rotAngle == 0 ? -1 : 1);
            float labelOffsetFinal = 0.5f * (rotAngle == 0 ? -1 : 1);

            using (Draw.Command(_currentDrawCam, UnityEngine.Rendering.CameraEvent.AfterEverything)) {
                Quaternion orientation = sketchPlaneTransform.rotation * Quaternion.Euler(Vector3.right * 90);
                DrawLine_ByLinefy(centre, pointOnCircumference, SketchDrawingResourceManager.DefaultGizmoColour, defaultDimensionLineThickness);
                Draw.Ring(centre, orientation, Vector3.Distance(centre, pointOnCircumference), SketchDrawingResourceManager.DefaultGizmoColour);
            }

            DrawLineDimensionByPositions_Frame(centre, pointOnCircumference, sketchPlaneTransform, offsetFinal, labelOffsetFinal);
        }

        /// <summary>
        /// Treats the two points as the ends of a diameter: the ring is centred on their midpoint
        /// with half their distance as radius, and the dimension shows the full diameter.
        /// </summary>
        public void DrawCircleDimensionsFrom2Points_Frame(Vector3 point1OnCircumference, Vector3 point2OnCircumference, 
            Transform sketchPlaneTransform, float offset) {
            Vector3 middlePoint = point1OnCircumference + (point2OnCircumference - point1OnCircumference) * 0.5f;
            Vector3 mainRelative = point2OnCircumference - point1OnCircumference;
            Vector3 toCentreDir = point1OnCircumference - middlePoint;

            float rotAngle = Mathf.RoundToInt(Math3d.SignedVectorAngle(sketchPlaneTransform.right, toCentreDir, sketchPlaneTransform.up));
            float offsetFinal = offset * (rotAngle == 0 ? -1 : 1);
            float labelOffsetFinal = 0.5f * (rotAngle == 0 ? -1 : 1);
            
            using (Draw.Command(_currentDrawCam, UnityEngine.Rendering.CameraEvent.AfterEverything)) {
                Quaternion orientation = sketchPlaneTransform.rotation * Quaternion.Euler(Vector3.right * 90);
                DrawLine_ByLinefy(point1OnCircumference,point2OnCircumference, SketchDrawingResourceManager.DefaultGizmoColour, defaultDimensionLineThickness);
                Draw.Ring(middlePoint, orientation, Vector3.Distance(middlePoint, point1OnCircumference), SketchDrawingResourceManager.DefaultGizmoColour);
            }

            DrawLineDimensionByPositions_Frame(point1OnCircumference, point2OnCircumference, sketchPlaneTransform, offsetFinal, labelOffsetFinal);
        }
        
        /// <summary>
        /// Finds the circle through three points from their circumcentre, then dimensions the
        /// radius from the centre to the third point.
        /// </summary>
        public void DrawCircleDimensionsFrom3Points_Frame(Vector3 point1OnCircumference, Vector3 point2OnCircumference, 
            Vector3 point3OnCircumference, Transform sketchPlaneTransform, float offset) {

            Vector3 a = point1OnCircumference;
            Vector3 b = point2OnCircumference;
            Vector3 c = point3OnCircumference;
            
            Vector3 ab = b - a;
            Vector3 ac = c - a;

            float abDot = Vector3.Dot(ab, ab);
            float acDot = Vector3.Dot(ac, ac);
            float dotOfAbAc = Vector3.Dot(ab, ac);

            // Circumcentre written as a + s*ab + t*ac. For example, a=(0,0,0), b=(2,0,0),
            // c=(0,0,2) gives abDot=4, acDot=4 and dotOfAbAc=0. So scalar=1/32 and both factors
            // are 0.5, giving centre (1,0,1) and radius √2. Collinear points make the denominator
            // zero and the centre non-finite.
            float scalar = 0.5f / (abDot * acDot - dotOfAbAc * dotOfAbAc);
            float abFactor = scalar * acDot * (abDot - dotOfAbAc);
            float acFactor = scalar * abDot * (acDot - dotOfAbAc);

            Vector3 centerPos = a + ab * abFactor + ac * acFactor;
            float circumferenceRadius = Vector3.Distance(centerPos, a);

            Vector3 mainRelative = point1OnCircumference - centerPos;

            float rotAngle = Mathf.RoundToInt(Math3d.SignedVectorAngle(sketchPlaneTransform.right, mainRelative, sketchPlaneTransform.up));
            float offsetFinal = offset * (rotAngle == 0 ? -1 : 1);
            float labelOffsetFinal = 0.5f * (rotAngle == 0 ? -1 : 1);
            
            using (Draw.Command(_currentDrawCam, UnityEngine.Rendering.CameraEvent.AfterEverything)) {
                Quaternion orientation = sketchPlaneTransform.rotation * Quaternion.Euler(Vector3.right * 90);
                Draw.Ring(centerPos, orientation, Vector3.Distance(centerPos, point1OnCircumference), SketchDrawingResourceManager.DefaultGizmoColour);
            }
            
            // Marks the computed centre with a small crosshair indicator.
            DrawMouseIndicator_Frame( centerPos, 0.1f, sketchPlaneTransform,SketchDrawingResourceManager.ME_Musk);
            DrawLine_ByLinefy(centerPos, point3OnCircumference,SketchDrawingResourceManager.DefaultGizmoColour, defaultDimensionLineThickness);
            
            DrawLineDimensionByPositions_Frame(centerPos, point3OnCircumference, sketchPlaneTransform, offsetFinal, labelOffsetFinal);
        }
        
        /// <summary>
        /// Vertex k sits at angle k*360/sideCount - startAngle degrees, measured from the plane's
        /// right axis toward its forward axis, at the given radius from centre.
        /// </summary>
        public void DrawPolygonDimensions_Frame(Vector3 centre, int sideCount, float radius, float startAngle,
            Transform sketchPlaneTransform,  float offset) {
            
            // The side choice is derived from world Z against the plane's right axis, so it does
            // not depend on the polygon itself.
            float rotAngle = Mathf.RoundToInt(Math3d.SignedVectorAngle(sketchPlaneTransform.right, new Vector3(0,0,1), sketchPlaneTransform.up));
            float offsetFinal = offset * (rotAngle == 0 ? -1 : 1);
            float labelOffsetFinal = 0.5f * (rotAngle == 0 ? -1 : 1);

            float angleOffset = Mathf.Deg2Rad * (360f / sideCount);
            
            Vector3 xComponent = sketchPlaneTransform.transform.right * radius;
            Vector3 yComponent = sketchPlaneTransform.transform.forward * radius;

            //offset angle from 3D sketch plane on XZ plane
            Vector3 lastPoint = centre + Mathf.Cos(-Mathf.Deg2Rad * startAngle) * xComponent + Mathf.Sin(-Mathf.Deg2Rad * startAngle) * yComponent;
            // The vertex at k=1. Together with vertex 0 (lastPoint) it bounds the first side,
            // which is the side that gets dimensioned. For a hexagon of radius 1, that side is
            // 2*sin(30°) = 1.
            Vector3 secondLastPoint = centre + Mathf.Cos(angleOffset - Mathf.Deg2Rad * startAngle) * xComponent + Mathf.Sin(angleOffset - Mathf.Deg2Rad * startAngle) * yComponent;

            Vector3 normalOnSurface = sketchPlaneTransform.up;
            Vector3 normalDir = Vector3.Cross(sketchPlaneTransform.right, normalOnSurface).normalized;
            
            using (Draw.Command(_currentDrawCam, UnityEngine.Rendering.CameraEvent.AfterEverything)) {
                Quaternion orientation = sketchPlaneTransform.rotation * Quaternion.Euler(Vector3.right * 90);
                // The dashed ring is the circumscribed circle. Dashes are switched off again
                // before the edges are drawn.
                Draw.UseDashes = true;
                Draw.Ring(centre, orientation, radius,0.01f, SketchDrawingResourceManager.DefaultGizmoColour);
                Draw.UseDashes = false;
                Vector3 firstPoint =   centre + Mathf.Cos(-Mathf.Deg2Rad * startAngle) * xComponent + Mathf.Sin(-Mathf.Deg2Rad * startAngle) * yComponent;
                Vector3 lastPoint2 = firstPoint;
                
                Vector3 currPoint;
                float currentAngle = angleOffset;
                
                // Draws sideCount-1 edges from vertex to vertex; the closing edge back to the
                // first vertex is drawn after the loop.
                for (int i = 1; i < sideCount; i++) {
                    currPoint = centre + Mathf.Cos(currentAngle - Mathf.Deg2Rad * startAngle) * xComponent +
                                        Mathf.Sin(currentAngle - Mathf.Deg2Rad * startAngle) * yComponent;
                    DrawLine_ByLinefy(lastPoint2, currPoint, SketchDrawingResourceManager.DefaultGizmoColour, defaultPreviewLineThickness);
                    lastPoint2 = currPoint;
                    currentAngle += angleOffset;
                }
                //Draw final line
                DrawLine_ByLinefy(lastPoint2, firstPoint,  SketchDrawingResourceManager.DefaultGizmoColour,  defaultPreviewLineThickness);
            }

            DrawLineDimensionByPositions_Frame(secondLastPoint, lastPoint, sketchPlaneTransform, offsetFinal, labelOffsetFinal);
        }

        public void DrawLineAngles_Frame(Vector3 leftEdgeStartPos, Vector3 angleTipPos, Vector3 rightEdgeEndPos, Transform sketchPlaneTransform) {
            // Uses the default arc radius cap.
            DrawLineAngles_Frame(leftEdgeStartPos, angleTipPos, rightEdgeEndPos, sketchPlaneTransform, defaultAngleOffsetDist);
        }

        #endregion

        /// <summary>
        /// Destroys the pending constraint's GameObject and clears the reference, so a new
        /// constraint can be drawn.
        /// </summary>
        public void ClearAndReset() {
            if (CurrentActiveUnconfirmedConstraint != null) {
                Destroy(CurrentActiveUnconfirmedConstraint.gameObject);
                CurrentActiveUnconfirmedConstraint = null;
            }
        }

        /// <summary>
        /// Draw line on the sketch surface across 2 points. Only one permanent point is allowed to be drawn at a time.
        /// </summary>
        /// <param name="sourcePoint"></param>
        /// <param name="refPoint"></param>
        /// <param name="parentSurface"></param>
        /// <param name="parentRoot"></param>
        /// <param name="forceUniqueId">force-assign constraint id to this. 0 = auto-assign id.</param>
        /// <param name="forceState">immediately set this point constraint to a fixed state. If this is set, this constraint will also autoadapt to existing constraints.</param>
        /// <param name="skipRecord">Don't record this in the drawing manager</param>
        /// <returns>null if no new constraint was added, else return the new constraint component</returns>
        public VisualLineConstraint DrawLineDimensionByPositions_Perm(SketchPlanePoint sourcePoint,
            SketchPlanePoint refPoint, SurfaceData parentSurface, Transform parentRoot, int forceUniqueId = 0, 
            VisualConstraintState forceState = VisualConstraintState.Uninitialized, bool skipRecord = false) {

            // Only one pending constraint may exist, so nothing is instantiated while one is
            // waiting.
            if (CurrentActiveUnconfirmedConstraint != null) {
                return null;
            }
            
            // Assumes the prefab carries a VisualLineConstraint component. The instance is
            // parented under parentRoot.
            VisualLineConstraint visualLineConstraint = Instantiate(_visualLineConstraintPrefab, parentRoot).GetComponent<VisualLineConstraint>();
            // Only a forced Confirmed state takes this path; every other state, including
            // Uninitialized, leaves the new constraint pending. On failure the method returns
            // null.
            if (forceState != VisualConstraintState.Uninitialized && forceState == VisualConstraintState.Confirmed) {
                visualLineConstraint.Init(sourcePoint.UniqueID, refPoint.UniqueID, parentSurface, forceUniqueId);
                visualLineConstraint.ForceUpdateTransform();
                if (!PostActionAfterConstraintConfirmed(visualLineConstraint, skipRecord)) return null; //Attempt to instantly confirm this (Future constraints must be verified before)
            }
            else {
                visualLineConstraint.Init(sourcePoint.UniqueID, refPoint.UniqueID, parentSurface, forceUniqueId);
                visualLineConstraint.ForceUpdateTransform();
                
                // Removing each handler before adding it guarantees a single subscription.
                CurrentActiveUnconfirmedConstraint = visualLineConstraint;
                CurrentActiveUnconfirmedConstraint.OnVisualConstraintConfirmed -= OnVisualConstraintConfirmed;
                CurrentActiveUnconfirmedConstraint.OnVisualConstraintConfirmed += OnVisualConstraintConfirmed;
                CurrentActiveUnconfirmedConstraint.OnVisualConstraintDeleted -= OnVisualConstraintDeleted;
                CurrentActiveUnconfirmedConstraint.OnVisualConstraintDeleted += OnVisualConstraintDeleted;
            }
            
            return visualLineConstraint;
        }
        
        /// <summary>
        /// This processes a constraint (record, try autoadapting existing constraints, rebuild edges) aftering a visual constraint is confirmed
        /// </summary>
        /// <param name="targetLineConstraint"></param>
        /// <param name="skipRecord"></param>
        private bool PostActionAfterConstraintConfirmed(VisualLineConstraint targetLineConstraint, bool skipRecord) {
                  
            //Attempt to autoadapt visual constraints. if fail, this point constraint is conflicting/will cause circular dependency
            if (targetLineConstraint.AutoAdaptAndSetConstraint()) {
                // When skipRecord is set, both the record and the mesh rebuild are skipped.
                if (!skipRecord) {
                    SketchRecordsManager.Instance.RecordAction_AddPointConstraint(targetLineConstraint.SurfaceId, targetLineConstraint.UniqueId, targetLineConstraint.StartPointId,
                        targetLineConstraint.EndPointId,  targetLineConstraint.ConstraintType, targetLineConstraint.ConstraintValue);
                    RebuildPolyMeshAfterConstraintConfirmed(targetLineConstraint);
                }
                
                return true;
            }
            
            //message user on app side ui if autmatic constraint failed
            SketchMessageInfoContainer msgContainer = new SketchMessageInfoContainer
            {
                TitleTextLocalised = SmartLocalization.LanguageManager.Instance.GetTextValue("LabelInfo"),
                BodyTextLocalised = SmartLocalization.LanguageManager.Instance.GetTextValue("PopupLabelUnabletoAdd")
            };
            
            // On failure a localized "unable to add" popup is queued and false is returned.
            Custom.Tool.PopupGenerator.QueuePopupWithData("SketchMessagePopup", msgContainer);
            return false;
        }
        
        /// <summary>
        /// Draws an arc at angleTipPos between the two edges, with its label placed inside the
        /// angle.
        /// </summary>
        private void DrawLineAngles_Frame(Vector3 leftEdgeStartPos, Vector3 angleTipPos, Vector3 rightEdgeEndPos, Transform sketchPlaneTransform, float offsetDistToTip) {
            if (_currentDrawCam != null) {
                Quaternion orientation = sketchPlaneTransform.rotation * Quaternion.Euler(Vector3.right * 90) * Quaternion.Euler(Vector3.forward * 0);
                Vector3 leftToTip = angleTipPos - leftEdgeStartPos;
                Vector3 rightToTip = angleTipPos - rightEdgeEndPos;

                float leftToTipAngle = Math3d.SignedVectorAngle(leftToTip, sketchPlaneTransform.right, sketchPlaneTransform.up);
                float rightToTipAngle = Math3d.SignedVectorAngle(rightToTip, sketchPlaneTransform.right, sketchPlaneTransform.up);

                // The +180 shifts both signed angles by half a turn before they are compared.
                float angle1 = 180 + leftToTipAngle;
                float angle2 = 180 + rightToTipAngle;
                
                bool reverseAngle = false;
                // The arc can run from angle1 or from angle1 shifted a full turn towards angle2.
                // The span that is shorter is used, and smallestDiff is that span in degrees,
                // shown as the label.
                float firstCheck = angle1 > angle2 ? angle1 - 360 : angle1 + 360;
                // For example, angle1=350 and angle2=10 give firstCheck=-10, smallestDiff=20 and
                // secondCheck=340. The wrapped span wins, so the arc runs from -10° to 10° and the
                // label reads 20.00°.
                float smallestDiff = Mathf.Abs(firstCheck - angle2);
                
               
                float secondCheck = Mathf.Abs(angle1 - angle2);
                if (smallestDiff < secondCheck) {
                    reverseAngle = true;
                }
                else {
                    smallestDiff = secondCheck;
                }

                
                // Draw.Arc takes radians, so both ends are converted.
                float finalAngle1 = reverseAngle ? Math3d.ToRadians(firstCheck) : Math3d.ToRadians(angle1);
                float finalAngle2 = Math3d.ToRadians(angle2);

                float distTowardsTip = Vector3.Distance(rightEdgeEndPos, angleTipPos);
                // The arc radius is capped by the right edge's length only. For example, with a
                // cap of 2 and a right edge 1.2 long, the radius is 1.2.
                float angleOffsetFinal = distTowardsTip > offsetDistToTip ? offsetDistToTip : distTowardsTip;

                // Edges too short for the minimum distance draw neither arc nor label.
                if (angleOffsetFinal > defaultMinDistToDrawAngles) {
                    using(Draw.Command(_currentDrawCam, UnityEngine.Rendering.CameraEvent.AfterEverything))
                        Draw.Arc(angleTipPos, orientation, angleOffsetFinal, 0.01f, finalAngle1, finalAngle2, SketchDrawingResourceManager.DefaultGizmoColour);
                
                    //get angle label draw pos
                    Vector3 dirLeftToTip = (leftToTip).normalized;
                    Vector3 dirRightToTip = (rightToTip).normalized;
                    // Bisector of the two directions pointing into the tip. Subtracting it from
                    // the tip moves the label into the angle, past the arc by the label offset.
                    // When the edges are exactly opposite, this bisector is zero.
                    Vector3 finalAngleLabelDir = (dirLeftToTip + dirRightToTip).normalized;
                    Vector3 angleLabelOffset = angleTipPos - finalAngleLabelDir * (angleOffsetFinal + defaultAngleLabelOffsetDist);

                
                    //rotate label to face camera
                    Vector3 camDirOnPlane = (_currentDrawCam.transform.position - sketchPlaneTransform.position).normalized;
                    // When the arc wraps, the flip test uses the reversed bisector.
                    float cameraTextRotAlignAngle = Math3d.SignedVectorAngle( _currentDrawCam.transform.right, reverseAngle ? -finalAngleLabelDir : finalAngleLabelDir,camDirOnPlane);
                    
                    float signedTextAngle = Math3d.SignedVectorAngle(sketchPlaneTransform.right, finalAngleLabelDir,sketchPlaneTransform.up);
                    
                    //flip text if it faces the camera
                    bool reverseText = cameraTextRotAlignAngle <= 90 && cameraTextRotAlignAngle >= -90 ? false : true;
                    // The label shows the span in degrees to two decimals, with a further -90°
                    // turn of the text.
                    DrawLineDimensionLabels_Frame(angleLabelOffset,sketchPlaneTransform, -signedTextAngle, defaultTextBorderSizeRect,
                        SketchDrawingResourceManager.DefaultGizmoColour, smallestDiff.ToString("F2") + "°", false, reverseText, -90);
                }
            }
        }

        #region Permanent Line Constraint - Events
        
        /// <summary>
        /// Events from any constraint other than the pending one are ignored. The pending slot is
        /// cleared whether or not confirmation succeeded.
        /// </summary>
        private void OnVisualConstraintConfirmed(VisualLineConstraint confirmedVisualConstraint) {
            if (confirmedVisualConstraint == null) return;

            if (confirmedVisualConstraint == CurrentActiveUnconfirmedConstraint) {
                _ = PostActionAfterConstraintConfirmed(confirmedVisualConstraint, false);
                CurrentActiveUnconfirmedConstraint = null;
            }
        }

        /// <summary>
        /// After a constraint is confirmed, rebuild the polymesh to update the rendered edge
        /// </summary>
        /// <param name="confirmedVisualConstraint"></param>
        private static void RebuildPolyMeshAfterConstraintConfirmed(VisualLineConstraint confirmedVisualConstraint) {
            // Each guard quietly returns if the surface, its data or its graph is missing.
            // Otherwise every node on the surface is marked as moved before the poly mesh is
            // rebuilt.
            if (confirmedVisualConstraint == null) return;
            if (DrawingManager.LoadedSurfaces == null) return;
            if (!DrawingManager.LoadedSurfaces.TryGetValue(confirmedVisualConstraint.SurfaceId, out SketchOnSurface surface)) return;
            if (surface == null || surface.SurfaceData == null) return;
            
            PlaneConstraintGraph surfaceConstraintGraph = surface.SurfaceData.SurfaceConstraintGraph;
            if (surfaceConstraintGraph != null && surfaceConstraintGraph.NodePoints != null) {
                surfaceConstraintGraph.MarkNodesMoved(surfaceConstraintGraph.NodePoints.Keys);
            }

            SketchOnSurface.RebuildPolyMeshOnSurface(surface);
        }

        /// <summary>
        /// Clears the pending slot when that constraint is deleted, so
        /// DrawLineDimensionByPositions_Perm can create a new one.
        /// </summary>
        private void OnVisualConstraintDeleted(VisualLineConstraint visualConstraintToBeDeleted) {
            if (visualConstraintToBeDeleted == null) return;

            if (visualConstraintToBeDeleted == CurrentActiveUnconfirmedConstraint) {
                CurrentActiveUnconfirmedConstraint = null;
            }
        }
        
        #endregion
    }
}

/*
 * Draws a linear dimension annotation with Shapes lines, arrow triangles and a bordered
 * TextMeshPro label, and lets the user retype its value in an in-scene input field.
 * UpdateLineTransform takes two world endpoints and offsets them from the measured segment. It
 * splits the centre line around the label when there is room, places the arrowheads and orients
 * the label, which lies in the sketch plane or faces the stereo camera. Update keeps the font size
 * tied to the camera's orthographic size and polls CurrentState, showing the input field while
 * Editing and the label while Confirmed. A left click switches to Editing, and a successful submit
 * returns to Confirmed after calling ValueChangeFunc.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Custom.Tool;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Newtonsoft.Json;
using Shapes;
using Sketch.Core;
using Sketch.Helper;
using Sketch.UI;
using Sketch.UI.ContextWheel;
using TMPro;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace Sketch.Components
{
    public class VisualLineEditableDimensions : MonoBehaviour
    {
        /// <summary>
        /// Uninitialized lasts only until Start. Update's switch takes no action for it.
        /// </summary>
        public enum VisualDimensionState
        {
            Uninitialized,
            Confirmed,
            Editing,
        }

        public int StartPointId { get; private set; }
        public int EndPointId { get; private set; }
        public int SurfaceId { get; private set; }
        public PointConstraintType ConstraintType { get; private set; }
        /// <summary>
        /// Set to the passed distance, then overwritten with the measured distance between the
        /// lifted endpoints. Both endpoints move by the same vector, so this equals the original
        /// endpoint distance.
        /// </summary>
        public float DimensionValue { get; private set; }

        //delegates
        public Action<VisualLineConstraint> OnVisualConstraintConfirmed;
        public Action<VisualLineConstraint> OnVisualConstraintDeleted;

        [Header("Text/border Settings")] public float textRotationOffset = 0f;
        /// <summary>
        /// Added to offsetDist for the label when the centre line cannot be split around the text.
        /// </summary>
        public float labelVerticalOffset = .5f; //default end dimension offset
        /// <summary>
        /// Overwritten by Update whenever the camera's orthographic size changes.
        /// </summary>
        public float fontSize = 4.5f;
        public Vector2 textBorderSizeRect = new Vector2(1.5f, .7f);
        public float textLength = 1f;
        public float textBorderCornerRadius = .1f;
        public Rectangle.RectangleType borderType = Rectangle.RectangleType.RoundedBorder;
        public LineEndCap endCapType = LineEndCap.None;

        [Header("Line Settings")] public float offsetDist = 1f; //default start dimension offset
        public float dimensionLineThickness = 0.05f;
        public Color defaultDimensionDraColor = new Color(0.509f, 0.737f, 0, 1);

        [Header("Internal Components")] [SerializeField]
        private Line _startOffsetLine;

        [SerializeField] private Line _endOffsetLine;
        [SerializeField] private Line _centerSingleLine;
        [SerializeField] private Line _centerStartLine;
        [SerializeField] private Line _centerEndLine;
        [SerializeField] private Triangle _centerStartTriangle;
        [SerializeField] private Triangle _centerEndTriangle;
        [SerializeField] private Rectangle _labelBorders;
        [SerializeField] private TextMeshPro _sceneTextMesh;
        [SerializeField] private RectTransform _sceneTextRectTransform;
        [SerializeField] private Canvas _inSceneCanvas;
        [SerializeField] private TMP_InputField _sceneInputField;
        [SerializeField] private RectTransform _sceneInputFieldRectTransform;
        [SerializeField] private ColliderListener _interactableColliderListener;

        [Header("Context Wheel Colliders")] [SerializeField]
        private BoxCollider _startOffsetLineCollider;

        [SerializeField] private BoxCollider _endOffsetLineCollider;
        [SerializeField] private BoxCollider _centerSingleLineCollider;
        [SerializeField] private BoxCollider _centerStartLineCollider;
        [SerializeField] private BoxCollider _centerEndLineCollider;


        /// <summary>
        /// Polled every frame by Update, so setting it is enough to switch between label and input
        /// field.
        /// </summary>
        public VisualDimensionState CurrentState { get; set; }

        public delegate void OnChangeValue(float value);

        /// <summary>
        /// Called on a valid submit without a null check, so it must be assigned before the user
        /// can submit.
        /// </summary>
        public OnChangeValue ValueChangeFunc;

        /// <summary>
        /// Starts at 0, so the first Update with a non-zero orthographic size always syncs the font
        /// size.
        /// </summary>
        float lastCameraSize;

        /// <summary>
        /// Lower bound on line thickness for stereo extrude dimensions.
        /// </summary>
        private const float StereoExtrudeLineThickness = 0.055f;

        void Start()
        {
            CurrentState = VisualDimensionState.Confirmed;
            ConfigureComponents();
        }

        void Update()
        {
            // Sync fontSizes on camera size change
            if (lastCameraSize != SketchCameraManager.Instance.SketchCamera.orthographicSize)
            {
                // Example: orthographic size 5 gives 0.6 * 5 + 0.24 = 3.24.
                fontSize = 0.6f * SketchCameraManager.Instance.SketchCamera.orthographicSize + 0.24f;
                _sceneTextMesh.fontSize = fontSize;
                lastCameraSize = SketchCameraManager.Instance.SketchCamera.orthographicSize;
            }

            // Runs every frame, but the toggle only changes objects whose active state differs
            // from the target.
            switch (CurrentState)
            {
                case VisualDimensionState.Confirmed:
                    ToggleEditingDimensionValueMode(false);
                    break;
                case VisualDimensionState.Editing:
                    ToggleEditingDimensionValueMode(true);
                    break;
            }
        }

        public void Init(PolytopeShape shape)
        {

        }

        public void SetCamera(Camera cam)
        {
            // The input field's canvas needs the camera that renders it to receive pointer input.
            _inSceneCanvas.worldCamera = cam;
        }

        void ConfigureComponents()
        {
            //register input field listeners
            _sceneInputField.onSubmit.AddListener(OnDimensionValueChanged);

            //register collider listener
            if (DrawingManager.SketchStateHandler.CurrentStateType != SketchStateType.Extrude)
            {
                // Checked once at setup, so a dimension created during Extrude never gets
                // click-to-edit, even after the state changes.
                _interactableColliderListener.OnPointerDownAction += OnClickEditDimensionValue;
            }
            
            // Always passes the depth test, so the annotation draws over the geometry it measures.
            var linesZTestStatus = CompareFunction.Always;
            _startOffsetLine.ZTest = linesZTestStatus;
            _endOffsetLine.ZTest = linesZTestStatus;
            _centerSingleLine.ZTest = linesZTestStatus;
            _centerStartLine.ZTest = linesZTestStatus;
            _centerEndLine.ZTest = linesZTestStatus;
            _centerStartTriangle.ZTest = linesZTestStatus;
            _centerEndTriangle.ZTest = linesZTestStatus;
            _labelBorders.ZTest = linesZTestStatus;
        }

        public void UpdateLineTransform(Vector3 startWorldPos, Vector3 endWorldPos, float distance, Transform sketchPlaneTransform, float offsetDist, float sign, bool rotate = false)
        {
            var dir = (endWorldPos - startWorldPos).normalized;
            var up = sketchPlaneTransform.up;

            Vector3 alignedUp;

            // When the segment runs almost along the plane's up axis (|dot| > 0.999), lifting
            // along up would shift it along its own length. The lift instead uses the camera's
            // backward vector with its component along the segment removed. With no camera, there
            // is no lift.
            if (Mathf.Abs(Vector3.Dot(dir, up)) > 0.999f)
            {
                var drawCam = GraphDimensionManager.Instance.CurrentDrawCam;
                if (drawCam != null)
                {
                    var camForward = -drawCam.transform.forward;
                    alignedUp = (camForward - Vector3.Dot(camForward, dir) * dir).normalized;
                }
                else
                {
                    alignedUp = Vector3.zero;
                }
            }
            else
            {
                alignedUp = up;
            }

            // Both endpoints are lifted one unit, so all points below sit off the surface.
            startWorldPos += alignedUp;
            endWorldPos += alignedUp;

            // The input field is scaled differently for the sketch camera and for any other
            // camera.
            if (SketchCameraManager.Instance.CurrentCam == SketchModuleCamType.SketchCamera)
            {
                _sceneInputFieldRectTransform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
            }
            else
            {
                _sceneInputFieldRectTransform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
            }

            //direction
            var dir2 = endWorldPos - startWorldPos;

            //calculate angle in world space
            var angleWorld = Math3d.SignedVectorAngle(sketchPlaneTransform.right, dir2, sketchPlaneTransform.up);

            //normal vector for offset dirction -- keep the dimension off the line
            var sideDirWorld = Vector3.Cross(dir2, sketchPlaneTransform.up).normalized;

            // The cross product vanishes when the segment is parallel to the plane's up axis. The
            // offset side then falls back to the camera's right vector with its component along
            // the segment removed, and finally to the plane's right axis.
            if (sideDirWorld.sqrMagnitude < 0.0001f)
            {
                var drawCam = GraphDimensionManager.Instance.CurrentDrawCam;
                if (drawCam != null)
                {
                    var dirN = dir2.normalized;
                    var camRight = drawCam.transform.right;
                    sideDirWorld = (camRight - Vector3.Dot(camRight, dirN) * dirN).normalized;
                }

                if (sideDirWorld.sqrMagnitude < 0.0001f)
                {
                    sideDirWorld = sketchPlaneTransform.right;
                }
            }

            var effectiveLineThickness = IsStereoExtrudeDimension() ? Mathf.Max(dimensionLineThickness, StereoExtrudeLineThickness) : dimensionLineThickness;

            // Temporary value, replaced after the label points are computed.
            this.DimensionValue = distance;

            //--compute world points
            var textLength = 0.2f * SketchCameraManager.Instance.SketchCamera.orthographicSize + 0.8f;
            var lengthVector = endWorldPos - startWorldPos;
            var lengthDir = lengthVector.normalized;
            // A and D are the endpoints pushed sideways. B and C lie (distance - textLength) / 2
            // in from each end. Example: distance 4 and textLength 1.8 put B and C 1.1 in, leaving
            // a 1.8 gap for the label.
            var offsetPoint = startWorldPos + sideDirWorld * offsetDist * sign; //point A
            var insideStartPoint = startWorldPos + lengthDir * ((distance - textLength) / 2) + sideDirWorld * offsetDist * sign; //B
            var insideEndPoint = endWorldPos - lengthDir * ((distance - textLength) / 2) + sideDirWorld * offsetDist * sign; //C
            var endPoint = endWorldPos + sideDirWorld * offsetDist * sign; //point D

            //--dimension text is out of certain range
            var canSplit = distance - textLength > 0;

            //--draw lines
            //start offset line
            _startOffsetLine.Start = _startOffsetLine.transform.InverseTransformPoint(startWorldPos);
            _startOffsetLine.End = _startOffsetLine.transform.InverseTransformPoint(offsetPoint);
            _startOffsetLine.Thickness = effectiveLineThickness;
            _startOffsetLine.Color = defaultDimensionDraColor;

            // With room, two lines A–B and C–D frame the label. Otherwise a single A–D line is
            // drawn and the label is pushed further out, clear of it.
            if (canSplit)
            {
                _centerSingleLine.gameObject.SetActive(false);
                _centerStartLine.gameObject.SetActive(true);
                _centerEndLine.gameObject.SetActive(true);

                //center line
                _centerStartLine.Start = _centerStartLine.transform.InverseTransformPoint(offsetPoint);
                _centerStartLine.End = _centerStartLine.transform.InverseTransformPoint(insideStartPoint);
                _centerStartLine.Thickness = effectiveLineThickness;
                _centerStartLine.Color = defaultDimensionDraColor;
                //center end
                _centerEndLine.Start = _centerEndLine.transform.InverseTransformPoint(insideEndPoint);
                _centerEndLine.End = _centerEndLine.transform.InverseTransformPoint(endPoint);
                _centerEndLine.Thickness = effectiveLineThickness;
                _centerEndLine.Color = defaultDimensionDraColor;
            }
            else
            {
                _centerSingleLine.gameObject.SetActive(true);
                _centerStartLine.gameObject.SetActive(false);
                _centerEndLine.gameObject.SetActive(false);
                _centerSingleLine.Start = _centerSingleLine.transform.InverseTransformPoint(offsetPoint);
                _centerSingleLine.End = _centerSingleLine.transform.InverseTransformPoint(endPoint);
                _centerSingleLine.Thickness = effectiveLineThickness;
                _centerSingleLine.Color = defaultDimensionDraColor;
            }

            //--arrows
            //arrow
            _centerStartTriangle.SetTriangleVertex(0, _centerStartTriangle.transform.InverseTransformPoint(offsetPoint));
            // Each arrowhead has its tip on the line end and a base 0.1 along the line and ±0.1 to
            // the side. The end arrow mirrors this, pointing the other way.
            _centerStartTriangle.SetTriangleVertex(1, _centerStartTriangle.transform.InverseTransformPoint(offsetPoint + lengthDir * 0.1f + sideDirWorld * 0.1f));
            _centerStartTriangle.SetTriangleVertex(2, _centerStartTriangle.transform.InverseTransformPoint(offsetPoint + lengthDir * 0.1f - sideDirWorld * 0.1f));
            _centerStartTriangle.ColorMode = Triangle.TriangleColorMode.Single;
            _centerStartTriangle.Color = defaultDimensionDraColor;

            _centerEndTriangle.SetTriangleVertex(0, _centerEndTriangle.transform.InverseTransformPoint(endPoint));
            _centerEndTriangle.SetTriangleVertex(1, _centerEndTriangle.transform.InverseTransformPoint(endPoint - lengthDir * 0.1f + sideDirWorld * 0.1f));
            _centerEndTriangle.SetTriangleVertex(2, _centerEndTriangle.transform.InverseTransformPoint(endPoint - lengthDir * 0.1f - sideDirWorld * 0.1f));
            _centerEndTriangle.ColorMode = Triangle.TriangleColorMode.Single;
            _centerEndTriangle.Color = defaultDimensionDraColor;

            //endpoint line
            _endOffsetLine.Start = _endOffsetLine.transform.InverseTransformPoint(endPoint);
            // Extension line from D back to the lifted end point, matching the start line from the
            // start point to A.
            _endOffsetLine.End = _endOffsetLine.transform.InverseTransformPoint(endWorldPos);
            _endOffsetLine.Thickness = effectiveLineThickness;
            _endOffsetLine.Color = defaultDimensionDraColor;

            //--update label transform--//
            //label offset from the line (world)
            var labelOffset = canSplit
                ? offsetDist * sign
                : (labelVerticalOffset + offsetDist) * sign;

            // The label centre is the midpoint of the two ends offset by labelOffset.
            var labelPointA = startWorldPos + sideDirWorld * labelOffset;
            var labelCenterWorldPos = (endWorldPos + sideDirWorld * labelOffset + labelPointA) / 2;

            //~~~~text value~~~~
            DimensionValue = Vector3.Distance(startWorldPos, endWorldPos);

            var camViewDir = (GraphDimensionManager.Instance.CurrentDrawCam.transform.position - sketchPlaneTransform.position).normalized;
            var anglePlaneCam = Math3d.SignedVectorAngle(GraphDimensionManager.Instance.CurrentDrawCam.transform.right, lengthVector, camViewDir);
            // The text is flipped 180 degrees when the segment, measured from the camera's right
            // vector around the view direction, points more than 90 degrees away.
            var reverseText = !(anglePlaneCam >= -90 && anglePlaneCam <= 90);

            // The label shows the display-unit value to two decimals, followed by the unit suffix.
            UpdateLabelTransform(labelCenterWorldPos, sketchPlaneTransform, -angleWorld, textBorderSizeRect, defaultDimensionDraColor,
                ImperialUnitHelper.ToDisplayValue(DimensionValue).ToString("F2") + DrawingManager.GetUnitSuffixRichText(),
                lengthDir,
                withBorder: true,
                reverseText: reverseText);
        }

        private bool IsStereoExtrudeDimension()
        {
            // True only while the stereo camera is active and the sketch state is Extrude. A
            // missing manager or handler gives false.
            return SketchCameraManager.Instance != null &&
                   SketchCameraManager.Instance.CurrentCam == SketchModuleCamType.StereoCamera &&
                   DrawingManager.SketchStateHandler != null &&
                   DrawingManager.SketchStateHandler.CurrentStateType == SketchStateType.Extrude;
        }

        void UpdateLabelTransform(Vector3 centerPos, Transform sketchPlaneTransform, float rotAngle, Vector2 size, Color textColor, string text, Vector3 worldLineDirection,
            bool withBorder = true, bool reverseText = false)
        {
            Quaternion rotation;
            Quaternion textRotation;

            var drawCam = GraphDimensionManager.Instance != null ? GraphDimensionManager.Instance.CurrentDrawCam : null;
            // With the stereo camera, the label faces the camera along the line, and
            // sketchPlaneTransform, rotAngle and reverseText are not used.
            var useStereoCameraFacing = SketchCameraManager.Instance != null &&
                                        SketchCameraManager.Instance.CurrentCam == SketchModuleCamType.StereoCamera &&
                                        drawCam != null;

            if (useStereoCameraFacing)
            {
                var camForward = drawCam.transform.forward;
                var lineDirection = worldLineDirection.sqrMagnitude > 0.0001f
                    ? worldLineDirection.normalized
                    : drawCam.transform.right;
                // The line direction is flipped to point toward the camera's right. When it is
                // nearly perpendicular to right (|dot| < 0.07), camera up decides instead, so the
                // text doesn't read backwards.
                var camFrontness = Vector3.Dot(lineDirection, drawCam.transform.right);
                if (Mathf.Abs(camFrontness) < 0.07f)
                {
                    camFrontness = Vector3.Dot(lineDirection, drawCam.transform.up);
                }

                if (camFrontness < 0f)
                {
                    lineDirection = -lineDirection;
                }

                // The text faces along the camera's forward vector with its component along the
                // line removed. If that vanishes, world up is tried, then a cross product with
                // world up.
                var textSide = Vector3.ProjectOnPlane(camForward, lineDirection);
                if (textSide.sqrMagnitude <= 0.0001f)
                {
                    textSide = Vector3.ProjectOnPlane(Vector3.up, lineDirection);
                }

                if (textSide.sqrMagnitude <= 0.0001f)
                {
                    textSide = Vector3.Cross(lineDirection, Vector3.up);
                }

                textSide.Normalize();
                var textNormal = Vector3.Cross(textSide, lineDirection);
                // Because textNormal is textSide × lineDirection, the rotation's local X axis
                // works out to lineDirection, so the text runs along the line.
                rotation = Quaternion.LookRotation(textSide, textNormal);
                textRotation = rotation;
            }
            else
            {
                // The 90-degree tilt about X lays the label flat in the sketch plane. rotAngle
                // then turns it about the plane's normal.
                var planeRotation = sketchPlaneTransform.rotation * Quaternion.Euler(Vector3.right * 90);
                rotation = planeRotation * Quaternion.Euler(Vector3.forward * rotAngle);


                // Only the text gets the extra 180-degree turn; the border rectangle keeps the
                // unflipped rotation.
                textRotation = planeRotation * Quaternion.Euler(Vector3.forward * rotAngle) * (reverseText ? Quaternion.Euler(Vector3.forward * 180) : Quaternion.Euler(Vector3.forward * 0));
            }

            //update the rectangle
            if (withBorder)
            {
                _labelBorders.Type = borderType;
                _labelBorders.transform.position = centerPos;
                _labelBorders.transform.rotation = rotation;
                _labelBorders.Width = size.x;
                _labelBorders.Height = size.y;
                // Uses the base thickness, not the stereo minimum applied to the lines.
                _labelBorders.Thickness = dimensionLineThickness;
                _labelBorders.CornerRadius = textBorderCornerRadius;
                _labelBorders.Color = textColor;
            }

            //update the displayed text
            _sceneTextMesh.transform.position = centerPos;
            _sceneTextMesh.transform.rotation = textRotation;
            _sceneTextMesh.text = text;
            _sceneTextMesh.fontSize = fontSize;
            _sceneTextMesh.color = textColor;
        }

        //EDITING Dimension Value
        private void ToggleEditingDimensionValueMode(bool to)
        {
            // Acts only when the field's active state differs from the target, so polling every
            // frame is cheap. The field is positioned and filled just before it is shown.
            if (_sceneInputField && _sceneInputField.gameObject.activeSelf != to)
            {
                if (to)
                {
                    //update the overlap canvas to right there
                    UpdateEditingInputTransform();
                    // The field shows the display value unformatted, while the label rounds to two
                    // decimals.
                    _sceneInputField.text = ImperialUnitHelper.ToDisplayValue(DimensionValue).ToString();
                }

                _sceneInputField.gameObject.SetActive(to);

                if (to)
                {
                    // Focuses the field so the user can type straight away.
                    _sceneInputField.Select();
                }
            }

            // The label border and text are hidden while editing and shown otherwise.
            if (_labelBorders && _labelBorders.gameObject.activeSelf == to)
            {
                _labelBorders.gameObject.SetActive(!to);
            }

            if (_sceneTextMesh && _sceneTextMesh.gameObject.activeSelf == to)
            {
                _sceneTextMesh.gameObject.SetActive(!to);
            }
        }

        void UpdateEditingInputTransform()
        {
            // Places the field on the label border, so it appears where the value was shown.
            _sceneInputField.transform.position = _labelBorders.transform.position;
        }

        /// <summary>
        /// Text that doesn't parse leaves the state as Editing and the value unchanged, so the
        /// field stays open.
        /// </summary>
        private void OnDimensionValueChanged(string value)
        {
            //update dimension value
            if (InputHelper.TryGetFloatValue(value, out var newValue))
            {
                // Converted from display units before storing and reporting, so callers get the
                // internal unit.
                var unitValue = ImperialUnitHelper.FromDisplayValue(newValue);

                DimensionValue = unitValue;
                ValueChangeFunc(unitValue);

                //close editing mode
                CurrentState = VisualDimensionState.Confirmed;
            }
        }

        void OnClickEditDimensionValue(PointerEventData eData)
        {
            // Only the left button opens editing.
            if (eData.button != PointerEventData.InputButton.Left)
            {
                //do nothing on right click
                return;
            }

            //change from confirmed to editing
            if (CurrentState == VisualDimensionState.Confirmed)
            {
                // Only Confirmed moves to Editing. Clicks while already editing or still
                // Uninitialized change nothing.
                CurrentState = VisualDimensionState.Editing;
            }
        }
    }
}

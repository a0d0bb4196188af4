/*
 * Draws a measured-distance dimension between two sketch nodes on a surface and lets the user type
 * a new length for it. A component of this type goes through states: while Unconfirmed it follows
 * the mouse to pick which side of the segment it sits on and how far away, and a left click raises
 * the confirmed event. LoadConstraint then subscribes it to the GraphNodeConstraintManager events,
 * so it redraws when an endpoint moves and destroys itself when its constraint is removed. Every
 * LateUpdate rebuilds the extension lines, dimension line, arrowheads and the label input field
 * from the current node positions. Finishing an edit in the input field validates the number,
 * applies it through the manager, records it for undo and rebuilds the surface geometry.
 */
using UnityEngine;
using UnityEngine.UI;
using Shapes;
using TMPro;
using System;
using Sketch.Core;
using Sketch.Data;
using SmartLocalization;
using Sketch.Helper;
using Sketch.UI;
using Custom.Tool;

namespace Sketch.Components
{
    /// <summary>
    /// World-space dimension marker for one point-to-point constraint; Update drives editing state
    /// and LateUpdate drives geometry.
    /// </summary>
    public class VisualLineConstraint : VisualConstraint
    {
        #region Fields
        public string StartPointId { get; private set; }
        public string EndPointId { get; private set; }
        public string SurfaceId { get; private set; }
        public PointConstraintType ConstraintType { get; private set; }
        public float ConstraintValue { get; private set; }
        /// <summary>
        /// Read each frame by Update; Editing also stops the per-frame label refresh from
        /// overwriting what the user is typing.
        /// </summary>
        public VisualConstraintState CurrentState { get; set; }

        /// <summary>
        /// Raised from TrackAndUpdateTransformBeforeUserConfirm on the frame the left mouse button
        /// goes down while Unconfirmed.
        /// </summary>
        public Action<VisualLineConstraint> OnVisualConstraintConfirmed;
        public Action<VisualLineConstraint> OnVisualConstraintDeleted;

        /// <summary>
        /// Extra perpendicular distance added to the label when the dimension is too short to hold
        /// the label in its gap.
        /// </summary>
        public float labelVerticalOffset = 0.5f;
        public float fontSize = 4.5f;
        /// <summary>
        /// Only the x component is read here, as the minimum original length for the split two-line
        /// layout.
        /// </summary>
        public Vector2 textBorderSizeRect = new Vector2(1.5f, 0.7f);
        public float textLength = 1f;
        public float textBorderCornerRadius = 0.1f;
        public Rectangle.RectangleType borderType = Rectangle.RectangleType.RoundedHollow;
        [Header("Text/border Settings")]
        public float textRotationOffset = 0f;

        [Header("Line Settings")]
        public float offsetDist = 1f;
        public float dimensionLineThickness = 0.05f;
        public LineEndCap endCapType;
        public Color defaultDimensionDraColor = new Color(112f / 255, 116f / 255, 118f / 255, 1); // 707476
        /// <summary>
        /// Border colour of the input field while Editing; _defaultColour is used otherwise.
        /// </summary>
        public Color _editingColour;
        public Color _defaultColour;

        [Header("Internal Components")]
        [SerializeField] private Line _startOffsetLine;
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
        [SerializeField] private RectTransform _sceneInputFieldRT;
        [SerializeField] private Image _sceneInputFieldBorder;
        [SerializeField] private GameObject _editConstraintIcon;

        /// <summary>
        /// Which side of the measured segment the dimension sits on: true maps to +1 along the
        /// perpendicular, false to -1.
        /// </summary>
        bool _sign = true;
        #endregion

        #region Unity Life Cycle Methods

        void Start()
        {
            // Hooks the input field's end-edit callback once, so edits reach
            // OnConstraintValueChanged.
            ConfigureComponents();
        }

        void Update()
        {
            // Runs every frame, so the input field's interactable flag, border colour and edit
            // icon are re-applied continually to match the current state.
            switch (CurrentState)
            {
                case VisualConstraintState.Unconfirmed:
                    TrackAndUpdateTransformBeforeUserConfirm();
                    break;
                case VisualConstraintState.Confirmed:
                    ToggleEditingConstraintValueMode(false);
                    break;
                case VisualConstraintState.Uninitialized:
                    break;
                case VisualConstraintState.Editing:
                    ToggleEditingConstraintValueMode(true);
                    break;
                default:
                    break;
            }
        }

        void LateUpdate()
        {
            // Runs after Update each frame and redraws from the graph node positions, using the
            // offsetDist and _sign most recently set.
            ForceUpdateTransform();
        }

        void OnDestroy()
        {
            // Drops the manager event subscriptions so a destroyed component is not called back.
            CleanUp();
        }

        #endregion

        #region Public Methods

        public void Init(string sourcePointId, string refPointId, SurfaceData targetSurface, int forceUniqueId = 0)
        {
            // Passing 0 (the default) asks GraphHashHelper for a fresh id; any other value reuses
            // the given id.
            UniqueId = forceUniqueId == 0 ? GraphHashHelper.GetVisualConstraintId() : forceUniqueId;
            StartPointId = sourcePointId;
            EndPointId = refPointId;
            SurfaceId = targetSurface.UniqueId;
            // Unconfirmed makes Update start mouse tracking; no manager events are subscribed
            // until LoadConstraint runs.
            CurrentState = VisualConstraintState.Unconfirmed;
        }

        public void LoadConstraint(string sourcePointId, string refPointId, PointConstraintType type, string targetSurfaceId)
        {
            StartPointId = sourcePointId;
            EndPointId = refPointId;
            SurfaceId = targetSurfaceId;
            ConstraintType = type;
            CurrentState = VisualConstraintState.Confirmed;
            ForceUpdateTransform();

            // refresh the event listener in case it is not active.
            GraphNodeConstraintManager.Instance.OnGraphNodePosChanged -= OnNodePosChanged;
            GraphNodeConstraintManager.Instance.OnGraphNodePosChanged += OnNodePosChanged;
            GraphNodeConstraintManager.Instance.OnNodeConstraintAddOrRemoved -= OnConstraintChanged;
            GraphNodeConstraintManager.Instance.OnNodeConstraintAddOrRemoved += OnConstraintChanged;
        }

        public bool AutoAdaptAndSetConstraint()
        {
            // The type is always Dist_XY, and the value sent is the world distance that
            // UpdateLineTransform last stored in ConstraintValue.
            ConstraintType = PointConstraintType.Dist_XY;
            bool setResult = GraphNodeConstraintManager.Instance.AddConstraint(StartPointId, EndPointId, ConstraintType, ConstraintValue);

            if (setResult)
            {
                LoadConstraint(StartPointId, EndPointId, ConstraintType, SurfaceId);
            }
            else
            {
                // A rejected constraint removes the whole marker; the caller still receives false.
                Destroy(gameObject);
            }

            return setResult;
        }

        public override void ForceUpdateTransform()
        {
            // Node coordinates are plane-local; ToVec3_XZ places them on the surface root's XZ
            // plane before TransformPoint converts them to world space.
            var startSketchPlanePoint = GraphNodeConstraintManager.Instance.TryGetNode(StartPointId, SurfaceId);
            var endSketchPlanePoint = GraphNodeConstraintManager.Instance.TryGetNode(EndPointId, SurfaceId);
            var workingSurfaceData = GraphNodeConstraintManager.Instance.LoadedSurfaceDatas[SurfaceId];

            var startWorldPos = workingSurfaceData.SurfaceRootTransform.TransformPoint(startSketchPlanePoint.ToVec3_XZ);
            var endWorldPos = workingSurfaceData.SurfaceRootTransform.TransformPoint(endSketchPlanePoint.ToVec3_XZ);

            UpdateLineTransform(startWorldPos, endWorldPos, workingSurfaceData.SurfaceRootTransform, offsetDist, _sign ? 1 : -1);
        }
        public override void CleanUp()
        {
            // Skips unsubscribing when the manager singleton no longer exists.
            if (GraphNodeConstraintManager.Instance)
            {

                GraphNodeConstraintManager.Instance.OnGraphNodePosChanged -= OnNodePosChanged;
                GraphNodeConstraintManager.Instance.OnNodeConstraintAddOrRemoved -= OnConstraintChanged;
            }

        }

        #endregion

        #region Line Management

        private void ConfigureComponents()
        {
            _inSceneCanvas.worldCamera = SketchCameraManager.Instance.SketchCamera;
            // Only affects a canvas in ScreenSpace-Camera mode; worldCamera is also what
            // PositionInputBoxOnCanvas checks before placing the field.
            _inSceneCanvas.planeDistance = 1f;

            // Starts read-only; ToggleEditingConstraintValueMode turns editing on only in the
            // Editing state.
            _sceneInputField.interactable = false;
            _sceneInputField.onEndEdit.AddListener(OnConstraintValueChanged);

        }

        private void UpdateLineTransform(Vector3 startWorldPos, Vector3 endWorldPos, Transform sketchPlaneTransform, float offsetDist, float sign)
        {
            // Builds a standard dimension: two extension lines from the measured points out to the
            // offset line, the offset line itself (whole or split around a label gap), two
            // arrowheads and a label, all set as local coordinates of each Shapes component.
            var dir = endWorldPos - startWorldPos;
            var oriDist = Vector3.Distance(startWorldPos, endWorldPos);

            // offset up based on the plane
            // or the plane up direction if hovering on 2d Drawings
            var sketchPlaneUp = sketchPlaneTransform.up;

            // from start point to offset direction
            var perDir = Vector3.Cross(dir, sketchPlaneUp).normalized;

            // find the distance between the original line and offseted line
            var verticalOffsetDist = 0.35f * SketchCameraManager.Instance.SketchCamera.orthographicSize + 0.2f;

            // offset start, mid, end point by a certain distance:
            var normDir = dir.normalized;

            // offsetted points:
            var offseteStartPoint = startWorldPos + perDir * offsetDist * sign;
            // Each half of the dimension line stops (oriDist - verticalOffsetDist) / 2 short of
            // the middle, leaving a gap of verticalOffsetDist for the label. Example: oriDist 5,
            // orthographicSize 4 gives a gap of 0.35*4+0.2 = 1.6 and halves of 1.7. When
            // verticalOffsetDist exceeds oriDist the single-line layout below is used instead.
            var offseteMidStartPoint = startWorldPos + normDir * ((oriDist - verticalOffsetDist) / 2) + perDir * offsetDist * sign;
            // Mirrors the mid-start point from the end side, so both halves have equal length.
            var offseteMidEndPoint = endWorldPos - normDir * ((oriDist - verticalOffsetDist) / 2) + perDir * offsetDist * sign;
            var offseteEndPoint = endWorldPos + perDir * offsetDist * sign;

            // if the length of the dimension can fit the name inside,              
            bool centerLabelFit = oriDist - textBorderSizeRect.x > 0 && oriDist - verticalOffsetDist > 0;

            // offsetStartLine
            _startOffsetLine.Start = _startOffsetLine.transform.InverseTransformPoint(startWorldPos);
            _startOffsetLine.End = _startOffsetLine.transform.InverseTransformPoint(offseteStartPoint);
            _startOffsetLine.Thickness = dimensionLineThickness;
            _startOffsetLine.Color = defaultDimensionDraColor;

            if (centerLabelFit)
            {

                // Only one layout's line objects are active at a time; the other layout's lines
                // are hidden, not recalculated.
                _centerSingleLine.gameObject.SetActive(false);

                _centerStartLine.gameObject.SetActive(true);
                _centerEndLine.gameObject.SetActive(true);

                // centerStartLine
                _centerStartLine.Start = _centerStartLine.transform.InverseTransformPoint(offseteStartPoint);
                _centerStartLine.End = _centerStartLine.transform.InverseTransformPoint(offseteMidStartPoint);
                _centerStartLine.Thickness = dimensionLineThickness;
                _centerStartLine.Color = defaultDimensionDraColor;

                // centerEndLine
                _centerEndLine.Start = _centerEndLine.transform.InverseTransformPoint(offseteMidEndPoint);
                _centerEndLine.End = _centerEndLine.transform.InverseTransformPoint(offseteEndPoint);
                _centerEndLine.Thickness = dimensionLineThickness;
                _centerEndLine.Color = defaultDimensionDraColor;

            }
            else
            {
                _centerSingleLine.gameObject.SetActive(true);

                _centerStartLine.gameObject.SetActive(false);
                _centerEndLine.gameObject.SetActive(false);

                _centerSingleLine.Start = _centerSingleLine.transform.InverseTransformPoint(offseteStartPoint);
                _centerSingleLine.End = _centerSingleLine.transform.InverseTransformPoint(offseteEndPoint);
                _centerSingleLine.Thickness = dimensionLineThickness;
                _centerSingleLine.Color = defaultDimensionDraColor;

            }

            // centerStartTri
            _centerStartTriangle.SetTriangleVertex(0, _centerStartTriangle.transform.InverseTransformPoint(offseteStartPoint));
            _centerStartTriangle.SetTriangleVertex(1, _centerStartTriangle.transform.InverseTransformPoint(offseteStartPoint + normDir * 0.1f + perDir * 0.1f));
            _centerStartTriangle.SetTriangleVertex(2, _centerStartTriangle.transform.InverseTransformPoint(offseteStartPoint + normDir * 0.1f - perDir * 0.1f));
            _centerStartTriangle.ColorMode = Triangle.TriangleColorMode.Single;
            _centerStartTriangle.Color = defaultDimensionDraColor;

            // centerEndTri
            _centerEndTriangle.SetTriangleVertex(0, _centerEndTriangle.transform.InverseTransformPoint(offseteEndPoint));
            _centerEndTriangle.SetTriangleVertex(1, _centerEndTriangle.transform.InverseTransformPoint(offseteEndPoint - normDir * 0.1f + perDir * 0.1f));
            _centerEndTriangle.SetTriangleVertex(2, _centerEndTriangle.transform.InverseTransformPoint(offseteEndPoint - normDir * 0.1f - perDir * 0.1f));
            _centerEndTriangle.ColorMode = Triangle.TriangleColorMode.Single;
            _centerEndTriangle.Color = defaultDimensionDraColor;

            // offsetEndLine
            _endOffsetLine.Start = _endOffsetLine.transform.InverseTransformPoint(offseteEndPoint);
            _endOffsetLine.End = _endOffsetLine.transform.InverseTransformPoint(endWorldPos);
            _endOffsetLine.Thickness = dimensionLineThickness;
            _endOffsetLine.Color = defaultDimensionDraColor;

            // label
            var labelOffsetDist = centerLabelFit ? offsetDist : (labelVerticalOffset + offsetDist);
            var labelOffset = labelOffsetDist * sign;

            // from start point to offset direction
            var labelPerDir = Vector3.Cross(dir, sketchPlaneUp).normalized;

            var labelStartWorldPos = startWorldPos + labelPerDir * labelOffset;
            var labelEndWorldPos = endWorldPos + labelPerDir * labelOffset;
            // Label anchor is the midpoint of the segment shifted by the label offset.
            var labelCenterPos = (labelEndWorldPos + labelStartWorldPos) / 2f;

            // The displayed and stored value is recomputed from world positions on every redraw,
            // overwriting any earlier value.
            ConstraintValue = Vector3.Distance(startWorldPos, endWorldPos);

            // if the constraint is aligned with x axis (on plane)
            float labelAngle = Math3d.SignedVectorAngle(sketchPlaneTransform.right, dir, sketchPlaneTransform.up);

            // flip the name plate if restructive
            var viewVector = (GraphDimensionManager.Instance.CurrentDrawCam.transform.position - sketchPlaneTransform.position).normalized;
            // Angle of the segment against the draw camera's right vector, measured about the view
            // direction; outside [-90, 90] means the text would read upside down.
            var camTargetAngle = Math3d.SignedVectorAngle(GraphDimensionManager.Instance.CurrentDrawCam.transform.right, dir, viewVector);
            var shouldFlipText = camTargetAngle >= -90 && camTargetAngle <= 90 ? false : true;

            UpdateLabelTransform(
                startWorldPos, endWorldPos, labelCenterPos,
                sketchPlaneTransform,
                -labelAngle,
                textBorderSizeRect,
                defaultDimensionDraColor,
                "<color=black>" + ConstraintValue.ToDisplayValue().ToString("F2") + "</color>" + DrawingManager.GetUnitSuffixRichText(),
                true, shouldFlipText);

        }

        private void UpdateLabelTransform(Vector3 startWorldPos, Vector3 endWorldPos, Vector3 centerPos, Transform sketchPlaneTransform, float rotAngle, Vector2 size, Color textColor, string text, bool withBorder = true, bool reverseText = false)
        {
            // Of the parameters, only the text and the three positions are read here; the text is
            // left untouched while Editing so typed input survives the per-frame redraw.
            if (CurrentState != VisualConstraintState.Editing)
            {
                _sceneInputField.text = text;
            }

            // World-space direction of the segment, later turned into an on-screen angle for the
            // field's rotation.
            var normDir = (endWorldPos - startWorldPos).normalized;

            // Position the input field on the canvas
            PositionInputBoxOnCanvas(centerPos, normDir);
        }

        private void PositionInputBoxOnCanvas(Vector3 worldPosition, Vector3 direction)
        {
            // Without a camera, world-to-screen conversion is impossible, so the field keeps its
            // last placement.
            if (_inSceneCanvas.worldCamera == null)
            {
                return;
            }

            // convert world position to canvas position
            Vector3 screenPoint = _inSceneCanvas.worldCamera.WorldToScreenPoint(worldPosition);

            // set the position of the input box
            RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)_sceneInputFieldRT.parent, screenPoint, _inSceneCanvas.worldCamera, out var localPoint);
            _sceneInputFieldRT.localPosition = localPoint;

            // compute direction's rotation and apply it to the rect transform;
            Vector3 screenDir = _inSceneCanvas.worldCamera.WorldToScreenPoint(worldPosition + direction) - screenPoint;
            var rad = Mathf.Atan2(screenDir.y, screenDir.x);
            float angle = rad * Mathf.Rad2Deg;
            // Example: a segment pointing left on screen gives 180 degrees, which flips and ends
            // at 360, so the text stays upright; at 45 degrees no flip is applied.
            bool shouldFlip = angle >= -90 && angle <= 90 ? false : true;
            _sceneInputFieldRT.localRotation = Quaternion.Euler(0, 0, angle) * (shouldFlip ? Quaternion.Euler(Vector3.forward * 180) : Quaternion.Euler(Vector3.forward * 0));// label rot correction

        }

        private void TrackAndUpdateTransformBeforeUserConfirm()
        {
            // While unconfirmed, positions come from the generated control-point objects in the
            // scene, not from the graph coordinates ForceUpdateTransform uses.
            var startSketchPlanePoint = GraphNodeConstraintManager.Instance.TryGetNode(StartPointId, SurfaceId) as GraphSketchNode;
            var endSketchPlanePoint = GraphNodeConstraintManager.Instance.TryGetNode(EndPointId, SurfaceId) as GraphSketchNode;
            var workingSurfaceData = GraphNodeConstraintManager.Instance.LoadedSurfaceDatas[SurfaceId];

            var startWorldPos = startSketchPlanePoint.GeneratedCPoint.transform.position;
            var endWorldPos = endSketchPlanePoint.GeneratedCPoint.transform.position;

            var screenStartPos = GraphDimensionManager.Instance.CurrentDrawCam.WorldToScreenPoint(startWorldPos);
            var screenEndPos = GraphDimensionManager.Instance.CurrentDrawCam.WorldToScreenPoint(endWorldPos);
            // The side of the screen-space segment that the cursor is on decides the sign of the
            // offset.
            _sign = Math3d.IsPointOnLineSegmentLeft(screenStartPos, screenEndPos, Input.mousePosition);

            // get projected mouse point
            var projectedPoint = Math3d.ProjectPointOnLineSegment(screenStartPos, screenEndPos, Input.mousePosition);
            // Pixel distance from the cursor to its projection on the segment, divided by 100 and
            // floored at 0.5: 30 px gives 0.3, raised to 0.5; 200 px gives 2.
            offsetDist = Vector3.Distance(Input.mousePosition, projectedPoint) / 100;
            offsetDist = offsetDist < 0.5f ? 0.5f : offsetDist;

            UpdateLineTransform(startWorldPos, endWorldPos, workingSurfaceData.SurfaceRootTransform, offsetDist, _sign ? 1 : -1);

            // GetKeyDown is true only on the press frame, so the event is raised once per click;
            // listeners decide what confirmation does.
            if (Input.GetKeyDown(KeyCode.Mouse0))
            {
                OnVisualConstraintConfirmed?.Invoke(this);
            }
        }

        #endregion

        #region Edit Constraint Value

        /// <summary>
        /// Called every frame from Update, so these assignments must stay cheap and idempotent.
        /// </summary>
        private void ToggleEditingConstraintValueMode(bool to)
        {
            if (to == true)
            {
                _sceneInputField.interactable = true;
                _sceneInputFieldBorder.color = _editingColour;

                // switch to the input filed
                _editConstraintIcon.SetActive(false);

            }
            else
            {

                _sceneInputField.interactable = false;
                _sceneInputFieldBorder.color = _defaultColour;

                _editConstraintIcon.SetActive(true);
            }
        }

        private void UpdateEditingInputTransform()
        {
            // Snaps the input field onto the world position of the label border rectangle.
            _sceneInputField.transform.position = _labelBorders.transform.position;
        }

        #endregion

        #region Events

        /// <summary>
        /// For updating line transform
        /// </summary>
        private void OnNodePosChanged(Transform surfaceTranform, PlaneConstraintGraph targetConstraintGraph, System.Collections.Generic.Dictionary<string, Vector2> modifiedNodePositions)
        {
            // One redraw is enough however many of the two endpoints moved, hence the early return
            // on the first match.
            foreach (var nodePosInfo in modifiedNodePositions)
            {
                if (nodePosInfo.Key == StartPointId || nodePosInfo.Key == EndPointId)
                {
                    ForceUpdateTransform();
                    return;
                }
            }
        }

        /// <summary>
        /// For deleting itself whenever the constraint is removed
        /// </summary>
        private void OnConstraintChanged(Transform surfaceTranform, PlaneConstraintGraph targetConstraintGraph, string sourceNodeId, string constraintId, bool status)
        {
            // since we will need to move the constraints for end points as well after the initial creation:
            // we will need to check the constraint key aginst both start and end points
            var keyTuple = PlaneConstraintGraph.GetConstraintKeys(StartPointId, EndPointId, ConstraintType);
            if (keyTuple.Item1 != constraintId && keyTuple.Item2 != constraintId)
            {
                return;
            }

            // if a constraint is added, skip deletion.
            if (status == true)
            {
                return;
            }

            CleanUpAndDestroySelf();
        }

        private void CleanUpAndDestroySelf()
        {
            // Unsubscribes before Destroy so no event reaches this object after destruction; the
            // later OnDestroy call unsubscribes again, which has no effect on handlers already
            // removed.
            GraphNodeConstraintManager.Instance.OnGraphNodePosChanged -= OnNodePosChanged;
            GraphNodeConstraintManager.Instance.OnNodeConstraintAddOrRemoved -= OnConstraintChanged;

            Destroy(gameObject);
        }

        #endregion

        #region Constraint Value Changes

        private void MarkSurfaceNodesMovedForRebuild()
        {
            // Each lookup is guarded and returns quietly, so a missing surface, data or graph just
            // skips the marking.
            if (DrawingManager.LoadedSurfaces == null) return;

            SketchOnSurface surface;
            if (!DrawingManager.LoadedSurfaces.TryGetValue(SurfaceId, out surface)) return;
            if (surface == null || surface.SurfaceData == null) return;

            var constraintGraph = surface.SurfaceData.SurfaceConstraintGraph;
            if (constraintGraph == null || constraintGraph.NodePoints == null) return;

            // Marks every node of the surface graph as moved, not just the two endpoints, since a
            // length change can move more than these two.
            constraintGraph.MarkNodesMoved(constraintGraph.NodePoints.Keys);
        }

        /// <summary>
        /// Callback method for when the inspector field value is changed
        /// </summary>
        private void OnConstraintValueChanged(string value)
        {
            // Captured before any change so the undo record holds the value shown before this
            // edit.
            var oldConstraintValue = ConstraintValue;
            var newConstraintValue = ConstraintValue;

            // if no user input, ignore input and also toggle the mode
            if (string.IsNullOrEmpty(value))
            {
                // An empty submission cancels the edit: back to Confirmed with nothing changed.
                CurrentState = VisualConstraintState.Confirmed;
                return;
            }
            else
            {
                // Unparseable text becomes 0, which the range check below rejects; parsed input is
                // converted from display units with FromDisplayValue.
                newConstraintValue = InputHelper.TryGetFloatValue(value, out float val) ? val.FromDisplayValue() : 0;
            }

            // When the new constraint value is true, it means it passed all validations, ready to apply transform change
            if (newConstraintValue > 0 && newConstraintValue < 1000 && GraphNodeConstraintManager.Instance.ModifyConstraintValue(StartPointId, EndPointId, ConstraintType, newConstraintValue))
            {
                ConstraintValue = newConstraintValue;
                // Redraws from the updated node positions; this also rewrites ConstraintValue from
                // the new world distance, and that is the value passed to the undo record.
                ForceUpdateTransform();
                CurrentState = VisualConstraintState.Confirmed;

                SketchRecordsManager.Instance.RecordAction_ModifyPointConstraint(SurfaceId, UniqueId, StartPointId, EndPointId, ConstraintType, oldConstraintValue, ConstraintValue);
                // Marking nodes as moved comes before the spline and poly-mesh rebuilds on the
                // current surface.
                MarkSurfaceNodesMovedForRebuild();

                SketchOnSurface.RebuildSplinesOnCurrentSurface();
                SketchOnSurface.RebuildPolyMeshOnCurrentSurface();
                return;
            }

            // Otherwise, it's a invalid input, no transform change.
            CurrentState = VisualConstraintState.Confirmed;

            var messageProps = new SketchMessageInfoContainer
            {
                TitleTextLocalised = LanguageManager.Instance.GetTextValue("LabelInfo"),
                BodyTextLocalised = LanguageManager.Instance.GetTextValue("PopupLabelModifyContraint"),
            };

            // Tells the user the value was not applied, using localised title and body texts.
            PopupGenerator.QueuePopupWithData("SketchMessagePopup", messageProps);
        }

        #endregion
    }
}

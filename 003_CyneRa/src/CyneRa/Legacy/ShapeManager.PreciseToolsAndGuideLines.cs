/*
 * Switches ShapeManager's three precision tools (rotate, move and scale) and draws their in-scene
 * feedback: a rotation arc with a sector outline, and horizontal and vertical displacement lines
 * with distance labels while a selection is moved. Each toggle stores its flag and shows its own
 * side panel. When something is selected it refreshes the selection controls. When dimensions are
 * enabled it switches the dimension UI and pauses or resumes any active tutorial. The drawing
 * methods read selection state kept elsewhere in the class: currentSelectionBounds, the normalised
 * right, up and forward control axes, and the object returned by GetGroupKing. DrawMoveLines
 * measures travel from a baseline recorded when that object changes, and every polyline goes
 * through DrawLine, which creates its object on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataModel;
using FishNet.Object;
using CyneRa.Common;
using CyneRa.Extensions;
using UnityEngine;

namespace CyneRa.Legacy
{
    public partial class ShapeManager : MonoBehaviour
    {
        /// <summary>
        /// Turns the rotation tool on or off. The flag is stored first because every later step
        /// reads IsRotationHandlesOn rather than the argument.
        /// </summary>
        public void SetPreciseRotate(bool on)
        {
            IsRotationHandlesOn = on;
            
            // The cached rotation handler's axes follow the flag, so turning the tool off also
            // removes the rotation handles.
            CachedRotationHandler.SetAllAxis(IsRotationHandlesOn);
            
            // Side panels are hidden before only the rotation panel is toggled, so a panel left
            // open by another precision tool does not stay on screen beside it.
            PrecisionToolUIManager.Instance.HideAllPrecisionSidePanelUI();
            PrecisionToolUIManager.Instance.TogglePrecisionSidePanelUI(PrecisionUIType.Rotation, IsRotationHandlesOn);

            // Controls and icons are refreshed only when shapes are selected. With an empty
            // selection only the flag, handles and panels change.
            if (selectedShapes.Count > 0)
            {
                SetActiveManipulationControls(true);

                // SetIconState runs as a coroutine, so icon updates may finish on later frames
                // rather than before this method returns.
                StartCoroutine(SetIconState());
            }

            // Dimension UI and tutorial handling apply only while dimensions are enabled.
            // Otherwise the method ends after the panel and selection steps.
            if (DimensionsManager.Instance.IsDimensionsEnabled)
            {
                if (IsRotationHandlesOn)
                {
                    // Invoking the rotation tab's click handler selects that tab as if the user
                    // had pressed it, keeping the side panel on the matching page.
                    PrecisionToolUIManager.Instance.tabButtonDict[PrecisionUIType.Rotation].OnClick();
                    
                    // Because this branch runs only when the flag is true, the negated flag passes
                    // false here, turning the dimension UI off while rotating.
                    DimensionsManager.Instance.SetAllActive(!IsRotationHandlesOn, null);
                    // The rotate in-scene widget is also deactivated through its GameObject,
                    // separately from the SetAllActive call above.
                    DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.Rotate].gameObject
                        .SetActive(false);

                    // An active tutorial has its overlays hidden and is then paused, so its
                    // prompts do not cover the rotation handles.
                    if (PopupTutorials.Instance.ActiveTutorial != null)
                    {
                        PopupTutorials.Instance.SetOverlaysActive(false);
                        PopupTutorials.Instance.PauseTutorial();
                    }
                }

                if (!IsRotationHandlesOn)
                {
                    // When rotation is turned off the dimension UI is refreshed immediately
                    // instead of waiting for its next update.
                    DimensionsManager.Instance.UpdateNow();
                    
                    if (PopupTutorials.Instance.ActiveTutorial != null)
                    {
                        // The tutorial is resumed before its overlays are shown again, the reverse
                        // of the order used when pausing.
                        PopupTutorials.Instance.ResumeTutorial();
                        PopupTutorials.Instance.SetOverlaysActive(true);
                    }
                }
            }
        }

        /// <summary>
        /// Turns the precise move tool on or off, following the same pattern as SetPreciseRotate
        /// but driving the Move in-scene widget and the position panel.
        /// </summary>
        public void SetPreciseMove(bool on)
        {
            IsPreciseMoveUIOn = on;
            
            PrecisionToolUIManager.Instance.HideAllPrecisionSidePanelUI();
            PrecisionToolUIManager.Instance.TogglePrecisionSidePanelUI(PrecisionUIType.Position, IsPreciseMoveUIOn);
            // The Move widget's IsActive follows the flag whether or not dimensions are enabled.
            DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.Move].IsActive = IsPreciseMoveUIOn;

            if (selectedShapes.Count > 0)
            {
                // With a selection, the bounds are recalculated instead of re-enabling
                // manipulation controls, so later line and label placement reads fresh
                // currentSelectionBounds.
                CalculateBounds();
                
                StartCoroutine(SetIconState());
            }

            if (DimensionsManager.Instance.IsDimensionsEnabled)
            {
                if (IsPreciseMoveUIOn)
                {
                    PrecisionToolUIManager.Instance.tabButtonDict[PrecisionUIType.Position].OnClick();
                    // With the flag true this passes false, together with the Move, DisplacementX
                    // and DisplacementY types as further arguments.
                    DimensionsManager.Instance.SetAllActive(!IsPreciseMoveUIOn, InSceneUIType.Move,
                        InSceneUIType.DisplacementX, InSceneUIType.DisplacementY);

                    if (PopupTutorials.Instance.ActiveTutorial != null)
                    {
                        PopupTutorials.Instance.SetOverlaysActive(false);
                        PopupTutorials.Instance.PauseTutorial();
                    }
                }
                else
                {
                    // Turning move off resumes any tutorial paused by the on branch. Unlike
                    // rotation, no UpdateNow call is made here.
                    if (PopupTutorials.Instance.ActiveTutorial != null)
                    {
                        PopupTutorials.Instance.ResumeTutorial();
                        PopupTutorials.Instance.SetOverlaysActive(true);
                    }
                }
            }
        }

        /// <summary>
        /// Turns the precise scale tool on or off, driving the dimension panel and the ScaleArrow
        /// widget.
        /// </summary>
        public void SetPreciseScale(bool on)
        {
            IsPreciseScaleUIOn = on;
            
            PrecisionToolUIManager.Instance.HideAllPrecisionSidePanelUI();
            PrecisionToolUIManager.Instance.TogglePrecisionSidePanelUI(PrecisionUIType.Dimension, IsPreciseScaleUIOn);

            if (selectedShapes.Count > 0)
            {
                // Manipulation controls are re-enabled for the selection, as in SetPreciseRotate,
                // rather than recalculating bounds.
                SetActiveManipulationControls(true);
                
                StartCoroutine(SetIconState());
            }

            if (DimensionsManager.Instance.IsDimensionsEnabled)
            {
                if (IsPreciseScaleUIOn)
                {
                    PrecisionToolUIManager.Instance.tabButtonDict[PrecisionUIType.Dimension].OnClick();
                    // The dimension UI is switched off, with the Height and Width types passed as
                    // further arguments.
                    DimensionsManager.Instance.SetAllActive(false, InSceneUIType.Height, InSceneUIType.Width);

                    // The tutorial is paused only if it is on its last step or is not the one
                    // named "Grow your hair". That tutorial therefore keeps running through its
                    // earlier steps while scale is on.
                    if (PopupTutorials.Instance.ActiveTutorial != null
                        && (PopupTutorials.Instance.IsTutorialOnLastStep
                            || PopupTutorials.Instance.ActiveTutorialName != "Grow your hair"))
                    {
                        PopupTutorials.Instance.SetOverlaysActive(false);
                        PopupTutorials.Instance.PauseTutorial();
                    }
                }
                else
                {
                    // Any active tutorial is resumed when scale turns off, even one that the on
                    // branch left running.
                    if (PopupTutorials.Instance.ActiveTutorial != null)
                    {
                        PopupTutorials.Instance.ResumeTutorial();
                        PopupTutorials.Instance.SetOverlaysActive(true);
                    }
                }
            }

            // The ScaleArrow widget is set last, after the dimension and tutorial steps, and
            // regardless of whether dimensions are enabled.
            DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.ScaleArrow].IsActive = IsPreciseScaleUIOn;
        }
        
        /// <summary>
        /// Builds CIRCLE_POINT_SIZE world-space points of an arc around the selection bounds
        /// centre. It works in the plane of the right and up control axes, in originTransform's
        /// local space.
        /// </summary>
        private List<Vector3> GetCirclePoints(float radius, float degreeToRotate, Transform originTransform,
            float startAngle = 0f)
        {
            // The sweep is limited to one full turn either way. For example, 500 becomes 360.
            degreeToRotate = Mathf.Clamp(degreeToRotate, -360f, 360f);
            // The step per point is the sweep divided by 720. A 90 degree sweep gives 0.125
            // degrees per point, so 720 points would cover exactly 90 degrees.
            var deltaAngle = degreeToRotate / 720f;
            // Under a mirrored (negative) local scale, the axes that are still positive have their
            // sign flipped and the negative ones are left at +1. A scale of (-1, 2, 3) gives (1,
            // -1, -1), and TransformPoint then applies the scale.
            var originSizeScalar = Vector3.one;
            if (originTransform.localScale.x < 0f || originTransform.localScale.y < 0f ||
                originTransform.localScale.z < 0f)
            {
                originSizeScalar = new Vector3(originTransform.localScale.x > 0f ? -originSizeScalar.x : originSizeScalar.x,
                    originTransform.localScale.y > 0f ? -originSizeScalar.y : originSizeScalar.y,
                    originTransform.localScale.z > 0f ? -originSizeScalar.z : originSizeScalar.z);
            }

            // startAngle is used directly in Cos and Sin, so it is in radians, while the step is
            // converted from degrees.
            var circleAngle = startAngle;
            var circlePoints = new List<Vector3>(CIRCLE_POINT_SIZE);
            for (var i = 0; i < CIRCLE_POINT_SIZE; i++)
            {
                // The angle is decreased before the first point is computed, so point 0 already
                // sits one step past startAngle. A positive sweep runs in the direction of
                // decreasing angle.
                circleAngle -= deltaAngle * Mathf.Deg2Rad;
                var x = radius * Mathf.Cos(circleAngle);
                var y = radius * Mathf.Sin(circleAngle);

                // The cosine and sine terms are placed along the (possibly sign-flipped) right and
                // up axes, so the arc lies in the selection controls' plane whatever the object's
                // rotation.
                var verticalVector = Vector3.Scale(selectionControlsUpNormalised, originSizeScalar) * y;
                var horizontalVector = Vector3.Scale(selectionControlsRightNormalised, originSizeScalar) * x;

                // Points are offset from the bounds centre in local space and only then converted
                // to world space by originTransform.
                var directionPoint = currentSelectionBounds.center + verticalVector + horizontalVector;
                var worldSpacePoint = originTransform.TransformPoint(directionPoint);

                circlePoints.Add(worldSpacePoint);
            }

            return circlePoints;
        }
        
        /// <summary>
        /// Draws the rotation feedback: an arc for the current rotation plus a two-segment outline
        /// joining the arc's ends through the selection centre. Nothing is drawn when shapeKing is
        /// missing or destroyed.
        /// </summary>
        private void DrawCircle(GameObject shapeKing, float angleToRotate)
        {
            if (shapeKing)
            {
                // The radius is the larger of the bounds size measured along the right and up
                // axes, the full size rather than the half extent. A 4 by 2 selection gives a
                // radius of 4, so the arc clears the selection.
                var horizontalSize =
                    Mathf.Abs(Vector3.Dot(currentSelectionBounds.size, selectionControlsRightNormalised));
                var verticalSize = Mathf.Abs(Vector3.Dot(currentSelectionBounds.size, selectionControlsUpNormalised));

                var groupKing = GetGroupKing(string.Empty);
                // cachedOriginMatrix is passed as the transform that the arc is built in, and
                // CachedStartRotationAngle as the start angle.
                var circlePoints =
                    GetCirclePoints(Mathf.Max(horizontalSize, verticalSize), angleToRotate, cachedOriginMatrix,
                        CachedStartRotationAngle);
                // Fewer than three points cannot form a visible arc, so nothing is drawn and the
                // existing lines keep their previous points.
                if (circlePoints.Count < 3)
                {
                    return;
                }

                // Index 719 is the arc's far end and index 0 its start. The edge line goes from
                // the far end through the selection centre back to the start, outlining the swept
                // sector.
                var firstPoint = circlePoints[719];
                // The centre point is converted with the GetGroupKing object's transform, not the
                // arc's origin transform.
                var itemPoint = groupKing.transform.TransformPoint(currentSelectionBounds.center);
                var lastPoint = circlePoints[0];
                var edgeLinePoints = new List<Vector3> { firstPoint, itemPoint, lastPoint };

                // The line colour matches the rotate widget's background so the arc and widget
                // read as one control.
                var customLineColour =
                    DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.Rotate].backgroundSprite.color;
                // Beyond one full turn the colour's brightness changes with the turn count. For
                // 450, ceil(1.25) / 10 gives 0.2. For -450, ceil(-1.25) / 10 gives -0.1. The
                // result is clamped to -1 to 1.
                if (CachedRotationDelta > 360 || CachedRotationDelta < -360)
                {
                    var brightness = Mathf.Clamp(Mathf.Ceil(CachedRotationDelta / 360f) / 10f, -1f, 1f);
                    customLineColour = customLineColour.ChangeColorBrightness(brightness);
                }

                // Both lines are kept in fields passed by ref, so each call reuses the objects
                // created on the first call.
                DrawLine(ref _circleLine, circlePoints, customLineColour, "Circle Line");
                DrawLine(ref _sectorEdgeLine, edgeLinePoints, customLineColour, "Edge Line");
            }
        }
        
        /// <summary>
        /// Sets a polyline on the given DrawLine component. On first use it creates a child
        /// GameObject named lineName under this manager and writes the component back through the
        /// ref, so the caller's field owns it from then on.
        /// </summary>
        private void DrawLine(ref DrawLine lineRef, List<Vector3> points, Color colour, string lineName)
        {
            if (lineRef == null)
            {
                var lineGO = new GameObject(lineName);
                lineGO.transform.parent = transform;
                // The new object starts at the world origin. This matters only if the line
                // component uses its transform.
                lineGO.transform.position = Vector3.zero;

                lineRef = lineGO.AddComponent<DrawLine>();
            }

            if (lineRef != null)
            {
                // While AR is enabled and not paused the line is laid out for the AR camera.
                // Otherwise, including when no ARManager exists, the editor shapes camera is used.
                // lineThickness applies in both cases.
                if (ARManager.Instance != null && ARManager.Instance.isAREnabled && !ARManager.Instance.isPaused)
                {
                    lineRef.SetPolyline(ARManager.Instance.arCamera, points, colour, lineThickness);
                }
                else
                {
                    lineRef.SetPolyline(ReferenceManagerSplash.Instance.editorShapesCamera, points, colour,
                        lineThickness);
                }
            }
        }
        /// <summary>
        /// Sets whether positions are measured globally or locally and then re-evaluates the mode
        /// through EvaluateMode.
        /// </summary>
        public void SetPositionMode(bool to)
        {
            _isGlobalSelect = to;

            EvaluateMode();
        }

        /// <summary>
        /// Same as SetPositionMode(false).
        /// </summary>
        public void ResetPositionMode()
        {
            _isGlobalSelect = false;
            EvaluateMode();
        }

        /// <summary>
        /// Clears an indicator line and its end-cap line when the indicator's point count differs
        /// from the new point list, so no stale points remain before it is redrawn. endLine is
        /// cleared only when the indicator itself exists and mismatches.
        /// </summary>
        private void ResetMoveIndicatorLine(ref DrawLine indicatorLine, ref DrawLine endLine,
            List<Vector3> updatePoints)
        {
            if (indicatorLine != null && indicatorLine.NumPoints != updatePoints.Count)
            {
                // The cast selects the list overload of SetPolyline for the null argument.
                indicatorLine.SetPolyline((List<Vector3>)null);
                if (endLine != null)
                {
                    endLine.SetPolyline((List<Vector3>)null);
                }
            }
        }
        
        /// <summary>
        /// Draws the horizontal and vertical displacement lines of a move, with end caps and
        /// distance labels. Travel is measured from where the GetGroupKing object stood when it was
        /// first seen, in world axes when IsGlobalPosition is set and in its local axes otherwise.
        /// The dotted parameter is not read here.
        /// </summary>
        private void DrawMoveLines(bool dotted)
        {
            // The padding adds to the bounds extents so the lines sit off the shape's surface:
            // none for Shaper designs, 0.5 for Voxel, and paddingMaker3D for any other design
            // type.
            var bufferThresholdVector = Vector3.one;

            switch (shapeCanvas.designType)
            {
                case EnuDesignType.Shaper:
                    bufferThresholdVector = Vector3.zero;
                    break;
                case EnuDesignType.Voxel:
                    bufferThresholdVector = Vector3.one * .5f;
                    break;
                default:
                    bufferThresholdVector = Vector3.one * paddingMaker3D;
                    break;
            }

            // With no object from GetGroupKing there is nothing to measure, so the method returns
            // before touching lines or labels.
            var groupKing = GetGroupKing(string.Empty);
            var hasNewGroupKing = false;
            if (groupKing == null)
            {
                return;
            }

            // A different object becomes the new baseline. Its current positions are stored so its
            // travel starts from zero, and hasNewGroupKing makes the labels below show 0 for this
            // call.
            if (_cachedGroupKing != groupKing)
            {
                hasNewGroupKing = true;
                previousLocalPosition = groupKing.transform.localPosition;
                previousWorldPosition = groupKing.transform.position;
                _cachedGroupKing = groupKing;
            }

            Vector3 groupCenterTravelDistance;
            Vector3 horizontalMaxExtent;
            Vector3 verticalMaxExtent;
            int scaleMultier;
            
            Vector3 cornerOfBoundsAlongX;
            Vector3 oppositeCornerOfBoundsAlongX;
            Vector3 cornerOfBoundsAlongY;
            Vector3 oppositeCornerOfBoundsAlongY;
            
            Vector3 p2Z;
            Vector3 p3Z;
            Vector3 p4Z;
            Vector3 p5Z;
            List<Vector3> displacementMovePointsX;
            List<Vector3> displacementMovePointsY;
            List<Vector3> horizontalEndLineUIPositions;
            List<Vector3> verticalEndLineUIPositions;
            if (IsGlobalPosition)
            {
                // World-space travel since the baseline, split into its components along the right
                // and up control axes.
                groupCenterTravelDistance = groupKing.transform.position - previousWorldPosition;
                _horizontalDelta = Vector3.Dot(groupCenterTravelDistance, selectionControlsRightNormalised);
                _verticalDelta = Vector3.Dot(groupCenterTravelDistance, selectionControlsUpNormalised);

                // A move of more than 0.1 along an axis puts the line on the opposite side of the
                // bounds, the trailing side. Small or negative moves keep the positive side.
                var vector3X_Neg = _horizontalDelta > 0.1
                    ? -selectionControlsRightNormalised
                    : selectionControlsRightNormalised;
                var vector3Y_Neg =
                    _verticalDelta > 0.1 ? -selectionControlsUpNormalised : selectionControlsUpNormalised;

                // The corner offset is the padded extent projected onto the chosen side. With
                // extents.x 5, no padding and a move of +10, the offset is -5 along right.
                horizontalMaxExtent = Vector3.Scale(currentSelectionBounds.extents + bufferThresholdVector, vector3X_Neg);
                // During scaling, or if the last displayed action was scaling, the forward term
                // flips sign, moving the line to the other forward face of the bounds.
                scaleMultier = 1;
                if (currentShapeAction == ShapeActionType.Scale || _lastShapeActionForDisplay == ShapeActionType.Scale)
                {
                    scaleMultier = -1;
                }
                horizontalMaxExtent -= scaleMultier * Vector3.Scale(currentSelectionBounds.extents, selectionControlsForwardNormalised);
                cornerOfBoundsAlongX = groupKing.transform.position + horizontalMaxExtent;

                // The opposite end steps back by the travelled amount. Continuing the example, the
                // corner is 5 behind the centre and the opposite end 15 behind, so the line spans
                // the 10 units moved.
                oppositeCornerOfBoundsAlongX = groupKing.transform.position + horizontalMaxExtent - _horizontalDelta * selectionControlsRightNormalised;

                verticalMaxExtent = Vector3.Scale(currentSelectionBounds.extents + bufferThresholdVector, vector3Y_Neg);
                verticalMaxExtent -= scaleMultier * (Vector3.Scale(currentSelectionBounds.extents, selectionControlsForwardNormalised));
                cornerOfBoundsAlongY = groupKing.transform.position + verticalMaxExtent;

                oppositeCornerOfBoundsAlongY = groupKing.transform.position + verticalMaxExtent - _verticalDelta * selectionControlsUpNormalised;

                //p0 = transform bound corner X Y Z location in transform coords
                //p1 = delta of movement
                displacementMovePointsX = new List<Vector3> { cornerOfBoundsAlongX, oppositeCornerOfBoundsAlongX };
                displacementMovePointsY = new List<Vector3> { cornerOfBoundsAlongY, oppositeCornerOfBoundsAlongY };

                // The four end-cap points sit 1.5 units either side of the line's far end, across
                // the line: along up for the horizontal line and along right for the vertical one.
                p2Z = groupKing.transform.position +
                                   horizontalMaxExtent -
                                   _horizontalDelta * selectionControlsRightNormalised +
                                   selectionControlsUpNormalised * 1.5f;
                p3Z = groupKing.transform.position +
                                   horizontalMaxExtent -
                                   _horizontalDelta * selectionControlsRightNormalised -
                                   selectionControlsUpNormalised * 1.5f;
                p4Z = groupKing.transform.position +
                                   verticalMaxExtent -
                                   _verticalDelta * selectionControlsUpNormalised +
                                   selectionControlsRightNormalised * 1.5f;
                p5Z = groupKing.transform.position +
                                   verticalMaxExtent -
                                   _verticalDelta * selectionControlsUpNormalised -
                                   selectionControlsRightNormalised * 1.5f;

                horizontalEndLineUIPositions = new List<Vector3> { p2Z, p3Z };
                verticalEndLineUIPositions = new List<Vector3> { p4Z, p5Z };
            }
            else 
            {
                // In local mode, world travel is turned into the object's local axes.
                // MultiplyVector ignores translation but applies the inverse rotation and scale.
                var currentWorldTravelDistance = groupKing.transform.position - previousWorldPosition;
                var newLocalTravelDist = groupKing.transform.worldToLocalMatrix.MultiplyVector(currentWorldTravelDistance);

                _horizontalDelta = Vector3.Dot(newLocalTravelDist, selectionControlsRightNormalised);
                _verticalDelta = Vector3.Dot(newLocalTravelDist, selectionControlsUpNormalised);

                var vector3X_Neg = _horizontalDelta > 0.1
                    ? -selectionControlsRightNormalised
                    : selectionControlsRightNormalised;
                var vector3Y_Neg =
                    _verticalDelta > 0.1 ? -selectionControlsUpNormalised : selectionControlsUpNormalised;

                horizontalMaxExtent = Vector3.Scale(currentSelectionBounds.extents + bufferThresholdVector, vector3X_Neg);

                scaleMultier = 1;
                if (currentShapeAction == ShapeActionType.Scale || _lastShapeActionForDisplay == ShapeActionType.Scale)
                {
                    scaleMultier = -1;
                }
                horizontalMaxExtent -= scaleMultier * Vector3.Scale(currentSelectionBounds.extents, selectionControlsForwardNormalised);
                // Local-mode points are built around the bounds centre in the object's local space
                // and only then mapped to world space, while global mode offsets from the object's
                // world position.
                cornerOfBoundsAlongX = groupKing.transform.localToWorldMatrix.MultiplyPoint(currentSelectionBounds.center + horizontalMaxExtent);

                oppositeCornerOfBoundsAlongX = groupKing.transform.localToWorldMatrix.MultiplyPoint(currentSelectionBounds.center +
                                                                                        horizontalMaxExtent -
                                                                                        _horizontalDelta *
                                                                                        selectionControlsRightNormalised);

                verticalMaxExtent = Vector3.Scale(currentSelectionBounds.extents + bufferThresholdVector,
                    vector3Y_Neg);
                verticalMaxExtent -= scaleMultier * (Vector3.Scale(currentSelectionBounds.extents, selectionControlsForwardNormalised));
                cornerOfBoundsAlongY =
                    groupKing.transform.localToWorldMatrix.MultiplyPoint(currentSelectionBounds.center + verticalMaxExtent);
                
                oppositeCornerOfBoundsAlongY =  groupKing.transform.localToWorldMatrix.MultiplyPoint(currentSelectionBounds.center +
                                                                                      verticalMaxExtent -
                                                                                      _verticalDelta *
                                                                                      selectionControlsUpNormalised);

                displacementMovePointsX = new List<Vector3>() { cornerOfBoundsAlongX, oppositeCornerOfBoundsAlongX };
                displacementMovePointsY = new List<Vector3>() { cornerOfBoundsAlongY, oppositeCornerOfBoundsAlongY };

                p2Z = groupKing.transform.localToWorldMatrix.MultiplyPoint(currentSelectionBounds.center +
                                                               horizontalMaxExtent -
                                                               _horizontalDelta * selectionControlsRightNormalised +
                                                               selectionControlsUpNormalised * 1.5f);
                p3Z = groupKing.transform.localToWorldMatrix.MultiplyPoint(currentSelectionBounds.center +
                                                               horizontalMaxExtent -
                                                               _horizontalDelta * selectionControlsRightNormalised -
                                                               selectionControlsUpNormalised * 1.5f);
                p4Z = groupKing.transform.localToWorldMatrix.MultiplyPoint(currentSelectionBounds.center +
                                                               verticalMaxExtent -
                                                               _verticalDelta * selectionControlsUpNormalised +
                                                               selectionControlsRightNormalised * 1.5f);
                p5Z = groupKing.transform.localToWorldMatrix.MultiplyPoint(currentSelectionBounds.center +
                                                               verticalMaxExtent -
                                                               _verticalDelta * selectionControlsUpNormalised -
                                                               selectionControlsRightNormalised * 1.5f);

                horizontalEndLineUIPositions = new List<Vector3>() { p2Z, p3Z };
                verticalEndLineUIPositions = new List<Vector3>() { p4Z, p5Z };
            }

            // Point lists change length only between modes, so this clears lines whose point count
            // no longer matches before they are redrawn.
            ResetMoveIndicatorLine(ref _3DlinesPreviousX, ref _3DLineEndX, displacementMovePointsX);
            ResetMoveIndicatorLine(ref _3DlinesPreviousY, ref _3DLineEndY, displacementMovePointsY);
            
            // Distances are divided by the canvas's x lossy scale to turn world length into canvas
            // units, the metric value labelled mm below.
            float horizontalDist = (displacementMovePointsX[1] - displacementMovePointsX[0]).magnitude / shapeCanvas.canvas.transform.lossyScale.x;
            float verticalDist = (displacementMovePointsY[1] - displacementMovePointsY[0]).magnitude / shapeCanvas.canvas.transform.lossyScale.x;
            if (DimensionsManager.Instance.UsingImperialSystem)
            {
                // Multiplying by 0.03937008, which is 1/25.4, converts millimetres to inches. A
                // 25.4 mm move becomes 1.
                horizontalDist *= 0.03937008f;
                verticalDist *= 0.03937008f;
            }

            
            Color horizontalColor = DimensionsManager.Instance.CachedHorizontalColor;
            Color verticalColor = DimensionsManager.Instance.CachedVerticalColor;
            
            
            // The displacement UI is initialised once, on the first draw that needs it.
            if (!DimensionsManager.Instance.HasDisplacementUIInit)
            {
                DimensionsManager.Instance.InitDisplacementUI();
            }

            // Free moves show both axes. Single-axis and step moves show the axis of the drag
            // direction, or the dominant axis otherwise. Any other move type hides both labels and
            // all four lines.
            switch (DimensionsManager.Instance.CurrentMoveType)
            {
                case DragMoveType.FreeMove:
                    DrawLine(ref _3DlinesPreviousX, displacementMovePointsX, horizontalColor,
                        "Horizontal Displacement Line");
                    DrawLine(ref _3DlinesPreviousY, displacementMovePointsY, verticalColor,
                        "Vertical Displacement Line");

                    DrawLine(ref _3DLineEndX, horizontalEndLineUIPositions, horizontalColor, "HorizontalEnd");
                    DrawLine(ref _3DLineEndY, verticalEndLineUIPositions, verticalColor, "VerticalEnd");

                    DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.DisplacementX].childRoot.SetActive(true);
                    DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.DisplacementY].childRoot.SetActive(true);
                    break;
                case DragMoveType.SingleAxisMove:
                case DragMoveType.StepMove:
                    if (DimensionsManager.Instance.DragStepMoveType == MoveDirectionType.Left ||
                        DimensionsManager.Instance.DragStepMoveType == MoveDirectionType.Right)
                    {
                        DrawLine(ref _3DlinesPreviousX, displacementMovePointsX, horizontalColor,
                            "Horizontal Displacement Line");
                        DrawLine(ref _3DLineEndX, horizontalEndLineUIPositions, horizontalColor, "HorizontalEnd");
                        DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.DisplacementX].childRoot.SetActive(true);
                    }
                    else if (DimensionsManager.Instance.DragStepMoveType == MoveDirectionType.Up ||
                             DimensionsManager.Instance.DragStepMoveType == MoveDirectionType.Down)
                    {
                        DrawLine(ref _3DlinesPreviousY, displacementMovePointsY, verticalColor,
                            "Vertical Displacement Line");
                        DrawLine(ref _3DLineEndY, verticalEndLineUIPositions, verticalColor, "VerticalEnd");
                        DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.DisplacementY].childRoot.SetActive(true);
                    }
                    else if (horizontalDist == verticalDist && horizontalDist != 0f)
                    {
                        DrawLine(ref _3DlinesPreviousX, displacementMovePointsX, horizontalColor,
                            "Horizontal Displacement Line");
                        DrawLine(ref _3DlinesPreviousY, displacementMovePointsY, verticalColor,
                            "Vertical Displacement Line");
                        DrawLine(ref _3DLineEndX, horizontalEndLineUIPositions, horizontalColor, "HorizontalEnd");
                        DrawLine(ref _3DLineEndY, verticalEndLineUIPositions, verticalColor, "VerticalEnd");
                        DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.DisplacementX].childRoot.SetActive(true);
                        DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.DisplacementY].childRoot.SetActive(true);
                    }
                    else if (horizontalDist > verticalDist)
                    {
                        DrawLine(ref _3DlinesPreviousX, displacementMovePointsX, horizontalColor,
                            "Horizontal Displacement Line");
                        DrawLine(ref _3DLineEndX, horizontalEndLineUIPositions, horizontalColor, "HorizontalEnd");
                        DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.DisplacementX].childRoot.SetActive(true);
                    }
                    else if (horizontalDist < verticalDist)
                    {
                        DrawLine(ref _3DlinesPreviousY, displacementMovePointsY, verticalColor,
                            "Vertical Displacement Line");
                        DrawLine(ref _3DLineEndY, verticalEndLineUIPositions, verticalColor, "VerticalEnd");
                        DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.DisplacementY].childRoot.SetActive(true);
                    }

                    break;
                default:
                    DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.DisplacementX].childRoot.SetActive(false);
                    DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.DisplacementY].childRoot.SetActive(false);
                    HideLine(new List<DrawLine>
                        { _3DlinesPreviousX, _3DlinesPreviousY, _3DLineEndX, _3DLineEndY });
                    break;
            }

            //line 2D location update per line, 50/50
            if (_3DlinesPreviousX != null && _3DlinesPreviousX.NumPoints > 0 && !hasNewGroupKing)
            {
                var horizontalDisplacementUI = DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.DisplacementX];
                var tempDist = oppositeCornerOfBoundsAlongX - cornerOfBoundsAlongX;
                float horDist = tempDist.magnitude;

                //-----Start Label methodology
                //Simple threshold for label positioning
                var labelWidth = horizontalDisplacementUI.GetComponent<UIPanel>().worldCorners[0] 
                                 - horizontalDisplacementUI.GetComponent<UIPanel>().worldCorners[3];
                // The same 0.06 factor applies in both modes and is scaled by
                // currentControlScaler, like the threshold below.
                var labelWidthChange = labelWidth.magnitude * (IsGlobalPosition ? .06f : .06f) * currentControlScaler;
                var labelThreshold = horizontalDisplacementUI.GetComponent<UIPanel>().worldCorners[0]
                                     - horizontalDisplacementUI.GetComponent<UIPanel>().worldCorners[3];
                // Travel shorter than 12% of the label width cannot hold the label between the
                // line's ends, so the label moves beside the selection instead.
                _moveLabelThreshold_X = labelThreshold.magnitude * .12f
                    * currentControlScaler;

                Vector3 labelPosition;
                //Threshold is reached
                if (horDist < _moveLabelThreshold_X)
                {
                    //No travel
                    if (horDist == 0)
                    {
                        labelPosition = _cachedMinDistX;
                    }
                    else
                    {
                        // Half the bounds size along right and forward sets how far beside and
                        // behind the selection the label goes.
                        var oppositeShapeBounds = currentSelectionBounds;
                        var horizontalBoundSize = Vector3.Scale(oppositeShapeBounds.size, selectionControlsRightNormalised);
                        var horizontalMagnitude = horizontalBoundSize.magnitude / 2f;
                        
                        var forwardBoundSize = Vector3.Scale(oppositeShapeBounds.size, selectionControlsForwardNormalised);
                        var forwardMagnitude = forwardBoundSize.magnitude / 2f;
                        
                        // The label goes on the side the selection moved towards: positive travel
                        // along the right axis gives flip 1, otherwise -1. In local mode the axis
                        // is first mapped to world space to match the world-space travel vector.
                        if (Vector3.Dot(tempDist, IsGlobalPosition ? selectionControlsRightNormalised : groupKing.transform.TransformVector(selectionControlsRightNormalised)) 
                            > 0)
                        {
                            labelPosition = CalculateDistLabelPos(groupKing, selectionControlsUpNormalised, selectionControlsRightNormalised, labelWidthChange, 
                                horizontalMagnitude,
                                forwardMagnitude, 1f);
                        }
                        else
                        {
                            //Positioned to the left
                            labelPosition = CalculateDistLabelPos(groupKing, selectionControlsUpNormalised, selectionControlsRightNormalised, labelWidthChange, 
                                horizontalMagnitude,
                                forwardMagnitude, -1f);
                        }

                        // The computed position is cached so a later zero-travel call reuses it.
                        _cachedMinDistX = labelPosition;
                    }
                }
                //Is above threshold, midway between points
                else
                {
                    // Long enough travel centres the label on the line's midpoint, raised 5 units
                    // along up so it does not cover the line.
                    Vector3 newLabelPosition;
                    if (!IsGlobalPosition)
                    {
                        newLabelPosition =
                            groupKing.transform.localToWorldMatrix.MultiplyPoint(currentSelectionBounds.center +
                                                                                 horizontalMaxExtent -
                                                                                 _horizontalDelta / 2f *
                                                                                 selectionControlsRightNormalised +
                                                                                 selectionControlsUpNormalised * 5f);
                    }
                    else
                    {
                        newLabelPosition = ((cornerOfBoundsAlongX + oppositeCornerOfBoundsAlongX) / 2f) +
                                           (5f * selectionControlsUpNormalised);
                    }

                    labelPosition = newLabelPosition;
                    _cachedMinDistX = labelPosition;
                }

                //Assign new label position, rotation, scale factor
                horizontalDisplacementUI.transform.position = labelPosition;
                // The label faces along the forward axis with up as its up direction, combined
                // with the selection's world rotation or the object's own rotation, matching the
                // mode used for the points.
                horizontalDisplacementUI.transform.rotation = IsGlobalPosition
                    ? currentSelectionWorldRotation *
                      Quaternion.LookRotation(selectionControlsForwardNormalised, selectionControlsUpNormalised)
                    : groupKing.transform.rotation *
                      Quaternion.LookRotation(selectionControlsForwardNormalised, selectionControlsUpNormalised);
                // The label scale follows currentControlScaler, so labels grow and shrink with the
                // selection controls.
                horizontalDisplacementUI.transform.localScale =
                    DimensionsManager.Instance.CachedInitialDimensionScale * currentControlScaler;

                // The text uses the imperial or metric format string and ends in an inch mark or
                // the mm suffix. The numeric value is horizontalDist, the whole line length, not
                // the threshold distance.
                horizontalDisplacementUI.uiLabel.text = (DimensionsManager.Instance.UsingImperialSystem
                    ? horizontalDist.ToString(
                        DimensionsManager.Instance.ISDecimalType)
                    : horizontalDist.ToString(DimensionsManager.Instance.MetricDecimalType)) +
                      (DimensionsManager.Instance.UsingImperialSystem ? " \"" : " [sup]mm");
                horizontalDisplacementUI.backgroundSprite.color = horizontalColor;
            }
            //All update to 0 when there is a new selection group
            else if (hasNewGroupKing)
            {
                // On a new object the label reads 0 in the current unit format. Its position is
                // left where it was.
                var horizontalDisplacementUi =
                    DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.DisplacementX];
                var horizontalLabel = horizontalDisplacementUi.uiLabel;
                horizontalLabel.text = 0.ToString(DimensionsManager.Instance.UsingImperialSystem
                                           ? DimensionsManager.Instance.ISDecimalType
                                           : DimensionsManager.Instance.MetricDecimalType) +
                                       (DimensionsManager.Instance.UsingImperialSystem ? " \"" : " [sup]mm");
                horizontalDisplacementUi.backgroundSprite.color = horizontalColor;
            }

            // The vertical label follows the same steps as the horizontal one, with right and up
            // swapped.
            if (_3DlinesPreviousY != null && _3DlinesPreviousY.NumPoints > 0 && !hasNewGroupKing)
            {
                var verticalDisplacementUi = DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.DisplacementY];

                var tempDist = oppositeCornerOfBoundsAlongY - cornerOfBoundsAlongY;
                float verDist = tempDist.magnitude;

                //-----Start Label methodology
                //Simple threshold for label positioning
                var labelWidth = verticalDisplacementUi.GetComponent<UIPanel>().worldCorners[0] 
                                 - verticalDisplacementUi.GetComponent<UIPanel>().worldCorners[3];
                var labelWidthChange = labelWidth.magnitude * (IsGlobalPosition ? .06f : .06f)
                    * currentControlScaler;
                var labelThreshold = verticalDisplacementUi.GetComponent<UIPanel>().worldCorners[0]
                                     - verticalDisplacementUi.GetComponent<UIPanel>().worldCorners[3];
                // The vertical threshold is kept in its own field, separate from the horizontal
                // one.
                _moveLabelThreshold_Y = labelThreshold.magnitude * .12f
                    * currentControlScaler;

                Vector3 labelPosition;
                if (verDist < _moveLabelThreshold_Y)
                {
                    //No travel
                    if (verDist == 0)
                    {
                        // Zero vertical travel reuses the last cached vertical label position.
                        labelPosition = _cachedMinDistY;
                    }
                    else
                    {
                        var verticalBoundSize = Vector3.Scale(currentSelectionBounds.size, selectionControlsUpNormalised);
                        var verticalMagnitude = verticalBoundSize.magnitude / 2f;
                        
                        var forwardBoundSize = Vector3.Scale(currentSelectionBounds.size, selectionControlsForwardNormalised);
                        var forwardMagnitude = forwardBoundSize.magnitude / 2f;
                        // Positive travel along the up axis puts the label on the upper side,
                        // otherwise on the lower side.
                        if (Vector3.Dot(tempDist, IsGlobalPosition ? selectionControlsUpNormalised : groupKing.transform.TransformVector(selectionControlsUpNormalised)) 
                            > 0)
                        {
                            labelPosition = CalculateDistLabelPos(groupKing, selectionControlsRightNormalised, selectionControlsUpNormalised, labelWidthChange, 
                                verticalMagnitude,
                                forwardMagnitude, 1f);
                        }
                        else
                        {
                            labelPosition = CalculateDistLabelPos(groupKing, selectionControlsRightNormalised, selectionControlsUpNormalised, labelWidthChange, 
                                verticalMagnitude,
                                forwardMagnitude, -1f);
                        }

                        _cachedMinDistY = labelPosition;
                    }
                }
                else
                {
                    Vector3 newLabelPosition;
                    if (!IsGlobalPosition)
                    {
                        newLabelPosition =
                            groupKing.transform.localToWorldMatrix.MultiplyPoint(currentSelectionBounds.center +
                                                                                 verticalMaxExtent -
                                                                                 _verticalDelta / 2f *
                                                                                 selectionControlsUpNormalised +
                                                                                 selectionControlsRightNormalised * 5f);
                    }
                    else
                    {
                        newLabelPosition = ((cornerOfBoundsAlongY + oppositeCornerOfBoundsAlongY) / 2f) +
                                           (5f * selectionControlsRightNormalised);
                    }

                    labelPosition = newLabelPosition;

                    _cachedMinDistY = labelPosition;
                }

                verticalDisplacementUi.transform.position = labelPosition;
                // The vertical label uses the right axis as its up direction so its text runs
                // along the vertical line. In local mode it uses the negated right axis.
                verticalDisplacementUi.transform.rotation = IsGlobalPosition
                    ? currentSelectionWorldRotation *
                      Quaternion.LookRotation(selectionControlsForwardNormalised, selectionControlsRightNormalised)
                    : groupKing.transform.rotation * Quaternion.LookRotation(selectionControlsForwardNormalised,
                        -selectionControlsRightNormalised);

                verticalDisplacementUi.transform.localScale =
                    DimensionsManager.Instance.CachedInitialDimensionScale * currentControlScaler;

                // The text shows verticalDist in the same unit and format as the horizontal label.
                verticalDisplacementUi.uiLabel.text = (DimensionsManager.Instance.UsingImperialSystem
                    ? verticalDist.ToString(
                        DimensionsManager.Instance.ISDecimalType)
                    : verticalDist.ToString(DimensionsManager.Instance.MetricDecimalType)) +
                      (DimensionsManager.Instance.UsingImperialSystem ? " \"" : " [sup]mm");
                verticalDisplacementUi.backgroundSprite.color = verticalColor;
            }
            //All update to 0 when there is a new selection group
            else if (hasNewGroupKing)
            {
                // A new object resets the vertical reading to 0 in the current unit without moving
                // the label.
                var verticalDisplacementUi =
                    DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.DisplacementY];
                var verticalLabel = verticalDisplacementUi.uiLabel;
                verticalLabel.text = 0.ToString(DimensionsManager.Instance.UsingImperialSystem
                                           ? DimensionsManager.Instance.ISDecimalType
                                           : DimensionsManager.Instance.MetricDecimalType) +
                                       (DimensionsManager.Instance.UsingImperialSystem ? " \"" : " [sup]mm");
                verticalDisplacementUi.backgroundSprite.color = verticalColor;
            }
            
        }

        /// <summary>
        /// Returns the position of a distance label set beside the selection when travel is short.
        /// It is 5 units along xOffset, (labelWidth + objectWidth) along yOffset times flip, and
        /// objectDepth back along the forward axis. For example, labelWidth 1, objectWidth 3 and
        /// flip -1 give 4 units towards negative yOffset.
        /// </summary>
        private Vector3 CalculateDistLabelPos(GameObject centerObject, Vector3 xOffset, Vector3 yOffset, float labelWidth, float objectWidth,
            float objectDepth, float flip)
        {
            if (!IsGlobalPosition)
            {
                // In local mode the offsets are relative to the bounds centre and mapped through
                // the object's transform. In global mode they are added to its world position
                // without rotation.
                return centerObject.transform.TransformPoint(currentSelectionBounds.center + (xOffset * 5f)
                                                                                           + flip * (labelWidth + objectWidth) * yOffset
                                                                                           - objectDepth * selectionControlsForwardNormalised);
            }

            return centerObject.transform.position + (xOffset * 5f)
                                                   + flip * (labelWidth + objectWidth) * yOffset
                                                   - objectDepth * selectionControlsForwardNormalised;
        }
        
        /// <summary>
        /// Exposes the snapping tool controller stored on this manager.
        /// </summary>
        public SnappingToolController SnappingTool
        {
            get { return _snappingToolController; }
        }

        /// <summary>
        /// Returns the last raycast hit cached on this manager. The RaycastHit struct is returned
        /// by value.
        /// </summary>
        public RaycastHit LastRaycastHit
        {
            get { return _cachedShapeRaycastHit; }
        }

        /// <summary>
        /// True only when a snapping tool exists and reports IsRunning. A missing or destroyed tool
        /// counts as inactive through Unity's object check.
        /// </summary>
        public bool SnappingActive {
            get
            {
                if (!SnappingTool || (SnappingTool && !SnappingTool.IsRunning))
                {
                    return false;
                }

                return true;
            }
        }
    }
}

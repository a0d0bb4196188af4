/*
 * Draws the editor's selection overlays and works out how the manipulation controls face the
 * camera. Create3DBoxBorder outlines the selection bounds and, depending on mode, adds scale
 * guides (DrawScaleLines), move lines or precise-move axis lines. Each guide is a DrawLine held in
 * a field: it is created or updated through DrawLine(ref ...) and hidden by SetPolyline(null).
 * EvaluateMode sets selectionControlsUpNormalised, selectionControlsRightNormalised,
 * selectionControlsForwardNormalised and selectionTopLeftNormalised, and the drawing code reads
 * them later. The rest applies colours with undo, hides or shows shapes, offers small geometry
 * helpers and toggles the precise move, scale and rotate UIs.
 */
using System.Collections.Generic;
using DataModel;
using UnityEngine;
using DarkTonic.MasterAudio;

namespace CyneRa.Legacy
{
    public partial class ShapeManager : MonoBehaviour
    {
        /// <summary>
        /// Outlines the given bounds as a box seen by the editor or AR camera, and first draws
        /// whichever scale, move or precise-move guides the current mode calls for. When
        /// boundsTransform is given, its matrix places the corners, so rotation is ignored there.
        /// When it is null, the group king's transform stands in if there is one. Only with neither
        /// does rotation place the corners.
        /// </summary>
        private void Create3DBoxBorder(Bounds bounds, Quaternion rotation, bool global, Transform boundsTransform, bool dotted = true)
        {
            // Bounds is a struct, so the voxel Expand below changes only this copy. The
            // precise-move lines still read the unexpanded bounds.
            Bounds adjustedBounds = bounds;
            var boundsPosition = Vector3.zero;

            // boundsPosition is only set here. If the group king stands in, the corners go through
            // its matrix instead and boundsPosition stays zero.
            if (boundsTransform != null)
            {
                boundsPosition = boundsTransform.position;
            }
            else
            {
                var controlsGroup = GetGroupKing();
                if (controlsGroup != null)
                {
                    boundsTransform = controlsGroup.transform;
                }
            }

            // Expand(1f) grows the size by 1 on each axis, so each face moves out by 0.5. Extents
            // of (2, 2, 2) become (2.5, 2.5, 2.5).
            if (GetDesign().designType == EnuDesignType.Voxel)
                adjustedBounds.Expand(1f);
            
            // Set 8 corners
            Vector3 flt, fru, frd, fld, rlt, rru, rrd, rld;
            // Each corner is center ± extents on every axis, read in the transform's local space
            // and mapped to world space with the full matrix, so position, rotation and scale all
            // apply.
            if (boundsTransform != null)
            {
                flt = boundsTransform.localToWorldMatrix.MultiplyPoint(new Vector3(
                    adjustedBounds.center.x + adjustedBounds.extents.x, adjustedBounds.center.y + adjustedBounds.extents.y,
                    adjustedBounds.center.z + adjustedBounds.extents.z));                      // 0
                fru = boundsTransform.localToWorldMatrix.MultiplyPoint(new Vector3(
                    adjustedBounds.center.x + adjustedBounds.extents.x, adjustedBounds.center.y - adjustedBounds.extents.y,
                    adjustedBounds.center.z + adjustedBounds.extents.z));                      // 1
                frd = boundsTransform.localToWorldMatrix.MultiplyPoint(new Vector3(
                    adjustedBounds.center.x - adjustedBounds.extents.x, adjustedBounds.center.y + adjustedBounds.extents.y,
                    adjustedBounds.center.z + adjustedBounds.extents.z));                      // 2
                fld = boundsTransform.localToWorldMatrix.MultiplyPoint(new Vector3(
                    adjustedBounds.center.x - adjustedBounds.extents.x, adjustedBounds.center.y - adjustedBounds.extents.y,
                    adjustedBounds.center.z + adjustedBounds.extents.z));;                    // 3
                rlt = boundsTransform.localToWorldMatrix.MultiplyPoint(new Vector3(
                    adjustedBounds.center.x + adjustedBounds.extents.x, adjustedBounds.center.y + adjustedBounds.extents.y,
                    adjustedBounds.center.z - adjustedBounds.extents.z));;                     // 4
                rru = boundsTransform.localToWorldMatrix.MultiplyPoint(new Vector3(
                    adjustedBounds.center.x + adjustedBounds.extents.x, adjustedBounds.center.y - adjustedBounds.extents.y,
                    adjustedBounds.center.z - adjustedBounds.extents.z));                      // 5
                rrd = boundsTransform.localToWorldMatrix.MultiplyPoint(new Vector3(
                    adjustedBounds.center.x - adjustedBounds.extents.x, adjustedBounds.center.y + adjustedBounds.extents.y,
                    adjustedBounds.center.z - adjustedBounds.extents.z));;                     // 6
                rld = boundsTransform.localToWorldMatrix.MultiplyPoint(new Vector3(
                    adjustedBounds.center.x - adjustedBounds.extents.x, adjustedBounds.center.y - adjustedBounds.extents.y,
                    adjustedBounds.center.z - adjustedBounds.extents.z));;                     // 7
            }
            else
            {
                // boundsTransform can only be null here if no transform was passed, so
                // boundsPosition is still zero. The corners are therefore just the rotated local
                // corners.
                flt = rotation * new Vector3(
                    adjustedBounds.center.x + adjustedBounds.extents.x, adjustedBounds.center.y + adjustedBounds.extents.y,
                    adjustedBounds.center.z + adjustedBounds.extents.z) + boundsPosition;                      // 0
                fru = rotation * new Vector3(
                    adjustedBounds.center.x + adjustedBounds.extents.x, adjustedBounds.center.y - adjustedBounds.extents.y,
                    adjustedBounds.center.z + adjustedBounds.extents.z) + boundsPosition;                      // 1
                frd = rotation * new Vector3(
                    adjustedBounds.center.x - adjustedBounds.extents.x, adjustedBounds.center.y + adjustedBounds.extents.y,
                    adjustedBounds.center.z + adjustedBounds.extents.z) + boundsPosition;                      // 2
                fld = rotation * new Vector3(
                    adjustedBounds.center.x - adjustedBounds.extents.x, adjustedBounds.center.y - adjustedBounds.extents.y,
                    adjustedBounds.center.z + adjustedBounds.extents.z) + boundsPosition;                      // 3
                rlt = rotation * new Vector3(
                    adjustedBounds.center.x + adjustedBounds.extents.x, adjustedBounds.center.y + adjustedBounds.extents.y,
                    adjustedBounds.center.z - adjustedBounds.extents.z) + boundsPosition;                      // 4
                rru = rotation * new Vector3(
                    adjustedBounds.center.x + adjustedBounds.extents.x, adjustedBounds.center.y - adjustedBounds.extents.y,
                    adjustedBounds.center.z - adjustedBounds.extents.z) + boundsPosition;                      // 5
                rrd = rotation * new Vector3(
                    adjustedBounds.center.x - adjustedBounds.extents.x, adjustedBounds.center.y + adjustedBounds.extents.y,
                    adjustedBounds.center.z - adjustedBounds.extents.z) + boundsPosition;                      // 6
                rld = rotation * new Vector3(
                    adjustedBounds.center.x - adjustedBounds.extents.x, adjustedBounds.center.y - adjustedBounds.extents.y,
                    adjustedBounds.center.z - adjustedBounds.extents.z) + boundsPosition;                      // 7
            }
            


            var forwardDirection = currentSelectionWorldRotation * selectionControlsForwardNormalised;

            // Scale
            if (mode == EnuManipulationMode.RovingControls && currentShapeAction == ShapeActionType.Scale &&
                !GetOptionScaleProportional() && DesktopInputManager.Instance.isDragStarted)
            {
                // Scale guides appear only while a non-proportional scale drag is under way in
                // roving-controls mode. Otherwise the move lines may be drawn instead, never both.
                DrawScaleLines(dotted);
            }
            else
            {
                // Move
                if (mode == EnuManipulationMode.RovingControls &&
                    (currentShapeAction == ShapeActionType.Move || _lastShapeActionForDisplay == ShapeActionType.Move))
                {
                    // _lastShapeActionForDisplay keeps the move lines showing after the move
                    // action ends. EvaluateMode resets it to None when the controls' facing
                    // changes, which removes them.
                    DrawMoveLines(dotted);
                }
            }

            // The precise-move UI draws three axis-aligned legs from an origin to the centre of
            // the bounds' +z face. Each leg is skipped when its two ends are equal, so a
            // zero-length leg is not drawn and keeps its last points.
            if (IsPreciseMoveUIOn)
            {
                if (global)
                {
                    // The world branch measures from world zero. For a face point P = (2, 3, 4):
                    // originDifference is (0, -3, -4), the tracking vertex is (2, 3, 0) and the
                    // tracking origin is (2, 0, 0). The legs are then X from (0,0,0) to (2,0,0), Y
                    // from (2,3,0) to (2,0,0) and Z from (2,3,0) to (2,3,4).
                    var positionPoint = rotation * new Vector3(
                        bounds.center.x, bounds.center.y, bounds.center.z + bounds.extents.z) + boundsPosition;
                    
                    var originPoint = Vector3.zero;
                    var originDifference = originPoint - positionPoint;
                    // Zeroing x keeps the P's x in both tracking points, so only the X leg travels
                    // along x.
                    originDifference.x = 0;
                    var trackingPoint = originDifference;
                    trackingPoint.y = 0;
                    var trackingVertex = positionPoint + trackingPoint;
                    var trackingVertexOrigin = positionPoint + originDifference;

                    // x
                    if (originPoint != trackingVertexOrigin)
                    {
                        var originPositionPoints = new List<Vector3>() { originPoint, trackingVertexOrigin };
                        DrawLine(ref _3DlinePosX, originPositionPoints, Colours.Instance.hubbaBubba, "Position Line X");
                    }

                    // y
                    if (trackingVertex != trackingVertexOrigin)
                    {
                        var trackingVertexPoints = new List<Vector3>() { trackingVertex, trackingVertexOrigin };
                        DrawLine(ref _3DlinePosY, trackingVertexPoints, Colours.Instance.sunny, "Position Line Y");
                    }

                    // z
                    if (trackingVertex != positionPoint)
                    {
                        var positionPoints = new List<Vector3>() { trackingVertex, positionPoint };
                        DrawLine(ref _3DlinePosZ, positionPoints, Colours.Instance.midGrey,
                            "Position Line Z");
                    }
                }
                else if (boundsTransform != null)
                {
                    // The same three-leg walk is done in boundsTransform's local space, with the
                    // canvas position as origin. The legs therefore follow that transform's axes
                    // and are mapped to world space only at the end.
                    var positionPoint = new Vector3(
                        bounds.center.x, bounds.center.y, bounds.center.z + bounds.extents.z);
                    var worldPositionPoint = boundsTransform.localToWorldMatrix.MultiplyPoint(positionPoint);
                    var cameraPosition = shapeCanvas.canvas.position;

                    // The canvas world position is brought into local space so that the difference
                    // to the face point is measured along local axes.
                    var originDifference = boundsTransform.worldToLocalMatrix.MultiplyPoint(cameraPosition) - positionPoint;
                    originDifference.x = 0;

                    var trackingPoint = originDifference;
                    trackingPoint.y = 0;

                    var trackingVertex = positionPoint + trackingPoint;
                    var trackingVertexOrigin = positionPoint + originDifference;

                    var worldTrackingVertex = boundsTransform.localToWorldMatrix.MultiplyPoint(trackingVertex);
                    var worldTrackingVertexOrigin = boundsTransform.localToWorldMatrix.MultiplyPoint(trackingVertexOrigin);

                    // x - red
                    if (cameraPosition != worldTrackingVertexOrigin)
                    {
                        var originPositionPoints = new List<Vector3>() { cameraPosition, worldTrackingVertexOrigin };
                        DrawLine(ref _3DlinePosX, originPositionPoints, Colours.Instance.warmRed, "Position Line X");
                    }

                    // y - green
                    if (worldTrackingVertex != worldTrackingVertexOrigin)
                    {
                        var trackingVertexPoints = new List<Vector3>() { worldTrackingVertex, worldTrackingVertexOrigin };
                        DrawLine(ref _3DlinePosY, trackingVertexPoints, Colours.Instance.lime, "Position Line Y");
                    }

                    // z - blue
                    if (worldTrackingVertex != worldPositionPoint)
                    {
                        var positionPoints = new List<Vector3>() { worldTrackingVertex, worldPositionPoint };
                        DrawLine(ref _3DlinePosZ, positionPoints, Colours.Instance.brightBlueGuides,
                            "Position Line Z");
                    }
                }
            }
            else
            {
                // With the precise-move UI off, its three lines are emptied but kept, so turning
                // it on again reuses them.
                if (_3DlinePosX != null) _3DlinePosX.SetPolyline(null);
                if (_3DlinePosY != null) _3DlinePosY.SetPolyline(null);
                if (_3DlinePosZ != null) _3DlinePosZ.SetPolyline(null);
            }

            // One continuous polyline over the 8 corners covers all 12 box edges in 15 segments.
            // Three edges are traced twice so the line never has to jump. Any reordering must
            // still step only between corners that differ in exactly one of the ± signs above.
            var boundingBoxLines = new List<Vector3>()
            {
                flt, rlt, rru, rld, fld, fru, flt, frd, rrd, rlt, rru, fru, fld, frd, rrd, rld
            };
            // The outline lives in a DrawLine on this GameObject. It is added on first use and
            // reused afterwards; HideAllLines clears it.
            var lineObject = gameObject.GetComponent<DrawLine>();
            if (lineObject == null)
                lineObject = gameObject.AddComponent<DrawLine>();

            // The AR camera is used only while AR is enabled and not paused; otherwise the
            // editor's shapes camera renders the outline.
            if (ARManager.Instance != null && ARManager.Instance.isAREnabled && !ARManager.Instance.isPaused)
            {
                lineObject.SetPolyline(ARManager.Instance.arCamera, boundingBoxLines, linecolor, lineThickness);
            }
            else
            {
                lineObject.SetPolyline(ReferenceManagerSplash.Instance.editorShapesCamera, boundingBoxLines, linecolor,
                    lineThickness);
            }
        }

        /// <summary>
        /// Draws the width and height guides beside the selection during a scale drag, in the group
        /// king's space, and does nothing without a group king. Start and end ticks mark the
        /// current edges. Ticks in snapColor mark where the far edge was according to
        /// previousSelectionBounds.
        /// </summary>
        private void DrawScaleLines(bool dotted)
        {
            var controlsGroup = GetGroupKing();
            if (controlsGroup == null)
            {
                return;
            }

            // These are the controls' right and up axes mapped to world space. MultiplyVector
            // includes the group's scale, so their length is not necessarily 1.
            Vector3 width = controlsGroup.transform.localToWorldMatrix.MultiplyVector(selectionControlsRightNormalised);
            Vector3 height = controlsGroup.transform.localToWorldMatrix.MultiplyVector(selectionControlsUpNormalised);

            // Each direction is a ±1 sign per axis, applied to extents by Vector3.Scale, to pick a
            // corner on the side opposite selectionControlsForwardNormalised. With right (1,0,0),
            // up (0,1,0) and forward (0,0,1), top-left is (-1, 1, -1) × extents.
            Vector3 topLeftwidthDirection = -selectionControlsRightNormalised + selectionControlsUpNormalised - selectionControlsForwardNormalised;
            Vector3 topLeftwidth = Vector3.Scale(currentSelectionBounds.extents, topLeftwidthDirection);
            
            Vector3 topRightwidthDirection = selectionControlsRightNormalised + selectionControlsUpNormalised - selectionControlsForwardNormalised;
            Vector3 topRightwidth = Vector3.Scale(currentSelectionBounds.extents, topRightwidthDirection);
            
            Vector3 bottomRightwidthDirection = selectionControlsRightNormalised - selectionControlsUpNormalised - selectionControlsForwardNormalised;
            Vector3 bottomRightwidth = Vector3.Scale(currentSelectionBounds.extents, bottomRightwidthDirection);

            // Width ticks (points 1 and 2) sit above the top-left and top-right corners; height
            // ticks (points 3 and 4) sit right of the bottom-right and top-right corners. Each
            // tick starts sizeGuideLinePadding out and runs sizeGuideLineLength ×
            // currentControlScaler further.
            var point1 = controlsGroup.transform.localToWorldMatrix.MultiplyPoint(currentSelectionBounds.center + topLeftwidth) + height * sizeGuideLinePadding;
            var point1a = point1 + height * sizeGuideLineLength * currentControlScaler;

            var point2 = controlsGroup.transform.localToWorldMatrix.MultiplyPoint(currentSelectionBounds.center + topRightwidth) + height * sizeGuideLinePadding;
            var point2a = point2 + height * sizeGuideLineLength * currentControlScaler;

            var point3 = controlsGroup.transform.localToWorldMatrix.MultiplyPoint(currentSelectionBounds.center + bottomRightwidth) + width * sizeGuideLinePadding;
            var point3a = point3 + width * sizeGuideLineLength * currentControlScaler;

            var point4 = controlsGroup.transform.localToWorldMatrix.MultiplyPoint(currentSelectionBounds.center + topRightwidth) + width * sizeGuideLinePadding;
            var point4a = point4 + width * sizeGuideLineLength * currentControlScaler;

            // The previous-size tick is shifted from the start tick along the controls' right axis
            // by the old width, measured as the absolute projection of the old size onto that
            // axis. pointPrevious3 does the same along up for the old height.
            var pointPrevious1 = point1 + width * Mathf.Abs(Vector3.Dot(width, controlsGroup.transform.localToWorldMatrix.MultiplyVector(previousSelectionBounds.size)));
            var pointPrevious1a = pointPrevious1 + height * sizeGuideLineLength * currentControlScaler;

            var pointPrevious3 = point3 + height * Mathf.Abs(Vector3.Dot(height, controlsGroup.transform.localToWorldMatrix.MultiplyVector(previousSelectionBounds.size)));
            var pointPrevious3a = pointPrevious3 + width * sizeGuideLineLength * currentControlScaler;

            var startPointsX = new List<Vector3>() { point1, point1a };
            var startPointsY = new List<Vector3>() { point3, point3a };

            var endPointsX = new List<Vector3>() { point2, point2a };
            var endPointsY = new List<Vector3>() { point4, point4a };

            var previousPointsX = new List<Vector3>() { pointPrevious1, pointPrevious1a };
            var previousPointsY = new List<Vector3>() { pointPrevious3, pointPrevious3a };

            // Guide colour follows the world axis the controls' right or up vector lies on: x
            // gives warmRed, y gives lime and anything else gives brightBlueGuides.
            var sizeGuideColorX = selectionControlsRightNormalised.x != 0
                ? Colours.Instance.warmRed
                : (selectionControlsRightNormalised.y != 0
                    ? Colours.Instance.lime
                    : Colours.Instance.brightBlueGuides);
            var sizeGuideColorY = selectionControlsUpNormalised.x != 0
                ? Colours.Instance.warmRed
                : (selectionControlsUpNormalised.y != 0
                    ? Colours.Instance.lime
                    : Colours.Instance.brightBlueGuides);

            DrawLine(ref _3DlinesPreviousX, previousPointsX, snapColor, "Horizontal Displacement Line");
            DrawLine(ref _3DlinesPreviousY, previousPointsY, snapColor, "Vertical Displacement Line");

            DrawLine(ref _3DLineStartX, startPointsX, sizeGuideColorX, "X Start Line");
            DrawLine(ref _3DLineStartY, startPointsY, sizeGuideColorY, "Y Start Line");

            // Vector3 equality in Unity is approximate. If the size has not changed, the end tick
            // lies on the previous-size tick, so it is hidden rather than drawn over it.
            if (previousPointsX[0] != endPointsX[0] || previousPointsX[1] != endPointsX[1])
            {
                DrawLine(ref _3DLineEndX, endPointsX, sizeGuideColorX, "X End Line");
            }
            else if (_3DLineEndX != null)
            {
                _3DLineEndX.SetPolyline(null);
            }

            if (previousPointsY[0] != endPointsY[0] || previousPointsY[1] != endPointsY[1])
            {
                DrawLine(ref _3DLineEndY, endPointsY, sizeGuideColorY, "Y End Line");
            }
            else if (_3DLineEndY != null)
            {
                _3DLineEndY.SetPolyline(null);
            }
        }

        /// <summary>
        /// Clears each line that exists and still has points. Null entries, such as guides never
        /// created, are skipped.
        /// </summary>
        void HideLine(List<DrawLine> lines)
        {
            foreach (var line in lines)
            {
                if (line != null && line.NumPoints > 0)
                {
                    line.SetPolyline(null);
                }
            }
        }

        /// <summary>
        /// Clears every guide this file draws, including the bounds outline component on this
        /// GameObject.
        /// </summary>
        public void HideAllLines()
        {
            var bbox = gameObject.GetComponent<DrawLine>();
            HideLine(new List<DrawLine>()
            {
                _3DlinesPreviousX, _3DlinesPreviousY, _3DLineEndX, _3DLineEndY, _3DLineStartX, _3DLineStartY,
                _3DlinePosX, _3DlinePosY, _3DlinePosZ, bbox
            });
        }

        /// <summary>
        /// Clears only the scale guides, leaving the precise-move lines and the bounds outline
        /// showing.
        /// </summary>
        public void HideMostLines()
        {
            HideLine(new List<DrawLine>()
            {
                _3DlinesPreviousX, _3DlinesPreviousY, _3DLineEndX, _3DLineEndY, _3DLineStartX, _3DLineStartY
            });
        }

        /// <summary>
        /// Keeps a drag on a single screen axis. The angle is measured from +y, so 0° is straight
        /// up. Between 60° and 120° only x is kept, and under 30° or over 150° only y is kept. The
        /// diagonal bands in between give zero, and z is always dropped. Delta (5, 1) is about 79°,
        /// giving (5, 0, 0); delta (1, 1) is 45°, giving zero.
        /// </summary>
        Vector3 SetOneSideMoveDelta(Vector3 delta)
        {
            Vector2 delta2D = new Vector2(delta.x, delta.y).normalized;
            var angle = Mathf.Atan2(delta2D.x, delta2D.y) * Mathf.Rad2Deg;
            if (Mathf.Abs(angle) < 120f && Mathf.Abs(angle) > 60f)
            {
                return new Vector3(delta.x, 0, 0);
            }
            else if (Mathf.Abs(angle) < 30f || Mathf.Abs(angle) > 150f)
            {
                return new Vector3(0, delta.y, 0);
            }
            return Vector3.zero;
        }

        /// <summary>
        /// Keeps only the part of delta along dir, so movement is limited to that line. Unity's
        /// Project returns zero for a near-zero dir.
        /// </summary>
        Vector3 MoveOnCurrentPlane(Vector3 delta, Vector3 dir)
        {
            delta = Vector3.Project(delta, dir);
            return delta;
        }

        /// <summary>
        /// Barycentric test: p = a + u(c − a) + v(b − a). For a=(0,0), b=(0,1), c=(1,0) and
        /// p=(0.25,0.25), u and v are both 0.25, their sum is 0.5 and the point is inside.
        /// </summary>
        private bool PointInTriangle(Vector2 p, Vector2 a, Vector2 b, Vector2 c)
        {
            Vector2 v0 = c - a;
            Vector2 v1 = b - a;
            Vector2 v2 = p - a;

            float dot00 = Vector2.Dot(v0, v0);
            float dot01 = Vector2.Dot(v0, v1);
            float dot02 = Vector2.Dot(v0, v2);
            float dot11 = Vector2.Dot(v1, v1);
            float dot12 = Vector2.Dot(v1, v2);

            float invDenom = 1 / (dot00 * dot11 - dot01 * dot01);
            float u = (dot11 * dot02 - dot01 * dot12) * invDenom;
            float v = (dot00 * dot12 - dot01 * dot02) * invDenom;

            // Edges through a count as inside, because u and v may be 0. The edge from b to c does
            // not, because the sum must stay strictly under 1.
            return (u >= 0) && (v >= 0) && (u + v < 1);
        }

        /// <summary>
        /// Reflects current about mirror, which equals 2·mirror − current. Current 3 with mirror 5
        /// gives 7.
        /// </summary>
        float MirrorFloatAround(float current, float mirror)
        {
            return (current - mirror) * -1 + mirror;
        }

        /// <summary>
        /// Inclusive range test: val passes when clamping it leaves it unchanged within
        /// Mathf.Approximately, so values exactly at min or max count as inside.
        /// </summary>
        bool FloatInsideRange(float min, float max, float val)
        {
            if (Mathf.Approximately(Mathf.Clamp(val, min, max), val))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Applies a palette colour and its material settings to every selected shape at
        /// CurrentTime. An undo entry is recorded first, so undo restores the pre-change colours.
        /// Nothing happens with an empty selection. The matcap call is the only one that passes
        /// true for the last argument.
        /// </summary>
        public void SetMaker3DColor(Color color, PaletteColor paletteColor)
        {
            if (selectedShapes.Count > 0)
            {
                AddToUndo(selectedShapes, UndoRedoType.SetShapeColour);
                foreach (GameObject selected in selectedShapes)
                {
                    ViewShape shape = selected.GetComponent<ViewShape>();
                    shape.SetColor("_Color", color, CurrentTime, false);
                    shape.SetMetallic(paletteColor.metallic, CurrentTime, false);
                    shape.SetSmoothness(paletteColor.smoothness, CurrentTime, false);
                    shape.SetNormalStrength(paletteColor.normalStrength, CurrentTime, false);
                    shape.SetMatcap(paletteColor.matcap, CurrentTime, true);
                }

                // The finish button shield is only turned off outside match replays. During a
                // replay, ReplayManager is told a colour was chosen instead.
                if (DesignManager.Instance.designLoadReason != DesignManager.DesignLoadReason.matchReplay)
                {
                    ShapePanelManager.Instance.finishButtonShield.SetActive(false);
                }

                // Marks that the current selection has been recoloured since it was selected.
                colorWasSetSinceSelection = true;

                if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.matchReplay)
                {
                    ReplayManager.Instance.colourChosen = true;
                    ReplayManager.Instance.ActionMade(false, UndoRedoType.SetShapeColour, false);
                }

                MasterAudio.PlaySoundAndForget("SetColour");
            }
        }

        /// <summary>
        /// Hides every shape on the canvas that has a ViewShape, passing true to Hide. Objects
        /// without one are skipped.
        /// </summary>
        public void HideAllShapes()
        {
            if (shapeCanvas == null)
                return;
            
            foreach (var shape in shapeCanvas.ShapesDict)
            {
                var viewShape = shape.Value.GetComponent<ViewShape>();
                if (viewShape != null)
                {
                    viewShape.Hide(true);
                }
            }
        }

        /// <summary>
        /// Shows the canvas shapes again, except annotations and shapes merged by a boolean
        /// operation, which stay hidden.
        /// </summary>
        public void ShowHiddenShapes()
        {
            if (shapeCanvas == null)
                return;
            
            foreach (var shape in shapeCanvas.ShapesDict)
            {
                var viewShape = shape.Value.GetComponent<ViewShape>();
                if (viewShape.dataModelShape.modelBase.isAnnotation ||
                    viewShape.dataModelShape.modelBase.wasMergedByBoolean)
                    continue;

                viewShape.Show();
            }
        }

        /// <summary>
        /// Returns false without doing anything when there is no ReferenceManagerSplash or the
        /// editor is disabled. Otherwise, if there is something to manipulate, it picks the
        /// controls' up, right, forward and top-left corner from the side the editor camera views
        /// the target from. It then refreshes controls and bounds and resets the camera pitch
        /// limits.
        /// </summary>
        public bool EvaluateMode()
        {
            if (ReferenceManagerSplash.Instance == null)
                return false;
            
            var evaluated = false;
            if (!isEditorEnabled)
            {
                return evaluated;
            }

            // Every path that gets this far leaves the mode at RovingControls.
            _mode = EnuManipulationMode.RovingControls;

            // Orientation is worked out when a design display or shapes are selected, unselected
            // objects are moving, a voxel brush exists, or AR is in view-only mode.
            if (designDisplaySelected || selectedShapes.Count > 0 || unselectedObjectsMoving.Count > 0 ||
                (shapeCanvas != null && shapeCanvas.designType == EnuDesignType.Voxel &&
                 VoxelPersistance.BrushTransformObject != null) || (ARManager.Instance != null &&
                                                                    ARManager.Instance.isAREnabled &&
                                                                    ARManager.Instance.arMode ==
                                                                    ARManager.ARMode.NoEditing))
            {
                var controlsGroup = GetGroupKing();

                Vector3 axisX, axisY, axisZ, translationVector;

                // Three reference axes are gathered with the target-minus-camera vector: world
                // axes when IsGlobalPosition is set, the canvas axes in AR view-only mode,
                // otherwise the group king's axes. With none of these the method returns false,
                // skipping the bounds refresh and camera limits.
                if (IsGlobalPosition)
                {
                    axisX = Vector3.up;
                    axisY = Vector3.right;
                    axisZ = Vector3.forward;
                    translationVector = currentSelectionBounds.center -
                                        ReferenceManagerSplash.Instance.editorShapesCamera.transform.position;
                }
                else if (ARManager.Instance != null && ARManager.Instance.isAREnabled &&
                         ARManager.Instance.arMode == ARManager.ARMode.NoEditing)
                {
                    axisX = shapeCanvas.canvas.up;
                    axisY = shapeCanvas.canvas.right;
                    axisZ = shapeCanvas.canvas.forward;
                    translationVector = shapeCanvas.canvas.position -
                                        ReferenceManagerSplash.Instance.editorShapesCamera.transform.position;
                }
                else if (controlsGroup != null)
                {
                    var controlsGroupTransform = controlsGroup.transform;
                    axisX = controlsGroupTransform.up;
                    axisY = controlsGroupTransform.right;
                    axisZ = controlsGroupTransform.forward;
                    translationVector = controlsGroupTransform.position -
                                        ReferenceManagerSplash.Instance.editorShapesCamera.transform.position;
                }
                else return false;

                // Each dot product is how far the camera-to-target vector runs along that axis.
                // The largest magnitude decides which face of the target the camera is looking at.
                var xDot = Vector3.Dot(axisX, translationVector);
                var yDot = Vector3.Dot(axisY, translationVector);
                var zDot = Vector3.Dot(axisZ, translationVector);

                float xMag = Mathf.Abs(xDot);
                float yMag = Mathf.Abs(yDot);
                float zMag = Mathf.Abs(zDot);

                // axisZ must be strictly largest. Ties fall through to the comparison of axisX and
                // axisY.
                if ((zMag > yMag) &&
                    (zMag > xMag))
                {
                    var xScreenSpace = Vector3.Dot(axisY,
                        ReferenceManagerSplash.Instance.editorShapesCamera.transform.up);

                    var yScreenSpace = Vector3.Dot(axisX,
                        ReferenceManagerSplash.Instance.editorShapesCamera.transform.up);

                    // Whichever of axisX or axisY lines up better with the camera's up vector
                    // becomes the controls' up, so the controls stay upright on screen. The sign
                    // picks between that axis and its opposite.
                    if (Mathf.Abs(yScreenSpace) > Mathf.Abs(xScreenSpace))
                    {
                        if (yScreenSpace > 0)
                        {
                            selectionTopLeftNormalised = new Vector3(-1, 1, -1);
                            selectionControlsUpNormalised = Vector3.up;
                            selectionControlsRightNormalised = Vector3.right;
                        }
                        else
                        {
                            selectionTopLeftNormalised = new Vector3(1, -1, -1);
                            selectionControlsUpNormalised = Vector3.down;
                            selectionControlsRightNormalised = Vector3.left;
                        }
                    }
                    else
                    {
                        if (xScreenSpace > 0)
                        {
                            selectionTopLeftNormalised = new Vector3(1, 1, -1);
                            selectionControlsUpNormalised = Vector3.right;
                            selectionControlsRightNormalised = Vector3.down;
                        }
                        else
                        {
                            selectionTopLeftNormalised = new Vector3(-1, -1, -1);
                            selectionControlsUpNormalised = Vector3.left;
                            selectionControlsRightNormalised = Vector3.up;
                        }
                    }

                    // Seen from the negative side, right is mirrored and the top-left corner moves
                    // across. With top-left (-1, 1, -1) and right (1, 0, 0): right becomes (-1, 0,
                    // 0), top-left becomes (1, 1, -1) and then (1, 1, 1) once z is set.
                    if (zDot < 0f)
                    {
                        selectionControlsRightNormalised = -selectionControlsRightNormalised;
                        selectionTopLeftNormalised -= 2 * selectionControlsRightNormalised;
                        selectionTopLeftNormalised.z = 1f;
                    }
                }
                else
                {
                    var yScreenSpace = Vector3.Dot(axisZ,
                        ReferenceManagerSplash.Instance.editorShapesCamera.transform.up);

                    var xScreenSpace = Vector3.Dot(axisY,
                        ReferenceManagerSplash.Instance.editorShapesCamera.transform.up);

                    var zScreenSpace = Vector3.Dot(axisX,
                        ReferenceManagerSplash.Instance.editorShapesCamera.transform.up);

                    // axisX or axisY dominates here. Each branch chooses an up and right from
                    // whichever remaining axis best matches the camera's up, its sign, and the
                    // side the camera is on, given by the sign of xDot or yDot.
                    if (Mathf.Abs(xDot) > Mathf.Abs(yDot))
                    {
                        if (Mathf.Abs(yScreenSpace) > Mathf.Abs(xScreenSpace))
                        {
                            if (yScreenSpace > 0)
                            {
                                if (xDot > 0)
                                {
                                    selectionTopLeftNormalised = new Vector3(1, -1, 1);
                                    selectionControlsUpNormalised = Vector3.forward;
                                    selectionControlsRightNormalised = Vector3.left;
                                }
                                else
                                {
                                    selectionTopLeftNormalised = new Vector3(-1, 1, 1);
                                    selectionControlsUpNormalised = Vector3.forward;
                                    selectionControlsRightNormalised = Vector3.right;
                                }
                            }
                            else
                            {
                                if (xDot > 0)
                                {
                                    selectionTopLeftNormalised = new Vector3(-1, -1, -1);
                                    selectionControlsUpNormalised = Vector3.back;
                                    selectionControlsRightNormalised = Vector3.right;
                                }
                                else
                                {
                                    selectionTopLeftNormalised = new Vector3(1, 1, -1);
                                    selectionControlsUpNormalised = Vector3.back;
                                    selectionControlsRightNormalised = Vector3.left;
                                }
                            }
                        }
                        else
                        {
                            if (xScreenSpace > 0)
                            {
                                if (xDot > 0)
                                {
                                    selectionTopLeftNormalised = new Vector3(1, -1, -1);
                                    selectionControlsUpNormalised = Vector3.right;
                                    selectionControlsRightNormalised = Vector3.forward;
                                }
                                else
                                {
                                    selectionTopLeftNormalised = new Vector3(1, 1, 1);
                                    selectionControlsUpNormalised = Vector3.right;
                                    selectionControlsRightNormalised = Vector3.back;
                                }
                            }
                            else
                            {
                                if (xDot > 0)
                                {
                                    selectionTopLeftNormalised = new Vector3(-1, -1, 1);
                                    selectionControlsUpNormalised = Vector3.left;
                                    selectionControlsRightNormalised = Vector3.back;
                                }
                                else
                                {
                                    selectionTopLeftNormalised = new Vector3(-1, 1, -1);
                                    selectionControlsUpNormalised = Vector3.left;
                                    selectionControlsRightNormalised = Vector3.forward;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (Mathf.Abs(yScreenSpace) > Mathf.Abs(zScreenSpace))
                        {
                            if (yScreenSpace > 0)
                            {
                                if (yDot > 0)
                                {
                                    selectionTopLeftNormalised = new Vector3(-1, -1, 1);
                                    selectionControlsUpNormalised = Vector3.forward;
                                    selectionControlsRightNormalised = Vector3.up;
                                }
                                else
                                {
                                    selectionTopLeftNormalised = new Vector3(1, 1, 1);
                                    selectionControlsUpNormalised = Vector3.forward;
                                    selectionControlsRightNormalised = Vector3.down;
                                }
                            }
                            else
                            {
                                if (yDot > 0)
                                {
                                    selectionTopLeftNormalised = new Vector3(-1, 1, -1);
                                    selectionControlsUpNormalised = Vector3.back;
                                    selectionControlsRightNormalised = Vector3.down;
                                }
                                else
                                {
                                    selectionTopLeftNormalised = new Vector3(1, -1, -1);
                                    selectionControlsUpNormalised = Vector3.back;
                                    selectionControlsRightNormalised = Vector3.up;
                                }
                            }
                        }
                        else
                        {
                            if (zScreenSpace > 0)
                            {
                                if (yDot > 0)
                                {
                                    selectionTopLeftNormalised = new Vector3(-1, 1, 1);
                                    selectionControlsUpNormalised = Vector3.up;
                                    selectionControlsRightNormalised = Vector3.back;
                                }
                                else
                                {
                                    selectionTopLeftNormalised = new Vector3(1, 1, -1);
                                    selectionControlsUpNormalised = Vector3.up;
                                    selectionControlsRightNormalised = Vector3.forward;
                                }
                            }
                            else
                            {
                                if (yDot > 0)
                                {
                                    selectionTopLeftNormalised = new Vector3(-1, -1, -1);
                                    selectionControlsUpNormalised = Vector3.down;
                                    selectionControlsRightNormalised = Vector3.forward;
                                }
                                else
                                {
                                    selectionTopLeftNormalised = new Vector3(1, -1, 1);
                                    selectionControlsUpNormalised = Vector3.down;
                                    selectionControlsRightNormalised = Vector3.back;
                                }
                            }
                        }
                    }
                }

                // Forward is right × up. For right (1,0,0) and up (0,1,0) it is (0,0,1); with
                // right flipped to (-1,0,0) it is (0,0,-1).
                var forwardNormalised = Vector3.Cross(selectionControlsRightNormalised, selectionControlsUpNormalised);

                // Forward is only updated while no unselected objects are moving. A change clears
                // _lastShapeActionForDisplay, so Create3DBoxBorder stops drawing the move lines.
                if (forwardNormalised != selectionControlsForwardNormalised && Instance.unselectedObjectsMoving.Count == 0)
                {
                    selectionControlsForwardNormalised = forwardNormalised;
                    _lastShapeActionForDisplay = ShapeActionType.None;
                }

                evaluated = true;
            }
            else
            {
                // With nothing to manipulate, the mode is still reset and the evaluation counts as
                // done.
                _mode = EnuManipulationMode.RovingControls;
                evaluated = true;
            }

            if (evaluated)
            {
                // Controls are re-shown and bounds recalculated only with a selection or in a
                // voxel design.
                if (selectedShapes.Count > 0 || GetDesignType() == EnuDesignType.Voxel)
                {
                    HideManipulationControls(false);
                    CalculateBounds();
                }
            }

            SetCameraYLimits();
            
            return evaluated;
        }

        public void ResetMode()
        {
            _mode = EnuManipulationMode.RovingControls;
        }

        /// <summary>
        /// Caps the orbit camera's pitch at ±89°, just short of looking straight up or down.
        /// </summary>
        void SetCameraYLimits()
        {
            CameraOrbit cameraOrbit = ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>();
            cameraOrbit.yMaxLimit = 89f;
            cameraOrbit.yMinLimit = -89f;
        }

        /// <summary>
        /// Flips the rotation-handle flag, applies it through SetPreciseRotate and returns the new
        /// state. The two toggles below follow the same pattern for precise move and precise scale.
        /// </summary>
        public bool ToggleRotationHandles()
        {
            IsRotationHandlesOn = !IsRotationHandlesOn;
            SetPreciseRotate(IsRotationHandlesOn);
            return IsRotationHandlesOn;
        }

        public bool TogglePreciseMoveUI()
        {
            IsPreciseMoveUIOn = !IsPreciseMoveUIOn;
            SetPreciseMove(IsPreciseMoveUIOn);
            return IsPreciseMoveUIOn;
        }

        public bool TogglePreciseScale()
        {
            IsPreciseScaleUIOn = !IsPreciseScaleUIOn;
            SetPreciseScale(IsPreciseScaleUIOn);
            return IsPreciseScaleUIOn;
        }
    }
}

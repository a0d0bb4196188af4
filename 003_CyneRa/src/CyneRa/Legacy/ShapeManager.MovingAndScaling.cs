/*
 * Moves and resizes the shapes the editor is working on, for a partial manager class whose
 * selection state is shared by every method here. That state includes the selected shapes, the
 * unselected objects being dragged, the current bounds, the pivot and the manipulation mode. The
 * drag and axis moves work from a mouse or unit delta, clamp it, apply it to each target, and then
 * let snapping confirm or undo it. The typed-in entry points instead compute a delta or ratio
 * toward a target value. Every path ends with CalculateBounds so the next call starts from fresh
 * bounds.
 */
using Custom.Tool;
using DataModel;
using Shapes;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CyneRa.Legacy
{
    public partial class ShapeManager : MonoBehaviour
    {
        #region Moving

        /// <summary>
        /// Applies one frame of dragging: the pointer delta is shaped by the drag type, clamped,
        /// applied to the selection, or else to the unselected objects being dragged, or else to
        /// the imported design display, and then checked against snapping.
        /// </summary>
        public void MoveShape(Vector3 currentMousePos, Vector3 previousMousePos, DragMoveType dragMoveType = DragMoveType.FreeMove)
        {
            // An unlocked tutorial that locks movement blocks the whole drag before any action is
            // begun.
            if (PopupTutorials.Instance.ActiveTutorial != null && !PopupTutorials.Instance.ActiveTutorial.unlocked && PopupTutorials.Instance.ActiveTutorial.lockMovement)
            {
                return;
            }

            if (groupingActive)
            {
                return; //If we forced click and drag in a flood fill, don't drag the objects around
            }

            if (SnappingActive)
            {
                return;
            }

            // ActionBegun runs before any shape moves, so the Move calls below happen inside an
            // open action.
            ActionBegun();
            Vector3 mouseDelta = currentMousePos - previousMousePos;
            if (dragMoveType == DragMoveType.OnAxis)
            {
                // Axis mode constrains the raw delta to a single direction, while plane mode
                // projects it onto the plane set by the dimensions manager's locked axis.
                mouseDelta = SetOneSideMoveDelta(mouseDelta);
            }
            else if(dragMoveType == DragMoveType.OnPlane)
            {
                mouseDelta = MoveOnCurrentPlane(mouseDelta, DimensionsManager.Instance.LockedAxis);
            }
            // The chosen move type is stored even when the delta later turns out to be zero.
            DimensionsManager.Instance.CurrentMoveType = dragMoveType;
            // No single frame may move further than 10 units. For example, a jump of (30,0,0)
            // becomes (10,0,0).
            mouseDelta = Vector3.ClampMagnitude(mouseDelta, 10);

            if (selectedShapes.Count > 0)
            {
                // This keeps the selection's bounds centre inside a sphere of radius 1000 around
                // the origin. With the centre at (990,0,0) and a delta of (10,5,0), the target is
                // pulled back onto the sphere and the delta shrinks to match.
                mouseDelta = Vector3.ClampMagnitude(currentSelectionBounds.center + mouseDelta, 1000) - currentSelectionBounds.center;

                GameObject groupKing = GetGroupKing();

                // The point tested against the part-editing box is the group king's position in
                // global mode, or otherwise the bounds centre taken into world space.
                Vector3 positionToPass = IsGlobalPosition ? groupKing.transform.position : groupKing.transform.localToWorldMatrix.MultiplyPoint(currentSelectionBounds.center);

                // While a hero part is being edited, each axis is clamped to a fixed box of x and
                // y from -60 to 60 and z from -125 to 0. For example, with positionToPass.x at 55
                // and delta.x at 10, the sum 65 reaches the 60 limit, so delta.x becomes 5.
                if (HeroEditor.Instance.inPartSubedit)
                {
                    Vector3 minClamp = new Vector3(-60, -60, -125);
                    Vector3 maxClamp = new Vector3(60, 60, 0);

                    for (int i = 0; i < 3; i++)
                    {
                        if ((mouseDelta[i] + positionToPass[i]) >= maxClamp[i])
                        {
                            mouseDelta[i] = maxClamp[i] - positionToPass[i];
                        }

                        if ((mouseDelta[i] + positionToPass[i]) <= minClamp[i])
                        {
                            mouseDelta[i] = minClamp[i] - positionToPass[i];
                        }
                    }
                }

                //Move all the selected shapes using the delta, except for any design displays, because DesignDisplayManager will need to
                //know it if the currently selected designdisplay moves so it can update the modelbase's xform as well.
                List<GameObject> movedShapes = new List<GameObject>();
                foreach (GameObject shapeParentInSelected in selectedShapes)
                {
                    if (shapeParentInSelected != null)
                    {
                        bool nextOne = false;
                        // This walks from the shape up through every ancestor. A shape is skipped
                        // if it, or anything above it, is a design display or belongs to a
                        // ShapeCanvas other than the manager's main one.
                        for (Transform tr = shapeParentInSelected.transform; tr != null; tr = tr.parent)
                        {
                            if (tr.gameObject.GetComponent<DesignDisplay>() != null || (tr.gameObject.GetComponent<ShapeCanvas>() != null && tr.gameObject.GetComponent<ShapeCanvas>() != Instance.shapeCanvas))
                            {
                                nextOne = true;
                            }
                        }

                        if (nextOne)
                        {
                            continue;
                        }
                    }

                    // A null or destroyed entry has nothing to move and is skipped.
                    if (shapeParentInSelected == null)
                    {
                        continue;
                    }

                    // Only shapes that actually moved are collected, so the revert below undoes
                    // exactly those and nothing more.
                    shapeParentInSelected.GetComponent<ViewShape>().Move(mouseDelta, currentTime);
                    movedShapes.Add(shapeParentInSelected);
                }

                // if we want to snap, Snap, else 
                if (!SnapSelectedShapes(false))
                {
                    // In attachment mode, or while the snapping tool is attaching, a move that
                    // found no snap is undone. The shapes then stay put until a snap target is
                    // reached.
                    if (mode == EnuManipulationMode.Attachment || (SnappingTool && SnappingTool.IsAttaching)) // feature: annotation dragging
                    {
                        foreach (GameObject viewShape in movedShapes)
                        {
                            viewShape.GetComponent<ViewShape>().Move(-mouseDelta, currentTime);
                        }
                    }
                }

            }
            else if (unselectedObjectsMoving.Count > 0)
            {
                // The unselected objects branch runs only when nothing is selected. It handles
                // objects grabbed directly under the pointer.
                foreach (GameObject shapeParentInMoving in unselectedObjectsMoving)
                {
                    if (shapeParentInMoving != null)
                    {
                        bool nextOne = false;
                        for (Transform tr = shapeParentInMoving.transform; tr != null; tr = tr.parent)
                        {
                            if (tr.gameObject.GetComponent<DesignDisplay>() != null || (tr.gameObject.GetComponent<ShapeCanvas>() != null && tr.gameObject.GetComponent<ShapeCanvas>() != Instance.shapeCanvas))
                            {
                                nextOne = true;
                            }
                        }

                        if (nextOne)
                        {
                            continue;
                        }
                    }

                    if (shapeParentInMoving == null)
                    {
                        continue;
                    }

                    ViewShape parentViewShape = shapeParentInMoving.GetComponent<ViewShape>();

                    // A locking tutorial, a shape id on the tutorial's lock list, or the named
                    // tutorial all end the whole method. Recalculating bounds and playing the move
                    // sounds are skipped as well.
                    if (PopupTutorials.Instance.ActiveTutorial!=null && !PopupTutorials.Instance.ActiveTutorial.unlocked)
                    {
                        if (PopupTutorials.Instance.ActiveTutorial.lockMovement || PopupTutorials.Instance.ActiveTutorial.lockShapeIds.Contains(parentViewShape.dataModelShape.modelBase.shapeID) ||
                            PopupTutorials.Instance.ActiveTutorialName == "Fish out of water")
                        {
                            return;
                        }
                    }

                    // Do not move ViewShape if shape is locked
                    if (parentViewShape.dataModelShape.IsLocked())
                        return;

                    // Each object gets the same radius-1000 clamp around its own position. The
                    // result is written back into mouseDelta, so later objects and the move sounds
                    // use the already clamped value.
                    mouseDelta = Vector3.ClampMagnitude(shapeParentInMoving.transform.position + mouseDelta, 1000) - shapeParentInMoving.transform.position;
                    parentViewShape.Move(mouseDelta, currentTime);
                    // Marking the dragged object as Selected keeps its highlight while it follows
                    // the pointer.
                    parentViewShape.Selected = true;

                    // feature: annotation dragging
                    if (mode == EnuManipulationMode.Attachment || (SnappingTool && SnappingTool.IsAttaching))
                    {
                        // In attachment mode the object only keeps its move if a surface below it
                        // can be snapped to. Otherwise the move is reversed.
                        if (!SnapShapeToBelow(shapeParentInMoving, out Vector3 _, out Quaternion _, out RaycastHit _))
                        {
                            parentViewShape.Move(-mouseDelta, currentTime);
                        }
                    }
                }

                // After every dragged object has moved, the selection snapping pass runs once. Its
                // result is not used in this branch.
                SnapSelectedShapes(false);
            }
            else if (designDisplaySelected)
            {
                // The imported design display moves directly by the 10-clamped delta, without the
                // radius clamp or snapping.
                _importDesignDisplay.transform.position += mouseDelta;
            }

            // Bounds are rebuilt so currentSelectionBounds matches the shapes before the next drag
            // frame uses its centre.
            CalculateBounds();
            PlayMoveSounds(mouseDelta);
        }

        /// <summary>
        /// Moves the selection so its reference point lands on a typed position and returns where
        /// that point ended up. It returns Vector3.zero when blocked, when nothing is grouped, or
        /// when no shapes are selected.
        /// </summary>
        public Vector3 MoveShapeToPosition(Vector3 enteredPosition, bool forceGlobalPosition = false, bool forceShapeBottom = false)
        {
            Vector3 parsedPosition = Vector3.zero;

            // This is the same tutorial lock as a drag, except that the named tutorial may still
            // set positions.
            if (PopupTutorials.Instance.ActiveTutorial != null && !PopupTutorials.Instance.ActiveTutorial.unlocked && 
                PopupTutorials.Instance.ActiveTutorial.lockMovement && PopupTutorials.Instance.ActiveTutorialName != "Catch the rabbit")
            {
                return parsedPosition;
            }

            if (groupingActive)
            {
                return parsedPosition; //If we forced click and drag in a flood fill, don't drag the objects around
            }

            if (SnappingActive)
            {
                return parsedPosition;
            }

            GameObject groupKing = GetGroupKing();
            if (groupKing == null)
            {
                return parsedPosition;
            }

            // In global mode the reference point is simply the group king's world position.
            Vector3 currentPosition = groupKing.transform.position;

            if (!IsGlobalPosition && !forceGlobalPosition)
            {
                // In local mode the reference point is the bounds centre pushed out to its far z
                // face. It is taken into world space, offset from the main canvas position, and
                // turned back into the king's local axes. MultiplyVector is used there, so only
                // rotation and scale apply, not translation.
                Vector3 localPoint = new Vector3(currentSelectionBounds.center.x, currentSelectionBounds.center.y, currentSelectionBounds.center.z + currentSelectionBounds.extents.z);
                Vector3 worldPoint = groupKing.transform.localToWorldMatrix.MultiplyPoint(localPoint);
                Vector3 refCanvasPos = worldPoint - Instance.shapeCanvas.canvas.transform.position;
                currentPosition = groupKing.transform.worldToLocalMatrix.MultiplyVector(refCanvasPos);
            }
            else if (forceGlobalPosition && forceShapeBottom)
            {
                // When global coordinates are forced with the shape bottom, the same far z face
                // point is rotated by the selection's world rotation and added to the king's
                // position.
                currentPosition = currentSelectionWorldRotation * new Vector3(currentSelectionBounds.center.x, currentSelectionBounds.center.y, currentSelectionBounds.center.z + currentSelectionBounds.extents.z) + currentPosition;
            }

            Vector3 mouseDelta = enteredPosition - currentPosition;
            if (!IsGlobalPosition && !forceGlobalPosition)
            {
                // A local-mode delta is turned back into world space, because ViewShape.Move is
                // given world deltas elsewhere in this class.
                mouseDelta = groupKing.transform.localToWorldMatrix.MultiplyVector(mouseDelta);
            }

            // Differences of 0.01 or less are treated as no change. No action or undo entry is
            // made, and the current position is returned unchanged.
            if (mouseDelta.magnitude > 0.01f)
            {
                ActionBegun();
                // Outside the named tutorial, the move is recorded as one undo step at mid
                // precision before anything changes.
                if (PopupTutorials.Instance.ActiveTutorialName != "Catch the rabbit")
                {
                    AddSelectedAndChildrenToUndo(UndoRedoType.Move3D, PrecisionType.Mid);
                }

                if (selectedShapes.Count > 0)
                {
                    foreach (GameObject go in selectedShapes)
                    {
                        go.GetComponent<ViewShape>().Move(mouseDelta, currentTime);
                    }

                    // As with a drag, attachment mode undoes the move unless snapping succeeds.
                    if (!SnapSelectedShapes(false))
                    {
                        if (mode == EnuManipulationMode.Attachment || (SnappingTool && SnappingTool.IsAttaching)) // feature: annotation dragging
                        {
                            foreach (GameObject go in selectedShapes)
                            {
                                go.GetComponent<ViewShape>().Move(-mouseDelta, currentTime);
                            }
                        }
                    }

                    // In global mode this equals enteredPosition, since the delta was defined as
                    // their difference.
                    parsedPosition = currentPosition + mouseDelta;
                }

                // Unlike the drag methods, this call both begins and completes the action, so a
                // typed position counts as a single finished edit.
                ActionComplete();
                CalculateBounds();
            }
            else
            {
                parsedPosition = currentPosition;
            }

            return parsedPosition;
        }

        /// <summary>
        /// Moves the selection by the offset from an anchor point to a target point, after
        /// recording full-precision undo, and then lets EvaluateMode pick the manipulation mode
        /// again.
        /// </summary>
        public void SnapShapeToPosition(Vector3 toPosition, Vector3 anchorPosition)
        {
            AddSelectedAndChildrenToUndo(UndoRedoType.Move3D, PrecisionType.Full);

            Vector3 mouseDelta = toPosition - anchorPosition;
            foreach (GameObject shape in selectedShapes)
            {
                shape.GetComponent<ViewShape>().Move(mouseDelta, currentTime, true);
            }

            EvaluateMode();
        }

        /// <summary>
        /// Places the selection so the anchor reaches a target position and rotation. When placing
        /// an annotation, the new annotation's indicator becomes the anchor and no shape undo entry
        /// is recorded.
        /// </summary>
        public void SnapShapeToPosition(Vector3 toPosition, Quaternion toRotation, Transform anchorTransform)
        {
            if (isSnappingForAnnotation)
            {
                AnnotationsManager.Instance.AddAnnotation();
                // The passed anchor is replaced by the snapping tool's indicator, so the rotation
                // and offset below are measured from the annotation marker.
                anchorTransform = this._snappingToolController.EnsureIndicatorCreated();
                isSnappingForAnnotation = false;
                PopupGenerator.HidePopup("EditorMessagePopup");
            }
            else
            {
                AddSelectedAndChildrenToUndo(UndoRedoType.AttachShape, PrecisionType.Full);
            }
            // A missing anchor falls back to the first selected shape. The rotation step below
            // needs some anchor transform to read.
            if (anchorTransform == null && selectedShapes.Count > 0)
            {
                anchorTransform = selectedShapes[0].transform;
            }
            Quaternion inverseRot = Quaternion.Inverse(anchorTransform.rotation);
            // This is the rotation that turns the anchor's current orientation into toRotation.
            // For example, an anchor at 30 degrees about y and a target of 90 degrees gives a 60
            // degree turn.
            Quaternion newDelta = toRotation * inverseRot;

            foreach (GameObject shape in selectedShapes)
            {
                // Rotating about the anchor's position leaves that position where it is. The
                // offset computed next therefore stays valid after the rotation.
                shape.GetComponent<ViewShape>().Rotate3D(anchorTransform.position, newDelta, currentTime);
            }
            // The anchor position is read after rotating, so this translation puts the anchor
            // exactly on toPosition.
            Vector3 mouseDelta = toPosition - anchorTransform.position;
            foreach (GameObject shape in selectedShapes)
            {
                shape.GetComponent<ViewShape>().Move(mouseDelta, currentTime, true); //Don't record as an action
            }

            EvaluateMode();
        }


        /// <summary>
        /// Moves the selection by moveUnit along directionAxis, for example from keyboard or nudge
        /// input. It follows MoveShape's path without the drag-type shaping, the 10-unit cap or the
        /// design display skip.
        /// </summary>
        public void MoveShapeOnAxis(float moveUnit, Vector3 directionAxis)
        {
            if (PopupTutorials.Instance.ActiveTutorial!=null && !PopupTutorials.Instance.ActiveTutorial.unlocked && PopupTutorials.Instance.ActiveTutorial.lockMovement)
            {
                return;
            }

            if (groupingActive)
            {
                return; //If we forced click and drag in a flood fill, don't drag the objects around
            }

            if (SnappingActive)
            {
                return;
            }

            ActionBegun();
            // A moveUnit of 0.5 along (0,1,0) gives a delta of (0,0.5,0).
            Vector3 mouseDelta = (Vector3)(moveUnit * directionAxis);
            if (selectedShapes.Count > 0)
            {
                // The bounds centre is kept within radius 1000 of the origin, exactly as in
                // MoveShape.
                mouseDelta = Vector3.ClampMagnitude(currentSelectionBounds.center + mouseDelta, 1000) - currentSelectionBounds.center;

                GameObject groupKing = GetGroupKing();

                Vector3 positionToPass = IsGlobalPosition ? groupKing.transform.position : groupKing.transform.localToWorldMatrix.MultiplyPoint(currentSelectionBounds.center);

                // Hero part editing clamps the moved point into the same fixed box used by
                // MoveShape.
                if (HeroEditor.Instance.inPartSubedit)
                {
                    Vector3 minClamp = new Vector3(-60, -60, -125);
                    Vector3 maxClamp = new Vector3(60, 60, 0);

                    for (int i = 0; i < 3; i++)
                    {
                        if ((mouseDelta[i] + positionToPass[i]) >= maxClamp[i])
                        {
                            mouseDelta[i] = maxClamp[i] - positionToPass[i];
                        }

                        if ((mouseDelta[i] + positionToPass[i]) <= minClamp[i])
                        {
                            mouseDelta[i] = minClamp[i] - positionToPass[i];
                        }
                    }
                }

                //Move all the selected shapes using the delta
                foreach (GameObject go in selectedShapes)
                {
                    // Null or destroyed entries are skipped both when moving and when reverting.
                    if (go == null) continue;
                    go.GetComponent<ViewShape>().Move(mouseDelta, currentTime);
                }

                // When snapping fails in attachment mode, every moved shape is pulled back by the
                // same delta.
                if (!SnapSelectedShapes(false)) //if we want to snap, Snap, else 
                {
                    if (mode == EnuManipulationMode.Attachment || (SnappingTool && SnappingTool.IsAttaching)) //feature: annotation dragging
                    {
                        foreach (GameObject go in selectedShapes)
                        {
                            if (go == null) continue;
                            go.GetComponent<ViewShape>().Move(-mouseDelta, currentTime);
                        }
                    }
                }
            }
            else if (unselectedObjectsMoving.Count > 0)
            {
                foreach (GameObject shapeParentInMoving in unselectedObjectsMoving)
                {
                    // A null or destroyed entry has nothing to move and is skipped.
                    if (shapeParentInMoving == null)
                    {
                        continue;
                    }

                    // Unselected objects here get the tutorial and lock checks but not MoveShape's
                    // ancestor skip. A blocked object ends the whole method.
                    ViewShape parentViewShape = shapeParentInMoving.GetComponent<ViewShape>();

                    if (PopupTutorials.Instance.ActiveTutorial != null && !PopupTutorials.Instance.ActiveTutorial.unlocked)
                    {
                        if (PopupTutorials.Instance.ActiveTutorial.lockMovement || PopupTutorials.Instance.ActiveTutorial.lockShapeIds.Contains(parentViewShape.dataModelShape.modelBase.shapeID) ||
                            PopupTutorials.Instance.ActiveTutorialName == "Fish out of water")
                        {
                            return;
                        }
                    }

                    // Do not move ViewShape if shape is locked
                    if (parentViewShape.dataModelShape.IsLocked())
                        return;

                    // The radius clamp is written back into mouseDelta, so later objects and the
                    // sound reuse the clamped value.
                    mouseDelta = Vector3.ClampMagnitude(shapeParentInMoving.transform.position + mouseDelta, 1000) - shapeParentInMoving.transform.position;
                    parentViewShape.Move(mouseDelta, currentTime);
                    parentViewShape.Selected = true;

                    //feature: annotation dragging
                    if (mode == EnuManipulationMode.Attachment || (SnappingTool && SnappingTool.IsAttaching))
                    {
                        // An unselected object in attachment mode keeps its move only if it snaps
                        // onto something below it.
                        if (!SnapShapeToBelow(shapeParentInMoving, out Vector3 _, out Quaternion _, out RaycastHit _))
                        {
                            parentViewShape.Move(-mouseDelta, currentTime);
                        }
                    }
                }

                SnapSelectedShapes(false);
            }

            // Bounds are recalculated and the move sound is played only when no early return
            // fired.
            CalculateBounds();
            PlayMoveSounds(mouseDelta);
        }

        #endregion

        #region Scaling

        /// <summary>
        /// Applies a value typed into an in-scene dimension field. Height and width labels resize
        /// the selection, the rotate field sets one Euler angle, and the dimensions display is
        /// refreshed afterwards for every field type.
        /// </summary>
        public void SetDimensionOfSelected(string dimensionLabelName, InSceneUIType dimensionUIType, float value)
        {
            if (UIInput.current != null)
            {
                // The active text field is deselected first so it stops holding focus once its
                // value has been applied.
                UIInput.current.isSelected = false;
            }

            switch (dimensionUIType)
            {
                case InSceneUIType.GetTallerThan:
                case InSceneUIType.GetWiderThan:
                    {
                        AddSelectedAndChildrenToUndo(UndoRedoType.Resize3D, PrecisionType.Full);
                        // Zero mouse positions make the drag part of ScaleShape produce no drift,
                        // so only the desiredSize and label path decides the new size.
                        this.ScaleShape(Vector3.zero, Vector3.zero, value, dimensionLabelName);
                        break;
                    }
                case InSceneUIType.Rotate:
                    {
                        AddSelectedAndChildrenToUndo(UndoRedoType.Spin3D, PrecisionType.Full);

                        GameObject groupKing = GetGroupKing();

                        // This gives the absolute axis mask of the controls' forward direction. A
                        // forward of (0,0,-1) becomes (0,0,1).
                        Vector3 valueToActAs = new Vector3(Mathf.Abs(selectionControlsForwardNormalised.x), Mathf.Abs(selectionControlsForwardNormalised.y), Mathf.Abs(selectionControlsForwardNormalised.z));

                        // Both branches zero the Euler component on the forward axis and keep the
                        // other two. With angles (10,20,30) and forward (0,0,-1), adding (0,0,-30)
                        // gives (10,20,0). With forward (0,1,0), subtracting (0,20,0) gives
                        // (10,0,30).
                        Vector3 scale = (selectionControlsForwardNormalised.x == -1 || selectionControlsForwardNormalised.y == -1 || selectionControlsForwardNormalised.z == -1)
                            ? groupKing.transform.localEulerAngles + Vector3.Scale(groupKing.transform.localEulerAngles, selectionControlsForwardNormalised)
                            : groupKing.transform.localEulerAngles - Vector3.Scale(groupKing.transform.localEulerAngles, selectionControlsForwardNormalised);

                        // The typed value fills the zeroed component. For example, (10,20,0) with
                        // a value of 45 becomes (10,20,45).
                        Vector3 targetEulers = scale + value * valueToActAs;
                        this.RotateShapeByEuler(targetEulers, groupKing);
                        break;
                    }
            }
            DimensionsManager.Instance.UpdateNow();
        }

        /// <summary>
        /// Clears the one-time usage flags that gate point awards, such as _usedScale checked by
        /// the scaling methods below, so each tool can award again.
        /// </summary>
        public void ResetHasUsedBools()
        {
            _usedSnap = false;
            _usedShear = false;
            _usedScale = false;
            _usedRotate = false;
            _usedRaise = false;
            _usedFlip = false;
            _usedExtrude = false;
        }

        /// <summary>
        /// Scales the selection so one bounds axis reaches setToValue, keeping the bounds centre
        /// fixed. Under the proportional option the other axes follow by the same ratio.
        /// </summary>
        public void ScaleShapeTo(DimensionType axisToChange, float setToValue)
        {
            // Points are awarded only on the first scale while online. The flag stays set until
            // ResetHasUsedBools clears it.
            if (SocialManager.Instance.m_bIsConnectedToInternet && !_usedScale)
            {
                _usedScale = true;
                SocialManager.Instance.AwardPoints("used_control_scale", null, false, -1);
            }

            GameObject selectedGO = GetGroupKing();
            if (selectedGO == null)
            {
                Debug.LogWarning("Scaling with no object selected.");
                return;
            }

            ViewShape selectedShape = selectedGO.GetComponent<ViewShape>();

            Vector3 scaleRatio = Vector3.zero;
            // The pivot is the bounds centre in world space, so growth happens evenly on both
            // sides.
            selectionActionPivot = selectedShape.transform.localToWorldMatrix.MultiplyPoint(currentSelectionBounds.center);

            switch (axisToChange)
            {
                case DimensionType.X:
                    // The ratio is the wanted size over the current size. For example, an x size
                    // of 4 set to 6 gives (1.5,1,1).
                    scaleRatio = new Vector3(setToValue / currentSelectionBounds.size.x, 1f, 1f);
                    break;
                case DimensionType.Y:
                    scaleRatio = new Vector3(1f, setToValue / currentSelectionBounds.size.y, 1f);
                    break;
                case DimensionType.Z:
                    scaleRatio = new Vector3(1f, 1f, setToValue / currentSelectionBounds.size.z);
                    break;
                // Any other dimension type returns without scaling, after the award and the pivot
                // have already been set.
                default:
                    return;
            }

            if (GetOptionScaleProportional())
            {
                // This takes the one component that differs from 1, checking x, then y, then z.
                // For example, (1,1.5,1) becomes a uniform 1.5.
                float scaleFactor = scaleRatio.x == 1 ? (scaleRatio.y == 1 ? scaleRatio.z : scaleRatio.y) : scaleRatio.x;
                scaleRatio = Vector3.one * scaleFactor;
            }

            // Changes within 0.01 of no scaling are ignored, which also avoids an empty undo
            // entry.
            if (Vector3.Distance(scaleRatio, Vector3.one) > 0.01f)
            {
                AddSelectedAndChildrenToUndo(UndoRedoType.Resize3D, PrecisionType.Mid);
                foreach (GameObject go in selectedShapes)
                {
                    ViewShape shape = go.GetComponent<ViewShape>();
                    // In the named tutorial, once a proportionally scaled shape's x scale is above
                    // 37, the ratio is capped at 1 per axis so it can only shrink. The cap is
                    // written into scaleRatio, so it also holds for the remaining shapes.
                    if (PopupTutorials.Instance.PopupTutorialActive && PopupTutorials.Instance.ActiveTutorialName == "Grow your hair" && GetOptionScaleProportional() && shape.dataModelShape.GetScale(currentTime).x > 37f)
                    {
                        scaleRatio = Vector3.Min(Vector3.one, scaleRatio);
                    }
                    shape.Scale(selectionActionPivot, scaleRatio, false, currentTime);
                }
                CalculateBounds();

                // The wireframe is dropped after scaling, because it was built for the old size.
                selectedShape.RemoveWireframeObject();
            }
        }

        /// <summary>
        /// Scales the selection uniformly by how far the pointer is from the pivot on screen,
        /// compared with that distance when the action began.
        /// </summary>
        public void ScaleShapeRadialProportional(Vector2 screenPos)
        {
            if (SocialManager.Instance.m_bIsConnectedToInternet && !_usedScale)
            {
                _usedScale = true;
                SocialManager.Instance.AwardPoints("used_control_scale", null, false, -1);
            }

            GameObject groupKing = GetGroupKing();
            if (groupKing == null)
            {
                Debug.LogWarning("Scaling with no object selected. Should never get here!");
                return;
            }

            ViewShape selectedShape = groupKing.GetComponent<ViewShape>();
            Camera camera = ReferenceManagerSplash.Instance.editorShapesCamera;
            if (selectedShape == null || camera == null)
            {
                return;
            }

            Vector3 pivotWorldPosition = selectedShape.transform.localToWorldMatrix.MultiplyPoint(currentSelectionBounds.center);
            Vector3 systemScreenPosition = camera.WorldToScreenPoint(pivotWorldPosition);
            // This is the pointer's distance in pixels from the pivot's projected screen position.
            float currentDistPx = Vector2.Distance(screenPos, systemScreenPosition);

            // The starting distance and size are captured only before the first change of an
            // action. The starting distance has a floor of MinRadialScaleStartDistPx, so grabbing
            // near the pivot cannot turn small pointer motions into huge ratios.
            if (!anyActionMade)
            {
                _radialScaleStartDist = Mathf.Max(currentDistPx, MinRadialScaleStartDistPx);
                _radialScaleStartSize = currentSelectionBounds.size;
            }

            ActionBegun();

            // A zero start distance or a zero-width selection would divide by zero below, so
            // scaling stops there.
            if (_radialScaleStartDist <= Mathf.Epsilon || currentSelectionBounds.size.x <= Mathf.Epsilon)
            {
                return;
            }

            float ratioToStart = currentDistPx / _radialScaleStartDist;
            float maximumScale = HeroEditor.Instance.inPartSubedit ? maximumHeroPartScale : maximumShapeScale;
            // The target x size is the starting width multiplied by the distance ratio. For
            // example, a start of 100 px growing to 150 px turns a starting width of 2 into 3,
            // clamped to the shape or hero part limits.
            float targetSizeOnX = Mathf.Clamp(_radialScaleStartSize.x * ratioToStart, minimumShapeScale, maximumScale);
            // The ratio is taken against the current width, because each call scales the shapes as
            // they are now. With a current width of 2.5 and a target of 3, the ratio is 1.2.
            float finalRatio = targetSizeOnX / currentSelectionBounds.size.x;
            Vector3 finalScale = Vector3.one * finalRatio;

            selectionActionPivot = pivotWorldPosition;

            bool hairTutorialClamp = PopupTutorials.Instance.PopupTutorialActive && PopupTutorials.Instance.ActiveTutorialName == "Grow your hair";
            foreach (GameObject go in selectedShapes)
            {
                ViewShape shape = go.GetComponent<ViewShape>();
                Vector3 scaleToApply = finalScale;
                // The tutorial cap here applies to a per-shape copy, so finalScale itself and the
                // sound stay uncapped.
                if (hairTutorialClamp && shape.dataModelShape.GetScale(currentTime).x > 37f)
                {
                    scaleToApply = Vector3.Min(Vector3.one, scaleToApply);
                }

                shape.Scale(selectionActionPivot, scaleToApply, false, currentTime);
            }

            CalculateBounds();
            selectedShape.RemoveWireframeObject();
            PlayScaleSounds(selectedShape, finalScale);
        }

        //We can take the width as the X axis of a shape, visible when control is roving 0 or 2, and height as the y axis, vice versa
        public void ScaleShape(Vector3 currentMousePos, Vector3 previousMousePos, float desiredSize = -1f, string axisLabel = "", bool meshImport = false)
        {
            // Resizes from a pointer drag, or sets one labelled dimension when desiredSize is
            // given. It either drags the selection from a bounds corner or pivot, or scales a mesh
            // being imported. The drift is turned into per-axis ratios, then clamped, unified or
            // adjusted for snapping, and applied.
            if (SocialManager.Instance.m_bIsConnectedToInternet && !_usedScale)
            {
                _usedScale = true;
                SocialManager.Instance.AwardPoints("used_control_scale", null, false, -1);
            }

            if (!meshImport)
            {
                // A mesh import scales outside the normal editing action, so no action is begun
                // for it.
                ActionBegun();
            }

            Vector3 newSize = currentSelectionBounds.size;
            Vector3 driftWorld = Vector3.zero;

            // A mesh import acts on the importer's current object instead of the group king.
            GameObject selectedGO = meshImport ? MeshImporter.Instance.CurrentObject : GetGroupKing();
            if (selectedGO == null)
            {
                Debug.LogWarning("Scaling with no object selected. Should never get here!");
                return;
            }

            ViewShape selectedShape = selectedGO.GetComponent<ViewShape>();

            // This records which axis (0, 1 or 2) a typed size was meant for, so proportional
            // scaling can copy that axis's ratio. -1 means no axis was chosen.
            int unitiseIntended = -1;

            if (selectedShapes.Count == 1 | meshImport)
            {
                Bounds shapeBounds = selectedShape.meshForCollision.bounds;

                // These are debug-only lines showing the pointer's step and a tenfold extension of
                // it for five seconds.
                Debug.DrawLine(currentMousePos, previousMousePos, ReferenceManagerSplash.Instance.colourKombiOrange, 5);
                Debug.DrawLine(currentMousePos, currentMousePos + 10 * (currentMousePos - previousMousePos), ReferenceManagerSplash.Instance.colourBrightBlue, 5);

                // The pointer delta is turned into the object's local axes, so drift is measured
                // along the shape's own width, height and depth.
                driftWorld = selectedGO.transform.worldToLocalMatrix.MultiplyVector((Vector3)(currentMousePos - previousMousePos));

                if (_mode != EnuManipulationMode.RovingControls)
                {
                    // Outside roving controls, the y drift is inverted and the pivot is the mesh
                    // bounds corner at centre plus extents. A flipped axis moves that corner to
                    // the negative side, so the opposite corner follows the pointer.
                    driftWorld.y = -driftWorld.y;
                    Vector3 multAxis = new Vector3(selectedShape.dataModelShape.modelBase.isFlipped ? -1 : 1, selectedShape.dataModelShape.modelBase.isFlippedY ? -1 : 1, selectedShape.dataModelShape.modelBase.isFlippedZ ? -1 : 1);

                    selectionActionPivot = selectedGO.transform.localToWorldMatrix.MultiplyPoint(shapeBounds.center + Vector3.Scale(shapeBounds.extents, multAxis));
                    if (selectedShape.dataModelShape.modelBase.isFlipped)
                    {
                        driftWorld.x = -driftWorld.x;
                    }
                }
                else
                {
                    Vector3 multAxis = new Vector3(selectedShape.dataModelShape.modelBase.isFlipped ? -1 : 1, selectedShape.dataModelShape.modelBase.isFlippedY ? -1 : 1, selectedShape.dataModelShape.modelBase.isFlippedZ ? -1 : 1);
                    // Roving controls place the pivot at an offset of extents times (topLeft - 2 *
                    // up), with flip signs applied. For example, topLeft (-1,1,0) and up (0,1,0)
                    // give (-1,-1,0), which puts the pivot at the lower-left edge.
                    Vector3 calculatedOffsetFromCenter = Vector3.Scale(Vector3.Scale(currentSelectionBounds.extents, selectionTopLeftNormalised - 2 * selectionControlsUpNormalised), multAxis);
                    selectionActionPivot = selectedGO.transform.localToWorldMatrix.MultiplyPoint(currentSelectionBounds.center + calculatedOffsetFromCenter);
                    driftWorld = Vector3.Scale(driftWorld, multAxis);
                }
            }
            else
            {
                // A multi-shape selection measures drift in the group king's local axes.
                driftWorld = selectedShape.transform.worldToLocalMatrix.MultiplyVector((Vector3)(currentMousePos - previousMousePos));

                if (_mode != EnuManipulationMode.RovingControls)
                {
                    // Without roving controls, several shapes scale from the bounds corner at (-x,
                    // +y, +z) extents.
                    selectionActionPivot = selectedGO.transform.localToWorldMatrix.MultiplyPoint(currentSelectionBounds.center + new Vector3(-currentSelectionBounds.extents.x, currentSelectionBounds.extents.y, currentSelectionBounds.extents.z));
                }
                else
                {
                    Vector3 multAxis = new Vector3(selectedShape.dataModelShape.modelBase.isFlipped ? -1 : 1, selectedShape.dataModelShape.modelBase.isFlippedY ? -1 : 1, selectedShape.dataModelShape.modelBase.isFlippedZ ? -1 : 1);
                    Vector3 calculatedOffsetFromCenter = Vector3.Scale(Vector3.Scale(currentSelectionBounds.extents, selectionTopLeftNormalised - 2 * selectionControlsUpNormalised), multAxis);
                    selectionActionPivot = selectedGO.transform.localToWorldMatrix.MultiplyPoint(currentSelectionBounds.center + calculatedOffsetFromCenter);
                    driftWorld.Scale(multAxis);
                }
            }

            // When a control's up or right axis points along a negative axis, the drift on that
            // axis is inverted. Dragging the handle outward then always grows the shape.
            if (_mode == EnuManipulationMode.RovingControls)
            {
                if (selectionControlsUpNormalised == Vector3.left || selectionControlsRightNormalised == Vector3.left)
                {
                    driftWorld.x = -driftWorld.x;
                }
                if (selectionControlsUpNormalised == Vector3.down || selectionControlsRightNormalised == Vector3.down)
                {
                    driftWorld.y = -driftWorld.y;
                }
                if (selectionControlsUpNormalised == Vector3.back || selectionControlsRightNormalised == Vector3.back)
                {
                    driftWorld.z = -driftWorld.z;
                }
            }

            // Drift is added straight to the size. For example, a width of 2 with a drift x of 0.3
            // gives 2.3.
            newSize = currentSelectionBounds.size + driftWorld;

            if (GetOptionScaleProportional())
            {
                // Proportional mode adds the drift a second time, so one drag step changes the
                // size twice as fast.
                newSize += driftWorld;
            }

            // A typed size discards the drag result. It resets the size, uses the bounds centre as
            // pivot and sets only the axis the label names.
            if (desiredSize != -1f)
            {
                selectionActionPivot = selectedShape.transform.localToWorldMatrix.MultiplyPoint(currentSelectionBounds.center);
                newSize = meshImport ? selectedShape.meshForCollision.bounds.size : currentSelectionBounds.size;

                // A label containing Width maps to the axis the right control points along. For a
                // mesh import it always maps to x.
                if (axisLabel.Contains("Width"))
                {
                    if (meshImport || selectionControlsRightNormalised.x != 0)
                    {
                        newSize.x = desiredSize;
                        unitiseIntended = 0;
                    }
                    else if (selectionControlsRightNormalised.y != 0)
                    {
                        newSize.y = desiredSize;
                        unitiseIntended = 1;
                    }
                    else
                    {
                        newSize.z = desiredSize;
                        unitiseIntended = 2;
                    }
                }
                else if (axisLabel.Contains("Height"))
                {
                    // A label containing Height maps to the axis the up control points along. For
                    // a mesh import it always maps to y.
                    if (meshImport || selectionControlsUpNormalised.y != 0)
                    {
                        newSize.y = desiredSize;
                        unitiseIntended = 1;
                    }
                    else if (selectionControlsUpNormalised.x != 0)
                    {
                        newSize.x = desiredSize;
                        unitiseIntended = 0;
                    }
                    else
                    {
                        newSize.z = desiredSize;
                        unitiseIntended = 2;
                    }
                }
                else if (axisLabel.Contains("Depth"))
                {
                    // Depth always sets z and leaves unitiseIntended at -1. The default case below
                    // then picks z for proportional scaling anyway.
                    newSize.z = desiredSize;
                }
            }

            // Each axis is clamped to the minimum shape scale and to the shape or hero part
            // maximum, so no size reaches zero or grows without bound.
            newSize.x = Mathf.Clamp(newSize.x, minimumShapeScale, HeroEditor.Instance.inPartSubedit ? maximumHeroPartScale : maximumShapeScale);
            newSize.y = Mathf.Clamp(newSize.y, minimumShapeScale, HeroEditor.Instance.inPartSubedit ? maximumHeroPartScale : maximumShapeScale);
            newSize.z = Mathf.Clamp(newSize.z, minimumShapeScale, HeroEditor.Instance.inPartSubedit ? maximumHeroPartScale : maximumShapeScale);

            Vector3 ratio = Vector3.zero;

            if (meshImport)
            {
                // A mesh import measures its ratio against its collision mesh bounds rather than
                // the selection bounds.
                ratio = new Vector3(newSize.x / selectedShape.meshForCollision.bounds.size.x, newSize.y / selectedShape.meshForCollision.bounds.size.y, newSize.z / selectedShape.meshForCollision.bounds.size.z);
            }
            else
            {
                ratio = new Vector3(newSize.x / currentSelectionBounds.size.x, newSize.y / currentSelectionBounds.size.y, newSize.z / currentSelectionBounds.size.z);
            }
            
            if (GetOptionScaleProportional())
            {
                if (desiredSize != -1f)
                {
                    float assertedScale;
                    // A typed size makes the chosen axis's ratio uniform. For example, with a
                    // width of 4 typed as 6 on x, every axis scales by 1.5.
                    switch (unitiseIntended)
                    {
                        case 1:
                            assertedScale = ratio.y;
                            break;
                        case 0:
                            assertedScale = ratio.x;
                            break;
                        default:
                            assertedScale = ratio.z;
                            break;
                    }

                    ratio = Vector3.one * assertedScale;
                }
                else
                {
                    float scaleFactor;
                    // When dragging, whichever of x or y drift is larger decides the uniform
                    // ratio.
                    scaleFactor = (Mathf.Abs(driftWorld.x) > Mathf.Abs(driftWorld.y)) ? ratio.x : ratio.y;
                    ratio = Vector3.one * scaleFactor;
                }

                // Proportional scaling always grows from the centre, or from the data model
                // position for a mesh import.
                selectionActionPivot = meshImport ? selectedShape.dataModelShape.GetPosition(currentTime) : selectedShape.transform.localToWorldMatrix.MultiplyPoint(currentSelectionBounds.center);
            }
            else if (desiredSize == -1f)
            {
                // The unsnapped bounds accumulate the raw ratio. They then track the size the user
                // asked for, apart from any snapping applied to currentSelectionBounds.
                unSnappedSelectionBounds.size = Vector3.Scale(ratio, unSnappedSelectionBounds.size);
                // Both snapped and unsnapped sizes are compared with previousSelectionBounds as
                // ratios. For example, going from 2 to 2.05 gives 1.025.
                Vector3 differenceFromStart = new Vector3(currentSelectionBounds.size.x / previousSelectionBounds.size.x, currentSelectionBounds.size.y / previousSelectionBounds.size.y, currentSelectionBounds.size.z / previousSelectionBounds.size.z);
                Vector3 unsnappedDifferenceFromStart = new Vector3(unSnappedSelectionBounds.size.x / previousSelectionBounds.size.x, unSnappedSelectionBounds.size.y / previousSelectionBounds.size.y, unSnappedSelectionBounds.size.z / previousSelectionBounds.size.z);
                Vector3 snappedDeltaFromStart = differenceFromStart - Vector3.one;
                Vector3 unsnappedDeltaFromStart = unsnappedDifferenceFromStart - Vector3.one;
                // An axis whose snapped size is within 5% of the start is rechecked. If the
                // unsnapped size has moved more than 5%, that ratio is used. Otherwise the inverse
                // ratio returns the axis to its starting size. For example, with a start of 2, a
                // snapped 2.05 and an unsnapped 2.2, the ratio becomes 1.1. With an unsnapped
                // 2.06, the ratio becomes 1/1.025, which brings 2.05 back to 2.
                float delta = 0.05f;
                //If snap would see too far a shift from the user's intent, continue from their intent
                if (Mathf.Abs(snappedDeltaFromStart.x) < delta)
                    ratio.x = (Mathf.Abs(unsnappedDeltaFromStart.x) > delta) ? unsnappedDifferenceFromStart.x : 1 / differenceFromStart.x;
                if (Mathf.Abs(snappedDeltaFromStart.y) < delta)
                    ratio.y = (Mathf.Abs(unsnappedDeltaFromStart.y) > delta) ? unsnappedDifferenceFromStart.y : 1 / differenceFromStart.y;
                if (Mathf.Abs(snappedDeltaFromStart.z) < delta)
                    ratio.z = (Mathf.Abs(unsnappedDeltaFromStart.z) > delta) ? unsnappedDifferenceFromStart.z : 1 / differenceFromStart.z;
            }

            if (meshImport)
            {
                // A mesh import scales only its own shape, not the selection.
                selectedShape.Scale(selectionActionPivot, ratio, false, currentTime);
            }
            else
            {
                foreach (GameObject go in selectedShapes)
                {
                    ViewShape shape = go.GetComponent<ViewShape>();
                    // The tutorial cap overwrites ratio, so it holds for the remaining shapes and
                    // for the scale sound.
                    if (PopupTutorials.Instance.PopupTutorialActive && PopupTutorials.Instance.ActiveTutorialName == "Grow your hair" && GetOptionScaleProportional() && shape.dataModelShape.GetScale(currentTime).x > 37f)
                    {
                        ratio = Vector3.Min(Vector3.one, ratio);
                    }
                    shape.Scale(selectionActionPivot, ratio, false, currentTime);
                }
            }
            // Bounds are rebuilt so the next drag frame measures its ratios against the new size.
            CalculateBounds();

            selectedShape.RemoveWireframeObject();
            PlayScaleSounds(selectedShape, ratio);
        }

        #endregion
    }
}

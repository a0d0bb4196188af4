/*
 * Watches the editor each frame and moves the popup tutorial on once the player has done the
 * action chosen in `action`. OnEnable records baselines, such as the shape count, the block count
 * in the bounding box, the current colour swatch and the displayed hero part, and some steps also
 * start a countdown or an animation. Update then compares live editor state against those
 * baselines and calls NextPressed when the chosen condition holds. Some actions can also call
 * PreviousStep instead. IsLookingAtShape and DistanceToObject cast a sphere from the editor camera
 * to test what is in view.
 */
using UnityEngine;
using DarkTonic.MasterAudio;


namespace CyneRa.Legacy
{
    public class AdvanceTutorialOnAction : MonoBehaviour
    {
        public ActionType action;

        public enum ActionType
        {
            AddShape,
            DeleteAll,
            Undo,
            SelectShape,
            DragShapeIntoArea,
            DragAllShapesIntoArea,
            SetColour,
            ScaleShape,
            SelectHeroCategory,
            AddHeroItem,
            ChangeHeroItemColour,
            BlockerSelectAddBlock,
            BlockerSelectAddBox,
            BlockerSelectDeleteBlock,
            BlockerSelectDeleteBox,
            BlockerSelectPaintBlock,
            BlockerSelectPaintBox,
            BlockerSelectChangeColour,
            BlockerAddBlocks,
            BlockerDeleteBlocks,
            AddedBlockerShape,
            MovedBlockerShapeToPosition,
            ResizedBlockerShape,
            PinchZoom,
            DeleteShape,
            OpenShapeMenu,
            BlockerPaintBlocks,
            ChangeColour,
            WaitForNextButton,
            ScaleToHeight,
            StartCustomPart,
            CustomPartComplete,
            CustomPartTitle,
            SelectFreeResize,
            ClosePrecisionSize,
            LookAtShape,
            ZoomOut,
            ResetCamera,
            ZoomToShape,
            TagRabbit,
            Countdown,
            PlayAnimation
        }

        /// <summary>
        /// Extra step run after a successful completion check; SelectBlockerSlection clicks the
        /// camera selectable after NextPressed.
        /// </summary>
        public CompleteActionType completeAction;

        public enum CompleteActionType
        {
            None,
            SelectBlockerSlection
        }

        /// <summary>
        /// Baselines taken in OnEnable, so AddShape and the block add or delete steps count only
        /// changes made while this step is active.
        /// </summary>
        private int shapesAtStart;
        private int blocksAtStart;
        /// <summary>
        /// Reset to zero on each enable; BlockerPaintBlocks completes once it exceeds minimumValue.
        /// </summary>
        public int aggregate;
        /// <summary>
        /// Meaning depends on the action: the slot number for SelectHeroCategory, a camera distance
        /// limit for PinchZoom and ZoomOut, and the shape id for LookAtShape.
        /// </summary>
        public int value;
        /// <summary>
        /// Set once the add tool has been seen unselected, so BlockerSelectAddBlock only passes
        /// after the add tool is deselected and then selected again.
        /// </summary>
        private bool selectedOther = false;
        public Vector3 boundingBoxMin;
        public Vector3 boundingBoxMax;

        public Vector3 invincibleBoxMin;
        public Vector3 invincibleBoxMax;

        public string[] meshUIDs;

        /// <summary>
        /// Colour swatch and hero part captured on enable; ChangeColour and AddHeroItem compare
        /// against these to see a change.
        /// </summary>
        Transform _initialSelection;
        Color _initialColor;
        GameObject _initialItem;
        void OnEnable()
        {
            // If the hero item cannot be recoloured, the step is skipped at once and no baselines
            // are taken.
            if (action == ActionType.ChangeHeroItemColour)
            {
                if (!HeroEditor.Instance.CanChangeColour())
                {
                    PopupTutorials.Instance.NextPressed(false);
                    return;
                }
            }

            if (ShapeManager.Instance != null)
            {
                shapesAtStart = ShapeManager.Instance.shapeCanvas.ShapesInCanvas.Count;
            }

            if (Singleton<World>.Instance != null)
            {
                blocksAtStart = Singleton<World>.Instance.GetNumBlocksInBounds(boundingBoxMin, boundingBoxMax);
            }
            aggregate = 0;

            _initialSelection = ReferenceManagerStart.Instance.currentColor;
            if (_initialSelection != null)
            {
                _initialColor = _initialSelection.GetComponent<Renderer>().material.color;
            }
            if (action == ActionType.AddHeroItem)
            {
                // The slot enum value is offset by 100 to index displayedParts, so a selectedSlot
                // of 103 reads index 3.
                _initialItem = HeroEditor.Instance.displayedParts[((int)HeroEditor.Instance.selectedSlot) - 100];
            }
            if (action == ActionType.Countdown)
            {
                PopupTutorials.Instance.ShowCountdown();
            }
            else if (action == ActionType.PlayAnimation)
            {
                anim.Play(animName);
            }
        }

        /// <summary>
        /// Camera distance under which a seen rabbit counts as found.
        /// </summary>
        public float rayLength = 10f;

        /// <summary>
        /// Threshold whose unit depends on the action: a scale z, a block count margin, a brush
        /// size z, a world z height or a paint aggregate.
        /// </summary>
        public float minimumValue = 25;

        private bool _hintShown;
        /// <summary>
        /// Zero means no partial sighting is being timed; any other value is the time the rabbit
        /// was first seen too far away.
        /// </summary>
        private float _timeOfPartialMatch;
        public float sphereCastRadius;

        private void Update()
        {
            if (action == ActionType.SelectHeroCategory)
            {
                // Holds the hair tab at depth 41 while this step runs, but only outside a
                // challenge or in challenge 0; it is put back to 39 on completion.
                if(ChallengeManager.Instance.activeChallenge == null || ChallengeManager.Instance.activeChallenge.idx == 0)
                    HeroEditor.Instance.hairTabButton.GetComponent<UIPanel>().depth = 41;
            }            
            
            if (action == ActionType.TagRabbit)
            {
                if (!PopupTutorials.Instance.catchTheRabbitRunning)
                {
                    PopupTutorials.Instance.StartCatchTheRabbit();
                }

                var distance = DistanceToObject(PopupTutorials.Instance.rabbitGroupUid);
                // Near enough counts as a sighting, and the hint and timer are reset so a later
                // partial view starts timing again.
                if (distance < rayLength)
                {
                    PopupTutorials.Instance.SawRabbit();
                    PopupTutorials.Instance.HideZoomInHint();
                    _hintShown = false;
                    _timeOfPartialMatch = 0;
                }
                else if (distance < float.MaxValue)
                {
                    if (_timeOfPartialMatch == 0)
                    {
                        _timeOfPartialMatch = Time.time;
                    }
                    else
                    {
                        // The hint appears after more than 2 seconds of partial sightings, for
                        // example first seen at t=5 and shown on the first frame after t=7, and
                        // only once until reset.
                        if (!_hintShown && Time.time - _timeOfPartialMatch > 2.0f)
                        {
                            // At this point we are seeing some part of the rabbit but not quite enough to verify.
                            PopupTutorials.Instance.ShowZoomInHint();
                            _hintShown = true;
                        }
                    }
                }
                else
                {
                    PopupTutorials.Instance.HideZoomInHint();
                    _timeOfPartialMatch = 0;
                    _hintShown = false;
                }
            }

            // The action is compared first in each clause, so a clause only reads its editor state
            // for its own action. Because && binds tighter than ||, the colour picker test applies
            // only to the colour value branch of ChangeColour, not to a swatch change.
            // BlockerAddBlocks with 10 blocks at start and minimumValue 25 needs at least 36
            // blocks; BlockerDeleteBlocks with 40 needs fewer than 15. Undo completes while any
            // shape is on the canvas.
            if (action == ActionType.AddShape && ShapeManager.Instance.shapeCanvas.ShapesInCanvas.Count > shapesAtStart ||
                action == ActionType.DeleteAll && PopupTutorials.Instance.DeletedAllNonLockedShapes() ||
                action == ActionType.Undo && ShapeManager.Instance.shapeCanvas.ShapesInCanvas.Count != 0 ||
                action == ActionType.SelectShape && ShapeManager.Instance.selectedShapes.Count > 0 ||
                action == ActionType.SelectHeroCategory && (int)HeroEditor.Instance.selectedSlot == value ||
                action == ActionType.AddHeroItem && HeroEditor.Instance.displayedParts[(int)HeroEditor.Instance.selectedSlot - 100] != _initialItem ||
                action == ActionType.ChangeHeroItemColour && ShapeManager.Instance.shapeCanvas.undoStates.Count > 0
                && (ShapeManager.Instance.shapeCanvas.undoStates[ShapeManager.Instance.shapeCanvas.undoStates.Count - 1].actionType == DataModel.UndoRedoType.HeroFloatSlider
                    || ShapeManager.Instance.shapeCanvas.undoStates[ShapeManager.Instance.shapeCanvas.undoStates.Count - 1].actionType == DataModel.UndoRedoType.HeroEyeSelectChange
                    || ShapeManager.Instance.shapeCanvas.undoStates[ShapeManager.Instance.shapeCanvas.undoStates.Count - 1].actionType == DataModel.UndoRedoType.HeroColour) ||
                action == ActionType.ScaleShape && ShapeManager.Instance.selectedShapes.Count > 0 && ShapeManager.Instance.selectedShapes[0].GetComponent<ViewShape>().dataModelShape.GetScale(ShapeManager.Instance.CurrentTime).z > minimumValue ||
                action == ActionType.SetColour && ShapeManager.Instance.shapeCanvas.undoStates.Count > 0 && ShapeManager.Instance.shapeCanvas.undoStates[ShapeManager.Instance.shapeCanvas.undoStates.Count - 1].actionType == DataModel.UndoRedoType.ShapeColour ||
                action == ActionType.BlockerSelectAddBlock && ReferenceManagerStart.Instance.selectableAdd.isSelected == true && selectedOther ||
                action == ActionType.BlockerSelectAddBox && ReferenceManagerStart.Instance.selectableBoxAdd.isSelected == true ||
                action == ActionType.BlockerSelectDeleteBlock && ReferenceManagerStart.Instance.selectableSubtract.isSelected == true ||
                action == ActionType.BlockerSelectDeleteBox && ReferenceManagerStart.Instance.selectableBoxSubtract.isSelected == true ||
                action == ActionType.BlockerSelectPaintBlock && ReferenceManagerStart.Instance.selectablePaint.isSelected == true ||
                action == ActionType.BlockerSelectPaintBox && ReferenceManagerStart.Instance.selectableBoxPaint.isSelected == true ||
                action == ActionType.BlockerSelectChangeColour && ReferenceManagerStart.Instance.selectableFillPaint.isSelected == true ||
                action == ActionType.BlockerAddBlocks && Singleton<World>.Instance.GetNumBlocksInBounds(boundingBoxMin, boundingBoxMax) > (blocksAtStart + minimumValue) ||
                action == ActionType.PinchZoom && ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().distance < value ||
                action == ActionType.ZoomOut && ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().distance > value ||
                action == ActionType.DeleteShape && ShapeManager.Instance.shapeCanvas.undoStates.Count > 0 && ShapeManager.Instance.shapeCanvas.undoStates[ShapeManager.Instance.shapeCanvas.undoStates.Count - 1].actionType == DataModel.UndoRedoType.DeleteShape ||
                action == ActionType.BlockerDeleteBlocks && Singleton<World>.Instance.GetNumBlocksInBounds(boundingBoxMin, boundingBoxMax) < blocksAtStart - minimumValue ||
                action == ActionType.ResizedBlockerShape && VoxelPersistance.BrushSize.Z > minimumValue ||
                action == ActionType.OpenShapeMenu && ShapeManager.Instance.MenuOpen ||
                action == ActionType.BlockerPaintBlocks && aggregate > minimumValue ||
                action == ActionType.ChangeColour && (_initialSelection != ReferenceManagerStart.Instance.currentColor
                || ReferenceManagerStart.Instance.currentColor != null && _initialColor != ReferenceManagerStart.Instance.currentColor.GetComponent<Renderer>().material.color
                && !MEColourPicker.IsColourPickerActive) ||
                action == ActionType.StartCustomPart && HeroEditor.Instance.inPartSubedit ||
                action == ActionType.CustomPartComplete && !HeroEditor.Instance.meshTitlePanel.activeInHierarchy ||
                action == ActionType.CustomPartTitle && HeroEditor.Instance.meshTitlePanel.activeInHierarchy ||
                action == ActionType.SelectFreeResize && !ShapeManager.Instance.GetOptionScaleProportional() ||
                action == ActionType.ClosePrecisionSize && !PrecisionToolUIManager.Instance.precisionSideUIDict[PrecisionUIType.Dimension].anchorRoot.activeSelf ||
                action == ActionType.LookAtShape && IsLookingAtShape(this.value))
            {
                if (action == ActionType.SelectHeroCategory)
                {
                    if (ChallengeManager.Instance.activeChallenge == null || ChallengeManager.Instance.activeChallenge.idx == 0)
                        HeroEditor.Instance.hairTabButton.GetComponent<UIPanel>().depth = 39;
                }

                if (playSound)
                {
                    MasterAudio.PlaySoundAndForget("ButtonConfirmUp");
                }

                // Nothing here disables this component, so the check runs again next frame if it
                // still holds.
                PopupTutorials.Instance.NextPressed(false);
                if (completeAction == CompleteActionType.SelectBlockerSlection)
                {
                    ReferenceManagerStart.Instance.selectableCamera.OnClick();
                }
            }

            // Proportional scaling sends the tutorial back a step; otherwise the step passes once
            // the first selected shape's low point sits below minimumValue in world z.
            if (action == ActionType.ScaleToHeight && ShapeManager.Instance.selectedShapes.Count > 0)
            {
                if (ShapeManager.Instance.GetOptionScaleProportional())
                {
                    PopupTutorials.Instance.PreviousStep();
                }
                else
                {
                    var bounds = ShapeManager.Instance.selectedShapes[0].GetComponent<ViewShape>().meshForDisplay.bounds;
                    // center minus extents is the minimum corner of the local mesh bounds, which
                    // is then moved into world space.
                    var bottomCenter = bounds.center - bounds.extents;
                    var bottomCenterWorld = ShapeManager.Instance.selectedShapes[0].transform.localToWorldMatrix.MultiplyPoint(bottomCenter);
                    if (bottomCenterWorld.z < minimumValue)
                    {
                        PopupTutorials.Instance.NextPressed(false);
                    }
                }
            }
            // Runs after the completion check, so a deselect counts from the next frame on, which
            // forces deselect and reselect to happen in different frames.
            if (action == ActionType.BlockerSelectAddBlock && !ReferenceManagerStart.Instance.selectableAdd.isSelected)
            {
                selectedOther = true;
            }

            if (action == ActionType.AddedBlockerShape)
            {
                foreach (string meshUID in meshUIDs)
                {
                    // NextPressed is called at most once per frame, for the first matching UID.
                    if (Singleton<World>.Instance.meshesUsed.Contains(meshUID))
                    {
                        PopupTutorials.Instance.NextPressed(false);
                        break;
                    }
                }
            }

            if (action == ActionType.MovedBlockerShapeToPosition && VoxelPersistance.BrushTransformObject != null)
            {
                // Box centre and half size come from boundingBox, not invincibleBox; with min
                // (0,0,0) and max (4,2,6) they are (2,1,3) and (2,1,3).
                var invincibleBoxCenter = (boundingBoxMin + boundingBoxMax) * 0.5f;
                var extents = (boundingBoxMax - boundingBoxMin) * 0.5f;

                var diff = (VoxelPersistance.BrushTransformObject.transform.position - invincibleBoxCenter);

                // Strict test, so a brush exactly on a face of the box does not count.
                if (Mathf.Abs(diff.x) < extents.x && Mathf.Abs(diff.y) < extents.y && Mathf.Abs(diff.z) < extents.z)
                {
                    PopupTutorials.Instance.NextPressed(false);
                }
            }

            if (action == ActionType.DragShapeIntoArea || action == ActionType.DragAllShapesIntoArea)
            {
                // check that each object is in canvas
                // check each object is inside of box
                foreach (var shape in ShapeManager.Instance.shapeCanvas.ShapesInCanvas)
                {
                    var viewShape = shape.GetComponent<ViewShape>();
                    if (viewShape.dataModelShape.modelBase.meshUID == "1622e753-ca22-4f23-996f-de8cdd81f90a")
                        continue;  // don't try to drag a voxel
                    if (!viewShape.dataModelShape.modelBase.isGroupKing)
                        continue;  // don't try to drag a child of a group
                    // For DragAllShapesIntoArea, any qualifying shape outside this object's
                    // BoxCollider ends Update for this frame, so the step waits.
                    if (action == ActionType.DragAllShapesIntoArea)
                        if (!GetComponent<BoxCollider>().bounds.Contains(shape.transform.position))
                            return;
                    if (action == ActionType.DragShapeIntoArea)
                    {
                        // This fires at most once per frame, for the first shape inside the box.
                        if (GetComponent<BoxCollider>().bounds.Contains(shape.transform.position))
                        {
                            PopupTutorials.Instance.NextPressed(false);
                            break;
                        }
                    }
                }
                // Reached only if no shape was outside the box, including when no shape qualifies
                // at all.
                if (action == ActionType.DragAllShapesIntoArea)
                {
                    PopupTutorials.Instance.NextPressed(false);
                }
            }
        }

        /// <summary>
        /// Spawned at the shape's bounds centre each time IsLookingAtShape returns true.
        /// </summary>
        public GameObject onSeeObject;
        public bool playSound;

        /// <summary>
        /// Returns true when the shape with this id is within 20 degrees of the camera's forward
        /// and a sphere cast toward it first hits that shape or a shape with the same non-empty
        /// group id. During the "Fancy shapes" challenge it also adds an outline highlight while
        /// the shape is unseen and removes it when seen.
        /// </summary>
        private bool IsLookingAtShape(int shapeId)
        {
            var shape = ShapeManager.Instance.GetShapeById(shapeId);
            if (shape == null)
            {
                return false;
            }

            var viewShape = shape.GetComponent<ViewShape>();

            bool isFancyShapesChallenge = ChallengeManager.Instance.activeChallenge != null && ChallengeManager.Instance.activeChallenge.title == "Fancy shapes";
            if (isFancyShapesChallenge && viewShape.highlight == null)
            {
                viewShape.HighlightShape(ReplayManager.Instance.outlineOnlyMat, true);
            }

            var heading = shape.transform.position - ReferenceManagerSplash.Instance.editorShapesCamera.transform.position;


            // Cheap angle test first, so shapes outside a 20 degree cone never trigger a physics
            // cast.
            if (Vector3.Angle(heading, ReferenceManagerSplash.Instance.editorShapesCamera.transform.forward) > 20)
            {
                return false;
            }


            var ray = new Ray(ReferenceManagerSplash.Instance.editorShapesCamera.transform.position, heading);

            Debug.DrawRay(ray.origin, ray.direction * 100, Color.red);

            // only the outermost level gets a collider, but we need to detect inner ones!
            if (Physics.SphereCast(ray, sphereCastRadius, out RaycastHit hit))
            {
                var hitShape = hit.collider.gameObject.GetComponent<ViewShape>();
                // A hit on another member of the same group counts. Requiring a non-empty groupUID
                // stops two ungrouped shapes from matching through empty ids.
                if (hit.collider.gameObject == shape
                    || hitShape != null && viewShape != null && hitShape.dataModelShape.modelBase.groupUID != "" && hitShape.dataModelShape.modelBase.groupUID == viewShape.dataModelShape.modelBase.groupUID)
                {
                    var fwd = ShapeManager.Instance.GetViewShapeByID(shapeId);
                    var center = fwd.GetBound().center;
                    Instantiate(onSeeObject, center, ShapeManager.Instance.GetShapeById(shapeId).transform.rotation);
                    if (isFancyShapesChallenge)
                    {
                        viewShape.RemoveHighlight();
                    }
                    return true;
                }
            }

            return false;
        }


        // Returns hit distance if object is visible, and float.MaxValue if not
        private float DistanceToObject(string groupUid)
        {
            // Casts along the camera's forward axis, so the group must be near the view centre and
            // not just on screen.
            var ray = new Ray(ReferenceManagerSplash.Instance.editorShapesCamera.transform.position, ReferenceManagerSplash.Instance.editorShapesCamera.transform.forward);
            Debug.DrawRay(ray.origin, ray.direction * 100, Color.red);

            // only the outermost level gets a collider, but we need to detect inner ones!
            if (Physics.SphereCast(ray, sphereCastRadius, out RaycastHit hit))
            {
                var hitShape = hit.collider.gameObject.GetComponent<ViewShape>();
                if (hitShape != null && hitShape.dataModelShape.modelBase.groupUID == groupUid)
                {
                    // Distance is measured to the hit collider's transform position, not to the
                    // hit point, and this is what is compared with rayLength.
                    var delta = hit.collider.transform.position - ReferenceManagerSplash.Instance.editorShapesCamera.transform.position;
                    return delta.magnitude;
                }
            }

            return float.MaxValue;
        }



        public Animator anim;
        public string animName;
    }
}

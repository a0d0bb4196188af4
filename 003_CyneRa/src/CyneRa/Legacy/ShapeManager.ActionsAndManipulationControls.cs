/*
 * Manages the lifecycle of a shape-manipulation action in the editor and decides what the pointer
 * is over. ActionBegun snapshots the selection's bounds, rotation, position and scale when an
 * action starts, then notifies the shapes. ActionComplete closes the action: it resets the action
 * and rotation-tick state, records the change for saving, replay and tutorials, then re-shows
 * renderers and re-evaluates CSG shapes. IsMouseOverCanvas resolves the pointer through an ordered
 * chain of raycasts, and the other picking helpers test selection bounds and hovered or locked
 * shapes. HideManipulationIcons saves each icon's active state so that RecoverShapeUIs can restore
 * it.
 */
using System;
using System.Linq;
using DarkTonic.MasterAudio;
using CyneRa.Extensions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;

namespace CyneRa.Legacy
{
    public partial class ShapeManager : MonoBehaviour
    {
        /// <summary>
        /// Plays a tick sound when the rotation crosses a 5-degree step, and a louder, different
        /// tick when it crosses a 22.5-degree step or moves onto or off zero. _lastTickValue1 holds
        /// the rotation at the last tick, so a tick fires once per boundary crossed, not once per
        /// frame.
        /// </summary>
        private void PlayRotateSounds(float angle)
        {
            var angleSpeed = Mathf.Abs(angle);
            angleSpeed = 0.1f * angleSpeed;
            // The int cast applies to _lastTickValue1 before the division, and integer division
            // truncates toward zero. So 3 and 6 fall in buckets 0 and 1 and tick, while -4 and 4
            // both fall in bucket 0 and do not.
            var tick = (int)_lastTickValue1 / 5 != (int)CachedRotationDelta / 5;
            // The two extra clauses compare against 0.01 so that leaving zero or returning to it
            // also gives a big tick. For example, 0 to 0.5 does not change the 22.5 bucket, but it
            // does cross 0.01.
            var tickBig = (int)(_lastTickValue1 / 22.5f) != (int)(CachedRotationDelta / 22.5f) || (_lastTickValue1 < 0.01f && CachedRotationDelta > 0.01f) || (_lastTickValue1 > 0.01f && CachedRotationDelta < 0.01f);
            if (tick || tickBig)
            {
                var volume = 0.4f + (tickBig ? 0.6f : 0.0f);
                // The pitch rises as the rotation nears a whole turn. A delta of 180 gives
                // |180-180| = 0, which maps to pitch 1.0. A delta of 0 or 360 gives |0-180| = 180,
                // which maps to pitch 1.8.
                var pitch = 1.0f + 0.8f * Mathf.InverseLerp(0.0f, 180.0f, Mathf.Abs(Mathf.Abs(CachedRotationDelta % 360f) - 180.0f));
                if (tickBig)
                {
                    MasterAudio.PlaySoundAndForget("EditorTickRotateBig", volume, pitch);
                }
                else
                {
                    MasterAudio.PlaySoundAndForget("EditorTickRotate", volume, pitch);
                }

                // Recording the current delta as the new reference stops the same boundary from
                // ticking again on the next frame.
                _timeOfLastTick = Time.time;
                _lastTickValue1 = CachedRotationDelta;
            }
        }

        /// <summary>
        /// Called at the start of each manipulation step. The snapshot of the selection's state is
        /// taken only while anyActionMade is false, so repeated calls during one action keep the
        /// state from the start of the action. ActionComplete clears the flag again.
        /// </summary>
        public void ActionBegun(bool isDeleteShape = false)
        {
            if (_importDesignDisplay)
            {
                return;
            }
            // A selection with no extent on any axis cannot be manipulated. Such a shape is
            // deleted and the action is closed at once, unless this call is itself part of a
            // delete or unselected objects are being moved.
            if (!isDeleteShape && unselectedObjectsMoving.Count == 0)
            {
                if (currentSelectionBounds.size.x < Mathf.Epsilon
                    || currentSelectionBounds.size.y < Mathf.Epsilon
                    || currentSelectionBounds.size.z < Mathf.Epsilon)
                {
                    DeleteShape(true, true, true);
                    ActionComplete(false);
                    return;
                }
            }
            if (!anyActionMade)
            {
                // New Bounds are built here so that later changes to currentSelectionBounds do not
                // alter the saved starting box.
                previousSelectionBounds = new Bounds(currentSelectionBounds.center, currentSelectionBounds.size);
                unSnappedSelectionBounds = new Bounds(currentSelectionBounds.center, currentSelectionBounds.size);

                previousSelectionRotation = currentSelectionWorldRotation;

                // Position and scale are taken from the group king, so a multi-shape selection is
                // measured from that one object.
                var kingObject = GetGroupKing();
                if (kingObject != null)
                {
                    previousLocalPosition = kingObject.transform.localPosition;
                    previousWorldPosition = kingObject.transform.position;
                    var viewShape = kingObject.GetComponent<ViewShape>();
                    if (viewShape != null)
                    {
                        previousScale = viewShape.dataModelShape.GetScale(currentTime);
                    }
                }
            }

            anyActionMade = true;
            foreach (var kvp in Instance.shapeCanvas.ShapesDict)
            {
                var viewShape = kvp.Value.GetComponent<ViewShape>();
                // Each shape gets ActionBegun. Shapes carrying a CSG modifier are also evaluated
                // right away at currentTime, so their result reflects the state at the start of
                // the action.
                viewShape.ActionBegun();
                if (viewShape.dataModelShape.GetCSGType() != DataModel.ModifierType.None)
                {
                    viewShape.EvaluateShape(currentTime, false);
                }
            }
        }

        /// <summary>
        /// Ends the current action and returns true only when the canvas is a Shapes design or a
        /// shaper editor and the post-action refresh ran. It returns false when shapeCanvas is null
        /// or the design is of another type. fromLoad stops a replay action from being recorded.
        /// </summary>
        public bool ActionComplete(bool fromLoad = false)
        {
            // The action type is read before currentShapeAction is reset, because the switches
            // below depend on the action that just ended.
            var prevAction = currentShapeAction;
            var selectedItem = (selectedShapes.Count > 0) ? selectedShapes[0] : (unselectedObjectsMoving.Count > 0 ? unselectedObjectsMoving[0] : null);
            currentShapeAction = ShapeActionType.None;
            // Clearing the tick references makes the next rotation's first tick measure from zero.
            _lastTickValue1 = 0.0f;
            _lastTickValue2 = 0.0f;
            if (shapeCanvas == null)
            {
                return false;
            }
            // Objects that were marked selected only so they could move along with the selection
            // are unmarked and released here.
            foreach (var unselectedObject in unselectedObjectsMoving)
            {
                if (unselectedObject != null)
                {
                    unselectedObject.GetComponent<ViewShape>().Selected = false;
                }
            }
            unselectedObjectsMoving.Clear();
            switch (prevAction)
            {
                case ShapeActionType.Rotate3Dx:

                case ShapeActionType.Rotate3Dy:
                case ShapeActionType.Rotate3Dz:
                case ShapeActionType.Rotate3Dfree:
                // The when guard means a plain Rotate re-enables all rotation axes only while the
                // rotation handles are on; the 3D rotate variants always do.
                case ShapeActionType.Rotate when IsRotationHandlesOn:
                    if (DesignInfo.IsShaperEditor(shapeCanvas.designType))
                    {
                        CachedRotationHandler.SetAllAxis(true);
                    }
                    break;
            }
            // Only an action that actually ran updates the save timestamp. Camera orbit, pan and
            // zoom do not count toward the action total, because they do not change the design.
            if (prevAction != ShapeActionType.None && anyActionMade)
            {
                shapeCanvas.editCanvasSaveInfo.lastChange = DateTime.Now.Ticks;
                if (prevAction != ShapeActionType.CameraOrbit && prevAction != ShapeActionType.CameraPan && prevAction != ShapeActionType.CameraZoom)
                {
                    DesignManager.Instance.actions++;
                }
            }
            // During a match replay, each finished action is recorded, with deletes under their
            // own undo type. None records nothing.
            if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.matchReplay && !fromLoad)
            {
                switch (prevAction)
                {
                    case ShapeActionType.None:
                        break;

                    case ShapeActionType.Delete:
                        ReplayManager.Instance.ActionMade(true, DataModel.UndoRedoType.delete);
                        break;

                    default:
                        ReplayManager.Instance.ActionMade(true, DataModel.UndoRedoType.normal);
                        break;
                }
            }

            if (PopupTutorials.Instance.ActiveTutorial != null)
            {
                PopupTutorials.Instance.ActionMade();
            }
            // Resetting this lets the next ActionBegun take a fresh snapshot of the selection.
            anyActionMade = false;
            DesignManager.Instance.UpdateDynamicTabButtonShields();
            if (shapeCanvas.designType == EnuDesignType.Shapes || DesignInfo.IsShaperEditor(shapeCanvas.designType))
            {
                var designIsEmpty = DesignManager.Instance.DesignIsEmpty(shapeCanvas.editCanvasSaveInfo);
                if (ShapePanelManager.Instance != null)
                {
                    // The clear and finish buttons are shielded while the design is empty. Finish
                    // is also shielded while learn mode is in progress.
                    ShapePanelManager.Instance.clearButtonShield.SetActive(designIsEmpty);
                    ShapePanelManager.Instance.finishButtonShield.SetActive(designIsEmpty || ReplayManager.Instance.LearnModeInProgress());
                }

                // First pass: clears mergedByCSG and re-enables the renderer of each shape not
                // consumed by a boolean merge. Annotation shapes are re-enabled only while notes
                // are visible. Doing this in its own loop means every shape is reset before the
                // first evaluation in the second pass runs.
                foreach (var kvp in Instance.shapeCanvas.ShapesDict)
                {
                    var shape = kvp.Value;
                    if (shape == null)
                    {
                        continue;
                    }

                    var viewShape = shape.GetComponent<ViewShape>();
                    if (viewShape.dataModelShape.modelBase.wasMergedByBoolean)
                    {
                        continue;
                    }
                    viewShape.mergedByCSG = DataModel.ModifierType.None;
                    if (!designDisplaySelected)
                    {
                        if (AnnotationsManager.Instance.notesVisible || !viewShape.dataModelShape.modelBase.isAnnotation)
                        {
                            viewShape.GetComponent<Renderer>().enabled = true;
                        }
                    }
                }

                // Second pass: marks each shape with a CSG modifier for evaluation, then evaluates
                // any shape whose evaluation is pending, showing the loading indicator first.
                foreach (var kvp in Instance.shapeCanvas.ShapesDict)
                {
                    var shape = kvp.Value;
                    if (shape == null)
                    {
                        continue;
                    }

                    var viewShape = shape.GetComponent<ViewShape>();
                    if (viewShape.dataModelShape.modelBase.wasMergedByBoolean)
                    {
                        continue;
                    }

                    if (viewShape.dataModelShape.GetCSGType() != DataModel.ModifierType.None)
                    {
                        if (!viewShape.dataModelShape.modelBase.wasMergedByBoolean)
                        {
                            viewShape.evaluationPending = true;
                        }
                    }
                    var isImportedSTLForProduct = SocialManager.Instance.isImageMaker && SocialManager.Instance.productCreatorType == EnuProductType.STLFile;
                    if (viewShape.evaluationPending)
                    {
                        ShowLoadingIndicator(false);
                        viewShape.EvaluateShape(currentTime, false);
                    }
                }

                // EvaluateMode runs after all shapes have been evaluated, so the manipulation mode
                // is chosen from the refreshed shapes.
                EvaluateMode();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true when a world-space point lies inside the selection. Roving controls and
        /// multi-shape selections test currentSelectionBounds in the group king's local space. A
        /// single shape tests its padded collision-mesh bounds in its own local space. An empty
        /// selection, a missing king or a missing mesh gives false.
        /// </summary>
        public bool IsMouseInSelectedBound(Vector3 mousePos)
        {
            // A mode of None is resolved first, so that the branch below uses a concrete mode.
            if (mode == EnuManipulationMode.None)
            {
                EvaluateMode();
            }
            if (mode == EnuManipulationMode.RovingControls)
            {
                var king = GetGroupKing();
                if (king != null)
                {
                    var localMousePos = king.transform.worldToLocalMatrix.MultiplyPoint(mousePos);
                    if (currentSelectionBounds.Contains(localMousePos))
                    {
                        return true;
                    }
                }
            }
            else if (selectedShapes.Count > 0)
            {
                if (selectedShapes.Count == 1)
                {
                    var nextSelectedShape = selectedShapes[0];
                    if (nextSelectedShape == null)
                    {
                        return false;
                    }
                    var viewShape = nextSelectedShape.GetComponent<ViewShape>();
                    if (viewShape == null || viewShape.meshForCollision == null)
                    {
                        return false;
                    }
                    var meshBounds = viewShape.meshForCollision.bounds;
                    // Size grows by twice the padding on each axis, which widens each side by
                    // paddingMaker3D. For example, with padding 0.5, a mesh 2 units wide is
                    // hit-tested as 3 wide, 0.5 on each side.
                    var padding = Vector3.one * paddingMaker3D * 2.0f;
                    var newMeshBounds = new Bounds(meshBounds.center, meshBounds.size + padding);

                    var localMousePos = nextSelectedShape.transform.worldToLocalMatrix.MultiplyPoint(mousePos);
                    if (newMeshBounds.Contains(new Vector3(localMousePos.x, localMousePos.y, localMousePos.z)))
                    {
                        return true;
                    }
                }
                else
                {
                    var king = GetGroupKing();
                    if (king == null)
                    {
                        return false;
                    }
                    var localMousePos = king.transform.worldToLocalMatrix.MultiplyPoint(mousePos);
                    if (currentSelectionBounds.Contains(localMousePos))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Walks an ordered list of raycasts and returns at the first one that decides. A true
        /// result means the pointer is over something the editor handles, and hitTransform and
        /// mousePositionOnCanvas come from that hit. A hit on ordinary UI layers returns false. If
        /// nothing decides, the method still returns true with a camera-derived point.
        /// </summary>
        public bool IsMouseOverCanvas(Vector2 currentMousePixels, out Transform hitTransform, out Vector3 mousePositionOnCanvas, bool allowIfInputSelected = false)
        {
            // && binds tighter than ||. By default, a focused UGUI input field blocks the pointer.
            // With allowIfInputSelected, only a pointer over an EventSystem object blocks it.
            if (!allowIfInputSelected && HelperExtension.IsUGUIInputSelected() || allowIfInputSelected && EventSystem.current.IsPointerOverGameObject())
            {
                hitTransform = null;
                mousePositionOnCanvas = Vector3.zero;
                return false;
            }


            int layerMask;
            RaycastHit raycastHit;

            // Stinger, importer, camera-cube, reward and explorer overlays are checked before the
            // general UI mask below. Their hits therefore win even when they lie on layers that
            // mask would reject.
            if (LevelUpStinger.Instance.IsVisible)
            {
                layerMask = 1 << LayerMask.NameToLayer("Stingers");
                if (Physics.Raycast(ReferenceManagerSplash.Instance.popupsCamera.ScreenPointToRay(currentMousePixels), out raycastHit, Mathf.Infinity, layerMask))
                {
                    hitTransform = raycastHit.collider.transform;
                    mousePositionOnCanvas = raycastHit.point;
                    return true;
                }
            }
            // While the mesh importer or shape capture panel is open, manipulation handles are
            // tried before the imported mesh itself. A background object under the popups camera
            // is then accepted only if its collider name marks it as the model background.
            if ((MeshImporter.Instance != null && MeshImporter.Instance.panel.activeInHierarchy) || (ShapeCapture.Instance != null && ShapeCapture.Instance.rootPanel.activeInHierarchy))
            {
                var camera = MeshImporter.Instance.panel.activeInHierarchy ? MeshImporter.Instance.modelCamera : ShapeCapture.Instance.CurrentCamera;
                layerMask = 1 << LayerMask.NameToLayer("ImportedMeshManipulation");
                if (Physics.Raycast(camera.ScreenPointToRay(currentMousePixels), out raycastHit, Mathf.Infinity, layerMask))
                {
                    hitTransform = raycastHit.collider.transform;
                    mousePositionOnCanvas = raycastHit.point;
                    return true;
                }
                layerMask = (1 << LayerMask.NameToLayer("ImportedMesh") | 1 << LayerMask.NameToLayer("TransparentFX"));
                if (Physics.Raycast(camera.ScreenPointToRay(currentMousePixels), out raycastHit, Mathf.Infinity, layerMask))
                {
                    hitTransform = raycastHit.collider.transform;
                    mousePositionOnCanvas = raycastHit.point;
                    return true;
                }
                
                camera = ReferenceManagerSplash.Instance.popupsCamera;
                if (Physics.Raycast(camera.ScreenPointToRay(currentMousePixels), out raycastHit, Mathf.Infinity, layerMask))
                {
                    if (raycastHit.collider.name.Contains("model_background"))
                    {
                        hitTransform = raycastHit.collider.transform;
                        mousePositionOnCanvas = raycastHit.point;
                        return true;
                    }
                }
            }
            layerMask = 1 << LayerMask.NameToLayer("Popups");
            if (Physics.Raycast(ReferenceManagerSplash.Instance.popupsCamera.ScreenPointToRay(currentMousePixels), out raycastHit, Mathf.Infinity, layerMask))
            {
                if (raycastHit.collider.name.Contains("cameracube"))
                {
                    hitTransform = raycastHit.collider.transform;
                    mousePositionOnCanvas = raycastHit.point;
                    return true;
                }
            }

            if (CompleteStepsHandler.Instance.standardRewardPanel.activeInHierarchy)
            {
                layerMask = 1 << LayerMask.NameToLayer("DropDown");
                if (Physics.Raycast(ReferenceManagerSplash.Instance.popupsCamera.ScreenPointToRay(currentMousePixels), out raycastHit, Mathf.Infinity, layerMask))
                {
                    hitTransform = raycastHit.collider.transform;
                    mousePositionOnCanvas = raycastHit.point;
                    return true;
                }
            }

            if (ShapeExplorer.Instance.rootObject.activeInHierarchy)
            {
                layerMask = 1 << LayerMask.NameToLayer("ShapeExplorer") | 1 << LayerMask.NameToLayer("ColorScrollLayer");
                if (Physics.Raycast(ReferenceManagerSplash.Instance.popupsCamera.ScreenPointToRay(currentMousePixels), out raycastHit, Mathf.Infinity, layerMask))
                {
                    hitTransform = raycastHit.collider.transform;
                    mousePositionOnCanvas = raycastHit.point;
                    return true;
                }
            }

            // These UI and popup layers count as off-canvas. A hit here returns false, so that
            // pointer input on them is not passed to the shapes.
            layerMask = (1 << LayerMask.NameToLayer("UILayer") | 1 << LayerMask.NameToLayer("UIBars")
                | 1 << LayerMask.NameToLayer("PopupLoadDrawerItems") | 1 << LayerMask.NameToLayer("MoviePlayer")
                | 1 << LayerMask.NameToLayer("Popups"));
            if (Physics.Raycast(ReferenceManagerStart.Instance.otherUICamera.ScreenPointToRay(currentMousePixels), out raycastHit, Mathf.Infinity, layerMask))
            {
                hitTransform = null;
                mousePositionOnCanvas = Vector3.zero;
                return false;
            }

            // Manipulation handles are cast with the skateboard 3D camera when that camera exists
            // and is enabled, and with the editor shapes camera otherwise. The same camera is used
            // for the shape raycasts below.
            var manipulationCamera = EventManager.skateboard3DCamera && EventManager.skateboard3DCamera.enabled ? EventManager.skateboard3DCamera : ReferenceManagerSplash.Instance.editorShapesCamera;
            layerMask = 1 << LayerMask.NameToLayer("ManipulationControls");
            
            if (Physics.Raycast(manipulationCamera.ScreenPointToRay(currentMousePixels), out raycastHit, Mathf.Infinity, layerMask))
            {
                hitTransform = raycastHit.collider.transform;
                mousePositionOnCanvas = raycastHit.point;
                return true;
            }

            // Without a loaded canvas there are no shapes to hit, so nothing past this point
            // applies.
            if (shapeCanvas == null || shapeCanvas.editCanvasSaveInfo == null)
            {
                hitTransform = null;
                mousePositionOnCanvas = Vector3.zero;
                return false;
            }

            if (IsRotationHandlesOn)
            {
                layerMask = 1 << LayerMask.NameToLayer("SaveOptionLayer");
                if (Physics.Raycast(manipulationCamera.ScreenPointToRay(currentMousePixels), out raycastHit, Mathf.Infinity, layerMask))
                {
                    hitTransform = raycastHit.collider.transform;
                    mousePositionOnCanvas = raycastHit.point;
                    return true;
                }
            }
            // Voxel designs also accept the SelectFileLayer.
            if (shapeCanvas.designType == EnuDesignType.Voxel)
            {
                layerMask = 1 << LayerMask.NameToLayer("Shapes") | 1 << LayerMask.NameToLayer("SelectFileLayer") | 1 << LayerMask.NameToLayer("ColorScrollLayer");
            }
            else
            {
                layerMask = 1 << LayerMask.NameToLayer("Shapes") | 1 << LayerMask.NameToLayer("ColorScrollLayer");
            }
            // A shape hit is ignored while the mesh importer panel is active. When it is accepted,
            // the RaycastHit is kept in _cachedShapeRaycastHit for code that needs the full hit.
            if (Physics.Raycast(manipulationCamera.ScreenPointToRay(currentMousePixels), out raycastHit, Mathf.Infinity, layerMask) && !MeshImporter.Instance.panel.activeInHierarchy)
            {
                hitTransform = raycastHit.collider.transform;
                mousePositionOnCanvas = raycastHit.point;

                _cachedShapeRaycastHit = raycastHit;
                return true;
            }

            // Fallback when nothing above decided. The pixel position becomes a Vector3 with z of
            // zero, so ScreenToWorldPoint returns a point at zero distance from the camera.
            // hitTransform is still taken from the shape mask when that raycast hits, which
            // includes a shape rejected above because the importer panel was active.
            manipulationCamera = (MeshImporter.Instance.panel.activeSelf) ? MeshImporter.Instance.modelCamera : ReferenceManagerSplash.Instance.editorShapesCamera;
            mousePositionOnCanvas = manipulationCamera.ScreenToWorldPoint(currentMousePixels);
            if (Physics.Raycast(manipulationCamera.ScreenPointToRay(currentMousePixels), out raycastHit, Mathf.Infinity, layerMask))
            {
                hitTransform = raycastHit.collider.transform;
            }
            else
            {
                hitTransform = null;
            }

            return true;
        }

        /// <summary>
        /// A hovered shape counts as locked when the active tutorial is still locked and lists the
        /// shape's ID, or when the shape's data model reports itself locked. No shape under the
        /// pointer gives false.
        /// </summary>
        public bool IsHoveredShapeInLockedShapes(Vector3 mousePos)
        {
            // The Vector3 argument converts implicitly to the Vector2 parameter, so its z is
            // dropped.
            var hoveredShape = FindMouseHoveredShape(mousePos);
            var viewShape = hoveredShape != null ? hoveredShape.GetComponent<ViewShape>() : null;
            if (viewShape  != null && PopupTutorials.Instance.ActiveTutorial != null && !PopupTutorials.Instance.ActiveTutorial.unlocked && PopupTutorials.Instance.ActiveTutorial.lockShapeIds.Contains(viewShape.dataModelShape.modelBase.shapeID))
            {
                return true;
            }

            if (viewShape != null && viewShape.dataModelShape.IsLocked())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the GameObject tagged Layer under the screen point on the Shapes layer, or null.
        /// </summary>
        public GameObject FindMouseHoveredShape(Vector2 mousePos)
        {
            var layerMask = 1 << LayerMask.NameToLayer("Shapes");
            var ray = ReferenceManagerSplash.Instance.editorShapesCamera.ScreenPointToRay(mousePos);
            if (Physics.Raycast(ray, out var hit, Mathf.Infinity, layerMask))
            {
                const string backGroundTag = "BackGround";
                // A hit on a BackGround surface is skipped once. The ray restarts just past the
                // hit point, surfaceThicknessThreshold along its direction, so a shape behind that
                // surface can still be found. A second background behind the first is not skipped.
                if (hit.collider && hit.collider.tag == backGroundTag)
                {
                    ray.origin = hit.point + surfaceThicknessThreshold * ray.direction;
                    Physics.Raycast(ray, out hit, Mathf.Infinity, layerMask);
                }

                const string layerMeshTag = "Layer";
                // A missed re-cast leaves hit with no collider, so this check also covers that
                // case and returns null.
                if (hit.collider && hit.collider.tag == layerMeshTag)
                {
                    return hit.collider.gameObject;
                }
            }

            return null;
        }

        /// <summary>
        /// Hides the handles and icons and clears the guide polylines. With respectGrouping set,
        /// the position, circle, sector, previous-position and start lines are kept, while the end
        /// lines and all icons are still cleared.
        /// </summary>
        public void HideManipulationControls(bool respectGrouping = false)
        {
            var drawLine = gameObject.GetComponent<DrawLine>();
            if (drawLine != null)
            {
                drawLine.SetPolyline(null);
            }

            if (cachedShapeUIs[ShapeUIType.MenuIcon] != null)
            {
                cachedShapeUIs[ShapeUIType.MenuIcon].SetActive(false);
            }
            // When a menu parent exists, hiding it is enough and the delete icon is left alone.
            // The delete icon is hidden directly only when there is no menu parent.
            if (_menuItemParent != null)
            {
                _menuItemParent.SetActive(false);
            }
            else if (cachedShapeUIs[ShapeUIType.DeleteIcon] != null)
            {
                cachedShapeUIs[ShapeUIType.DeleteIcon].SetActive(false);
            }

            if (cachedShapeUIs[ShapeUIType.RotateIcon] != null)
            {
                cachedShapeUIs[ShapeUIType.RotateIcon].SetActive(false);
            }

            if (cachedShapeUIs[ShapeUIType.ShearIcon] != null)
            {
                cachedShapeUIs[ShapeUIType.ShearIcon].SetActive(false);
            }

            if (cachedShapeUIs[ShapeUIType.MoveIcon] != null)
            {
                cachedShapeUIs[ShapeUIType.MoveIcon].SetActive(false);
                // The move and scale icons each have a matching in-scene dimensions UI, which is
                // hidden along with them.
                DimensionsManager.Instance.SetSceneUI(false, InSceneUIType.Move);
            }

            if (cachedShapeUIs[ShapeUIType.MoveLeftIcon] != null)
            {
                cachedShapeUIs[ShapeUIType.MoveLeftIcon].SetActive(false);
            }

            if (cachedShapeUIs[ShapeUIType.MoveRightIcon] != null)
            {
                cachedShapeUIs[ShapeUIType.MoveRightIcon].SetActive(false);
            }

            if (cachedShapeUIs[ShapeUIType.MoveUpIcon] != null)
            {
                cachedShapeUIs[ShapeUIType.MoveUpIcon].SetActive(false);
            }
            if (cachedShapeUIs[ShapeUIType.MoveDownIcon] != null)
            {
                cachedShapeUIs[ShapeUIType.MoveDownIcon].SetActive(false);
            }


            if (cachedShapeUIs[ShapeUIType.ScaleIcon] != null)
            {
                cachedShapeUIs[ShapeUIType.ScaleIcon].SetActive(false);
                DimensionsManager.Instance.SetSceneUI(false, InSceneUIType.ScaleArrow);
            }


            if (cachedRotationHAndlerGO != null)
            {
                cachedRotationHAndlerGO.SetActive(false);
            }


            if (_3DlinePosX != null && !respectGrouping)
            {
                _3DlinePosX.SetPolyline(null);
            }

            if (_3DlinePosY != null && !respectGrouping)
            {
                _3DlinePosY.SetPolyline(null);
            }

            if (_3DlinePosZ != null && !respectGrouping)
            {
                _3DlinePosZ.SetPolyline(null);
            }

            if (_circleLine != null && !respectGrouping)
            {
                _circleLine.SetPolyline(null);
            }

            if (_sectorEdgeLine != null && !respectGrouping)
            {
                _sectorEdgeLine.SetPolyline(null);
            }

            // The displacement label shown with each previous-position line is hidden with it, if
            // DimensionsManager has one registered.
            if (_3DlinesPreviousX != null && !respectGrouping)
            {
                _3DlinesPreviousX.SetPolyline(null);
                if ((DimensionsManager.Instance.InSceneUIDictionary.ContainsKey(InSceneUIType.DisplacementX)))
                    DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.DisplacementX].childRoot.SetActive(false);
            }

            if (_3DlinesPreviousY != null && !respectGrouping)
            {
                _3DlinesPreviousY.SetPolyline(null);
                if ((DimensionsManager.Instance.InSceneUIDictionary.ContainsKey(InSceneUIType.DisplacementY)))
                    DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.DisplacementY].childRoot.SetActive(false);
            }

            if (_3DLineEndX != null)
            {
                _3DLineEndX.SetPolyline(null);
            }
            if (_3DLineEndY != null)
            {
                _3DLineEndY.SetPolyline(null);
            }

            if (_3DLineStartX != null && !respectGrouping)
            {
                _3DLineStartX.SetPolyline(null);
            }

            if (_3DLineStartY != null && !respectGrouping)
            {
                _3DLineStartY.SetPolyline(null);
            }

			if(_attachmentPoints != null)
            {
				foreach (GameObject attachmentPoint in _attachmentPoints)
				{
                    attachmentPoint.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Hides every cached shape UI except those whose GameObject name is in ignoreLists. It
        /// records each hidden UI's name and activeSelf so that RecoverShapeUIs can put it back.
        /// Ignored UIs are neither recorded nor touched.
        /// </summary>
        public void HideManipulationIcons(string[] ignoreLists = null)
        {
            // A second call before RecoverShapeUIs would record every icon as already hidden and
            // lose the saved states, so the call returns until recovery clears the flag.
            if (IsFadingManipulationUI)
            {
                return;
            }
            IsFadingManipulationUI = true;
            _cachedUIStatusList.Clear();
            foreach (var KVP in cachedShapeUIs)
            {
                if (KVP.Value != null)
                {
                    var skipThis = false;
                    if (ignoreLists != null)
                    {
                        foreach (var skip in ignoreLists)
                        {
                            if (KVP.Value.name == skip)
                            {
                                skipThis = true;
                                break;
                            }
                        }
                    }
                    if (!skipThis)
                    {
                        var cachedStatus = new CachedUIStatus { key = KVP.Value.name, status = KVP.Value.activeSelf };
                        _cachedUIStatusList.Add(cachedStatus);
                        KVP.Value.SetActive(false);
                    }
                }
            }

            DimensionsManager.Instance.SetAllActive(false);
        }

        /// <summary>
        /// Restores each recorded UI by matching names, so UIs sharing a name all get the same
        /// state. The precise move and scale dimension UIs are then reshown if their modes are on,
        /// the fading flag is cleared, and the mode is re-evaluated to refresh the controls.
        /// </summary>
        public void RecoverShapeUIs()
        {

            // The saved list is not emptied here. It is replaced at the next HideManipulationIcons
            // call.
            foreach (var cachedUIStatus in _cachedUIStatusList)
            {
                foreach (var KVP in cachedShapeUIs)
                {
                    if (KVP.Value && KVP.Value.name == cachedUIStatus.key)
                    {
                        KVP.Value.SetActive(cachedUIStatus.status);
                    }
                }
            }
			if (IsPreciseMoveUIOn)
			{
				DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.Move].gameObject.SetActive(true);
			}
			if (IsPreciseScaleUIOn)
			{
				DimensionsManager.Instance.InSceneUIDictionary[InSceneUIType.ScaleArrow].gameObject.SetActive(true);
            }
            IsFadingManipulationUI = false;
            EvaluateMode();
        }

        /// <summary>
        /// Projects the eight corners of a world-space box through the editor shapes camera and
        /// returns the smallest screen rectangle that contains them. For example, corners projected
        /// between x 100 and 300 and between y 50 and 200 give Rect(100, 50, 200, 150).
        /// </summary>
        private Rect RectWithBounds(Bounds bounds)
        {
            var center = bounds.center;
            var extants = bounds.extents;

            // The Vector3 from WorldToScreenPoint converts implicitly to Vector2, so the depth of
            // each corner is discarded.
            var points = new Vector2[]
            {
                ReferenceManagerSplash.Instance.editorShapesCamera.WorldToScreenPoint(new Vector3(center.x - extants.x, center.y - extants.y, center.z - extants.z)),
                ReferenceManagerSplash.Instance.editorShapesCamera.WorldToScreenPoint(new Vector3(center.x + extants.x, center.y - extants.y, center.z - extants.z)),
                ReferenceManagerSplash.Instance.editorShapesCamera.WorldToScreenPoint(new Vector3(center.x - extants.x, center.y - extants.y, center.z + extants.z)),
                ReferenceManagerSplash.Instance.editorShapesCamera.WorldToScreenPoint(new Vector3(center.x + extants.x, center.y - extants.y, center.z + extants.z)),
                ReferenceManagerSplash.Instance.editorShapesCamera.WorldToScreenPoint(new Vector3(center.x - extants.x, center.y + extants.y, center.z - extants.z) ),
                ReferenceManagerSplash.Instance.editorShapesCamera.WorldToScreenPoint(new Vector3(center.x + extants.x, center.y + extants.y, center.z - extants.z) ),
                ReferenceManagerSplash.Instance.editorShapesCamera.WorldToScreenPoint(new Vector3(center.x - extants.x, center.y + extants.y, center.z + extants.z) ),
                ReferenceManagerSplash.Instance.editorShapesCamera.WorldToScreenPoint(new Vector3(center.x + extants.x, center.y + extants.y, center.z + extants.z))
            };

            // Starting min and max at the first corner means the loop only widens them, so no
            // sentinel values are needed.
            var min = points[0];
            var max = points[0];
            foreach (var vertex in points)
            {
                min = Vector2.Min(min, vertex);
                max = Vector2.Max(max, vertex);
            }
            return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
        }

        /// <summary>
        /// Re-runs SetActiveManipulationControls with true, so the manipulation controls are shown
        /// again for the current selection.
        /// </summary>
        public void RefreshShapeControls()
        {
            SetActiveManipulationControls(true);
        }
    }
}

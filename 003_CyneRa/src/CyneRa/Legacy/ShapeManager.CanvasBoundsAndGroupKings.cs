/*
 * Loads a design into the shape canvas, clears it, duplicates or re-meshes the selected shapes,
 * and rebuilds the selection box that places the manipulation controls. It also picks the "group
 * king" object that defines the selection's reference frame, and handles click selection and
 * camera focusing. The methods share the selection lists (selectedShapes,
 * unselectedObjectsMoving), the currentSelection* bounds, rotation and transform fields, and
 * shapeCanvas. Editing operations change the selection first and then call CalculateBounds, which
 * asks GetGroupKing for the frame, so that order matters. FillCanvas starts the repeating autosave
 * invokes and ClearCanvas cancels them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using DataModel;
using DarkTonic.MasterAudio;
using Newtonsoft.Json;
using TMPro;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;
using DG.Tweening;
using Sequence = DG.Tweening.Sequence;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

namespace CyneRa.Legacy
{
    public partial class ShapeManager : MonoBehaviour
    {
        #region Loading/Saving stuff
        /// <summary>
        /// Coroutine, so it must be started with StartCoroutine. A null parentObject means the
        /// design is loaded into the editor itself, which also updates the editor UI and starts
        /// autosaving. A non-null parentObject only builds the shapes under that object. When no
        /// DesignInfo is passed, the canvas's current editCanvasSaveInfo is loaded.
        /// </summary>
        public IEnumerator FillCanvas(GameObject parentObject, bool createCollision = true, DesignInfo editCanvasSaveInfo = null)
        {
            // The action type is set to Loading here and nothing in this method sets it back.
            currentShapeAction = ShapeActionType.Loading;
        
            if (editCanvasSaveInfo == null)
            {
                editCanvasSaveInfo = shapeCanvas.editCanvasSaveInfo;
            }
        
            // Stepwise and one-shot loading are both awaited with yield return, so the post-load
            // steps below run only after the nested coroutine has finished.
            bool loadBySteps = shapeCanvas.enableLoadBySteps;
        
            if (loadBySteps)
            {
                yield return shapeCanvas.FillCanvasBySteps(editCanvasSaveInfo, parentObject, createCollision);
            }
            else
            {
                yield return shapeCanvas.FillCanvas(parentObject, createCollision, editCanvasSaveInfo, currentTime, false);
            }
        
            if (!SocialManager.Instance.isImageMaker && parentObject == null)
            {
                // Planet designs skip the grid shape refresh and the shaper-only button toggle,
                // but still get autosave below.
                if (editCanvasSaveInfo.designType != EnuDesignType.Planet)
                {
                    PopulateAssets.Instance.UpdateGridShapes(editCanvasSaveInfo.designType);

                    if (ShapePanelManager.Instance)
                    {
                        ShapePanelManager.Instance.EnableDisableShaperExclusiveButtons(DesignInfo.IsShaperEditor(editCanvasSaveInfo.designType));
                    }
                }

                // Remote autosave first runs after 15 seconds and then every 600 seconds. Local
                // autosave first runs after 30 seconds and then every 30 seconds. ClearCanvas is
                // where both schedules are cancelled.
                InvokeRepeating(nameof(AutoSaveDesign), 15, 600);
                InvokeRepeating(nameof(AutoSaveDesignLocal), 30, 30);
                
                // For an empty shaper or Advance design, bounds are still recalculated and the
                // select/deselect event is raised, so the controls and panels reflect the empty
                // selection.
                if (shapeCanvas.dataShapes.Count == 0)
                {
                    if (DesignInfo.IsShaperEditor(editCanvasSaveInfo.designType) || editCanvasSaveInfo.designType == EnuDesignType.Advance)
                    {
                        CalculateBounds();
                        EventDelegatemanager.ShapeSelectAndDeselect();
                    }
                }
            }

            // Runs for every load, including loads into a separate parentObject.
            RefreshUndoRedoClearButtons();

            CameraOrbit cameraOrbit = ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>();
            // The camera may have no CameraOrbit component, in which case the platform visibility
            // update is skipped.
            if (cameraOrbit)
            {
                cameraOrbit.UpdatePlatformVisibility();
            }

            // Fixing an issue with the loading indicator not hiding specially in some tutorial cases
            if (!SocialManager.Instance.isImageMaker && (DesignManager.Instance != null))
            {
                DesignManager.Instance.HideLoadingIndicator();
            }
        }
        #endregion
        
        #region Create/Destroy functions

        /// <summary>
        /// Clears the canvas's own design by passing editCanvasSaveInfo by ref, so that field is
        /// null afterwards.
        /// </summary>
        public void ClearCanvas(bool removeRedundantAssetsData, bool removeGameObjects = true) => ClearCanvas(ref shapeCanvas.editCanvasSaveInfo, removeRedundantAssetsData, removeGameObjects);
        /// <summary>
        /// Tears down the editing session: it stops autosaving, hides panels, removes shapes,
        /// clears voxel data, undo/redo history and both selection lists, then nulls target through
        /// ref. CalculateBounds runs only after the selection is emptied, so in the usual path it
        /// hides the manipulation controls.
        /// </summary>
        public void ClearCanvas(ref DesignInfo target, bool removeRedundantAssetsData, bool removeGameObjects = true)
        {
            // These strings must match the method names scheduled with nameof in FillCanvas, or
            // the invokes keep running after a clear.
            if (IsInvoking("AutoSaveDesign"))
            {
                CancelInvoke("AutoSaveDesign");
            }

            if (IsInvoking("AutoSaveDesignLocal"))
            {
                CancelInvoke("AutoSaveDesignLocal");
            }

            if (!SocialManager.Instance.isImageMaker)
            {
                if (scrollViewShapes3DPanel && scrollViewShapes3DPanel.activeSelf)
                {
                    scrollViewShapes3DPanel.SetActive(false);
                }

                if (TextPanelState.Instance != null)
                {
                    // The text panel gets a null layer so it does not keep editing a shape that is
                    // about to be removed.
                    TextPanelState.Instance.OnLayerSelect(null, false);
                }
            }

            // Passes target rather than the canvas's own info, so the ref overload can clear a
            // different DesignInfo.
            shapeCanvas.ClearCanvasShapes(target, removeRedundantAssetsData, removeGameObjects);

            // Voxel content lives in the World singleton rather than in the canvas shapes, so it
            // is cleared separately.
            if (shapeCanvas != null && shapeCanvas.designType == EnuDesignType.Voxel && World.Instance != null)
            {
                World.Instance.ClearAllData();
            }

            // Undo and redo states refer to the design being removed, so both histories are
            // emptied.
            shapeCanvas.undoStates.Clear();
            shapeCanvas.redoStates.Clear();

            selectedShapes.Clear();
            unselectedObjectsMoving.Clear();

            currentLayer = null;

            // After this, the overload above leaves shapeCanvas.editCanvasSaveInfo null, so a new
            // DesignInfo has to be set or passed before FillCanvas relies on the canvas's own
            // info.
            target = null;

            needsASnapshot = false;
            viewRotatedSinceSave = false;

            CalculateBounds();

            // Mesh data is dropped only when redundant asset data is being removed on a low-memory
            // device. Unused assets are unloaded on every clear on a low-memory device.
            if (removeRedundantAssetsData && PerfManager.Instance.IsLowMemoryDevice())
            {
                MeshManager.Instance.ClearMeshData();
            }
            
            if (PerfManager.Instance.IsLowMemoryDevice())
            {
                Resources.UnloadUnusedAssets();
            }
        }

        /// <summary>
        /// Creates an independent copy of each selected shape, offsets the copies, records one undo
        /// entry for them, and makes the copies the new selection.
        /// </summary>
        public void DuplicateLayers()
        {
            // In the shape editor, duplicating is replaced by the save dialog and nothing is
            // copied.
            if (ShapeEditor.IsShapeEditorEnabled)
            {
                ShapeEditor.Instance.ShowSaveDialog();
                return;
            }
            
            if (selectedShapes.Count == 0)
            {
                return;
            }

            // Several copies share one fresh group id, so they form a new group apart from their
            // sources. A single copy gets an empty group id and is ungrouped. For example,
            // duplicating three shapes of one group gives three copies in a new group.
            string sGroupUid = selectedShapes.Count > 1 ? SocialManager.Instance.GenerateGUID() : string.Empty;

            // The default offset is 5 units along world X. With a group king, the selection's
            // right axis is taken from king-local to world space. MultiplyVector ignores
            // translation but keeps scale, so a king scaled by 2 gives an offset of 10 if that
            // axis is unit length.
            Vector3 vNudge = new Vector3(5, 0, 0);
            GameObject go = GetGroupKing();
            if (go != null)
            {
                vNudge = 5 * go.transform.localToWorldMatrix.MultiplyVector(selectionControlsRightNormalised);
            }

            MasterAudio.PlaySoundAndForget("CopyShape", 1, null, 0, null, null);

            // Each shake tween is joined into one sequence, so all selected shapes shake together
            // when it plays after the loop.
            Sequence seq = DOTween.Sequence();

            List<GameObject> createSelection = new List<GameObject>();
            List<int> sourceIndexes = new List<int>();

            foreach (GameObject go1 in selectedShapes)
            {
                ViewShape vs = go1.GetComponent<ViewShape>();

                // Source ids are collected in the same order as the copies, so the undo entry can
                // pair each copy with its source.
                sourceIndexes.Add(vs.dataModelShape.modelBase.shapeID);

                seq.Join(go1.transform.DOShakeScale(0.5f, 0.5f, 50, 90, true));
                // A serialize/deserialize round trip yields a data model that does not share state
                // with the source shape.
                byte[] serializedData = vs.dataModelShape.DoSerialize();

                DataModelShape dms = new DataModelShape();
                dms.DoDeserialize(serializedData);

                // The static counter is incremented before use, so each copy takes the next id
                // after the last one assigned.
                DataModelShape.lastShapeID++;
                dms.modelBase.shapeID = DataModelShape.lastShapeID;
                dms.modelBase.groupUID = sGroupUid;

                // Text shapes get their own cloned mesh under a new GUID. Other copies keep the
                // source's meshUID and share its mesh data.
                if (dms.modelBase.isText)
                {
                    DataModelMesh meshData = MeshManager.Instance.GetMeshData(dms.modelBase.meshUID).Clone();
                    meshData.uniqueID = SocialManager.Instance.GenerateGUID();
                    dms.modelBase.meshUID = meshData.uniqueID;
                    MeshManager.Instance.AddMeshData(meshData);
                }

                GameObject go2 = AddShape(dms, null, false, true, false, true);
                createSelection.Add(go2);
                ViewShape vs2 = go2.GetComponent<ViewShape>();
                // The copy is moved after it is added, so it appears offset by vNudge rather than
                // on top of its source.
                vs2.Move(vNudge, currentTime, true, true);
            }

            seq.Play();

            // Because an empty selection returned early, createSelection always has one entry per
            // selected shape at this point.
            if (createSelection.Count > 0)
            {
                AddToUndo(createSelection, UndoRedoType.duplicate, "", sourceIndexes, false, PrecisionType.none);
            }
            
            // Checked before the selection is replaced, so the test looks at the source shapes for
            // the shape highlighted in the replay step.
            if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.matchReplay && ReplayManager.Instance.CurrentReplayerState.actionType == UndoRedoType.duplicate && selectedShapes.Contains(ReplayManager.Instance.stepHighlightedShape))
            {
                ReplayManager.Instance.stepHighlightedShape = null;
            }

            // The old list is emptied and then the reference is swapped to the list of copies.
            selectedShapes.Clear();
            selectedShapes = createSelection;

            // If a text layer was selected, the text panel is pointed at a text shape among the
            // copies.
            if (isTextSelected)
            {
                FindAndSelectTextLayer();
            }

            // Bounds are rebuilt after the swap so the controls surround the copies, not the
            // sources.
            CalculateBounds();
            EventDelegatemanager.ShapeSelectAndDeselect();

            OnSelectionChanged();
            if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.matchReplay)
            {
                ReplayManager.Instance.ActionMade(true, UndoRedoType.duplicate, false);
            }
        }

        /// <summary>
        /// Gives every selected non-text shape the mesh sMeshId. The undo state is recorded before
        /// the meshes change, so it captures the previous meshes.
        /// </summary>
        public void ReplaceShape(string sMeshId)
        {
            if (selectedShapes.Count == 0)
            {
                return;
            }

            List<GameObject> replaceSelection = new List<GameObject>();
            foreach (GameObject go1 in selectedShapes)
            {
                if (!go1.GetComponent<ViewShape>().dataModelShape.modelBase.isText)
                {
                    replaceSelection.Add(go1);
                }
            }

            AddToUndo(replaceSelection, UndoRedoType.replaceShape, "", null, false, PrecisionType.none);

            // One mesh data lookup is shared by every shape being replaced.
            DataModelMesh meshData = MeshManager.Instance.GetMeshData(sMeshId);
            for (int i = 0; i < replaceSelection.Count; i++)
            {
                ViewShape vs = replaceSelection[i].GetComponent<ViewShape>();
                // The model's meshUID is updated along with the displayed mesh, so saved data
                // refers to the new mesh.
                vs.dataModelShape.modelBase.meshUID = sMeshId;

                vs.SetMeshInfo(meshData);
            }

            CalculateBounds();
        }
        #endregion
        
        #region Destroy functions

        /// <summary>
        /// Draws the 12 edges of an axis-aligned box: four on the +z face, four on the -z face and
        /// four joining them. The 0.01 second default lets the lines disappear almost at once
        /// unless this is called every frame.
        /// </summary>
        public void DrawDebugBounds(Bounds bounds, Color col, float time = 0.01f)
        {
            Debug.DrawLine(bounds.center + new Vector3(bounds.extents.x, bounds.extents.y, bounds.extents.z),
                bounds.center + new Vector3(-bounds.extents.x, bounds.extents.y, bounds.extents.z), col, time);
            Debug.DrawLine(bounds.center + new Vector3(-bounds.extents.x, bounds.extents.y, bounds.extents.z),
                bounds.center + new Vector3(-bounds.extents.x, -bounds.extents.y, bounds.extents.z), col, time);

            Debug.DrawLine(bounds.center + new Vector3(-bounds.extents.x, -bounds.extents.y, bounds.extents.z),
                bounds.center + new Vector3(bounds.extents.x, -bounds.extents.y, bounds.extents.z), col, time);
            Debug.DrawLine(bounds.center + new Vector3(bounds.extents.x, -bounds.extents.y, bounds.extents.z),
                bounds.center + new Vector3(bounds.extents.x, bounds.extents.y, bounds.extents.z), col, time);

            Debug.DrawLine(bounds.center + new Vector3(bounds.extents.x, bounds.extents.y, -bounds.extents.z),
                bounds.center + new Vector3(-bounds.extents.x, bounds.extents.y, -bounds.extents.z), col, time);
            Debug.DrawLine(bounds.center + new Vector3(-bounds.extents.x, bounds.extents.y, -bounds.extents.z),
                bounds.center + new Vector3(-bounds.extents.x, -bounds.extents.y, -bounds.extents.z), col, time);

            Debug.DrawLine(bounds.center + new Vector3(-bounds.extents.x, -bounds.extents.y, -bounds.extents.z),
                bounds.center + new Vector3(bounds.extents.x, -bounds.extents.y, -bounds.extents.z), col, time);
            Debug.DrawLine(bounds.center + new Vector3(bounds.extents.x, -bounds.extents.y, -bounds.extents.z),
                bounds.center + new Vector3(bounds.extents.x, bounds.extents.y, -bounds.extents.z), col, time);

            Debug.DrawLine(bounds.center + new Vector3(bounds.extents.x, bounds.extents.y, bounds.extents.z),
                bounds.center + new Vector3(bounds.extents.x, bounds.extents.y, -bounds.extents.z), col, time);
            Debug.DrawLine(bounds.center + new Vector3(bounds.extents.x, -bounds.extents.y, bounds.extents.z),
                bounds.center + new Vector3(bounds.extents.x, -bounds.extents.y, -bounds.extents.z), col, time);
            Debug.DrawLine(bounds.center + new Vector3(-bounds.extents.x, -bounds.extents.y, bounds.extents.z),
                bounds.center + new Vector3(-bounds.extents.x, -bounds.extents.y, -bounds.extents.z), col, time);
            Debug.DrawLine(bounds.center + new Vector3(-bounds.extents.x, bounds.extents.y, bounds.extents.z),
                bounds.center + new Vector3(-bounds.extents.x, bounds.extents.y, -bounds.extents.z), col, time);
        }

        /// <summary>
        /// Draws a box from eight corners: p00 to p03 loop around one face, p10 to p13 around the
        /// other, and each p0n is joined to p1n. Corners must be given in the same winding order on
        /// both faces.
        /// </summary>
        public void DrawDebugBox(Vector3 p00, Vector3 p01, Vector3 p02, Vector3 p03, Vector3 p10, Vector3 p11, Vector3 p12, Vector3 p13, Color col)
        {
            Debug.DrawLine(p00, p01, col);
            Debug.DrawLine(p01, p02, col);
            Debug.DrawLine(p02, p03, col);
            Debug.DrawLine(p03, p00, col);

            Debug.DrawLine(p10, p11, col);
            Debug.DrawLine(p11, p12, col);
            Debug.DrawLine(p12, p13, col);
            Debug.DrawLine(p13, p10, col);

            Debug.DrawLine(p00, p10, col);
            Debug.DrawLine(p01, p11, col);
            Debug.DrawLine(p02, p12, col);
            Debug.DrawLine(p03, p13, col);
        }

        /// <summary>
        /// Lets a caller set the selection box and frame directly and rebuild the controls. The
        /// next CalculateBounds call overwrites these values.
        /// </summary>
        public void SetBounds(Bounds bounds, Quaternion rotation, Transform boundsTransform)
        {
            currentSelectionBounds = bounds;
            currentSelectionWorldRotation = rotation;
            currentSelectionTransform = boundsTransform;

            CreateManipulationControls(currentSelectionBounds, currentSelectionWorldRotation, true);
        }

        /// <summary>
        /// Rebuilds currentSelectionBounds and currentSelectionWorldRotation from the current
        /// selection and recreates or hides the manipulation controls. It handles three cases: a
        /// selected imported design display, AR view-only mode, and normal editing.
        /// </summary>
        public void CalculateBounds()
        {
            // Starts from a zero-size box at the origin with no rotation.
            // currentSelectionTransform is not reset, so it keeps its previous value when no
            // branch below assigns it.
            currentSelectionBounds = new Bounds();
            currentSelectionWorldRotation = Quaternion.identity;
            if (designDisplaySelected)
            {
                // The imported display supplies its own bounds and the controls use the identity
                // rotation set above.
                currentSelectionBounds = _importDesignDisplay.GetBounds();
                currentSelectionTransform = _importDesignDisplay.transform;

                CreateManipulationControls(currentSelectionBounds, currentSelectionWorldRotation, true);
            }
            else if (ARManager.Instance != null && ARManager.Instance.isAREnabled && ARManager.Instance.arMode == ARManager.ARMode.NoEditing)
            {
                // In AR view-only mode, bounds are measured in canvas-local space and the whole
                // canvas is the transform being manipulated.
                currentSelectionTransform = shapeCanvas.canvas;

                if ((selectedShapes.Count == 0))
                {
                    HideManipulationControls(false);
                }

                // Voxel designs get bounds even with nothing selected and even in the shape
                // editor.
                if ((!ShapeEditor.IsShapeEditorEnabled && selectedShapes.Count > 0) || (GetDesign() != null && GetDesign().designType == EnuDesignType.Voxel))
                {
                    if (GetDesign() != null && GetDesign().designType == EnuDesignType.Voxel)
                    {
                        currentSelectionBounds = World.Instance.GetDesignBounds();
                        currentSelectionWorldRotation = shapeCanvas.canvas.rotation;
                    }
                    else
                    {
                        // The first shape moves the box center onto its own center. Without that,
                        // Encapsulate would grow the origin-centred starting box and always
                        // include the origin. One shape centred at (10,0,0) with extents 1
                        // therefore gives extents 1 at x=10, not a box reaching back to 0.
                        bool firstPass = true;
                        foreach (GameObject selectedObject in selectedShapes)
                        {
                            Bounds meshBounds = selectedObject.GetComponent<ViewShape>().meshForDisplay.bounds;
                            Matrix4x4 meshToCanvas = shapeCanvas.canvas.worldToLocalMatrix * selectedObject.transform.localToWorldMatrix;

                            if (firstPass)
                            {
                                currentSelectionBounds.center = meshToCanvas.MultiplyPoint(meshBounds.center);
                                currentSelectionWorldRotation = shapeCanvas.canvas.rotation;
                                firstPass = false;
                            }

                            // All eight corners of each mesh box are transformed into canvas
                            // space. The result is axis-aligned in that space, so a unit cube
                            // turned 45 degrees about Y measures about 1.414 wide in x and z.
                            currentSelectionBounds.Encapsulate(meshToCanvas.MultiplyPoint(meshBounds.center + meshBounds.extents));
                            currentSelectionBounds.Encapsulate(meshToCanvas.MultiplyPoint(meshBounds.center - meshBounds.extents));
                            currentSelectionBounds.Encapsulate(meshToCanvas.MultiplyPoint(meshBounds.center + new Vector3(-meshBounds.extents.x, meshBounds.extents.y, meshBounds.extents.z)));
                            currentSelectionBounds.Encapsulate(meshToCanvas.MultiplyPoint(meshBounds.center + new Vector3(-meshBounds.extents.x, meshBounds.extents.y, -meshBounds.extents.z)));
                            currentSelectionBounds.Encapsulate(meshToCanvas.MultiplyPoint(meshBounds.center + new Vector3(-meshBounds.extents.x, -meshBounds.extents.y, meshBounds.extents.z)));
                            currentSelectionBounds.Encapsulate(meshToCanvas.MultiplyPoint(meshBounds.center + new Vector3(meshBounds.extents.x, -meshBounds.extents.y, meshBounds.extents.z)));
                            currentSelectionBounds.Encapsulate(meshToCanvas.MultiplyPoint(meshBounds.center + new Vector3(meshBounds.extents.x, -meshBounds.extents.y, -meshBounds.extents.z)));
                            currentSelectionBounds.Encapsulate(meshToCanvas.MultiplyPoint(meshBounds.center + new Vector3(meshBounds.extents.x, meshBounds.extents.y, -meshBounds.extents.z)));
                        }
                    }

                    // In AR the controls are created only while the movement UI is shown and the
                    // AR state is at or after PlaceFromPreview in enum order.
                    if (ARManager.Instance != null && ARManager.Instance.showingMovementUI && ARManager.Instance.arState >= ARManager.ARState.PlaceFromPreview)
                    {
                        CreateManipulationControls(currentSelectionBounds, currentSelectionWorldRotation, IsGlobalPosition);
                    }
                }
            }
            else
            {
                // In normal editing the group king defines the frame. In global mode the box
                // starts as a point at the king's world position and every selected shape, king
                // included, is added in world space. In local mode the box starts as the king's
                // own mesh bounds with the king's rotation, and the other shapes are added in the
                // king's local space.
                GameObject go = GetGroupKing();
                ViewShape vs = null;
                if (go != null)
                {
                    vs = go.GetComponent<ViewShape>();
                    if (vs != null)
                    {
                        if (IsGlobalPosition)
                        {
                            currentSelectionBounds.center = go.transform.position;
                        }
                        else
                        {
                            currentSelectionBounds = vs.meshForDisplay.bounds;
                            currentSelectionWorldRotation = vs.transform.rotation;
                        }

                        currentSelectionTransform = go.transform;
                    }
                }

                // An empty selection hides the controls, so the box built above is not displayed.
                if (selectedShapes.Count == 0)
                {
                    HideManipulationControls(false);
                }

                if (!ShapeEditor.IsShapeEditorEnabled && selectedShapes.Count > 0)
                {
                    if (vs != null)
                    {
                        foreach (GameObject selObj in selectedShapes)
                        {
                            // In local mode the king is skipped because its mesh bounds already
                            // form the starting box.
                            if (IsGlobalPosition || (selObj != vs.gameObject))
                            {
                                Bounds meshBounds = selObj.GetComponent<ViewShape>().meshForDisplay.bounds;

                                Matrix4x4 meshToBoundsSpace;
                                if (IsGlobalPosition)
                                {
                                    meshToBoundsSpace = selObj.transform.localToWorldMatrix;
                                }
                                else
                                {
                                    meshToBoundsSpace =
                                        vs.transform.worldToLocalMatrix * selObj.transform.localToWorldMatrix;
                                }

                                currentSelectionBounds.Encapsulate(meshToBoundsSpace.MultiplyPoint(meshBounds.center + meshBounds.extents));
                                currentSelectionBounds.Encapsulate(meshToBoundsSpace.MultiplyPoint(meshBounds.center - meshBounds.extents));
                                currentSelectionBounds.Encapsulate(meshToBoundsSpace.MultiplyPoint(meshBounds.center + new Vector3(-meshBounds.extents.x, meshBounds.extents.y,
                                    meshBounds.extents.z)));
                                currentSelectionBounds.Encapsulate(meshToBoundsSpace.MultiplyPoint(meshBounds.center + new Vector3(-meshBounds.extents.x, meshBounds.extents.y,
                                    -meshBounds.extents.z)));
                                currentSelectionBounds.Encapsulate(meshToBoundsSpace.MultiplyPoint(meshBounds.center + new Vector3(-meshBounds.extents.x, -meshBounds.extents.y,
                                    meshBounds.extents.z)));
                                currentSelectionBounds.Encapsulate(meshToBoundsSpace.MultiplyPoint(meshBounds.center + new Vector3(meshBounds.extents.x, -meshBounds.extents.y,
                                    meshBounds.extents.z)));
                                currentSelectionBounds.Encapsulate(meshToBoundsSpace.MultiplyPoint(meshBounds.center + new Vector3(meshBounds.extents.x, -meshBounds.extents.y,
                                    -meshBounds.extents.z)));
                                currentSelectionBounds.Encapsulate(meshToBoundsSpace.MultiplyPoint(meshBounds.center + new Vector3(meshBounds.extents.x, meshBounds.extents.y,
                                    -meshBounds.extents.z)));
                            }
                        }

                        // if not text layer
                        if (!TextPanelState.Instance.isTextObjectSelected)
                        {
                            // For a non-text selection, a box thinner than Epsilon on any axis,
                            // such as a completely flat plane, makes DeleteShape run on the
                            // selection.
                            if (currentSelectionBounds.size.x < Mathf.Epsilon || currentSelectionBounds.size.y < Mathf.Epsilon || currentSelectionBounds.size.z < Mathf.Epsilon)
                            {
                                DeleteShape(true, false, true);
                            }
                        }
                    }

                    // Controls are created even when the king has no ViewShape. The box is then
                    // still the empty box from the start of the method.
                    CreateManipulationControls(currentSelectionBounds, currentSelectionWorldRotation, IsGlobalPosition);
                }
            }

            // Runs after every branch, but the dimensions readout is refreshed only outside
            // boolean, grouping and snapping modes, outside that tutorial, and when the design is
            // editable.
            if (DimensionsManager.Instance != null && booleanMode == ModifierType.None && !groupingActive && !SnappingActive && (PopupTutorials.Instance.ActiveTutorialName != "Catch the rabbit") && DesignManager.Instance.ShouldBeEditable())
            {
                DimensionsManager.Instance.UpdateNow();
            }
        }

        /// <summary>
        /// Empties the selection and refreshes everything in order: text panel, selection
        /// listeners, bounds (which hides the controls), then the select/deselect event.
        /// </summary>
        public void DeselectAllShapes()
        {
            selectedShapes.Clear();
            TextPanelState.Instance.OnLayerSelect(null, false);
            OnSelectionChanged();
            CalculateBounds();
            EventDelegatemanager.ShapeSelectAndDeselect();

            if (isTextSelected)
            {
                TextPanelState.Instance.OnLayerSelect(null, false);
            }
        }

        /// <summary>
        /// Scans from the end, so the most recently added text shape in the selection becomes the
        /// active text layer. Only that one is selected.
        /// </summary>
        public void FindAndSelectTextLayer()
        {
            for (int i = selectedShapes.Count - 1; i >= 0; i--)
            {
                if (selectedShapes[i].GetComponent<ViewShape>().dataModelShape.modelBase.isText)
                {
                    TextPanelState.Instance.OnLayerSelect(selectedShapes[i], true);
                    break;
                }
            }
        }
        
        /// <summary>
        /// Returns the object whose transform acts as the selection's frame. It checks, in priority
        /// order: the mesh importer's current object, the canvas in AR view-only mode, the voxel
        /// brush, the leader of unselected moving shapes, a single selected shape, then the flagged
        /// leader of the group. A non-empty groupUid replaces the first selected shape's group for
        /// the lookup.
        /// </summary>
        public GameObject GetGroupKing(string groupUid = "")
        {
            if (MeshImporter.Instance != null && MeshImporter.Instance.CurrentObject != null)
            {
                return MeshImporter.Instance.CurrentObject;
            }
            else if (ARManager.Instance != null && ARManager.Instance.isAREnabled && ARManager.Instance.arMode == ARManager.ARMode.NoEditing)
            {
                // In AR view-only mode with nothing selected in a non-voxel design, this branch
                // returns nothing and the checks below still run.
                if (selectedShapes.Count > 0 || GetDesignType() == EnuDesignType.Voxel)
                {
                    return shapeCanvas.canvas.gameObject;
                }
            }

            if (shapeCanvas != null && shapeCanvas.designType == EnuDesignType.Voxel)
            {
                return VoxelPersistance.BrushTransformObject;
            }
            else if (unselectedObjectsMoving.Count > 0)
            {
                return GetUnselectedGroupKing();
            }

            // With an explicit groupUid, an empty selection does not stop the search, so a group's
            // leader can be found without selecting it.
            if (selectedShapes.Count == 0 && groupUid == string.Empty)
            {
                return null;
            }

            // A single selected shape is its own frame even if it belongs to a group and is not
            // flagged as leader.
            if (selectedShapes.Count == 1)
            {
                return selectedShapes[0];
            }

            if (groupUid == string.Empty)
            {
                // A selection spanning several groups uses the first selected shape's group. If
                // that shape is ungrouped, the search looks for an ungrouped shape flagged as
                // king.
                groupUid = selectedShapes[0].GetComponent<ViewShape>().dataModelShape.modelBase.groupUID;
            }

            // Linear scan over every canvas shape. The first flagged match in dictionary
            // enumeration order wins.
            foreach (KeyValuePair<int, GameObject> entry in Instance.shapeCanvas.ShapesDict)
            {
                ViewShape vs = entry.Value.GetComponent<ViewShape>();

                if (vs.dataModelShape.modelBase.groupUID == groupUid && vs.dataModelShape.modelBase.isGroupKing)
                {
                    return vs.gameObject;
                }
            }

            // If no shape in the group is flagged as leader, the first selected shape, if any, is
            // made leader, which changes the data model as a side effect.
            if (selectedShapes.Count == 0)
            {
                return null;
            }

            selectedShapes[0].GetComponent<ViewShape>().dataModelShape.modelBase.isGroupKing = true;
            return selectedShapes[0];
        }

        /// <summary>
        /// Finds the flagged leader of the group that the unselected moving shapes belong to.
        /// Unlike GetGroupKing, it never promotes a shape and returns null when no leader is
        /// flagged.
        /// </summary>
        public GameObject GetUnselectedGroupKing()
        {
            // Destroyed objects compare equal to null in Unity and are pruned. The loop walks
            // backwards so RemoveAt does not skip entries.
            for (int i = unselectedObjectsMoving.Count - 1; i >= 0; i--)
            {
                if (unselectedObjectsMoving[i] == null)
                {
                    unselectedObjectsMoving.RemoveAt(i);
                }
            }

            if (unselectedObjectsMoving.Count == 0)
            {
                return null;
            }

            if (unselectedObjectsMoving.Count == 1)
            {
                return unselectedObjectsMoving[0];
            }

            var firstVS = unselectedObjectsMoving[0].GetComponent<ViewShape>();

            if (firstVS == null || firstVS.dataModelShape == null)
            {
                return null;
            }

            // The group of the first remaining entry decides which leader is searched for.
            string gid = firstVS.dataModelShape.modelBase.groupUID;

            foreach (KeyValuePair<int, GameObject> entry in Instance.shapeCanvas.ShapesDict)
            {
                GameObject go = entry.Value;

                if (go == null)
                {
                    continue;
                }

                ViewShape vs = go.GetComponent<ViewShape>();

                if (vs == null || vs.dataModelShape == null)
                {
                    continue;
                }

                if (vs.dataModelShape.modelBase.groupUID == gid && vs.dataModelShape.modelBase.isGroupKing)
                {
                    return vs.gameObject;
                }
            }

            return null;
        }

        /// <summary>
        /// Picks a replacement leader among the group's other members: the one whose back direction
        /// (-forward) is closest in angle to the members' average back direction. The old king is
        /// excluded but its flag is not cleared here.
        /// </summary>
        private void SetNewKingOfGroup(string groupUid, ViewShape oldKing)
        {
            List<ViewShape> viewShapes = new List<ViewShape>();
            Vector3 normalSum = new Vector3();

            foreach (KeyValuePair<int, GameObject> entry in Instance.shapeCanvas.ShapesDict)
            {
                ViewShape vs = entry.Value.GetComponent<ViewShape>();
                if (vs == oldKing || vs.dataModelShape.modelBase.groupUID != groupUid)
                {
                    continue;
                }

                // Back directions are summed and then normalized. For example, two members facing
                // back along (0,0,1) and one along (1,0,0) sum to (1,0,2), about (0.447,0,0.894).
                // The first two are about 26.6 degrees from that and the third about 63.4 degrees.
                normalSum += -vs.transform.forward;

                viewShapes.Add(vs);
            }

            normalSum = normalSum.normalized;

            ViewShape bestCandidate = null;

            float lastDifference = float.PositiveInfinity;

            foreach (ViewShape vs in viewShapes)
            {
                float difference = Vector3.Angle(-vs.transform.forward, normalSum);

                // The strict less-than keeps the earliest member on ties. If the group has no
                // other members, nobody is flagged.
                if (difference < lastDifference)
                {
                    lastDifference = difference;
                    bestCandidate = vs;
                }
            }

            if (bestCandidate != null)
            {
                bestCandidate.dataModelShape.modelBase.isGroupKing = true;
            }
        }
        
        /// <summary>
        /// Handles a click: selects or toggles the shape under the pointer, or clears the selection
        /// on an empty click, subject to annotation, editability, tutorial-lock, grouping and
        /// snapping rules.
        /// </summary>
        public void SelectShapeAtPosition(Vector2 mousePos, bool shouldAffectGroup = false, bool ignoreGroupedShapes = false)
        {
            if (AnnotationsManager.Instance.isPresenting || MeshImporter.Instance.panel.activeInHierarchy)
            {
                return;
            }

            GameObject hoveredObject = FindMouseHoveredShape(mousePos);
            
            bool isAnnotation = hoveredObject != null && hoveredObject.GetComponent<ViewShape>().dataModelShape.modelBase.isAnnotation;
            bool isAnnotationSelected = IsAnnotationSelected();
            // Hovering an annotation, or having an annotation selected, bypasses the competition
            // and editability checks, so annotations stay selectable and can be deselected in a
            // read-only design.
            bool handlingAnnotationSelectable = isAnnotationSelected && !isAnnotation;
            if (!isAnnotation && !handlingAnnotationSelectable)
            {
                if ((Competition.Instance.browsingCompetitionEntries && !Competition.Instance.CanEditSelectedDesign()) || !DesignManager.Instance.ShouldBeEditable())
                {
                    return;
                }
            }


            // In a non-editable design, a click on an ordinary shape is treated as an empty click
            // and goes through the deselect path.
            if (!DesignManager.Instance.ShouldBeEditable() && !isAnnotation)
            {
                hoveredObject = null;
            }

            // return if a locked object was selected
            bool wasSelected = false;
            // Shapes locked by an active, still-locked tutorial ignore clicks completely.
            if (PopupTutorials.Instance.ActiveTutorial != null && !PopupTutorials.Instance.ActiveTutorial.unlocked && hoveredObject != null &&
                PopupTutorials.Instance.ActiveTutorial.lockShapeIds.Contains(hoveredObject.GetComponent<ViewShape>().dataModelShape.modelBase.shapeID))
            {
                return;
            }

            if (hoveredObject != null)
            {
                // Walks from the hit object up to the root, so a shape nested anywhere under an
                // imported display or a different canvas is rejected.
                for (Transform trans = hoveredObject.transform; trans != null; trans = trans.parent)
                {
                    if (trans.gameObject.GetComponent<DesignDisplay>() != null || (trans.gameObject.GetComponent<ShapeCanvas>() != null && trans.gameObject.GetComponent<ShapeCanvas>() != Instance.shapeCanvas))
                    {
                        // selecting something that is part of other import display - do nothing
                        // or
                        // selecting something that is part of other competition entry display - do nothing
                        return;
                    }
                }
            }

            if (hoveredObject)
            {
                // While grouping, clicking the only selected shape again does nothing, so the
                // grouping target is not deselected.
                if (groupingActive && selectedShapes.Count == 1 && hoveredObject == selectedShapes[0])
                {
                    return;
                }

                // The undo state is pushed straight onto undoStates before the selection changes,
                // so the group selection change can be undone. Redo states are left as they are.
                if (shouldAffectGroup)
                {
                    Vector3 preCameraPos = ReferenceManagerSplash.Instance.editorShapesCamera.transform.position;
                    Vector3 preCameraEuler = ReferenceManagerSplash.Instance.editorShapesCamera.transform.eulerAngles;
                    DesignEditorState designEditorState =
                        new DesignEditorState(shapeCanvas, selectedShapes, null, UndoRedoType.select, preCameraPos,
                            preCameraEuler, GetOptionScaleProportional(), PrecisionType.none,
                            shapeCanvas.editCanvasSaveInfo.lastChange, SocialManager.Instance.m_sUsername,
                            "");
                    shapeCanvas.undoStates.Add(designEditorState);
                }

                wasSelected = true;

                SelectOrDeselectShape(hoveredObject, shouldAffectGroup, ignoreGroupedShapes, true);

                if (isAnnotation)
                {
                    AnnotationsManager.Instance.MoveCameraToNote(hoveredObject.GetComponent<ViewShape>().dataModelShape.modelBase.shapeID, AnnotationsManager.Instance.OnCameraMoveToNoteComplete);
                }
            }
            else
            {
                // do not deselect while placing a bug
                if (PopupTutorials.Instance.PopupTutorialActive && PopupTutorials.Instance.ActiveTutorialName == "Bug catcher" && PopupTutorials.Instance.ActiveTutorialStep < 6)
                {
                    return;
                }

                // An empty click during grouping or snapping keeps the current selection.
                if (groupingActive || SnappingActive)
                {
                    return;
                }

                // wasSelected is set only if something was selected, so the deselect sound and
                // OnSelectionChanged fire only when the selection actually changes.
                if (selectedShapes.Count > 0)
                {
                    wasSelected = true;
                }

                selectedShapes.Clear();

                if (wasSelected)
                {
                    MasterAudio.PlaySoundAndForget("DeselectShape", 1, null, 0, null, null);
                }

                if (isTextSelected)
                {
                    TextPanelState.Instance.OnLayerSelect(null, false);
                }
            }

            // Once shapes are selected, the unselected moving list is dropped, so GetGroupKing
            // stops preferring its leader.
            if (selectedShapes.Count > 0 && unselectedObjectsMoving.Count > 0)
            {
                unselectedObjectsMoving.Clear();
            }

            if (wasSelected)
            {
                OnSelectionChanged();
            }
        }

        /// <summary>
        /// Focuses the orbit camera on a shape, or on its whole group if it has a group id. The
        /// orbit distance is the bounds diagonal plus additionalZoomOnFocus, so a box of size
        /// (3,4,0) gives 5 plus that margin.
        /// </summary>
        public void CentreCameraOnShape(GameObject shape)
        {
            ViewShape vs = shape.GetComponent<ViewShape>();
            CameraOrbit cameraOrbit = ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>();
            TweenTransform tweenCameraOrbit = ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<TweenTransform>();
            // The starting bounds come from a collider anywhere in the shape's hierarchy. Group
            // members below are read with GetComponent, so their collider must be on the member
            // object itself.
            Bounds bounds = shape.GetComponentInChildren<Collider>().bounds;
            if (vs != null && vs.dataModelShape.modelBase.groupUID != String.Empty)
            {
                foreach (KeyValuePair<int, GameObject> entry in Instance.shapeCanvas.ShapesDict)
                {
                    GameObject go = entry.Value;
                    if (go.GetComponent<ViewShape>().dataModelShape.modelBase.groupUID == vs.dataModelShape.modelBase.groupUID)
                    {
                        Bounds groupShapeBounds = go.GetComponent<Collider>().bounds;
                        // Adding both the min and max corners of each member's box grows the
                        // bounds to cover it. The clicked shape is matched again here, which
                        // leaves the result unchanged.
                        bounds.Encapsulate(groupShapeBounds.min);
                        bounds.Encapsulate(groupShapeBounds.max);
                    }
                }
            }
            MasterAudio.PlaySoundAndForget("Woosh", 1, null, 0, "Woosh3");
            Vector3 target = bounds.center;
            float distance = bounds.size.magnitude + additionalZoomOnFocus;
            cameraOrbit.SetTargetPosition(target, distance, tweenCameraOrbit);
        }
        #endregion
    }
}

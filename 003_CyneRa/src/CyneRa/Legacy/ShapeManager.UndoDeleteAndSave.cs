/*
 * Records undo and redo history for the shape canvas, deletes shapes with particle effects and
 * routes manual and automatic saving. Each AddToUndo overload pushes a state onto
 * shapeCanvas.undoStates, clears the redo list and stamps editCanvasSaveInfo.lastChange with the
 * current time. Undo and Redo hand off to the shape editor when it is open; otherwise they step
 * the canvas history, refresh buttons, selection and bounds, and for Shaper designs play an
 * annotation on the shape the step touched. Autosaving runs only when lastChange differs from
 * lastChangeSaveTime, and SetDesign, PrepareCanvasToSave and AutoSaveDesign keep that field in
 * step.
 */
using DarkTonic.MasterAudio;
using DataModel;
using CyneRa.Common;
using CyneRa.PrintCheck;
using MCut_Dotnet;
using Newtonsoft.Json;
using Obvious.Soap;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CyneRa.Legacy
{
    public partial class ShapeManager : MonoBehaviour
    {
        /// <summary>
        /// Builds a design-level state from the mesh type, colour and the editor camera's position
        /// and rotation. The state takes the previous lastChange before it is overwritten at the
        /// end, so undoing can restore that older stamp. Nothing is recorded in image-maker mode.
        /// </summary>
        public void AddToUndo(MeshType meshType, Color colour)
        {
            if (SocialManager.Instance.isImageMaker)
            {
                return;
            }

            var eyeEditorCamPos = ReferenceManagerSplash.Instance.editorShapesCamera.transform.position;
            var eyeEditorCamRot = ReferenceManagerSplash.Instance.editorShapesCamera.transform.eulerAngles;

            DesignEditorState designEditorState = new DesignEditorState(meshType, colour,
                eyeEditorCamPos, eyeEditorCamRot,
                shapeCanvas.editCanvasSaveInfo.lastChange, SocialManager.Instance.m_sUsername);
            shapeCanvas.undoStates.Add(designEditorState);
            // A new action makes any redo history stale, so it is dropped.
            shapeCanvas.redoStates.Clear();

            // Undo is now available, so the hero editor's undo shields are hidden; redo was just
            // cleared, so its redo shields are shown.
            foreach (var shield in HeroEditor.Instance.undoButtonShields)
            {
                shield.SetActive(false);
            }

            foreach (var shield in HeroEditor.Instance.redoButtonShields)
            {
                shield.SetActive(true);
            }

            // Any value here that differs from lastChangeSaveTime makes the next AutoSaveDesign
            // run.
            shapeCanvas.editCanvasSaveInfo.lastChange = DateTime.Now.Ticks;
        }

        /// <summary>
        /// Same bookkeeping as the mesh and colour overload, but the state is built from a hero
        /// data model and holds no camera pose.
        /// </summary>
        public void AddToUndo(DataModelHero dataModelHero)
        {
            if (SocialManager.Instance.isImageMaker)
            {
                return;
            }

            DesignEditorState designEditorState = new DesignEditorState(dataModelHero,
                shapeCanvas.editCanvasSaveInfo.lastChange, SocialManager.Instance.m_sUsername);
            shapeCanvas.undoStates.Add(designEditorState);
            shapeCanvas.redoStates.Clear();

            foreach (var shield in HeroEditor.Instance.undoButtonShields)
            {
                shield.SetActive(false);
            }

            foreach (var shield in HeroEditor.Instance.redoButtonShields)
            {
                shield.SetActive(true);
            }

            shapeCanvas.editCanvasSaveInfo.lastChange = DateTime.Now.Ticks;
        }
        
        /// <summary>
        /// Steps back one state. The shape editor keeps its own history, and the true argument
        /// there selects undo rather than redo.
        /// </summary>
        public void Undo()
        {
            if (ShapeEditor.IsShapeEditorEnabled)
            {
                ShapeEditor.Instance.UndoRedo(true);
                return;
            }
            
            if (GetDesign() != null && GetDesign().designType == EnuDesignType.Hero)
            {
                HeroEditor.Instance.HideDeleteOnHeroParts();
            }

            // Undo is ignored while a boolean mode is set or grouping is active, and in that case
            // the buttons and selection are not refreshed either.
            if (booleanMode != 0 || groupingActive)
            {
                return;
            }

            bool isReplaying = DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.showReplay ||
                             DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.showReplay;
            shapeCanvas.Undo(null, isReplaying, true);


            // The canvas has changed, so button shields, the selection list, the selection bounds
            // and the mode are brought up to date in that order.
            HeroEditor.Instance.RefreshUndoRedoClearButtons();
            RefreshUndoRedoClearButtons();
            UpdateSelectedShapes();
            CalculateBounds();
            EvaluateMode();

            // After an undo, the state that was undone sits last in redoStates. The ID of its last
            // shape state finds the shape to annotate with that state's action type. When no shape
            // matches that ID, no annotation runs.
            if (GetDesign() != null && GetDesign().designType == EnuDesignType.Shaper && shapeCanvas.redoStates.Count > 0 &&
                shapeCanvas.redoStates.Last().shapeStatesList != null && shapeCanvas.redoStates.Last().shapeStatesList.Count > 0)
            {
                DesignEditorState redoState = shapeCanvas.redoStates.Last();
                if (redoState != null && redoState.shapeStatesList != null)
                {
                    UndoRedoState lastUndoState = redoState.shapeStatesList.Last();
                    if (lastUndoState != null)
                    {
                        int uniqueID = lastUndoState.shapeID;
                        ViewShape lastDone = GetViewShapeByID(uniqueID);
                        UndoRedoType action = shapeCanvas.redoStates.Last().actionType;
                        if (lastDone != null)
                        {
                            StartCoroutine(AnnotationsManager.Instance.cUndoRedoAnnotation(lastDone, action));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of Undo. It has no boolean or grouping guard, and it does not call EvaluateMode.
        /// </summary>
        public void Redo()
        {
            if (ShapeEditor.IsShapeEditorEnabled)
            {
                ShapeEditor.Instance.UndoRedo(false);
                return;
            }
            
            if (GetDesign() != null && GetDesign().designType == EnuDesignType.Hero)
            {
                HeroEditor.Instance.HideDeleteOnHeroParts();
            }

            bool isReplaying = DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.showReplay;
            shapeCanvas.Redo(null, isReplaying, true);
            HeroEditor.Instance.RefreshUndoRedoClearButtons();
            RefreshUndoRedoClearButtons();
            UpdateSelectedShapes();
            CalculateBounds();

            // After a redo, the state that was reapplied sits last in undoStates, so the
            // annotation is taken from there.
            if (GetDesign() != null && GetDesign().designType == EnuDesignType.Shaper && shapeCanvas.undoStates != null && shapeCanvas.undoStates.Count > 0)
            {
                DesignEditorState undoState = shapeCanvas.undoStates.Last();
                if (undoState.shapeStatesList != null && undoState.shapeStatesList.Count > 0)
                {
                    UndoRedoState lastUndoState = undoState.shapeStatesList.Last();
                    if (lastUndoState != null)
                    {
                        int uniqueID = lastUndoState.shapeID;
                        ViewShape lastDone = GetViewShapeByID(uniqueID);
                        if (lastDone != null)
                        {
                            UndoRedoType action = shapeCanvas.undoStates.Last().actionType;
                            StartCoroutine(AnnotationsManager.Instance.cUndoRedoAnnotation(lastDone, action));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Drops selected objects that are no longer among the canvas shapes, for example after an
        /// undo removed them. The loop runs backwards so RemoveAt does not shift entries that have
        /// not been checked yet.
        /// </summary>
        void UpdateSelectedShapes()
        {
            for (int index = selectedShapes.Count - 1; index >= 0; index--)
            {
                if (!shapeCanvas.ShapesDict.ContainsValue(selectedShapes[index]))
                {
                    selectedShapes.RemoveAt(index);
                }
            }

            if (isTextSelected)
            {
                FindAndSelectTextLayer();
            }

            OnSelectionChanged();
        }

        /// <summary>
        /// An active shield blocks its button. Undo is blocked when its list is empty, and redo
        /// likewise. Clear is blocked on an empty design, and finish is blocked on an empty design
        /// or while learn mode is in progress.
        /// </summary>
        public void RefreshUndoRedoClearButtons()
        {
            ReferenceManagerStart.Instance.shapePanelManager.undoButtonShield.SetActive(shapeCanvas.undoStates.Count == 0);
            ReferenceManagerStart.Instance.shapePanelManager.redoButtonShield.SetActive(shapeCanvas.redoStates.Count == 0);
            bool designEmpty = DesignManager.Instance.DesignIsEmpty(shapeCanvas.editCanvasSaveInfo);
            ReferenceManagerStart.Instance.shapePanelManager.clearButtonShield.SetActive(designEmpty);
            ReferenceManagerStart.Instance.shapePanelManager.finishButtonShield.SetActive(designEmpty || ReplayManager.Instance.LearnModeInProgress());
        }

        /// <summary>
        /// Moves the ground particle to pos and scales it uniformly by duration times 7; a duration
        /// of 0.5 gives a scale of 3.5. Playback starts only if it is not already running, so
        /// repeated calls just move and rescale it.
        /// </summary>
        public void ElectrifyShape(Vector3 pos, float duration)
        {
            groundParticle.transform.position = pos;
            groundParticle.transform.localScale = Vector3.one * duration * 7f;
            if (!groundParticle.isPlaying)
            {
                groundParticle.Play();
            }
        }

        /// <summary>
        /// Clear removes the particles still alive, so nothing lingers after Stop.
        /// </summary>
        public void StopParticle()
        {
            if (groundParticle == null)
            {
                return;
            }

            groundParticle.Stop();
            groundParticle.Clear();
        }

        /// <summary>
        /// Acts only when the ray hits a shape that is already selected. DeleteShape then removes
        /// the whole selection, not only the shape under the cursor.
        /// </summary>
        public void DeleteShapeAtMousePosition(Vector3 mousePos)
        {
            Transform shapeTransform;
            Vector3 hitPoint;

            if (IsMouseOverCanvas(mousePos, out shapeTransform, out hitPoint, false))
            {
                if (shapeTransform != null && selectedShapes.Contains(shapeTransform.gameObject))
                {
                    if (boltParticle != null)
                    {
                        boltParticle.Stop();
                        boltParticle.transform.position = hitPoint;
                        boltParticle.Play();
                    }

                    if (selectedShapes.Contains(shapeTransform.gameObject))
                    {
                        DeleteShape();
                    }

                    anyActionMade = true;

                    if (groundParticle != null)
                    {
                        groundParticle.Stop();
                    }
                }
            }
        }

        /// <summary>
        /// Repositions the bolt effect, sizes it to the current selection and restarts it, so a
        /// running burst is cut short.
        /// </summary>
        public void ExplodeAtPosition(Vector3 point)
        {
            if (boltParticle != null)
            {
                boltParticle.Stop();
                boltParticle.transform.position = point;
                ScaleParticle();
                boltParticle.Play();
            }
        }

        /// <summary>
        /// All three values come from the diagonal length of currentSelectionBounds. For a bounds
        /// size of (3,4,0) the length is 5, which gives a start speed and Z size of 5 and a speed
        /// modifier of 0.075.
        /// </summary>
        public void ScaleParticle()
        {
            var main = boltParticle.main;
            main.startSpeedMultiplier = currentSelectionBounds.size.magnitude;
            main.startSizeZMultiplier = currentSelectionBounds.size.magnitude;
            var vol = boltParticle.velocityOverLifetime;
            vol.speedModifierMultiplier = currentSelectionBounds.size.magnitude * 0.015f;
        }

        /// <summary>
        /// Deletes every selected shape along with the source shapes they were built from, unless
        /// other shapes still use those sources. With deletingAll, the action bracketing, the sound
        /// and the per-shape explosions are skipped, because the caller plays its own effect.
        /// addToUndo false removes the shapes without a history entry.
        /// </summary>
        public void DeleteShape(bool bDelete = true, bool deletingAll = false, bool addToUndo = true)
        {
            if (!bDelete || selectedShapes.Count == 0)
            {
                return;
            }

            if (!deletingAll)
            {
                ActionBegun(true);
            }

            List<GameObject> shapesToDelete = new List<GameObject>();
            bool wasAnAnnotation = false;
            if (!deletingAll)
            {
                MasterAudio.PlaySoundAndForget("DeleteShape");
            }

            foreach (var item in selectedShapes)
            {
                var vsh = item.GetComponent<ViewShape>();

                if (!deletingAll)
                {
                    // Only a group's king or an ungrouped shape explodes, so a selected group
                    // produces a single burst.
                    if (vsh.dataModelShape.modelBase.isGroupKing || vsh.dataModelShape.modelBase.groupUID == string.Empty)
                    {
                        ExplodeAtPosition(vsh.transform.localToWorldMatrix.MultiplyPoint(vsh.meshForDisplay.bounds.center));
                    }
                }

                if (vsh.dataModelShape.modelBase.isAnnotation)
                {
                    ReferenceManagerStart.Instance.presentationPanel.NoteDeleted(vsh.dataModelShape.modelBase.shapeID);
                    if (!wasAnAnnotation)
                    {
                        wasAnAnnotation = true;
                    }
                }

                // For a shape built from other shapes, the shape IDs that created it are gathered.
                // Any of those IDs that an unselected shape not merged by a boolean also lists as
                // a creator is immune. For example, if selected C was made from A and B and
                // unselected D was also made from B, then B is kept and A is deleted.
                if (vsh != null && vsh.dataModelShape.modelBase.createdByShapes != null && vsh.dataModelShape.modelBase.createdByShapes.Count > 0)
                {
                    List<int> parentShapes = new List<int>();
                    List<int> immuneShapes = new List<int>();

                    vsh.dataModelShape.GetCreatingShapes(
                        ref parentShapes,
                        shapeCanvas.GetMCutShapeCreationInfo(vsh.dataModelShape, out _)
                    );

                    foreach (int parentShapeId in parentShapes)
                    {
                        foreach (KeyValuePair<int, GameObject> shapeEntry in Instance.shapeCanvas.ShapesDict)
                        {
                            GameObject shape = shapeEntry.Value;

                            if (!selectedShapes.Contains(shape))
                            {
                                var otherVsh = shape.GetComponent<ViewShape>();

                                if (otherVsh != null && !otherVsh.dataModelShape.modelBase.wasMergedByBoolean && otherVsh.dataModelShape.modelBase.createdByShapes != null)
                                {
                                    otherVsh.dataModelShape.GetCreatingShapes(
                                        ref immuneShapes,
                                        shapeCanvas.GetMCutShapeCreationInfo(otherVsh.dataModelShape, out _)
                                    );
                                }
                            }
                        }
                    }

                    foreach (int immuneShapeId in immuneShapes)
                    {
                        parentShapes.Remove(immuneShapeId);
                    }

                    foreach (int parentShapeId in parentShapes)
                    {
                        GameObject shapeById = GetShapeById(parentShapeId);
                        // Selected shapes are added in one batch afterwards, so they are skipped
                        // here, and duplicates are avoided when several selected shapes share a
                        // source.
                        if (!selectedShapes.Contains(shapeById) && !shapesToDelete.Contains(shapeById))
                        {
                            shapesToDelete.Add(shapeById);
                        }
                    }
                }
            }

            // Source shapes come first in the list, followed by the selection; the undo entry and
            // the removal both use this combined list.
            shapesToDelete.AddRange(selectedShapes);

            if (addToUndo)
            {
                // When a whole design that has a parent UID is cleared, the UID moves into the
                // undo entry and the canvas no longer refers to the parent.
                if (deletingAll && shapeCanvas.editCanvasSaveInfo.parentUID != "")
                {
                    AddToUndo(shapesToDelete, UndoRedoType.Delete, shapeCanvas.editCanvasSaveInfo.parentUID);
                    shapeCanvas.editCanvasSaveInfo.parentUID = "";
                }
                else
                {
                    AddToUndo(shapesToDelete, UndoRedoType.Delete);
                }
            }

            // Warnings are checked before removal, while the objects still exist.
            if (WarningManager.Instance != null)
            {
                foreach (var go in shapesToDelete)
                {
                    WarningManager.Instance.CheckObjectForWarnings(go, true, false);
                }
            }

            // Listeners get the list before the loop below empties it.
            OnShapesToBeDeleted?.Invoke(shapesToDelete);

            // The list is consumed from the front until it is empty, and each object is handed to
            // the canvas to remove.
            while (shapesToDelete.Count > 0)
            {
                GameObject targetShapeObject = shapesToDelete[0];
                shapesToDelete.Remove(targetShapeObject);
                shapeCanvas.RemoveShape(targetShapeObject);
            }

            selectedShapes.Clear();

            if (wasAnAnnotation)
            {
                ReferenceManagerStart.Instance.presentationPanel.UpdateBadge();
            }

            // Deleting during step 3 or 4 of this named popup tutorial counts as catching the bug.
            if (PopupTutorials.Instance.PopupTutorialActive && PopupTutorials.Instance.ActiveTutorialName == "Bug catcher")
            {
                if (PopupTutorials.Instance.ActiveTutorialStep == 3 || PopupTutorials.Instance.ActiveTutorialStep == 4)
                {
                    PopupTutorials.Instance.DeletedBug();
                }
            }

            if (isTextSelected)
            {
                TextPanelState.Instance.OnLayerSelect(null);
            }

            OnSelectionChanged();
            DesignManager.Instance.UpdateDynamicTabButtonShields();
            PrintCheckFSM.Instance.printPanel.UpdateFloatingShapeCounts();

            // A full clear leaves the action bracketing to its caller, so only a normal delete is
            // reported as a Delete action.
            if (!deletingAll)
            {
                currentShapeAction = ShapeActionType.Delete;
                ActionComplete(false);
            }

            OnShapeDeleteComplete?.Invoke();
        }

        /// <summary>
        /// Removes the given objects straight from the canvas collections with an explosion each,
        /// but adds no undo entry and fires no delete events. The caller's list is emptied. A null
        /// entry is still removed from ShapesInCanvas but otherwise skipped.
        /// </summary>
        public void DeleteGivenShape(List<GameObject> shapesToDelete)
        {
            if (shapesToDelete != null && shapesToDelete.Count > 0)
            {
                ActionBegun(false);

                while (shapesToDelete.Count != 0)
                {
                    GameObject targetShape = shapesToDelete[0];
                    shapesToDelete.Remove(targetShape);
                    shapeCanvas.ShapesInCanvas.Remove(targetShape);

                    if (targetShape != null)
                    {
                        var vsh = targetShape.GetComponent<ViewShape>();
                        ExplodeAtPosition(targetShape.transform.localToWorldMatrix.MultiplyPoint(vsh.meshForDisplay.bounds.center));
                        shapeCanvas.dataShapes.Remove(vsh.dataModelShape);
                        shapeCanvas.ShapesDict.Remove(vsh.dataModelShape.modelBase.shapeID);
                        selectedShapes.Remove(targetShape);
                        Destroy(targetShape);
                    }
                }

                if (PopupTutorials.Instance.PopupTutorialActive && PopupTutorials.Instance.ActiveTutorialName == "Bug catcher")
                {
                    if (PopupTutorials.Instance.ActiveTutorialStep == 3 || PopupTutorials.Instance.ActiveTutorialStep == 4)
                    {
                        PopupTutorials.Instance.DeletedBug();
                    }
                }

                if (isTextSelected)
                {
                    TextPanelState.Instance.OnLayerSelect(null);
                }

                OnSelectionChanged();
                ActionComplete(false);
            }
        }

        /// <summary>
        /// Same direct removal as DeleteGivenShape, but without effects, without action bracketing
        /// and without the tutorial check. The caller's list is emptied here too.
        /// </summary>
        public void DeleteGivenShapesInternal(List<ViewShape> shapesToDelete)
        {
            if (shapesToDelete != null && shapesToDelete.Count > 0)
            {
                while (shapesToDelete.Count != 0)
                {
                    ViewShape vsh = shapesToDelete[0];
                    shapesToDelete.Remove(vsh);

                    if (vsh != null)
                    {
                        shapeCanvas.ShapesInCanvas.Remove(vsh.gameObject);
                        shapeCanvas.dataShapes.Remove(vsh.dataModelShape);
                        shapeCanvas.ShapesDict.Remove(vsh.dataModelShape.modelBase.shapeID);
                        selectedShapes.Remove(vsh.gameObject);
                        Destroy(vsh.gameObject);
                    }
                }

                if (isTextSelected)
                {
                    TextPanelState.Instance.OnLayerSelect(null);
                }

                OnSelectionChanged();
            }
        }

        /// <summary>
        /// Clears the canvas by selecting every shape and calling DeleteShape with deletingAll, so
        /// the clear stays undoable. The explosion is centred on the edited hero part's parent
        /// transform, or on a fixed point otherwise, and shakes the editor camera for 1.5 seconds.
        /// </summary>
        public void DeleteAllShapes(bool explode = true)
        {
            if (!SocialManager.Instance.isImageMaker && explode)
            {
                if (HeroEditor.Instance.inPartSubedit)
                {
                    this.explodeParticle.transform.position = HeroEditor.Instance.GetPartParentTransform(HeroEditor.Instance.heroPartEditingType).position;
                }
                else
                {
                    this.explodeParticle.transform.position = new Vector3(0, 2.5f, -2.1f);
                }
                this.explodeParticle.Play();

                iTween.ShakePosition(ReferenceManagerSplash.Instance.editorShapesCamera.gameObject, iTween.Hash("amount", Vector3.one * 2, "time", 1.5f));
            }

            // The selection is replaced with a fresh list of every canvas shape, so DeleteShape
            // removes them all.
            selectedShapes = shapeCanvas.ShapesDict.Values.ToList();
            DeleteShape(true, true);
            ShapePanelManager.Instance.clearButtonShield.SetActive(true);
            ShapePanelManager.Instance.finishButtonShield.SetActive(true);
            // After a full clear, the design counts as having no user action.
            anyActionMade = false;
        }

        public DesignInfo GetDesign()
        {
            return shapeCanvas.GetDesign();
        }

        /// <summary>
        /// Returns NoModule when there is no canvas or no design, so callers never get a null.
        /// </summary>
        public EnuDesignType GetDesignType()
        {
            if (shapeCanvas != null && shapeCanvas.GetDesign() != null)
            {
                return shapeCanvas.GetDesign().designType;
            }
            return EnuDesignType.NoModule;
        }

        /// <summary>
        /// Syncing lastChangeSaveTime with the loaded design keeps a design that was just loaded
        /// from autosaving before any edit.
        /// </summary>
        public void SetDesign(DesignInfo newDesign)
        {
            shapeCanvas.SetDesign(newDesign);

            lastChangeSaveTime = newDesign.lastChange;
        }

        /// <summary>
        /// Deselects before the canvas prepares its data, then records the saved stamp so autosave
        /// will not repeat the save. Unsaved shape-editor edits are discarded.
        /// </summary>
        public void PrepareCanvasToSave()
        {
            DeselectAllShapes();

            shapeCanvas.PrepareCanvasToSave();

            lastChangeSaveTime = shapeCanvas.editCanvasSaveInfo.lastChange;

            if (ShapeEditor.IsShapeEditorEnabled)
            {
                ShapeEditor.Instance.DiscardChanges();
            }
        }

        /// <summary>
        /// Prepares the canvas first, then a coroutine takes the snapshot and saves.
        /// </summary>
        public void SaveCanvas(bool leaveEditor, bool fromNotification = false, UIButtonSelectable fromTab = null, bool openSettings = false)
        {
            PrepareCanvasToSave();

            StartCoroutine(GetSnapshotAndSave(leaveEditor, fromNotification, fromTab: fromTab, goToSettings: openSettings));
        }

        public void AutoSaveDesignLocal()
        {
            AutoSaveDesign(true);
        }

        public void AutoSaveDesign()
        {
            AutoSaveDesign(false);
        }

        /// <summary>
        /// Saves on quit only when the editor is enabled and not in image-maker mode; the guards in
        /// AutoSaveDesign still apply.
        /// </summary>
        private void OnApplicationQuit()
        {
            if (Instance.isEditorEnabled && !SocialManager.Instance.isImageMaker)
            {
                AutoSaveDesign();
            }
        }

        /// <summary>
        /// localOnly is passed straight to the canvas save.
        /// </summary>
        public void AutoSaveDesign(bool localOnly)
        {
            // Nothing is saved without a canvas and its design, nor when nothing changed since the
            // last save, in a game's tutorial, behind the completion panel or on a design that is
            // not editable.
            if (shapeCanvas == null || shapeCanvas.editCanvasSaveInfo == null ||
                (shapeCanvas.editCanvasSaveInfo.lastChange == lastChangeSaveTime) ||
                (GameMaker.Instance.ActiveGame != null && GameMaker.Instance.ActiveGame.tutorial) ||
                CompleteStepsHandler.Instance.completeMasterPanel.activeSelf ||
                !DesignManager.Instance.ShouldBeEditable())
            {
                return;
            }

            shapeCanvas.AutoSaveDesign(localOnly);

            // Records the saved stamp and design ID, and flags that a snapshot is still needed for
            // this save.
            lastChangeSaveTime = shapeCanvas.editCanvasSaveInfo.lastChange;
            lastEditedDesignId = shapeCanvas.editCanvasSaveInfo.globalUID;
            needsASnapshot = true;
        }

        /// <summary>
        /// Forwards to the overload that takes save info, using the canvas's current
        /// editCanvasSaveInfo, and waits for it to finish.
        /// </summary>
        public IEnumerator GetSnapshotAndSave(bool leaveEditor, bool fromNotification = false, bool flash = false, bool fullScreen = false, bool openProfile = false, UIButtonSelectable fromTab = null, bool goToSettings = false, DataModelMesh _mesh = null, DesignInfo _costumeDesign = null)
        {
            yield return GetSnapshotAndSave(shapeCanvas.editCanvasSaveInfo, leaveEditor, fromNotification, flash, fullScreen, openProfile, fromTab, goToSettings, _mesh, _costumeDesign);
        }
    }
}

/*
 * Runs the step-by-step replay of a design and its learn mode over two step lists on the replayer
 * canvas, undoStates and redoStates, plus the user's own canvas on ShapeManager. New steps are
 * appended to the replayer's redo list and followed at once by NextStep. SetStartEndIndex sets
 * _startIdx from the first split (editTransform) state. ResetReplayer later rewinds every step and
 * replays forward to that index, locking the shapes shown there. ResetLearnMode clears the user's
 * work and leaves no step current, and GoBackOneStep undoes the user's canvas to the last matched
 * step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DataModel;
using CyneRa.Common.InputSystem;
using CyneRa.Utilities;
using MEC;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace CyneRa.Legacy
{
    public partial class ReplayManager : MonoBehaviour
    {
        /// <summary>
        /// Unity coroutine that waits two seconds of scaled game time before switching the replayer
        /// UI to the learn-finish page.
        /// </summary>
        private IEnumerator cPauseAndShowComplete()
        {
            yield return new WaitForSeconds(2f);
            _replayerUIManager.SetReplayerUIPage(ReplayerUIPage.LearnFinishUI, true);
        }

        /// <summary>
        /// Only the first case that holds runs, in this order of precedence. A part being painted
        /// or sub-edited goes back, and an open mesh title panel completes the new part. An
        /// advanced challenge ends the replay and completes the design, and a home-page camera
        /// switches to the editor cameras and lighting. Otherwise play stops and either boolean
        /// mode is cancelled or the editor is left.
        /// </summary>
        public void FinishAndExit()
        {
            if (HeroEditor.Instance._painting || HeroEditor.Instance.inPartSubedit)
            {
                HeroEditor.Instance.CustomPartBackButtonPressed();
            }
            else if (HeroEditor.Instance.meshTitlePanel.activeSelf)
            {
                HeroEditor.Instance.CompleteNewPart();
            }
            else if (ChallengeManager.Instance.activeChallenge != null && ChallengeManager.Instance.activeChallenge.challengeType == Challenge.ChallengeType.advanced)
            {
                EndReplay(true);
                DesignManager.Instance.CompleteDesignButtonPressed();
            }
            else if (ReferenceManagerStart.Instance.homePageCamera.enabled)
            {
                EventManager.EnableHomeScreenCameras(false, false, false, false);
                EventManager.EnableEditorCameras(true);
                ReferenceManagerSplash.Instance.cameraCubeController.SetActive(true);
                ReferenceManagerEditor.Instance.directionalLighting.SetActive(true);
                ReferenceManagerStart.Instance.heroPanel.SetActive(true);
                HeroEditor.Instance.ReselectSelectedSlot();
            }
            else
            {
                // Fallback case: a game in the Playing state is set Inactive first. Then an active
                // boolean operation is cancelled instead of leaving the editor.
                if (GameMaker.Instance.gameState == GameState.Playing)
                    GameMaker.Instance.SetState(GameState.Inactive);

                if (ShapeManager.Instance.booleanMode != ModifierType.None)
                {
                    ShapeManager.Instance.CancelBoolean(true);
                }
                else
                {
                    // The editor is left only while the complete-steps master panel is not active
                    // in the hierarchy. The back-button analytics event is logged only when a
                    // design is loaded.
                    if (!CompleteStepsHandler.Instance.completeMasterPanel.activeInHierarchy)
                    {
                        if (ShapeManager.Instance.GetDesign() != null)
                            AnalyticsManager.Instance.LogEvent(ShapeManager.Instance.GetFriendlyModuleName(ShapeManager.Instance.GetDesign().designType) + ":Button:Back");

                        DesignManager.Instance.LeaveEditor();
                    }
                }
            }
        }

        public void ShowCurrentComment()
        {
            // Overwrite makes MEC kill a pending coroutine with the same tag before starting this
            // one. Repeated calls within the delay therefore show one comment, timed from the last
            // call.
            Timing.RunCoroutineSingleton(_ShowCommentAfterPauseIEum(), "cShowCommentAfterPause", SingletonBehavior.Overwrite);
        }

        private IEnumerator<float> _ShowCommentAfterPauseIEum()
        {
            // The text is read after the 1.25 second wait, so if the current step changes during
            // the pause, the newer step's comment is shown.
            yield return Timing.WaitForSeconds(1.25f);
            ShowComment(CurrentReplayerState.text);
        }

        public void ShowComment(string text)
        {
            _replayerUIManager.ShowComment(text);
        }

        /// <summary>
        /// Splits are the editTransform states in either list. The label hides when there are one
        /// or none. Moving forward, it hides when the redo list holds exactly one split; moving
        /// back, when the undo list holds exactly two. Example: with three splits, two in undo and
        /// one in redo, it hides in either direction.
        /// </summary>
        public void ShowSplitLabel(bool forward)
        {
            bool show = true;

            if (GetNumberOfSplits() <= 1)
            {
                // Hide split label as there's only one (or none) so nothing to move between
                show = false;
            }
            else if (forward)
            {
                if (ReplayerShapeCanvas.redoStates.Where(x => x.actionType == UndoRedoType.editTransform).Count() == 1)
                {
                    // Moving forwards and the next split is the last one in the redo stack, so hide the split label
                    show = false;
                }
            }
            else
            {
                if (ReplayerShapeCanvas.undoStates.Where(x => x.actionType == UndoRedoType.editTransform).Count() == 2)
                {
                    // Moving backwards and the previous split is the first one in the undo stack, so hide the split label
                    show = false;
                }
            }

            _replayerUIManager.GetLearnUI().ShowSplitLabel(show);
        }

        /// <summary>
        /// Total number of split (editTransform) states across the replayer's undo and redo lists;
        /// ShowSplitLabel and InsertReplayStep both test it.
        /// </summary>
        private int GetNumberOfSplits()
        {
            return ReplayerShapeCanvas.undoStates.Where(x => x.actionType == UndoRedoType.editTransform).Count() + ReplayerShapeCanvas.redoStates.Where(x => x.actionType == UndoRedoType.editTransform).Count();
        }

        /// <summary>
        /// Builds a new step, appends it to the replayer's redo list, runs NextStep(true) straight
        /// after and sets alteredSteps. A storeComment step carries the comment text plus the
        /// editor camera's current position and euler angles. Every other type carries only the
        /// type and the username.
        /// </summary>
        public void InsertReplayStep(UndoRedoType type, string comment = "")
        {
            // Before a new split goes in, one existing split is removed: the first editTransform
            // in the undo list if there is one, otherwise the first in the redo list. Example:
            // with one split in redo, inserting another removes it, so the count stays at one.
            if (type == UndoRedoType.editTransform && GetNumberOfSplits() > 0)
            {
                if (ReplayerShapeCanvas.undoStates.Exists(x => x.actionType == UndoRedoType.editTransform))
                {
                    DesignEditorState split = ReplayerShapeCanvas.undoStates.Where(x => x.actionType == UndoRedoType.editTransform).FirstOrDefault();
                    ReplayerShapeCanvas.undoStates.Remove(split);
                }
                else if (ReplayerShapeCanvas.redoStates.Exists(x => x.actionType == UndoRedoType.editTransform))
                {
                    DesignEditorState split = ReplayerShapeCanvas.redoStates.Where(x => x.actionType == UndoRedoType.editTransform).FirstOrDefault();
                    ReplayerShapeCanvas.redoStates.Remove(split);
                }
            }

            // Camera position and angles are captured here but used only by the storeComment
            // constructor.
            var cameraPos = ReferenceManagerSplash.Instance.editorShapesCamera.transform.position;
            var cameraDir = ReferenceManagerSplash.Instance.editorShapesCamera.transform.eulerAngles;

            var design = type == UndoRedoType.storeComment ? new DesignEditorState(type, comment, SocialManager.Instance.m_sUsername, cameraPos, cameraDir) : new DesignEditorState(type, SocialManager.Instance.m_sUsername);
            ReplayerShapeCanvas.redoStates.Add(design);
            NextStep(true);

            alteredSteps = true;
        }

        /// <summary>
        /// Acts only when the current step is a changeShapeColour step; with no current step or any
        /// other type it returns without change. The new state is built from that step's shape
        /// states list, camera position and direction, and username. It is then appended and
        /// advanced over as in InsertReplayStep.
        /// </summary>
        public void InsertColourReplayStep()
        {
            if (CurrentReplayerState == null || CurrentReplayerState.actionType != UndoRedoType.changeShapeColour)
                return;

            var design = new DesignEditorState(CurrentReplayerState.shapeStatesList, CurrentReplayerState.cameraPos, CurrentReplayerState.cameraDir, CurrentReplayerState.username);
            ReplayerShapeCanvas.redoStates.Add(design);
            NextStep(true);

            alteredSteps = true;
        }

        /// <summary>
        /// Sets _startIdx, which ResetReplayer reads. Because &amp;&amp; binds tighter than ||, the
        /// second branch runs for an admin show replay or for any match replay; for other load
        /// reasons _startIdx keeps its value. Practice strips comment and split states and sets -1,
        /// so ResetReplayer starts at the very beginning. They are stripped from the redo list when
        /// it has entries, else from the undo list.
        /// </summary>
        public void SetStartEndIndex()
        {
            // Practice - Set index manually
            if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.showReplay && !adminMode)
            {
                if (ReplayerShapeCanvas.redoStates.Count > 0)
                {
                    ReplayerShapeCanvas.redoStates.RemoveAll(x => x.actionType == UndoRedoType.storeComment || x.actionType == UndoRedoType.editTransform); // Can't proceed to comments or moves
                }
                else
                {
                    ReplayerShapeCanvas.undoStates.RemoveAll(x => x.actionType == UndoRedoType.storeComment || x.actionType == UndoRedoType.editTransform); // Can't proceed to comments or moves
                }

                _startIdx = -1;
            }
            // Show (admin) and Match - Set index automatically
            else if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.showReplay && adminMode || DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.matchReplay)
            {
                if (ReplayerShapeCanvas.redoStates.Count > 0)
                {
                    if (ReplayerShapeCanvas.redoStates.Where(x => x.actionType == UndoRedoType.editTransform).FirstOrDefault() != null)
                    {
                        // The start index is one past the first split. For a redo list [A, B,
                        // split, C] it is 2 + 1 = 3, and ResetReplayer then steps forward until
                        // the undo list holds 4 states. The redo list is searched when non-empty,
                        // else the undo list; with no split the index is -1.
                        _startIdx = ReplayerShapeCanvas.redoStates.IndexOf(ReplayerShapeCanvas.redoStates.Where(x => x.actionType == UndoRedoType.editTransform).First()) + 1;
                    }
                    else
                    {
                        _startIdx = -1;
                    }
                }
                else
                {
                    if (ReplayerShapeCanvas.undoStates.Where(x => x.actionType == UndoRedoType.editTransform).FirstOrDefault() != null)
                    {
                        _startIdx = ReplayerShapeCanvas.undoStates.IndexOf(ReplayerShapeCanvas.undoStates.Where(x => x.actionType == UndoRedoType.editTransform).First()) + 1;
                    }
                    else
                    {
                        _startIdx = -1;
                    }
                }
            }
        }

        /// <summary>
        /// Rewinds via ResetReplayer, makes the displayed design the selected one, moves its
        /// ViewShape children onto the "Shapes" layer, and marks loading done and watched from the
        /// beginning.
        /// </summary>
        public void LoadAndRewindSteps()
        {
            ResetReplayer();

            AnalyticsManager.Instance.LogEvent("Design:Replay:Start");

            DesignManager.Instance.selectedDesign = display.displayedDesign;

            // Iterating a Transform visits only direct children, so deeper descendants keep their
            // layer.
            foreach (Transform child in display.transform)
            {
                if (child.GetComponent<ViewShape>() != null)
                    child.gameObject.layer = LayerMask.NameToLayer("Shapes");
            }

            HasLoadedAndInitialized = true;

            watchedFromBeginning = true;
        }

        /// <summary>
        /// Wipes the user's shapes and both of the user canvas's lists, clears shape links, moves
        /// the commenter avatar off screen and restores lives. It then plays every remaining
        /// replayer step with NextStep(false) before the current step is cleared. Finally it shows
        /// all shapes, puts the editor camera back to the design's stored view and reinitialises
        /// the UI page.
        /// </summary>
        public void ResetLearnMode()
        {
            ShapeManager.Instance.DeleteAllShapes(false);
            ShapeManager.Instance.shapeCanvas.undoStates.Clear();
            ShapeManager.Instance.shapeCanvas.redoStates.Clear();

            ReferenceManagerStart.Instance.panelShield.SetActive(false);

            shapeLinks.Clear();
            if (this.ReplayerUIManager.GetLearnUI().commenterObject != null)
            {
                this.ReplayerUIManager.GetLearnUI().commenterObject.transform.position = HeroEditor.Instance.avatarOffScreenTransform.position;
            }

            lives = startingLives;
            while (HasNextStep())
            {
                NextStep(false);
            }
            // As after the design's load, no step is current and the lesson waits for its start, which rewinds the steps
            // (the last step's shapes leave the canvas) and begins at the first.
            CurrentReplayerState = null;
            HasLoadedAndInitialized = false;

            ShowAllShapes();

            // With zoom at 1, the local position is the design's stored camera position unchanged.
            // CameraOrbit's UpdateInternalValues is called only after position, angles and field
            // of view are all set.
            var zoom = 1f;
            ReferenceManagerSplash.Instance.editorShapesCamera.transform.localPosition = zoom * ReplayerShapeCanvas.GetDesign().cameraPosition;
            ReferenceManagerSplash.Instance.editorShapesCamera.transform.localEulerAngles = ReplayerShapeCanvas.GetDesign().cameraRotation;
            ReferenceManagerSplash.Instance.editorShapesCamera.fieldOfView = ReplayerShapeCanvas.GetDesign().cameraFOV;
            ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<CameraOrbit>().UpdateInternalValues(false);

            InitUIPage(null);
            _finished = false;
        }

        /// <summary>
        /// Brings the user's canvas back to the state after the last matched step. It then
        /// refreshes the description label from the current replayer step and, for a changeColour
        /// step, the palette.
        /// </summary>
        private void GoBackOneStep()
        {
            // Undoes from the top of the user's undo list until its top entry is the state
            // GetUndoStepForLastMatch returns, or the list is empty. If that state is not in the
            // list, everything is undone.
            while (ShapeManager.Instance.shapeCanvas.undoStates.Count > 0 && ShapeManager.Instance.shapeCanvas.undoStates[ShapeManager.Instance.shapeCanvas.undoStates.Count - 1] != GetUndoStepForLastMatch())
            {
                ShapeManager.Instance.Undo();
            }
            // The links of the shapes undone that matched no author's shape (a wrong shape's) go with them: left, they ask
            // for an undo there is nothing left for on the first step, and one that undoes a right step on a later one.
            RemoveAllDeletedShapeLinks();

            var rai = ParseEditorState(CurrentReplayerState);
            this.ReplayerUIManager.UpdateDescriptionLabel(rai);

            // For a colour step, the learn palette takes the step's colour and matcap. A non-zero
            // matcap goes to UpdateSelectedPaletteButton, and matcap 0 goes to
            // UpdateUnselectedPaletteButton.
            if (rai.undoRedoType == UndoRedoType.changeColour)
            {
                _replayerUIManager.GetLearnUI().SetPaletteColor(rai.colour, rai.matcap);
                if(rai.matcap != 0)
                {
                    UpdateSelectedPaletteButton(rai);
                }
                else
                {
                    UpdateUnselectedPaletteButton(rai);
                }
                
            }

        }

        /// <summary>
        /// Rewinds the replayer: PrevStep runs while HasPrevStep(true) holds, then, if
        /// SetStartEndIndex gave a start index, steps are replayed forward to it. The locked shape
        /// set and animation time are cleared first; the per-step action flag and the replay slider
        /// are reset last.
        /// </summary>
        public void ResetReplayer()
        {
            // Unity's bool conversion is false for a missing or destroyed manager, so the hiding
            // is skipped then while the reset still runs.
            if (_replayerUIManager)
            {
                _replayerUIManager.HideComment();
                _replayerUIManager.GetLearnUI().HideSplitLabel();
            }

            _lockedReplayShapes.Clear();
            AnimationTime = 0;
            while (HasPrevStep(true))
            {
                PrevStep(false, true, true);
            }

            if (_startIdx != -1)
            {
                // Steps forward until the undo list holds _startIdx + 1 states; for _startIdx 3,
                // that is four.
                while (ReplayerShapeCanvas.undoStates.Count < _startIdx + 1)
                {
                    NextStep(false);
                }

                // Every shape on the canvas at the start point is shown and its ID locked. Since
                // the set was cleared above, it then holds exactly the shapes present there.
                foreach (var shape in ReplayerShapeCanvas.ShapesInCanvas)
                {
                    var viewShape = shape.GetComponent<ViewShape>();
                    viewShape.Show();
                    _lockedReplayShapes.Add(viewShape.dataModelShape.modelBase.shapeID);
                }
            }

            HasActedThisStep = false;
            this.ReplayerUIManager.UpdateReplaySlider();
        }

        /// <summary>
        /// Match replay only: collapses a run of editText steps at the end of the redo list into
        /// one entry. Each earlier state must be editText with shapes, its first shape must be
        /// text, and its shape ID and font name must equal those of the state after it. Example:
        /// redo [X, T1, T2, T3] with T1 to T3 matching gives removeCount 2, so indexes 2 and 3 go
        /// and [X, T1] remains.
        /// </summary>
        private void ValidateAndRemoveNextFontStep(ShapeCanvas targetCanvas)
        {
            if (DesignManager.Instance.designLoadReason != DesignManager.DesignLoadReason.matchReplay)
            {
                return;
            }

            if (targetCanvas.redoStates.Count == 0)
            {
                return;
            }

            int removeCount = 0;
            int currentIndex = targetCanvas.redoStates.Count - 1;
            DesignEditorState latestTextState = targetCanvas.redoStates[currentIndex];

            if (latestTextState.actionType != UndoRedoType.editText || latestTextState.shapeStatesList.Count == 0)
            {
                return;
            }

            currentIndex--;

            // Walks toward index 0, comparing each state with the one after it, since
            // latestTextState moves back each pass. It stops at the first state that breaks the
            // chain or at the start of the list.
            while (currentIndex >= 0)
            {
                DesignEditorState previousState = targetCanvas.redoStates[currentIndex];

                if (previousState.actionType != UndoRedoType.editText || previousState.shapeStatesList.Count == 0)
                {
                    break;
                }

                // Only the first shape state of each step is compared.
                DataModelShape previousTextShape = previousState.shapeStatesList[0].ExtractBufferToDataModelShape();
                DataModelShape latestTextShape = latestTextState.shapeStatesList[0].ExtractBufferToDataModelShape();

                if (!previousTextShape.modelBase.isText || previousTextShape.modelBase.shapeID != latestTextShape.modelBase.shapeID || previousTextShape.modelBase.fontName != latestTextShape.modelBase.fontName)
                {
                    break;
                }

                latestTextState = previousState;
                currentIndex--;
                removeCount++;
            }

            if (removeCount == 0)
            {
                return;
            }

            // The removed range is the last removeCount entries, so the earliest state of the run
            // stays.
            int removeStartIndex = targetCanvas.redoStates.Count - removeCount;
            targetCanvas.redoStates.RemoveRange(removeStartIndex, removeCount);
        }

        private void ShowCurrentAnnotations()
        {
            // Notes are hidden before the current step's annotation shapes are shown. Shape states
            // with no view on the canvas are skipped, and for an editText step the note appears
            // instantly.
            AnnotationsManager.Instance.HideNotes(true);

            // Show annotation for each shape in the journey step
            foreach (var undoRedoState in CurrentReplayerState.shapeStatesList)
            {
                ViewShape viewShape = undoRedoState.GetRelatedViewShapeFromCanvas();
                if (viewShape == null)
                {
                    continue;
                }

                if (viewShape.dataModelShape.modelBase.isAnnotation)
                {
                    AnnotationsManager.Instance.ShowNote(viewShape);

                    if (CurrentReplayerState.actionType == UndoRedoType.editText)
                    {
                        viewShape.noteShape.ShowNoteInstant();
                    }
                }
            }
        }

        /// <summary>
        /// If a palette button already has the step's colour and matcap, it becomes the highlight
        /// target and nothing changes. Otherwise one button is repainted: button 0, or button 1
        /// when button 0 holds the current colour, so the current colour's button is kept. Example:
        /// with the current colour on button 0, button 1 takes the colour and matcap, and local
        /// colours are saved.
        /// </summary>
        private void UpdateUnselectedPaletteButton(ReplayActionInfo rai)
        {
            for (int i = 0; i < ReferenceManagerStart.Instance.paletteButtons.Length; i++)
            {
                PaletteColor paletteButton = ReferenceManagerStart.Instance.paletteButtons[i];
                if (paletteButton.transform.GetComponent<Renderer>().material.color == rai.colour && paletteButton.matcap == rai.matcap)
                {
                    _highlightColourTransform = paletteButton.transform;
                    return;
                }
            }

            int currentColorPaletteIndex = ReferenceManagerStart.Instance.paletteButtons[0].transform == ReferenceManagerStart.Instance.currentColor ? 1 : 0;
            PaletteColor paletteButtonToUpdate = ReferenceManagerStart.Instance.paletteButtons[currentColorPaletteIndex];
            _highlightColourTransform = paletteButtonToUpdate.transform;

            // Renderer.material returns this renderer's own material instance, so the colour
            // change touches this button only.
            Material paletteMaterial = paletteButtonToUpdate.transform.GetComponent<Renderer>().material;
            PaletteColor paletteColor = paletteButtonToUpdate.transform.GetComponent<PaletteColor>();
            paletteMaterial.color = rai.colour;
            paletteColor.matcap = rai.matcap;
            DesignManager.Instance.customColour.SetMaterialMatcap(paletteMaterial, rai.matcap);
            ShapeManager.Instance.SaveLocalColour();
        }

        /// <summary>
        /// Returns without change when the current step has no shape states, or when there is no
        /// action info or no current colour. Otherwise, the button holding the current colour
        /// (button 0 if none matches) takes the colour of the user's shape linked to the step's
        /// first shape. Its matcap is reset to 0 and local colours are saved.
        /// </summary>
        private void UpdateSelectedPaletteButton(ReplayActionInfo rai)
        {
            if (CurrentReplayerState.shapeStatesList == null || CurrentReplayerState.shapeStatesList.Count == 0 || rai == null || ReferenceManagerStart.Instance.currentColor == null)
                return;

            int currentColorPaletteIndex = 0;
            for (int i = 0; i < ReferenceManagerStart.Instance.paletteButtons.Length; i++)
            {
                if (ReferenceManagerStart.Instance.paletteButtons[i].transform == ReferenceManagerStart.Instance.currentColor)
                {
                    currentColorPaletteIndex = i;
                    break;
                }

            }

            // Nothing changes when the user has no shape linked to the step's first shape.
            ViewShape viewShape = GetUsersShapeLink(CurrentReplayerState.shapeStatesList[0].shapeID);
            if (viewShape == null)
            {
                return;
            }

            PaletteColor paletteToUpdate = ReferenceManagerStart.Instance.paletteButtons[currentColorPaletteIndex];
            Material paletteMaterial = paletteToUpdate.transform.GetComponent<Renderer>().material;
            paletteMaterial.color = viewShape.GetColour();
            paletteToUpdate.matcap = 0;
            DesignManager.Instance.customColour.SetMaterialMatcap(paletteMaterial, paletteToUpdate.matcap);
            ShapeManager.Instance.SaveLocalColour();
        }
    }
}

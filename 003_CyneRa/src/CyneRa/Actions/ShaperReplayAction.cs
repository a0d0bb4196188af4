using UnityEngine;
using CyneRa.Legacy;
using CyneRa.Extensions;

namespace CyneRa.Actions
{
/// <summary>
/// Base for replayed shaper steps, holding the replay manager and load reason that decide
/// highlights, camera moves and history bookkeeping.
/// </summary>
public class ShaperReplayAction : ShaperAction
    {
        // Target replay manager to be injected to the constructor of the shapedesignaction and then this action in this case
        public ReplayManager LocalReplayManager {
            get;
            protected set;
        } 
        // defines the loading status of the target design editor state.
        public DesignManager.DesignLoadReason LoadingReason {
            get;
            protected set;
        }


        /// <summary>
        /// Set only when a learn step moves the camera to a recorded comment position.
        /// </summary>
        public bool HasValidatedCommentCamera {
            get;
            protected set;
        }

        /// <summary>
        // abstract class constructor type to add the design state on loading with the shapeupdated/shapedeleted origin as a type of shaperdesignaction and calls the base constructor from there on. (lateinit doesn't work for constructystructs in postfixShapecanvasMethods.cs)
        /// </summary>
        /// <param name="stateInfo"></param>
        public ShaperReplayAction(DesignEditorState stateInfo, ShapeCanvas targetShaper, ReplayManager targetReplayManager, bool withTransition, DesignManager.DesignLoadReason designLoadReason, float transitionTime) 
        :base(stateInfo, targetShaper, withTransition, transitionTime)
        {
            LocalReplayManager = targetReplayManager;
            LoadingReason = designLoadReason;
        }

        public override void ApplyToHistory()
        {
            if (LocalShapeCanvas == null)
                return;

            // optional state across the sub classes. In hero, the Local DDesignEditorState is null,
            if (LocalDesignEditorState == null)
            {
                // used in heroAction, paint, skin, texture, updateColorMat, those actions make their own instance of the object which is why it's assinging itself to the stack
                if (RedoRecords.Count > 0 && UndoRecords.Count > 0)
                {
                    // With no design state an action is expected to fill only one list; filling
                    // both is treated as an error and nothing is recorded.
                    Debug.LogError("Error: unble to apply both redo and undo action records from user at the same time...");
                    return;
                }

                if (RedoRecords.Count > 0)
                {
                    // A redo result makes the undo stack stale, so it is cleared; the undo branch
                    // below mirrors this for the redo stack.
                    LocalShapeCanvas.redoStates.AddRange(RedoRecords);
                    LocalShapeCanvas.undoStates.Clear();
                }
                else if (UndoRecords.Count > 0)
                {
                    LocalShapeCanvas.undoStates.AddRange(UndoRecords);
                    LocalShapeCanvas.redoStates.Clear();
                }
            }
            else
            {
                // updateshape, colorize, pastecolor, deletemul, addmul, group, ungroup, mirror, 
                if (RedoRecords.Count > 0)
                    LocalShapeCanvas.redoStates.AddRange(RedoRecords);

                if (UndoRecords.Count > 0)
                    LocalShapeCanvas.undoStates.AddRange(UndoRecords);
            }
        }
        public override void NotifyChanges()
        {
            ShaperAction.OnNotified?.Invoke(this, (RedoRecords, UndoRecords));
        }

        /// <summary>
        /// For all shape manipulation that does not have an associated toast
        /// Execute on the record of all redo state
        /// </summary>
        public void PreValidateRedoActionForReplayer()
        {
            // Camera and UI checks only run for match replays or in admin mode.
            if (LoadingReason == DesignManager.DesignLoadReason.matchReplay || LocalReplayManager.adminMode)
            {
                if (LocalDesignEditorState.actionType != DataModel.UndoRedoType.convoFinished)
                {
                    if (LocalDesignEditorState.actionType != DataModel.UndoRedoType.learnType)
                    {
                        // Any action other than convo-finished or learn just moves the camera to
                        // its recorded view and stops here.
                        LocalReplayManager.MoveCamera(LocalDesignEditorState.cameraPos, LocalDesignEditorState.cameraDir, null);
                        return;
                    }
                    else
                    {
                        // Disable the Learn UI on undo.
                        ReplayLearnUIUnit replayLearnUIUnit = LocalReplayManager.ReplayerUIManager.GetLearnUI();
                        replayLearnUIUnit.descriptionPanel.SetActive(false);
                        replayLearnUIUnit.timerDisplay.SetTimerPaused(true);
                        // the learn is within the endConvoSeq and is moved to the front by the replayler before tranversing all states, including the comments
                        if (LocalDesignEditorState.cameraPos != Vector3.zero && !HelperExtension.AreRoughlyEqual(LocalDesignEditorState.cameraPos, ReferenceManagerSplash.Instance.editorShapesCamera.transform.position))
                        {
                            LocalReplayManager.MoveCamera(LocalDesignEditorState.cameraPos, LocalDesignEditorState.cameraDir, LocalReplayManager.ShowCurrentComment);
                            HasValidatedCommentCamera = true;
                        }
                    }
                    // Reached for learn steps only; deselecting and showing shields keeps the user
                    // from editing shapes during the learn UI.
                    ShapeManager.Instance.DeselectAllShapes();
                    ShapeManager.Instance.ShowOrHidePanelShields(true, false);
                }
            }
        }

        /// <summary>
        /// Mainly validates the camera down for the first action the undo
        /// </summary>
        public void PostValidateUndoActionForReplayer()
        {
            if (LoadingReason != DesignManager.DesignLoadReason.matchReplay)
                return;

            if (LocalShapeCanvas.CanvasType != CanvasType.ShaperCanvas)
                return;

            if (LocalDesignEditorState == LocalReplayManager.GetUndoStepForLastMatch())
            {
                // Running sequences are finished at once so stepping back below starts from a
                // settled scene.
                LocalReplayManager.ReplayerShapeCanvas.InstantCompleteAllSequences();
                int actionSkip = 2;
                // Steps back until two non-learn actions have been undone; learn steps do not
                // count. If every step back returns learn, the loop never ends.
                while (actionSkip > 0)
                {
                    // Stepped back without a transition (PrevStep's animate flag).
                    if (LocalReplayManager.PrevStep(false) != DataModel.UndoRedoType.learnType)
                    {
                        actionSkip--;
                        LocalReplayManager.RemoveOldShapeLink();
                        // removes the last added link from the repster if you skip through a action past the hero enter convo.
                        continue;
                    }
                }
                // After going back two, one step forward leaves the replay one action before the
                // last match, and the undo marker is then cleared so this runs only once.
                LocalReplayManager.NextStep(true);
                LocalReplayManager.RemoveUndoStepForLastMatch();
            }
            else if (LocalReplayManager.CurrentReplayerState.actionType == DataModel.UndoRedoType.shapeUpdated)
            {
                // Undoing a shape update drops the shape link that the update added.
                LocalReplayManager.RemoveOldShapeLink();
            }
        }
        /// <summary>
        /// Mainly increments the undo index. 
        /// </summary>
        public void PostValidateRedoActionForReplayer()
        {
            // note that nothing should be done to the replayer if matchreplay is set since RedoHandler is tasred with moving between states in the history.
            if (LoadingReason == DesignManager.DesignLoadReason.matchReplay)
            {
                // refactored to only interact with the shaper canvas & do work on states
                if (LocalShapeCanvas.CanvasType == CanvasType.ShaperCanvas)
                {
                    // Only the shaper canvas moves the replay index forward, so each redo is
                    // counted once even when other canvases replay the same action.
                    LocalReplayManager.ActionMade(true, LocalDesignEditorState.actionType, false);
                }
            }
        }

        protected virtual void ShowReplayHighlight(ViewShape targetHightlightViewShape, DesignManager.DesignLoadReason designLoadReason, float highlightDuration)
        {
            // Show replays get a timed highlight that fades after the duration; match replays keep
            // the outline on. Other load reasons show no highlight.
            switch (designLoadReason)
            {
                case DesignManager.DesignLoadReason.showReplay:
                    targetHightlightViewShape.HighlightShape(LocalReplayManager.outlineOnlyMat, true, highlightDuration);
                    break;
                case DesignManager.DesignLoadReason.matchReplay:
                    targetHightlightViewShape.HighlightShape(LocalReplayManager.outlineOnlyMat, false);
                    break;
            }
        }
    }
}

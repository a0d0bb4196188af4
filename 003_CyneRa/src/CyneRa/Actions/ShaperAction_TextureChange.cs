using System;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using CyneRa.Legacy;

namespace CyneRa.Actions
{
    /// <summary>
    /// Replays a recorded texture change on the shapes of one design state and records the state so
    /// the step can be undone or redone.
    /// </summary>
    public class ShaperAction_TextureChange : ShaperReplayAction
    {
        public ShaperAction_TextureChange(DesignEditorState stateInfo, ShapeCanvas targetShaper, bool withTransition)
            : base(stateInfo, targetShaper, ReplayManager.Instance, withTransition, DesignManager.Instance.designLoadReason, ReplayManager.Instance.StepTime)
        {
            // the local shape canvas is set in the super constructor
        }

        /***********************************
        * IAction, execute function to just show change o the shape info to everyone.
       ************************************/
        public async override UniTask Execute(Action<bool, object> onExecuteComplete)
        {
            // Clone the current shape list to the undo list. 
            DesignEditorState UndoDesignState = CloneRecord(LocalDesignEditorState);

            // The snapshot is taken before any shape is touched, so the undo record holds the
            // state as it was stored, not as it is after applying.
            UndoRecords.Add(UndoDesignState);

            Sequence ActShapeSeq = DOTween.Sequence();

            foreach (UndoRedoState shapeState in LocalDesignEditorState.shapeStatesList)
            {
                // Applies the buffered state to the scene shape; with a transition the change is
                // animated rather than set instantly.
                ViewShape targetShapeInScene = shapeState.ExtractBufferInfoToShapesInCanvas(WithTransition);

                if (WithTransition)
                {
                    ShowReplayHighlight(targetShapeInScene, LoadingReason, TransitionTime);

                    Sequence HighlightSeq = DOTween.Sequence();
                    HighlightSeq.AppendCallback(() =>
                    {
                        targetShapeInScene.EvaluateNow();
                    });

                    // Joined rather than appended, so every shape's highlight callback runs at the
                    // same point in the sequence instead of one after another.
                    ActShapeSeq.Join(HighlightSeq);
                }
            }

            if (WithTransition)
            {
                LocalShapeCanvas.PlayContextualSound(LocalDesignEditorState.actionType);
                // The sequence is joined into the shared transition sequences, so the sound plays
                // once per step and the visuals run alongside other transitions.
                TransitionSequences.Join(ActShapeSeq);
            }

            // Completion is reported as soon as the tweens are queued, without waiting for them to
            // play.
            onExecuteComplete?.Invoke(true,null);
        }

        /***********************************
         * IAction, Very stripped version of unexecute, no sound or shape validation since the validation is only managed by the replayer
        ************************************/
        public async override UniTask UnExecute(Action<bool, object> onUnExecuteComplete)
        {
            // Clone the current shape list to the redo list. 
            DesignEditorState redoDesignState = CloneRecord(LocalDesignEditorState);

            // clone the undo object from this given shapcanvas, and record it to the records;
            RedoRecords.Add(redoDesignState);

            Sequence CancelActionSeq = DOTween.Sequence();

            foreach (UndoRedoState shapeState in LocalDesignEditorState.shapeStatesList)
            {
                // Shapes no longer in the canvas are skipped, since the recorded state has nothing
                // to apply to.
                if (LocalShapeCanvas.GetExistingShapeFromCanvasById(shapeState.shapeID) == null)
                    continue;

                ViewShape targetShape = shapeState.ExtractBufferInfoToShapesInCanvas(WithTransition);

                if (WithTransition)
                {
                    Sequence HighlightSeq = DOTween.Sequence();
                    // Only match replays get the persistent outline highlight on undo; other load
                    // reasons show no highlight here.
                    if (LoadingReason == DesignManager.DesignLoadReason.matchReplay)
                        targetShape.HighlightShape(LocalReplayManager.outlineOnlyMat, false);

                    HighlightSeq.AppendCallback(() =>
                    {
                        targetShape.EvaluateNow();
                    });
                    CancelActionSeq.Join(HighlightSeq);
                }
            }

            if (WithTransition)
            {
                LocalShapeCanvas.PlayContextualSound(LocalDesignEditorState.actionType);
                TransitionSequences.Join(CancelActionSeq);
            }

            onUnExecuteComplete?.Invoke(true, null);
        }
    }
}

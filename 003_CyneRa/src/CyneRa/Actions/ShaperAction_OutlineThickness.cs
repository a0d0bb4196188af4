/*
 * Replays an outline-thickness change by writing each recorded shape state back to the canvas.
 * With transitions on, each shape gets a callback to EvaluateNow placed in a sequence, rather than
 * a tween. Execute adds a clone to UndoRecords before applying. UnExecute adds a clone to
 * RedoRecords, then skips shapes no longer on the canvas. The per-shape sequences are joined into
 * TransitionSequences, so the callbacks run when the shared sequence plays.
 */
using System;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using CyneRa.Legacy;

namespace CyneRa.Actions
{
    public class ShaperAction_OutlineThickness : ShaperReplayAction
    {
        public ShaperAction_OutlineThickness(DesignEditorState stateInfo, ShapeCanvas targetShaper, bool withTransition)
            : base(stateInfo, targetShaper, ReplayManager.Instance, withTransition,
                DesignManager.Instance.designLoadReason, ReplayManager.Instance.StepTime) {}

        public override async UniTask Execute(Action<bool, object> onExecuteComplete)
        {
            var actionStartRecord = CloneRecord(LocalDesignEditorState);
            UndoRecords.Add(actionStartRecord);
            var transitionSequences = DOTween.Sequence();
            foreach (var shape in LocalDesignEditorState.shapeStatesList)
            {
                // The buffer is applied even without a transition; only the highlight and the
                // EvaluateNow callback are skipped.
                var tempViewShape = shape.ExtractBufferInfoToShapesInCanvas(WithTransition);
                if (WithTransition == false)
                {
                    continue;
                }

                ShowReplayHighlight(tempViewShape, LoadingReason, TransitionTime);
                var shapeTransition = DOTween.Sequence();
                // AppendCallback has zero duration, so EvaluateNow runs when the shared sequence
                // reaches it rather than during this loop.
                shapeTransition.AppendCallback(tempViewShape.EvaluateNow);
                transitionSequences.Join(shapeTransition);
            }

            if (WithTransition)
            {
                LocalShapeCanvas.PlayContextualSound(LocalDesignEditorState.actionType);
                TransitionSequences.Join(transitionSequences);
            }

            onExecuteComplete?.Invoke(true, null);
        }

        public override async UniTask UnExecute(Action<bool, object> onUnExecuteComplete)
        {
            var tempRecord = CloneRecord(LocalDesignEditorState);
            RedoRecords.Add(tempRecord);
            var transitionSequences = DOTween.Sequence();
            foreach (var shape in LocalDesignEditorState.shapeStatesList)
            {
                // Shapes missing from the canvas are skipped here, unlike in Execute.
                if (LocalShapeCanvas.GetExistingShapeFromCanvasById(shape.shapeID) == null)
                {
                    continue;
                }

                var tempViewShape = shape.ExtractBufferInfoToShapesInCanvas(WithTransition);
                if (WithTransition == false)
                {
                    continue;
                }

                // UnExecute calls no ShowReplayHighlight; only matchReplay gets an instant
                // outline.
                if (LoadingReason == DesignManager.DesignLoadReason.matchReplay)
                {
                    tempViewShape.HighlightShape(LocalReplayManager.outlineOnlyMat, false, 0f);
                }

                var shapeTransition = DOTween.Sequence();
                // As in Execute, EvaluateNow is deferred to playback of the shared sequence.
                shapeTransition.AppendCallback(tempViewShape.EvaluateNow);
                transitionSequences.Join(shapeTransition);
            }

            if (WithTransition)
            {
                LocalShapeCanvas.PlayContextualSound(LocalDesignEditorState.actionType);
                TransitionSequences.Join(transitionSequences);
            }

            onUnExecuteComplete?.Invoke(true, null);
        }
    }
}

/*
 * Replays a move by writing each recorded shape state back to the canvas and, with transitions on,
 * tweening each shape's transform to its model's first position. Execute adds a clone to
 * UndoRecords first. UnExecute adds a clone to RedoRecords first and skips shapes no longer on the
 * canvas. The per-shape tweens are joined into one local sequence, and that sequence is joined
 * into TransitionSequences, so all shapes move in parallel.
 */
using System;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using CyneRa.Legacy;

namespace CyneRa.Actions
{
    public class ShaperAction_Move : ShaperReplayAction
    {
        public ShaperAction_Move(DesignEditorState stateInfo, ShapeCanvas targetShaper, bool withTransition)
            : base(stateInfo, targetShaper, ReplayManager.Instance, withTransition,
                DesignManager.Instance.designLoadReason, ReplayManager.Instance.StepTime) {}

        public override async UniTask Execute(Action<bool, object> onExecuteComplete)
        {
            var actionStartRecord = CloneRecord(LocalDesignEditorState);
            UndoRecords.Add(actionStartRecord);
            var transitionSequences = DOTween.Sequence();
            foreach (var shape in LocalDesignEditorState.shapeStatesList)
            {
                // The buffer is applied even when transitions are off; only the highlight and the
                // tween are skipped.
                var tempViewShape = shape.ExtractBufferInfoToShapesInCanvas(WithTransition);
                if (WithTransition == false)
                {
                    continue;
                }

                ShowReplayHighlight(tempViewShape, LoadingReason, TransitionTime);
                var shapeTransition = DOTween.Sequence();
                // The target is read from the model after extraction, so the tween goes from the
                // current transform to the recorded position 0.
                shapeTransition.Append(tempViewShape.transform.DOMove(tempViewShape.dataModelShape.GetPosition(0), TransitionTime));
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
                // Unlike Execute, shapes that are no longer on the canvas are skipped before
                // extraction.
                if (LocalShapeCanvas.GetExistingShapeFromCanvasById(shape.shapeID) == null)
                {
                    continue;
                }

                var tempViewShape = shape.ExtractBufferInfoToShapesInCanvas(WithTransition);
                if (WithTransition == false)
                {
                    continue;
                }

                // No ShowReplayHighlight here; only matchReplay gets an outline, applied instantly
                // with a duration of 0.
                if (LoadingReason == DesignManager.DesignLoadReason.matchReplay)
                {
                    tempViewShape.HighlightShape(LocalReplayManager.outlineOnlyMat, false, 0f);
                }

                var shapeTransition = DOTween.Sequence();
                shapeTransition.Append(tempViewShape.transform.DOMove(tempViewShape.dataModelShape.GetPosition(0), TransitionTime));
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

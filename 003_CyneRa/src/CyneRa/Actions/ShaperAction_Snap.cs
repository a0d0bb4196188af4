/*
 * Replays or undoes a snap on the listed shapes. The buffered data is applied to the canvas
 * immediately. With transitions on, each shape gets a sequence whose only step is a callback to
 * its EvaluateNow, these sequences are joined in parallel into TransitionSequences, and a
 * contextual sound plays. Undo skips shapes missing from the canvas and, during a match replay,
 * outlines them with the outline-only material instead of calling ShowReplayHighlight.
 */
using DataModel;
using DG.Tweening;
using CyneRa.Common;
using CyneRa.Legacy;
using Obvious.Soap;
using UnityEngine;
using Cysharp.Threading.Tasks;
using Custom.Tool;
using MCut_Dotnet;
using Shapes;
using System;
using TMPro;
using UnityEngine.Rendering;

namespace CyneRa.Actions
{
    public class ShaperAction_Snap : ShaperReplayAction
    {
        public ShaperAction_Snap(DesignEditorState stateInfo, ShapeCanvas targetShaper, bool withTransition) : base(stateInfo, targetShaper, ReplayManager.Instance, withTransition, DesignManager.Instance.designLoadReason, ReplayManager.Instance.StepTime)
        {
        }

        public override async Cysharp.Threading.Tasks.UniTask Execute(Action<bool, object> onExecuteComplete)
        {
            var undoRecord = CloneRecord(LocalDesignEditorState);
            UndoRecords.Add(undoRecord);

            var sequenceShapes = DOTween.Sequence();
            foreach (var shapeState in LocalDesignEditorState.shapeStatesList)
            {
                var tempViewShape = shapeState.ExtractBufferInfoToShapesInCanvas(WithTransition);
                if (WithTransition)
                {
                    ShowReplayHighlight(tempViewShape, LoadingReason, TransitionTime);

                    var sequenceShape = DOTween.Sequence();
                    // A sequence holding only a callback has no tween duration, so EvaluateNow
                    // runs when TransitionSequences plays rather than during Execute itself.
                    sequenceShape.AppendCallback(tempViewShape.EvaluateNow);
                    sequenceShapes.Join(sequenceShape);
                }

            }
            if (WithTransition)
            {
                LocalShapeCanvas.PlayContextualSound(LocalDesignEditorState.actionType);
                TransitionSequences.Join(sequenceShapes);
            }
            onExecuteComplete?.Invoke(true, null);
        }

        public override async Cysharp.Threading.Tasks.UniTask UnExecute(Action<bool, object> onUnExecuteComplete)
        {
            var redoRecord = CloneRecord(LocalDesignEditorState);
            RedoRecords.Add(redoRecord);

            Sequence sequenceShapes = DOTween.Sequence();
            foreach (var shape in LocalDesignEditorState.shapeStatesList)
            {
                var shapeViewGo = LocalShapeCanvas.GetExistingShapeFromCanvasById(shape.shapeID);
                if (shapeViewGo!=null)
                {
                    // The buffer is applied before the callback is queued, so the later
                    // EvaluateNow call sees the restored data.
                    var tempViewShape = shape.ExtractBufferInfoToShapesInCanvas(WithTransition);
                    if (WithTransition)
                    {
                        var sequenceShape = DOTween.Sequence();
                        if (LoadingReason == DesignManager.DesignLoadReason.matchReplay)
                            tempViewShape.HighlightShape(LocalReplayManager.outlineOnlyMat, false);

                        sequenceShape.AppendCallback(tempViewShape.EvaluateNow);
                        sequenceShapes.Join(sequenceShape);
                    }

                }
            }
            if (WithTransition)
            {
                LocalShapeCanvas.PlayContextualSound(LocalDesignEditorState.actionType);
                TransitionSequences.Join(sequenceShapes);
            }
            onUnExecuteComplete?.Invoke(true, null);
        }
    }
}

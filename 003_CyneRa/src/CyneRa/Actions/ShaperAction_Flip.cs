/*
 * Replays and reverses flips of shapes on a ShapeCanvas. Execute reads each shape's current scale,
 * writes the buffered state back, and with transitions tweens scale, position and rotation toward
 * the stored values. UnExecute restores buffered states and, with transitions, just refreshes each
 * shape. Both push a cloned record first, and both skip state entries whose shape is not on the
 * canvas.
 */
using CyneRa;
using CyneRa.Legacy;
using System;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;

namespace CyneRa.Actions {
    public class ShaperAction_Flip : ShaperReplayAction
    {
        public ShaperAction_Flip(DesignEditorState stateInfo, ShapeCanvas targetShaper, bool withTransition)
            : base(stateInfo, targetShaper, ReplayManager.Instance, withTransition, DesignManager.Instance.designLoadReason, ReplayManager.Instance.StepTime)
        {
        }

        public override async UniTask Execute(Action<bool, object> onExecuteComplete)
        {
            DesignEditorState record = CloneRecord(LocalDesignEditorState);
            UndoRecords.Add(record);

            Sequence finalSequence = DOTween.Sequence();
            foreach (var tempShapeState in LocalDesignEditorState.shapeStatesList)
            {
                var tempExistingShape = LocalShapeCanvas.GetExistingShapeFromCanvasById(tempShapeState.shapeID);
                if (tempExistingShape == null)
                    continue;
                // The scale is read before the buffered state is applied, so it is the pre-flip
                // scale that the tween ratio is based on.
                Vector3 tempInitalScale = tempExistingShape
                    .GetComponent<ViewShape>().dataModelShape.GetScale();

                var tempTargetShape = tempShapeState.ExtractBufferInfoToShapesInCanvas(WithTransition);

                if (WithTransition)
                {
                    ShowReplayHighlight(tempTargetShape, LoadingReason, TransitionTime);
                    
                    DataModelShape tempTargetDataModelShape = tempTargetShape.dataModelShape;
                
                    // Each flipped axis contributes -1 and each unflipped axis +1.
                    Vector3 tempFlipScale = new Vector3(
                        tempTargetDataModelShape.modelBase.isFlipped ? -1 : 1,
                        tempTargetDataModelShape.modelBase.isFlippedY ? -1 : 1,
                        tempTargetDataModelShape.modelBase.isFlippedZ ? -1 : 1);
                    
                    Vector3 tempFinalScale = tempTargetDataModelShape.GetScale();
                    Vector3 tempTargetPosition = tempTargetDataModelShape.GetPosition();
                    
                    // The tween target is the ratio of final to initial scale times the flip sign,
                    // not the final scale itself. For example, initial (2,1,1), final (4,1,1) and
                    // X flipped gives (-2,1,1).
                    Vector3 tempScaleMultiplier = new Vector3(
                        tempFinalScale.x / tempInitalScale.x * tempFlipScale.x,
                        tempFinalScale.y / tempInitalScale.y * tempFlipScale.y,
                        tempFinalScale.z / tempInitalScale.z * tempFlipScale.z);
                    
                    Sequence transitionSequence = DOTween.Sequence();
                    
                    transitionSequence.Append(tempTargetShape.transform.DOScale(tempScaleMultiplier, TransitionTime));
                    transitionSequence.Join(tempTargetShape.transform.DOMove(tempTargetPosition, TransitionTime));

                    var tempCurrentSnapRotation = tempTargetShape.dataModelShape.GetSnapRotation();
                    var tempRawRotation = tempTargetShape.dataModelShape.GetRotation();
                    // Target rotation is the snap rotation followed by the raw angle in degrees
                    // about the negative Z axis. It is tweened in parallel with scale and position
                    // over TransitionTime.
                    var tempTargetRotation = tempCurrentSnapRotation *
                                             Quaternion.AngleAxis(tempRawRotation, -Vector3.forward);
                    
                    transitionSequence.Join(tempTargetShape.transform.DORotateQuaternion(tempTargetRotation, TransitionTime));

                    finalSequence.Join(transitionSequence);
                }
            }
            if (WithTransition)
            {
                LocalShapeCanvas.PlayContextualSound(LocalDesignEditorState.actionType);
                TransitionSequences.Join(finalSequence);
            }

            onExecuteComplete?.Invoke(true, null);
        }

        public override async UniTask UnExecute(Action<bool, object> onUnExecuteComplete)
        {
            DesignEditorState record = CloneRecord(LocalDesignEditorState);
            RedoRecords.Add(record);

            Sequence finalSequence = DOTween.Sequence();
            
            foreach (var targetShape in LocalDesignEditorState.shapeStatesList)
            {
                var tempTargetShapeInScene = LocalShapeCanvas.GetExistingShapeFromCanvasById(targetShape.shapeID);
                if (tempTargetShapeInScene != null)
                {
                    var tempTargetShape = targetShape.ExtractBufferInfoToShapesInCanvas(WithTransition);
                    if (WithTransition)
                    {
                        if (LoadingReason == DesignManager.DesignLoadReason.matchReplay)
                            tempTargetShape.HighlightShape(LocalReplayManager.outlineOnlyMat, false, 0f, false, false, false);

                        Sequence transitionSequence = DOTween.Sequence();
                        // Undo has no animated flip; the shape is only re-evaluated when the
                        // callback runs.
                        transitionSequence.AppendCallback(tempTargetShape.EvaluateNow);

                        finalSequence.Join(transitionSequence);
                    }
                }
            }
            if (WithTransition)
            {
                LocalShapeCanvas.PlayContextualSound(LocalDesignEditorState.actionType);
                TransitionSequences.Join(finalSequence);
            }
            
            onUnExecuteComplete?.Invoke(true, null);
        }
    }
}

/*
 * Replays or undoes a recorded scale change for each shape in a design editor state. With
 * transitions on, the target scale and position are read from the shape's buffered data model. The
 * view is tweened to that position and then to a proportionally changed local scale. Only when
 * that tween finishes is the local scale reset to one and the buffered data applied to the canvas.
 * Without transitions the buffered data is applied at once. Per-shape sequences run in parallel
 * inside TransitionSequences, and the completion callback fires once they are queued.
 */
using DataModel;
using DG.Tweening;
using CyneRa.Common;
using CyneRa.Helper;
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
    public class ShaperAction_Scale : ShaperReplayAction
    {
        public ShaperAction_Scale(DesignEditorState stateInfo, ShapeCanvas targetShaper, bool withTransition) : base(stateInfo, targetShaper, ReplayManager.Instance, withTransition, DesignManager.Instance.designLoadReason, ReplayManager.Instance.StepTime)
        {
        }

        public override async Cysharp.Threading.Tasks.UniTask Execute(Action<bool, object> onExecuteComplete)
        {
            var undoRecord = CloneRecord(LocalDesignEditorState);
            UndoRecords.Add(undoRecord);

            var sequenceShapes = DOTween.Sequence();
            foreach (var tempUndoRedoState in LocalDesignEditorState.shapeStatesList)
            {
                ViewShape tempCurrentRefViewShape;

                if (WithTransition)
                {
                    var shapeViewGo = LocalShapeCanvas.GetExistingShapeFromCanvasById(tempUndoRedoState.shapeID);
                    // Execute looks the shape up without a null check, while UnExecute skips
                    // shapes that are missing from the canvas.
                    tempCurrentRefViewShape = shapeViewGo.GetComponent<ViewShape>();

                    // curScale is the model's scale before the buffer is applied, and it is the
                    // denominator of the per-axis ratio below.
                    var curScale = tempCurrentRefViewShape.dataModelShape.GetScale();

                    var dataModelShape = tempUndoRedoState.ExtractBufferToDataModelShape();
                    var newShapeSize = dataModelShape.GetScale();
                    var newShapePos = dataModelShape.GetPosition();

                    ShowReplayHighlight(tempCurrentRefViewShape, LoadingReason, TransitionTime);
                    
                    var sequenceShape = DOTween.Sequence();
                    var moveTweenCore = tempCurrentRefViewShape.transform.DOMove(newShapePos, TransitionTime);//Not using DOLocalMove because of nested transform parent.
                    // The ratio between the target and current model scale is applied to the
                    // transform's local scale, so the tween ends at the matching size whatever the
                    // local scale holds. For example, current (2,2,2), target (4,1,2) and local
                    // scale (1,1,1) give a ratio of (2,0.5,1) and a tween target of (2,0.5,1).
                    var lastScaleVal = new Vector3(newShapeSize.x / curScale.x, newShapeSize.y / curScale.y, newShapeSize.z / curScale.z);
                    var nextScaleValue = new Vector3(tempCurrentRefViewShape.transform.localScale.x * lastScaleVal.x, tempCurrentRefViewShape.transform.localScale.y * lastScaleVal.y, tempCurrentRefViewShape.transform.localScale.z * lastScaleVal.z);
                    var scaleTween = tempCurrentRefViewShape.transform.DOScale(nextScaleValue, TransitionTime);
                    sequenceShape.Append(moveTweenCore);
                    sequenceShape.Append(scaleTween);
                    // Each foreach iteration has its own loop variable, so every closure resets
                    // and applies the shape it was built for.
                    sequenceShape.onComplete = () =>
                    {
                        //<!--
                        // Logic is diferent than other transform operation, we need to reset the local scale due to undo/redo can failed.
                        // Files are shared through the users so cannot rely on cache scale to transform the object.
                        //-->
                        tempCurrentRefViewShape.transform.localScale = Vector3.one;
                        // The buffer is applied without transition here because the tween has
                        // already played the visual change.
                        tempUndoRedoState.ExtractBufferInfoToShapesInCanvas(false);
                    };
                    
                    sequenceShapes.Join(sequenceShape);
                }
                else
                {
                    // Without a transition the buffer is applied directly and no sequence is built
                    // for this shape.
                    tempUndoRedoState.ExtractBufferInfoToShapesInCanvas(WithTransition);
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
            foreach (var tempUndoRedoState in LocalDesignEditorState.shapeStatesList)
            {
                ViewShape tempCurrentTargetViewShape;

                var shapeViewGo = LocalShapeCanvas.GetExistingShapeFromCanvasById(tempUndoRedoState.shapeID);
                // Shapes no longer on the canvas are skipped.
                if (shapeViewGo!=null)
                {
                    if (WithTransition)
                    {
                        tempCurrentTargetViewShape = shapeViewGo.GetComponent<ViewShape>();
                        var curScale = tempCurrentTargetViewShape.dataModelShape.GetScale();

                        var dataModelShape = tempUndoRedoState.ExtractBufferToDataModelShape();
                        var newShapeSize = dataModelShape.GetScale();
                        var newShapePos = dataModelShape.GetPosition();

                        // This is the same per-axis ratio as in Execute, here computed from the
                        // scale held in the state being restored.
                        var lastScaleVal = new Vector3(newShapeSize.x / curScale.x, newShapeSize.y / curScale.y, newShapeSize.z / curScale.z);
                        var nextScaleValue = new Vector3(tempCurrentTargetViewShape.transform.localScale.x * lastScaleVal.x, tempCurrentTargetViewShape.transform.localScale.y * lastScaleVal.y, tempCurrentTargetViewShape.transform.localScale.z * lastScaleVal.z);

                        var sequenceShape = DOTween.Sequence();
                        if(LoadingReason == DesignManager.DesignLoadReason.matchReplay)
                            tempCurrentTargetViewShape.HighlightShape(LocalReplayManager.outlineOnlyMat, false);
                        
                        sequenceShape.Append(tempCurrentTargetViewShape.transform.DOMove(newShapePos, TransitionTime));
                        sequenceShape.Append(tempCurrentTargetViewShape.transform.DOScale(nextScaleValue, TransitionTime));
                        // The reset-then-apply order matches Execute, so the restored buffer
                        // decides the final scale rather than the tweened local scale.
                        sequenceShape.onComplete = () =>
                        {
                            tempCurrentTargetViewShape.transform.localScale = Vector3.one;
                            tempUndoRedoState.ExtractBufferInfoToShapesInCanvas(false);
                        };

                        sequenceShapes.Join(sequenceShape);
                    }
                    else
                        tempUndoRedoState.ExtractBufferInfoToShapesInCanvas(WithTransition);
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

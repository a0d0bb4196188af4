/*
 * Replays or undoes a recorded rotation on the shapes listed in a design editor state. Each pass
 * first stores a clone of the state in the undo or redo records, then applies every shape's
 * buffered data to the canvas. When transitions are on, each shape gets a move-then-rotate tween,
 * all shapes' tweens run in parallel, and the combined sequence is joined to the action's shared
 * TransitionSequences. The completion callback reports success as soon as the tweens are queued,
 * not when they finish.
 */
using DataModel;
using DG.Tweening;
using CyneRa.Common;
using CyneRa.Legacy;
using Obvious.Soap;
using UnityEngine;
using Cysharp.Threading.Tasks;
using Custom.Tool;
using CyneRa.Helper;
using MCut_Dotnet;
using Shapes;
using System;
using TMPro;
using UnityEngine.Rendering;

namespace CyneRa.Actions
{
    public class ShaperAction_Rotate : ShaperReplayAction
    {
        public ShaperAction_Rotate(DesignEditorState stateInfo, ShapeCanvas targetShaper, bool withTransition) : base(stateInfo, targetShaper, ReplayManager.Instance, withTransition, DesignManager.Instance.designLoadReason, ReplayManager.Instance.StepTime)
        {
        }

        public override async Cysharp.Threading.Tasks.UniTask Execute(Action<bool, object> onExecuteComplete)
        {
            // Execute fills UndoRecords and UnExecute fills RedoRecords, each with a clone of this
            // same state.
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
                    // Append runs the move to its full length before the rotation starts. Join on
                    // the outer sequence lets each shape's pair run alongside the others, so the
                    // whole step lasts about two TransitionTimes.
                    sequenceShape.Append(tempViewShape.transform.DOMove(tempViewShape.dataModelShape.GetPosition(), TransitionTime));

                    Quaternion quaternion = tempViewShape.dataModelShape.GetSnapRotation();//Finally Set rotation to targetrotation.

                    float rotateAngle = tempViewShape.dataModelShape.GetRotation();
                    // The stored angle is turned about -Z and composed with the snap rotation.
                    // With an identity snap rotation and an angle of 90, this equals a -90 degree
                    // turn about +Z.
                    var lastRotation = quaternion * Quaternion.AngleAxis(rotateAngle, -Vector3.forward);

                    sequenceShape.Append(tempViewShape.transform.DORotateQuaternion(lastRotation, TransitionTime));
                    sequenceShapes.Join(sequenceShape);
                }

            }
            if (WithTransition)
            {
                // The sound and the join into TransitionSequences happen once for all shapes,
                // after the loop, and only when a transition was built.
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
                // Unlike Execute, shapes that are no longer on the canvas are skipped here.
                var shapeViewGo = LocalShapeCanvas.GetExistingShapeFromCanvasById(shape.shapeID);
                if (shapeViewGo!=null)
                {
                    var tempViewShape = shape.ExtractBufferInfoToShapesInCanvas(WithTransition);
                    if (WithTransition)
                    {
                        var quaternion = tempViewShape.dataModelShape.GetSnapRotation();//Finally Set rotation to targetrotation.

                        float rotateAngle = tempViewShape.dataModelShape.GetRotation();
                        var lastRotation = quaternion * Quaternion.AngleAxis(rotateAngle, -Vector3.forward);
                        
                        // During a match replay the undone shape is outlined with the replay
                        // manager's outline-only material instead of the ShowReplayHighlight used
                        // by Execute.
                        if (LoadingReason == DesignManager.DesignLoadReason.matchReplay)
                            tempViewShape.HighlightShape(LocalReplayManager.outlineOnlyMat, false);
                        
                        var sequenceShape = DOTween.Sequence();
                        sequenceShape.Append(tempViewShape.transform.DOMove(tempViewShape.dataModelShape.GetPosition(), TransitionTime));
                        sequenceShape.Append(tempViewShape.transform.DORotateQuaternion(lastRotation, TransitionTime));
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

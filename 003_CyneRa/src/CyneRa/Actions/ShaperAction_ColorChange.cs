/*
 * Replays and reverses recorded colour changes on a ShapeCanvas. Execute and UnExecute share one
 * pattern: first clone the current state into the undo or redo list, then write each buffered
 * shape state back onto its canvas shape. When WithTransition is set, they also build a highlight
 * or shake sequence per shape and join them into the shared TransitionSequences. The completion
 * callback is invoked with true once the loop ends.
 */
using System;
using System.Linq;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using CyneRa;
using CyneRa.Legacy;
using UnityEngine;
using UnityEngine.Serialization;

namespace CyneRa.Actions {public class ShaperAction_ColorChange : ShaperReplayAction
    {
        public ShaperAction_ColorChange(DesignEditorState stateInfo, ShapeCanvas targetShaper, bool withTransition)
            : base(stateInfo, targetShaper, ReplayManager.Instance, withTransition, DesignManager.Instance.designLoadReason,  ReplayManager.Instance.StepTime)
        {
        }

        /// <summary>
        /// Pushes an undo record first, so the state captured is the one the colour change is
        /// applied from.
        /// </summary>
        public override async UniTask Execute(Action<bool, object> onExecuteComplete)
        {
            var record = CloneRecord(LocalDesignEditorState);
            UndoRecords.Add(record);

            Sequence finalSequence = DOTween.Sequence();
            foreach (var tempShapeState in LocalDesignEditorState.shapeStatesList)
            {
                // Writes the buffered state onto the canvas shape whether or not a transition
                // runs; the flag is passed through and the resulting ViewShape is returned for
                // animating.
                var tempTargetViewShape = tempShapeState.ExtractBufferInfoToShapesInCanvas(WithTransition);
                if (WithTransition)
                {
                    ShowReplayHighlight(tempTargetViewShape, this.LoadingReason, TransitionTime);
                    Sequence transitionSequence = DOTween.Sequence();
                    // In a match replay the shape's own highlight is swapped for an outline on the
                    // user's linked shape, but only when the replayer's canvas is this action's
                    // canvas.
                    if (tempTargetViewShape.highlight != null && LoadingReason == DesignManager.DesignLoadReason.matchReplay)
                    {
                        if (LocalReplayManager.ReplayerShapeCanvas == LocalShapeCanvas)
                        {
                            tempTargetViewShape.RemoveHighlightOnly();
                            // A missing link only logs an error, and the loop goes on to the next
                            // shape.
                            var tempTargetUsereShapeLink = LocalReplayManager.GetUsersShapeLink(tempTargetViewShape.dataModelShape.modelBase.shapeID);
                            if( tempTargetUsereShapeLink != null)
                                tempTargetUsereShapeLink.HighlightShape(LocalReplayManager.outlineOnlyMat, true, 0f, false, true, false);
                            else
                            {
                                Debug.LogError($"ShaperAction_ColorChange: shape link not valid for id {tempTargetViewShape.dataModelShape.modelBase.shapeID}");
                            }
                        }
                    }
                    // Each shape's EvaluateNow runs as a callback, so the visual refresh happens
                    // when the sequence reaches that point rather than immediately.
                    transitionSequence.AppendCallback(tempTargetViewShape.EvaluateNow);

                    finalSequence.Join(transitionSequence);
                }
            }
            // Sound and the joined sequence are added once after the loop, so a multi-shape change
            // plays one sound and all shape sequences start together.
            if (WithTransition)
            {
                LocalShapeCanvas.PlayContextualSound(LocalDesignEditorState.actionType);
                TransitionSequences.Join(finalSequence);
            }
            onExecuteComplete?.Invoke(true, null);
        }

        /// <summary>
        /// Mirror of Execute: clones into the redo list, then restores the buffered colours.
        /// </summary>
        public override async UniTask UnExecute(Action<bool, object> onUnExecuteComplete)
        {
            var record = CloneRecord(LocalDesignEditorState);
            RedoRecords.Add(record);

            Sequence finalSequence = DOTween.Sequence();
            
            foreach (var tempShapeState in LocalDesignEditorState.shapeStatesList)
            {
                // State entries whose shape is no longer on the canvas are skipped entirely, so
                // nothing is extracted for them.
                var tempTargetShapeInScene = LocalShapeCanvas.GetExistingShapeFromCanvasById(tempShapeState.shapeID);
                if (tempTargetShapeInScene != null)
                {
                    var tempTargetViewShape = tempShapeState.ExtractBufferInfoToShapesInCanvas(WithTransition);
                    if (WithTransition)
                    {
                        if (LoadingReason == DesignManager.DesignLoadReason.matchReplay)
                            tempTargetViewShape.HighlightShape(LocalReplayManager.outlineOnlyMat, false, 0f, false, false, false);
                        
                        // Sets the outline colour from the first keyframe's primary colour; since
                        // sharedMaterial is changed, every renderer using that material picks up
                        // the colour.
                        if( tempTargetViewShape.highlight != null)
                            tempTargetViewShape.highlight.GetComponent<Renderer>().sharedMaterial
                                .SetColor("_OutlineColor",
                                    DataModelShape.SerializableColorToColor32(tempTargetViewShape.dataModelShape.modelBase.keyframes[0].colorPrimary));
                        
                        Sequence transitionSequence = DOTween.Sequence();

                        // Shakes scale with strength 0.25 over half the transition time, then
                        // refreshes the shape; e.g. TransitionTime 1 gives a 0.5 s shake before
                        // EvaluateNow.
                        transitionSequence.Append
                        (
                            tempTargetViewShape.transform.DOShakeScale(TransitionTime / 2, 0.25f, 50, 90f, true)
                        );
                        transitionSequence.AppendCallback(() => tempTargetViewShape.EvaluateNow());
                        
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

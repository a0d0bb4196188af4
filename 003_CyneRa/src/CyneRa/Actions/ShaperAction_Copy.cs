/*
 * Replays and reverses copy actions. Execute brings the copies back onto the canvas from their
 * buffered states, and with transitions each one is animated out of its source shape. UnExecute
 * removes the copies again, and with a transition it flashes them red before deleting them. Both
 * directions snapshot through an overridden CloneRecord that rebuilds the state from the live
 * canvas by shape ID. Every per-shape sequence is joined into the shared TransitionSequences after
 * one contextual sound.
 */
using System.Collections.Generic;

using DG.Tweening;
using CyneRa;
using CyneRa.Legacy;
using System;
using UnityEngine;
using Cysharp.Threading.Tasks;
using System.Linq;

namespace CyneRa.Actions {
    public class ShaperAction_Copy : ShaperReplayAction
    {
        public ShaperAction_Copy(DesignEditorState stateInfo, ShapeCanvas targetShaper, bool withTransition)
            : base(stateInfo, targetShaper, ReplayManager.Instance, withTransition, DesignManager.Instance.designLoadReason, ReplayManager.Instance.StepTime)
        {
        }

        public override async UniTask Execute(Action<bool, object> onExecuteComplete)
        {
            Sequence transitionSequences = DOTween.Sequence();
            // Restoration happens before any record is made, so if no copy could be restored the
            // action reports false and leaves the undo list untouched.
            bool success = UnCoverObjects(LocalDesignEditorState, ref transitionSequences);

            if (!success)
            {
                onExecuteComplete?.Invoke(false, null);
                return;
            }
            DesignEditorState record = CloneRecord(LocalDesignEditorState);
            UndoRecords.Add(record);

            if (WithTransition)
            {
                LocalShapeCanvas.PlayContextualSound(LocalDesignEditorState.actionType);
                TransitionSequences.Join(transitionSequences);
            }

            onExecuteComplete?.Invoke(true, null);
        }

        public override async UniTask UnExecute(Action<bool, object> onUnExecuteComplete)
        {
            DesignEditorState record = CloneRecord(LocalDesignEditorState);
            RedoRecords.Add(record);

            Sequence transitionSequences = DOTween.Sequence();

            foreach (var tempShapeState in LocalDesignEditorState.shapeStatesList)
            {
                var tempTargetShapeInScene = LocalShapeCanvas.GetExistingShapeFromCanvasById(tempShapeState.shapeID);
                if (tempTargetShapeInScene != null)
                {
                    if (WithTransition)
                    {
                        var vs = tempTargetShapeInScene.GetComponent<ViewShape>();

                        // The shape leaves the canvas at once, but its GameObject is deleted only
                        // when the flash sequence completes.
                        LocalShapeCanvas.RemoveShape(tempTargetShapeInScene, true);
                        var highlightMaterial = vs.HighlightShape(LocalReplayManager.outlineOnlyMat, false, 0f, false, false, false);
                        Sequence transSeq = DOTween.Sequence();
                        // Four red-to-transparent cycles of 0.1 s each, so the flash lasts 0.8 s
                        // before Delete runs.
                        for (int i = 0; i < 4; i++)
                        {
                            transSeq.Append(highlightMaterial.DOColor(Color.red, 0.1f));
                            transSeq.Append(highlightMaterial.DOColor(new Color(0, 0, 0, 0), 0.1f));
                        }
                        transSeq.OnComplete(vs.Delete);

                        transitionSequences.Join(transSeq);
                    }
                    else
                    {
                        LocalShapeCanvas.RemoveShape(tempTargetShapeInScene, false);
                    }
                }
            }
            if (WithTransition)
            {
                LocalShapeCanvas.PlayContextualSound(LocalDesignEditorState.actionType);
                TransitionSequences.Join(transitionSequences);
            }
            
            onUnExecuteComplete?.Invoke(true, null);
        }

        /// <summary>
        /// Rebuilds the record from the live canvas using only the copies' shape IDs. Source IDs
        /// are copied into a new list, and the canvas's current lastChange is used, with an empty
        /// parent UID.
        /// </summary>
        protected override DesignEditorState CloneRecord(DesignEditorState templateState)
        {
            List<int> targetShapeIDs = templateState.shapeStatesList.Select(x => x.shapeID).ToList();
            List<int> relatedShapeIDs = new List<int>(templateState.relatedShapeIDList);

            return new DesignEditorState(LocalShapeCanvas, targetShapeIDs, relatedShapeIDs, templateState.actionType, templateState.cameraPos,
                templateState.cameraDir, templateState.resizeMode, templateState.precisionType, LocalShapeCanvas.editCanvasSaveInfo.lastChange, templateState.username, "");
        }
        /// <summary>
        /// Restores each buffered shape and returns true if at least one was restored; e.g. three
        /// entries of which only the second restores still returns true. The related ID at the same
        /// index as a shape state is taken as that copy's source shape.
        /// </summary>
        private bool UnCoverObjects(DesignEditorState targetDesignState, ref Sequence transitionSequences)
        {
            bool gotOne = false;
            
            for (int i = 0; i < targetDesignState.shapeStatesList.Count; i++)
            {
                var tempStateBufferInfo = targetDesignState.shapeStatesList[i];
                var tempRestoredViewShape = LocalShapeCanvas.UnDoDeletedObject(tempStateBufferInfo);

                if (tempRestoredViewShape != null)
                    gotOne = true;
                
                if (WithTransition && tempRestoredViewShape != null)
                {
                    // With no source shape on the canvas, the copy is still restored but gets no
                    // transition.
                    var sourceGameObject = LocalShapeCanvas
                        .GetExistingShapeFromCanvasById(targetDesignState.relatedShapeIDList[i]);

                    if (sourceGameObject != null)
                    {
                        Sequence transitionSequence = DOTween.Sequence();

                        switch (LoadingReason)
                        {
                            case DesignManager.DesignLoadReason.showReplay:
                                {
                                    // In a show replay the copy is outlined when the sequence
                                    // starts and its source is outlined next. A zero-duration
                                    // DOMove then snaps the copy to its model position.
                                    transitionSequence.OnStart(() =>
                                    {
                                        tempRestoredViewShape.HighlightShape(LocalReplayManager.outlineOnlyMat, true, TransitionTime, false, false, false);
                                    });
                                
                                    var sourceVS = sourceGameObject.GetComponent<ViewShape>();
                                    transitionSequence.AppendCallback(() => { sourceVS.HighlightShape(LocalReplayManager.outlineOnlyMat, false, TransitionTime, false, false, false); });
                                
                                    transitionSequence.Append(tempRestoredViewShape.transform.DOMove(tempRestoredViewShape.dataModelShape.GetPosition(), 0));
                                    break;
                                }
                            case DesignManager.DesignLoadReason.matchReplay:
                                {
                                    // In a match replay the copy is hidden, snapped into place,
                                    // and held for 0.33 s.
                                    tempRestoredViewShape.Hide(true);
                                    transitionSequence.Append(tempRestoredViewShape.transform.DOMove(tempRestoredViewShape.dataModelShape.GetPosition(), 0));
                                    transitionSequence.AppendInterval(0.33f);
                                    
                                    break;
                                }
                        }
                        
                        // Both replay branches end the same way, with an outline call of zero
                        // duration and a one-second-strength shake over 0.5 s. For other load
                        // reasons only these steps run.
                        transitionSequence.AppendCallback(() => { tempRestoredViewShape.HighlightShape(LocalReplayManager.outlineOnlyMat, false, 0f, false, false, false); });

                        transitionSequence.Join(tempRestoredViewShape.transform.DOShakeScale(0.5f, 1f, 50, 90f, true));
                        
                        transitionSequences.Join(transitionSequence);
                    }
                }
            }

            return gotOne;
        }
    }
}

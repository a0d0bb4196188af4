/*
 * Replays, performs and reverses shape deletions. It has two modes, chosen by whether a design
 * state was given. A user deletion builds its own record from the candidate GameObjects and
 * removes them directly. A replay or undo step applies a stored state instead. Both modes clear
 * the canvas parentUID on delete, and the data-state undo puts it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using CyneRa;
using CyneRa.Legacy;
using UnityEngine;
using DataModel;
using Cysharp.Threading.Tasks;
using Debug = UnityEngine.Debug;

namespace CyneRa.Actions {
    public class ShaperAction_DeleteType : ShaperReplayAction
    {
        /// <summary>
        /// Only filled by the user-driven constructor; the state-driven one leaves it null.
        /// </summary>
        public List<GameObject> DeleteShapeCandidates { get; private set; }

        public ShaperAction_DeleteType(DesignEditorState stateInfo, ShapeCanvas targetShaper, bool withTransition)
            : base(stateInfo, targetShaper, ReplayManager.Instance, withTransition, DesignManager.Instance.designLoadReason, ReplayManager.Instance.StepTime)
        {
        }

        /// <summary>
        /// Passes a null state to the base, which is what makes Execute and UnExecute take the
        /// user-driven path.
        /// </summary>
        public ShaperAction_DeleteType(List<GameObject> shapesToDelete, ShapeCanvas targetShaper, bool withTransition)
            : base(null, targetShaper, ReplayManager.Instance, withTransition, DesignManager.Instance.designLoadReason, ReplayManager.Instance.StepTime)
        {
            DeleteShapeCandidates = new List<GameObject>(shapesToDelete);
        }

        public override async UniTask Execute(Action<bool, object> onExecuteComplete)
        {
            bool result = false;
            // A null state marks an action built from live GameObjects rather than a recorded
            // state.
            if (LocalDesignEditorState == null)
            {
                result = DoActionBasedOnUser();
            }
            else
            {
                result = DoActionBasedOnDataState();
            }

            onExecuteComplete?.Invoke(result, null);
        }

        public override async UniTask UnExecute(Action<bool, object> onUnExecuteComplete)
        {
            bool result = false;
            if (LocalDesignEditorState == null)
            {
                result = UnDoActionBasedOnUser();
            }
            else
            {
                result = UnDoActionBasedOnDataState();
            }

            onUnExecuteComplete?.Invoke(result, null);
        }

        protected override bool DoActionBasedOnDataState()
        {
            DesignEditorState record = CloneRecord(LocalDesignEditorState);
            UndoRecords.Add(record);

            Sequence finalSequence = DOTween.Sequence();
            foreach (var tempShapeState in LocalDesignEditorState.shapeStatesList)
            {
                var tempTargetShapeInScene = LocalShapeCanvas.GetExistingShapeFromCanvasById(tempShapeState.shapeID);
                if (tempTargetShapeInScene == null)
                    continue;

                ViewShape tempTargetViewShapeInScene;
                if (WithTransition)
                {
                    tempTargetViewShapeInScene = tempTargetShapeInScene.GetComponent<ViewShape>();

                    // In a match replay only the user's linked shape is outlined here; the shape
                    // is not removed in this branch.
                    if (LoadingReason == DesignManager.DesignLoadReason.matchReplay)
                    {
                        var tempTargetUserShapeLink = LocalReplayManager.GetUsersShapeLink(tempTargetViewShapeInScene.dataModelShape.modelBase.shapeID);
                        if(tempTargetUserShapeLink != null)
                            tempTargetUserShapeLink.HighlightShape(LocalReplayManager.outlineOnlyMat, true, 0f, false, true, false);
                        else
                        {
                            Debug.LogError(
                                $"shape link not valid for id {tempTargetViewShapeInScene.dataModelShape.modelBase.shapeID}");
                        }
                    }
                    else
                    {
                        // Outside match replay the removal and Delete are deferred into a
                        // callback, so the shape disappears when the shared sequence reaches it.
                        Sequence innerSeq = DOTween.Sequence();
                        innerSeq.AppendCallback(() =>
                        {
                            LocalShapeCanvas.RemoveShape(tempTargetShapeInScene, false);
                            tempTargetViewShapeInScene.Delete();
                        });
                        finalSequence.Join(innerSeq);
                    }
                }
                else
                {
                    LocalShapeCanvas.RemoveShape(tempTargetShapeInScene, false);
                }
            }

            // Deleting clears the canvas parentUID. The value stays in the state, so the
            // data-state undo can put it back.
            if (!string.IsNullOrEmpty(LocalDesignEditorState.parentUID))
            {
                LocalShapeCanvas.editCanvasSaveInfo.parentUID = string.Empty;
            }

            if (WithTransition)
            {
                LocalShapeCanvas.PlayContextualSound(LocalDesignEditorState.actionType);
                TransitionSequences.Join(finalSequence);
            }
            
            return true;
        }

        protected override bool UnDoActionBasedOnDataState()
        {
            Sequence finalSequence = DOTween.Sequence();
            
            foreach (var tempShapeState in LocalDesignEditorState.shapeStatesList)
            {
                var tempShape = LocalShapeCanvas.UnDoDeletedObject(tempShapeState);

                if (tempShape != null)
                {
                    if (WithTransition)
                    {
                        if (LoadingReason == DesignManager.DesignLoadReason.matchReplay)
                            tempShape.HighlightShape(LocalReplayManager.outlineOnlyMat, false, 0f, false, false, false);

                        // Shakes are appended rather than joined, so restored shapes shake one
                        // after another; e.g. three shapes with TransitionTime 1 take 1.5 s.
                        finalSequence.Append(tempShape.transform.DOShakeScale(TransitionTime / 2, 0.25f, 50, 90f, true));
                    }
                }
            }

            // The redo record is cloned only after the shapes are restored.
            DesignEditorState record = CloneRecord(LocalDesignEditorState);
            RedoRecords.Add(record);


            if (!string.IsNullOrEmpty(LocalDesignEditorState.parentUID))
            {
                LocalShapeCanvas.editCanvasSaveInfo.parentUID = LocalDesignEditorState.parentUID;
            }
            
            if (WithTransition)
            {
                TransitionSequences.Join(finalSequence);
            }

            return true;
        }

        protected override bool DoActionBasedOnUser()
        {
            var tempPosition = ReferenceManagerSplash.Instance.editorShapesCamera.transform.position;
            var tempEuler = ReferenceManagerSplash.Instance.editorShapesCamera.transform.eulerAngles;

            // The record captures the editor camera pose, the candidates and the current parentUID
            // and lastChange before anything is cleared or removed. That lets undo rebuild the
            // prior state.
            var record = new DesignEditorState(LocalShapeCanvas, DeleteShapeCandidates, null,
                UndoRedoType.deleteShape, tempPosition, tempEuler, false, PrecisionType.Default,LocalShapeCanvas.editCanvasSaveInfo.lastChange,
                SocialManager.Instance.m_sUsername, LocalShapeCanvas.editCanvasSaveInfo.parentUID);

            if (!string.IsNullOrEmpty(LocalShapeCanvas.editCanvasSaveInfo.parentUID))
            {
                LocalShapeCanvas.editCanvasSaveInfo.parentUID = string.Empty;
            }
            
            UndoRecords.Add(record);

            foreach (var targetShape in DeleteShapeCandidates)
            {
                LocalShapeCanvas.RemoveShape(targetShape, false);
            }

            // lastChange is stamped with the current ticks after removal, while the record keeps
            // the earlier value.
            LocalShapeCanvas.editCanvasSaveInfo.lastChange = DateTime.Now.Ticks;

            return true;
        }
    }
}

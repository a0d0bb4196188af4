/*
 * Replays the creation of a hand-drawn shape. Execute brings back the recorded shapes through
 * UnDoDeletedObject and fails, with no undo record, when none come back. UnExecute removes the
 * shapes from the canvas and, on a ShaperCanvas, deletes their mesh from the "_drawn" category,
 * the shape explorer, the remote drawer and MeshManager. With transitions on, restored shapes
 * shake in scale and removed shapes flash red before Delete runs. CloneRecord is overridden to
 * build a new state from the shape id lists.
 */
using System;
using System.Linq;
using Cysharp.Threading.Tasks;
using DataModel;
using DG.Tweening;
using CyneRa.Legacy;
using UnityEngine;

namespace CyneRa.Actions
{
    public class ShaperAction_NewDrawnShape : ShaperReplayAction
    {
        public ShaperAction_NewDrawnShape(DesignEditorState stateInfo, ShapeCanvas targetShaper, bool withTransition)
            : base(stateInfo, targetShaper, ReplayManager.Instance, withTransition,
                DesignManager.Instance.designLoadReason, ReplayManager.Instance.StepTime) {}

        public override async UniTask Execute(Action<bool, object> onExecuteComplete)
        {
            var transitionSequences = DOTween.Sequence();
            // Restoring comes before the undo record. If nothing could be restored, no record is
            // added and the callback receives false.
            var foundValidObjectFromCloneRecords = RetrieveObjects(LocalDesignEditorState, ref transitionSequences);
            if (foundValidObjectFromCloneRecords == false)
            {
                onExecuteComplete?.Invoke(false, null);
                return;
            }

            var actionStartRecord = CloneRecord(LocalDesignEditorState);
            UndoRecords.Add(actionStartRecord);
            if (WithTransition)
            {
                LocalShapeCanvas.PlayContextualSound(LocalDesignEditorState.actionType);
                // The local sequence is joined into TransitionSequences only when transitions are
                // on.
                TransitionSequences.Join(transitionSequences);
            }

            onExecuteComplete?.Invoke(true, null);
        }

        public override async UniTask UnExecute(Action<bool, object> onUnExecuteComplete)
        {
            // The redo record is cloned before any shape is removed.
            var tempRecord = CloneRecord(LocalDesignEditorState);
            RedoRecords.Add(tempRecord);
            var transitionSequences = DOTween.Sequence();
            foreach (var shape in LocalDesignEditorState.shapeStatesList)
            {
                var tempObjectToDestroy = LocalShapeCanvas.GetExistingShapeFromCanvasById(shape.shapeID);
                if (tempObjectToDestroy == null)
                {
                    continue;
                }

                // The mesh id is decoded from the recorded buffer rather than read from the live
                // object.
                var meshUID = shape.ExtractBufferToDataModelShape().modelBase.meshUID;
                // Mesh cleanup happens only on a ShaperCanvas; other canvas types keep the mesh
                // data.
                if (LocalShapeCanvas.CanvasType == CanvasType.ShaperCanvas)
                {
                    ClearLocalMeshData(meshUID);
                }

                if (WithTransition == false)
                {
                    // Without a transition, the shape is removed with the false flag and gets no
                    // flash or Delete callback.
                    LocalShapeCanvas.RemoveShape(tempObjectToDestroy, false);
                    continue;
                }

                // With a transition, RemoveShape is called with its default flag, then the shape
                // is outlined instantly and flashed.
                var tempViewShape = tempObjectToDestroy.GetComponent<ViewShape>();
                LocalShapeCanvas.RemoveShape(tempObjectToDestroy);
                var tempMaterial = tempViewShape.HighlightShape(LocalReplayManager.outlineOnlyMat, false, 0f);
                var shapeTransition = DOTween.Sequence();
                // Four cycles of red then transparent black at 0.1 s each, so 0.8 s in total;
                // Delete runs only when the sequence completes.
                for (var i = 0; i < 4; i++)
                {
                    shapeTransition.Append(tempMaterial.DOColor(Color.red, 0.1f));
                    shapeTransition.Append(tempMaterial.DOColor(new Color(0f, 0f, 0f, 0f), 0.1f));
                }

                shapeTransition.OnComplete(tempViewShape.Delete);
                transitionSequences.Join(shapeTransition);
            }

            if (WithTransition)
            {
                LocalShapeCanvas.PlayContextualSound(LocalDesignEditorState.actionType);
                TransitionSequences.Join(transitionSequences);
            }

            onUnExecuteComplete?.Invoke(true, null);
        }

        /// <summary>
        /// Builds a new state from the shape ids, a copy of relatedShapeIDList and the template's
        /// action, camera, resize and precision fields, using the canvas's lastChange rather than
        /// the template's. Copying the related list means later edits to the template's list do not
        /// reach the record.
        /// </summary>
        protected override DesignEditorState CloneRecord(DesignEditorState templateState)
        {
            var listLatest = templateState.shapeStatesList.Select(x => x.shapeID).ToList();
            var relatedListLatest = new System.Collections.Generic.List<int>(templateState.relatedShapeIDList);

            return new DesignEditorState(
                LocalShapeCanvas
                , listLatest
                , relatedListLatest
                , templateState.actionType
                , templateState.cameraPos
                , templateState.cameraDir
                , templateState.resizeMode
                , templateState.precisionType
                , LocalShapeCanvas.editCanvasSaveInfo.lastChange
                , templateState.username);
        }

        /// <summary>
        /// Returns true if at least one shape came back. Shapes for which UnDoDeletedObject returns
        /// null are skipped, and an empty list gives false.
        /// </summary>
        private bool RetrieveObjects(DesignEditorState targetDesignState, ref Sequence transitionSequences)
        {
            var anyValidObjectCloned = false;
            foreach (var shape in targetDesignState.shapeStatesList)
            {
                var tempReEnabledViewShape = LocalShapeCanvas.UnDoDeletedObject(shape);
                if (tempReEnabledViewShape == null)
                {
                    continue;
                }

                anyValidObjectCloned = true;
                if (WithTransition == false)
                {
                    continue;
                }

                var shapeTransition = DOTween.Sequence();
                // showReplay outlines the shape with the true flag over TransitionTime when the
                // sequence starts. matchReplay hides the shape now and outlines it instantly at
                // start. Any other reason gets no highlight but still shakes.
                switch (LoadingReason)
                {
                    case DesignManager.DesignLoadReason.showReplay:
                        shapeTransition.OnStart(() =>
                        {
                            tempReEnabledViewShape.HighlightShape(LocalReplayManager.outlineOnlyMat, true, TransitionTime);
                        });
                        break;
                    case DesignManager.DesignLoadReason.matchReplay:
                        tempReEnabledViewShape.Hide(true);
                        shapeTransition.OnStart(() =>
                        {
                            tempReEnabledViewShape.HighlightShape(LocalReplayManager.outlineOnlyMat, false, 0f);
                        });
                        break;
                }

                // The shake lasts half of TransitionTime, with strength 0.25 and vibrato 50; for a
                // TransitionTime of 1, it runs 0.5 s.
                shapeTransition.Append(tempReEnabledViewShape.transform.DOShakeScale(TransitionTime / 2f, 0.25f, 50));
                transitionSequences.Join(shapeTransition);
            }

            return anyValidObjectCloned;
        }

        /// <summary>
        /// Removes one mesh id from each place a drawn shape is kept, in this order, ending with
        /// MeshManager.
        /// </summary>
        private void ClearLocalMeshData(string meshUID)
        {
            // The id is removed from the "_drawn" category list only if that key exists.
            if (HandleSocialEvents.Instance.meshInCategoriesIds.ContainsKey("_drawn"))
            {
                HandleSocialEvents.Instance.meshInCategoriesIds["_drawn"].Remove(meshUID);
            }

            // The explorer grid is updated only while "_drawn" is the current category.
            if (UserSettings.Instance.currentCategory == "_drawn")
            {
                ShapeExplorer.Instance.RemoveShapeFromGrid(
                    ReferenceManagerStart.Instance.shape3DInShapePanelGrid.GetComponent<UIGrid>(), meshUID);
            }

            if (ShapeExplorer.Instance != null)
            {
                ShapeExplorer.Instance.RemoveShapeFromInternalPack(EnuDesignType.Shaper, "_drawn", meshUID);
            }

            // The drawer removal is attempted only while connected to the internet.
            if (SocialManager.Instance.m_bIsConnectedToInternet)
            {
                SocialManager.Instance.RemoveMeshFromDrawer(meshUID, MeshType.shape, HandleSocialEvents.Instance.gameObject);
            }

            // MeshManager removal has no guard and runs on every call.
            MeshManager.Instance.RemoveMesh(meshUID);
        }
    }
}

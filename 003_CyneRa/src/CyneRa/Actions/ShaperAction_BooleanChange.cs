/*
 * Replays a recorded boolean shape operation on the canvas and reverses it. Execute splits the
 * action's shape states into parents already on the canvas and generated results that are not,
 * then either restores the stored results or, with ForceRegenerate, rebuilds them through a
 * coroutine and reports failure to the callback. The parents and any result that fed another
 * result are then hidden and flagged wasMergedByBoolean, an undo record is stored, and a group
 * action runs on the state minus the result entries. UnExecute stores a redo record, removes
 * canvas shapes whose boolean parents are listed, restores the others and reruns the group action
 * on the full state.
 */
using Cysharp.Threading.Tasks;
using DataModel;
using DG.Tweening;
using CyneRa.Legacy;
using CyneRa.Utilities;
using MCut_Dotnet;
using MEC;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CyneRa.Actions
{
    public class ShaperAction_BooleanChange : ShaperReplayAction
    {
        /// <summary>
        /// Chooses the path in Execute: when true the results are regenerated and a failed
        /// regeneration ends Execute with a false callback; when false the stored result shapes are
        /// restored from their recorded data.
        /// </summary>
        public bool ForceRegenerate { get; protected set; }

        /// <param name="forceRegenerate">In lesson playback and student design validation, force the boolean re-evaluation</param>
        public ShaperAction_BooleanChange(Legacy.DesignEditorState stateInfo, Legacy.ShapeCanvas targetShaper, bool withTransition, bool forceRegenerate) :
            base(stateInfo, targetShaper, Legacy.ReplayManager.Instance, withTransition, Legacy.DesignManager.Instance.designLoadReason, Legacy.ReplayManager.Instance.StepTime)
        {
            ForceRegenerate = forceRegenerate;
        }

        public override async UniTask Execute(Action<bool, object> onExecuteComplete)
        {
            Dictionary<int, (ViewShape viewShape, DataModelShape dataModelShape)> tempParentViewShapesInCanvas;
            Dictionary<int, DataModelShape> tempGeneratedChildShapesFromState;

            // Shapes listed in the state that already exist on the canvas are treated as parents;
            // the rest are the boolean results to bring back.
            GetParentAndChildShapes(LocalDesignEditorState, out tempParentViewShapesInCanvas, out tempGeneratedChildShapesFromState);

            // Collects the sequences returned by the helpers below. The hiding and restoring
            // happen at once when each helper runs, and this sequence only reaches the shared
            // TransitionSequences when WithTransition is set.
            Sequence tempTransitionSequences = DOTween.Sequence();

            if (ForceRegenerate)
            {
                Legacy.DesignEditorState tempParentShapeStates, tempChildShapeStates;

                // Awaited before any hiding, so the shapes are only changed once the regenerated
                // results are known to be good.
                bool boolSuccess = await ForceRegenerateBooleanResults(tempParentViewShapesInCanvas, tempGeneratedChildShapesFromState);

                if (boolSuccess)
                {
                    Sequence tempHideParentSequence = HideParentShapes(tempParentViewShapesInCanvas);
                    tempTransitionSequences.Join(tempHideParentSequence);

                    Sequence tempHideIntermediateResultsSequence = HideIntermediateResults(tempGeneratedChildShapesFromState);
                    tempTransitionSequences.Join(tempHideIntermediateResultsSequence);

                    // The undo record keeps the full state, results included; the removals below
                    // are made on the second clone, which goes to the group action.
                    tempParentShapeStates = CloneRecord(LocalDesignEditorState);
                    UndoRecords.Add(tempParentShapeStates);                    
                    tempChildShapeStates = CloneRecord(LocalDesignEditorState);


                    // Dropping every result ID leaves only the parent shape states. Example: a
                    // state listing parents 1 and 2 and result 7 passes only 1 and 2 to the group
                    // action.
                    foreach (KeyValuePair<int, DataModelShape> tempKeyPair in tempGeneratedChildShapesFromState)
                    {
                        tempChildShapeStates.shapeStatesList.RemoveAll(x => x.shapeID == tempKeyPair.Key);
                    }

                    ShaperAction_Group tempGroupAction = new ShaperAction_Group(tempChildShapeStates, LocalShapeCanvas, false);


                    if (WithTransition)
                    {
                        TransitionSequences.Join(tempTransitionSequences);
                    }

                    tempGroupAction.InstantExecute();
                }
                else
                {
                    // Failure is reported before any shape is hidden or any undo record added.
                    onExecuteComplete?.Invoke(false, null);
                    return;
                }
                
            }
            else
            {
                Sequence tempHideParentSequence = HideParentShapes(tempParentViewShapesInCanvas);
                tempTransitionSequences.Join(tempHideParentSequence);

                // Restoring must come before HideIntermediateResults, which looks each result up
                // on the canvas and skips any it cannot find.
                Sequence tempRetrieveBooleanSequence = RetrieveBooleanObjects(tempGeneratedChildShapesFromState);
                tempTransitionSequences.Join(tempRetrieveBooleanSequence);

                Sequence tempHideIntermediateResultsSequence = HideIntermediateResults(tempGeneratedChildShapesFromState);
                tempTransitionSequences.Join(tempHideIntermediateResultsSequence);


                
                Legacy.DesignEditorState tempParentShapeStates = CloneRecord(LocalDesignEditorState);
                UndoRecords.Add(tempParentShapeStates);
                Legacy.DesignEditorState tempChildShapeStates = CloneRecord(LocalDesignEditorState);


                foreach (KeyValuePair<int, DataModelShape> tempKeyPair in tempGeneratedChildShapesFromState)
                {
                    tempChildShapeStates.shapeStatesList.RemoveAll(x => x.shapeID == tempKeyPair.Key);
                }

                ShaperAction_Group tempGroupAction = new ShaperAction_Group(tempChildShapeStates, LocalShapeCanvas, false);


                if (WithTransition)
                {
                    TransitionSequences.Join(tempTransitionSequences);
                }

                tempGroupAction.InstantExecute();
            }

            // Reached by both paths; only a failed regeneration reports false.
            onExecuteComplete?.Invoke(true, null);
        }

        /// <summary>
        /// UnExecute is called by the replay that is currently running to rebuild the replay until the point of this action
        /// </summary>
        public override async UniTask UnExecute(Action<bool, object> onUnExecuteComplete)
        {
            // The redo record is taken before any shape is removed or restored.
            Legacy.DesignEditorState tempDesignEditorState = CloneRecord(LocalDesignEditorState);
            RedoRecords.Add(tempDesignEditorState);

            List<ViewShape> tempViewShapesToDestroy = new List<ViewShape>();

            // IDs of every shape state in this action's record, used to test whether a canvas
            // shape's boolean parents are listed.
            List<int> tempShapeIdsInRedoRecords = LocalDesignEditorState.shapeStatesList.Select(x => x.shapeID).ToList();

            for (int i = 0; i < LocalDesignEditorState.shapeStatesList.Count; i++)
            {
                int tempShapeIdInRecord = LocalDesignEditorState.shapeStatesList[i].shapeID;
                GameObject tempShapeInScene = LocalShapeCanvas.GetExistingShapeFromCanvasById(tempShapeIdInRecord);

                if (tempShapeInScene == null) continue;

                ViewShape tempShapeInSceneViewShape = tempShapeInScene.GetComponent<ViewShape>();

                // The returned flag is passed on to GetCreatedByShapesOnly to read the shape's
                // parent IDs.
                bool shapeIsUsingCGAL = LocalShapeCanvas.GetMCutShapeCreationInfo(tempShapeInSceneViewShape.dataModelShape, out McutVersionType tempMCutVersionType);

                List<int> tempBooleanParentShapeIds = tempShapeInSceneViewShape.dataModelShape.GetCreatedByShapesOnly(shapeIsUsingCGAL);

                // A shape with no created-by parents is restored rather than removed.
                if (tempBooleanParentShapeIds == null || (tempBooleanParentShapeIds != null && tempBooleanParentShapeIds.Count == 0))
                {
                    tempViewShapesToDestroy.Add(tempShapeInSceneViewShape);
                    continue;
                }
                else
                {
                    //remove the existing state to mimic undoing the parent CSG shapes
                    bool parentInUndoRedoRecords = tempBooleanParentShapeIds.Any(tempRelatedShapeId => tempShapeIdsInRedoRecords.Any(tempParentShapeId => tempParentShapeId == tempRelatedShapeId));
                    // A shape none of whose parents are in the record is restored too; one with at
                    // least one listed parent is removed from the canvas. Example: parents [3, 4]
                    // against record IDs {1, 4, 9} match on 4, so that shape is removed.
                    if (!parentInUndoRedoRecords)
                    {
                        tempViewShapesToDestroy.Add(tempShapeInSceneViewShape);
                        continue;
                    }
                    else
                    {
                        LocalShapeCanvas.RemoveShape(tempShapeInScene, false);
                        continue;
                    }
                }
            }


            // Reverses what the hide helpers did: boolean modifiers are stripped, the merged flag
            // cleared, and the object, renderer and collider re-enabled.
            foreach (ViewShape tempViewShape in tempViewShapesToDestroy)
            {
                //csg or cgal modifier options
                tempViewShape.dataModelShape.RemoveModifier(ModifierType.SubtractForMCut);
                tempViewShape.dataModelShape.RemoveModifier(ModifierType.Subtract);
                tempViewShape.dataModelShape.RemoveModifier(ModifierType.Intersection);
                tempViewShape.dataModelShape.RemoveModifier(ModifierType.Union);
                tempViewShape.dataModelShape.RemoveModifier(ModifierType.UnionJUCE);
                tempViewShape.dataModelShape.RemoveModifier(ModifierType.UnionForMCut);
                tempViewShape.dataModelShape.modelBase.wasMergedByBoolean = false;

                if (!tempViewShape.gameObject.activeSelf)
                {
                    tempViewShape.gameObject.SetActive(true);
                }

                Renderer tempRenderer = tempViewShape.GetComponent<Renderer>();

                if (tempRenderer != null)
                {
                    tempRenderer.enabled = true;
                }

                tempViewShape.OnMeshChanged();

                Collider tempCollider = tempViewShape.GetComponent<Collider>();

                if (tempCollider != null)
                {
                    tempCollider.enabled = true;
                }
            }

            // Cleared on the shared replay manager before the group action runs with the untrimmed
            // state.
            LocalReplayManager.appliedBoolean = false;

            ShaperAction_Group tempGroupAction = new ShaperAction_Group(LocalDesignEditorState, LocalShapeCanvas, false);
            tempGroupAction.InstantExecute();

            onUnExecuteComplete?.Invoke(true, null);
        }

        /// <summary>
        /// Each shape state is unpacked from its buffer; an ID found on the canvas goes into the
        /// parent map with its live ViewShape and the recorded model, otherwise into the result
        /// map. Duplicate IDs keep their first entry, and an ID in the parent map is never also
        /// added as a result.
        /// </summary>
        private void GetParentAndChildShapes(Legacy.DesignEditorState targetDesignEditorState, out Dictionary<int, (ViewShape viewShape, DataModelShape dataModelShape)> parentViewShapesInCanvas, out Dictionary<int, DataModelShape> generatedChildShapes)
        {
            //set out variables
            generatedChildShapes = new Dictionary<int, DataModelShape>();
            parentViewShapesInCanvas = new Dictionary<int, (ViewShape viewShape, DataModelShape dataModelShape)>();

            for (int i = 0; i < targetDesignEditorState.shapeStatesList.Count; i++)
            {
                int tempShapeIdInRecord = targetDesignEditorState.shapeStatesList[i].shapeID;
                DataModelShape tempShapeDataModelInRecord = targetDesignEditorState.shapeStatesList[i].ExtractBufferToDataModelShape();

                if (!parentViewShapesInCanvas.ContainsKey(tempShapeIdInRecord))
                {
                    GameObject tempShapeExistInScene = LocalShapeCanvas.GetExistingShapeFromCanvasById(tempShapeIdInRecord);

                    if (tempShapeExistInScene != null)
                    {
                        ViewShape tempShapeInSceneViewShape = tempShapeExistInScene.GetComponent<ViewShape>();
                        parentViewShapesInCanvas.Add(tempShapeIdInRecord, (tempShapeInSceneViewShape, tempShapeDataModelInRecord));
                    }
                    else
                    {
                        if (!generatedChildShapes.ContainsKey(tempShapeIdInRecord))
                        {
                            generatedChildShapes.Add(tempShapeIdInRecord, tempShapeDataModelInRecord);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Hides each parent at once: reveal cancelled, highlight removed, renderer and collider
        /// disabled, object deactivated. The live model is flagged wasMergedByBoolean and given the
        /// recorded model's modifiers, which UnExecute removes again for shapes it restores. The
        /// returned sequence has no tweens added.
        /// </summary>
        private Sequence HideParentShapes(Dictionary<int, (ViewShape viewShape, DataModelShape dataModelShape)> parentViewShapeDict)
        {
            Sequence tempSequence = DOTween.Sequence();

            foreach (KeyValuePair<int, (ViewShape viewShape, DataModelShape dataModelShape)> tempParentShapeData in parentViewShapeDict)
            {
                ViewShape tempViewShape = tempParentShapeData.Value.viewShape;

                tempViewShape.CancelReveal();
                tempViewShape.RemoveHighlight();

                Renderer tempRenderer = tempViewShape.GetComponent<Renderer>();
                if (tempRenderer != null)
                {
                    tempRenderer.enabled = false;
                }

                Collider tempCollider = tempViewShape.GetComponent<Collider>();
                if (tempCollider != null)
                {
                    tempCollider.enabled = false;
                }

                if (tempViewShape.gameObject.activeSelf)
                {
                    tempViewShape.gameObject.SetActive(false);
                }

                tempViewShape.dataModelShape.modelBase.wasMergedByBoolean = true;

                DataModelShape tempDataModelShape = tempParentShapeData.Value.dataModelShape;
                tempViewShape.dataModelShape.modelBase.modifiers = tempDataModelShape.modelBase.modifiers;
            }

            return tempSequence;
        }

        /// <summary>
        /// Brings each stored result back onto the canvas from its recorded model through
        /// UnDoDeletedObject; the returned sequence likewise has no tweens.
        /// </summary>
        private Sequence RetrieveBooleanObjects(Dictionary<int, DataModelShape> generatedChildShapes)
        {
            Sequence tempSequence = DOTween.Sequence();

            foreach (KeyValuePair<int, DataModelShape> tempShape in generatedChildShapes)
            {
                LocalShapeCanvas.UnDoDeletedObject(tempShape.Value);
            }

            return tempSequence;
        }

        /// <summary>
        /// Hides results that served as input to a result: an ID is picked when it appears in any
        /// result's createdByShapes list anywhere but the last position.
        /// </summary>
        private Sequence HideIntermediateResults(Dictionary<int, DataModelShape> generatedChildShapes)
        {
            List<int> tempIdsToEdit = new List<int>();
            List<int> tempShapeIds = new List<int>(generatedChildShapes.Keys);

            foreach (int tempShapeId in tempShapeIds)
            {
                foreach (KeyValuePair<int, DataModelShape> tempKeyPair in generatedChildShapes)
                {
                    DataModelShape tempDataModelShape = tempKeyPair.Value;

                    // Example: result 11 with createdByShapes [10, 3, 11] drops the last entry,
                    // [10, 3] contains 10, so 10 is picked. An ID is added once per result listing
                    // it, and an empty list yields nothing because Take with -1 returns no items.
                    if (tempDataModelShape.modelBase.createdByShapes.Take(tempDataModelShape.modelBase.createdByShapes.Count - 1).ToList().Contains(tempShapeId))
                    {
                        tempIdsToEdit.Add(tempShapeId);
                    }
                }
            }

            Sequence tempSequence = DOTween.Sequence();

            // IDs not on the canvas are skipped; each found one is hidden like a parent but keeps
            // its own modifiers.
            foreach (int tempId in tempIdsToEdit)
            {
                GameObject tempShapeInScene = LocalShapeCanvas.GetExistingShapeFromCanvasById(tempId);

                if (tempShapeInScene == null) continue;

                ViewShape tempViewShape = tempShapeInScene.GetComponent<ViewShape>();

                tempViewShape.CancelReveal();
                tempViewShape.RemoveHighlight();

                Renderer tempRenderer = tempViewShape.GetComponent<Renderer>();

                if (tempRenderer != null)
                {
                    tempRenderer.enabled = false;
                }

                Collider tempCollider = tempViewShape.GetComponent<Collider>();

                if (tempCollider != null)
                {
                    tempCollider.enabled = false;
                }

                if (tempViewShape.gameObject.activeSelf)
                {
                    tempViewShape.gameObject.SetActive(false);
                }

                tempViewShape.dataModelShape.modelBase.wasMergedByBoolean = true;
            }

            return tempSequence;
        }

        /// <summary>
        /// Returns false when the inputs fail validation, when no parent cut shape is found, or
        /// when the coroutine reports failed results. The failed list starts empty, so the result
        /// counts as a success if the callback never fires.
        /// </summary>
        private async UniTask<bool> ForceRegenerateBooleanResults(Dictionary<int, (ViewShape viewShape, DataModelShape dataModelShape)> tempFoundParentShapesInScene, Dictionary<int, DataModelShape> tempGeneratedChildShapes)
        {
            if (!ValidateRegenerateInputs(in tempFoundParentShapesInScene, in tempGeneratedChildShapes))
            {
                return false;
            }

            List<DataModelShape> tempFailedResultShapes = new List<DataModelShape>();
            // Advanced module canvases pass a grid pitch factor of 0.01, all others 1.
            float tempSnapGridPitchResizeFactor = LocalShapeCanvas.CanvasType == CanvasType.AdvancedModuleCanvas ? 0.01f : 1;

            // The cut shape is chosen from the recorded parent models and the first result, which
            // is null when there are no results.
            DataModelShape tempParentCutShape = CanvasBooleanHelper.GetParentCutShapeDataModelShape(tempFoundParentShapesInScene.Select(x => x.Value.dataModelShape).ToList(), tempGeneratedChildShapes.Values.FirstOrDefault());

            if (tempParentCutShape == null) return false;

            // Its CSG type is the operation handed to the regeneration helper.
            ModifierType tempType = tempParentCutShape.GetCSGType();

            // Advanced module canvases use SketchCanvasBooleanHelper, others CanvasBooleanHelper;
            // both get the same arguments and report failures through the callback.
            var tempMECHandle = Timing.RunCoroutine
                (
                    LocalShapeCanvas.CanvasType == CanvasType.AdvancedModuleCanvas ?
                        SketchCanvasBooleanHelper.RegenerateAndMatchingBooleanResults_MCut(LocalShapeCanvas, tempGeneratedChildShapes.Values.ToList(),
                            null, tempSnapGridPitchResizeFactor, false, tempType,
                            (failedResultDataModelShapes) => { tempFailedResultShapes = failedResultDataModelShapes; })
                            :
                        CanvasBooleanHelper.RegenerateAndMatchingBooleanResults_MCut(LocalShapeCanvas, tempGeneratedChildShapes.Values.ToList(),
                            null, tempSnapGridPitchResizeFactor, false, tempType,
                            (failedResultDataModelShapes) => { tempFailedResultShapes = failedResultDataModelShapes; })
                );
            // Checks each frame until the MEC coroutine stops, so the failed list is read only
            // after the helper has finished.
            await UniTask.WaitUntil(() => !tempMECHandle.IsRunning);

            if (tempFailedResultShapes == null || tempFailedResultShapes.Count == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A null or empty result set passes; any single result using CGAL or CSG fails the whole
        /// set, so regeneration goes ahead only when every result uses neither.
        /// </summary>
        private bool ValidateRegenerateInputs(in Dictionary<int, (ViewShape viewShape, DataModelShape dataModelShape)> tempFoundParentShapesInScene, in Dictionary<int, DataModelShape> tempGeneratedChildShapes)
        {
            if (tempGeneratedChildShapes == null || tempGeneratedChildShapes.Count == 0)
            {
                return true;
            }

            foreach (KeyValuePair<int, DataModelShape> tempChildShapeInContext in tempGeneratedChildShapes)
            {
                if (tempChildShapeInContext.Value.IsUsingCGAL())
                {
                    return false;
                }

                if (tempChildShapeInContext.Value.IsUsingCSG())
                {
                    return false;
                }
            }

            return true;
        }
    }
}

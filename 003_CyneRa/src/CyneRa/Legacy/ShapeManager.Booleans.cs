/*
 * Runs boolean union and carve operations between selected shapes and the canvas shapes they
 * overlap, using either the MCut library or a legacy CSG helper. SetBoolean is the entry point: a
 * real modifier type opens boolean mode and, when ShouldUseMCut allows, starts the PerformBoolean
 * coroutine, which pairs each selected cut shape with its overlapping shapes, runs MCut per pair
 * and turns each result mesh into a new shape. Passing ModifierType.None closes the mode and calls
 * ApplyCSGResults, which builds one merged shape on the legacy path only. When shapes are created,
 * both paths hide the originals by setting wasMergedByBoolean and record an undo step that lists
 * the new shapes first. MCut results are read from static fields on MCutController once each run
 * stops.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Custom.Tool;
using DataModel;
using CyneRa.Helper;
using CyneRa.Utilities;
using MCut_Dotnet;
using MEC;
using SmartLocalization;
using UnityEngine;

namespace CyneRa.Legacy
{
    public partial class ShapeManager : MonoBehaviour
    {
        /// <summary>
        /// Coroutine that first collects, for each selected shape, the canvas shapes whose bounds
        /// overlap it. It then cuts every overlapping source with that selected shape, one pair at
        /// a time, and waits frames while each MCut job runs. At the end it either commits the new
        /// shapes with an undo step or rolls back everything it created. Each selected shape acts
        /// as the cut input, and the overlapping shapes are the sources whose look the result
        /// copies.
        /// </summary>
        public IEnumerator PerformBoolean(ModifierType modifierType)
        {
            // The progress popup opened here is closed at the end of the coroutine on both the
            // success path and the failure path.
            PopupGenerator.ShowViewPopup("EditorProgressPopup");
            List<GameObject> affectedShapes = new List<GameObject>();
            List<GameObject> createdShapes = new List<GameObject>();
            // Maps each original source to the shapes its last boolean produced, so that a later
            // cut shape in a Union can work on those results instead of the original.
            Dictionary<GameObject, List<GameObject>> createdShapesFromSources = new Dictionary<GameObject, List<GameObject>>();

            // Maps each selected cut shape to the overlapping canvas shapes it will be combined
            // with. A canvas shape that overlaps two selected shapes appears in both lists.
            var booleans = new Dictionary<GameObject, List<GameObject>>();
            List<ViewShape> unsupportedShapes = new List<ViewShape>();
            foreach (var selectedShape in selectedShapes)
            {
                var viewShape = selectedShape.GetComponent<ViewShape>();
                viewShape.AddModifier(modifierType);
                // Under MCut the selected shape also carries the CSG modifier, and the requested
                // union or carve modifier is added in every case.
                if (ShouldUseMCut(shapeCanvas.editCanvasSaveInfo)) viewShape.AddModifier(ModifierType.CSG);

                var targetBound = viewShape.meshForDisplay.bounds;
                foreach (var shapeGo in shapeCanvas.ShapesInCanvas)
                {
                    var targetViewShape = shapeGo.GetComponent<ViewShape>();
                    // Candidates exclude other selected shapes, shapes already merged away by an
                    // earlier boolean, and annotations.
                    if ((selectedShapes.Contains(shapeGo) == false)
                        && (targetViewShape.dataModelShape.modelBase.wasMergedByBoolean == false)
                        && (targetViewShape.dataModelShape.modelBase.isAnnotation == false)
                    )
                    {
                        var check = targetViewShape.BBIntersects(selectedShape, targetBound);
                        var check2 = ViewShape.AABBIntersects(selectedShape, shapeGo);
                        // A shape counts as overlapping when either the display-bounds test or the
                        // axis-aligned bounds test succeeds.
                        if (check || check2)
                        {
                            if (booleans.ContainsKey(selectedShape) == false)
                            {
                                booleans.Add(selectedShape, new List<GameObject>());
                            }

                            booleans[selectedShape].Add(shapeGo);
                        }
                    }
                }
            }

            if (unsupportedShapes.Count > 0)
                PopupManager.Instance.ShowInfoPopup("Oops!", "One of your shapes is too old to CUT with!", "",
                    doneCallback: null);

            // With no overlapping pair at all, the run goes straight to the failure path, which
            // shows the fail message and restores the selected shapes.
            var error = booleans.Count == 0 || unsupportedShapes.Count > 0;
            List<DataModelMesh> errorCachedDataModelMeshes = new List<DataModelMesh>();
            List<ViewShape> errorCachedViewShapes = new List<ViewShape>();

            if (!error)
            {
                foreach (var affectedShape in booleans)
                {
                    var tempCutShape = affectedShape.Key;
                    if (tempCutShape == null) continue;
                    var tempCutViewShape = tempCutShape.GetComponent<ViewShape>();
                    if (tempCutViewShape == null) continue;
                    // The cut shape is shown only as a wireframe while the operation runs. The
                    // wireframe object is built on first use and reactivated on later runs.
                    tempCutViewShape.GetComponent<Renderer>().enabled = false;
                    if (tempCutViewShape.wireframeObject == null)
                    {
                        tempCutViewShape.wireframeObject = tempCutViewShape.AddWireframeObject(
                            tempCutViewShape.transform, tempCutViewShape.meshForDisplay, wireframeMaterialMaker3DObject, 0);
                    }
                    else
                    {
                        tempCutViewShape.wireframeObject.SetActive(true);
                    }

                    // The cut input is gathered once per selected shape and reused for every
                    // source it is paired with.
                    var cutInputData = tempCutViewShape.GetMCutObjs();

                    if (!affectedShapes.Contains(tempCutShape)) affectedShapes.Add(tempCutShape);

                    foreach (var sourceShape in affectedShape.Value)
                    {
                        if (sourceShape == null) continue;

                        int sourceCount = 0;
                        GameObject currentSource = sourceShape;

                        // For a source already cut by an earlier selected shape, the do-while runs
                        // once per earlier result. For a fresh source it runs exactly once,
                        // because a do-while always runs its body before testing the condition.
                        int numCreatedShapes = createdShapesFromSources.ContainsKey(sourceShape)
                            ? createdShapesFromSources[sourceShape].Count
                            : 0;
                        List<GameObject> currentSourceResults = new List<GameObject>();
                        do
                        {
                            // Only for Union does each pass step to the next earlier result, so a
                            // second cut shape unites with the first union's output. For
                            // subtraction, currentSource stays the original source. Example: cut
                            // shapes A and B both overlap source S. A yields R1 and stores [R1]
                            // for S, so with B numCreatedShapes is 1 and the single pass uses R1.
                            if ((numCreatedShapes > 0) && (modifierType == ModifierType.Union))
                            {
                                currentSource = createdShapesFromSources[sourceShape][sourceCount];
                            }

                            // The counter advances before the bounds check, so the continue below
                            // still moves the loop on to the next result.
                            sourceCount++;

                            var sourceViewShape = currentSource.GetComponent<ViewShape>();
                            sourceViewShape.GetComponent<Renderer>().enabled = false;
                            if (sourceViewShape.wireframeObject == null)
                            {
                                sourceViewShape.wireframeObject = sourceViewShape.AddWireframeObject(
                                    sourceViewShape.transform, sourceViewShape.meshForDisplay,
                                    wireframeMaterialMaker3DObject, 0);
                            }
                            else
                            {
                                sourceViewShape.wireframeObject.SetActive(true);
                            }

                            var cutDataSources = sourceViewShape.GetMCutObjs();

                            var sourceMeshRenderer = sourceShape.GetComponent<MeshRenderer>();
                            var tempCutMeshRenderer = tempCutShape.GetComponent<MeshRenderer>();
                            // A pair whose renderer bounds do not overlap is skipped before MCut
                            // is called. In a do-while, continue jumps to the loop condition.
                            if (sourceMeshRenderer && tempCutMeshRenderer)
                            {
                                if (sourceMeshRenderer.bounds.Intersects(tempCutMeshRenderer.bounds) == false)
                                {
                                    continue;
                                }
                            }

                            // Sources go in as the first operand and the cut shape as the second,
                            // so Subtraction removes the cut shape's volume from the source.
                            var tempBooleanHandle = MCutController.Instance.MultiCCBoolean(
                                cutDataSources,
                                cutInputData,
                                modifierType == ModifierType.Union
                                    ? McutOperationType.Union
                                    : McutOperationType.Subtraction,
                                McutVersionType.ImprovedV1
                            );
                            // The coroutine yields one frame at a time until the MCut handle
                            // reports that it is no longer running.
                            while (tempBooleanHandle.IsRunning)
                            {
                                yield return Timing.WaitForOneFrame;
                            }

                            // Frames have passed while waiting, so any of these objects may have
                            // been destroyed in the meantime. Unity's null comparison also reports
                            // destroyed objects as null.
                            if ((sourceShape == null) || (currentSource == null) || (tempCutShape == null) ||
                                (tempCutViewShape == null))
                            {
                                error = true;
                                break;
                            }

                            if (!affectedShapes.Contains(currentSource))
                            {
                                affectedShapes.Add(currentSource);
                            }


                            // Lineage recorded on each result: the cut shape's ID, then the
                            // source's ID. The index of the result piece is appended per piece
                            // below.
                            var createdByShapes = new List<int>
                            {
                                tempCutViewShape.dataModelShape.modelBase.shapeID,
                                sourceViewShape.dataModelShape.modelBase.shapeID
                            };

                            var counter = 1;
                            // Results are read from static MCutController fields filled by the job
                            // that just finished, so they must be read before another boolean is
                            // started. A non-empty coroutineError marks the whole run as failed.
                            if (string.IsNullOrEmpty(MCutController.coroutineError))
                            {
                                for (int j = 0;
                                     j < MCutController
                                         .ProcessedMeshResults.Count;
                                     j++)
                                {
                                    TriangleMeshResult meshResult = MCutController
                                        .ProcessedMeshResults[j];
                                    // A null result, mesh or vertex array stops this result loop.
                                    // The error flag then ends the source and cut loops after the
                                    // do-while.
                                    if (meshResult == null)
                                    {
                                        error = true;
                                        Debug.LogError("[ShapeManager]: Mesh result null from mcut, aborted...");
                                        break;
                                    }

                                    if (meshResult.TriangulatedMesh == null)
                                    {
                                        error = true;
                                        Debug.LogError("[ShapeManager]: triangle mesh null from mcut, aborted...");
                                        break;
                                    }

                                    if (meshResult.TriangulatedMesh.vertices == null)
                                    {
                                        error = true;
                                        Debug.LogError("[ShapeManager]: mesh vertices null from mcut, aborted...");
                                        break;
                                    }

                                    // Mesh IDs are built as source ID, dash, cut ID, underscore,
                                    // then a counter that restarts at 1 for each pass. Example:
                                    // source 12 cut by shape 7 into two pieces gives "12-7_1" and
                                    // "12-7_2".
                                    var dataMesh = CanvasHelper.CreateDataModelMeshFromNativeMesh(
                                        sourceViewShape.dataModelShape.modelBase.shapeID + "-" +
                                        tempCutViewShape.dataModelShape.modelBase.shapeID +
                                        "_" + counter++,
                                        sourceShape.transform,
                                        meshResult.TriangulatedMesh,
                                        meshResult.MeshDoubleVerts,
                                        meshResult.MeshIndices,
                                        "", ""
                                    );

                                    dataMesh.objStr = meshResult.ObjString;

                                    // The new shape is placed with the original source's
                                    // transform, not with the transform of an intermediate result.
                                    var newViewShape =
                                        AddMCutBooleanShape(sourceShape.transform, dataMesh.uniqueID);
                                    newViewShape.dataModelShape.modelBase.createdByShapes =
                                        new List<int>(createdByShapes);
                                    newViewShape.dataModelShape.modelBase.createdByShapes.Add(j);
                                    // The cut shape becomes the boolean master and the source
                                    // becomes the style master. The new shape also joins the
                                    // source's group.
                                    newViewShape.dataModelShape.modelBase.booleanMaster =
                                        tempCutViewShape.dataModelShape.modelBase.shapeID;
                                    newViewShape.dataModelShape.modelBase.booleanStyleMaster =
                                        sourceViewShape.dataModelShape.modelBase.shapeID;
                                    newViewShape.dataModelShape.modelBase.groupUID =
                                        sourceViewShape.dataModelShape.modelBase.groupUID;
                                    newViewShape.AddModifier(ModifierType.CSG);


                                    // The new shape copies the source's colour, metallic,
                                    // smoothness, normal strength and matcap at the current time.
                                    var mtl = sourceViewShape.GetComponent<Renderer>().sharedMaterial;
                                    newViewShape.SetColor("_Color", mtl.color, currentTime);
                                    var mtlValues = sourceViewShape.dataModelShape.GetMetallicSmoothnessNormalStrength(currentTime);
                                    newViewShape.SetMetallic(mtlValues.x, currentTime);
                                    newViewShape.SetSmoothness(mtlValues.y, currentTime);
                                    newViewShape.SetNormalStrength(mtlValues.z, currentTime);
                                    newViewShape.SetMatcap(sourceViewShape.dataModelShape.GetMatcap(currentTime), currentTime, true);
                                    createdShapes.Add(newViewShape.gameObject);
                                    currentSourceResults.Add(newViewShape.gameObject);
                                    // Every new mesh and shape is cached so that the failure path
                                    // can remove them all. The success path clears these lists.
                                    errorCachedDataModelMeshes.Add(dataMesh);
                                    errorCachedViewShapes.Add(newViewShape);
                                }
                            }
                            else
                            {
                                error = true;
                                break;
                            }

                            // The shared progress bar is removed after each pair.
                            if (ViewShape.progressBar != null) ViewShape.progressBar.DeleteMe();
                            ViewShape.progressBar = null;
                        } while (sourceCount < (numCreatedShapes));

                        if (error) break;

                        // This pass's results replace any earlier entry for the source, so the
                        // next cut shape in a Union works on the newest pieces.
                        if (!createdShapesFromSources.ContainsKey(sourceShape))
                        {
                            createdShapesFromSources.Add(sourceShape, currentSourceResults);
                        } else createdShapesFromSources[sourceShape] = currentSourceResults;
                    }

                    if (error) break;
                }
            }


            // Rollback: cancel the boolean, tell the user, remove the meshes and shapes created so
            // far, then make every cut shape and source visible and selectable again.
            if (error)
            {
                Debug.LogError("Cut failed");
                // A frame is yielded before CancelBoolean, and another after the new shapes are
                // deleted.
                yield return null;
                CancelBoolean(false);

                ShowMessageAtTop(LanguageManager.Instance.GetTextValue("EditorScreenBooleanFail"), "");
                
                for (int i = 0; i < errorCachedDataModelMeshes.Count; i++)
                {
                    MeshManager.Instance.RemoveMesh(errorCachedDataModelMeshes[i].uniqueID);
                }

                DeleteGivenShapesInternal(errorCachedViewShapes);
                yield return null;
                foreach (var sourceShape in booleans)
                {
                    var master = sourceShape.Key;
                    if (master == null) continue;
                    var masterVS = master.GetComponent<ViewShape>();
                    // Union and Carve are removed from the cut shape's data model. The CSG
                    // modifier added above is left in place.
                    masterVS.dataModelShape.RemoveModifier(ModifierType.Union);
                    masterVS.dataModelShape.RemoveModifier(ModifierType.Carve);
                    masterVS.dataModelShape.modelBase.wasMergedByBoolean = false;
                    masterVS.GetComponent<Renderer>().enabled = true;
                    if (masterVS.GetComponent<Collider>() != null)
                        masterVS.GetComponent<Collider>().enabled = true;
                    if ((masterVS != null) && (masterVS.wireframeObject != null))
                        masterVS.wireframeObject.SetActive(false);


                    // Sources get their wireframe hidden and their renderer and collider turned
                    // back on. Destroyed sources are skipped.
                    foreach (var source in sourceShape.Value)
                    {
                        var viewShape = source != null ? source.GetComponent<ViewShape>() : null;
                        if ((viewShape != null) && (viewShape.wireframeObject != null))
                            viewShape.wireframeObject.SetActive(false);
                        if (viewShape == null) continue;
                        viewShape.dataModelShape.modelBase.wasMergedByBoolean = false;
                        viewShape.GetComponent<Renderer>().enabled = true;
                        if (viewShape.GetComponent<Collider>() != null)
                            viewShape.GetComponent<Collider>().enabled = true;
                    }
                }

                // With exactly one selected shape, SelectOrDeselectShape is called twice on it
                // with the same arguments.
                if (selectedShapes.Count == 1)
                {
                    var currentSelectedShape = selectedShapes[0];
                    SelectOrDeselectShape(currentSelectedShape, false);
                    SelectOrDeselectShape(currentSelectedShape, false);
                }
            }
            else
            {
                errorCachedViewShapes.Clear();
                errorCachedDataModelMeshes.Clear();

                // This copy is taken before the new shapes are inserted, so only the original
                // shapes are hidden below.
                var combinedAffectedShapes = new List<GameObject>(affectedShapes);

                if (createdShapes.Count > 0)
                {
                    // The new shapes go to the front of the list. Distinct keeps the first
                    // occurrence of each shape, so the undo step lists the created shapes first
                    // and each original once.
                    affectedShapes.InsertRange(0, createdShapes);
                    affectedShapes = affectedShapes.Distinct().ToList();
                    AddToUndo(affectedShapes, UndoRedoType.Boolean);
                    selectedShapes.Clear();
                    // The selection becomes the first shape that was created.
                    selectedShapes.Add(createdShapes[0]);


                    // Each original cut shape and source is marked as merged with this modifier
                    // type. It is then hidden and its collider disabled, and its group ID is
                    // cleared.
                    for (int i = 0; i < combinedAffectedShapes.Count; i++)
                    {
                        var viewShape = combinedAffectedShapes[i].GetComponent<ViewShape>();
                        viewShape.dataModelShape.modelBase.wasMergedByBoolean = true;
                        viewShape.mergedByCSG = modifierType;
                        if (viewShape.GetComponent<Collider>() != null)
                            viewShape.GetComponent<Collider>().enabled = false;
                        viewShape.GetComponent<Renderer>().enabled = false;
                        viewShape.dataModelShape.modelBase.groupUID = "";
                    }
                }
                else
                {
                    // When no piece was produced, the shapes that took part become the selection
                    // list itself, not a copy, and are deleted.
                    selectedShapes = affectedShapes;
                    DeleteShape(true);
                    yield return null;
                }
            }

            PopupGenerator.HidePopup("EditorProgressPopup");
            // The boolean panel's apply-button shield is turned off when the special-mode
            // controller exists.
            if (SpecialModeUIController.Instance != null)
                ((BooleanSidePanelUI)SpecialModeUIController.Instance.specialModeUIDict[
                            SpecialModeUIType.Boolean])
                    .applyButtonShield.SetActive(false);
        }

        /// <summary>
        /// MCut is used only when it has initialised, the design version is at least "v4.8", and
        /// the design does not use the legacy CSG. The version check compares the dotted parts
        /// numerically. Example: "v4.10" sorts above "v4.8", so it passes this check.
        /// </summary>
        public bool ShouldUseMCut(DesignInfo targetDesign)
        {
            if (targetDesign == null)
                return false;
            if (MCutController.HasInitialized == false)
                return false;
            // The version is compared part by part. A null appVersion compares below "v4.8" under
            // ordinal comparison, so it returns false.
            if (CompareAppVersion(targetDesign.appVersion, "v4.8") < 0)
                return false;
            // The library check runs only while hasValidatedBoolean is false, and always before
            // hasCSGUsed is read.
            if (!targetDesign.hasValidatedBoolean)
                CanvasHelper.ValidateUsedLibraries(targetDesign);
            return !targetDesign.hasCSGUsed;
        }

        /// <summary>
        /// Compares version strings after stripping leading 'v' or 'V' characters. Dotted parts are
        /// compared as integers, and a missing part counts as 0. Example: "v4" against "v4.8"
        /// compares 4 with 4, then 0 with 8, and returns -1.
        /// </summary>
        private static int CompareAppVersion(string a, string b)
        {
            if (a == null || b == null) return string.CompareOrdinal(a, b);
            var pa = a.TrimStart('v', 'V').Split('.');
            var pb = b.TrimStart('v', 'V').Split('.');
            for (int i = 0; i < Mathf.Max(pa.Length, pb.Length); i++)
            {
                int x = 0, y = 0;
                // If any part fails to parse as an integer, the whole result falls back to an
                // ordinal comparison of the full original strings.
                if (i < pa.Length && !int.TryParse(pa[i], out x)) return string.CompareOrdinal(a, b);
                if (i < pb.Length && !int.TryParse(pb[i], out y)) return string.CompareOrdinal(a, b);
                // The first unequal part decides the result. Example: "v4.8.1" against "v4.8" ties
                // on 4 and 8, then compares 1 with 0 and returns 1.
                if (x != y) return x.CompareTo(y);
            }
            return 0;
        }

        /// <summary>
        /// Removes leftover Union or Carve modifiers from shapes that have not been merged away.
        /// Shapes already merged by a boolean keep their modifiers.
        /// </summary>
        private void CleanUpExistingModifiersInScene()
        {
            if(shapeCanvas.ShapesDict == null) return;
            if (shapeCanvas.ShapesDict.Count == 0) return;

            foreach (KeyValuePair<int,GameObject> shapeDict in shapeCanvas.ShapesDict)
            {
                GameObject shapeGo = shapeDict.Value;
                if (shapeGo == null) continue;
                
                ViewShape shape = shapeGo.GetComponent<ViewShape>();
                if(shape == null) continue;
                if (shape.dataModelShape == null) continue;
                if (shape.dataModelShape.modelBase == null) continue;
                
                if (!shape.dataModelShape.modelBase.wasMergedByBoolean)
                {
                    if (shape.dataModelShape.modelBase.modifiers.Contains(ModifierType.Union) || shape.dataModelShape.modelBase.modifiers.Contains(ModifierType.Carve))
                    {
                        // Union and Carve are removed through the view shape, while bevel,
                        // chamfer, round and CSG are removed from the data model directly.
                        // OnMeshChanged then runs once for the shape.
                        shape.RemoveModifier(ModifierType.Union);
                        shape.RemoveModifier(ModifierType.Carve);
                        
                        shape.dataModelShape.RemoveModifier(ModifierType.Bevel);
                        shape.dataModelShape.RemoveModifier(ModifierType.Chamfer);
                        shape.dataModelShape.RemoveModifier(ModifierType.Round);
                        shape.dataModelShape.RemoveModifier(ModifierType.CSG);

                        shape.OnMeshChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Entry point for boolean mode. A real modifier type opens the mode or switches its type,
        /// and ModifierType.None applies the result and closes it.
        /// </summary>
        public void SetBoolean(ModifierType modifierType)
        {
            if (modifierType != ModifierType.None)
            {
                ShowOrHidePanelShields(true, false);
                
                // Stale union and carve markers are cleared before a new boolean is set up.
                CleanUpExistingModifiersInScene();


                if (ShouldUseMCut((shapeCanvas.editCanvasSaveInfo)))
                {
                    // Switching types while already in boolean mode first undoes the previous
                    // preview. booleanMode is reset before Undo runs.
                    if (booleanMode != ModifierType.None)
                    {
                        booleanMode = ModifierType.None;
                        Undo();
                        // If the undo left nothing selected, the cached shape IDs rebuild the
                        // selection, skipping IDs no longer on the canvas. With no cached IDs the
                        // special mode is cancelled and nothing starts.
                        if (selectedShapes.Count == 0)
                        {
                            if (CachedBooleanSelectedShapeIDs.Count > 0)
                            {
                                for (int i = 0; i < CachedBooleanSelectedShapeIDs.Count; i++)
                                {
                                    if (shapeCanvas.ShapesDict.ContainsKey(CachedBooleanSelectedShapeIDs[i]))
                                        selectedShapes.Add(shapeCanvas.ShapesDict[CachedBooleanSelectedShapeIDs[i]]);
                                }
                            }
                            else
                            {
                                CancelSpecialMode();
                                return;
                            }
                        }
                    }

                    // StartCoroutine runs PerformBoolean up to its first yield before this method
                    // continues.
                    StartCoroutine(PerformBoolean(modifierType));
                }
                else
                {
                    // On the legacy path no mesh work happens yet: each selected shape only gets
                    // the modifier, which ApplyCSGResults reads when the mode closes.
                    foreach (var selectedShape in selectedShapes)
                    {
                        selectedShape.GetComponent<ViewShape>().AddModifier(modifierType);
                    }
                }

                booleanMode = modifierType;
                InitSpecialModeUI(SpecialModeUIType.Boolean);
            }
            else
            {
                // Closing when no boolean mode is active does nothing.
                if (booleanMode == ModifierType.None) return;
                booleanMode = modifierType;
                // On the MCut path this call returns at once, because the shapes were already
                // built by the coroutine.
                ApplyCSGResults(modifierType);
                if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.matchReplay)
                {
                    if (selectedShapes.Count > 0)
                    {
                        ReplayManager.Instance.appliedBoolean = true;
                        // During a replay the boolean is reported as a whole undo state when the
                        // newest undo entry is a Boolean. Otherwise only the first selected
                        // shape's ID is reported.
                        if (shapeCanvas.undoStates != null &&
                            shapeCanvas.undoStates[shapeCanvas.undoStates.Count - 1].actionType ==
                            UndoRedoType.Boolean)
                        {
                            var state = shapeCanvas.undoStates[shapeCanvas.undoStates.Count - 1];
                            ReplayManager.Instance.GeneratedBooleanShapes(state);
                        }
                        else
                        {
                            var id = selectedShapes[0].GetComponent<ViewShape>().dataModelShape.modelBase.shapeID;
                            ReplayManager.Instance.GeneratedBooleanShape(id);
                        }
                    }
                }

                Instance.ActionComplete(false);

                // Every shape marked as merged is hidden: its wireframe and its renderer are
                // turned off.
                foreach (var kvp in shapeCanvas.ShapesDict)
                {
                    var go = kvp.Value;
                    var viewShape = go.GetComponent<ViewShape>();
                    if (viewShape.dataModelShape.modelBase.wasMergedByBoolean)
                    {
                        if (viewShape.wireframeObject)
                            viewShape.wireframeObject.SetActive(false);
                        go.GetComponent<Renderer>().enabled = false;
                    }
                }

                ShowOrHidePanelShields(false, false);
                ReferenceManagerStart.Instance.tabButtonParent.SetActive(true);
                DeselectAllShapes();

                if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.matchReplay)
                {
                    ReplayManager.Instance.ActionMade(true, UndoRedoType.None);
                }
            }
        }

        /// <summary>
        /// Legacy CSG apply step. It gathers every shape that carries or received a boolean, marks
        /// them merged and hides them. It then picks a geometry master and a style master and
        /// builds one new shape from them.
        /// </summary>
        private void ApplyCSGResults(ModifierType setToModifierType)
        {
            // Under MCut the shapes already exist, so nothing is done here.
            if (ShouldUseMCut(shapeCanvas.editCanvasSaveInfo)) return;
            List<GameObject> affectedShapes = new List<GameObject>();
            List<int> sourcesIds = new List<int>();
            var csgMasterShape = GetGroupKing("");
            ViewShape csgMaster = null;
            ViewShape styleMaster = null;
            string csgMasterGroupUID = string.Empty;

            foreach (var kvp in shapeCanvas.ShapesDict)
            {
                var go = kvp.Value;
                var viewShape = go.GetComponent<ViewShape>();
                if (viewShape == null) continue;
                // Only shapes that applied CSG or were merged by one take part, and shapes already
                // merged away are skipped.
                if (viewShape.appliedCSG == false && viewShape.mergedByCSG == ModifierType.None) continue;
                if (viewShape.dataModelShape.modelBase.wasMergedByBoolean) continue;
                // When no type is given, the first participating shape sets it: its CSG type if it
                // applied CSG, otherwise the type it was merged by.
                if (setToModifierType == ModifierType.None)
                {
                    if (viewShape.appliedCSG)
                    {
                        setToModifierType = viewShape.dataModelShape.GetCSGType();
                    }
                    else
                    {
                        setToModifierType = viewShape.mergedByCSG;
                    }
                }

                sourcesIds.Add(viewShape.dataModelShape.modelBase.shapeID);
                viewShape.dataModelShape.modelBase.wasMergedByBoolean = true;
                if (viewShape.collisionObject != null)
                    viewShape.collisionObject.GetComponent<Renderer>().enabled = false;
                if (go.GetComponent<Collider>() != null) go.GetComponent<Collider>().enabled = false;
                if (viewShape.wireframeObject != null) viewShape.HideWireframe();
                if (go.GetComponent<Renderer>() != null) go.GetComponent<Renderer>().enabled = false;
                affectedShapes.Add(go);


                if (ShouldUseMCut(shapeCanvas.editCanvasSaveInfo)) continue;
                // The geometry master is the last visited shape that applied CSG. Its group ID
                // feeds the group checks below.
                if (viewShape.appliedCSG)
                {
                    csgMaster = viewShape;
                    csgMasterGroupUID = viewShape.dataModelShape.modelBase.groupUID;
                }

                // For Carve, the style master is also the shape that applied CSG, and the continue
                // skips the union rules.
                if (setToModifierType == ModifierType.Carve && viewShape.appliedCSG)
                {
                    styleMaster = viewShape;
                    continue;
                }
                // For Union, the style master moves to this shape when there is none yet or the
                // current one applied CSG. It also moves when the current one shares a non-empty
                // group with the master, or when this shape is the king of another group.
                // Otherwise a larger plain shape wins by squared bounds size. Example: sizes
                // (1,1,1) and (2,1,1) give 3 and 6, so the second wins.
                if (setToModifierType == ModifierType.Union)
                {
                    if ((styleMaster == null) || (styleMaster.appliedCSG) || (
                            (styleMaster.dataModelShape.modelBase.groupUID != "")
                            && (styleMaster.dataModelShape.modelBase.groupUID ==
                                csgMasterGroupUID)) || ((viewShape.dataModelShape.modelBase.groupUID !=
                                                         csgMasterGroupUID)
                                                        && viewShape.dataModelShape.modelBase.isGroupKing) ||
                        ((styleMaster.dataModelShape.modelBase.isGroupKing == false) &&
                         (viewShape.appliedCSG == false) &&
                         (viewShape.GetBound().size.sqrMagnitude > styleMaster.GetBound().size.sqrMagnitude)))
                    {
                        styleMaster = viewShape;
                    }
                }
            }

            // When a group king exists, it fills in whichever master is still missing.
            if (csgMasterShape != null)
            {
                if (csgMaster == null)
                {
                    Debug.LogError("csgMaster is null");
                    csgMaster = csgMasterShape.GetComponent<ViewShape>();
                }

                if (styleMaster == null)
                {
                    Debug.LogError("styleMasterViewShape is null");
                    styleMaster = csgMasterShape.GetComponent<ViewShape>();
                }
            }

            // An empty collision mesh on the master leads to deletion instead of a new shape.
            // Mismatches between the selected and affected lists are logged first.
            if (csgMaster.meshForCollision.vertices.Length == 0)
            {
                foreach (var shape in selectedShapes)
                {
                    if (affectedShapes.Contains(shape) == false)
                    {
                        Debug.LogWarning("affected shapes doesn't contain " + shape.name);
                    }
                }

                foreach (var shape in affectedShapes)
                {
                    if (selectedShapes.Contains(shape) == false)
                    {
                        Debug.LogWarning("selected shapes doesn't contain " + shape.name);
                    }
                }

                DeleteShape(true);
            }
            else
            {
                // Every affected shape that had a group is moved into one fresh shared group ID.
                // Ungrouped shapes stay ungrouped.
                var newGroupUID = SocialManager.Instance.GenerateGUID();

                foreach (var affectedShape in affectedShapes)
                {
                    var viewShape = affectedShape.GetComponent<ViewShape>();
                    if (viewShape.dataModelShape.modelBase.groupUID != string.Empty)
                        viewShape.dataModelShape.modelBase.groupUID = newGroupUID;
                }

                string meshUID = string.Empty;
                // During a replay, the mesh UID is taken from the first recorded shape state that
                // is not merged, and passed to the mesh builder.
                if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.matchReplay)
                {
                    var state = ReplayManager.Instance.CurrentReplayerState.shapeStatesList
                        .Where(x => x.ExtractBufferToDataModelShape().modelBase.wasMergedByBoolean == false)
                        .FirstOrDefault();
                    if (state != null)
                        meshUID = state.ExtractBufferToDataModelShape().modelBase.meshUID;
                }
                
                var dataMesh = LegacyCSGBooleanHelper.CreateMeshFromBoolean(csgMaster, styleMaster, sourcesIds, meshUID);
                // The new shape is placed at the style master's position, converted into the
                // canvas's local space.
                var localPosition = shapeCanvas.canvas.worldToLocalMatrix.MultiplyPoint(styleMaster.transform.position);

                AddAndSelectShape(localPosition, dataMesh.uniqueID, true, false, true);
                if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.matchReplay)
                {
                    if (selectedShapes.Count > 0)
                    {
                        var id = selectedShapes[0].GetComponent<ViewShape>().dataModelShape.modelBase.shapeID;
                        ReplayManager.Instance.GeneratedBooleanShape(id);
                    }
                }

                // The first selected shape is taken as the new boolean shape.
                var booleanShape = selectedShapes[0];
                var booleanViewShape = booleanShape.GetComponent<ViewShape>();

                // The new shape gets the same sourcesIds list object, not a copy.
                booleanViewShape.dataModelShape.modelBase.createdByShapes = sourcesIds;
                booleanViewShape.dataModelShape.modelBase.booleanMaster =
                    csgMaster.dataModelShape.modelBase.shapeID;
                booleanViewShape.dataModelShape.modelBase.booleanStyleMaster =
                    styleMaster.dataModelShape.modelBase.shapeID;


                var mtl = styleMaster.GetComponent<Renderer>().sharedMaterial;
                booleanViewShape.SetColor("_Color", mtl.color, currentTime);
                var csgMtlValues = styleMaster.dataModelShape.GetMetallicSmoothnessNormalStrength(currentTime);
                booleanViewShape.SetMetallic(csgMtlValues.x, currentTime);
                booleanViewShape.SetSmoothness(csgMtlValues.y, currentTime);
                booleanViewShape.SetNormalStrength(csgMtlValues.z, currentTime);
                booleanViewShape.SetMatcap(styleMaster.dataModelShape.GetMatcap(currentTime), currentTime, true);
                // The inverse of the new shape's rotation times the style master's rotation gives
                // the turn that aligns it with the style master. It is applied about the style
                // master's position.
                var rotationDifference = Quaternion.Inverse(booleanShape.transform.rotation) *
                                         styleMaster.transform.rotation;
                booleanViewShape.Rotate3D(styleMaster.transform.position, rotationDifference, currentTime);
                // The new shape leads the undo list, followed by every shape it consumed.
                affectedShapes.Insert(0, booleanShape);
                AddToUndo(affectedShapes, UndoRedoType.Boolean);
                if (DesignManager.Instance.designLoadReason == DesignManager.DesignLoadReason.matchReplay)
                {
                    ReplayManager.Instance.appliedBoolean = true;
                }

                if (groupsAffectedByBoolean == null) return;
                if (groupsAffectedByBoolean.Count == 0) return;
                // All listed groups are folded into the first one, and the new shape joins it.
                // Shapes from later groups lose their king status, and every member is added to
                // the selection.
                booleanViewShape.dataModelShape.modelBase.groupUID = groupsAffectedByBoolean[0];
                for (var i = 0; i < groupsAffectedByBoolean.Count; i++)
                {
                    foreach (var kvp in Instance.shapeCanvas.ShapesDict)
                    {
                        var go = kvp.Value;
                        var viewShape = go.GetComponent<ViewShape>();
                        if (viewShape.dataModelShape.modelBase.groupUID ==
                            groupsAffectedByBoolean[i])
                        {
                            if (i > 0)
                            {
                                viewShape.dataModelShape.modelBase.isGroupKing = false;
                            }

                            viewShape.dataModelShape.modelBase.groupUID = groupsAffectedByBoolean[0];
                            if (!selectedShapes.Contains(go))
                                selectedShapes.Add(go);
                        }
                    }
                }
            }
        }
    }
}

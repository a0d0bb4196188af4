/*
 * Rebuilds boolean result shapes on a ShapeCanvas by running the MCut boolean again between each
 * result's cut shape (its booleanMaster) and its one other parent, then attaching the stored
 * result shapes to the new meshes. The coroutine RegenerateAndMatchingBooleanResults_MCut drives
 * the process. It splits candidates by meshUID into kept shapes and duplicates, and for undo it
 * can bring missing parents back from the canvas undo history with a breadth-first walk. It then
 * groups results by parent pair, runs one boolean per group in sorted key order, and matches
 * outputs to stored shapes by generated index. Finally it adds duplicates whose mesh was rebuilt,
 * removes the temporary parents and passes the shapes it could not regenerate to a callback. The
 * other helpers resolve parents, pick free shape ids, build template shapes, prune canvas shapes
 * and compare replay parent ids.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Custom.Tool;
using DataModel;
using CyneRa.Common;
using CyneRa.Helper;
using CyneRa.Legacy;
using MEC;
using Sketch.Helper;
using UnityEngine;

namespace CyneRa.Utilities
{
    public static class CanvasBooleanHelper
    {
	    /// <summary>
	    /// Removes every GameObject that the undo-history parent search placed on the canvas. It
	    /// loops over a ToArray snapshot, so the loop does not enumerate the list directly while
	    /// shapes are removed. Cached mesh data for the regenerated meshes is deleted only when
	    /// SocialManager reports isImageMaker; otherwise the meshes are left as they are.
	    /// </summary>
	    public static void RegenerateMCutBoolean_CleanUp(List<GameObject> tempShapesAddedFromUndoHistory, List<DataModelMesh> tempGeneratedMeshes, ShapeCanvas targetCanvas)
	    {
		    foreach (GameObject tempShapeToDelete in tempShapesAddedFromUndoHistory.ToArray())
		    {
			    targetCanvas.RemoveShape(tempShapeToDelete);
		    }
		    if (SocialManager.Instance.isImageMaker)
		    {
			    foreach (DataModelMesh tempMeshToDelete in tempGeneratedMeshes)
			    {
				    tempMeshToDelete.DeleteCache();
			    }
		    }
	    }
	    
	    /// <summary>
	    /// Sorts each candidate into one of two lists, keeping input order. The candidate's
	    /// booleanMaster id is looked up first among canvas GameObjects (through their ViewShape),
	    /// then in the design's shapeList, and last in the design undo list. A candidate goes to
	    /// the erase list only when its master is found and reports IsUsingMCut.
	    /// </summary>
	    public static (List<DataModelShape> booleanShapesToErase, List<DataModelShape> booleanShapesRemaining) GenerateBooleanShapes_SplitBooleanCandidates(List<DataModelShape> tempBooleanCandidates, DesignInfo targetDesignInfo, Dictionary<int, GameObject> shapeDictFromCanvas)
	    {
		    var tempBooleanShapesToErase = new List<DataModelShape>();
		    var tempBooleanShapesRemaining = new List<DataModelShape>();
		    Dictionary<int, DataModelShape> designShapeListToDictionary = GetDesignShapeListToDictionary(targetDesignInfo);

		    foreach (var booleanCandidate in tempBooleanCandidates)
		    {
			    bool tempUseMCutFlag = false;
			    var tempBooleanMasterKey = booleanCandidate.modelBase.booleanMaster;
			    DataModelShape tempMasterDataModelShape = null;
						    
			    if(shapeDictFromCanvas.ContainsKey(tempBooleanMasterKey))
				    tempMasterDataModelShape = shapeDictFromCanvas[tempBooleanMasterKey].GetComponent<ViewShape>().dataModelShape;
			    else if (designShapeListToDictionary.ContainsKey(tempBooleanMasterKey))
				    tempMasterDataModelShape = designShapeListToDictionary[tempBooleanMasterKey];
			    else
				    tempMasterDataModelShape = CanvasRuntimeShapeHelper.FindDataModelShapeInHistory(tempBooleanMasterKey, targetDesignInfo.undoList);

			    // A master that cannot be found anywhere counts as not using MCut, so its
			    // candidate lands in the remaining list.
			    tempUseMCutFlag = tempMasterDataModelShape != null && tempMasterDataModelShape.IsUsingMCut();
			    
			    if (tempUseMCutFlag)
				    tempBooleanShapesToErase.Add(booleanCandidate);
			    else tempBooleanShapesRemaining.Add(booleanCandidate);
		    }

		    return (booleanShapesToErase: tempBooleanShapesToErase, booleanShapesRemaining: tempBooleanShapesRemaining);
	    }

	    /// <summary>
	    /// Groups candidates by meshUID, which must be non-null because it is used as a dictionary
	    /// key. A meshUID used by only one shape is kept as valid. When several shapes share a
	    /// meshUID, the one with the lowest shapeID is kept and the rest become duplicates. For
	    /// example, shapes 12, 7 and 9 sharing one meshUID give 7 as valid and 9 and 12 as
	    /// duplicates, in that order.
	    /// </summary>
	    public static (List<DataModelShape> validDataModelShapes, List<DataModelShape> duplicateDataModelShapes) GenerateBooleanShapes_SplitDuplicateCandidates(List<DataModelShape> tempBooleanCandidates)
	    {
		    var tempValidShapesOnly = new List<DataModelShape>();
		    var tempDuplicateShapesOnly = new List<DataModelShape>();
		    var tempMeshUIdToDataModelShapeListDict = new Dictionary<string, List<DataModelShape>>();
		    
		    foreach (var booleanCandidate in tempBooleanCandidates)
		    {
			    string tempMeshUid = booleanCandidate.modelBase.meshUID;

			    if (tempMeshUIdToDataModelShapeListDict.ContainsKey(tempMeshUid))
			    {
				    tempMeshUIdToDataModelShapeListDict[tempMeshUid].Add(booleanCandidate);
			    }
			    else tempMeshUIdToDataModelShapeListDict.Add(tempMeshUid, new List<DataModelShape>() { booleanCandidate });
		    }

		    foreach (var dataModelShapeListKeyValue in tempMeshUIdToDataModelShapeListDict)
		    {
			    if (dataModelShapeListKeyValue.Value.Count == 1)
			    {
				    tempValidShapesOnly.Add(dataModelShapeListKeyValue.Value[0]);
				    continue;
			    }
			    
			    if (dataModelShapeListKeyValue.Value.Count > 1)
			    {
				    //note: Add the oldest generation shape as the valid shape (smallest created ID)
				    var tempOrderedShapes = dataModelShapeListKeyValue.Value.OrderBy(tempShape => tempShape.modelBase.shapeID).ToList();
				    var tempValidShape = tempOrderedShapes[0];
				    tempOrderedShapes.RemoveAt(0);
				    tempValidShapesOnly.Add(tempValidShape);
				    tempDuplicateShapesOnly.AddRange(tempOrderedShapes);
			    }
		    }
		    
		    return (validDataModelShapes: tempValidShapesOnly, duplicateDataModelShapes: tempDuplicateShapesOnly);
	    }

	    /// <summary>
	    /// Walks up the parent chain breadth-first. Each round asks FindAndAddParents about the
	    /// current frontier. Parents that can be placed on the canvas directly are collected as
	    /// GameObjects. Parents that are themselves boolean results come back as data and, once
	    /// duplicates by shapeID are removed, form the next frontier. The returned search list
	    /// starts with the input candidates and gains each new parent once. The caller's list is
	    /// not changed, because only the parameter variable is reassigned.
	    /// </summary>
	    public static (List<GameObject> tempAddedShapes, List<DataModelShape> tempSearchDataModelShapes) RegenerateMCutBoolean_FindAndAddNestedParents(List<DataModelShape> shapeCandidatesToFindParents, GameObject parentObject, ShapeCanvas targetCanvas)
	    {
		    var tempAddedGameObjects = new List<GameObject>();
		    var tempSearchDataModelShapes = new List<DataModelShape>();
		    tempSearchDataModelShapes.AddRange(shapeCandidatesToFindParents);
		    // Hard cap on rounds, so that a parent chain that keeps going cannot hold the caller
		    // forever.
		    const int tempMaxSearchingIteration = 10000;
		    int tempIterationCount = 0;
				    
		    // BFS until no new shapes are found or reached max iteration limit
		    while (shapeCandidatesToFindParents.Count > 0)
		    {
			    //STEP 1: reach shape link
			    var (tempResultAddedGameObjects, tempAllChildDataModelShapes) = RegenerateMCutBoolean_FindAndAddParents(in shapeCandidatesToFindParents, parentObject, targetCanvas);
			    tempAddedGameObjects.AddRange(tempResultAddedGameObjects);

			    // Ids already collected are captured before filtering. The deferred Where below
			    // runs only at the AddRange, and it then skips parents that are already in the
			    // result list.
			    var uniqueKeys = new HashSet<int>(tempSearchDataModelShapes.Select(tempDataModelShape => tempDataModelShape.modelBase.shapeID));
			    var filteredModels = tempAllChildDataModelShapes.Where(tempDataModelShape =>
												    !uniqueKeys.Contains(tempDataModelShape.modelBase.shapeID));
			    
			    var tempValidNextSearchDataModels = RemoveDuplicateDataModels(tempAllChildDataModelShapes);
			    // If the next frontier holds exactly the same shape ids as the current one,
			    // another round would find the same parents again. For example, frontier {5}
			    // resolving to {5} stops here with an error log.
			    if (CompareDataModels(shapeCandidatesToFindParents, tempValidNextSearchDataModels))
			    {
				    Debug.LogError("CanvasBooleanHelper: next search candidate list invalid...");
				    break;
			    }
			    
			    //STEP 2: check for iteration limit break
			    tempIterationCount++;
			    if (tempIterationCount > tempMaxSearchingIteration)
			    {
				    Debug.LogError($"CanvasBooleanHelper: max parent search attempt limit ({tempMaxSearchingIteration}) reached...");
				    break;
			    }
			    
			    // Adds only parents whose shapeID was not yet collected, so a parent shared by two
			    // children appears once in the returned search list.
			    tempSearchDataModelShapes.AddRange(filteredModels);

			    shapeCandidatesToFindParents = RemoveDuplicateDataModels(tempAllChildDataModelShapes);
		    }

		    return (tempAddedShapes: tempAddedGameObjects, tempSearchDataModelShapes: tempSearchDataModelShapes);
	    }

	    /// <summary>
	    /// Looks up every parent id of every child, skipping children with no created-by list or an
	    /// empty one, and skipping parents already present in the canvas ShapesDict. Each remaining
	    /// parent id is resolved through the undo history. A parent that was added to the canvas is
	    /// returned as a GameObject, and a parent that still needs its own regeneration is returned
	    /// as a DataModelShape. A parent id found in neither form is only logged.
	    /// </summary>
	    public static (List<GameObject> tempAddedShapes, List<DataModelShape> tempFoundSearchDataModelShapes) RegenerateMCutBoolean_FindAndAddParents(in List<DataModelShape> shapeCandidatesToFindParents, GameObject parentObject, ShapeCanvas targetCanvas)
	    {
		    var tempAddedGameObjects = new List<GameObject>();
		    var tempSearchDataModelShapes = new List<DataModelShape>();
		    
		    foreach (var tempChildDataModelShape  in shapeCandidatesToFindParents)
		    {
			    // No parent link exist
			    var tempAllExistingParentIdsList = tempChildDataModelShape.GetCreatedByShapesOnly(true);
			    if (tempAllExistingParentIdsList == null) continue; 
			    if (tempAllExistingParentIdsList != null && tempAllExistingParentIdsList.Count == 0) continue;
			    
			    foreach (var tempParentShapeId in tempAllExistingParentIdsList)
			    {
				    if (targetCanvas.ShapesDict.ContainsKey(tempParentShapeId))
					    continue;
					    
				    var tempSearchHistoryShapeResult = SearchHistoryToAddOrFindShapeParents(tempParentShapeId, parentObject, targetCanvas);
					    
				    if (tempSearchHistoryShapeResult.tempAddedUndoBooleanResultShapeGO != null) tempAddedGameObjects.Add(tempSearchHistoryShapeResult.tempAddedUndoBooleanResultShapeGO);
				    else if (tempSearchHistoryShapeResult.tempSearchDataModelShape != null) tempSearchDataModelShapes.Add(tempSearchHistoryShapeResult.tempSearchDataModelShape);
				    else DebugLogUtils.LogErrorRelease("RegenerateMCutBoolean_FindAndAddParents: parent data not found...");
			    }
		    }

		    return (tempAddedShapes: tempAddedGameObjects, tempFoundSearchDataModelShapes: tempSearchDataModelShapes);
	    }

	    /// <summary>
	    /// Scans canvas undoStates from newest to oldest, and each state's shapeStatesList in
	    /// order, for an entry with the target shapeID. The first usable entry is deserialized into
	    /// a fresh DataModelShape. Entries that cannot be used make the scan move on to later
	    /// entries and older states. It returns (GameObject, null) when the shape could be placed
	    /// on the canvas, (null, shape) when the shape is itself a boolean result, and (null, null)
	    /// when nothing usable is found.
	    /// </summary>
	    public static (GameObject tempAddedUndoBooleanResultShapeGO, DataModelShape tempSearchDataModelShape) SearchHistoryToAddOrFindShapeParents(int targetShapeId, GameObject parentObject, ShapeCanvas targetCanvas)
	    {
		    for (int d = targetCanvas.undoStates.Count - 1; d >= 0; d--) 
		    {
			    var userActionInfo = targetCanvas.undoStates[d];

			    foreach (UndoRedoState stateInfo in userActionInfo.shapeStatesList)
			    {
				    if (stateInfo.shapeID == targetShapeId)
				    {
					    // A matching state with no serialized bytes is skipped, and the search
					    // carries on with the next entry and then with older states.
					    if (stateInfo.bufferDataModelShape == null || stateInfo.bufferDataModelShape.Length == 0)
					    {
						    DebugLogUtils.LogErrorRelease($"SearchHistoryToAddOrFindShapeParents: Empty undo shape state - {stateInfo.shapeID}...");
						    continue;
					    }

					    var tempDataModelShapeFromHistory = new DataModelShape();
					    tempDataModelShapeFromHistory.DoDeserialize(stateInfo.bufferDataModelShape);

					    // IE regeneratable primitive shape
					    if (MeshManager.Instance.GetMeshData(tempDataModelShapeFromHistory.modelBase.meshUID) != null) 
					    {
						    var tempAddedUndoBooleanResultShapeGO = targetCanvas.AddShapeWithDataShape(tempDataModelShapeFromHistory, parentObject);
						    
						    return (tempAddedUndoBooleanResultShapeGO: tempAddedUndoBooleanResultShapeGO, tempSearchDataModelShape: null);
					    }

					    // A null created-by list makes this entry unusable. The scan continues in
					    // case an older state of the same shape can be used.
					    var tempBooleanParentShapeUniqueIdsFromHistoryList = tempDataModelShapeFromHistory.GetCreatedByShapesOnly(true);
					    if (tempBooleanParentShapeUniqueIdsFromHistoryList == null)
					    {
						    DebugLogUtils.LogErrorRelease($"SearchHistoryToAddOrFindShapeParents: parents list empty...");
						    continue;
					    }
					    
					    if (tempBooleanParentShapeUniqueIdsFromHistoryList != null && tempBooleanParentShapeUniqueIdsFromHistoryList.Count == 0)
					    {
						    // A shape without parents and without stored mesh data can still be
						    // rebuilt if it is text. Its 3D text mesh is regenerated with the
						    // canvas's text object and the shape is then added.
						    if (tempDataModelShapeFromHistory.modelBase.isText)
						    {
							    TTFText tempValidTextObject = CanvasRuntimeShapeHelper.GetValidTextObject(targetCanvas);
							    CanvasRuntimeShapeHelper.Recreate3DTextMesh(tempDataModelShapeFromHistory, tempValidTextObject);
							    var tempAddedUndoBooleanResultShapeGO = targetCanvas.AddShapeWithDataShape(tempDataModelShapeFromHistory, parentObject);
						    
							    return (tempAddedUndoBooleanResultShapeGO: tempAddedUndoBooleanResultShapeGO, tempSearchDataModelShape: null);
						    }
						    
						    // A shape that has no parents, is not text and has no stored mesh is
						    // logged. Because nothing is returned here, the scan goes on to older
						    // states.
						    DebugLogUtils.LogErrorRelease($"SearchHistoryToAddOrFindShapeParents: parent shape mesh data not found...");
					    }
					    else return (tempAddedUndoBooleanResultShapeGO: null, tempSearchDataModelShape: tempDataModelShapeFromHistory);
				    }
			    }
		    }

		    return (tempAddedUndoBooleanResultShapeGO: null, tempSearchDataModelShape: null);
	    }
	    /// <summary>
	    /// Indexes the design's shapeList by shapeID. When two entries share an id, an error is
	    /// logged and the later entry replaces the earlier one. For example, ids [3, 4, 3] leave 3
	    /// mapped to the third element.
	    /// </summary>
	    public static Dictionary<int, DataModelShape> GetDesignShapeListToDictionary(DesignInfo targetDesign)
	    {
		    var tempShapeListFromDesign = targetDesign.shapeList;
		    var tempDesignShapeListDict = new Dictionary<int, DataModelShape>();

		    foreach (var tempShapeData in tempShapeListFromDesign)
		    {
			    if (tempDesignShapeListDict.ContainsKey(tempShapeData.modelBase.shapeID) == false)
			    {
				    tempDesignShapeListDict.Add(tempShapeData.modelBase.shapeID, tempShapeData);
			    }
			    else
			    {
				    DebugLogUtils.LogErrorRelease("GetDesignShapeListToDictionary: found duplicate key, overrided...");
				    tempDesignShapeListDict[tempShapeData.modelBase.shapeID] = tempShapeData;
			    }
		    }

		    return tempDesignShapeListDict;
	    }
	    
	    /// <summary>
	    /// Return: tempResultToParentDict: string = result shape ids joined by "_", e.g. 1024_1025_; (master id, source id, list of sorted child data models)
	    /// </summary>
	    public static Dictionary<string, (int tempBooleanMasterBooleanIdKey, int tempSourceShapeIdKey, List<DataModelShape> tempSortedResultChildDataModelShapes)> RegenerateMCutBoolean_GetResultToParentDictionary(List<DataModelShape> shapeCandidatesByMCut)
	    {
		    // Result shapes are grouped in two stages. First they are grouped by parent identity.
		    // Then each group is turned into one entry keyed by its own sorted result shape ids.
		    var tempResultToParentDict = new Dictionary<string, (int tempBooleanMasterKeyReference, int tempSourceShapeIdKey, List<DataModelShape> tempSortedResultChildDataModelShapes)>();
		    var tempResultUIdToDataModelShapeListDict = new Dictionary<string, List<DataModelShape>>();
		    
		    //note: grouping by all valid created by ids + booleanMaster
		    foreach (var tempChildDataModelShape in shapeCandidatesByMCut)
		    {
			    // The grouping key is the sorted non-master parent ids, each followed by "_", and
			    // then the master id. For example, parents {10, 4} with master 4 give "10_4", and
			    // parents {11, 10, 4} with master 4 give "10_11_4". Each candidate's created-by
			    // list must be non-null, because it is copied with new List<int>.
			    string tempUniqueResultKey = String.Empty;
			    var tempAllParentIds = new List<int>(tempChildDataModelShape.GetCreatedByShapesOnly(true));
			    var tempAllValidParentIdList = tempAllParentIds.Where(tempShapeId => tempShapeId != tempChildDataModelShape.modelBase.booleanMaster).OrderBy(shapeId => shapeId).ToList();

			    for (int i = 0; i < tempAllValidParentIdList.Count; i++)
			    {
				    tempUniqueResultKey += tempAllValidParentIdList[i] + "_";
			    }

			    tempUniqueResultKey += tempChildDataModelShape.modelBase.booleanMaster;
			    
			    if (tempResultUIdToDataModelShapeListDict.ContainsKey(tempUniqueResultKey))
			    {
				    tempResultUIdToDataModelShapeListDict[tempUniqueResultKey].Add(tempChildDataModelShape);
			    }
			    else tempResultUIdToDataModelShapeListDict.Add(tempUniqueResultKey, new List<DataModelShape>() { tempChildDataModelShape });
		    }

		    foreach (var tempResultUIdToDataModelShapeListKeyValue in tempResultUIdToDataModelShapeListDict)
		    {
			    // Shapes are sorted by ascending shapeID, so the first one is the oldest. Its
			    // master and parents stand for the whole group, and the sorted order is kept for
			    // matching later.
			    var tempOrderedShapes =
				    tempResultUIdToDataModelShapeListKeyValue.Value.OrderBy(shape => shape.modelBase.shapeID).ToList();
			    var tempFirstOrderedShape = tempOrderedShapes[0];
			    // Note: we take the CSG booleanMasterId from the first element 
			    int tempTargetChildBooleanMasterKey = tempFirstOrderedShape.modelBase.booleanMaster;

			    var tempAllSourceIdsRefs = new List<int>(tempFirstOrderedShape.GetCreatedByShapesOnly(true));
			    var tempValidSourceShapeZeroOrOneIdList = tempAllSourceIdsRefs.Where(tempShapeId => tempShapeId != tempTargetChildBooleanMasterKey)
				    .OrderBy(shapeId => shapeId).ToList();

			    // The group must resolve to exactly one source shape apart from the master. Groups
			    // with zero or several such ids are logged and dropped from the dictionary, so
			    // they are not regenerated.
			    if (tempValidSourceShapeZeroOrOneIdList.Count != 1)
			    {
				    DebugLogUtils.LogErrorRelease("RegenerateMCutBoolean_GetResultToParentDictionary: Found multiple parent source shapes or boolean master key not within CreatedByShapes list...");
				    continue;
			    }

			    int tempTargetChildSourceParentKey = tempValidSourceShapeZeroOrOneIdList.FirstOrDefault();
			    
			    string tempResultShapeIdKey = string.Empty;

			    // The output key lists the group's sorted shape ids, each followed by "_". For
			    // example, shapes 1025 and 1024 give "1024_1025_".
			    for (int i = 0; i < tempOrderedShapes.Count; i++)
			    {
				    tempResultShapeIdKey += tempOrderedShapes[i].modelBase.shapeID + "_";
			    }
			    
			    // If two groups produce the same result-id key, the first one is kept and the
			    // later one is logged and skipped.
			    if (tempResultToParentDict.ContainsKey(tempResultShapeIdKey))
			    {
				    DebugLogUtils.LogErrorRelease("RegenerateMCutBoolean_GetResultToParentDictionary: Duplicate key found, need to investigate...");
				    continue;
			    }

			    tempResultToParentDict.Add(tempResultShapeIdKey, (tempBooleanMasterBooleanIdKey: tempTargetChildBooleanMasterKey, tempSourceShapeIdKey: tempTargetChildSourceParentKey, tempSortedResultChildDataModelShapes: tempOrderedShapes));
		    }
		    
		    return tempResultToParentDict;
	    }
	    
	    /// <summary>
	    /// Returns the entry in parentDataModelShapes whose shapeID equals the child's
	    /// booleanMaster, taking the first one if several match. It returns null for a null or
	    /// empty list, and logs and returns null when no entry matches.
	    /// </summary>
	    public static DataModelShape GetParentCutShapeDataModelShape(List<DataModelShape> parentDataModelShapes, DataModelShape childResultDataModelShape)
	    {
		    if (parentDataModelShapes == null) return null;
		    if (parentDataModelShapes.Count == 0) return null;
		    
		    int tempTargetChildBooleanMasterKey = childResultDataModelShape.modelBase.booleanMaster;
		    if (parentDataModelShapes.Any(x => x.modelBase.shapeID == tempTargetChildBooleanMasterKey) == false)
		    {
			    DebugLogUtils.LogErrorRelease("GetParentCutShapeDataModelShape: Parent cut shape not found...");
			    return null;
		    }

		    return parentDataModelShapes.Where(x => x.modelBase.shapeID == tempTargetChildBooleanMasterKey).FirstOrDefault();
	    }

	    
	    /// <summary>
	    /// The source parent is the single created-by id that is not the child's booleanMaster. For
	    /// example, created-by {8, 3} with master 3 gives source 8. It returns null, with a log,
	    /// when there is not exactly one such id or when that id is not in parentDataModelShapes.
	    /// It returns null without a log for a null or empty list.
	    /// </summary>
	    public static DataModelShape GetParentSourceShapeDataModelShape(List<DataModelShape> parentDataModelShapes, DataModelShape childResultDataModelShape)
	    {
		    if (parentDataModelShapes == null) return null;
		    if (parentDataModelShapes.Count == 0) return null;
		    
		    int tempTargetChildBooleanMasterKey = childResultDataModelShape.modelBase.booleanMaster;
		    var tempValidSourceShapeZeroOrOneIdList = new List<int>(childResultDataModelShape.GetCreatedByShapesOnly(true))
			    .Where(shapeId => shapeId != tempTargetChildBooleanMasterKey)
			    .OrderBy(shapeId => shapeId).ToList();

		    if (tempValidSourceShapeZeroOrOneIdList.Count != 1)
		    {
			    DebugLogUtils.LogErrorRelease("GetParentSourceShapeDataModelShape: Found multiple parent source shapes or boolean master key not within CreatedByShapes list...");
			    return null;
		    }
		    
		    int tempParentSourceShapeId = tempValidSourceShapeZeroOrOneIdList.FirstOrDefault();
		    
		    if (parentDataModelShapes.Any(x => x.modelBase.shapeID == tempParentSourceShapeId) == false)
		    {
			    DebugLogUtils.LogErrorRelease("GetParentCutShapeDataModelShape: Parent source shape not found...");
			    return null;
		    }

		    return parentDataModelShapes.Where(x => x.modelBase.shapeID == tempParentSourceShapeId).FirstOrDefault();
	    }

	    //match resulting child data shapes (mcut result mesh not enough) by generated shape index and add them to the canvas
	    public static (bool RegenerateMatchingChilDataModelShapes, List<GameObject> tempRegeneratedBooleanResultGOs, List<DataModelMesh> tempRegeneratedBooleanResultMeshes) RegenerateMCutBoolean_MatchingMCutBooleanResults(List<DataModelShape> sortedChildDataModelShapesToMatch, List<TriangleMeshResult> processedMeshResults, ViewShape parentSourceViewShape, ViewShape parentCutViewShape, GameObject parentObject,  ShapeCanvas targetCanvas)
	    {
		    var tempMatchedArray = RegenerateMCutBoolean_CreateMatchingArray(sortedChildDataModelShapesToMatch);
				    
		    var tempRegeneratedBooleanResultMeshes = new List<DataModelMesh>();
		    var tempRegeneratedBooleanResultGOs = new List<GameObject>();
		    
		    for (int i = 0; i < processedMeshResults.Count; i++) 
		    {
			    DataModelShape tempPossibleRegenerateMCutResultShape = null;
			    if (tempMatchedArray.Length > i)
			    {
				    tempPossibleRegenerateMCutResultShape = tempMatchedArray[i];
				    if (tempPossibleRegenerateMCutResultShape == null)
				    {
					    continue;
				    }
			    }
			    else
			    {
				    continue;
			    }
			    
			    var tempMeshResult = processedMeshResults[i];
			    Mesh tempResultMesh = tempMeshResult.TriangulatedMesh;
			    
			    if (tempResultMesh == null || tempResultMesh.vertices == null)
				    continue;

			    // The mesh id follows the pattern source-cut_index, for example "12-15_2" for
			    // source 12, cut 15 and output 2. The source shape's transform is used, and the
			    // matched shape's meshUID is passed along with the triangulated mesh, its
			    // double-precision vertices and its indices.
			    var tempResultMeshDataModel = CanvasHelper.CreateDataModelMeshFromNativeMesh($"{parentSourceViewShape.dataModelShape.modelBase.shapeID}-{parentCutViewShape.dataModelShape.modelBase.shapeID}_{i}", parentSourceViewShape.transform, tempResultMesh, tempMeshResult.MeshDoubleVerts,
				    tempMeshResult.MeshIndices, tempPossibleRegenerateMCutResultShape.modelBase.meshUID);

			    // A mesh that could not be created is left out of the returned meshes, but the
			    // matched shape is still added to the canvas below.
			    if (tempResultMeshDataModel != null)
			    {
				    tempRegeneratedBooleanResultMeshes.Add(tempResultMeshDataModel);
			    }
			    
			    //add boolean shapes to canvas
			    GameObject tempAddedBooleanResultShapeGO = targetCanvas.AddShapeWithDataShape(tempPossibleRegenerateMCutResultShape, parentObject);
			    if (tempAddedBooleanResultShapeGO != null) tempRegeneratedBooleanResultGOs.Add(tempAddedBooleanResultShapeGO);
		    }
		    
		    return (RegenerateMatchingChilDataModelShapes: true, tempRegeneratedBooleanResultGOs: tempRegeneratedBooleanResultGOs, tempRegeneratedBooleanResultMeshes: tempRegeneratedBooleanResultMeshes);
	    }

	    /// <summary>
	    /// Places duplicate shapes whose meshUID equals the uniqueID of a regenerated mesh. Each
	    /// duplicate that is added to the canvas is removed from the caller's list through ref. The
	    /// shapes left in the list are the ones still waiting. The coroutine calls this after each
	    /// group with all meshes rebuilt so far, and at the end it reports whatever remains as
	    /// failures.
	    /// </summary>
	    public static void RegenerateMCutBoolean_ProcessDuplicateChildDataModelShapes(ref List<DataModelShape> duplicateDataModelShapes, List<DataModelMesh> regeneratedBooleanResultDataModelMeshes, GameObject parentObject, ShapeCanvas targetCanvas)
	    {
		    var tempRegenDataModelMeshDict = new Dictionary<string, DataModelMesh>();

		    // Where two meshes share a uniqueID, the first one is kept. Only key presence is
		    // checked later.
		    foreach (var tempDataModelMesh in regeneratedBooleanResultDataModelMeshes)
		    {
			    if (tempRegenDataModelMeshDict.ContainsKey(tempDataModelMesh.uniqueID) == false)
			    {
				    tempRegenDataModelMeshDict[tempDataModelMesh.uniqueID] = tempDataModelMesh;
			    }
		    }
		    
		    for (int i = duplicateDataModelShapes.Count - 1; i >= 0; i--) // since we are removing items in the iteration
		    {
			    DataModelShape tempDataModelShape = duplicateDataModelShapes[i];
			    
			    if (tempRegenDataModelMeshDict.ContainsKey(tempDataModelShape.modelBase.meshUID) == false)
			    {
				    continue;
			    }

			    var tempAddedShape = targetCanvas.AddShapeWithDataShape(tempDataModelShape, parentObject);
			    if (tempAddedShape != null)
			    {
				    duplicateDataModelShapes.Remove(tempDataModelShape);
			    }
		    }
	    }

	    /// <summary>
	    /// Searches outward from startId for an id that the design undo history does not contain.
	    /// It tries startId-1, then startId+1, then startId-2, then startId+2, and so on. Ids below
	    /// 1 are skipped on the lower side. For example, startId 5 checks 4, 6, 3, 7 and so on,
	    /// while startId 0 checks only 1, 2, 3 and so on. It returns -1 if no free id is found
	    /// within 1000 offsets.
	    /// </summary>
	    public static int RegenerateMCutBoolean_FindAvailableShapeId(DesignInfo targetDesign, int startId = 0)
	    {
		    int idOffset = 1;
		    int tempCurrentIter = 0;
		    int tempMaxSearchCount = 1000;

		    while (tempCurrentIter < tempMaxSearchCount)
		    {
			    int tempPotentialNextId = startId + idOffset;
			    int tempPotentialPrevId = startId - idOffset;

			    if (tempPotentialPrevId > 0)
			    {
				    if (CanvasRuntimeShapeHelper.FindDataModelShapeInHistory(tempPotentialPrevId, targetDesign.undoList) == null)
				    {
					    return tempPotentialPrevId;
				    }
			    }

			    if (CanvasRuntimeShapeHelper.FindDataModelShapeInHistory(tempPotentialNextId, targetDesign.undoList) == null)
			    {
				    return tempPotentialNextId;
			    }

			    tempCurrentIter++;
			    idOffset++;
		    }

		    return -1;
	    }

	    /// <summary>
	    /// The array is as long as the larger of the shape count and the highest generated index
	    /// plus one, with the latter clamped to ten times the count. For example, three shapes with
	    /// indices 0, 1 and 5 give length 6, while two shapes with index 40 give length 20.
	    /// </summary>
	    public static DataModelShape[] RegenerateMCutBoolean_CreateMatchingArray(List<DataModelShape> childDataModelShapesToMatch)
	    {
		    // Since an array is unable to extend, we need to determine the exact size of this data matching array
		    
		    int tempCalculatedIndexCount = childDataModelShapesToMatch.Count;
		    foreach (var tempDataModelShape  in childDataModelShapesToMatch)
		    {
			    int tempParsedIndex = tempDataModelShape.GetGeneratedShapeIndex(true) + 1; // +1 to deduce max size IE index start from 0 + next index result range to append (sum)
			    if (tempParsedIndex > tempCalculatedIndexCount)
			    {
				    tempCalculatedIndexCount = Math.Clamp(tempParsedIndex, 0, childDataModelShapesToMatch.Count*10); // since MCut can exceed 2X, but better limit this up to 10X the input count
			    }
		    }

		    var tempArrayLength = tempCalculatedIndexCount;
		    var tempMatchingArray = new DataModelShape[tempArrayLength];
		    
		    //Assign child shapes by index for reference match all occurences
		    foreach (var tempDataModelShape  in childDataModelShapesToMatch)
		    {
			    // Shapes with index -1, or with an index at or beyond the clamped length, are left
			    // out. When two shapes share an index, the first one in list order keeps the slot.
			    int tempGeneratedIndex = tempDataModelShape.GetGeneratedShapeIndex(true);

			    if (tempGeneratedIndex != -1 && tempGeneratedIndex >= 0 && tempGeneratedIndex < tempMatchingArray.Length)
			    {
				    if (tempMatchingArray[tempGeneratedIndex] == null)
				    {
					    tempMatchingArray[tempGeneratedIndex] = tempDataModelShape;
				    }
			    }
		    }

		    return tempMatchingArray;
	    }
	    
	    /// <summary>
	    /// Creates a new shape with a freshly generated GUID as its meshUID. With a template, the
	    /// template is cloned and given a free id near the template's shapeID. Without one, a basic
	    /// shape is created at the origin with unit scale and a free id searched up from 0, and its
	    /// text and annotation fields are cleared. The id stays -1 if the search in
	    /// FindAvailableShapeId finds nothing.
	    /// </summary>
	    public static DataModelShape RegenerateMCutBoolean_CreateDataModelShapeWithTemplate(DesignInfo targetDesign, DataModelShape templateDataModelShape = null)
	    {
		    DataModelShape tempResultShape = null;
		    string tempGeneratedMeshUid = SocialManager.Instance.GenerateGUID();
		    if (templateDataModelShape != null)
		    {
			    int tempTargetShapeId = RegenerateMCutBoolean_FindAvailableShapeId(targetDesign, templateDataModelShape.modelBase.shapeID);
			    tempResultShape = DataModelShape.CloneDataShape(templateDataModelShape);
			    tempResultShape.modelBase.shapeID = tempTargetShapeId;
			    tempResultShape.modelBase.meshUID = tempGeneratedMeshUid;
		    }
		    else // create with default basic generated shape
		    {
			    int tempTargetShapeId = RegenerateMCutBoolean_FindAvailableShapeId(targetDesign, 0);
			    tempResultShape = DataModelShape.CreateShape(tempGeneratedMeshUid, string.Empty, 
				    Vector3.zero, Vector3.one, -1, tempTargetShapeId);
			    tempResultShape.modelBase.isText = false;
			    tempResultShape.modelBase.isAnnotation = false;
			    tempResultShape.modelBase.text = string.Empty;
			    tempResultShape.modelBase.fontName = string.Empty;
		    }

		    return tempResultShape;
	    }
	    
	    /// <summary>
	    /// Removes every canvas shape whose id does not appear in editCanvasSaveInfo.shapeList. The
	    /// ShapesDict keys are copied into a list first, so RemoveShape can change the dictionary
	    /// during the loop. All removals happen before the single yield, so they finish on the
	    /// first step of the coroutine.
	    /// </summary>
	    public static IEnumerator FillCanvas_ShapeCleanUpProcess(ShapeCanvas targetCanvas)
	    {
		    var tempDesignShapeIdsToKeep = new List<int>(targetCanvas.ShapesDict.Keys);
		    var tempUniqueViewShapesIdList = targetCanvas.editCanvasSaveInfo.shapeList
			    .Select(tempShape => tempShape.modelBase.shapeID).Distinct().OrderBy(tempId => tempId).ToList();

		    foreach (var tempCheckShapeId in tempDesignShapeIdsToKeep)
		    {
			    if (!tempUniqueViewShapesIdList.Contains(tempCheckShapeId))
			    {
				    var tempInvalidShape = targetCanvas.ShapesDict[tempCheckShapeId];
				    targetCanvas.RemoveShape(tempInvalidShape);
			    }
		    }
		    
		    yield return null;
	    }
	    
	    /// <summary>
	    /// MEC coroutine. A null canvas, or a null or empty candidate list, ends it at once and
	    /// passes the input list (which may be null) to onProcessComplete. Otherwise the callback
	    /// receives the result shapes that were not regenerated, with duplicates removed, after the
	    /// temporary undo parents have been cleaned up.
	    /// </summary>
	    public static IEnumerator<float> RegenerateAndMatchingBooleanResults_MCut(ShapeCanvas targetCanvas, List<DataModelShape> shapeCandidatesByMCut, GameObject parentObject, float resultMinVolume, bool forUndo = false, ModifierType preConfigModifierType = ModifierType.CSGNone, Action<List<DataModelShape>> onProcessComplete = null)
	    {
		    if (targetCanvas == null)
		    {
			    onProcessComplete?.Invoke(shapeCandidatesByMCut);
			    yield break;
		    }
		    
		    if (shapeCandidatesByMCut == null)
		    {
			    onProcessComplete?.Invoke(shapeCandidatesByMCut);
			    yield break;
		    }
		    
		    if (shapeCandidatesByMCut.Count == 0)
		    {
			    onProcessComplete?.Invoke(shapeCandidatesByMCut);
			    yield break;
		    }
		    
		    var tempAddedUndoBooleanResultShapeGOs = new List<GameObject>();
		    var (tempValidBooleanCandidates, tempDuplicateCandidates) = GenerateBooleanShapes_SplitDuplicateCandidates(shapeCandidatesByMCut);

		    if (forUndo)
		    {
			    // For undo, missing parents are pulled from history. The candidates are then
			    // replaced by the full search list, which includes parents that are themselves
			    // boolean results. Any shape already on the canvas is dropped from it, so only
			    // shapes that are still absent get regenerated.
			    var (tempAddedShapesFromUndoHistory, tempSearchDataModelShapesFromUndoHistory) = RegenerateMCutBoolean_FindAndAddNestedParents(tempValidBooleanCandidates, parentObject, targetCanvas);
			    tempAddedUndoBooleanResultShapeGOs.AddRange(tempAddedShapesFromUndoHistory);
			    tempValidBooleanCandidates = tempSearchDataModelShapesFromUndoHistory;
			    
			    tempValidBooleanCandidates.RemoveAll(x => targetCanvas.ShapesDict.ContainsKey(x.modelBase.shapeID));
		    }

		    var tempResultToParentDict = RegenerateMCutBoolean_GetResultToParentDictionary(tempValidBooleanCandidates);
		    
		    var tempBooleanFailDataModelShapes = new List<DataModelShape>();
		    var tempRegeneratedBooleanDataModelMeshes = new List<DataModelMesh>();
		    
		    var tempSortedResultToParentDictKeys = new List<string>(tempResultToParentDict.Keys);
		    // Sorting the keys with the underscore-int comparer fixes the order in which groups
		    // run, so it does not depend on dictionary enumeration.
		    tempSortedResultToParentDictKeys.Sort(new SortingHelper.StringUnderScoreIntComparer());
		    
		    for (int tempSortedKeyIndex = 0; tempSortedKeyIndex < tempSortedResultToParentDictKeys.Count; tempSortedKeyIndex++)
		    {
			    string tempSortedResultToParentDictKey = tempSortedResultToParentDictKeys[tempSortedKeyIndex];
			    var (tempBooleanMasterKeyReference, tempSourceShapeIdKey, tempSortedExtractedResultDataModelShapes) = tempResultToParentDict[tempSortedResultToParentDictKey];

			    // In undo mode, RetrieveShapeById receives the GameObjects added from history, so
			    // that parents restored earlier can be found even though they are temporary.
			    var tempParentCutViewGO = targetCanvas.RetrieveShapeById(tempBooleanMasterKeyReference, forUndo, parentObject, tempAddedUndoBooleanResultShapeGOs);
			    var tempParentSourceGO = targetCanvas.RetrieveShapeById(tempSourceShapeIdKey, forUndo, parentObject, tempAddedUndoBooleanResultShapeGOs);
			    
			    // If either parent cannot be retrieved, the whole group goes to the failure list
			    // and no boolean is run for it.
			    if (tempParentCutViewGO == null || tempParentSourceGO == null)
			    {
				    tempBooleanFailDataModelShapes.AddRange(tempSortedExtractedResultDataModelShapes);
				    continue;
			    }

			    var tempParentCutViewShape = tempParentCutViewGO.GetComponent<ViewShape>();
			    var tempParentSourceViewShape = tempParentSourceGO.GetComponent<ViewShape>();

			    // Both parents are evaluated before GetMCutObjs is called, so the mesh inputs are
			    // taken from their evaluated state.
			    tempParentCutViewShape.EvaluateShape();
			    tempParentSourceViewShape.EvaluateShape();
			    
			    var inputCut = tempParentCutViewShape.GetMCutObjs();
			    var inputSource = tempParentSourceViewShape.GetMCutObjs();

			    // The MCut version comes from the first stored result shape, or from the cut
			    // parent if that shape reports None.
			    var tempResultMCutVersionType = tempSortedExtractedResultDataModelShapes.FirstOrDefault().GetMCutVersionType();
			    if (tempResultMCutVersionType == MCut_Dotnet.McutVersionType.None)
			    {
				    tempResultMCutVersionType = tempParentCutViewShape.dataModelShape.GetMCutVersionType();
			    }

			    // A preset modifier type other than CSGNone overrides the cut parent's own CSG
			    // type. Only CSGSubtract maps to ANotB, and every other type runs as Union.
			    var tempResultCSGType = preConfigModifierType == ModifierType.CSGNone ? tempParentCutViewShape.dataModelShape.GetCSGType() : preConfigModifierType;
			    var outputControl = MCut_Dotnet.MCutController.Instance.MultiCCBoolean(inputSource, inputCut, tempResultCSGType == ModifierType.CSGSubtract ? MCut_Dotnet.McutOperationType.ANotB : MCut_Dotnet.McutOperationType.Union, tempResultMCutVersionType, resultMinVolume, null, true /*forMCutGenerated:*/ );
			    yield return Timing.WaitUntilDone(outputControl);
				    
			    // The outputs and any error are read from MCutController's static coroutineError
			    // and ProcessedMeshResults right after the wait, before the next group starts
			    // another operation. When there is an error, the group is only logged.
			    if (string.IsNullOrEmpty(MCut_Dotnet.MCutController.coroutineError))
			    {
				    var (RegenerateMatchingChilDataModelShapes, tempRegeneratedBooleanResultGOs, tempRegeneratedBooleanResultMeshes) = RegenerateMCutBoolean_MatchingMCutBooleanResults(tempSortedExtractedResultDataModelShapes, MCut_Dotnet.MCutController.ProcessedMeshResults, tempParentSourceViewShape, tempParentCutViewShape, parentObject, targetCanvas);
				    tempRegeneratedBooleanDataModelMeshes.AddRange(tempRegeneratedBooleanResultMeshes);
				    RegenerateMCutBoolean_ProcessDuplicateChildDataModelShapes(ref tempDuplicateCandidates, tempRegeneratedBooleanDataModelMeshes, parentObject, targetCanvas);
			    }
			    else
			    {
				    DebugLogUtils.LogErrorRelease($"Canvas {targetCanvas.CanvasType} - GenerateBooleanShapes_MCut: " + MCut_Dotnet.MCutController.coroutineError);
			    }
		    }

		    // MEC's one-frame wait value. The rebuilt shapes get a frame before the final
		    // bookkeeping and cleanup.
		    yield return float.NegativeInfinity;
		    
		    // Duplicates that never found a regenerated mesh count as failures. Distinct removes
		    // entries that appear in both sources.
		    tempBooleanFailDataModelShapes.AddRange(tempDuplicateCandidates);
		    tempBooleanFailDataModelShapes = tempBooleanFailDataModelShapes.Distinct().ToList();

		    RegenerateMCutBoolean_CleanUp(tempAddedUndoBooleanResultShapeGOs, tempRegeneratedBooleanDataModelMeshes, targetCanvas);
		    onProcessComplete?.Invoke(tempBooleanFailDataModelShapes);
	    }
	    
	    /// <summary>
	    /// Both lists must hold 2 or 3 ids; anything else returns false. After ascending sorting, a
	    /// 3-id list drops its smallest id. Each remaining source id is mapped to the replayShapeId
	    /// of the first ShapeLink with a matching userShapeId, and any id that cannot be mapped
	    /// returns false. For example, source [7, 3, 9] becomes [7, 9], and links 7→20 and 9→21
	    /// give {20, 21}. Replay [5, 21, 20] becomes [20, 21], so the result is true.
	    /// </summary>
	    public static bool CompareReplayAndSourceBooleanParentIds(List<int> sourceIds, List<int> replayParentIds, in List<ShapeLink> existingShapeLink)
	    {
		    if (sourceIds == null) return false;
		    if (sourceIds.Count == 0) return false;
		    
		    if (sourceIds.Count != 2 && sourceIds.Count != 3) return false;
		    
		    if (replayParentIds == null) return false;
		    if (replayParentIds.Count == 0) return false;
		    
		    if (replayParentIds.Count != 2 && replayParentIds.Count != 3) return false;
		    
		    var tempSortedIds = sourceIds.OrderBy(x => x).ToList();
		    var tempSortedParentIds = replayParentIds.OrderBy(x => x).ToList();
		    
		    if (tempSortedIds.Count == 3) tempSortedIds.RemoveAt(0);
		    if (tempSortedParentIds.Count == 3) tempSortedParentIds.RemoveAt(0);
		    
		    var tempMappedReplayIds = new List<int>();
		    
		    for (int i = 0; i < tempSortedIds.Count; i++)
		    {
			    var tempSourceParentId = tempSortedIds[i];
			    var tempFoundSourceIdInPreviousReplay = existingShapeLink.Where(x => x.userShapeId == tempSourceParentId).FirstOrDefault();

			    // Not found, return not matching
			    if (tempFoundSourceIdInPreviousReplay == null)
			    {
				    return false;
			    }
			    
			    tempMappedReplayIds.Add(tempFoundSourceIdInPreviousReplay.replayShapeId);
		    }
		    tempMappedReplayIds = tempMappedReplayIds.OrderBy(x => x).ToList();
		    
		    return tempSortedParentIds.All(tempMappedReplayIds.Contains);
	    }
	    
	    /// <summary>
	    /// Keeps the first shape for each shapeID, in order of first appearance.
	    /// </summary>
	    private static List<DataModelShape> RemoveDuplicateDataModels(List<DataModelShape> targetDataModels)
	    {
		    var tempDuplicateRemovedDataModels = targetDataModels
			    .GroupBy(x => x.modelBase.shapeID)
			    .Select(x => x.First())
			    .ToList();
		    return tempDuplicateRemovedDataModels;
	    }

	    /// <summary>
	    /// Returns true only when both lists are non-empty, have the same count, and every target
	    /// id occurs among the compare ids. For example, [1, 2] against [2, 1] is true, while [1,
	    /// 2] against [1, 3] is false.
	    /// </summary>
	    private static bool CompareDataModels(List<DataModelShape> targetModels, List<DataModelShape> compareModels)
	    {
		    if (targetModels == null) return false;
		    if (compareModels == null) return false;
		    
		    if (targetModels.Count == 0) return false;
		    if (compareModels.Count == 0) return false;

		    if (targetModels.Count != compareModels.Count) return false;

		    var tempTargetIds = targetModels.Select(x => x.modelBase.shapeID).ToList();
		    var tempCompareIds = compareModels.Select(x => x.modelBase.shapeID).ToList();

		    var tempCheckIncludeTarget = tempTargetIds.All(tempCompareIds.Contains);
		    var tempCheckLengthDifference = tempTargetIds.Count == tempCompareIds.Count;

		    return tempCheckIncludeTarget && tempCheckLengthDifference;
	    }
    }
}

/*
 * Rebuilds text shapes whose characters were saved as separate split shapes, during runtime
 * generation of a canvas. A candidate counts as a split character when it has exactly one
 * createdByShapes entry and no Cutter modifier. Its parent is recovered by deserializing the
 * newest matching entry in the design's undo history, and children are grouped by parent id and
 * sorted by shape id. Each parent's text mesh is then regenerated through a TTFText generator.
 * Either the parent alone is added and its children are dropped from the canvas data, or the
 * parent's MCut splits are paired in order with the children and each is added as its own shape.
 * Candidates that cannot be matched go back into the caller's list so that it builds them in the
 * normal way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Custom.Tool;
using CyneRa.Helper;
using CyneRa.Legacy;
using CyneRa.Utilities;
using MCut_Dotnet;
using Unity.Mathematics;
using UnityEngine;
using Object = System.Object;

namespace CyneRa.Common
{
    public static class CanvasRuntimeShapeHelper
    {
        /// <summary>
        /// Shared by every call: when true, Recreate3DTextMesh switches the generator to
        /// fixed-depth extrusion of 0.3 before rebuilding.
        /// </summary>
        public static bool UseAdvancedModuleTextSettings = false;

        /// <summary>
        /// Pulls split-character shapes out of the candidate list so the caller does not build them
        /// the normal way, then regenerates each parent text and re-adds the characters as split
        /// meshes. Split shapes whose parent cannot be matched are put back in the list.
        /// </summary>
        public static void RuntimeGenerateSplitTextShapes(
            ref List<DataModelShape> candidateShapesForRuntimeGenerate, in DesignInfo targetDesign,
            ShapeCanvas targetCanvas)
        {
            // When no candidate looks like a split character, the method returns here and leaves
            // the caller's list untouched.
            bool foundSplitText = GetSplitTextShapes(candidateShapesForRuntimeGenerate,
                out List<DataModelShape> foundSplitTextDataModelShapes);
            if (!foundSplitText)
                return;

            // Removal matches on shapeID, so any candidate that shares an id with a found split
            // shape is removed too.
            candidateShapesForRuntimeGenerate.RemoveAll(
                tempCandidateDataShape => foundSplitTextDataModelShapes.Any(tempSplitDataShape =>
                    tempSplitDataShape.modelBase.shapeID == tempCandidateDataShape.modelBase.shapeID));

            bool mapToChildSuccess =
                MapTextParentToSplitChildTextShapes(targetDesign, foundSplitTextDataModelShapes, out var
                        parentToSplitChildTextShapeDictionary,
                    out List<DataModelShape> candidateShapesFailToMatch);
            // A false result means no usable text parent was found, or the design was null, so the
            // whole found set is restored and no shape is lost.
            if (!mapToChildSuccess)
            {
                candidateShapesForRuntimeGenerate.AddRange(foundSplitTextDataModelShapes);
                return;
            }

            // Only the unmatched shapes are returned; matched children are now built by the
            // regeneration step below instead of by the caller.
            candidateShapesForRuntimeGenerate.AddRange(candidateShapesFailToMatch);
            RegenerateAndAddSplitTextShapes(parentToSplitChildTextShapeDictionary, targetCanvas);
        }

        /// <summary>
        /// Follows the same steps as RuntimeGenerateSplitTextShapes, but ends by adding each whole
        /// parent text and dropping its characters from the canvas data instead of adding
        /// per-character meshes.
        /// </summary>
        public static void ReplaceSplitCharsWithParentText(ref List<DataModelShape> candidateShapesForRuntimeGenerate,
            in DesignInfo targetDesign,
            ShapeCanvas targetCanvas)
        {
            if (!GetSplitTextShapes(candidateShapesForRuntimeGenerate,
                    out List<DataModelShape> foundSplitTextDataModelShapes))
                return;

            candidateShapesForRuntimeGenerate.RemoveAll(
                tempCandidateDataShape => foundSplitTextDataModelShapes.Any(tempSplitDataShape =>
                    tempSplitDataShape.modelBase.shapeID == tempCandidateDataShape.modelBase.shapeID));

            bool mapToChildSuccess =
                MapTextParentToSplitChildTextShapes(targetDesign, foundSplitTextDataModelShapes, out var
                        parentToSplitChildTextShapeDictionary,
                    out List<DataModelShape> candidateShapesFailToMatch);
            if (!mapToChildSuccess)
            {
                candidateShapesForRuntimeGenerate.AddRange(foundSplitTextDataModelShapes);
                return;
            }

            candidateShapesForRuntimeGenerate.AddRange(candidateShapesFailToMatch);
            RegenerateParentAndRemoveChildShapes(parentToSplitChildTextShapeDictionary, targetCanvas);
        }

        /// <summary>
        /// For example, createdByShapes [12] with modifiers null or empty is selected, while the
        /// same shape with modifiers containing Cutter is not. ToList never yields null, so the
        /// result depends only on the count.
        /// </summary>
        public static bool GetSplitTextShapes(List<DataModelShape> candidateDataModelShapes,
            out List<DataModelShape> foundSplitTextDataModelShapes)
        {
            foundSplitTextDataModelShapes = candidateDataModelShapes
                .Where(tempDataModelshape =>
                    tempDataModelshape.modelBase.createdByShapes != null &&
                    tempDataModelshape.modelBase.createdByShapes.Count == 1 &&
                    (tempDataModelshape.modelBase.modifiers == null ||
                     tempDataModelshape.modelBase.modifiers.Count == 0 ||
                     !tempDataModelshape.modelBase.modifiers.Contains(DataModel.ModifierType.Cutter))).ToList();

            return foundSplitTextDataModelShapes != null && foundSplitTextDataModelShapes.Count > 0;
        }

        /// <summary>
        /// Each candidate is checked in order: null ids, an id count other than one, a parent
        /// missing from history, and a non-text parent. The first failure is logged and the
        /// candidate goes to the failure list. A parent is added once per successful child, so two
        /// children of one parent give two entries. The result is true when at least one parent was
        /// found.
        /// </summary>
        private static bool ExtractParentTextShapes(DesignInfo targetDesign, List<DataModelShape> candidateDataModelShapes,
            out List<DataModelShape> foundParentTextDataModelShapes, out List<DataModelShape> candidatesFailToFindParent)
        {
            candidatesFailToFindParent = new List<DataModelShape>();
            foundParentTextDataModelShapes = new List<DataModelShape>();
            foreach (DataModelShape tempCandidateDataShape in candidateDataModelShapes)
            {
                List<int> tempParentCreatedByShapeIds = tempCandidateDataShape.modelBase.createdByShapes;
                if (tempParentCreatedByShapeIds == null)
                {
                    candidatesFailToFindParent.Add(tempCandidateDataShape);
                    DebugLogUtils.LogErrorRelease(
                        $"CanvasRuntimeShapeHelper: candidate shape {tempCandidateDataShape.modelBase.shapeID} with no parent shape Ids.");
                    continue;
                }

                if (tempParentCreatedByShapeIds.Count != 1)
                {
                    candidatesFailToFindParent.Add(tempCandidateDataShape);
                    DebugLogUtils.LogErrorRelease(
                        $"CanvasRuntimeShapeHelper: candidate shape {tempCandidateDataShape.modelBase.shapeID} with invalid shape Ids.");
                    continue;
                }

                // Each lookup deserializes a new DataModelShape, so duplicate parents are separate
                // objects; only the first one reaches the dictionary.
                DataModelShape foundParentDataSHape =
                    FindDataModelShapeInHistory(tempParentCreatedByShapeIds[0], targetDesign.undoList);
                if (foundParentDataSHape == null)
                {
                    candidatesFailToFindParent.Add(tempCandidateDataShape);
                    DebugLogUtils.LogErrorRelease(
                        $"CanvasRuntimeShapeHelper: unable to find parent shape {tempParentCreatedByShapeIds[0]} for candidate shape {tempCandidateDataShape.modelBase.shapeID} in history.");
                    continue;
                }

                if (foundParentDataSHape.modelBase.isText == false)
                {
                    candidatesFailToFindParent.Add(tempCandidateDataShape);
                    DebugLogUtils.LogErrorRelease(
                        $"CanvasRuntimeShapeHelper: found none text parent shape {tempParentCreatedByShapeIds[0]} for candidate shape {tempCandidateDataShape.modelBase.shapeID} in history.");
                    continue;
                }

                foundParentTextDataModelShapes.Add(foundParentDataSHape);
            }

            return foundParentTextDataModelShapes != null && foundParentTextDataModelShapes.Count > 0;
        }

        /// <summary>
        /// Builds a map from parent shapeID to that parent and its children. The outputs stay null
        /// on a null design or a null or empty input. When extraction finds no parent, the method
        /// returns false with an empty failure list.
        /// </summary>
        private static bool MapTextParentToSplitChildTextShapes(DesignInfo targetDesign,
            List<DataModelShape> candidateDataModelShapes,
            out Dictionary<int, (DataModelShape parentDataShape, List<DataModelShape> splitChildTextShapes)>
                parentToSplitChildTextShapeDictionary,
            out List<DataModelShape> candidateShapesFailToMatch)
        {
            candidateShapesFailToMatch = null;
            parentToSplitChildTextShapeDictionary = null;

            if (targetDesign == null)
                return false;
            if (candidateDataModelShapes == null)
                return false;
            if (candidateDataModelShapes.Count == 0)
                return false;

            candidateShapesFailToMatch = new List<DataModelShape>();
            parentToSplitChildTextShapeDictionary =
                new Dictionary<int, (DataModelShape parentDataShape, List<DataModelShape> splitChildTextShapes)>();

            bool found = ExtractParentTextShapes(targetDesign, candidateDataModelShapes,
                out List<DataModelShape> foundParentTextDataModelShapes,
                out List<DataModelShape> candidatesFailToFindParent);
            if (!found)
                return false;
            // Children whose parent could not be found become failures for the caller, who builds
            // them normally.
            candidateShapesFailToMatch.AddRange(candidatesFailToFindParent);

            foreach (DataModelShape tempParentDataShape in foundParentTextDataModelShapes)
            {
                // The guard is needed because several children share one parent and extraction
                // lists that parent once per child.
                if (parentToSplitChildTextShapeDictionary.ContainsKey(tempParentDataShape.modelBase.shapeID) ==
                    false)
                    parentToSplitChildTextShapeDictionary.Add(tempParentDataShape.modelBase.shapeID,
                        new ValueTuple<DataModelShape, List<DataModelShape>>(tempParentDataShape,
                            new List<DataModelShape>()));
            }

            // Each surviving child is filed under createdByShapes[0], and the indexer expects that
            // id to equal a found parent's modelBase.shapeID.
            foreach (DataModelShape tempChildDataShape in candidateDataModelShapes)
            {
                bool childFailedToFindParent = candidatesFailToFindParent.Any(x =>
                    x.modelBase.shapeID == tempChildDataShape.modelBase.shapeID);
                if (childFailedToFindParent)
                    continue;

                int tempChildParentShapeId = tempChildDataShape.modelBase.createdByShapes[0];
                parentToSplitChildTextShapeDictionary[tempChildParentShapeId].splitChildTextShapes.Add(
                    tempChildDataShape);
            }

            //sort split child text shape by shape id ascending
            List<int> tempParentTextShapeIds = new List<int>(parentToSplitChildTextShapeDictionary.Keys);
            // The keys are copied first because writing values back while enumerating Keys would
            // invalidate the enumerator. The tuple is a value copy, so the sorted list must be
            // stored again. For example, children 45, 43 and 44 become 43, 44, 45, and that order
            // later pairs them with splits 0, 1 and 2.
            foreach (int tempParentTextShapeId in tempParentTextShapeIds)
            {
                (DataModelShape parentDataShape, List<DataModelShape> splitChildTextShapes) tempParentSplitPair =
                    parentToSplitChildTextShapeDictionary[tempParentTextShapeId];
                List<DataModelShape> sortedList = tempParentSplitPair.splitChildTextShapes
                    .OrderBy(x => x.modelBase.shapeID).ToList();
                parentToSplitChildTextShapeDictionary[tempParentTextShapeId] = (tempParentSplitPair.parentDataShape, sortedList);
            }

            return true;
        }
        
        /// <summary>
        /// For each parent, the method rebuilds the text mesh, adds the parent view and data shape,
        /// then drops the children from canvas.dataShapes by shapeID. If the view cannot be
        /// created, the parent is skipped and its children stay in dataShapes.
        /// </summary>
        private static void RegenerateParentAndRemoveChildShapes(
            Dictionary<int, (DataModelShape parentDataShape, List<DataModelShape> splitChildTextShapes)>
                parentToSplitChildTextShapeDictionary, ShapeCanvas targetCanvas)
        {
               // One generator is resolved once and reused for every parent; each
               // Recreate3DTextMesh call overwrites its text and font.
               TTFText targetTextObject = GetValidTextObject(targetCanvas);
            
            foreach (KeyValuePair<int, (DataModelShape parentDataShape, List<DataModelShape> splitChildTextShapes)>
                         tempParentToSplitSetPair in parentToSplitChildTextShapeDictionary)
            {
                DataModelShape tempParentDataShape = tempParentToSplitSetPair.Value.parentDataShape;
                List<DataModelShape> tempChildDataShapes = tempParentToSplitSetPair.Value.splitChildTextShapes;
                
                Recreate3DTextMesh(tempParentDataShape, targetTextObject);
                
                GameObject tempParentViewShape = targetCanvas.AddShapeWithDataShape(tempParentDataShape, null, false, true);
                if (tempParentViewShape == null)
                    continue;
                
                targetCanvas.dataShapes.Add(tempParentDataShape);
                
                targetCanvas.dataShapes.RemoveAll(tempCandidateDataShape => tempChildDataShapes.Any(tempChildSplitDataShape => tempChildSplitDataShape.modelBase.shapeID == tempCandidateDataShape.modelBase.shapeID));
            }
        }

        /// <summary>
        /// Adds each parent view so that its MCut splits exist, then turns split t into the mesh of
        /// sorted child t.
        /// </summary>
        private static void RegenerateAndAddSplitTextShapes(
            Dictionary<int, (DataModelShape parentDataShape, List<DataModelShape> splitChildTextShapes)>
                parentToSplitChildTextShapeDictionary, ShapeCanvas targetCanvas)
        {
            TTFText targetTextObject = GetValidTextObject(targetCanvas);

            foreach (var tempParentToSplitSetPair in parentToSplitChildTextShapeDictionary)
            {
                DataModelShape tempParentDataShape = tempParentToSplitSetPair.Value.parentDataShape;

                Recreate3DTextMesh(tempParentDataShape, targetTextObject);
                GameObject tempParentViewShape = targetCanvas.AddShapeWithDataShape(tempParentDataShape, null, false,
                    true, 0, true);

                // As in RegenerateParentAndRemoveChildShapes, a parent without a view is skipped.
                if (tempParentViewShape == null)
                    continue;
                // The splits are read from the view just created from the regenerated parent mesh.
                MCut_Dotnet.MCutInput[] tempFoundSplits =
                    tempParentViewShape.GetComponent<ViewShape>().GetMCutObjs();
                if (tempFoundSplits == null)
                {
                    Debug.LogError("CanvasRuntimeShapeHelper: unable to get valid mcut split datas.");
                    continue;
                }
                
                List<DataModelShape> tempTargetChildDataShapes = tempParentToSplitSetPair.Value.splitChildTextShapes;
                // A shortage is only logged. The loop pairs min(splits, children): 5 splits with 3
                // children pairs the first 3, while 2 splits with 3 children leaves the third
                // child unbuilt.
                if (tempFoundSplits.Length < tempTargetChildDataShapes.Count)
                {
                    Debug.LogError("CanvasRuntimeShapeHelper: split mcut data is less than saved data model shapes.");
                }
                
                for (int t = 0; t < tempFoundSplits.Length; t++)
                {
                    if (t >= tempTargetChildDataShapes.Count)
                        break;
                    
                    MCut_Dotnet.MCutInput tempCandidateMCutInput = tempFoundSplits[t];
                    DataModelShape tempTargetChildDataShape = tempTargetChildDataShapes[t];
                    AddSplitCharShapeToCanvas(tempCandidateMCutInput, tempTargetChildDataShape, targetCanvas);
                }
            }
        }
        
        /// <summary>
        /// Converts one MCut split into mesh data under the child's meshUID. The split is written
        /// to OBJ text, parsed, forced to clockwise winding, rebuilt and wrapped as a DataModelMesh
        /// carrying the OBJ string. The child data shape is then added to the canvas, and its view
        /// is returned.
        /// </summary>
        private static GameObject AddSplitCharShapeToCanvas(MCut_Dotnet.MCutInput splitMCutInput, DataModelShape splitTextDataShape,
            ShapeCanvas targetCanvas)
        {
            string tempSplitObjString = Custom.Tool.MeshToObjHelper.ExportToObjStr(splitMCutInput);
            TriangleMeshResult tempSplitTriangleMeshResult = ObjToMeshHelper.LoadFromString(tempSplitObjString);
            MCutHelper.ValidateAndParseVertexData(tempSplitTriangleMeshResult);
            WindOrderType windOrderType = MCutHelper.GetMeshWindingOrder(tempSplitTriangleMeshResult.MeshVertices.ToArray(),
                tempSplitTriangleMeshResult.MeshIndices);
            // Any winding other than CW has its index order reversed, so every stored split mesh
            // is clockwise.
            if (windOrderType != WindOrderType.CW)
            {
                tempSplitTriangleMeshResult.MeshIndices = MCutHelper.ReverseWindingOrder(tempSplitTriangleMeshResult.MeshIndices);
            }

            ObjToMeshHelper.RebuildMesh(ref tempSplitTriangleMeshResult);
            DataModelMesh tempSplitMeshDataShape =
                CanvasHelper.CreateDataModelMeshFromNativeMesh(splitTextDataShape.modelBase.meshUID,
                    tempSplitTriangleMeshResult.TriangulatedMesh, tempSplitTriangleMeshResult.MeshDoubleVerts,
                    tempSplitTriangleMeshResult.MeshIndices);
            tempSplitMeshDataShape.objStr = tempSplitTriangleMeshResult.ObjString;
            GameObject tempSplitViewShape =
                targetCanvas.AddShapeWithDataShape(splitTextDataShape, null, false, true);
            return tempSplitViewShape;
        }

        /// <summary>
        /// Prefers the target canvas's Text3d generator and falls back to the one on
        /// ShapeManager.Instance.shapeCanvas when the canvas, its Text3d or the component is
        /// missing. The fallback itself is not checked.
        /// </summary>
        public static TTFText GetValidTextObject(ShapeCanvas targetCanvas)
        {
            bool isvalid = true;
            if (targetCanvas == null)
                isvalid = false;
            else if (targetCanvas.Text3d == null)
                isvalid = false;
            else if (targetCanvas.Text3d.GetComponent<TTFText>() == null)
                isvalid = false;

            if (isvalid)
                return targetCanvas.Text3d.GetComponent<TTFText>();

            return ShapeManager.Instance.shapeCanvas.Text3d.GetComponent<TTFText>();
        }

        
        /// <summary>
        /// Regenerates a text shape's geometry into the mesh data stored under its meshUID and
        /// returns that record. Returns null for a missing generator, a null or non-text shape, or
        /// empty text. Writes the sanitized text back onto the shape.
        /// </summary>
        public static DataModelMesh Recreate3DTextMesh(DataModelShape targetDataModelShape, TTFText targetTextObject)
        {
            if (targetTextObject == null)
            {
                Debug.LogError("CanvasRuntimeShapeHelper: invalid text mesh generator.");
                return null;
            }
            
            if (targetDataModelShape == null)
            {
                Debug.LogError("CanvasRuntimeShapeHelper: text data model shape is null.");
                return null;
            }

            if (targetDataModelShape.modelBase.isText == false)
            {
                Debug.LogError("CanvasRuntimeShapeHelper: invalid text data model shape.");
                return null;
            }
            
            string userText = targetDataModelShape.modelBase.text;
            string fontName = targetDataModelShape.modelBase.fontName;
            string meshUID = targetDataModelShape.modelBase.meshUID;

            if (string.IsNullOrEmpty(userText))
                return null;

            // Exact font-name substitutions: an empty or null name also maps to "Arial (Bold)".
            if (string.IsNullOrEmpty(fontName) || fontName == "Trebuchet MS (Regular)")
                fontName = "Arial (Bold)";
            else if (fontName == "#44 Font (Regular)")
                fontName = "Font #44 ME (Regular)";
            
            targetTextObject.FontId = fontName;

            // For fonts not starting with these three prefixes, every character below space or at
            // 127 and above becomes a space. Replace swaps all copies of that character while
            // keeping the length, so the index stays valid; "Hé\n" becomes "H  ".
            if (!fontName.StartsWith("FangSong") && !fontName.StartsWith("Microsoft YaHei") && !fontName.StartsWith("Microsoft KaiTi"))
            {
                for (int i = 0; i < userText.Length; i++)
                {
                    if (userText[i] < ' ' || userText[i] >= 127)
                    {
                        userText = userText.Replace(userText[i], ' ');
                    }
                }
            }

            // The sanitized text is stored on the shape, so its saved text matches the generated
            // mesh.
            targetDataModelShape.modelBase.text = userText;
            targetTextObject.Text = userText;
            if (UseAdvancedModuleTextSettings)
            {
                targetTextObject.ExtrusionMode = TTFText.ExtrusionModeEnum.FixedDepthExtrusion;
                targetTextObject.ExtrusionDepth = 0.3f;
            }

            // Must run after Text, FontId and the extrusion settings are assigned, since the mesh
            // is read back from the generator's MeshFilter below.
            targetTextObject.RebuildMesh();

            // When no mesh record exists for this meshUID, a text record is created and
            // registered, so later calls with the same id reuse it.
            DataModelMesh meshData = MeshManager.Instance.GetMeshData(meshUID);
            if (meshData == null)
            {
                meshData = new DataModelMesh();
                meshData.meshName = "Text";
                meshData.SetLocalisedName("Text");
                meshData.uniqueID = meshUID;
                meshData.tagDatas = new List<DataModel.DataModelTag>();
                meshData.isText = true;
                meshData.isGenerated = true;
                MeshManager.Instance.AddMeshData(meshData);
            }

            // An existing non-text record is left unchanged and only logged, and it is still
            // returned.
            if (meshData.isText == false)
            {
                Debug.LogError(
                    "Mesh data id found for text object, but existing mesh isn't text - would be overwritten");
            }
            else
            {
                // Reads the mesh from the generator that was just rebuilt.
                Mesh generatedMesh = targetTextObject.GetComponent<MeshFilter>().mesh;
                generatedMesh.name = "Text3d " + userText;

                meshData.isBaseDataLoaded = true;
                meshData.vertices = (Vector3[]) generatedMesh.vertices.Clone();
                meshData.uv = (Vector2[]) generatedMesh.uv.Clone();
                meshData.triangles = (int[]) generatedMesh.triangles.Clone();

                // Outline extraction and split-mesh generation run only after vertices, uv and
                // triangles have been filled from the rebuilt mesh.
                meshData.ExtractOutlineFromText(targetTextObject);
                meshData.GenerateSplitMesh();
            }

            return meshData;
        }

        /// <summary>
        /// Scans undo states from newest to oldest and returns the first entry with the target
        /// shapeID, deserialized into a new DataModelShape. If states 1 and 3 both hold the id,
        /// state 3 wins. An empty buffer in that newest match returns null without checking older
        /// states. Returns null when no state holds the id.
        /// </summary>
        public static DataModelShape FindDataModelShapeInHistory(int targetShapeId, List<DataModel.DataModelUndoHistory> targetUndoStates)
        {
            for (int t = (targetUndoStates.Count - 1); t >= 0; t--)
            {
                DataModel.DataModelUndoHistory undoHistory = targetUndoStates[t];

                foreach (var dataModelUndoRedoState in undoHistory.serializedShapes)
                {
                    if (dataModelUndoRedoState.shapeID != targetShapeId)
                        continue;

                    if (dataModelUndoRedoState.bufferDataModelShape == null ||
                        dataModelUndoRedoState.bufferDataModelShape.Length == 0)
                    {
                        DebugLogUtils.LogErrorRelease(
                            $"CanvasRuntimeShapeHelper: redostate DMS has no data: {dataModelUndoRedoState.shapeID}.");
                        return null;
                    }

                    var tempDataModelShape = new DataModelShape();
                    tempDataModelShape.DoDeserialize(dataModelUndoRedoState.bufferDataModelShape);
                    return tempDataModelShape;
                }
            }

            return null;
        }
    }
}

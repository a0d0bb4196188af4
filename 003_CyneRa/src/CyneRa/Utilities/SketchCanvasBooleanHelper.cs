/*
 * Rebuilds boolean-result shapes on a ShapeCanvas by running MCut again on their parent shapes and
 * attaching the results to the existing child shape records.
 * RegenerateAndMatchingBooleanResults_MCut is an MEC coroutine. It groups the candidates by parent
 * pair, runs one MCut boolean per group and waits for it to finish, then passes MCutController's
 * static processed results to RegenerateMCutBoolean_MatchingMCutBooleanResults. That method moves
 * each result mesh into the source shape's local space, stores it as mesh data under the matched
 * shape's mesh UID and adds the shape to the canvas. Shapes that could not be rebuilt are returned
 * through a completion callback.
 */
using Cysharp.Threading.Tasks;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Sketch.Helper;
using CyneRa.Legacy;
using Custom.Tool;

namespace CyneRa.Utilities
{
    public static class SketchCanvasBooleanHelper
    {
        /// <summary>
        /// Pairs results with expected shapes by position, so result i goes to entry i of the
        /// matching array. Results past the array's end, null entries and results without a mesh or
        /// vertex array are skipped. The returned flag is true on every path, so skipped results
        /// show up only as shorter lists.
        /// </summary>
        public static (bool isSuccessful, List<GameObject> addedResultBooleanShapeGOs, List<DataModelMesh> resultBooleanDataModelMeshes) RegenerateMCutBoolean_MatchingMCutBooleanResults(
            List<DataModelShape> sortedChildDataModelShapesToMatch, List<TriangleMeshResult> processedMeshResults,
            ViewShape parentSourceViewShape, ViewShape parentCutViewShape, GameObject parentObject, ShapeCanvas targetCanvas)
        {
            DataModelShape[] tempMatchingSortedChildModelBaseArray = CanvasBooleanHelper.RegenerateMCutBoolean_CreateMatchingArray(sortedChildDataModelShapesToMatch);
            List<DataModelMesh> tempResultBooleanDataModelMeshes = new List<DataModelMesh>();
            List<GameObject> tempAddedResultBooleanShapeGOs = new List<GameObject>();
            for (int i = 0; i < processedMeshResults.Count; i++)
            {
                DataModelShape tempMatchingBooleanShape = null;
                if (i < tempMatchingSortedChildModelBaseArray.Length)
                {
                    tempMatchingBooleanShape = tempMatchingSortedChildModelBaseArray[i];
                    if (tempMatchingBooleanShape != null)
                    {
                        TriangleMeshResult tempNewMeshResult = processedMeshResults[i];
                        Mesh tempGenMesh = tempNewMeshResult.TriangulatedMesh;
                        if (tempGenMesh != null && tempGenMesh.vertices != null)
                        {
                            // Joins both parent shape IDs and the result index: source 12, cut 15
                            // and index 0 give "12-15_0".
                            string tempNewMeshName = parentSourceViewShape.dataModelShape.modelBase.shapeID + "-" + parentCutViewShape.dataModelShape.modelBase.shapeID + "_" + i;
                            // Runs before the mesh is created so the stored vertices and double
                            // vertices are already in the source shape's local space. It changes
                            // tempNewMeshResult in place.
                            ConvertMeshDataToLocalSpaceToMatchDataModelShape(parentSourceViewShape.transform, tempNewMeshResult);
                            // Passing the matched shape's meshUID makes CreateMeshFromMCutBoolean
                            // look up mesh data under that UID and keep the UID. The shape's
                            // meshUID therefore still names the regenerated mesh.
                            DataModelMesh tempNewBooleanMesh = CreateMeshFromMCutBoolean(tempNewMeshName, tempGenMesh,
                                        tempNewMeshResult.MeshDoubleVerts, tempNewMeshResult.MeshIndices,
                                        tempMatchingBooleanShape.modelBase.meshUID);
                            if (tempNewBooleanMesh != null)
                            {
                                tempResultBooleanDataModelMeshes.Add(tempNewBooleanMesh);
                            }
                            GameObject tempAddedResultBooleanShapeGO = targetCanvas.AddShapeWithDataShape(tempMatchingBooleanShape, parentObject);
                            if (tempAddedResultBooleanShapeGO != null)
                            {
                                tempAddedResultBooleanShapeGOs.Add(tempAddedResultBooleanShapeGO);
                            }
                        }
                    }
                }
            }
            return (true, tempAddedResultBooleanShapeGOs, tempResultBooleanDataModelMeshes);
        }

        /// <summary>
        /// Returns IEnumerator&lt;float&gt; and waits on each MCut run with WaitUntilDone, so it is
        /// meant to be run by MEC's Timing. onProcessComplete receives the shapes that were not
        /// rebuilt.
        /// </summary>
        public static IEnumerator<float> RegenerateAndMatchingBooleanResults_MCut(
            ShapeCanvas targetCanvas, List<DataModelShape> shapeCandidatesByMCut, GameObject parentObject,
            float resultMinVolume, bool forUndo = false, DataModel.ModifierType preConfigModifierType = DataModel.ModifierType.NONE,
            Action<List<DataModelShape>> onProcessComplete = null)
        {
            // A null canvas, a null list or an empty list ends the coroutine at once. In that case
            // the callback receives the input itself, which may be null.
            bool isFailedToRegenerateBooleanShapes = false;
            if (targetCanvas == null)
            {
                isFailedToRegenerateBooleanShapes = true;
            }
            else if (shapeCandidatesByMCut == null)
            {
                isFailedToRegenerateBooleanShapes = true;
            }
            else if (shapeCandidatesByMCut.Count == 0)
            {
                isFailedToRegenerateBooleanShapes = true;
            }
            if (isFailedToRegenerateBooleanShapes)
            {
                onProcessComplete?.Invoke(shapeCandidatesByMCut);
                yield break;
            }

            List<GameObject> tempAddedUndoBooleanResultShapeGOs = new List<GameObject>();
            // Separates the shapes to rebuild from duplicate candidates. The duplicates are
            // resolved after each successful group, and any that remain at the end are reported as
            // failed.
            var (tempChildDataModelShapes, tempDuplicateCandidates) = CanvasBooleanHelper.GenerateBooleanShapes_SplitDuplicateCandidates(shapeCandidatesByMCut);
            // For undo, nested parents are re-added first and their GameObjects tracked, so
            // RetrieveShapeById can find them and clean-up can remove them. Shapes already in
            // ShapesDict are dropped because they need no rebuild.
            if (forUndo)
            {
                var (undoAddedResultBooleanShapeGOs, removedBooleanResultShapes) = CanvasBooleanHelper.RegenerateMCutBoolean_FindAndAddNestedParents(tempChildDataModelShapes, parentObject, targetCanvas);
                tempAddedUndoBooleanResultShapeGOs.AddRange(undoAddedResultBooleanShapeGOs);
                tempChildDataModelShapes = removedBooleanResultShapes;
                tempChildDataModelShapes.RemoveAll(x => targetCanvas.ShapesDict.ContainsKey(x.modelBase.shapeID));
            }

            // Each key groups the shapes produced by one parent pair, and each key leads to one
            // MCut run.
            Dictionary<string, (int sourceShapeID, int cutShapeID, List<DataModelShape> dataModelShapes)> tempResultToParentDict = CanvasBooleanHelper.RegenerateMCutBoolean_GetResultToParentDictionary(tempChildDataModelShapes);
            List<DataModelShape> tempBooleanFailDataModelShapes = new List<DataModelShape>();
            List<DataModelMesh> tempRegeneratedBooleanDataModelMeshes = new List<DataModelMesh>();
            List<string> tempSortedResultToParentDictKeys = new List<string>(tempResultToParentDict.Keys);
            tempSortedResultToParentDictKeys.Sort(new SortingHelper.StringUnderScoreIntComparer());
            for (int tempSortedKeyIndex = 0; tempSortedKeyIndex < tempSortedResultToParentDictKeys.Count; tempSortedKeyIndex++)
            {
                string tempSortedKey = tempSortedResultToParentDictKeys[tempSortedKeyIndex];
                var (tempCutShapeID, tempSourceShapeID, tempSortedExtractedResultDataModelShapes) = tempResultToParentDict[tempSortedKey];
                GameObject tempParentSourceGO = targetCanvas.RetrieveShapeById(tempSourceShapeID, forUndo, parentObject, tempAddedUndoBooleanResultShapeGOs);
                GameObject tempParentCutGO = targetCanvas.RetrieveShapeById(tempCutShapeID, forUndo, parentObject, tempAddedUndoBooleanResultShapeGOs);
                // If either parent is missing, every shape in the group goes to the fail list and
                // MCut is skipped.
                if (tempParentSourceGO == null || tempParentCutGO == null)
                {
                    tempBooleanFailDataModelShapes.AddRange(tempSortedExtractedResultDataModelShapes);
                    continue;
                }

                ViewShape tempParentCutViewShape = tempParentCutGO.GetComponent<ViewShape>();
                ViewShape tempParentSourceViewShape = tempParentSourceGO.GetComponent<ViewShape>();
                tempParentCutViewShape.EvaluateShape();
                tempParentSourceViewShape.EvaluateShape();
                var tempMCutInputs = tempParentCutViewShape.GetMCutObjs();
                var tempOriginalMCutInputs = tempParentSourceViewShape.GetMCutObjs();
                var tempMcutVersionType = tempParentCutViewShape.dataModelShape.GetMCutVersionType();
                // NONE means the cut shape's own CSG type is used. SUBTRACT maps to ANotB, with
                // the source inputs as A, and every other type maps to Union.
                var tempModifierType = preConfigModifierType == DataModel.ModifierType.NONE ?
                                        tempParentCutViewShape.dataModelShape.GetCSGType() : preConfigModifierType;
                var tempBooleanType = tempModifierType == DataModel.ModifierType.SUBTRACT ? MCut_Dotnet.McutOperationType.ANotB : MCut_Dotnet.McutOperationType.Union;
                var tempMultiCoroutine = MCut_Dotnet.MCutController.Instance.MultiCCBoolean(tempOriginalMCutInputs, tempMCutInputs,
                                            tempBooleanType, tempMcutVersionType, resultMinVolume);
                // Suspends until the MCut coroutine ends. The outcome is read from
                // MCutController's static coroutineError and ProcessedMeshResults, so it must be
                // read here before the next group starts another run.
                yield return MEC.Timing.WaitUntilDone(tempMultiCoroutine);
                if (string.IsNullOrEmpty(MCut_Dotnet.MCutController.coroutineError))
                {
                    var (isSuccessful, addedResultBooleanShapeGOs, resultBooleanDataModelMeshes) =
                        RegenerateMCutBoolean_MatchingMCutBooleanResults(tempSortedExtractedResultDataModelShapes, MCut_Dotnet.MCutController.ProcessedMeshResults, tempParentSourceViewShape, tempParentCutViewShape, parentObject, targetCanvas);
                    tempRegeneratedBooleanDataModelMeshes.AddRange(resultBooleanDataModelMeshes);
                    // Runs after every successful group so duplicates are checked against all
                    // meshes regenerated so far. Whatever remains in the ref list is added to the
                    // fail list at the end.
                    CanvasBooleanHelper.RegenerateMCutBoolean_ProcessDuplicateChildDataModelShapes(ref tempDuplicateCandidates, tempRegeneratedBooleanDataModelMeshes, parentObject, targetCanvas);
                    continue;
                }

                // A failed MCut run is only logged. The group's shapes are not added to the fail
                // list, and the loop moves on to the next group.
                DebugLogUtils.LogErrorRelease($"Canvas {targetCanvas.CanvasType} - GenerateBooleanShapes_MCut: " + MCut_Dotnet.MCutController.coroutineError);
            }

            // Yields to MEC once more before the final clean-up and callback.
            yield return float.NegativeInfinity;
            tempBooleanFailDataModelShapes.AddRange(tempDuplicateCandidates);
            // Drops repeated entries so each failed shape is reported once.
            tempBooleanFailDataModelShapes = tempBooleanFailDataModelShapes.Distinct().ToList();
            CanvasBooleanHelper.RegenerateMCutBoolean_CleanUp(tempAddedUndoBooleanResultShapeGOs, tempRegeneratedBooleanDataModelMeshes, targetCanvas);
            onProcessComplete?.Invoke(tempBooleanFailDataModelShapes);
        }

        /// <summary>
        /// Replaces the vertex list, the triangulated mesh's vertices and the double vertex list
        /// with local-space versions. A null transform leaves the result unchanged. Position and
        /// rotation come from world values, while scale comes from localScale.
        /// </summary>
        public static void ConvertMeshDataToLocalSpaceToMatchDataModelShape(in Transform sourceTransform, TriangleMeshResult targetMeshResult)
        {
            if (sourceTransform == null)
            {
                return;
            }

            Vector3[] tempConvertedVertices = ConvertToLocalSpace(targetMeshResult.MeshVertices.ToArray(), sourceTransform.position, sourceTransform.rotation, sourceTransform.localScale);
            targetMeshResult.MeshVertices = tempConvertedVertices.ToList();
            targetMeshResult.TriangulatedMesh.vertices = tempConvertedVertices;
            targetMeshResult.MeshDoubleVerts = ConvertToLocalSpace(targetMeshResult.MeshDoubleVerts, sourceTransform.position, sourceTransform.rotation, sourceTransform.localScale);
        }

        /// <summary>
        /// Builds or refreshes a NATIVE, generated mesh record, saves it and registers it with
        /// MeshManager. An empty uid gets a fresh GUID. A non-empty uid is looked up and kept, and
        /// a new record is created if nothing is found for it.
        /// </summary>
        public static DataModelMesh CreateMeshFromMCutBoolean(string name, Mesh newMesh, List<double> polygonVerts, List<List<int>> polygonIndices = null, string uid = "", string objString = "")
        {
            var mesh = string.IsNullOrEmpty(uid) ? null : MeshManager.Instance.GetMeshData(uid);
            mesh = mesh ?? new DataModelMesh();

            mesh.uniqueID = !string.IsNullOrEmpty(uid) ? uid : SocialManager.Instance.GenerateGUID();
            mesh.ownerID = SocialManager.Instance.m_nUserID;
            mesh.ownerName = SocialManager.Instance.m_sUsername;
            mesh.meshName = name;
            mesh.SetLocalisedName(mesh.meshName);
            mesh.meshType = DataModel.MeshType.NATIVE;
            mesh.isBaseDataLoaded = true;
            mesh.attachmentPoints = new Vector3[0];
            mesh.attachmentRotations = new Vector3[0];
            mesh.initialScale = 1f;
            mesh.isGenerated = true;
            mesh.vertices = new Vector3[newMesh.vertices.Length];
            Array.Copy(newMesh.vertices, mesh.vertices, newMesh.vertices.Length);
            mesh.doubleVerts = polygonVerts.ToArray();
            // UVs are sized to the vertex count. If the mesh has none, they are calculated with
            // scale 1 and written back onto newMesh first. Array.Copy throws if newMesh has fewer
            // UVs than vertices.
            Vector2[] uv = new Vector2[newMesh.vertices.Length];
            if (newMesh.uv.Length == 0)
            {
                newMesh.uv = UvCalculator.CalculateUVs(newMesh.vertices, 1f);
            }
            Array.Copy(newMesh.uv, uv, newMesh.vertices.Length);
            mesh.uv = uv;
            mesh.triangles = newMesh.triangles;
            mesh.polygonIndices = polygonIndices;
            mesh.objStr = objString;
            mesh.GenerateSmoothSplitMesh();
            mesh.Save();
            MeshManager.Instance.AddMeshData(mesh);

            return mesh;
        }
        /// <summary>
        /// Reverses a translate-rotate-scale transform: subtract position, apply the inverse
        /// rotation, then divide by scale. With position (1,0,0), no rotation and scale (2,2,2),
        /// the point (3,4,0) becomes (2,4,0) and then (1,2,0). A zero scale component gives
        /// infinite coordinates on that axis.
        /// </summary>
        private static Vector3[] ConvertToLocalSpace(Vector3[] verts, Vector3 position, Quaternion rotation, Vector3 scale)
        {
            Vector3[] tempVertices = new Vector3[verts.Length];
            Vector3 tempScale = new Vector3(1 / scale.x, 1 / scale.y, 1 / scale.z);
            Quaternion tempRotation = Quaternion.Inverse(rotation);
            for (int tempVertIndex = 0; tempVertIndex < verts.Length; tempVertIndex++)
            {
                Vector3 tempVert = verts[tempVertIndex];
                tempVert -= position;
                tempVert = tempRotation * tempVert;
                tempVert = Vector3.Scale(tempVert, tempScale);
                tempVertices[tempVertIndex] = tempVert;
            }
            return tempVertices;
        }

        /// <summary>
        /// Applies the same conversion to a flat x,y,z list, whose count must be a multiple of 3 or
        /// the last read goes out of range. Every value passes through float, so the result keeps
        /// only float precision.
        /// </summary>
        private static List<double> ConvertToLocalSpace(List<double> polyVerts, Vector3 position, Quaternion rotation, Vector3 scale)
        {
            List<double> tempPolyVerts = new List<double>();
            Vector3 tempScale = new Vector3(1 / scale.x, 1 / scale.y, 1 / scale.z);
            Quaternion tempRotation = Quaternion.Inverse(rotation);
            for (int tempIndex = 0; tempIndex < polyVerts.Count; tempIndex += 3)
            {
                Vector3 tempVert = new Vector3((float)polyVerts[tempIndex], (float)polyVerts[tempIndex + 1], (float)polyVerts[tempIndex + 2]);
                tempVert -= position;
                tempVert = tempRotation * tempVert;
                tempVert = Vector3.Scale(tempVert, tempScale);
                tempPolyVerts.Add(tempVert[0]);
                tempPolyVerts.Add(tempVert[1]);
                tempPolyVerts.Add(tempVert[2]);
            }
            return tempPolyVerts;
        }
    }
}

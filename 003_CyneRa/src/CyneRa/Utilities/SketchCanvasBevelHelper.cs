/*
 * Rebuilds beveled child shapes from their parent meshes on a ShapeCanvas.
 * RegenerateAndMatchingBevelResults is an iterator that walks the candidates in shapeID order,
 * resolves each candidate's single creator shape on the canvas and evaluates it. It then awaits
 * RegenerateBevelMeshForShape by polling, yielding until that finishes, and reports the failed
 * candidates through a callback. For undo it first re-adds parents found in the undo history, and
 * it removes them again afterwards. RegenerateBevelMeshForShape copies and preprocesses the parent
 * mesh (position welding, degenerate removal, winding flood-fill), runs BevelProcessor, writes the
 * result into a new or existing DataModelMesh and adds the child shape back to the canvas.
 */
using Cysharp.Threading.Tasks;
using DataModel;
using CyneRa.Common;
using CyneRa.Legacy;
using GardaZo.API;
using GardaZo.Conversion;
using GardaZo.DataStructures;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;

namespace CyneRa.Utilities
{
    public static class SketchCanvasBevelHelper
    {

        /// <summary>
        /// The caller must keep advancing the iterator until it ends, because results arrive only
        /// through onProcessComplete. On normal completion the callback receives the failed
        /// candidates and never the successes.
        /// </summary>
        public static System.Collections.Generic.IEnumerator<float> RegenerateAndMatchingBevelResults(
            ShapeCanvas targetCanvas,
            List<DataModelShape> bevelCandidates,
            GameObject parentObject,
            bool forUndo = false,
            System.Action<List<DataModelShape>> onProcessComplete = null
            )
        {
            // A null canvas, a null list or an empty list skips all work, and the callback then
            // receives the input list itself, which can be null.
            bool tempIsSkip = false;

            if (targetCanvas == null)
            {
                tempIsSkip = true;
            }
            else if (bevelCandidates == null)
            {
                tempIsSkip = true;
            }
            else if (bevelCandidates.Count == 0)
            {
                tempIsSkip = true;
            }

            if (tempIsSkip)
            {
                onProcessComplete?.Invoke(bevelCandidates);
                yield break;
            }

            // For undo operation, find parent shape in undo history
            var tempAddedUndoParentShapeGOs = new List<GameObject>();
            // The method works on a copy, so the caller's list is left as it was.
            var tempBevelCandidatesCopy = new List<DataModelShape>(bevelCandidates);
            // Only the undo path re-adds missing parents. Their GameObjects are kept so the
            // cleanup loop after processing can remove them.
            if (forUndo)
            {
                var tempFoundNestedParents = RegenerateBevel_FindAndAddNestedParents(
                    tempBevelCandidatesCopy, parentObject,
                    targetCanvas
                    );
                tempAddedUndoParentShapeGOs.AddRange(tempFoundNestedParents);
            }

            // Asynchronous regenerate bevel results for all bevel candidates
            var tempFailedCandidates = new List<DataModelShape>();
            // Candidates are handled in ascending shapeID order, so input with ids 7, 3, 5 is
            // processed as 3, 5, 7.
            var tempSortedCandidates = tempBevelCandidatesCopy.OrderBy(
                tempShape => tempShape.modelBase.shapeID
                ).ToList();
            for (int tempIndex = 0; tempIndex < tempSortedCandidates.Count; tempIndex++)
            {
                var tempChildDataModelShape = tempSortedCandidates[tempIndex];

                // A candidate must name exactly one creator shape. Zero creators, a null list or
                // two or more creators are logged and recorded as failed.
                if (tempChildDataModelShape.modelBase.createdByShapes == null
                    || tempChildDataModelShape.modelBase.createdByShapes.Count != 1)
                {
                    DebugLogUtils.LogErrorRelease($"Canvas {targetCanvas.CanvasType} - RegenerateAndMatchingBevelResults: " +
                                   $"invalid createdByShapes on bevel candidate {tempChildDataModelShape.modelBase.shapeID}");
                    tempFailedCandidates.Add(tempChildDataModelShape);
                    continue;
                }

                int tempParentDataModelShapeId = tempChildDataModelShape.modelBase.createdByShapes[0];
                // A null result marks the candidate as failed without logging.
                GameObject tempParentShapeInScene = targetCanvas.RetrieveShapeById(
                    tempParentDataModelShapeId, forUndo,
                    parentObject, tempAddedUndoParentShapeGOs
                    );
                if (tempParentShapeInScene == null)
                {
                    tempFailedCandidates.Add(tempChildDataModelShape);
                    continue;
                }

                var tempParentViewShape = tempParentShapeInScene.GetComponent<ViewShape>();
                if (tempParentViewShape == null)
                {
                    DebugLogUtils.LogErrorRelease($"Canvas {targetCanvas.CanvasType} - RegenerateAndMatchingBevelResults: " +
                                   $"parent shape {tempParentDataModelShapeId} missing ViewShape component");
                    tempFailedCandidates.Add(tempChildDataModelShape);
                    continue;
                }

                // The parent is evaluated before its mesh filter is read inside
                // RegenerateBevelMeshForShape.
                tempParentViewShape.EvaluateShape(0f, true, true, true);

                var tempBevelTask = RegenerateBevelMeshForShape(
                    targetCanvas,
                    tempParentViewShape, tempChildDataModelShape
                    );

                // The awaiter is polled, yielding once per check, so the iterator is suspended
                // across the caller's steps instead of blocking while the bevel runs.
                var tempAwaiter = tempBevelTask.GetAwaiter();
                while (!tempAwaiter.IsCompleted)
                {
                    yield return Single.NegativeInfinity;
                }

                bool tempIsSuccess = false;
                // GetResult rethrows any exception from the task. It is caught here, logged and
                // the candidate recorded as failed, so one bad candidate does not end the loop.
                try
                {
                    tempIsSuccess = tempAwaiter.GetResult();
                }
                catch (Exception tempException)
                {
                    DebugLogUtils.LogErrorRelease($"Canvas {targetCanvas.CanvasType} - RegenerateAndMatchingBevelResults: " +
                                   $"exception while regenerating bevel {tempChildDataModelShape.modelBase.shapeID}: {tempException.Message}");
                    tempFailedCandidates.Add(tempChildDataModelShape);
                    continue;
                }

                if (!tempIsSuccess)
                {
                    tempFailedCandidates.Add(tempChildDataModelShape);
                }
            }

            // One further yield comes after the last candidate and before cleanup and the
            // callback.
            yield return Single.NegativeInfinity;

            // remove temp added nested parent shapes
            foreach (var tempUndoShapeGO in tempAddedUndoParentShapeGOs)
            {
                // The check uses Unity's overloaded null test, so objects already destroyed are
                // skipped.
                if (tempUndoShapeGO != null)
                {
                    // Removal passes isUpdateSave false.
                    targetCanvas.RemoveShape(instanceRef: tempUndoShapeGO, isUpdateSave: false);
                }
            }

            // Distinct collapses entries only when the input held the same shape more than once,
            // because each iteration records a candidate at most once.
            tempFailedCandidates = tempFailedCandidates.Distinct().ToList();
            onProcessComplete?.Invoke(tempFailedCandidates);
        }

        /// <summary>
        /// Returns true only when the bevel ran, its mesh data was stored and the child shape was
        /// added back to the canvas. Every earlier failure is logged and returns false, but a null
        /// GameObject from AddShapeWithDataShape returns false without a log.
        /// </summary>
        public static async UniTask<bool> RegenerateBevelMeshForShape(ShapeCanvas targetCanvas,
            ViewShape tempFoundParentShapeInScene,
            DataModelShape tempGeneratedChildShape)
        {
            if (targetCanvas == null
                || tempFoundParentShapeInScene == null || tempGeneratedChildShape == null)
            {
                Debug.LogError(
                    $"[AdvanceModuleAction_Bevel]: invalid inputs for bevel regeneration...");
                return false;
            }

            // An actionIntValue of 1 or less keeps the chamfer defaults, and anything above 1
            // picks the fillet defaults. Amount and Segments are then overwritten from the shape,
            // so actionIntValue 4 gives a fillet with 4 segments and 1 gives a chamfer with 1
            // segment.
            BevelParams tempBevelParams = BevelParams.DefaultChamfer;
            if (tempGeneratedChildShape.modelBase.actionIntValue > 1)
            {
                tempBevelParams = BevelParams.DefaultFillet;
            }

            tempBevelParams.Amount = tempGeneratedChildShape.modelBase.actionFloatValue;
            tempBevelParams.Segments = tempGeneratedChildShape.modelBase.actionIntValue;

            MeshFilter tempParentMeshFilter = tempFoundParentShapeInScene.GetComponentInChildren<MeshFilter>();
            if (tempParentMeshFilter == null)
            {
                Debug.LogError(
                    $"[AdvanceModuleAction_Bevel]: unable to find parent mesh filter...");
                return false;
            }

            // The edge handles stored on the child shape say which parent edges to bevel. A null
            // or empty result fails before any mesh is copied.
            var tempStableEdgeHandles = StableEdgeHandleProtoConverter.ToHandleArray(tempGeneratedChildShape.modelBase.bevelEdgeHandles);
            if (tempStableEdgeHandles == null || tempStableEdgeHandles.Length == 0)
            {
                Debug.LogError(
                    $"[AdvanceModuleAction_Bevel]: failed to extract edge pair info...");
                return false;
            }

            BevelResult tempBevelResult = null;
            var tempCancellationTokenSource = new CancellationTokenSource();
            Mesh tempPreprocessedMesh = null;
            try
            {
                // Read the vertices once so the mesh data is available on the CPU
                var tempParentMesh = tempParentMeshFilter.sharedMesh;
                if (tempParentMesh != null)
                {
                    _ = tempParentMesh.vertices;
                }

                // Preprocess mesh: weld coincident vertices + orient consistent winding
                tempPreprocessedMesh = PreprocessMeshForBevel(tempParentMeshFilter.sharedMesh);

                tempBevelResult = await BevelProcessor.ProcessAsync(
                    tempPreprocessedMesh, tempStableEdgeHandles,
                    tempBevelParams, new StableEdgeResolveOptions(), tempCancellationTokenSource.Token
                );
            }
            catch (Exception tempException)
            {
                Debug.LogError($"[AdvanceModuleAction_Bevel]: {tempException.Message}");
                return false;
            }
            finally
            {
                // The finally block also runs on the catch path's return false, so the
                // preprocessed copy is destroyed whether processing succeeds or throws. The
                // parent's shared mesh is never destroyed here, because PreprocessMeshForBevel
                // instantiates a copy.
                if (tempPreprocessedMesh != null)
                {
                    UnityEngine.Object.Destroy(tempPreprocessedMesh);
                }
            }

            // A result that exists but reports Success false is treated the same as a missing
            // result.
            if (tempBevelResult == null || !tempBevelResult.Success)
            {
                Debug.LogError(
                    $"[AdvanceModuleAction_Bevel]: failed to generate bevel result...");
                return false;
            }

            // Generate unity mesh and assign back to child datamodel shape
            var tempNewUnityMesh = new Mesh();
            // The result goes into a temporary Unity mesh whose data either branch below copies
            // into the DataModelMesh, and that temporary mesh is destroyed afterwards.
            MeshConverter.ApplyToMesh(tempBevelResult.ResultSnapshot, tempNewUnityMesh);
            // Existing mesh data under the child's meshUID is updated in place. Otherwise new data
            // is created under that same uid, so the child shape's meshUID resolves either way.
            var tempOutputDataMesh = MeshManager.Instance.GetMeshData(
                tempGeneratedChildShape.modelBase.meshUID
                );
            if (tempOutputDataMesh == null)
            {
                tempOutputDataMesh = CreateDataModelMeshFromUnityMesh(
                    $"BevelMeshForShape{tempGeneratedChildShape.modelBase.shapeID}",
                    tempNewUnityMesh,
                    tempGeneratedChildShape.modelBase.meshUID
                );
            }
            else
            {
                UpdateMeshFromBevelResult(tempOutputDataMesh, tempNewUnityMesh);
            }
            UnityEngine.Object.Destroy(tempNewUnityMesh);

            // Add regenerated bevel result to canvas
            var tempResultGO = targetCanvas.AddShapeWithDataShape(
                tempGeneratedChildShape,
                null, true, true,
                0f, false
                );
            if (tempResultGO == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Preprocesses a mesh before bevel processing:
        /// 1. Welds coincident vertices (same position, different indices)
        ///    and removes triangles that become degenerate
        /// 2. Orients triangles so adjacent faces have consistent winding order
        ///    (propagates from a seed triangle using edge adjacency)
        /// This fixes meshes where CRDT mesh generation produces inconsistent
        /// winding order between faces that share an edge.
        /// </summary>
        public static Mesh PreprocessMeshForBevel(Mesh sourceMesh, float tolerance = 0.0001f)
        {
            // A null source gives a null mesh and no copy is made.
            if (sourceMesh == null)
            {
                return null;
            }

            // Create a copy so we don't modify the original
            var tempMesh = UnityEngine.Object.Instantiate(sourceMesh);
            tempMesh.name = sourceMesh.name + "_preprocessed";

            // Welding only rewrites triangle indices, so the vertex array keeps every original
            // vertex, including duplicates that no longer have a triangle.
            var tempVertices = tempMesh.vertices;
            int tempVertexCount = tempVertices.Length;

            // Step 1: Build position-based weld remap
            var tempRemap = PreprocessBevel_BuildPositionWeldRemap(tempVertices, tolerance, out int tempUniqueCount);

            // Step 2: Rewrite triangles with welded indices and remove degenerates
            int tempDegenerateRemoved = 0;
            int tempFlipped = 0;
            var tempSubMeshCount = tempMesh.subMeshCount;

            // Each submesh is welded and oriented on its own, so winding propagation never crosses
            // into another submesh.
            for (int tempSub = 0; tempSub < tempSubMeshCount; tempSub++)
            {
                var tempTriangles = tempMesh.GetTriangles(tempSub);
                var tempNewTris = new List<int>(tempTriangles.Length);

                for (int tempI = 0; tempI < tempTriangles.Length; tempI += 3)
                {
                    // Example: vertices 0 and 5 share a position, so remap[5] is 0. Triangle
                    // (5,1,2) becomes (0,1,2) and is kept, while (0,5,3) becomes (0,0,3) and is
                    // dropped as degenerate.
                    int tempA = tempRemap[tempTriangles[tempI]];
                    int tempB = tempRemap[tempTriangles[tempI + 1]];
                    int tempC = tempRemap[tempTriangles[tempI + 2]];

                    // Remove degenerate triangles
                    if (tempA == tempB || tempB == tempC || tempA == tempC)
                    {
                        tempDegenerateRemoved++;
                        continue;
                    }

                    tempNewTris.Add(tempA);
                    tempNewTris.Add(tempB);
                    tempNewTris.Add(tempC);
                }

                // Step 3: Enforce winding consistency via edge-propagation.
                // Build edge adjacency, then flood-fill from a seed: for each
                // neighbor sharing an edge, flip if both use identical directed edge.
                tempFlipped += PreprocessBevel_EnforceWindingConsistency(tempNewTris);

                // Bounds are not computed per submesh here; they are recalculated once below,
                // after every submesh has been written.
                tempMesh.SetTriangles(tempNewTris, tempSub, false);
            }

            tempMesh.RecalculateBounds();

            return tempMesh;
        }

        /// <summary>
        /// Each vertex maps to the index of the first vertex that has the same quantised key, so
        /// the first occurrence wins. uniqueCount is the number of distinct keys. Positions closer
        /// than the tolerance can still get different keys when they straddle a rounding boundary.
        /// </summary>
        private static int[] PreprocessBevel_BuildPositionWeldRemap(Vector3[] positions, float tolerance, out int uniqueCount)
        {
            float tempInvTolerance = 1f / tolerance;
            var tempPositionMap = new Dictionary<long, int>(positions.Length);
            int[] tempRemap = new int[positions.Length];

            for (int tempI = 0; tempI < positions.Length; tempI++)
            {
                long tempKey = PreprocessBevel_HashQuantisedPosition(positions[tempI], tempInvTolerance);
                if (!tempPositionMap.TryGetValue(tempKey, out int tempCanonical))
                {
                    tempCanonical = tempI;
                    tempPositionMap[tempKey] = tempCanonical;
                }
                tempRemap[tempI] = tempCanonical;
            }

            uniqueCount = tempPositionMap.Count;
            return tempRemap;
        }

        /// <summary>
        /// Each axis is scaled by 1/tolerance and rounded, and only its low 21 bits are kept: x
        /// fills bits 0–20, y bits 21–41 and z bits 42–62. At tolerance 0.0001, x 0.5 becomes 5000,
        /// and y -0.0002 becomes -2, which masks to 0x1FFFFE. Keys stay distinct only within 2^21
        /// steps per axis, about 209.7 units at the default tolerance.
        /// </summary>
        private static long PreprocessBevel_HashQuantisedPosition(Vector3 pos, float invTolerance)
        {
            int tempQx = Mathf.RoundToInt(pos.x * invTolerance);
            int tempQy = Mathf.RoundToInt(pos.y * invTolerance);
            int tempQz = Mathf.RoundToInt(pos.z * invTolerance);
            return (long)(tempQx & 0x1FFFFF) | ((long)(tempQy & 0x1FFFFF) << 21) | ((long)(tempQz & 0x1FFFFF) << 42);
        }

        /// <summary>
        /// Returns how many triangles were flipped. Lists holding zero or one triangle return 0
        /// unchanged.
        /// </summary>
        private static int PreprocessBevel_EnforceWindingConsistency(List<int> triangles)
        {
            int tempTriCount = triangles.Count / 3;
            if (tempTriCount <= 1)
            {
                return 0;
            }

            // Build edge-to-triangle adjacency.
            // Key: edge as (min, max) of two vertex indices packed into a long.
            // Value: encoded entries of (triangleIndex, edgeDirection) where direction=0 means
            // first vertex < second vertex, direction=1 means reversed.
            var tempEdgeToTris = new Dictionary<long, List<int>>(tempTriCount * 3);
            for (int tempT = 0; tempT < tempTriCount; tempT++)
            {
                int tempA = triangles[tempT * 3];
                int tempB = triangles[tempT * 3 + 1];
                int tempC = triangles[tempT * 3 + 2];

                // Edge AB
                PreprocessBevel_AddEdgeOccurrence(tempEdgeToTris, tempA, tempB, tempT);
                // Edge BC
                PreprocessBevel_AddEdgeOccurrence(tempEdgeToTris, tempB, tempC, tempT);
                // Edge CA
                PreprocessBevel_AddEdgeOccurrence(tempEdgeToTris, tempC, tempA, tempT);
            }

            // BFS flood-fill from seed triangle.
            var tempVisited = new bool[tempTriCount];
            var tempQueue = new Queue<int>();
            int tempFlipped = 0;

            // Process all connected components
            for (int tempStart = 0; tempStart < tempTriCount; tempStart++)
            {
                if (tempVisited[tempStart])
                {
                    continue;
                }

                tempVisited[tempStart] = true;
                tempQueue.Enqueue(tempStart);

                while (tempQueue.Count > 0)
                {
                    // A triangle's indices are read only when it is dequeued, after any flip
                    // applied while it was queued, so propagation uses its corrected orientation.
                    int tempCurr = tempQueue.Dequeue();

                    int tempCA = triangles[tempCurr * 3];
                    int tempCB = triangles[tempCurr * 3 + 1];
                    int tempCC = triangles[tempCurr * 3 + 2];

                    // Check each edge of the current triangle
                    PreprocessBevel_Propagate(triangles, tempEdgeToTris, tempVisited, tempQueue, tempCurr, tempCA, tempCB, ref tempFlipped);
                    PreprocessBevel_Propagate(triangles, tempEdgeToTris, tempVisited, tempQueue, tempCurr, tempCB, tempCC, ref tempFlipped);
                    PreprocessBevel_Propagate(triangles, tempEdgeToTris, tempVisited, tempQueue, tempCurr, tempCC, tempCA, ref tempFlipped);
                }
            }

            return tempFlipped;
        }

        /// <summary>
        /// Example: triangle 3 with directed edge (7,2) is stored under the key for (2,7) as (3
        /// &lt;&lt; 1) | 1 = 7. Triangle indices must fit in 30 bits for the shift to hold.
        /// </summary>
        private static void PreprocessBevel_AddEdgeOccurrence(Dictionary<long, List<int>> edgeToTris, int u, int v, int triIndex)
        {
            long tempEdgeKey = PreprocessBevel_EdgeKey(u, v);
            // Encode: bit 0 = direction flag (0 if u < v, 1 if u > v → reversed), bits 1+ = triangle index
            int tempEncoded = (triIndex << 1) | (u > v ? 1 : 0);

            if (!edgeToTris.TryGetValue(tempEdgeKey, out var tempList))
            {
                tempList = new List<int>(2);
                edgeToTris[tempEdgeKey] = tempList;
            }
            tempList.Add(tempEncoded);
        }

        /// <summary>
        /// Two consistently wound triangles cross a shared edge in opposite directions, so equal
        /// direction flags mean the neighbor must flip. Example: (0,1,2) and (0,1,3) both run 0→1,
        /// so the second becomes (0,3,1), which runs 1→0. When an edge is shared by more than two
        /// triangles, every unvisited one is compared with the current triangle.
        /// </summary>
        private static void PreprocessBevel_Propagate(List<int> triangles, Dictionary<long, List<int>> edgeToTris,
            bool[] visited, Queue<int> queue, int fromTri, int u, int v, ref int flipped)
        {
            long tempEdgeKey = PreprocessBevel_EdgeKey(u, v);
            if (!edgeToTris.TryGetValue(tempEdgeKey, out var tempOccurrences))
            {
                return;
            }

            // This direction comes from the current triangle data, so it is correct even if
            // fromTri was flipped earlier.
            bool tempFromReversed = u > v; // direction of fromTri's current directed edge (u->v)

            foreach (int tempEncoded in tempOccurrences)
            {
                int tempNeighborTri = tempEncoded >> 1;
                // Stored flags were recorded before any flips, but they are read only for
                // unvisited triangles, which have not been flipped yet, so those flags are still
                // accurate.
                if (tempNeighborTri == fromTri || visited[tempNeighborTri])
                {
                    continue;
                }

                bool tempNeighborReversed = (tempEncoded & 1) == 1; // neighbor's directed edge reversed

                // If both triangles have the same effective direction, they're inconsistent
                // (same winding appears on the shared edge → flip the neighbor)
                if (tempFromReversed == tempNeighborReversed)
                {
                    // Flip neighbor: swap indices 1 and 2 in its triangle data
                    int tempSwap = triangles[tempNeighborTri * 3 + 1];
                    triangles[tempNeighborTri * 3 + 1] = triangles[tempNeighborTri * 3 + 2];
                    triangles[tempNeighborTri * 3 + 2] = tempSwap;
                    flipped++;
                }

                // A neighbor is marked visited whether or not it was flipped, so each triangle is
                // flipped at most once and queued once.
                visited[tempNeighborTri] = true;
                queue.Enqueue(tempNeighborTri);
            }
        }

        /// <summary>
        /// The smaller index goes in bits 0–31 and the larger in bits 32–63, so (5,2) and (2,5)
        /// give the same key, 2 | (5 &lt;&lt; 32).
        /// </summary>
        private static long PreprocessBevel_EdgeKey(int u, int v)
        {
            int tempLow = u < v ? u : v;
            int tempHigh = u < v ? v : u;
            return (long)((uint)tempLow) | ((long)(uint)tempHigh << 32);
        }

        /// <summary>
        /// Overwrites the mesh fields on existing data, as CreateDataModelMeshFromUnityMesh sets
        /// them, but keeps the existing uniqueID and name.
        /// </summary>
        private static void UpdateMeshFromBevelResult(DataModelMesh targetDataMesh, Mesh newMesh)
        {
            targetDataMesh.ownerID = SocialManager.Instance.m_nUserID;
            targetDataMesh.ownerName = SocialManager.Instance.m_sUsername;
            targetDataMesh.meshType = MeshType.Regular;
            targetDataMesh.isBaseDataLoaded = true;
            targetDataMesh.attachmentPoints = new Vector3[0];
            targetDataMesh.attachmentRotations = new Vector3[0];
            targetDataMesh.initialScale = 1f;
            targetDataMesh.isGenerated = true;
            targetDataMesh.vertices = new Vector3[newMesh.vertices.Length];
            Array.Copy(newMesh.vertices, targetDataMesh.vertices, newMesh.vertices.Length);
            var tempUVs = new Vector2[newMesh.vertices.Length];
            // When newMesh has no UVs, the computed UVs are written back onto newMesh itself
            // before they are copied.
            if (newMesh.uv.Length == 0)
            {
                newMesh.uv = UvCalculator.CalculateUVs(newMesh.vertices);
            }
            Array.Copy(newMesh.uv, tempUVs, newMesh.vertices.Length);
            targetDataMesh.uv = tempUVs;
            targetDataMesh.triangles = newMesh.triangles;

            // The vertex, UV and triangle arrays must be filled before these three calls, which
            // generate, save and register the mesh data.
            targetDataMesh.GenerateSmoothSplitMesh();
            targetDataMesh.Save();
            MeshManager.Instance.AddMeshData(targetDataMesh);
        }

        public static bool ExtractParentAndChildBevelShapes(DesignEditorState targetDesignEditorState,
            out DataModelShape parentDataModelShape, out DataModelShape childDataModelShape)
        {
            parentDataModelShape = null;
            childDataModelShape = null;

            // Exactly two shape states are required, and any other count is logged and returns
            // false.
            if (targetDesignEditorState.shapeStatesList == null
                || targetDesignEditorState.shapeStatesList.Count != 2)
            {
                Debug.LogError(
                    $"[AdvanceModuleAction_Bevel]: unable to find valid bevel info...");
                return false;
            }

            var tempChildDataModelShape = targetDesignEditorState.shapeStatesList[0].ExtractBufferToDataModelShape();
            var tempChildDataModelShapeParentShapeIds = tempChildDataModelShape.modelBase.createdByShapes;

            var tempParentDataModelShape = targetDesignEditorState.shapeStatesList[1].ExtractBufferToDataModelShape();
            var tempParentDataModelShapeParentShapeIds = tempParentDataModelShape.modelBase.createdByShapes;
            // Example: if state 0 is created by [12] and state 1 has id 12, state 0 is the child
            // and state 1 the parent. When both orders qualify, this first branch wins.
            if (tempChildDataModelShapeParentShapeIds != null
                && tempChildDataModelShapeParentShapeIds.Contains(tempParentDataModelShape.modelBase.shapeID)
                && tempChildDataModelShapeParentShapeIds.Count == 1)
            {
                parentDataModelShape = tempParentDataModelShape;
                childDataModelShape = tempChildDataModelShape;
                return true;
            }
            else if (tempParentDataModelShapeParentShapeIds != null
                    && tempParentDataModelShapeParentShapeIds.Contains(tempChildDataModelShape.modelBase.shapeID)
                    && tempParentDataModelShapeParentShapeIds.Count == 1)
            {
                parentDataModelShape = tempChildDataModelShape;
                childDataModelShape = tempParentDataModelShape;
                return true;
            }

            Debug.LogError(
                $"[AdvanceModuleAction_Bevel]: invalid parent and child data model shapes...");
            return false;
        }

        public static DataModelMesh CreateDataModelMeshFromUnityMesh(string name, Mesh newMesh, string uid = "")
        {
            var tempResult = new DataModelMesh();
            // A null or empty uid gets a new GUID from SocialManager. Otherwise the given uid is
            // reused, which lets the caller keep a shape's meshUID valid.
            tempResult.uniqueID = !string.IsNullOrEmpty(uid) ? uid : SocialManager.Instance.GenerateGUID();
            tempResult.ownerID = SocialManager.Instance.m_nUserID;
            tempResult.ownerName = SocialManager.Instance.m_sUsername;
            tempResult.meshName = name;
            tempResult.SetLocalisedName(tempResult.meshName);
            tempResult.meshType = MeshType.Regular;
            tempResult.isBaseDataLoaded = true;
            tempResult.attachmentPoints = new Vector3[0];
            tempResult.attachmentRotations = new Vector3[0];
            tempResult.initialScale = 1f;
            tempResult.isGenerated = true;
            tempResult.vertices = new Vector3[newMesh.vertices.Length];
            Array.Copy(newMesh.vertices, tempResult.vertices, newMesh.vertices.Length);
            var tempUVs = new Vector2[newMesh.vertices.Length];
            if (newMesh.uv.Length == 0)
            {
                newMesh.uv = UvCalculator.CalculateUVs(newMesh.vertices);
            }
            Array.Copy(newMesh.uv, tempUVs, newMesh.vertices.Length);
            tempResult.uv = tempUVs;
            tempResult.triangles = newMesh.triangles;

            tempResult.GenerateSmoothSplitMesh();
            tempResult.Save();
            MeshManager.Instance.AddMeshData(tempResult);
            return tempResult;
        }

        /// <summary>
        /// Re-adds under parentObject each single creator shape that is missing from ShapesDict but
        /// found in the undo list and whose mesh data MeshManager already holds. Each parent id is
        /// added at most once, and the returned GameObjects are the ones the caller must remove
        /// later.
        /// </summary>
        private static List<GameObject> RegenerateBevel_FindAndAddNestedParents(
            List<DataModelShape> bevelCandidates, GameObject parentObject,
            ShapeCanvas targetCanvas
            )
        {
            var tempAddedNestedParentGOs = new List<GameObject>();
            var tempProcessedParentIds = new HashSet<int>();
            foreach (var tempChildShape in bevelCandidates)
            {
                var tempParentIds = tempChildShape.modelBase.createdByShapes;
                if (tempParentIds == null || tempParentIds.Count != 1)
                {
                    continue;
                }

                int tempParentShapeId = tempParentIds[0];
                if (targetCanvas.ShapesDict.ContainsKey(tempParentShapeId))
                {
                    continue;
                }

                // Only successfully added ids are recorded, so a parent that failed for one
                // candidate is tried again for any later candidate with the same creator.
                if (tempProcessedParentIds.Contains(tempParentShapeId))
                {
                    continue;
                }

                DataModelShape tempFoundParentDataModelShape =
                    CanvasRuntimeShapeHelper.FindDataModelShapeInHistory(tempParentShapeId,
                        targetCanvas.editCanvasSaveInfo.undoList);

                if (tempFoundParentDataModelShape == null)
                {
                    continue;
                }

                var tempChildMesh = MeshManager.Instance.GetMeshData(
                            tempFoundParentDataModelShape.modelBase.meshUID);
                // The found parent is added back only when its mesh data is already loaded in
                // MeshManager; otherwise it is skipped.
                if (tempChildMesh == null)
                {
                    continue;
                }

                GameObject tempNestedParentGO = targetCanvas.AddShapeWithDataShape(
                    tempFoundParentDataModelShape,
                    parentObject, true, true
                    );

                if (tempNestedParentGO == null)
                {
                    continue;
                }

                tempAddedNestedParentGOs.Add(tempNestedParentGO);
                tempProcessedParentIds.Add(tempParentShapeId);
            }

            return tempAddedNestedParentGOs;
        }

    }
}

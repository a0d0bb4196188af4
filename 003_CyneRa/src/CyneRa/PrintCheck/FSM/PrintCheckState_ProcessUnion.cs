/*
 * Turns the prepared shape inputs into unioned groups and then tests those groups against the
 * platform cut area. With no input it cancels the print check. With one input it builds a
 * combined-mesh group directly and starts the platform-cut coroutine. With several inputs a
 * coroutine groups the intersecting shapes, unions each group through MCut, and falls back to a
 * combined mesh when a union result is not one clean mesh. It then records the largest group by
 * volume as the base and starts the platform-cut coroutine. Execute polls both coroutine handles
 * and moves on to floating-shape validation once neither is running, and the progress bar moves
 * through fixed bands from 0.4 to 0.7.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Custom.Tool;
using CyneRa.PrintCheck.FSM;
using MEC;
using MCut_Dotnet;
using CyneRa.Legacy;
using SmartLocalization;
using UnityEngine;
using ViewShape = CyneRa.Legacy.ViewShape;

namespace CyneRa.PrintCheck.FSM
{
    public class PrintCheckState_ProcessUnion : PrintCheckState
    {
        // Progress band boundaries (0..1) allocated to each stage of this state.
        private const float kGroupingBandStart = 0.4f;
        /// <summary>
        /// Grouping fills 0.4 to 0.6, unioning fills 0.6 to 0.68, and the platform-cut checks fill
        /// 0.68 to 0.7.
        /// </summary>
        private const float kUnionBandStart = 0.6f;
        private const float kUnionBandEnd = 0.68f;
        private const float kPlatformBandEnd = 0.7f;

        // The union and platform-cut stages run as MEC coroutines; `Execute` polls them and changes state once both finish.
        private MEC.CoroutineHandle _unionProcessHandle;
        /// <summary>
        /// A default handle reports not running, so a path that never starts one of the two
        /// coroutines does not block Execute.
        /// </summary>
        private MEC.CoroutineHandle _platformCutProcessHandle;
        // Progress handler currently subscribed to the static union progress event, if any.
        private Action<float> _activeUnionProgressHandler;

        public override void Enter(object dataObj)
        {
            base.Enter(dataObj);
            ParentFSM.printPanel.SetProgress(kGroupingBandStart);

            // The material is stored on the FSM, so later runs reuse it instead of creating a new
            // one.
            if (ParentFSM.matForUnionedShapes == null)
            {
                // Reusable material for every merged mesh (created once, not per group).
                ParentFSM.matForUnionedShapes = new Material(Shader.Find("Diffuse"));
            }

            if (ParentFSM.ViewShapeToMCutInputMap.Count < 1)
            {
                ParentFSM.CancelPrintCheck();
            }
            else if (ParentFSM.ViewShapeToMCutInputMap.Count == 1)
            {
                // The map holds exactly one entry here, so FirstOrDefault returns its single group
                // info.
                var targetShapesGroupInfo = InitializeShapeGroupInfo(ParentFSM.ViewShapeToMCutInputMap);
                OnSingleShapeCase(targetShapesGroupInfo.FirstOrDefault());
            }
            else
            {
                // Async — see _RunGroupThenUnionProcess.
                List<IntersectShapeGroupInfo> tempIntersectShapeGroupInfos = InitializeShapeGroupInfo(ParentFSM.ViewShapeToMCutInputMap);
                // Overwrite kills any union coroutine still tied to this handle before starting
                // the new one.
                _unionProcessHandle = Timing.RunCoroutineSingleton(_RunGroupThenUnionProcess(tempIntersectShapeGroupInfos), _unionProcessHandle, SingletonBehavior.Overwrite);
            }
        }

        public override void Execute(object dataObj)
        {
            base.Execute(dataObj);

            // Still running — wait.
            if (_unionProcessHandle.IsRunning || _platformCutProcessHandle.IsRunning)
                return;

            // Both coroutines finished (the single-shape path leaves `_unionProcessHandle` dead but fills the
            // result and starts the platform-cut process) — continue the state machine.
            ParentFSM.ChangeState(new PrintCheckState_ValidateFloatingShape());
        }

        public override void Exit(object dataObj)
        {
            base.Exit(dataObj);
            // Stop both pipeline stages if we leave the state early (e.g. cancel / restart the print check).
            Timing.KillCoroutines(_unionProcessHandle);
            Timing.KillCoroutines(_platformCutProcessHandle);
            // The progress event is static, so a handler left attached after the coroutine is
            // killed mid-union would keep writing to this state's panel.
            if (_activeUnionProgressHandler != null)
            {
                MCutController.OnMutiCCUnionProgressChanged -= _activeUnionProgressHandler;
                _activeUnionProgressHandler = null;
            }
        }

        private void OnSingleShapeCase(IntersectShapeGroupInfo targetShapeGroupInfo)
        {
            // Uses group id 1, the same id passed to the fallback builder below, so the map key,
            // the group info and the result ids all agree.
            targetShapeGroupInfo.GroupId = 1;

            var tempUnionShapeToGroupInfoMap = new Dictionary<int, UnionedGroupInfo>();
            var fallbackShape = CreateFallbackUnionedGroup(1, new List<IntersectShapeGroupInfo>() { targetShapeGroupInfo });
            // Only the single-shape path sets IntermediateUnionMesh; it takes the fallback mesh,
            // or null if no filter was created.
            ParentFSM.IntermediateUnionMesh = fallbackShape.UnionedShapeFilter != null ? fallbackShape.UnionedShapeFilter.sharedMesh : null;
            tempUnionShapeToGroupInfoMap.Add(targetShapeGroupInfo.GroupId, fallbackShape);

            // With only one group, that group counts as both the largest group and the only base
            // group.
            PrintCheckUnionResult tempIntermediateUnionResult = new PrintCheckUnionResult()
            {
                LargestUnionShapeGroupId = fallbackShape.GroupId,
                LargestUnionShapeVolume = fallbackShape.UnionedShapeVolume,
                BaseUnionShapeGroupId = fallbackShape.GroupId,
                BaseUnionShapeGroupIds = new HashSet<int>()
                {
                    fallbackShape.GroupId
                },
                UnionedGroupInfos = tempUnionShapeToGroupInfoMap
            };

            ParentFSM.CurrentPrintCheckUnionResult = tempIntermediateUnionResult;

            ParentFSM.printPanel.SetProgress(kUnionBandEnd);

            _platformCutProcessHandle = Timing.RunCoroutineSingleton(_RunPrintCheckPlatformCutProcess(ParentFSM.CurrentPrintCheckUnionResult), _platformCutProcessHandle, SingletonBehavior.Overwrite);
        }

        /// Coordinator: group the intersect pairs (frame-sliced via the yielding overload — reports progress
        /// 0..1 mapped into the Grouping band) then run the union/cut processes. Multi-shape path only.
        private IEnumerator<float> _RunGroupThenUnionProcess(List<IntersectShapeGroupInfo> unsortedInfos)
        {
            // Format Data before processing
            Dictionary<int, List<IntersectShapeGroupInfo>> tempIntersectInfoGroups = new Dictionary<int, List<IntersectShapeGroupInfo>>();

            // The grouping routine fills tempIntersectInfoGroups and reports a 0..1 fraction,
            // which is mapped into the grouping band; a fraction of 0.5 shows as 0.5.
            var groupingRoutine = PrintCheckHelper.GroupIntersectingShapesCo(
                unsortedInfos, tempIntersectInfoGroups,
                (p) => ParentFSM.printPanel.SetProgress(Mathf.Lerp(kGroupingBandStart, kUnionBandStart, p)));
            // Each step of the grouping routine takes one frame, and whatever value it yields is
            // replaced by a one-frame wait.
            while (groupingRoutine.MoveNext())
                yield return Timing.WaitForOneFrame;

            var unionRoutine = _RunPrintCheckUnionProcess(tempIntersectInfoGroups);
            // The union routine's yielded values are passed through unchanged, so its
            // WaitUntilDone waits still work when nested in this coroutine.
            while (unionRoutine.MoveNext())
                yield return unionRoutine.Current;
        }

        /// <summary>
        /// Initialize Data -> ShapeGroupInfo
        /// </summary>
        private List<IntersectShapeGroupInfo> InitializeShapeGroupInfo(Dictionary<string, (MCutInput, ViewShape)> viewShapeToMCutInputMap)
        {
            // Builds one group info for each map entry, pairing the view shape with its mesh
            // input, in the dictionary's enumeration order.
            var tempResult = new List<IntersectShapeGroupInfo>();

            foreach (var data in viewShapeToMCutInputMap)
            {
                tempResult.Add(new IntersectShapeGroupInfo()
                {
                    TargetViewShape = data.Value.Item2,
                    TargetMCutInput = data.Value.Item1
                });
            }

            return tempResult;
        }

        /// <summary>
        /// Split all the shapes into the target shape intersect groups
        /// </summary>
        private Dictionary<int, List<IntersectShapeGroupInfo>> SplitShapesIntoIntersectGroups(List<IntersectShapeGroupInfo> inputGroupInfos)
        {
            // Runs the grouping in one call, without spreading it over frames like the coroutine
            // overload.
            return PrintCheckHelper.GroupIntersectingShapes(inputGroupInfos);
        }
        
        /// <summary>
        /// Once there are more than shape, then these shapes will be split to target shape intersecting groups, then:
        /// 1) Will union all the shapes inside group partially
        /// 2) Then union all union shape partially
        /// </summary>
        /// <param name="intersectedGroups">Each group is a result of full explosion
        ///                                 example: <br />
        ///                                 group[1] : {shape1, shape2, shape3 .. shape_n}  <br />
        ///                                 group[2] : {shape_n_plus_1, shape_n_plus_2, ... shape_last}  <br />
        ///                                 assume `shape2` intersect with `shape3` then `shape3` intersect with `shape56`
        ///                                 `shape56` intersect with `shape78` then `shape3` will be in group1
        ///                                 `shape 56` will be in group1  deduct from `shape3` intersect with `shape56`
        ///                                 `shape78` will be in group1  deduct from `shape56` intersect with `shape78` <br />
        ///                                 result with:<br />
        ///                                 group[1] : {shape1, shape2, shape3, shape56, shape78} <br />
        ///                                 group[2] : remain shapes<br />
        /// </param>
        private IEnumerator<float> _RunPrintCheckUnionProcess(Dictionary<int, List<IntersectShapeGroupInfo>> intersectedGroups)
        {
            Dictionary<int, UnionedGroupInfo> tempUnionShapeToGroupInfoMap = new Dictionary<int, UnionedGroupInfo>();

            int tempGroupIndex = 0;
            // Max(1, …) guards the slice division when there are no groups; with 4 groups, the
            // second group's slice is 0.62 to 0.64.
            int tempGroupCount = Mathf.Max(1, intersectedGroups.Count);
            foreach (var intersectedGroup in intersectedGroups)
            {
                // Each MCutController.OnMutiCCUnionProgressChanged reports 0..1 within its group — remap it
                // into that group's slice of the total progress bar so the bar tracks all groups, not just one.
                float tempSliceStart = Mathf.Lerp(kUnionBandStart, kUnionBandEnd, (float)tempGroupIndex / tempGroupCount);
                float tempSliceEnd = Mathf.Lerp(kUnionBandStart, kUnionBandEnd, (float)(tempGroupIndex + 1) / tempGroupCount);
                tempGroupIndex++;

                var tempMCutInputs = intersectedGroup.Value.Select(x => x.TargetMCutInput).ToList();

                // A group with no inputs is skipped and gets no entry in the result map.
                if (tempMCutInputs == null || tempMCutInputs.Count == 0)
                {
                    continue;
                }

                UnionedGroupInfo tempTriResult = null;
                // A single-input group has nothing to union, so it goes straight to the
                // combined-mesh fallback.
                if (tempMCutInputs.Count == 1)
                {
                    tempTriResult = CreateFallbackUnionedGroup(intersectedGroup.Key, intersectedGroup.Value);
                }
                else
                {
                    string tempUnionError = null;

                    // The lambda captures this iteration's slice bounds, so the 0..1 progress of
                    // this union maps only into this group's part of the bar.
                    Action<float> tempOnUnionProgress = (tempValue) => ParentFSM.printPanel.SetProgress(Mathf.Lerp(tempSliceStart, tempSliceEnd, tempValue));
                    MCutController.OnMutiCCUnionProgressChanged += tempOnUnionProgress;
                    // Tracked so that Exit can remove the handler if the state is left while this
                    // union is still running.
                    _activeUnionProgressHandler = tempOnUnionProgress;

                    // Suspends until MCut's multi-component union coroutine finishes; the callback
                    // only records the error, and the meshes are then read from
                    // MCutController.ProcessedMeshResults.
                    yield return Timing.WaitUntilDone(MCutController.Instance.MultiCCUnion(tempMCutInputs, McutVersionType.ImprovedV1,
                        (results, err) =>
                        {
                            tempUnionError = err;
                        }));

                    MCutController.OnMutiCCUnionProgressChanged -= tempOnUnionProgress;
                    _activeUnionProgressHandler = null;

                    // The union is accepted only when there is no error and exactly one result
                    // mesh; any other outcome uses the combined mesh of all the group's shapes.
                    if (!string.IsNullOrEmpty(tempUnionError) || MCutController.ProcessedMeshResults == null || MCutController.ProcessedMeshResults.Count != 1)
                    {
                        Debug.LogWarning($"PrintCheck - Union not clean for group {intersectedGroup.Key} (err='{tempUnionError}'); using complete combined-mesh fallback so ALL shapes are classified/checked.");
                        tempTriResult = CreateFallbackUnionedGroup(intersectedGroup.Key, intersectedGroup.Value);
                    }
                    else
                    {
                        // The result mesh becomes a temporary scene object named after the group
                        // key, and the same mesh also becomes the group's input for later queries.
                        var tempCreateResult = CreateTempUnionedSceneShape(MCutController.ProcessedMeshResults.First(), $"UnionedShape-{intersectedGroup.Key}");
                        tempTriResult = new UnionedGroupInfo()
                        {
                            GroupId = intersectedGroup.Key,
                            UnionedShapeVolume = tempCreateResult.volume,
                            UnionedShapeFilter = tempCreateResult.meshFilter,
                            UnionedShapeRenderer = tempCreateResult.meshRenderer,
                            UnionedResultInput = new MCutInput(MCutController.ProcessedMeshResults.First(), true),
                            ChildIntersectedShapeInfos = intersectedGroup.Value
                        };
                    }
                }

                // Group keys come from the grouping dictionary, so they are unique and this Add
                // does not collide.
                tempUnionShapeToGroupInfoMap.Add(intersectedGroup.Key, tempTriResult);

                // Native union/result-mesh work done for this group — park the bar at the end of its slice.
                ParentFSM.printPanel.SetProgress(tempSliceEnd);
            }

            // No usable group means the union failed as a whole: the user sees a popup and the FSM
            // goes to clean-up without any platform-cut check.
            if (tempUnionShapeToGroupInfoMap == null || tempUnionShapeToGroupInfoMap.Count == 0)
            {
                PopupManager.Instance.ShowInfoPopup(title: LanguageManager.Instance.GetTextValue("CheckpointPasswordHeaderMismatch"), message: LanguageManager.Instance.GetTextValue("EditorScreenBooleanFail"), buttonLabel: LanguageManager.Instance.GetTextValue("ButtonOk"));
                ParentFSM.ChangeState(new PrintCheckState_CleanUp());
            }
            else
            {
                // Picks the group with the largest volume; OrderByDescending is stable, so among
                // equal volumes the first group in enumeration order wins.
                var tempLargestUnionShape = new List<UnionedGroupInfo>(tempUnionShapeToGroupInfoMap.Values).OrderByDescending(x => x.UnionedShapeVolume).FirstOrDefault();
                PrintCheckUnionResult tempIntermediateUnionResult = new PrintCheckUnionResult()
                {
                    LargestUnionShapeGroupId = tempLargestUnionShape.GroupId,
                    LargestUnionShapeVolume = tempLargestUnionShape.UnionedShapeVolume,
                    BaseUnionShapeGroupId = tempLargestUnionShape.GroupId,
                    BaseUnionShapeGroupIds = new HashSet<int>() { tempLargestUnionShape.GroupId },
                    UnionedGroupInfos = tempUnionShapeToGroupInfoMap
                };

                ParentFSM.CurrentPrintCheckUnionResult = tempIntermediateUnionResult;
                // Started inside this coroutine, before it returns, so Execute sees the platform
                // handle running as soon as the union handle stops.
                _platformCutProcessHandle = Timing.RunCoroutineSingleton(_RunPrintCheckPlatformCutProcess(ParentFSM.CurrentPrintCheckUnionResult), _platformCutProcessHandle, SingletonBehavior.Overwrite);
            }
        }

        private (MeshFilter meshFilter, MeshRenderer meshRenderer, float volume) CreateTempUnionedSceneShape(TriangleMeshResult mcResult, string prefixName)
        {
            // Parented under the canvas with identity local position, rotation and scale, so the
            // mesh sits in the canvas's local space on the "Shapes" layer.
            var tempUnionedGameObject = new GameObject(prefixName)
            {
                transform =
                {
                    parent = ParentFSM.TargetCanvas.transform,
                    localPosition = Vector3.zero,
                    localRotation = Quaternion.identity,
                    localScale = Vector3.one
                },
                layer = LayerMask.NameToLayer("Shapes")
            };
            var tempMeshFilter = tempUnionedGameObject.AddComponent<MeshFilter>();
            var tempMeshRenderer = tempUnionedGameObject.AddComponent<MeshRenderer>();
            // Share one material instance across all merged shapes.
            tempMeshRenderer.material = ParentFSM.matForUnionedShapes;
            tempMeshFilter.sharedMesh = mcResult.TriangulatedMesh;
            // The volume is measured from the mesh alone, in local space, and is what the
            // largest-group choice compares.
            float tempVolume = PrintCheckHelper.GetLocalVolumeOfMesh(mcResult.TriangulatedMesh);
            return (tempMeshFilter, tempMeshRenderer, tempVolume);
        }

        /// <summary>
        /// Builds one mesh from all child shapes without boolean union, so overlaps stay as they
        /// are, and returns it as a group with its volume and validation input.
        /// </summary>
        private UnionedGroupInfo CreateFallbackUnionedGroup(int groupId, List<IntersectShapeGroupInfo> childShapes)
        {
            // Merge all child shapes into ONE combined visual mesh so the test-print surface shows every
            // shape. Validated world-space polygons are emitted as fan triangles.
            var tempCombinedVerts = new List<UnityEngine.Vector3>();
            var tempCombinedTris = new List<int>();
            foreach (var childShape in childShapes)
            {
                if (childShape == null || childShape.TargetMCutInput == null)
                    continue;

                // A validated world-space input cached on the child is reused, so later fallback
                // calls for the same shape skip validating it again.
                var tempCachedValidatedInput =
                    childShape.ValidatedWorldMCutInput ??
                    MCutHelper.ValidateInput(childShape.TargetMCutInput, true);
                childShape.ValidatedWorldMCutInput = tempCachedValidatedInput;

                var tempValidatedWorldInput = tempCachedValidatedInput;
                if (tempValidatedWorldInput == null || tempValidatedWorldInput.Verts == null || tempValidatedWorldInput.PolygonIndices == null)
                    continue;

                // Offsets this child's indices past the vertices already added: if the first child
                // added 8 vertices, the second child's index 0 becomes 8.
                int tempBaseIdx = tempCombinedVerts.Count;
                tempCombinedVerts.AddRange(tempValidatedWorldInput.Verts);

                foreach (var tempPoly in tempValidatedWorldInput.PolygonIndices)
                {
                    if (tempPoly == null || tempPoly.Count < 3)
                        continue;

                    // Fan triangulation around the first vertex: polygon [a, b, c, d] gives
                    // triangles (a, b, c) and (a, c, d); polygons with fewer than 3 indices are
                    // skipped.
                    for (int i = 1; i < tempPoly.Count - 1; i++)
                    {
                        tempCombinedTris.Add(tempBaseIdx + tempPoly[0]);
                        tempCombinedTris.Add(tempBaseIdx + tempPoly[i]);
                        tempCombinedTris.Add(tempBaseIdx + tempPoly[i + 1]);
                    }
                }
            }

            Mesh tempUnionedMesh = null;
            if (tempCombinedVerts.Count > 0 && tempCombinedTris.Count >= 3)
            {
                // Regroups the flat triangle list into triples, one list per triangle, for the
                // rebuild helper.
                ConversionHelper.ConvertToListList(tempCombinedTris, 3, out var tempIndicesList);
                var tempMeshData = new TriangleMeshResult()
                {
                    meshName = $"UnionedShape-{groupId}-combined",
                    MeshVertices = new List<UnityEngine.Vector3>(tempCombinedVerts),
                    MeshIndices = tempIndicesList
                };
                ObjToMeshHelper.RebuildMesh(ref tempMeshData);
                tempUnionedMesh = tempMeshData.TriangulatedMesh;
            }

            if (tempUnionedMesh == null)
            {
                // Last-resort mesh when rebuilding produced nothing.
                tempUnionedMesh = new Mesh { indexFormat = UnityEngine.Rendering.IndexFormat.UInt32 };
                if (tempCombinedVerts.Count > 0 && tempCombinedTris.Count >= 3)
                {
                    tempUnionedMesh.SetVertices(tempCombinedVerts);
                    tempUnionedMesh.SetTriangles(tempCombinedTris, 0);
                    tempUnionedMesh.RecalculateNormals();
                    tempUnionedMesh.RecalculateBounds();
                }
            }

            var tempUnionedGameObject = new GameObject($"UnionedShape-{groupId}-combined");
            tempUnionedGameObject.transform.parent = ParentFSM.TargetCanvas.transform;
            tempUnionedGameObject.transform.localPosition = Vector3.zero;
            tempUnionedGameObject.transform.localRotation = Quaternion.identity;
            tempUnionedGameObject.transform.localScale = Vector3.one;
            tempUnionedGameObject.layer = LayerMask.NameToLayer("Shapes");
            var tempMeshFilter = tempUnionedGameObject.AddComponent<MeshFilter>();
            var tempMeshRenderer = tempUnionedGameObject.AddComponent<MeshRenderer>();
            // Share one material instance across all merged shapes.
            tempMeshRenderer.material = ParentFSM.matForUnionedShapes;
            tempMeshFilter.sharedMesh = tempUnionedMesh;
            // Volume is measured on the mesh actually assigned, whether rebuilt or built directly.
            float tempVolume = PrintCheckHelper.GetLocalVolumeOfMesh(tempUnionedMesh);

            // Validation input: the COMBINED (all-child-shapes) mesh so downstream platform-cut /
            // InOutQuery validates EVERY shape, not just the first child.
            List<List<int>> tempValidationPolyList;
            // The validation input uses the raw combined vertices and fan triangles, not the
            // rebuilt mesh.
            ConversionHelper.ConvertToListList(tempCombinedTris, 3, out tempValidationPolyList);
            var tempUnionedResultInput = new MCutInput(new TriangleMeshResult()
            {
                meshName = tempUnionedGameObject.name,
                MeshVertices = new List<UnityEngine.Vector3>(tempCombinedVerts),
                MeshIndices = tempValidationPolyList
            }, true);

            return new UnionedGroupInfo()
            {
                GroupId = groupId,
                UnionedShapeVolume = tempVolume,
                UnionedShapeFilter = tempMeshFilter,
                UnionedShapeRenderer = tempMeshRenderer,
                UnionedResultInput = tempUnionedResultInput,
                ChildIntersectedShapeInfos = childShapes
            };
        }

        /// <summary>
        /// Cheap overlap test against the platform, returning true on the first child hit: first by
        /// the shape's ID in the platform's overlay dictionary, then by renderer, collider or mesh
        /// world bounds against the cut bounds.
        /// </summary>
        private bool HasPlatformTriggerOverlap(UnionedGroupInfo groupInfo)
        {
            EditorPlatformHandler platformHandler = EditorPlatformHandler.Instance;
            if (platformHandler == null)
            {
                return false;
            }

            if (groupInfo == null || groupInfo.ChildIntersectedShapeInfos == null)
            {
                return false;
            }

            // Cut bounds are computed once per group; without them, only the overlay-dictionary
            // check runs.
            bool hasCutBounds = TryGetPlatformCutBounds(out Bounds cutBounds);

            foreach (var tempChild in groupInfo.ChildIntersectedShapeInfos)
            {
                var tempViewShape = tempChild != null ? tempChild.TargetViewShape : null;
                if (tempViewShape == null || tempViewShape.dataModelShape == null)
                {
                    continue;
                }

                if (platformHandler.OverlayDictionary != null &&
                    platformHandler.OverlayDictionary.ContainsKey(tempViewShape.dataModelShape.modelBase.shapeID))
                {
                    return true;
                }

                if (!hasCutBounds)
                {
                    continue;
                }

                var renderer = tempViewShape.GetComponent<MeshRenderer>();
                if (renderer != null && renderer.bounds.Intersects(cutBounds))
                {
                    return true;
                }

                var collider = tempViewShape.GetComponent<Collider>();
                if (collider != null && collider.bounds.Intersects(cutBounds))
                {
                    return true;
                }

                var meshFilter = tempViewShape.GetComponent<MeshFilter>();
                if (TryGetMeshWorldBounds(meshFilter, out Bounds shapeBounds) && shapeBounds.Intersects(cutBounds))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the cut trigger's mesh filter bounds moved into world space, and falls back to the
        /// cut renderer's bounds when there is no mesh.
        /// </summary>
        private bool TryGetPlatformCutBounds(out Bounds cutBounds)
        {
            cutBounds = default;

            EditorPlatformHandler platformHandler = EditorPlatformHandler.Instance;
            if (platformHandler == null || platformHandler.PlatformCutBaseTrigger == null)
            {
                return false;
            }

            MeshFilter cutMeshFilter = platformHandler.PlatformCutBaseTrigger.m_MeshFilter;
            if (TryGetMeshWorldBounds(cutMeshFilter, out cutBounds))
            {
                return true;
            }

            MeshRenderer cutRenderer = platformHandler.PlatformCutBaseTrigger.CutMeshRenderer;
            if (cutRenderer == null)
            {
                return false;
            }

            cutBounds = cutRenderer.bounds;
            return true;
        }

        /// <summary>
        /// Transforms all 8 corners of the mesh's local bounds box into world space and encloses
        /// them, giving a world-axis box around the rotated or scaled mesh.
        /// </summary>
        private bool TryGetMeshWorldBounds(MeshFilter meshFilter, out Bounds bounds)
        {
            bounds = default;
            if (meshFilter == null || meshFilter.sharedMesh == null)
            {
                return false;
            }

            Bounds localBounds = meshFilter.sharedMesh.bounds;
            Transform t = meshFilter.transform;
            Vector3 localMin = localBounds.min;
            Vector3 localMax = localBounds.max;

            Vector3 p000 = t.TransformPoint(new Vector3(localMin.x, localMin.y, localMin.z));
            // The box starts at the first corner with zero size and grows to enclose the other
            // seven corners.
            bounds = new Bounds(p000, Vector3.zero);
            bounds.Encapsulate(t.TransformPoint(new Vector3(localMin.x, localMin.y, localMax.z)));
            bounds.Encapsulate(t.TransformPoint(new Vector3(localMin.x, localMax.y, localMin.z)));
            bounds.Encapsulate(t.TransformPoint(new Vector3(localMin.x, localMax.y, localMax.z)));
            bounds.Encapsulate(t.TransformPoint(new Vector3(localMax.x, localMin.y, localMin.z)));
            bounds.Encapsulate(t.TransformPoint(new Vector3(localMax.x, localMin.y, localMax.z)));
            bounds.Encapsulate(t.TransformPoint(new Vector3(localMax.x, localMax.y, localMin.z)));
            bounds.Encapsulate(t.TransformPoint(new Vector3(localMax.x, localMax.y, localMax.z)));

            return true;
        }

        /// <summary>
        /// Exact fallback test that queries each of the child view shape's inputs, from
        /// GetMCutObjs, against the cut input; an intersection or either shape lying inside the
        /// other counts as overlap.
        /// </summary>
        private bool HasOriginalShapePlatformOverlap(UnionedGroupInfo groupInfo, MCutInput cutInput)
        {
            if (groupInfo == null || groupInfo.ChildIntersectedShapeInfos == null || cutInput == null)
            {
                return false;
            }

            foreach (var tempChild in groupInfo.ChildIntersectedShapeInfos)
            {
                var tempViewShape = tempChild != null ? tempChild.TargetViewShape : null;
                if (tempViewShape == null)
                {
                    continue;
                }

                MCutInput[] tempChildMCutInputs = tempViewShape.GetMCutObjs();
                if (tempChildMCutInputs == null || tempChildMCutInputs.Length == 0)
                {
                    continue;
                }

                foreach (var tempChildMCutInput in tempChildMCutInputs)
                {
                    if (tempChildMCutInput == null)
                    {
                        continue;
                    }

                    var tempIntersectResult = MCutController.Instance.InOutQuery(tempChildMCutInput, cutInput, McutVersionType.ImprovedV1);
                    if (tempIntersectResult == InOutQueryResultType.StandardIntersection ||
                        tempIntersectResult == InOutQueryResultType.SourceInsideCut ||
                        tempIntersectResult == InOutQueryResultType.CutInsideSource)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Checks each unioned group against the platform cut, one group per frame, and stops at the first group that overlaps.
        /// </summary>
        private IEnumerator<float> _RunPrintCheckPlatformCutProcess(PrintCheckUnionResult intermediateUnionResult)
        {
            // Checks one unioned group per frame and stops at the first group with an overlap or
            // an unknown result, storing the outcome in LastResult.platformCutStatus.
            bool hasIntersectingPlatform = false;

            int tempPlatformIndex = 0;
            int tempPlatformCount = Mathf.Max(1, intermediateUnionResult.UnionedGroupInfos.Count);
            foreach (var tempUnionedGroup in intermediateUnionResult.UnionedGroupInfos)
            {
                yield return Timing.WaitForOneFrame;

                // Progress moves through the last band per group: with 2 groups, the first check
                // shows 0.69 and the second 0.7.
                ParentFSM.printPanel.SetProgress(Mathf.Lerp(kUnionBandEnd, kPlatformBandEnd, ++tempPlatformIndex / (float)tempPlatformCount));

                // The trigger-overlay and bounds checks run before the native InOutQuery.
                if (HasPlatformTriggerOverlap(tempUnionedGroup.Value))
                {
                    ParentFSM.LastResult.platformCutStatus = PlatformCutState.OverlapRemoved;
                    hasIntersectingPlatform = true; // Very cheap check, so can break here
                    break;
                }

                // The converted platform cut input is cached on the platform handler, so the
                // conversion runs only while that cache is null.
                MCutInput tempPlatformCutInput = EditorPlatformHandler.Instance.CachedCutInput;
                if (tempPlatformCutInput == null)
                {
                    if (!MCutHelper.ConvertAndGetSingleConnectedComponentInput(EditorPlatformHandler.Instance.PlatformCutBaseTrigger.m_MeshFilter.gameObject, out tempPlatformCutInput))
                    {
                        intermediateUnionResult.ErrorMsg = "Failed to convert platform mesh into single connected component inputs...";
                        // On conversion failure the coroutine ends with ErrorMsg set and without
                        // the final progress update.
                        yield break;
                    }

                    EditorPlatformHandler.Instance.CachedCutInput = tempPlatformCutInput;
                }
                InOutQueryResultType tempIntersectResult = MCutController.Instance.InOutQuery(tempUnionedGroup.Value.UnionedResultInput, tempPlatformCutInput, McutVersionType.ImprovedV1);
                switch (tempIntersectResult)
                {
                    case InOutQueryResultType.StandardIntersection:
                    case InOutQueryResultType.SourceInsideCut:
                    case InOutQueryResultType.CutInsideSource:
                        ParentFSM.LastResult.platformCutStatus = PlatformCutState.OverlapRemoved;
                        hasIntersectingPlatform = true;
                        break;
                    // An undetermined result is treated as overlap, but with the error status, so
                    // the loop also stops here.
                    case InOutQueryResultType.Unknown:
                        Debug.LogWarning("PrintCheck - platform cut intersection unknown (large/complex union); skipping platform overlap for this group.");
                        ParentFSM.LastResult.platformCutStatus = PlatformCutState.RemoveOverlapError;
                        hasIntersectingPlatform = true;
                        break;
                    case InOutQueryResultType.NoIntersection:
                    default:
                        // When the unioned mesh shows no intersection, the original child shapes
                        // are queried one by one; status NoOverlap can be overwritten by a later
                        // group's result.
                        if (HasOriginalShapePlatformOverlap(tempUnionedGroup.Value, tempPlatformCutInput))
                        {
                            ParentFSM.LastResult.platformCutStatus = PlatformCutState.OverlapRemoved;
                            hasIntersectingPlatform = true;
                        }
                        else
                        {
                            ParentFSM.LastResult.platformCutStatus = PlatformCutState.NoOverlap;
                        }
                        break;
                }

                // Stops at the first group that overlaps, so groups after it are never checked.
                if (hasIntersectingPlatform)
                    break;
            }

            ParentFSM.printPanel.SetProgress(kPlatformBandEnd);
        }
    }
}

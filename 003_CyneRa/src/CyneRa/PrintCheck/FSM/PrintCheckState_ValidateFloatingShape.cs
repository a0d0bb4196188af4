/*
 * A print-check state that decides which unioned shape groups rest on the platform and flags the
 * rest as floating, all inside Enter before moving on to the thickness check. The platform cut
 * base's world bottom z and the overlay dictionary decide which groups are grounded. If neither
 * test is available or no group qualifies, the largest group becomes the only base. The base group
 * set and one primary base group are written to the FSM's union result for later states. Shapes
 * are split into base and top ID lists, and the FSM then marks floating shapes, hides view and
 * dummy shapes and clears its interim records.
 */
using CyneRa.Legacy;
using CyneRa.Helper;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CyneRa.PrintCheck.FSM
{
    // Dynamic 기준 floating 검출:
    // - 기존 하드코딩 지면 Z 기준 대신 Basic Base Shape의 실제 월드 최하단을 기준으로 사용
    public class PrintCheckState_ValidateFloatingShape : PrintCheckState
    {
        public override void Enter(object dataObj)
        {
            base.Enter(dataObj);

            var tempUnionedGroupInfos = ParentFSM.CurrentPrintCheckUnionResult.UnionedGroupInfos;
            var tempLargestUnionShapeGroupId = ParentFSM.CurrentPrintCheckUnionResult.LargestUnionShapeGroupId;
            float tempConnectionBoundaryZ;
            // When no boundary is found, tempConnectionBoundaryZ stays 0 and only the overlay test
            // can ground a group.
            var tempHasConnectionBoundaryLevel = TryGetBasicBaseConnectionBoundaryZ(out tempConnectionBoundaryZ);
            var tempGroundedGroupIds = GetGroundedGroupIds(tempUnionedGroupInfos, tempHasConnectionBoundaryLevel, tempConnectionBoundaryZ,
                out var tempHasGroundDetection);
            var tempHasGroundedGroup = tempHasGroundDetection && tempGroundedGroupIds.Count > 0;
            // Falling back to the largest union group guarantees at least one base group, even
            // when detection is unavailable or finds nothing.
            var tempBaseGroupIds = tempHasGroundedGroup
                ? tempGroundedGroupIds
                : new HashSet<int> { tempLargestUnionShapeGroupId };

            // Stored before the primary ID; the thickness state reads both to choose the meshes it
            // tests.
            ParentFSM.CurrentPrintCheckUnionResult.BaseUnionShapeGroupIds = tempBaseGroupIds;
            var tempBaseGroupId = GetPrimaryBaseGroupId(tempUnionedGroupInfos, tempBaseGroupIds,
                tempLargestUnionShapeGroupId, tempHasConnectionBoundaryLevel, tempConnectionBoundaryZ);
            ParentFSM.CurrentPrintCheckUnionResult.BaseUnionShapeGroupId = tempBaseGroupId;

            // BasicBase(기준점) 그룹
            var tempBaseIntersectedShapeIds = tempUnionedGroupInfos.Values
                .Where(x => tempBaseGroupIds.Contains(x.GroupId))
                .SelectMany(x => x.ChildIntersectedShapeInfos)
                .Select(x => x.TargetViewShape.dataModelShape.modelBase.shapeID)
                .ToList();

            // BasicBase가 아닌 그룹
            var tempTopGroupInfos = tempUnionedGroupInfos.Values
                .Where(x => !tempBaseGroupIds.Contains(x.GroupId))
                .SelectMany(x => x.ChildIntersectedShapeInfos).ToList();

            var tempTopIntersectedShapeIds = tempTopGroupInfos.Select(x => x.TargetViewShape.dataModelShape.modelBase.shapeID).ToList();

            // Top shapes created from exactly one other shape are reported through that creator
            // instead: their own IDs are removed and the deduplicated creator IDs are appended.
            // Example: shapes 7 and 8, both created by 3, leave top IDs without 7 and 8 and with 3
            // added once.
            var tempOneTimeUsedIntersectedShapeInfos = tempTopGroupInfos
                .Where(x => x.TargetViewShape.dataModelShape.modelBase.createdByShapes != null &&
                            x.TargetViewShape.dataModelShape.modelBase.createdByShapes.Count == 1)
                .ToList();

            List<int> tempSplitTextViewShapeIds = tempOneTimeUsedIntersectedShapeInfos.Select(x => x.TargetViewShape.dataModelShape.modelBase.shapeID).ToList();
            List<int> tempCreatedByShapeIds = tempOneTimeUsedIntersectedShapeInfos.Select(x => x.TargetViewShape.dataModelShape.modelBase.createdByShapes.FirstOrDefault()).ToList();
            tempCreatedByShapeIds = tempCreatedByShapeIds.Distinct().ToList();

            tempTopIntersectedShapeIds.RemoveAll(x => tempSplitTextViewShapeIds.Contains(x));
            tempTopIntersectedShapeIds.AddRange(tempCreatedByShapeIds);

            ParentFSM.MarkFloatingShapes(tempTopIntersectedShapeIds, tempBaseIntersectedShapeIds);

            ParentFSM.SwitchViewShapesAndUnionDummyShapesVisiability(false);

            ParentFSM.CleanUpIntermRecords();
            ParentFSM.ChangeState(new PrintCheckState_ValidateThickness(), dataObj: ParentFSM);
        }

        /// <summary>
        /// Picks one group from the base set. The first key is the largest absolute unioned volume,
        /// the second is the group whose top z is closest to the boundary, and the third is the
        /// lowest group ID. A group with no renderer, or every group when there is no boundary,
        /// sorts last on the second key. Example: two groups of volume 5 with top z 0.2 and 1.0
        /// against boundary 0 pick the 0.2 one. Returns largestGroupId when there is no group info
        /// or no base group.
        /// </summary>
        private int GetPrimaryBaseGroupId(Dictionary<int, UnionedGroupInfo> unionedGroupInfos,
            HashSet<int> baseGroupIds, int largestGroupId, bool hasConnectionBoundaryLevel, float connectionBoundaryZ)
        {
            if (unionedGroupInfos == null || unionedGroupInfos.Count == 0)
            {
                return largestGroupId;
            }

            List<UnionedGroupInfo> tempBaseGroupInfos = unionedGroupInfos.Values
                .Where(x => x != null && baseGroupIds != null && baseGroupIds.Contains(x.GroupId))
                .ToList();

            if (tempBaseGroupInfos.Count == 0)
            {
                return largestGroupId;
            }

            var tempBestBaseGroupInfo = tempBaseGroupInfos
                .OrderByDescending(x => Mathf.Abs(x.UnionedShapeVolume))
                .ThenBy(x =>
                {
                    if (!hasConnectionBoundaryLevel || x.UnionedShapeRenderer == null)
                    {
                        return float.MaxValue;
                    }

                    return Mathf.Abs(connectionBoundaryZ - x.UnionedShapeRenderer.bounds.max.z);
                })
                .ThenBy(x => x.GroupId)
                .FirstOrDefault();

            return tempBestBaseGroupInfo != null ? tempBestBaseGroupInfo.GroupId : largestGroupId;
        }

        /// <summary>
        /// A group is grounded when any child shape ID is a key of OverlayDictionary, a test used
        /// only while the cut base trigger is active and enabled. Otherwise it is grounded when its
        /// unioned bounds' max z reaches the boundary minus a tolerance. hasGroundDetection reports
        /// whether either test could run; if neither can, the result is empty.
        /// </summary>
        private HashSet<int> GetGroundedGroupIds(Dictionary<int, UnionedGroupInfo> unionedGroupInfos,
            bool hasConnectionBoundaryLevel, float connectionBoundaryZ, out bool hasGroundDetection)
        {
            var tempGroundedGroupIds = new HashSet<int>();
            var tempPlatformHandler = EditorPlatformHandler.Instance;
            var tempHasBasicBaseLevelCutTest = tempPlatformHandler != null &&
                                               tempPlatformHandler.PlatformCutBaseTrigger != null &&
                                               tempPlatformHandler.PlatformCutBaseTrigger.isActiveAndEnabled &&
                                               tempPlatformHandler.OverlayDictionary != null;
            hasGroundDetection = hasConnectionBoundaryLevel || tempHasBasicBaseLevelCutTest;

            if (unionedGroupInfos == null || unionedGroupInfos.Count == 0 || !hasGroundDetection)
            {
                return tempGroundedGroupIds;
            }

            foreach (var tempUnionedGroupInfo in unionedGroupInfos.Values)
            {
                if (tempUnionedGroupInfo == null)
                {
                    continue;
                }

                if (tempHasBasicBaseLevelCutTest && tempUnionedGroupInfo.ChildIntersectedShapeInfos != null &&
                    tempUnionedGroupInfo.ChildIntersectedShapeInfos.Any(child =>
                    {
                        if (child == null || child.TargetViewShape == null)
                        {
                            return false;
                        }

                        return tempPlatformHandler.OverlayDictionary.ContainsKey(child.TargetViewShape.dataModelShape.modelBase.shapeID);
                    }))
                {
                    tempGroundedGroupIds.Add(tempUnionedGroupInfo.GroupId);
                    continue;
                }

                if (!hasConnectionBoundaryLevel || tempUnionedGroupInfo.UnionedShapeRenderer == null)
                {
                    continue;
                }

                // The tolerance is at least 0.001 even when ConnectivityOffset is smaller or
                // negative. Example: boundary 0 with tolerance 0.001 grounds a group whose max z
                // is -0.0005 but not one at -0.002.
                var tempConnectionOffset = Mathf.Max(PrintCheckHelper.ConnectivityOffset, 0.001f);
                if (tempUnionedGroupInfo.UnionedShapeRenderer.bounds.max.z >= connectionBoundaryZ - tempConnectionOffset)
                {
                    tempGroundedGroupIds.Add(tempUnionedGroupInfo.GroupId);
                }
            }

            return tempGroundedGroupIds;
        }

        /// <summary>
        /// Finds the lowest world z of the platform cut base. With a shared mesh, all eight corners
        /// of its local bounds are transformed, because rotation or scale can make any corner the
        /// lowest. Without a shared mesh, the renderer's world-space bounds are used. Returns
        /// false, leaving boundaryZ at 0, when there is no trigger, no mesh filter or no source of
        /// bounds.
        /// </summary>
        private bool TryGetBasicBaseConnectionBoundaryZ(out float boundaryZ)
        {
            boundaryZ = 0.0f;
            var tempPlatformHandler = EditorPlatformHandler.Instance;
            if (tempPlatformHandler == null || tempPlatformHandler.PlatformCutBaseTrigger == null)
            {
                return false;
            }

            if (tempPlatformHandler.PlatformCutBaseTrigger.m_MeshFilter == null)
            {
                return false;
            }

            var tempMeshFilter = tempPlatformHandler.PlatformCutBaseTrigger.m_MeshFilter;
            if (tempMeshFilter.sharedMesh != null)
            {
                var tempBounds = tempMeshFilter.sharedMesh.bounds;
                var tempTransform = tempMeshFilter.transform;
                var tempMin = tempBounds.min;
                var tempMax = tempBounds.max;

                float tempWorldMinZ = float.MaxValue;
                tempWorldMinZ = Mathf.Min(tempWorldMinZ, tempTransform.TransformPoint(new Vector3(tempMin.x, tempMin.y, tempMin.z)).z);
                tempWorldMinZ = Mathf.Min(tempWorldMinZ, tempTransform.TransformPoint(new Vector3(tempMin.x, tempMin.y, tempMax.z)).z);
                tempWorldMinZ = Mathf.Min(tempWorldMinZ, tempTransform.TransformPoint(new Vector3(tempMin.x, tempMax.y, tempMin.z)).z);
                tempWorldMinZ = Mathf.Min(tempWorldMinZ, tempTransform.TransformPoint(new Vector3(tempMin.x, tempMax.y, tempMax.z)).z);
                tempWorldMinZ = Mathf.Min(tempWorldMinZ, tempTransform.TransformPoint(new Vector3(tempMax.x, tempMin.y, tempMin.z)).z);
                tempWorldMinZ = Mathf.Min(tempWorldMinZ, tempTransform.TransformPoint(new Vector3(tempMax.x, tempMin.y, tempMax.z)).z);
                tempWorldMinZ = Mathf.Min(tempWorldMinZ, tempTransform.TransformPoint(new Vector3(tempMax.x, tempMax.y, tempMin.z)).z);
                tempWorldMinZ = Mathf.Min(tempWorldMinZ, tempTransform.TransformPoint(new Vector3(tempMax.x, tempMax.y, tempMax.z)).z);

                boundaryZ = tempWorldMinZ;
                return true;
            }

            var tempMeshRenderer = tempPlatformHandler.PlatformCutBaseTrigger.CutMeshRenderer;
            if (tempMeshRenderer != null)
            {
                boundaryZ = tempMeshRenderer.bounds.min.z;
                return true;
            }

            return false;
        }
    }
}

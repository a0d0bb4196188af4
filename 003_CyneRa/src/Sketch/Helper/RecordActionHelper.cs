/*
 * Rebuilds a surface's recorded sketch history by replaying legacy per-spline node actions and
 * rewriting them as graph node-and-edge actions, while every other action passes through
 * unchanged. ConvertObsoleteActions walks the records in order. UpdateSplineContainerInfo keeps a
 * replayed model of each spline in a dictionary that all the converters read: knots by index, a
 * closed flag, and recalculated Bezier tangents. Add actions become graph nodes plus an edge from
 * each knot's predecessor, and Remove actions become the removed nodes plus their predecessor
 * edges. CloseSpline actions become an Add carrying only the closing edge back to knot 0. Edge
 * tangents always come from the replayed model, so when the model is updated relative to each
 * conversion decides which knots and tangents an edge sees.
 */
using System.Collections.Generic;
using System.Linq;
using DataModel;
using JetBrains.Annotations;
using Sketch.Core;
using Sketch.Data;
using Sketch.Tool;
using UnityEngine;
using UnityEngine.Splines;

namespace Sketch.Helper {
    /// <summary>
    /// Holds no state of its own: all replay state lives in the dictionary created for each
    /// ValidateActions call and passed between the helpers.
    /// </summary>
    public static class RecordActionHelper {
        /// <summary>
        /// Validate actions and do convertion for legacy data
        /// </summary>
        public static List<SketchRecordActionGeneric> ValidateActions(SurfaceData surfaceDataToValidate) {
            // Each call starts from an empty spline model, so conversion depends only on the order
            // of records within this one surface; the result is a new list, and the surface's
            // record list is only read.
            return ConvertObsoleteActions(new Dictionary<int, SplineInfoContainer>(), surfaceDataToValidate.SurfaceActionRecords, surfaceDataToValidate.SurfaceRootTransform);
        }

        /// <summary>
        /// Convert obsolete actions
        /// </summary>
        private static List<SketchRecordActionGeneric> ConvertObsoleteActions(Dictionary<int, SplineInfoContainer> tempCurrentSplineContainerInfo, List<SketchRecordActionGeneric> actionDatas, [NotNull] Transform targetSurfaceTransform) {
            var convertCount = 0;
            // The output keeps input order, with each converted action placed where its legacy
            // action stood.
            var newActionDatas = new List<SketchRecordActionGeneric>();
            for (var index = 0; index < actionDatas.Count; index++) {
                var actionToValidate = actionDatas[index];
                // Only legacy SketchRecordNodesAction entries are converted; any other record is
                // added to the result as the same object.
                if (!(actionToValidate is SketchRecordNodesAction tempObsoleteNodesAction)) {
                    newActionDatas.Add(actionToValidate);
                }
                else {
                    // For Add and CloseSpline the model is updated before conversion, so the new
                    // knots, the closed flag and their recalculated tangents exist when edges are
                    // built; a failed update is only logged, and conversion still runs on the
                    // unchanged model.
                    if (tempObsoleteNodesAction.RecordType != SketchRecordType.Remove) {
                        if (!UpdateSplineContainerInfo(tempCurrentSplineContainerInfo, actionToValidate, targetSurfaceTransform)) {
                            Debug.LogError("UpdateSplineContainerInfo Failed: Early out condition encountered");
                        }
                    }
                    // Fresh graph action carrying the legacy id, parent surface and record type,
                    // with empty node and edge maps that the matching case fills.
                    var tempNewGraphNodesAction = CreateConvertedNewActionWithBasicInfo(tempObsoleteNodesAction);
                    switch (actionToValidate.RecordType) {
                        case SketchRecordType.Add: {
                            // Collects the spline indices of the action's nodes;
                            // ConvertSplineStatusInfo uses it to add a closing edge only when
                            // every node came from one spline.
                            var tempRefSplineIndexSet = new HashSet<int>();
                            ConvertNodeInfo(tempCurrentSplineContainerInfo, tempNewGraphNodesAction, tempObsoleteNodesAction, tempRefSplineIndexSet);
                            ConvertSplineStatusInfo(tempCurrentSplineContainerInfo, tempNewGraphNodesAction, tempObsoleteNodesAction, tempRefSplineIndexSet);
                            newActionDatas.Add(tempNewGraphNodesAction);
                            convertCount++;
                            break;
                        }
                        case SketchRecordType.Remove: {
                            ConvertRemoveNodeInfo(tempCurrentSplineContainerInfo, tempNewGraphNodesAction, tempObsoleteNodesAction);
                            newActionDatas.Add(tempNewGraphNodesAction);
                            convertCount++;
                            break;
                        }
                        case SketchRecordType.CloseSpline: {
                            // The CloseSpline record is emitted as an Add with no nodes and a
                            // single edge from the spline's highest-key knot back to knot 0.
                            tempNewGraphNodesAction = CreateConvertedNewActionWithBasicInfo(tempObsoleteNodesAction);
                            tempNewGraphNodesAction.RecordType = SketchRecordType.Add;
                            // Only the spline index of the first node entry is used, and First
                            // needs the legacy action to hold at least one node.
                            var lastNodeContainerInfo = tempObsoleteNodesAction.NodesInfoDict.First();
                            var closeSplineEdgeInfo = CreateCloseSplineEdgeInfo(tempCurrentSplineContainerInfo, lastNodeContainerInfo.Value.SplineIndex);
                            tempNewGraphNodesAction.EdgeInfoDict.TryAdd(closeSplineEdgeInfo.RefEdgeId, closeSplineEdgeInfo);
                            newActionDatas.Add(tempNewGraphNodesAction);
                            convertCount++;
                            break;
                        }
                        // Any other record type is logged, and the action is left out of the
                        // result list entirely.
                        default:
                            Debug.LogError("ConvertObsoleteActions: incorrect record type");
                            break;
                    }
                    // Remove updates the model only after conversion, so the removed knots and
                    // their neighbours are still present when ConvertRemoveNodeInfo looks up the
                    // predecessor and checks bounds against the knot count.
                    if (tempObsoleteNodesAction.RecordType == SketchRecordType.Remove) {
                        if (!UpdateSplineContainerInfo(tempCurrentSplineContainerInfo, actionToValidate, targetSurfaceTransform)) {
                            Debug.LogError("UpdateSplineContainerInfo Failed: Early out condition encountered");
                        }
                    }
                }
            }
            return newActionDatas;
        }

        /// <summary>
        /// Create convert new action
        /// </summary>
        private static SketchRecordGraphNodesAction CreateConvertedNewActionWithBasicInfo(SketchRecordNodesAction tempObsoleteNodesAction) {
            // Copies only identity fields; node positions, edges and spline status are filled in
            // by the converters.
            var tempNewGraphNodesAction = new SketchRecordGraphNodesAction();
            tempNewGraphNodesAction.UniqueActionId = tempObsoleteNodesAction.UniqueActionId;
            tempNewGraphNodesAction.RefParentSurfaceId = tempObsoleteNodesAction.RefParentSurfaceId;
            tempNewGraphNodesAction.RecordType = tempObsoleteNodesAction.RecordType;
            tempNewGraphNodesAction.NodesInfoDict = new Dictionary<string, GraphNodeInfoContainer>();
            tempNewGraphNodesAction.EdgeInfoDict = new Dictionary<string, GraphEdgeInfoContainer>();
            return tempNewGraphNodesAction;
        }

        /// <summary>
        /// Update spline container once, return true if success
        /// </summary>
        private static bool UpdateSplineContainerInfo(Dictionary<int, SplineInfoContainer> currentSplineContainerInfo, SketchRecordActionGeneric actionToRead, Transform targetSurfaceTranform) {
            // Returns false without touching the model for a null model, a non-legacy action, an
            // unsupported record type, or an action with no nodes; otherwise it returns true, even
            // when single nodes logged errors.
            if (currentSplineContainerInfo == null) {
                return false;
            }
            if (!(actionToRead is SketchRecordNodesAction nodesAction)) {
                return false;
            }
            if (actionToRead.RecordType != SketchRecordType.Add && actionToRead.RecordType != SketchRecordType.Remove && actionToRead.RecordType != SketchRecordType.CloseSpline) {
                return false;
            }
            if (nodesAction.NodesInfoDict == null) {
                return false;
            }
            if (nodesAction.NodesInfoDict.Count == 0) {
                return false;
            }
            foreach (var nodeToRecord in nodesAction.NodesInfoDict) {
                var nodeInfoToRecord = nodeToRecord.Value;
                var splineIndex = nodeInfoToRecord.SplineIndex;
                var knotIndex = nodeInfoToRecord.KnotIndex;
                // A spline is created only by an Add; a Remove or CloseSpline on a spline not yet
                // seen is logged and skipped for that node.
                if (!currentSplineContainerInfo.ContainsKey(splineIndex)) {
                    if (nodesAction.RecordType == SketchRecordType.Add) {
                        var newKnotInfoDict = new Dictionary<int, NodeInfoContainer> {
                            { knotIndex, nodeInfoToRecord }
                        };
                        var newSplineInfo = new SplineInfoContainer {
                            SplineIndex = splineIndex,
                            KnotInfoDict = newKnotInfoDict
                        };
                        // The tangent mode is set once, from the knot that creates the spline:
                        // Broken when both of its stored tangents are non-zero, otherwise
                        // AutoSmooth.
                        if (nodeInfoToRecord.TangentInValue.ToVec3() != Vector3.zero && nodeInfoToRecord.TangentOutValue.ToVec3() != Vector3.zero) {
                            newSplineInfo.TangentMode = TangentMode.Broken;
                        }
                        else {
                            newSplineInfo.TangentMode = TangentMode.AutoSmooth;
                        }
                        currentSplineContainerInfo.Add(splineIndex, newSplineInfo);
                    }
                    else {
                        Debug.LogError("UpdateSplineContainerInfo Failed: unable to remove or update non-exist spline info");
                    }
                }
                else {
                    var targetSplineStatus = currentSplineContainerInfo[splineIndex];
                    switch (nodesAction.RecordType) {
                        // record add action
                        case SketchRecordType.Add: {
                            // A knot index already in the spline keeps its earlier info; the
                            // duplicate is logged and ignored.
                            if (!targetSplineStatus.KnotInfoDict.TryAdd(knotIndex, nodeInfoToRecord)) {
                                Debug.LogError("UpdateSplineContainerInfo Failed: Conflict knot info");
                            }
                            break;
                        }
                        case SketchRecordType.Remove:
                            // Removing an index can leave a gap in the keys, e.g. {0,1,3} after
                            // removing 2; the tangent pass below sorts keys rather than assuming
                            // 0..Count-1.
                            targetSplineStatus.KnotInfoDict.Remove(knotIndex);
                            break;
                        case SketchRecordType.CloseSpline:
                            targetSplineStatus.IsClosed = true;
                            break;
                        default:
                            Debug.LogError("UpdateSplineContainerInfo Failed: unsupport record type");
                            break;
                    }
                    // mark as close spline due to guidline spline init
                    if (targetSplineStatus.KnotInfoDict.Count > 2) {
                        targetSplineStatus.IsClosed = true;
                    }
                }
            }
            // calculate tangents
            foreach (var splineToRecord in currentSplineContainerInfo) {
                var currentSpline = splineToRecord.Value;
                currentSpline.RecalculatedKnotInfoDict.Clear();
                // Keys are sorted ascending so neighbour order follows knot index rather than
                // dictionary insertion order.
                var orderedCurrentSplineNodes = new List<int>(currentSpline.KnotInfoDict.Keys).OrderBy(k => k).ToList();
                for (var knotIndexContainerIdx = 0; knotIndexContainerIdx < orderedCurrentSplineNodes.Count; knotIndexContainerIdx++) {
                    var knotIndex = orderedCurrentSplineNodes[knotIndexContainerIdx];
                    var nodeToRecordTangent = currentSpline.KnotInfoDict[knotIndex];
                    // Splines with fewer than three knots get knots with zero tangents, so edges
                    // built from them carry zero tangents.
                    if (orderedCurrentSplineNodes.Count < 3) {
                        var bezierNodeToAdd = new BezierKnot(nodeToRecordTangent.WorldPos.ToVec3(), Vector3.zero, Vector3.zero);
                        currentSpline.RecalculatedKnotInfoDict.Add(knotIndex, bezierNodeToAdd);
                    }
                    else {
                        var prevIndex = 0;
                        var nextIndex = 0;
                        // With three or more knots, neighbours wrap around as in a loop: for keys
                        // {0,1,2,3}, knot 0 uses 3 and 1, knot 3 uses 2 and 0, and knot 1 uses 0
                        // and 2.
                        if (knotIndexContainerIdx == 0) {
                            prevIndex = orderedCurrentSplineNodes[currentSpline.KnotInfoDict.Count - 1];
                            nextIndex = orderedCurrentSplineNodes[knotIndexContainerIdx + 1];
                        }
                        else if (knotIndexContainerIdx == orderedCurrentSplineNodes.Count - 1) {
                            prevIndex = orderedCurrentSplineNodes[knotIndexContainerIdx - 1];
                            nextIndex = orderedCurrentSplineNodes[0];
                        }
                        else {
                            prevIndex = orderedCurrentSplineNodes[knotIndexContainerIdx - 1];
                            nextIndex = orderedCurrentSplineNodes[knotIndexContainerIdx + 1];
                        }
                        var prevNodeInfo = currentSpline.KnotInfoDict[prevIndex];
                        var prevNodeWorldPos = prevNodeInfo.WorldPos.ToVec3();
                        // Positions are converted into the surface transform's local space before
                        // smoothing, so the tangents are computed in that space while the knot
                        // keeps its world position.
                        var prevNodeLocalPos = SketchPlanePoint.GetNodeLocalPosFromSurface(targetSurfaceTranform, prevNodeWorldPos);
                        var nodeToRecordWorldPos = nodeToRecordTangent.WorldPos.ToVec3();
                        var nodeToRecordLocalPos = SketchPlanePoint.GetNodeLocalPosFromSurface(targetSurfaceTranform, nodeToRecordWorldPos);
                        var nextNodeInfo = currentSpline.KnotInfoDict[nextIndex];
                        var nextNodeWorldPos = nextNodeInfo.WorldPos.ToVec3();
                        var nextNodeLocalPos = SketchPlanePoint.GetNodeLocalPosFromSurface(targetSurfaceTranform, nextNodeWorldPos);
                        // Previous, current and next local positions, plus the 0.2 factor, give
                        // the tangentIn/tangentOut pair stored on the recalculated knot.
                        var tangentPair = BezierCurveHelper.GetSmoothedTangents(prevNodeLocalPos, nodeToRecordLocalPos, nextNodeLocalPos, .2f);
                        var bezierNodeToAdd = new BezierKnot(nodeToRecordTangent.WorldPos.ToVec3(), tangentPair.tangentIn, tangentPair.tangentOut);
                        currentSpline.RecalculatedKnotInfoDict.Add(knotIndex, bezierNodeToAdd);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Create graph edge information
        /// </summary>
        private static GraphEdgeInfoContainer CreateConvertedEdgeInfoContainer(NodeInfoContainer startNodeContainer, NodeInfoContainer endNodeContainer, Dictionary<int, BezierKnot> targetSplineKnotData) {
            // A node with a parent is identified by the parent id, otherwise by its own ref id;
            // every graph node built in this class uses the same rule.
            var startNodeId = string.IsNullOrEmpty(startNodeContainer.ParentNodeId) ? startNodeContainer.RefNodeId : startNodeContainer.ParentNodeId;
            var endNodeId = string.IsNullOrEmpty(endNodeContainer.ParentNodeId) ? endNodeContainer.RefNodeId : endNodeContainer.ParentNodeId;
            // The returned hash may order the two ids differently from the arguments, and the
            // branch below follows whichever order it uses; PrimaryEdgeId is the key for every
            // edge map in this class.
            var edgeHash = GraphHashHelper.GenerateGraphEdgeId(startNodeId, endNodeId);
            var newStartTangent = Vector3.zero;
            var newEndTangent = Vector3.zero;
            // When the hash keeps the given order, the edge starts with the start knot's outgoing
            // tangent and ends with the end knot's incoming tangent; when it swaps the ids, the
            // tangents swap too, so each tangent stays with its own node.
            if (edgeHash.StartNodeId == startNodeId) {
                // Tangents are read from the recalculated knots by KnotIndex, so both knots must
                // be in RecalculatedKnotInfoDict when this runs.
                newStartTangent = targetSplineKnotData[startNodeContainer.KnotIndex].TangentOut;
                newEndTangent = targetSplineKnotData[endNodeContainer.KnotIndex].TangentIn;
            }
            else {
                newStartTangent = targetSplineKnotData[endNodeContainer.KnotIndex].TangentIn;
                newEndTangent = targetSplineKnotData[startNodeContainer.KnotIndex].TangentOut;
            }
            var edgeInfoToRecord = new GraphEdgeInfoContainer {
                RefEdgeId = edgeHash.PrimaryEdgeId,
                StartNodeId = edgeHash.StartNodeId,
                EndNodeId = edgeHash.EndNodeId,
                StartTangent = newStartTangent.ToSerializeVec3(),
                EndTangent = newEndTangent.ToSerializeVec3()
            };
            return edgeInfoToRecord;
        }

        /// <summary>
        /// Convert graph node info to edge info
        /// </summary>
        private static void ConvertNodeInfo(Dictionary<int, SplineInfoContainer> legacyNodeSplineInfo, SketchRecordGraphNodesAction tempNewGraphNodesAction, SketchRecordNodesAction tempObsoleteNodesAction, HashSet<int> tempRefSplineIndexSet) {
            // A null or empty node map yields no nodes and no edges.
            if (tempObsoleteNodesAction.NodesInfoDict == null) {
                return;
            }
            if (tempObsoleteNodesAction.NodesInfoDict.Count == 0) {
                return;
            }
            var nodesOfTheSameSpline = new List<string>(tempObsoleteNodesAction.NodesInfoDict.Keys);
            // A single-node Add builds its edges in one of two ways, depending on whether the
            // legacy node carried tangents.
            if (nodesOfTheSameSpline.Count == 1) {
                var firstKey = nodesOfTheSameSpline[0];
                var nodeContainer = tempObsoleteNodesAction.NodesInfoDict[firstKey];
                var refNodeId = string.IsNullOrEmpty(nodeContainer.ParentNodeId) ? nodeContainer.RefNodeId : nodeContainer.ParentNodeId;
                var tempCreateGraphNode = new GraphNodeInfoContainer {
                    RefNodeId = refNodeId,
                    WorldPos = nodeContainer.WorldPos
                };
                tempNewGraphNodesAction.NodesInfoDict.TryAdd(tempCreateGraphNode.RefNodeId, tempCreateGraphNode);
                tempRefSplineIndexSet.Add(nodeContainer.SplineIndex);
                // With both stored tangents zero, only the edge from the predecessor knot to this
                // knot is built.
                if (nodeContainer.TangentInValue.ToVec3() == Vector3.zero && nodeContainer.TangentOutValue.ToVec3() == Vector3.zero) {
                    CreateEdgeInfoAndUpdateAction(legacyNodeSplineInfo, nodeContainer, tempNewGraphNodesAction);
                }
                else {
                    // With stored tangents, edges are rebuilt for every knot whose index is at
                    // most this node's index, using current recalculated tangents; adding knot 3
                    // yields edges 0-1, 1-2 and 2-3, and knot 0 is skipped by
                    // CreateEdgeInfoAndUpdateAction.
                    if (!legacyNodeSplineInfo.ContainsKey(nodeContainer.SplineIndex)) {
                        Debug.LogError("CreateEdgeInfoAndUpdateAction: spline not found");
                        return;
                    }
                    var targetSpline = legacyNodeSplineInfo[nodeContainer.SplineIndex];
                    var orderedKnots = new List<int>(targetSpline.KnotInfoDict.Keys);
                    orderedKnots = orderedKnots.OrderByDescending(x => x).ToList();
                    for (var knotIndex = 0; knotIndex < orderedKnots.Count; knotIndex++) {
                        var currentNodeIndex = orderedKnots[knotIndex];
                        if (currentNodeIndex <= nodeContainer.KnotIndex) {
                            var currentNodeInfo = targetSpline.KnotInfoDict[currentNodeIndex];
                            CreateEdgeInfoAndUpdateAction(legacyNodeSplineInfo, currentNodeInfo, tempNewGraphNodesAction);
                        }
                    }
                }
            }
            else {
                // In a multi-node Add, each node gets its graph node and the edge from its own
                // predecessor; a repeated node id keeps its first entry, because TryAdd does not
                // overwrite.
                foreach (var nodeKey in nodesOfTheSameSpline) {
                    var nodeContainer = tempObsoleteNodesAction.NodesInfoDict[nodeKey];
                    var refNodeId = string.IsNullOrEmpty(nodeContainer.ParentNodeId) ? nodeContainer.RefNodeId : nodeContainer.ParentNodeId;
                    var tempCreateGraphNode = new GraphNodeInfoContainer {
                        RefNodeId = refNodeId,
                        WorldPos = nodeContainer.WorldPos
                    };
                    tempNewGraphNodesAction.NodesInfoDict.TryAdd(tempCreateGraphNode.RefNodeId, tempCreateGraphNode);
                    tempRefSplineIndexSet.Add(nodeContainer.SplineIndex);
                    CreateEdgeInfoAndUpdateAction(legacyNodeSplineInfo, nodeContainer, tempNewGraphNodesAction);
                }
            }
        }

        /// <summary>
        /// Convert node in spline and update edge info
        /// </summary>
        private static void CreateEdgeInfoAndUpdateAction(Dictionary<int, SplineInfoContainer> legacyNodeSplineInfo, NodeInfoContainer tempObsoleteNode, SketchRecordGraphNodesAction tempNewGraphNodesAction) {
            // Negative spline indices and knot 0 produce no edge: knot 0 has no predecessor on the
            // open chain, and the wrap-around edge to it is added only by the close-spline paths.
            if (tempObsoleteNode.SplineIndex < 0) {
                return;
            }
            if (tempObsoleteNode.KnotIndex <= 0) {
                return;
            }
            if (!legacyNodeSplineInfo.ContainsKey(tempObsoleteNode.SplineIndex)) {
                Debug.LogError("CreateEdgeInfoAndUpdateAction: spline not found");
                return;
            }
            var targetSpline = legacyNodeSplineInfo[tempObsoleteNode.SplineIndex];
            var splineNodeCount = targetSpline.KnotInfoDict.Count;
            // The bounds check compares the knot index with the spline's knot count, so keys 0..3
            // accept indices 1 to 3 here, and the predecessor is looked up by key KnotIndex - 1.
            if (tempObsoleteNode.KnotIndex >= splineNodeCount) {
                Debug.LogError("CreateEdgeInfoAndUpdateAction: knot not found");
                return;
            }
            var lastKnot = tempObsoleteNode.KnotIndex - 1;
            if (lastKnot < 0 || lastKnot >= splineNodeCount) {
                Debug.LogError("CreateEdgeInfoAndUpdateAction: last neighbor not found");
                return;
            }
            // The edge runs from the predecessor knot to this knot; an edge with the same id
            // already on the action is overwritten, so the latest tangents win.
            var edgeInfo = CreateConvertedEdgeInfoContainer(targetSpline.KnotInfoDict[lastKnot], tempObsoleteNode, targetSpline.RecalculatedKnotInfoDict);
            if (tempNewGraphNodesAction.EdgeInfoDict.ContainsKey(edgeInfo.RefEdgeId)) {
                tempNewGraphNodesAction.EdgeInfoDict[edgeInfo.RefEdgeId] = edgeInfo;
            }
            else {
                tempNewGraphNodesAction.EdgeInfoDict.TryAdd(edgeInfo.RefEdgeId, edgeInfo);
            }
        }

        /// <summary>
        /// Convert remove node info
        /// </summary>
        private static void ConvertRemoveNodeInfo(Dictionary<int, SplineInfoContainer> legacyNodeSplineInfo, SketchRecordGraphNodesAction tempNewGraphNodesAction, SketchRecordNodesAction tempObsoleteNodesAction) {
            // A null or empty node map leaves the Remove action with no nodes and no edges.
            if (tempObsoleteNodesAction.NodesInfoDict == null) {
                return;
            }
            if (tempObsoleteNodesAction.NodesInfoDict.Count == 0) {
                return;
            }
            var nodesKey = new List<string>(tempObsoleteNodesAction.NodesInfoDict.Keys);
            foreach (var currentKey in nodesKey) {
                var nodeContainer = tempObsoleteNodesAction.NodesInfoDict[currentKey];
                // Every removed node is listed as a graph node even when its edge cannot be built;
                // nodes with a negative spline or knot index get no edge.
                var refNodeId = string.IsNullOrEmpty(nodeContainer.ParentNodeId) ? nodeContainer.RefNodeId : nodeContainer.ParentNodeId;
                var tempCreateGraphNode = new GraphNodeInfoContainer {
                    RefNodeId = refNodeId,
                    WorldPos = nodeContainer.WorldPos
                };
                tempNewGraphNodesAction.NodesInfoDict.TryAdd(tempCreateGraphNode.RefNodeId, tempCreateGraphNode);
                if (nodeContainer.SplineIndex >= 0 && nodeContainer.KnotIndex >= 0) {
                    if (!legacyNodeSplineInfo.ContainsKey(nodeContainer.SplineIndex)) {
                        Debug.LogError("ConvertObsoleteActions: spline not found");
                        continue;
                    }
                    var targetSpline = legacyNodeSplineInfo[nodeContainer.SplineIndex];
                    var splineNodeCount = targetSpline.KnotInfoDict.Count;
                    if (nodeContainer.KnotIndex >= splineNodeCount) {
                        Debug.LogError("ConvertObsoleteActions: knot out of bound");
                        continue;
                    }
                    // Unlike Add, a removed knot 0 takes key Count - 1 as its predecessor: in a
                    // spline with five knots, removing knot 0 records the edge 4 to 0, and
                    // removing knot 2 records the edge 1 to 2.
                    var lastKnot = 0;
                    if (nodeContainer.KnotIndex == 0) {
                        lastKnot = splineNodeCount - 1;
                    }
                    else {
                        lastKnot = nodeContainer.KnotIndex - 1;
                    }

                    if (lastKnot < 0 || lastKnot >= splineNodeCount) {
                        Debug.LogError("ConvertObsoleteActions: last neighbor not found");
                        continue;
                    }
                    // Only the predecessor edge is recorded for a removed knot; the edge to its
                    // successor is not added here.
                    var edgeInfo = CreateConvertedEdgeInfoContainer(targetSpline.KnotInfoDict[lastKnot], nodeContainer, targetSpline.RecalculatedKnotInfoDict);
                    if (tempNewGraphNodesAction.EdgeInfoDict.ContainsKey(edgeInfo.RefEdgeId)) {
                        tempNewGraphNodesAction.EdgeInfoDict[edgeInfo.RefEdgeId] = edgeInfo;
                    }
                    else {
                        tempNewGraphNodesAction.EdgeInfoDict.TryAdd(edgeInfo.RefEdgeId, edgeInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Convert spline close/not close status info
        /// </summary>
        private static void ConvertSplineStatusInfo(Dictionary<int, SplineInfoContainer> legacyNodeSplineInfo, SketchRecordGraphNodesAction tempNewGraphNodesAction, SketchRecordNodesAction tempObsoleteNodesAction, HashSet<int> tempRefSplineIndexSet) {
            // With a spline status map, each spline whose status is false gets the edge from key
            // Count - 1 back to key 0, provided the model holds it with at least three knots;
            // other entries are skipped or logged.
            if (tempObsoleteNodesAction.SplineStatus != null && tempObsoleteNodesAction.SplineStatus.Count > 0) {
                var splineToCheck = new List<int>(tempObsoleteNodesAction.SplineStatus.Keys);
                foreach (var splineIndex in splineToCheck) {
                    if (tempObsoleteNodesAction.SplineStatus[splineIndex] == false) {
                        if (!legacyNodeSplineInfo.ContainsKey(splineIndex)) {
                            Debug.LogError("ConvertObsoleteActions: spline key not found");
                            continue;
                        }
                        var targetSplineStatus = legacyNodeSplineInfo[splineIndex];
                        if (targetSplineStatus.KnotInfoDict == null) {
                            Debug.LogError("ConvertObsoleteActions: knot data not found");
                        }
                        else if (targetSplineStatus.KnotInfoDict.Count < 3) {
                            Debug.LogError("ConvertObsoleteActions: not a closed spline");
                        }
                        else {
                            // Here the last knot is taken as key Count - 1, so keys 0..4 give the
                            // closing edge 4 to 0.
                            var edgeInfo = CreateConvertedEdgeInfoContainer(targetSplineStatus.KnotInfoDict[targetSplineStatus.KnotInfoDict.Count - 1], targetSplineStatus.KnotInfoDict[0], targetSplineStatus.RecalculatedKnotInfoDict);
                            if (tempNewGraphNodesAction.EdgeInfoDict.ContainsKey(edgeInfo.RefEdgeId)) {
                                tempNewGraphNodesAction.EdgeInfoDict[edgeInfo.RefEdgeId] = edgeInfo;
                            }
                            else {
                                tempNewGraphNodesAction.EdgeInfoDict.TryAdd(edgeInfo.RefEdgeId, edgeInfo);
                            }
                        }
                    }
                }
            }
            else if(tempObsoleteNodesAction.NodesInfoDict != null && tempObsoleteNodesAction.NodesInfoDict.Count >= 3 && tempRefSplineIndexSet.Count == 1){
                var targetSplineIndex = tempRefSplineIndexSet.First();
                var edgeInfo = CreateCloseSplineEdgeInfo(legacyNodeSplineInfo, targetSplineIndex);
                // TryAdd keeps any existing edge with the same id, unlike the replacing branches
                // above.
                tempNewGraphNodesAction.EdgeInfoDict.TryAdd(edgeInfo.RefEdgeId, edgeInfo);
            }
        }

        /// <summary>
        /// Create close spline edge info
        /// </summary>
        private static GraphEdgeInfoContainer CreateCloseSplineEdgeInfo(Dictionary<int, SplineInfoContainer> legacyNodeSplineInfo, int tempTargetSplineIndex) {
            // The spline must already be in the model and must hold key 0, since both are read
            // through the dictionary indexer.
            var targetSplineStatus = legacyNodeSplineInfo[tempTargetSplineIndex];
            var fitgroundFirstKnot = targetSplineStatus.KnotInfoDict[0];
            // The last knot is the one with the largest key rather than key Count - 1, so keys
            // {0,1,2,5} give the closing edge 5 to 0.
            var lastNodeKey = targetSplineStatus.KnotInfoDict.Aggregate((l, r) => l.Key > r.Key ? l : r).Key;
            var edgeInfo = CreateConvertedEdgeInfoContainer(targetSplineStatus.KnotInfoDict[lastNodeKey], fitgroundFirstKnot, targetSplineStatus.RecalculatedKnotInfoDict);
            return edgeInfo;
        }
    }
}

/*
 * Holds the points of one sketch plane, keyed by UniqueID, along with the distance and angle
 * constraints between them. A new distance constraint is applied by moving the target point and,
 * through TryMovePoint, every point chained to it by existing distance constraints. Each point
 * carries its own neighbor set and LocalConstraints map, and a distance constraint is written on
 * both of its points under mirrored keys, so removal has to clean up both sides. The class also
 * stores intersection results and an incremental-update cache for IntersectService: edge and node
 * changes are recorded as dirty, removed or moved keys, read during an update cycle, stored with
 * CacheIntersectionState and reset with ClearDirtyState. Removing a node forces a full rebuild
 * instead of being tracked edge by edge.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Sketch.Helper;

namespace Sketch.Core
{
    /**
    * Class for the PlaneConstraintGraph within the ConstraintService
    * 
    * Contains all of the points and constraints:
    *   -> [1]. On it's own plane, each constraint is local to that plane.
    *   -> [2]. Forms lines, and faces using these points
    *   -> [3]. Later perhaps when the Points are placed in 3D space and I need to
    *           define interactions between planes (useful)
    */
    public class PlaneConstraintGraph
    {
        /// <summary>
        /// Keyed by each point's UniqueID, and TryAddNode refuses a second point with the same ID.
        /// There is no separate edge list: edges are the points' ConnectedNeighbors entries, and
        /// constraints live in each point's LocalConstraints.
        /// </summary>
        public Dictionary<string,SketchPlanePoint> NodePoints { get; private set; }

        // -- Intersection result (non-null when IntersectService is handling rendering)
        // Case (ii): intersected midpoint, keyed by "nodeA_nodeB_segIndex_mid"
        public Dictionary<string, SketchPlanePoint>      IntersectionGraph      { get; private set; }
        // Case (iii): split maps, keyed by original edge key
        public Dictionary<string, Dictionary<string, SketchPlanePoint>> IntersectionSplitMaps { get; private set; }
        // Prev state for stale detection across drags
        public HashSet<string> PreviousSplitMapKeys { get; private set; }

        // -- Cached intersection state (persists between frames for incremental updates)
        public Dictionary<string, VirtualLineSegment>        IntersectionEdgeSegments { get; private set; } = new Dictionary<string, VirtualLineSegment>();
        /// <summary>
        /// Edge keys here are "start_end" joined with an underscore, unlike constraint keys, which
        /// use hyphens; MarkEdgeDirty adds only the direction it is given.
        /// </summary>
        public HashSet<string>                               DirtyEdgeKeys            { get; private set; } = new HashSet<string>();
        /// <summary>
        /// Each removed edge is stored in both orderings, so a lookup by either "a_b" or "b_a"
        /// matches.
        /// </summary>
        public HashSet<string>                               RemovedEdgeKeys          { get; private set; } = new HashSet<string>();
        /// <summary>
        /// Holds node IDs rather than edge keys; GetMovedEdgeKeys expands them into edge keys
        /// through the points' current neighbors.
        /// </summary>
        public HashSet<string>                               MovedNodeIds             { get; private set; } = new HashSet<string>();
        /// <summary>
        /// Null until the first CacheIntersectionState call, which replaces it as a whole rather
        /// than merging into it.
        /// </summary>
        public List<VirtualLineSegment> CachedLineSegments   { get; private set; }
        public Dictionary<int, List<int>> CachedSpatialGrid   { get; private set; }
        /// <summary>
        /// Written together with CachedSpatialGrid in CacheIntersectionState, so the cell size,
        /// origin and width always describe the grid from the same call.
        /// </summary>
        public float CachedCellSize                          { get; private set; }
        public float CachedMinX                              { get; private set; }
        public float CachedMinY                              { get; private set; }
        public int   CachedGridW                             { get; private set; }
        /// <summary>
        /// Starts true so the first update cycle rebuilds everything. InvalidateCache sets it again
        /// and only ClearDirtyState clears it, and a forced rebuild is not reported by
        /// HasPendingChanges.
        /// </summary>
        public bool ForceFullRebuild                         { get; private set; } = true;

        public PlaneConstraintGraph()
        {
            // The intersection dictionaries and PreviousSplitMapKeys stay null until
            // UpdateIntersectionGraph runs, while the edge-segment cache and the three change sets
            // start out empty.
            NodePoints = new Dictionary<string, SketchPlanePoint>();
        }

        // Called by IntersectService.UpdateSketchPoints
        public void UpdateIntersectionGraph(
            Dictionary<string, SketchPlanePoint> newIntersectionGraph,
            Dictionary<string, Dictionary<string, SketchPlanePoint>> splitMaps)
        {
            // Snapshot the split-map keys before they are replaced, so the keys from the previous
            // call stay available to compare with the new maps; on the first call the snapshot is
            // empty.
            if (IntersectionSplitMaps != null)
                PreviousSplitMapKeys = new HashSet<string>(IntersectionSplitMaps.Keys);
            else
                PreviousSplitMapKeys = new HashSet<string>();

            IntersectionGraph     = newIntersectionGraph;
            IntersectionSplitMaps = splitMaps;
            // When either new result is null the cached edge segments are dropped as well, so
            // segments from an older pass are not kept next to a cleared graph.
            if (newIntersectionGraph == null || splitMaps == null)
                IntersectionEdgeSegments = new Dictionary<string, VirtualLineSegment>();
        }

        public void UpdateIntersectionEdgeSegments(Dictionary<string, VirtualLineSegment> edgeSegments)
        {
            // A null argument becomes an empty map, so IntersectionEdgeSegments, which both update
            // methods only ever assign non-null maps, is never null.
            if (edgeSegments == null)
            {
                IntersectionEdgeSegments = new Dictionary<string, VirtualLineSegment>();
                return;
            }
            // The caller's dictionary is stored by reference, so later changes the caller makes to
            // it show up here.
            IntersectionEdgeSegments = edgeSegments;
        }

        // -- Cache helpers
        public void MarkEdgeDirty(string startNodeId, string endNodeId)
        {
            // Only this one direction is recorded, unlike MarkEdgeRemoved and GetMovedEdgeKeys,
            // which add both; MarkEdgeDirty("a","b") adds "a_b" but not "b_a".
            DirtyEdgeKeys.Add(startNodeId + "_" + endNodeId);
        }

        public void MarkEdgeRemoved(string startNodeId, string endNodeId)
        {
            // For example, ("a","b") adds both "a_b" and "b_a", so the removal is found whichever
            // way round the edge is later keyed.
            RemovedEdgeKeys.Add(startNodeId + "_" + endNodeId);
            RemovedEdgeKeys.Add(endNodeId + "_" + startNodeId);
        }

        public void InvalidateCache()
        {
            // Only sets the flag; the dirty, removed and moved sets and the cached grid are left
            // as they are.
            ForceFullRebuild = true;
        }

        public void ClearDirtyState()
        {
            // Clears all three change sets and the rebuild flag together, so this belongs after an
            // update has used them; HasPendingChanges then stays false until new marks arrive.
            DirtyEdgeKeys.Clear();
            RemovedEdgeKeys.Clear();
            MovedNodeIds.Clear();
            ForceFullRebuild = false;
        }

        public bool HasPendingChanges()
        {
            return DirtyEdgeKeys.Count > 0
                || RemovedEdgeKeys.Count > 0
                || MovedNodeIds.Count > 0;
        }

        /// <summary>Used by IntersectService to mark a set of nodes as moved so incremental sweep can expand them into affected edges.</summary>
        public void MarkNodesMoved(IEnumerable<string> nodeIds)
        {
            // Repeated IDs collapse in the set, and IDs are not checked against NodePoints here;
            // GetMovedEdgeKeys skips unknown ones later.
            foreach (string id in nodeIds)
                MovedNodeIds.Add(id);
        }

        /// <summary>
        /// Translates MovedNodeIds into the canonical edge keys those nodes touch,
        /// using current NodePoints.ConnectedNeighbors. Only valid when called
        /// while the mesh is still producing edges that reference the moved nodes
        /// (i.e. BEFORE IntersectService.UpdateSketchPoints runs).
        /// </summary>
        public HashSet<string> GetMovedEdgeKeys()
        {
            var result = new HashSet<string>();
            foreach (string id in MovedNodeIds)
            {
                // A moved node that has since been removed from NodePoints contributes no keys.
                if (!NodePoints.ContainsKey(id)) continue;
                foreach (string nb in NodePoints[id].ConnectedNeighbors)
                {
                    // Both orderings are added for each neighbor; node "a" with neighbors "b" and
                    // "c" yields "a_b", "b_a", "a_c" and "c_a".
                    result.Add(id + "_" + nb);
                    result.Add(nb + "_" + id);
                }
            }
            return result;
        }

        /// <summary>Called by IntersectService.UpdateSketchPoints at end of each cycle.</summary>
        public void CacheIntersectionState(
            List<VirtualLineSegment> lineSegments,
            Dictionary<int, List<int>> spatialGrid,
            float cellSize, float minX, float minY, int gridW)
        {
            // The list and grid are kept by reference and all six values are overwritten in one
            // call.
            CachedLineSegments = lineSegments;
            CachedSpatialGrid  = spatialGrid;
            CachedCellSize     = cellSize;
            CachedMinX         = minX;
            CachedMinY         = minY;
            CachedGridW        = gridW;
        }

        // Node Methods
        public bool TryAddNode(SketchPlanePoint nodeToAdd)
        {
            // An ID that is already present returns false and leaves the existing point in place
            // rather than replacing it.
            if (this.NodePoints.ContainsKey(nodeToAdd.UniqueID))
                return false;
            this.NodePoints.Add(nodeToAdd.UniqueID, nodeToAdd);
            return true;
        }

        public bool TryRemoveNodeAndUpdateNeighbors(string nodeIdToRemove)
        {
            if (!this.NodePoints.ContainsKey(nodeIdToRemove))
                return false;
            // Node removal is not tracked as dirty edges; instead ForceFullRebuild is set so the
            // next cycle rebuilds from scratch.
            InvalidateCache();

            SketchPlanePoint nodePointToRemove = this.NodePoints[nodeIdToRemove];
            // Iterate over a copy, because the loop also removes neighbors from this point's own
            // ConnectedNeighbors and would otherwise change the collection it is enumerating.
            HashSet<string> connectedNeighbors = new HashSet<string>(nodePointToRemove.ConnectedNeighbors);
            foreach (string connectedNodeId in connectedNeighbors)
            {
                // Neighbor IDs with no matching node are skipped, so a stale neighbor entry does
                // not stop the removal.
                if (!this.NodePoints.ContainsKey(connectedNodeId))
                    continue;

                SketchPlanePoint connectedNode = this.NodePoints[connectedNodeId];
                connectedNode.RemoveNeighbor(nodePointToRemove.UniqueID);
                nodePointToRemove.RemoveNeighbor(connectedNode.UniqueID); 
            }

            // Copy the keys first, since TryRemoveConstraint deletes from this same
            // LocalConstraints and also clears the mirrored entries on other points. The node must
            // still be in NodePoints at this point, because TryRemoveConstraint returns false for
            // an unknown source ID.
            foreach (string constraintKey in new List<string>(nodePointToRemove.LocalConstraints.Keys))
                TryRemoveConstraint(nodeIdToRemove, constraintKey);
            this.NodePoints.Remove(nodeIdToRemove);
            return true;
        }

        public bool TryRemoveEdge(string startNodeId, string endNodeId)
        {
            if (!this.NodePoints.ContainsKey(startNodeId))
                return false;
            if (!this.NodePoints.ContainsKey(endNodeId))
                return false;

            // Marks the edge for the incremental path instead of forcing a full rebuild, and does
            // so even when the two points were not neighbors.
            MarkEdgeRemoved(startNodeId, endNodeId);

            var startPoint = this.NodePoints[startNodeId];
            var endPoint = this.NodePoints[endNodeId];

            // Update Neighbors List
            startPoint.RemoveNeighbor(endNodeId);
            // Only the adjacency in both directions is dropped; distance constraints between the
            // two points stay on both of them.
            endPoint.RemoveNeighbor(startNodeId);

            return true;
        }
      
        // Constraint Methods

        public bool TryAddConstraint(string sourcePointId, string targetPointId, PointConstraintType constraintType,
            float constraintValue)
        {
            // A point cannot be constrained to itself, and both points must exist.
            if (sourcePointId == targetPointId)
                return false;
            if (!NodePoints.ContainsKey(sourcePointId))
                return false;
            if (!NodePoints.ContainsKey(targetPointId))
                return false;

            (string key1, string key2) = GetConstraintKeys(sourcePointId, targetPointId, constraintType);
            SketchPlanePoint sourcePoint = NodePoints[sourcePointId];
            SketchPlanePoint targetPoint = NodePoints[targetPointId];

            // key1 ("source-target-type") is checked on the source and key2 ("target-source-type")
            // on the target, so a pair holds at most one constraint of each type, whichever point
            // was the source when it was added.
            if (sourcePoint.LocalConstraints.ContainsKey(key1))
                return false;
            if (targetPoint.LocalConstraints.ContainsKey(key2))
                return false;
            // Angle and any other non-distance type are always refused here, so only the three
            // distance cases of the switch below are reached.
            if (IsOverConstraint(sourcePoint, targetPoint, constraintType))
                return false; // Prevents over constraints both locally and remote

            // Try to move the targetPoint to satisfy the constraint
            UnityEngine.Vector2 totalMoveDir = UnityEngine.Vector2.zero;
            // Always starts empty, so the move walk treats the target as its starting point.
            HashSet<string> parentsToAppend = new HashSet<string>();
            // Each case computes how far the target must move for its offset from the source to
            // equal constraintValue, keeping the side it is already on. It then moves the target
            // with loops disallowed and the source as a prefix node, so a move that would drag the
            // source fails and nothing is added.
            switch (constraintType)
            {
                case PointConstraintType.Dist_X:
                    float currentX = targetPoint.X - sourcePoint.X;
                    // A zero offset gives no side to keep, so the constraint is refused; for
                    // example, equal X values give no sign for the new distance.
                    if (currentX == 0f)
                        return false;
                    // Worked example: source X 1, target X 4, value 5 gives currentX 3, newX 6 and
                    // a move of +2; a target at X -2 gives currentX -3, newX -4 and a move of -2.
                    // An exact match skips the move.
                    if (Mathf.Abs(currentX) != constraintValue)
                    {
                        float newX = sourcePoint.X + (currentX > 0f ? constraintValue : -constraintValue);
                        totalMoveDir.x = newX - targetPoint.X;
                        HashSet<string> prefixNodes = new HashSet<string>() { sourcePointId };
                        // Any result other than Success, including FoundLoop, rejects the
                        // constraint.
                        if (this.TryMovePoint(targetPointId, parentsToAppend, totalMoveDir, false, prefixNodes) != SketchNodeMoveStatusType.Success)
                            return false;
                    }
                    break;
                case PointConstraintType.Dist_Y:
                    float currentY = targetPoint.Y - sourcePoint.Y;
                    if (currentY == 0f)
                        return false;
                    if (Mathf.Abs(currentY) != constraintValue)
                    {
                        // This is the X case on the Y axis: source Y 0, target Y 2 and value 3
                        // move the target by +1 to Y 3.
                        float newY = sourcePoint.Y + (currentY > 0f ? constraintValue : -constraintValue);
                        totalMoveDir.y = newY - targetPoint.Y;
                        HashSet<string> prefixNodes = new HashSet<string>() { sourcePointId };
                        if (this.TryMovePoint(targetPointId, parentsToAppend, totalMoveDir, false, prefixNodes) != SketchNodeMoveStatusType.Success)
                            return false;
                    }
                    break;
                case PointConstraintType.Dist_XY:
                    // Coincident points have no direction to scale along, so they are refused.
                    float currentDist = Vector2.Distance(targetPoint.ToVec2, sourcePoint.ToVec2);
                    if (currentDist == 0f)
                        return false;
                    if (Mathf.Abs(currentDist) != constraintValue)
                    {
                        Vector2 normal = targetPoint.ToVec2 - sourcePoint.ToVec2;
                        float lenSqr = normal.x * normal.x + normal.y * normal.y;
                        // Scales the source-to-target vector to length constraintValue; source
                        // (0,0), target (3,4), current distance 5 and value 10 give a new position
                        // of (6,8) and a move of (3,4).
                        Vector2 newTargetPosition = sourcePoint.ToVec2 + (constraintValue / Mathf.Sqrt(lenSqr)) * normal;
                        totalMoveDir = newTargetPosition - targetPoint.ToVec2;
                        HashSet<string> prefixNodes = new HashSet<string>() { sourcePointId };
                        if (this.TryMovePoint(targetPointId, parentsToAppend, totalMoveDir, false, prefixNodes) != SketchNodeMoveStatusType.Success)
                            return false;
                    }
                    break;
                default:
                    Debug.LogError("PlaneConstraintGraph - TODO: Move...");
                    break;
            }


            // Add Constraint
            Vector2 localSource_To_Target = new Vector2(targetPoint.X - sourcePoint.X, targetPoint.Y - sourcePoint.Y);
            // The two stored offsets are opposite vectors, each seen from the point that holds the
            // constraint.
            Vector2 localTarget_To_Source = -localSource_To_Target;

            // Each point receives its own constraint object with the two IDs in its own order, so
            // TryMovePoint can follow the link from either end and TryRemoveConstraint can locate
            // the mirror entry.
            PointConstraint sourceConstraintInfo = new PointConstraint(constraintType, sourcePoint.UniqueID, targetPoint.UniqueID, constraintValue, (Vector2)localSource_To_Target);
            PointConstraint targetConstraintInfo = new PointConstraint(constraintType, targetPoint.UniqueID, sourcePoint.UniqueID, constraintValue, (Vector2)localTarget_To_Source);
            sourcePoint.LocalConstraints.Add(key1, sourceConstraintInfo);
            targetPoint.LocalConstraints.Add(key2, targetConstraintInfo);
            return true;
        }

        public bool TryAddConstraint(string sourcePointId, string refLeftPointId, string refRightPointId,
            float constraintValue)
        {
            // For an angle constraint, the source must differ from both reference points, all
            // three points must exist, and both references must already be neighbors of the
            // source.
            if (sourcePointId == refLeftPointId)
                return false;
            if (sourcePointId == refRightPointId)
                return false;

            if (!NodePoints.ContainsKey(sourcePointId))
                return false;
            if (!NodePoints.ContainsKey(refLeftPointId))
                return false;
            if (!NodePoints.ContainsKey(refRightPointId))
                return false;

            SketchPlanePoint sourcePoint = NodePoints[sourcePointId];
            SketchPlanePoint refLeftPoint = NodePoints[refLeftPointId];
            SketchPlanePoint refRightPoint = NodePoints[refRightPointId];

            if (!sourcePoint.ConnectedNeighbors.Contains(refLeftPointId))
                return false;
            if (!sourcePoint.ConnectedNeighbors.Contains(refRightPointId))
                return false;

            // The key is "source-left-right", so the same three points with left and right swapped
            // produce a different key.
            string key1 = GetConstraintKey(sourcePointId, refLeftPointId, refRightPointId);
            // Duplicates are checked only on the source point.
            if (sourcePoint.LocalConstraints.ContainsKey(key1))
                return false;

            // One shared AngleConstraint instance is stored under the same key on all three
            // points, so removing it from any of them must also clear the other two;
            // TryRemoveConstraint does this both by key and by reference.
            AngleConstraint angleConstraint = new AngleConstraint(PointConstraintType.Angle, NodePoints[refLeftPointId].UniqueID, NodePoints[refRightPointId].UniqueID, sourcePoint.UniqueID, constraintValue);
            sourcePoint.LocalConstraints.Add(key1, angleConstraint);
            refLeftPoint.LocalConstraints.Add(key1, angleConstraint);
            refRightPoint.LocalConstraints.Add(key1, angleConstraint);
            return true;
        }

        public bool TryRemoveConstraint(string sourcePointId, string constraintUniqueId)
        {
            if (!NodePoints.ContainsKey(sourcePointId))
                return false;
            SketchPlanePoint sourcePoint = NodePoints[sourcePointId];
            if (!sourcePoint.LocalConstraints.ContainsKey(constraintUniqueId))
                return false;

            // The removed entry decides which other points get cleaned up: the referenced point's
            // mirror entry for distance types, or every holder of the same instance for Angle.
            ConstraintGeneric foundConstraint = sourcePoint.LocalConstraints[constraintUniqueId];
            switch (foundConstraint.ConstraintType)
            {

                case PointConstraintType.Dist_X:
                case PointConstraintType.Dist_Y:
                case PointConstraintType.Dist_XY:
                    PointConstraint pointConstraint = foundConstraint as PointConstraint;
                    // If the referenced point or its mirror entry is missing, only the entry on
                    // sourcePointId is removed below.
                    if (!NodePoints.ContainsKey(pointConstraint.ReferencedPointId))
                        break;
                    SketchPlanePoint otherPoint = NodePoints[pointConstraint.ReferencedPointId];
                    // The mirror key swaps the two IDs, so removing "a-b-Dist_X" from "a" looks up
                    // "b-a-Dist_X" on "b".
                    string otherKey = GetConstraintKey(pointConstraint.ReferencedPointId, sourcePointId, pointConstraint.ConstraintType);
                    if (!otherPoint.LocalConstraints.ContainsKey(otherKey))
                        break;
                    otherPoint.LocalConstraints.Remove(otherKey);
                    break;
                case PointConstraintType.Angle:
                    AngleConstraint angleConstraint = foundConstraint as AngleConstraint;

                    if (NodePoints.ContainsKey(angleConstraint.refAngleLeftPointId))
                    {
                        SketchPlanePoint refAngleLeftPoint = NodePoints[angleConstraint.refAngleLeftPointId];
                        if (refAngleLeftPoint.LocalConstraints.ContainsKey(constraintUniqueId))
                            refAngleLeftPoint.LocalConstraints.Remove(constraintUniqueId);
                    }

                    if (NodePoints.ContainsKey(angleConstraint.refAngleRightPointId))
                    {
                        SketchPlanePoint refAngleRightPoint = NodePoints[angleConstraint.refAngleRightPointId];
                        if (refAngleRightPoint.LocalConstraints.ContainsKey(constraintUniqueId))
                            refAngleRightPoint.LocalConstraints.Remove(constraintUniqueId);
                    }

                    // This sweep also reaches the angle's own source point when removal started
                    // from a reference point; entries under the same key that hold a different
                    // object are left alone.
                    foreach (SketchPlanePoint anglePoint in NodePoints.Values)
                    {
                        if (anglePoint.LocalConstraints.ContainsKey(constraintUniqueId)
                            && ReferenceEquals(anglePoint.LocalConstraints[constraintUniqueId], angleConstraint))
                            anglePoint.LocalConstraints.Remove(constraintUniqueId);
                    }


                    break;
                default:
                    break;
            }

            // Runs for every type, including the default case, so whenever this method returns
            // true the entry is gone from sourcePointId.
            sourcePoint.LocalConstraints.Remove(constraintUniqueId);
            return true;
        }

        public SketchConstraintModifyStatusType TryModifyConstraintValue(string sourcePointId, string targetPointId, PointConstraintType constraintType,
            float newConstraintValue)
        {
            // The key is built source-first. Because every add stores both orders, the existing
            // constraint is found whichever way round the pair was originally added.
            string key = GetConstraintKey(sourcePointId, targetPointId, constraintType);
            if (!TryRemoveConstraint(sourcePointId, key))
                return SketchConstraintModifyStatusType.RemoveConstraintFailed;
            // If the new add is refused, for example because the move fails, the old constraint
            // has already been removed and is not restored.
            if (!TryAddConstraint(sourcePointId, targetPointId, constraintType, newConstraintValue))
                return SketchConstraintModifyStatusType.AddNewConstraintFailed;
            return SketchConstraintModifyStatusType.Success;
        }

        public void ResetConstraints()
        {
            if (this.NodePoints == null)
                return;
            if (this.NodePoints.Count == 0)
                return;

            // Only the constraint maps are cleared; neighbor links and the change sets are
            // untouched.
            List<string> keys = new List<string>(this.NodePoints.Keys);
            for (int ind = 0; ind < keys.Count; ind++)
            {
                if (this.NodePoints.ContainsKey(keys[ind]))
                    this.NodePoints[keys[ind]].LocalConstraints.Clear();
            }
        }

        public void ResetNeighbors()
        {
            if (this.NodePoints == null)
                return;
            if (this.NodePoints.Count == 0)
                return;

            // Neighbor links are reset through each point, constraints stay, and no edge is marked
            // dirty or removed.
            List<string> keys = new List<string>(this.NodePoints.Keys);
            for (int ind = 0; ind < keys.Count; ind++)
            {
                if (this.NodePoints.ContainsKey(keys[ind]))
                    this.NodePoints[keys[ind]].ResetNeighbors();
            }
        }

        // Can be used by the User Manually [for some reason] || Or used during constraint solving operation
        public SketchNodeMoveStatusType TryMovePoint(string uniqueId, HashSet<string> parents, Vector2 moveDir, bool allowLoop = true, HashSet<string> prefixNodes = null)
        {
            // Recursive walk: before a point's own move, each distance constraint on it passes the
            // matching part of moveDir on to the referenced point, and a Fail from any of them is
            // returned up the chain. The point's own TryPrepareMove runs only after all of its
            // constrained points returned something other than Fail.
            if (!NodePoints.ContainsKey(uniqueId))
                return SketchNodeMoveStatusType.Fail;
            // FoundLoop is reported only when loops are disallowed and this point equals
            // parents.First().
            if (!allowLoop && parents != null && parents.Count > 0 && parents.First() == uniqueId)
                return SketchNodeMoveStatusType.FoundLoop;
            // A point already on this path counts as done. This stops the A-to-B-to-A recursion
            // that the mirrored constraint entries would otherwise cause. parents must not be null
            // here.
            if (parents.Contains(uniqueId))
                return SketchNodeMoveStatusType.Success;

            SketchPlanePoint sketchPlanePoint = NodePoints[uniqueId];
            // The visited set is copied for each level, so it only tracks the current path and is
            // not shared between sibling branches.
            HashSet<string> appendedParents = new HashSet<string>(parents);
            appendedParents.Add(uniqueId);

            List<string> keys = new List<string>(sketchPlanePoint.LocalConstraints.Keys);
            for (int ind = 0; ind < keys.Count; ind++)
            {
                ConstraintGeneric constraint = sketchPlanePoint.LocalConstraints[keys[ind]];
                switch (constraint)
                {
                    case PointConstraint pointConstraint:
                        // Reaching a prefix node (the source of a constraint being added) through a
                        // constraint that would pass on a non-zero move fails the whole move.
                        if (prefixNodes != null && prefixNodes.Contains(pointConstraint.ReferencedPointId)
                            && !(pointConstraint.ConstraintType == PointConstraintType.Dist_X && moveDir.x == 0f)
                            && !(pointConstraint.ConstraintType == PointConstraintType.Dist_Y && moveDir.y == 0f))
                            return SketchNodeMoveStatusType.Fail;
                        // Dist_X passes on only the x part: moveDir (2,3) moves a Dist_X partner
                        // by (2,0), a Dist_Y partner by (0,3) and a Dist_XY partner by the full
                        // (2,3). A zero part skips that partner.
                        switch (pointConstraint.ConstraintType)
                        {
                            case PointConstraintType.Dist_X:
                                Vector2 xDir = new Vector2(moveDir.x, 0);
                                if (xDir.magnitude == 0)
                                    continue; // Zero move
                                SketchNodeMoveStatusType resultXDir = this.TryMovePoint(pointConstraint.ReferencedPointId, appendedParents, xDir, allowLoop, prefixNodes);
                                // Only Fail stops the walk; Success and FoundLoop from a partner
                                // both let it go on to the next constraint.
                                if (resultXDir == SketchNodeMoveStatusType.Fail)
                                    return resultXDir;
                                break;
                            case PointConstraintType.Dist_Y:
                                Vector2 yDir = new Vector2(0, moveDir.y);
                                if (yDir.magnitude == 0)
                                    continue; // Zero Move
                                SketchNodeMoveStatusType resultYDir = this.TryMovePoint(pointConstraint.ReferencedPointId, appendedParents, yDir, allowLoop, prefixNodes);
                                if (resultYDir == SketchNodeMoveStatusType.Fail)
                                    return resultYDir;
                                break;
                            case PointConstraintType.Dist_XY:
                                if (moveDir.magnitude == 0)
                                    continue; // Zero Move
                                SketchNodeMoveStatusType resultXYDir = this.TryMovePoint(pointConstraint.ReferencedPointId, appendedParents, moveDir, allowLoop, prefixNodes);
                                if (resultXYDir == SketchNodeMoveStatusType.Fail)
                                    return resultXYDir;
                                break;
                            default:
                                Debug.LogError("PlaneConstraintGraph - Error: Incorrect type handling...");
                                return SketchNodeMoveStatusType.Fail;
                        }

                        break;
                    // Reaching any point that holds an AngleConstraint makes the move fail, which
                    // also rejects a TryAddConstraint whose move reaches such a point.
                    case AngleConstraint angleConstraint:
                        Debug.LogError("PlaneConstraintGraph - TODO: AngleConstraint Move...");
                        return SketchNodeMoveStatusType.Fail;
                }
            }

            // The point's own move comes last, after every partner reachable from it accepted its
            // share; a false result from TryPrepareMove becomes Fail.
            if (!sketchPlanePoint.TryPrepareMove(moveDir))
                return SketchNodeMoveStatusType.Fail;
            return SketchNodeMoveStatusType.Success;
        }

        // Check if a dominant constraint already exists for the point
        private bool IsOverConstraint(SketchPlanePoint sourcePoint, SketchPlanePoint targetPoint, PointConstraintType constraintType)
        {
            // All three keys use source-then-target order, the same order TryAddConstraint stores
            // on its source point.
            string keyDistX = GetConstraintKey(sourcePoint.UniqueID, targetPoint.UniqueID, PointConstraintType.Dist_X);
            string keyDistY = GetConstraintKey(sourcePoint.UniqueID, targetPoint.UniqueID, PointConstraintType.Dist_Y);
            string keyDistXY = GetConstraintKey(sourcePoint.UniqueID, targetPoint.UniqueID, PointConstraintType.Dist_XY);
            // A type is over-constrained when the pair already holds both other distance types;
            // for example, with Dist_Y and Dist_XY present, Dist_X is refused.
            switch (constraintType)
            {
                case PointConstraintType.Dist_X:
                    if (sourcePoint.LocalConstraints.ContainsKey(keyDistY) && sourcePoint.LocalConstraints.ContainsKey(keyDistXY))
                        return true;

                    // Check for a vice-versa scenario (target -> source) where its already a dominant on the source
                    if (targetPoint.LocalConstraints.ContainsKey(keyDistY) && targetPoint.LocalConstraints.ContainsKey(keyDistXY))
                        return true;
                    break;
                case PointConstraintType.Dist_Y:
                    if (sourcePoint.LocalConstraints.ContainsKey(keyDistX) && sourcePoint.LocalConstraints.ContainsKey(keyDistXY))
                        return true;

                    if (targetPoint.LocalConstraints.ContainsKey(keyDistX) && targetPoint.LocalConstraints.ContainsKey(keyDistXY))
                        return true;
                    break;
                case PointConstraintType.Dist_XY:
                    if (sourcePoint.LocalConstraints.ContainsKey(keyDistX) && sourcePoint.LocalConstraints.ContainsKey(keyDistY))
                        return true;

                    if (targetPoint.LocalConstraints.ContainsKey(keyDistX) && targetPoint.LocalConstraints.ContainsKey(keyDistY))
                        return true;
                    break;
                case PointConstraintType.Angle:
                default:
                    return true;
            }
            return false;
        }

        public static (string key1, string key2) GetConstraintKeys(string sourcePointId, string targetPointId, PointConstraintType constraintType)
        {
            // Joined with hyphens and the enum name, so ("a","b",Dist_X) gives "a-b-Dist_X" and
            // "b-a-Dist_X".
            string key1 = $"{sourcePointId}-{targetPointId}-{constraintType}";
            string key2 = $"{targetPointId}-{sourcePointId}-{constraintType}";
            return (key1, key2);
        }

        public static string GetConstraintKey(string sourcePointId, string targetPointId, PointConstraintType constraintType)
        {
            return $"{sourcePointId}-{targetPointId}-{constraintType}";
        }

        public static string GetConstraintKey(string sourcePointId, string refLeftPointId, string refRightPointId)
        {
            // Used for angle constraints; the constraint type is not part of this key.
            return $"{sourcePointId}-{refLeftPointId}-{refRightPointId}";
        }
    }
}

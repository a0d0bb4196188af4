/*
 * Turns a closed cycle of sketch-graph node ids on a loaded surface into a triangulated polygon
 * mesh. It also has helpers for mesh centers, mesh copies, temporary copies of solid shapes and
 * snap settings. The id-only builder walks the cycle and emits each node's world position, then
 * points sampled along the curved boundary toward the next node. Those points come from a stored
 * curved segment, a painted edge, or a Bezier sub-range of the parent edge recovered by
 * TryFindParentEdge. Points are thinned and capped, passed to Poly2Mesh, and loaded into an
 * existing PolygonShape for the same node list or a newly instantiated prefab. The root returned
 * by CreateDummyAdvancedModularShapes is meant to be handed to CleanUpDummyShapes, which destroys
 * the meshes and materials it created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sketch.Components;
using UnityEngine;
using Sketch.Components.UI;
using Sketch.Core;
using Sketch.Tool;

namespace Sketch.Helper
{
    public static class AdvanceModuleHelper
    {
        /// <summary>
        /// Upper bound on samples per curved edge; because sampling loops start at step 1, a curved
        /// segment contributes at most 11 interior points.
        /// </summary>
        private const int MaxPolygonCurveSamplesPerEdge = 12;
        /// <summary>
        /// Boundary points above this count are evenly thinned by LimitBoundaryPointCount before
        /// triangulation.
        /// </summary>
        private const int MaxPolygonBoundaryPoints = 512;
        /// <summary>
        /// Squared distance, so points closer than 0.005 units to the previously kept point are
        /// dropped as duplicates.
        /// </summary>
        private const float MinPolygonSampleDistanceSqr = 0.000025f;
        /// <summary>
        /// Squared tolerance, so a node counts as lying on a curve when it is within 0.05 units of
        /// its reprojection.
        /// </summary>
        private const float MaxEdgeErrorSqr = 0.0025f;
        /// <summary>
        /// Read only by the id-only builder; when false the boundary is just the straight chain of
        /// node positions.
        /// </summary>
        public static bool EnablePolygonCurveSmoothing { get; set; } = true;
        public static bool LogPolygonMeshBuildStats { get; set; } = false;
        /// <summary>
        /// Returns the plain average of the vertex positions, not an area-weighted centroid, so
        /// repeated or dense vertices pull the result toward them. Vector3.positiveInfinity signals
        /// a null mesh or one with fewer than 3 vertices.
        /// </summary>
        public static Vector3 GetGeometryCenter(Mesh targetMesh, Transform targetTransform)
        {
            if (targetMesh == null)
                return Vector3.positiveInfinity;

            if (targetMesh.vertices is null)
                return Vector3.positiveInfinity;
				
            if (targetMesh.vertices.Length < 3)
                return Vector3.positiveInfinity;
			
            // Caches the array so the loop reads a single local copy instead of the mesh property
            // on every iteration.
            var verts = targetMesh.vertices;
            var count = verts.Length;
            var sum = Vector3.zero;
            for (var i = 0; i < count; i++)
            {
                sum += verts[i];
            }
            // Example: vertices (0,0,0), (2,0,0), (0,2,0), (2,2,0) sum to (4,4,0), and dividing by
            // 4 gives (1,1,0) in mesh-local space.
            sum /= count;
			
            // Without a transform the result stays in mesh-local space; with one it becomes a
            // world position.
            if (targetTransform!=null)
                sum = targetTransform.TransformPoint(sum);
			
            return sum;
        }
		
        /// <summary>
        /// Builds the boundary from the node cycle itself, adding curve samples between nodes when
        /// smoothing is on. Every failure returns null, and any mesh created here is destroyed on
        /// failure because no shape has taken ownership of it yet.
        /// </summary>
        public static PolygonShape CreateClosedSketchPolygon2D(string surfaceId, Vector3 surfaceNormal, List<string> listOfNodeIds, string mapKey)
        {
            if(String.IsNullOrEmpty(surfaceId))
                return null;

            if (listOfNodeIds == null ||listOfNodeIds.Count< 3)
                return null;
		
            // This check must come first because CreateAdditionalSmoothNodesFromCycle indexes
            // LoadedSurfaces directly and would throw for an unknown id.
            if (!DrawingManager.LoadedSurfaces.TryGetValue(surfaceId, out var targetSurface)||targetSurface == null)
                return null;
			
            // Can return fewer points than ids because ids missing from the intersection graph are
            // skipped and near-duplicate points are dropped, so the count is checked again.
            var positions = CreateAdditionalSmoothNodesFromCycle(surfaceId, listOfNodeIds);
            if (positions == null || positions.Count < 3)
                return null;
            // Thins the list in place so Poly2Mesh never receives more than 512 boundary points.
            LimitBoundaryPointCount(positions);

            if (LogPolygonMeshBuildStats)
                Debug.Log($"Polygon mesh input map={mapKey}, original={listOfNodeIds.Count}, boundary={positions.Count}, smoothing={EnablePolygonCurveSmoothing}");

            var meshFromPoly = Poly2Mesh.CreateMesh(new Poly2Mesh.Polygon() { outside = positions, planeNormal = surfaceNormal });
            if (meshFromPoly == null)
                return null;
			
            // Shapes are looked up by their node-id list, so rebuilding the same cycle refreshes
            // the existing shape's mesh instead of creating a second object.
            var existShape = targetSurface.TryGetPolygonShape(listOfNodeIds);
            if (existShape != null)
            {
                if (existShape.RebuildPolygonMesh(meshFromPoly, surfaceId, listOfNodeIds, mapKey))
                    return existShape;
				
                UnityEngine.Object.Destroy(meshFromPoly);
                return null;
            }

            // New shapes start at the origin with identity rotation, since the boundary points are
            // already in world space.
            var go = UnityEngine.Object.Instantiate(SketchDrawingResourceManager.PolygonPrefab, Vector3.zero, Quaternion.identity);
            // The mesh's instance id gives each new polygon object a distinct name.
            go.name = $"Poly_{meshFromPoly.GetInstanceID().ToString()}";
            go.transform.parent = DrawingManager.PolygonShapesParentRoot;
            var shape = go.GetComponent<PolygonShape>();
            // If the prefab's shape rejects the mesh, both the object and the mesh are destroyed
            // so that nothing is left behind.
            if (!shape.BuildPolygon(meshFromPoly, surfaceId, listOfNodeIds, mapKey))
            {
                UnityEngine.Object.Destroy(go);
                UnityEngine.Object.Destroy(meshFromPoly);
                return null;
            }
			
            return shape;
        }

        /// <summary>
        /// Variant that takes caller-supplied boundary positions and uses them as they are, with no
        /// curve sampling. It only removes near-duplicates, drops a closing repeat and applies the
        /// point cap.
        /// </summary>
        public static PolygonShape CreateClosedSketchPolygon2D(string surfaceId, Vector3 surfaceNormal, List<string> listOfNodeIds, List<Vector3> boundaryPositions, string mapKey)
        {
            if (string.IsNullOrEmpty(surfaceId))
                return null;

            if (listOfNodeIds == null || listOfNodeIds.Count < 3)
                return null;

            if (boundaryPositions == null || boundaryPositions.Count < 3)
                return null;

            if (!DrawingManager.LoadedSurfaces.TryGetValue(surfaceId, out var targetSurface) || targetSurface == null)
                return null;

            var positions = new List<Vector3>(boundaryPositions.Count);
            // Consecutive input points closer than 0.005 collapse into the first of them; points
            // that are close but not consecutive are kept.
            AddPointsIfFarEnough(positions, boundaryPositions);

            // Removes a closing duplicate: input [A, B, C, A] becomes [A, B, C], because Poly2Mesh
            // receives the outline as an implicitly closed loop.
            if (positions.Count >= 2)
            {
                var first = positions[0];
                var last = positions[positions.Count - 1];

                if ((first - last).sqrMagnitude < MinPolygonSampleDistanceSqr)
                    positions.RemoveAt(positions.Count - 1);
            }

            // 중요: 폴리곤 메시 생성 전에 cap 적용
            LimitBoundaryPointCount(positions);

            // The cap never lowers the count below 512, so this effectively rejects inputs that
            // shrank under 3 points during de-duplication.
            if (positions.Count < 3)
                return null;

            if (LogPolygonMeshBuildStats)
                Debug.Log($"Polygon mesh input map={mapKey}, original={listOfNodeIds.Count}, boundary={positions.Count}, smoothing=false(boundary passthrough)");

            var meshFromPoly = Poly2Mesh.CreateMesh(new Poly2Mesh.Polygon()
            {
                outside = positions,
                planeNormal = surfaceNormal
            });

            if (meshFromPoly == null)
                return null;

            // Same reuse-or-create path as the id-only builder, with the same ownership rule for
            // the new mesh.
            var existShape = targetSurface.TryGetPolygonShape(listOfNodeIds);
            if (existShape != null)
            {
                if (existShape.RebuildPolygonMesh(meshFromPoly, surfaceId, listOfNodeIds, mapKey))
                    return existShape;

                UnityEngine.Object.Destroy(meshFromPoly);
                return null;
            }

            var go = UnityEngine.Object.Instantiate(
                SketchDrawingResourceManager.PolygonPrefab,
                Vector3.zero,
                Quaternion.identity
            );

            go.name = $"Poly_{meshFromPoly.GetInstanceID().ToString()}";
            go.transform.parent = DrawingManager.PolygonShapesParentRoot;

            var shape = go.GetComponent<PolygonShape>();
            if (!shape.BuildPolygon(meshFromPoly, surfaceId, listOfNodeIds, mapKey))
            {
                UnityEngine.Object.Destroy(go);
                UnityEngine.Object.Destroy(meshFromPoly);
                return null;
            }

            return shape;
        }

        /// <summary>
        /// Walks the cycle in order and emits, for each id found in the intersection graph, its
        /// world position followed by optional curve samples toward the next id. The resulting
        /// order is node, interior samples, next node, and so on.
        /// </summary>
        private static List<Vector3> CreateAdditionalSmoothNodesFromCycle(string surfaceId, List<string> listOfNodeIds)
        {
            var results = new List<Vector3>(listOfNodeIds.Count);
            var targetSurface = DrawingManager.LoadedSurfaces[surfaceId];
            var constraintGraph = targetSurface.SurfaceData.SurfaceConstraintGraph;
            var intersectionGraph = constraintGraph.IntersectionGraph;
            var nodePoints = constraintGraph.NodePoints;

            for (int i = 0; i < listOfNodeIds.Count; i++)
            {
                string currentId = listOfNodeIds[i];
                // The modulo closes the loop: with 4 ids, index 3 pairs with index 0, so the last
                // edge back to the start is also sampled.
                string nextId = listOfNodeIds[(i + 1) % listOfNodeIds.Count];
                // Ids that are not intersection nodes contribute neither a position nor curve
                // samples.
                if (intersectionGraph.ContainsKey(currentId))
                {
                    Vector3 nodePos = intersectionGraph[currentId].GetNodeWorldPositionFromSurface(targetSurface.transform);
                    AddPointIfFarEnough(results, nodePos);
                    if (EnablePolygonCurveSmoothing)
                        TryAddCurvePointsBetween(currentId, nextId, targetSurface, constraintGraph, results);
                }
            }
            return results;
        }

        /// <summary>
        /// Linearly scans the stored edge segments for a curved one joining the two ids in either
        /// direction, and the first match wins. reverse is true when the segment is stored from
        /// nextId to currentId, so callers can walk it backward.
        /// </summary>
        private static bool TryGetExactCurvedBoundarySegment(PlaneConstraintGraph constraintGraph, string currentId, string nextId, out VirtualLineSegment segment, out bool reverse)
        {
            segment = default;
            reverse = false;

            if (constraintGraph == null)
                return false;

            var segmentGraph = constraintGraph.IntersectionEdgeSegments;
            if (segmentGraph == null || segmentGraph.Count == 0)
                return false;

            foreach (var kvp in segmentGraph)
            {
                var seg = kvp.Value;
                if (!seg.IsCurved)
                    continue;

                if (seg.StartNodeId == currentId && seg.EndNodeId == nextId)
                {
                    segment = seg;
                    reverse = false;
                    return true;
                }

                if (seg.StartNodeId == nextId && seg.EndNodeId == currentId)
                {
                    segment = seg;
                    reverse = true;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Adds interior boundary points between two consecutive nodes using the first strategy
        /// that applies: an exact stored curved segment, then the painted edge when the pair spans
        /// a whole graph edge, then a Bezier sub-range of the recovered parent edge. Any missing
        /// data makes it return with nothing added, which leaves a straight side.
        /// </summary>
        private static void TryAddCurvePointsBetween(string currentId, string nextId, SketchOnSurface targetSurface, PlaneConstraintGraph constraintGraph, List<Vector3> results)
        {
            var nodePoints = constraintGraph.NodePoints;
            var intersectionGraph = constraintGraph.IntersectionGraph;

            if (nodePoints == null || intersectionGraph == null)
                return;

            if (!intersectionGraph.TryGetValue(currentId, out var currentNode))
                return;
            if (!intersectionGraph.TryGetValue(nextId, out var nextNode))
                return;

            if (TryGetExactCurvedBoundarySegment(constraintGraph, currentId, nextId, out var segment, out var reverse))
            {
                // sampleCount is min(SplineResolution, 12) clamped to at least 2: a resolution of
                // 20 gives 12, and a resolution of 1 gives 2.
                int sampleCount = Mathf.Min(DrawingManager.SplineResolution, MaxPolygonCurveSamplesPerEdge);
                sampleCount = Mathf.Clamp(sampleCount, 2, MaxPolygonCurveSamplesPerEdge);
                // t=0 and t=1 are skipped because the endpoints come from node positions. With
                // sampleCount 4 the samples are t = 0.25, 0.5, 0.75, or 0.75, 0.5, 0.25 when
                // reversed, so points always run from the current node toward the next.
                for (int step = 1; step < sampleCount; step++)
                {
                    float t = (float)step / sampleCount;
                    if (reverse)
                        t = 1f - t;

                    Vector3 local = BezierCurveHelper.BezierCurvePoint(
                        t,
                        segment.CurveP0,
                        segment.CurveP1,
                        segment.CurveP2,
                        segment.CurveP3
                    );

                    // Curve control points are in the surface's local space, so each sample is
                    // transformed to world space to match the node positions already in results.
                    AddPointIfFarEnough(results, targetSurface.transform.TransformPoint(local));
                }
                return;
            }

            // With no stored curved segment, the code needs the original graph edge that both
            // nodes were split from.
            if (!TryFindParentEdge(currentId, nextId, nodePoints, intersectionGraph, out var edgeStartId, out var edgeEndId))
                return;

            // The tuple gives a key for PaintedEdges in Item1 and a fixed start/end order in Item2
            // and Item3. Tangents are read with that fixed order so the curve is the same
            // whichever node comes first in the cycle.
            var edgeId = GraphHashHelper.GenerateGraphEdgeId(edgeStartId, edgeEndId);
            var canonicalStartId = edgeId.Item2;
            var canonicalEndId = edgeId.Item3;

            if (!nodePoints.TryGetValue(canonicalStartId, out var canonicalStartNode))
                return;
            if (!nodePoints.TryGetValue(canonicalEndId, out var canonicalEndNode))
                return;

            if (!(canonicalStartNode is GraphSketchNode canonicalStartGraphNode))
                return;
            if (!(canonicalEndNode is GraphSketchNode canonicalEndGraphNode))
                return;

            // Each graph node keeps a tangent per neighbour, keyed by the neighbour's id.
            if (!canonicalStartGraphNode.EdgeTangentInValues.TryGetValue(canonicalEndId, out var startTangentInfo))
                return;
            if (!canonicalEndGraphNode.EdgeTangentInValues.TryGetValue(canonicalStartId, out var endTangentInfo))
                return;

            var startTangent = startTangentInfo.TangentInValue.ToVec3();
            var endTangent = endTangentInfo.TangentInValue.ToVec3();
            // Both tangents being zero means a straight edge, which needs no interior points.
            if (startTangent == Vector3.zero && endTangent == Vector3.zero)
                return;

            // 직접 연결 original edge면 그대로 painted edge 사용
            if (((currentId == canonicalStartId && nextId == canonicalEndId) ||
                 (currentId == canonicalEndId && nextId == canonicalStartId)) &&
                targetSurface.PaintedEdges.ContainsKey(edgeId.Item1))
            {
                // The pair spans the whole painted edge, so its own vertices are used, sorted
                // starting from the current node's position so they follow the traversal
                // direction.
                var sketchEdge = targetSurface.PaintedEdges[edgeId.Item1];
                Vector3 parentStartPos = currentNode.GetNodeWorldPositionFromSurface(targetSurface.transform);

                int sampleCount = Mathf.Min(DrawingManager.SplineResolution, MaxPolygonCurveSamplesPerEdge);
                var vertexList = sketchEdge.GetSortedEdgeVerts(parentStartPos, sampleCount);
                // Any returned vertex within 0.005 of the previous point, such as a repeat of the
                // node just added, is dropped.
                AddPointsIfFarEnough(results, vertexList);
                return;
            }

            // 2) 여기서부터가 중요: current/next는 항상 제어점으로 확장된 intersection 원본 사용
            var p0 = canonicalStartGraphNode.ToVec3_XZ;
            var p3 = canonicalEndGraphNode.ToVec3_XZ;
            var p1 = p0 + startTangent;
            var p2 = p3 + endTangent;

            // Split nodes lying inside the edge get their curve parameter by projection; the
            // edge's own endpoints map exactly to 0 and 1.
            float cur = GetParameterOnParentEdge(currentId, currentNode, canonicalStartId, canonicalEndId, p0, p1, p2, p3);
            float nxt = GetParameterOnParentEdge(nextId, nextNode, canonicalStartId, canonicalEndId, p0, p1, p2, p3);

            // A plane point's Y coordinate is placed on the local Z axis, matching the XZ layout
            // of the control points.
            Vector3 startLocal = new Vector3(currentNode.X, 0f, currentNode.Y);
            Vector3 endLocal = new Vector3(nextNode.X, 0f, nextNode.Y);

            // Pairs less than 0.01 apart are skipped because there is no meaningful curve between
            // them.
            if (Vector2.Distance(new Vector2(currentNode.X, currentNode.Y), new Vector2(nextNode.X, nextNode.Y)) < 0.01f)
                return;

            // The sample count scales with the fraction of the curve covered, clamped to 2..12.
            // Example: resolution 20 with cur 0.2 and nxt 0.5 gives round(6) = 6. A null result
            // means the sub-range failed validation, and the side then stays straight.
            var sampled = BezierCurveHelper.ValidateAndSampleSubRange(
                p0, p1, p2, p3,
                cur, nxt,
                startLocal,
                endLocal,
                Mathf.Clamp(Mathf.RoundToInt(DrawingManager.SplineResolution * Mathf.Abs(nxt - cur)), 2, MaxPolygonCurveSamplesPerEdge),
                MaxEdgeErrorSqr,
                0.0001f
            );

            if (sampled == null)
                return;

            for (int i = 0; i < sampled.Count; i++)
                AddPointIfFarEnough(results, targetSurface.transform.TransformPoint(sampled[i]));
        }

        /// <summary>
        /// Bulk form of AddPointIfFarEnough; a null list on either side does nothing.
        /// </summary>
        private static void AddPointsIfFarEnough(List<Vector3> results, List<Vector3> points)
        {
            if (results == null || points == null)
                return;

            for (int i = 0; i < points.Count; i++)
                AddPointIfFarEnough(results, points[i]);
        }

        /// <summary>
        /// Compares only with the last kept point, so a point close to an earlier, non-adjacent
        /// point is still added.
        /// </summary>
        private static void AddPointIfFarEnough(List<Vector3> results, Vector3 point)
        {
            if (results == null)
                return;

            if (results.Count > 0)
            {
                if ((results[results.Count - 1] - point).sqrMagnitude < MinPolygonSampleDistanceSqr)
                    return;
            }

            results.Add(point);
        }

        /// <summary>
        /// Evenly thins the list in place while keeping order: point i is kept when floor(i * 512 /
        /// n) reaches the next output slot. Example: with n = 1024 the slot is i / 2, so indices 0,
        /// 2, 4 and so on are kept, giving 512 points.
        /// </summary>
        private static void LimitBoundaryPointCount(List<Vector3> points)
        {
            if (points == null || points.Count <= MaxPolygonBoundaryPoints)
                return;

            int originalCount = points.Count;
            int outIndex = 0;

            // outIndex never exceeds i, so each write lands on a slot that has already been read.
            for (int i = 0; i < originalCount; i++)
            {
                int mappedIndex = (i * MaxPolygonBoundaryPoints) / originalCount;

                if (mappedIndex == outIndex)
                {
                    points[outIndex] = points[i];
                    outIndex++;

                    if (outIndex >= MaxPolygonBoundaryPoints)
                        break;
                }
            }

            // Truncates the tail that held points not selected.
            points.RemoveRange(outIndex, points.Count - outIndex);
        }

        /// <summary>
        /// Endpoints return exact parameters, avoiding projection error at the ends of the curve.
        /// </summary>
        private static float GetParameterOnParentEdge(string nodeId, SketchPlanePoint node, string canonicalStartId, string canonicalEndId, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
        {
            if (nodeId == canonicalStartId)
                return 0f;
            if (nodeId == canonicalEndId)
                return 1f;

            return BezierCurveHelper.FindBezierParameter(new Vector3(node.X, 0f, node.Y), p0, p1, p2, p3);
        }

        /// <summary>
        /// Recovers the graph edge that two consecutive boundary nodes were split from, using the
        /// parent encoded in intersection ids first, then an on-curve test, and geometry only as a
        /// last resort.
        /// </summary>
        private static bool TryFindParentEdge(string currentId,string nextId,Dictionary<string, SketchPlanePoint> nodePoints,Dictionary<string, SketchPlanePoint> intersectionGraph,out string parentStartId,out string parentEndId)
        {
            parentStartId = null;
            parentEndId = null;

            // 1) intersection id 자체에서 원래 변(start-end)을 가장 먼저 복원
            // current, next가 모두 같은 edge에서 온 split point라면
            // 무조건 그 edge를 사용한다.
            bool currentParsed = TryParseParentEdgeFromIntersectionId(currentId, nodePoints, out var currentStartFromId, out var currentEndFromId);
            bool nextParsed = TryParseParentEdgeFromIntersectionId(nextId, nodePoints, out var nextStartFromId, out var nextEndFromId);

            if (currentParsed && nextParsed)
            {
                string currentKey = GetCanonicalParentEdgeKey(currentStartFromId, currentEndFromId);
                string nextKey = GetCanonicalParentEdgeKey(nextStartFromId, nextEndFromId);

                // The key ignores direction, so ids parsed as A-B and as B-A count as the same
                // edge; the current node's stored order is what gets returned.
                if (currentKey == nextKey)
                {
                    parentStartId = currentStartFromId;
                    parentEndId = currentEndFromId;
                    return true;
                }

                // 서로 다른 edge에서 온 split point 조합은 여기서 중단
                // 일반 기하 방식으로 찾지 말고,
                // drawn-order 때문에 잘못된 edge를 추정하느니 실패로 본다.
                return false;
            }

            // 2) 한쪽은 intersection id 에서 원래 변을 복원했고, 다른 쪽이 그 변 위에 놓여 있다면
            if (currentParsed && DoesNodeLieOnParentEdge(nextId, nodePoints, intersectionGraph, currentStartFromId, currentEndFromId))
            {
                // Only the current id encoded a parent edge, and the next node lies on that edge's
                // curve, so the edge is shared.
                parentStartId = currentStartFromId;
                parentEndId = currentEndFromId;
                return true;
            }

            if (nextParsed && DoesNodeLieOnParentEdge(currentId, nodePoints, intersectionGraph, nextStartFromId, nextEndFromId))
            {
                // Mirror case: only the next id encoded a parent edge, and the current node lies
                // on it.
                parentStartId = nextStartFromId;
                parentEndId = nextEndFromId;
                return true;
            }

            // 3) 기하 방식은 실제 원래 변이 없는 보간 point에서만 보조적으로 사용
            return TryFindParentEdgeByGeometry(currentId, nextId, nodePoints, intersectionGraph, out parentStartId, out parentEndId);
        }

        /// <summary>
        /// Ordinal ordering makes the key independent of argument order: ("b", "a") and ("a", "b")
        /// both give "a|b".
        /// </summary>
        private static string GetCanonicalParentEdgeKey(string a, string b)
        {
            return string.CompareOrdinal(a, b) <= 0
                ? a + "|" + b
                : b + "|" + a;
        }

        /// <summary>
        /// A node counts as being on the edge if it is one of the edge's endpoints, or if its
        /// projection onto the edge's Bezier lands within 0.05 units of it. A missing node, a
        /// non-graph node or an edge without tangents counts as not on the edge.
        /// </summary>
        private static bool DoesNodeLieOnParentEdge(string nodeId,Dictionary<string, SketchPlanePoint> nodePoints,Dictionary<string, SketchPlanePoint> intersectionGraph,string parentStartId,string parentEndId)
        {
            if (nodeId == parentStartId || nodeId == parentEndId)
                return true;

            if (!intersectionGraph.TryGetValue(nodeId, out var node))
                return false;

            if (!nodePoints.TryGetValue(parentStartId, out var startNode))
                return false;
            if (!nodePoints.TryGetValue(parentEndId, out var endNode))
                return false;

            if (!(startNode is GraphSketchNode startGraphNode))
                return false;
            if (!(endNode is GraphSketchNode endGraphNode))
                return false;

            if (!TryGetParentEdgeControlPoints(
                startGraphNode,
                endGraphNode,
                out var p0,
                out var p1,
                out var p2,
                out var p3))
            {
                return false;
            }

            var nodeLocal = new Vector3(node.X, 0f, node.Y);
            float t = BezierCurveHelper.FindBezierParameter(nodeLocal, p0, p1, p2, p3);
            // Clamping measures points beyond either end against the nearest endpoint instead of
            // an extrapolated curve.
            t = Mathf.Clamp01(t);

            Vector3 reprojected = BezierCurveHelper.BezierCurvePoint(t, p0, p1, p2, p3);
            return (reprojected - nodeLocal).sqrMagnitude <= MaxEdgeErrorSqr;
        }

        /// <summary>
        /// Searches every curved graph edge for the one on which both nodes lie within tolerance,
        /// and keeps the best-scoring edge. The cost grows with the number of graph edges, and each
        /// pair is projected onto every candidate.
        /// </summary>
        private static bool TryFindParentEdgeByGeometry(string currentId, string nextId, Dictionary<string, SketchPlanePoint> nodePoints, Dictionary<string, SketchPlanePoint> intersectionGraph,out string parentStartId, out string parentEndId)
        {
            parentStartId = null;
            parentEndId = null;

            if (!intersectionGraph.TryGetValue(currentId, out var currentNode))
                return false;
            if (!intersectionGraph.TryGetValue(nextId, out var nextNode))
                return false;

            var currentLocal = new Vector3(currentNode.X, 0f, currentNode.Y);
            var nextLocal = new Vector3(nextNode.X, 0f, nextNode.Y);

            bool found = false;
            float bestScore = float.PositiveInfinity;

            foreach (var kvp in nodePoints)
            {
                if (!(kvp.Value is GraphSketchNode graphNode))
                    continue;

                var neighbors = graphNode.ConnectedNeighbors;
                if (neighbors == null)
                    continue;

                foreach (var neighborId in neighbors)
                {
                    var edge = GraphHashHelper.GenerateGraphEdgeId(kvp.Key, neighborId);
                    string startId = edge.Item2;
                    string endId = edge.Item3;

                    // Each undirected edge is reached from both of its nodes; keeping only the
                    // visit from its fixed start id evaluates it once.
                    if (startId != kvp.Key)
                        continue;

                    if (!nodePoints.TryGetValue(endId, out var otherNodeBase))
                        continue;

                    if (!(otherNodeBase is GraphSketchNode otherGraphNode))
                        continue;

                    if (!TryGetParentEdgeControlPoints(
                        graphNode,
                        otherGraphNode,
                        out var p0,
                        out var p1,
                        out var p2,
                        out var p3))
                    {
                        continue;
                    }

                    float curT = currentId == startId ? 0f : currentId == endId ? 1f : BezierCurveHelper.FindBezierParameter(currentLocal, p0, p1, p2, p3);
                    float nxtT = nextId == startId ? 0f : nextId == endId ? 1f : BezierCurveHelper.FindBezierParameter(nextLocal, p0, p1, p2, p3);

                    curT = Mathf.Clamp01(curT);
                    nxtT = Mathf.Clamp01(nxtT);

                    float tSpread = Mathf.Abs(nxtT - curT);
                    // Both nodes mapping to the same parameter gives no span to sample, so that
                    // edge is rejected.
                    if (tSpread < 0.0001f)
                        continue;

                    var curPoint = BezierCurveHelper.BezierCurvePoint(curT, p0, p1, p2, p3);
                    var nxtPoint = BezierCurveHelper.BezierCurvePoint(nxtT, p0, p1, p2, p3);

                    float curError = (curPoint - currentLocal).sqrMagnitude;
                    float nxtError = (nxtPoint - nextLocal).sqrMagnitude;
                    float maxError = MaxEdgeErrorSqr;

                    // Both nodes must lie within 0.05 units of the curve for the edge to qualify.
                    if (curError > maxError || nxtError > maxError)
                        continue;

                    // Lower is better: summed squared errors minus a tiny bonus for a wider span.
                    // Example: errors 0.001 and 0.0005 with spread 0.5 give 0.0015 - 0.00005 =
                    // 0.00145.
                    float score = curError + nxtError - (tSpread * 0.0001f);
                    if (!found || score < bestScore)
                    {
                        found = true;
                        bestScore = score;
                        parentStartId = startId;
                        parentEndId = endId;
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// Parses ids of the form "Int-&lt;start&gt;-&lt;end&gt;-&lt;digits&gt;". Example:
        /// "Int-n1-n2-3" passes the digit check, giving pairPart "n1-n2"; key "n1" matches the
        /// prefix "n1-" and "n2" is a known node, so the result is start n1, end n2.
        /// </summary>
        private static bool TryParseParentEdgeFromIntersectionId(string nodeId, Dictionary<string, SketchPlanePoint> nodePoints, out string startId, out string endId)
        {
            startId = null;
            endId = null;

            if (string.IsNullOrEmpty(nodeId))
                return false;
            if (!nodeId.StartsWith("Int-", StringComparison.Ordinal))
                return false;

            // 뒤의 segment counter 제거
            int lastDash = nodeId.LastIndexOf('-');
            // lastDash at 4 or less would leave an empty pair part, and a dash in the final
            // position leaves no counter digits.
            if (lastDash <= 4 || lastDash >= nodeId.Length - 1)
                return false;

            for (int i = lastDash + 1; i < nodeId.Length; i++)
            {
                if (!char.IsDigit(nodeId[i]))
                    return false;
            }

            string pairPart = nodeId.Substring(4, lastDash - 4);

            // pairPart = "<start>-<end>" 형태,
            // 실제 노드 id에 '-'가 들어가도 안전하게 현재 그래프의 모든 node를 접두사로 시도
            foreach (var key in nodePoints.Keys)
            {
                if (string.IsNullOrEmpty(key))
                    continue;

                // Every known node id is tried as a prefix, so ids that contain dashes still split
                // correctly. If several splits are valid, dictionary enumeration order decides
                // which one is returned.
                if (pairPart.StartsWith(key + "-", StringComparison.Ordinal))
                {
                    string rest = pairPart.Substring(key.Length + 1);
                    // The remainder must match an existing node id exactly, not just as a prefix.
                    if (nodePoints.ContainsKey(rest))
                    {
                        startId = key;
                        endId = rest;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Produces the cubic Bezier for a graph edge in local XZ. It fails when either direction's
        /// tangent entry is missing or both tangents are zero, which means the edge is straight.
        /// </summary>
        private static bool TryGetParentEdgeControlPoints(GraphSketchNode startGraphNode, GraphSketchNode endGraphNode, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3)
        {
            p0 = Vector3.zero;
            p1 = Vector3.zero;
            p2 = Vector3.zero;
            p3 = Vector3.zero;

            if (!startGraphNode.EdgeTangentInValues.ContainsKey(endGraphNode.UniqueID))
                return false;
            if (!endGraphNode.EdgeTangentInValues.ContainsKey(startGraphNode.UniqueID))
                return false;

            var startTangent = startGraphNode.EdgeTangentInValues[endGraphNode.UniqueID].TangentInValue.ToVec3();
            var endTangent = endGraphNode.EdgeTangentInValues[startGraphNode.UniqueID].TangentInValue.ToVec3();

            if (startTangent == Vector3.zero && endTangent == Vector3.zero)
                return false;

            p0 = startGraphNode.ToVec3_XZ;
            p3 = endGraphNode.ToVec3_XZ;
            p1 = p0 + startTangent;
            p2 = p3 + endTangent;
            return true;
        }

        /// <summary>
        /// Copies only these six attribute arrays into a fresh mesh; anything else on the source,
        /// such as the submesh layout, is not carried over. Vertices are assigned before triangles
        /// because Unity checks triangle indices against the current vertex count.
        /// </summary>
        public static Mesh SimpleClone(Mesh targetMesh)
        {
            var newMesh = new Mesh();
            newMesh.vertices = targetMesh.vertices;
            newMesh.triangles = targetMesh.triangles;
            newMesh.uv = targetMesh.uv;
            newMesh.normals = targetMesh.normals;
            newMesh.colors = targetMesh.colors;
            newMesh.tangents = targetMesh.tangents;
            return newMesh;
        }
		
		/// <summary>
		/// creates a new gameobject with the accurate mesh filter/renderer and material and adjusts it based on the parent rotation
		/// </summary>
		/// <param name="candidateSolidShapes"></param>
		/// <param name="rotateRoot"></param>
		/// <returns></returns>
        public static (Transform root, List<MeshFilter> meshFilters) CreateDummyAdvancedModularShapes(List<SolidShape> candidateSolidShapes, Vector3 rotateRoot)
        {
            // Every dummy material uses the built-in Standard shader and takes only the source
            // colour.
            var std = Shader.Find("Standard");
            var newMeshFilters = new List<MeshFilter>(); //Note should be filled and returned
            GameObject parent;
            parent = new GameObject("Advanced Modular Dummy Root");
            // Each solid gets one child under a new root, and its MeshFilter is returned in the
            // same order as the input list.
            foreach (var solid in candidateSolidShapes)
            {
                var trans = solid.transform;
                var meshFilter = solid.AttachedMeshFilter;
                var meshRenderer = solid.AttachedMeshRenderer;

                GameObject advModTempChild = new GameObject("Advanced Modular Dummy Child")
                {
                    transform =
                    {
                        parent = parent.transform
                    }
                };


                var modTempMeshFilter = advModTempChild.AddComponent<MeshFilter>();
                var modTempMeshRenderer = advModTempChild.AddComponent<MeshRenderer>();

                // The root starts at the origin with identity rotation and unit scale, so copying
                // world position and rotation and the local scale reproduces the source's
                // placement before the root is rotated.
                advModTempChild.transform.position = trans.position;
                advModTempChild.transform.rotation = trans.rotation;
                advModTempChild.transform.localScale = trans.localScale;
                var newMaterial = new Material(std);
                newMaterial.color = meshRenderer.sharedMaterial.color;

                // A separate copy of the source's shared mesh is made for the dummy, and the
                // cleanup destroys that copy.
                modTempMeshFilter.mesh = UnityEngine.Object.Instantiate(meshFilter.sharedMesh);
                // The dummy's material, like its mesh copy, is a separate object, which
                // CleanUpDummyShapes destroys.
                modTempMeshRenderer.material = newMaterial;
                newMeshFilters.Add(modTempMeshFilter);
            }

            // Rotations are applied about the root's own axes in the order X, then Y, then Z, so
            // changing the order changes the final orientation.
            if (rotateRoot != Vector3.zero)
            {
                parent.transform.Rotate(Vector3.right, rotateRoot.x);
                parent.transform.Rotate(Vector3.up, rotateRoot.y);
                parent.transform.Rotate(Vector3.forward, rotateRoot.z);
            }

            return (parent.transform, newMeshFilters);
        }

        /// <summary>
        /// Destroys each child's first material, its mesh, and the child object, then the root. The
        /// loop runs backward over the children. Pass only roots produced by
        /// CreateDummyAdvancedModularShapes, since the meshes and materials here are destroyed
        /// outright.
        /// </summary>
        public static void CleanUpDummyShapes(Transform root)
        {
            for (int i = root.childCount - 1; i >= 0; i--)
            {
                var child = root.GetChild(i);
                var meshFilter = child.GetComponent<MeshFilter>();
                var meshRenderer = child.GetComponent<MeshRenderer>();

                if (meshRenderer != null)
                    UnityEngine.Object.Destroy(meshRenderer.materials[0]);

                if (meshFilter != null)
                    UnityEngine.Object.Destroy(meshFilter.sharedMesh);

                UnityEngine.Object.Destroy(child.gameObject);
            }


            UnityEngine.Object.Destroy(root.gameObject);
        }

        /// <summary>
        /// Process-wide snap parameters, changed only through the setters below, which clamp their
        /// inputs; ResetToDefaults restores the constants.
        /// </summary>
        public static class SnapRuntimeSettings
        {
            public static readonly Vector3 DefaultClone3DOffset = new Vector3(0f, 0f, 1f);
            public const float DefaultMoveStep = 0.01f;
            public const float DefaultRotationStep = 0.01f;
            public const float DefaultScaleStep = 0.01f;
            public static float MoveStep { get; private set; } = DefaultMoveStep;
            public static float RotationStep { get; private set; } = DefaultRotationStep;
            public static float ScaleStep { get; private set; } = DefaultScaleStep;
            public static Vector3 Clone3DOffset { get; private set; } = DefaultClone3DOffset;

            public static void ResetToDefaults()
            {
                MoveStep = DefaultMoveStep;
                RotationStep = DefaultRotationStep;
                ScaleStep = DefaultScaleStep;
                Clone3DOffset = DefaultClone3DOffset;
            }

            /// <summary>
            /// Negative steps become 0; there is no upper bound.
            /// </summary>
            public static void SetMoveStep(float value)
            {
                MoveStep = ClampStep(value);
            }

            public static void SetRotationStep(float value)
            {
                RotationStep = ClampStep(value);
            }

            public static void SetScaleStep(float value)
            {
                ScaleStep = ClampStep(value);
            }

            /// <summary>
            /// Each axis is clamped to ±50: (70, -3, -80) becomes (50, -3, -50).
            /// </summary>
            public static void SetClone3DOffset(Vector3 value)
            {
                float limit = 50f;

                Clone3DOffset = new Vector3(
                    Mathf.Clamp(value.x, -limit, limit),
                    Mathf.Clamp(value.y, -limit, limit),
                    Mathf.Clamp(value.z, -limit, limit)
                );
            }

            /// <summary>
            /// Clamps below at zero only, so 0 itself is accepted as a step.
            /// </summary>
            private static float ClampStep(float value)
            {
                return value < 0f ? 0f : value;
            }
        }
    }
}

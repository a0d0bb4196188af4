/*
 * GetIntersectionGraphFrom is the entry point. BuildParentEdges turns neighbour links into one
 * ParentEdge per drawn edge, IntersectPolylines and SegmentIntersection find where their sampled
 * shapes meet, and AddStop records the split points. The split pieces are then linked into a new
 * graph and grouped into parts. The two extraction methods read that graph through ExtractFaces,
 * which orders neighbours with LeavingAngle and turns each face walk into points with BuildHull.
 * Ids, keys and edges are walked in ordinal order, so ids, parts and faces follow from the drawing
 * rather than from dictionary order, and curved edges stay cubic Bezier curves that SubCurve cuts
 * at split points.
 */
using System.Collections.Generic;
using Sketch.Components;
using Sketch.Core;
using UnityEngine;

namespace Sketch.Helper
{
    /// <summary>
    /// Turns the drawn edges of a surface graph into their planar arrangement: finds where edges
    /// cross, splits them there (virtual intersection nodes with stable ids), groups the connected
    /// parts into split maps, and walks the faces of the arrangement to get the closed polygons.
    /// Positions are sketch-local (X, Y); a node's local 3D position is (X, 0, Y).
    /// </summary>
    public static class GraphNodeHelper
    {
        /// <summary>
        /// Curved edges are sampled at 17 points (t = 0, 1/16, ..., 1), giving 16 straight pieces
        /// to intersect; since the steps are equal in the curve parameter, a polyline parameter
        /// found on them also serves as the curve parameter for SubCurve.
        /// </summary>
        private const int CurveSamples = 16;
        /// <summary>
        /// Hits closer than this to either end of an edge's parameter range count as touching that
        /// end rather than crossing its interior.
        /// </summary>
        private const float ParamEpsilon = 1e-4f;
        /// <summary>
        /// Squared distance, so points within 0.0001 of each other count as one point; used to
        /// merge duplicate hits and crossings shared by several edges.
        /// </summary>
        private const float MergeDistanceSqr = 1e-8f;
        /// <summary>
        /// Faces whose signed area is at most this are dropped, which removes the clockwise outer
        /// face (negative area) and sliver faces.
        /// </summary>
        private const float MinFaceArea = 1e-7f;

        /// <summary>
        /// One drawn edge between two original nodes, before splitting: its shape as a segment and
        /// as a sampled polyline, plus the interior points where it must be split.
        /// </summary>
        private class ParentEdge
        {
            /// <summary>
            /// PrimaryEdgeId from GenerateGraphEdgeId; it orders crossings for id numbering and
            /// keys the split maps.
            /// </summary>
            public string Key;
            public string StartId;
            public string EndId;
            public VirtualLineSegment Segment;
            public List<Vector2> Samples;
            /// <summary>
            /// Interior split points as (polyline parameter in 0..1, node id); AddStop keeps each
            /// id once and never adds the edge's own ends.
            /// </summary>
            public readonly List<(float t, string id)> Stops = new List<(float t, string id)>();
        }

        /// <summary>
        /// Builds the intersection graph (original nodes plus crossing nodes, neighbours along the
        /// split edges) and the split maps (connected parts, keyed by the canonical key of their
        /// first edge). The split edge segments are stored on the graph.
        /// </summary>
        public static (Dictionary<string, SketchPlanePoint>, Dictionary<string, Dictionary<string, SketchPlanePoint>>) GetIntersectionGraphFrom(
            Dictionary<string, SketchPlanePoint> nodePoints, PlaneConstraintGraph constraintGraph)
        {
            // Null input gives a pair of nulls, not empty maps.
            if (nodePoints == null)
                return (null, null);

            List<ParentEdge> edges = BuildParentEdges(nodePoints);
            // The new graph copies only the id and position of each original node; its neighbour
            // links are added below from the split pieces, so a crossed edge links to the crossing
            // node instead of its far end.
            var intersectionGraph = new Dictionary<string, SketchPlanePoint>(System.StringComparer.Ordinal);
            foreach (var node in nodePoints.Values)
                intersectionGraph[node.UniqueID] = new SketchPlanePoint { UniqueID = node.UniqueID, X = node.X, Y = node.Y };

            // Crossings between every pair of edges; the owner of a crossing's id is the edge with
            // the smaller key, and the index counts the owner's crossings in the order along it.
            var crossings = new List<(ParentEdge owner, float tOwner, ParentEdge other, float tOther, Vector2 pos)>();
            for (int i = 0; i < edges.Count; i++)
            {
                for (int j = i + 1; j < edges.Count; j++)
                {
                    foreach (var hit in IntersectPolylines(edges[i].Samples, edges[j].Samples))
                    {
                        bool iInterior = hit.ta > ParamEpsilon && hit.ta < 1f - ParamEpsilon;
                        bool jInterior = hit.tb > ParamEpsilon && hit.tb < 1f - ParamEpsilon;
                        // Both parameters strictly inside (0.0001, 0.9999) make a proper crossing.
                        // If only edge i is hit inside, edge j touches it with an end, e.g. ta 0.5
                        // and tb 0.00005, so edge i is split at that end node (the start when tb
                        // is below 0.5) with no new node. Hits at both edges' ends add nothing.
                        if (iInterior && jInterior)
                            crossings.Add((edges[i], hit.ta, edges[j], hit.tb, hit.pos));
                        else if (iInterior)
                            AddStop(edges[i], hit.ta, hit.tb < 0.5f ? edges[j].StartId : edges[j].EndId);
                        else if (jInterior)
                            AddStop(edges[j], hit.tb, hit.ta < 0.5f ? edges[i].StartId : edges[i].EndId);
                    }
                }
            }

            // Sorting by owner key, then by position along the owner, fixes the order in which new
            // ids are numbered, whatever order the pairs were tested in.
            crossings.Sort((a, b) =>
            {
                int c = string.CompareOrdinal(a.owner.Key, b.owner.Key);
                return c != 0 ? c : a.tOwner.CompareTo(b.tOwner);
            });
            var virtualNodes = new List<(string id, Vector2 pos)>();
            var ownerCounters = new Dictionary<string, int>(System.StringComparer.Ordinal);
            foreach (var crossing in crossings)
            {
                string id = null;
                // A crossing within 0.0001 of one already made reuses its id, so three edges
                // through one point share one node instead of making three.
                foreach (var existing in virtualNodes)
                {
                    if ((existing.pos - crossing.pos).sqrMagnitude < MergeDistanceSqr)
                    {
                        id = existing.id;
                        break;
                    }
                }
                if (id == null)
                {
                    // The counter counts only new nodes on this owner: an edge whose crossings at
                    // t 0.2 and 0.7 are both new gets indices 0 and 1, and the id is a hash of its
                    // two end ids and that index.
                    ownerCounters.TryGetValue(crossing.owner.Key, out int index);
                    ownerCounters[crossing.owner.Key] = index + 1;
                    id = GraphHashHelper.GetVirtualIntersectionNodeHashId(crossing.owner.StartId, crossing.owner.EndId, index);
                    virtualNodes.Add((id, crossing.pos));
                    intersectionGraph[id] = new SketchPlanePoint { UniqueID = id, X = crossing.pos.x, Y = crossing.pos.y };
                }
                // Both edges get a stop at the shared id; AddStop ignores it on an edge that
                // already stops there.
                AddStop(crossing.owner, crossing.tOwner, id);
                AddStop(crossing.other, crossing.tOther, id);
            }

            // Split each edge at its stops and link the pieces.
            var edgeSegments = new Dictionary<string, VirtualLineSegment>(System.StringComparer.Ordinal);
            foreach (var edge in edges)
            {
                // Stops run from the start node at t 0, through the sorted interior stops, to the
                // end node at t 1; each consecutive pair becomes one piece.
                var stops = new List<(float t, string id)> { (0f, edge.StartId) };
                edge.Stops.Sort((a, b) => a.t.CompareTo(b.t));
                stops.AddRange(edge.Stops);
                stops.Add((1f, edge.EndId));
                for (int s = 0; s < stops.Count - 1; s++)
                {
                    var from = stops[s];
                    var to = stops[s + 1];
                    // Equal neighbouring ids would make a piece from a node to itself.
                    if (from.id == to.id)
                        continue;
                    // Every stop id is in the graph: ends and touching nodes come from nodePoints,
                    // and crossings were added above.
                    var fromNode = intersectionGraph[from.id];
                    var toNode = intersectionGraph[to.id];
                    fromNode.AddNeighbor(to.id);
                    toNode.AddNeighbor(from.id);
                    var piece = new VirtualLineSegment(from.id, to.id, fromNode.ToVec2, toNode.ToVec2);
                    if (edge.Segment.IsCurved)
                    {
                        // A curved piece takes the sub-curve between its two parameters, but its
                        // end points are set to the node positions, since a crossing found on the
                        // polyline can lie slightly off the true curve.
                        var sub = SubCurve(edge.Segment, from.t, to.t);
                        piece.IsCurved = true;
                        piece.CurveP0 = new Vector3(fromNode.X, 0f, fromNode.Y);
                        piece.CurveP1 = sub[1];
                        piece.CurveP2 = sub[2];
                        piece.CurveP3 = new Vector3(toNode.X, 0f, toNode.Y);
                    }
                    // Pieces are keyed by InstanceKey; a later piece with the same key replaces
                    // the earlier one.
                    edgeSegments[piece.InstanceKey] = piece;
                }
            }

            // Connected parts of the arrangement; nodes without edges belong to none.
            var splitMaps = new Dictionary<string, Dictionary<string, SketchPlanePoint>>(System.StringComparer.Ordinal);
            var visited = new HashSet<string>(System.StringComparer.Ordinal);
            // Walking edges in ordinal key order means each part is keyed by the smallest key
            // among its edges, the first one whose start node is not yet visited.
            var sortedEdges = new List<ParentEdge>(edges);
            sortedEdges.Sort((a, b) => string.CompareOrdinal(a.Key, b.Key));
            foreach (var edge in sortedEdges)
            {
                if (visited.Contains(edge.StartId))
                    continue;
                var part = new Dictionary<string, SketchPlanePoint>(System.StringComparer.Ordinal);
                var stack = new Stack<string>();
                stack.Push(edge.StartId);
                visited.Add(edge.StartId);
                // Depth-first walk over the split links; nodes are marked when pushed, so none is
                // pushed twice.
                while (stack.Count > 0)
                {
                    string id = stack.Pop();
                    part[id] = intersectionGraph[id];
                    foreach (var nb in intersectionGraph[id].ConnectedNeighbors)
                    {
                        if (visited.Add(nb))
                            stack.Push(nb);
                    }
                }
                splitMaps[edge.Key] = part;
            }

            // With a constraint graph, the pieces and the parent segments are stored on it and its
            // dirty state is cleared; without one, only the returned maps carry the result.
            if (constraintGraph != null)
            {
                constraintGraph.UpdateIntersectionEdgeSegments(edgeSegments);
                var parentSegments = new List<VirtualLineSegment>(edges.Count);
                foreach (var edge in edges)
                    parentSegments.Add(edge.Segment);
                constraintGraph.CacheIntersectionState(parentSegments, null, 0f, 0f, 0f, 0);
                constraintGraph.ClearDirtyState();
            }

            return (intersectionGraph, splitMaps);
        }

        /// <summary>
        /// The closed polygons of one connected part (straight boundaries through its nodes).
        /// </summary>
        public static List<(List<string> polygonNodeIds, List<Vector3> hullPoints)> ExtractPolygonsFromFace(
            Dictionary<string, SketchPlanePoint> faceNodes, Dictionary<string, SketchPlanePoint> intersectionGraph, Matrix4x4 localToWorld)
        {
            // If either map is null the result is null. Otherwise faces are walked only over this
            // part's nodes, with no curve data and zero samples, so each polygon is the straight
            // outline through its node positions.
            if (faceNodes == null || intersectionGraph == null)
                return null;
            return ExtractFaces(intersectionGraph, faceNodes.Keys, null, localToWorld, 0);
        }

        /// <summary>
        /// The bounded faces of the whole arrangement; curved boundaries are sampled from the split
        /// edge segments (samplesPerCurve pieces per curved edge).
        /// </summary>
        public static List<(List<string> polygonNodeIds, List<Vector3> hullPoints)> ExtractPolygonsFromTopologyWithExactBoundary(
            Dictionary<string, SketchPlanePoint> intersectionGraph, Dictionary<string, VirtualLineSegment> edgeSegments, Matrix4x4 localToWorld, int samplesPerCurve)
        {
            if (intersectionGraph == null)
                return null;
            // The whole graph is walked; curved pieces from edgeSegments steer the neighbour order
            // and, when samplesPerCurve is at least 2, add points along the boundary.
            return ExtractFaces(intersectionGraph, intersectionGraph.Keys, edgeSegments, localToWorld, samplesPerCurve);
        }

        /// <summary>
        /// Moved nodes change the shape of their edges: the cached edge segments are rebuilt from
        /// the current node positions.
        /// </summary>
        public static void RefreshCachedLineSegmentsForMovedNodes(PlaneConstraintGraph constraintGraph,
            Dictionary<string, SketchSceneEdge> paintedEdges, Dictionary<string, CPoint> paintedCPoints)
        {
            // Only the parent segments are recached from the current node positions; the split
            // pieces and the dirty state stay as the last GetIntersectionGraphFrom call left them.
            if (constraintGraph == null || constraintGraph.NodePoints == null)
                return;
            var parentSegments = new List<VirtualLineSegment>();
            foreach (var edge in BuildParentEdges(constraintGraph.NodePoints))
                parentSegments.Add(edge.Segment);
            constraintGraph.CacheIntersectionState(parentSegments, null, 0f, 0f, 0f, 0);
        }

        private static List<ParentEdge> BuildParentEdges(Dictionary<string, SketchPlanePoint> nodePoints)
        {
            var edges = new List<ParentEdge>();
            var seen = new HashSet<string>(System.StringComparer.Ordinal);
            // Ids and each node's neighbours are visited in ordinal order, so the same nodes
            // always give edges in the same order.
            var ids = new List<string>(nodePoints.Keys);
            ids.Sort(System.StringComparer.Ordinal);
            foreach (var id in ids)
            {
                var node = nodePoints[id];
                var neighbors = new List<string>(node.ConnectedNeighbors);
                neighbors.Sort(System.StringComparer.Ordinal);
                foreach (var nb in neighbors)
                {
                    // Self links and links to nodes outside the map make no edge.
                    if (nb == id || !nodePoints.ContainsKey(nb))
                        continue;
                    // Start and end come from the generated edge id, not from the loop, so the
                    // edge's direction does not depend on which end is reached first; an edge
                    // whose primary id was already built is skipped.
                    var edgeId = GraphHashHelper.GenerateGraphEdgeId(id, nb);
                    if (!seen.Add(edgeId.PrimaryEdgeId))
                        continue;
                    var segment = new VirtualLineSegment(nodePoints[edgeId.StartNodeId], nodePoints[edgeId.EndNodeId]);
                    var samples = new List<Vector2>();
                    if (segment.IsCurved)
                    {
                        for (int i = 0; i <= CurveSamples; i++)
                        {
                            // Samples use the x and z of the 3D control points as the sketch's X
                            // and Y.
                            var p = BezierCurveHelper.BezierCurvePoint((float)i / CurveSamples, segment.CurveP0, segment.CurveP1, segment.CurveP2, segment.CurveP3);
                            samples.Add(new Vector2(p.x, p.z));
                        }
                    }
                    else
                    {
                        samples.Add(segment.StartNodePos);
                        samples.Add(segment.EndNodePos);
                    }
                    edges.Add(new ParentEdge { Key = edgeId.PrimaryEdgeId, StartId = edgeId.StartNodeId, EndId = edgeId.EndNodeId, Segment = segment, Samples = samples });
                }
            }
            return edges;
        }

        private static void AddStop(ParentEdge edge, float t, string id)
        {
            // The first parameter recorded for an id wins; later hits at the same node are
            // ignored.
            foreach (var stop in edge.Stops)
            {
                if (stop.id == id)
                    return;
            }
            if (id == edge.StartId || id == edge.EndId)
                return;
            edge.Stops.Add((t, id));
        }

        /// <summary>Crossings of two polylines, with the parameter of each along its polyline (0..1).</summary>
        private static List<(float ta, float tb, Vector2 pos)> IntersectPolylines(List<Vector2> a, List<Vector2> b)
        {
            var hits = new List<(float ta, float tb, Vector2 pos)>();
            // na and nb are piece counts: 1 for a straight edge, 16 for a curve.
            int na = a.Count - 1;
            int nb = b.Count - 1;
            for (int i = 0; i < na; i++)
            {
                for (int j = 0; j < nb; j++)
                {
                    if (!SegmentIntersection(a[i], a[i + 1], b[j], b[j + 1], out float u, out float v))
                        continue;
                    // Parameters are mapped onto the whole polyline, e.g. a hit halfway along
                    // piece 3 of 16 gives (3 + 0.5) / 16 ≈ 0.22.
                    float ta = (i + u) / na;
                    float tb = (j + v) / nb;
                    var pos = a[i] + (a[i + 1] - a[i]) * u;
                    // A crossing exactly at a shared sample point is found on both adjacent
                    // pieces, so hits within 0.0001 of one already kept are dropped.
                    bool duplicate = false;
                    foreach (var h in hits)
                    {
                        if ((h.pos - pos).sqrMagnitude < MergeDistanceSqr)
                        {
                            duplicate = true;
                            break;
                        }
                    }
                    if (!duplicate)
                        hits.Add((ta, tb, pos));
                }
            }
            return hits;
        }

        private static bool SegmentIntersection(Vector2 p, Vector2 p2, Vector2 q, Vector2 q2, out float u, out float v)
        {
            // Solves p + u·r = q + v·s with 2D cross products; u runs along p→p2 and v along q→q2.
            u = v = 0f;
            Vector2 r = p2 - p;
            Vector2 s = q2 - q;
            float denom = r.x * s.y - r.y * s.x;
            // Parallel pieces, collinear overlaps included, report no hit.
            if (Mathf.Abs(denom) < 1e-12f)
                return false;
            Vector2 qp = q - p;
            u = (qp.x * s.y - qp.y * s.x) / denom;
            v = (qp.x * r.y - qp.y * r.x) / denom;
            // The small tolerance lets a hit exactly at a piece end, such as a shared node, count
            // despite rounding.
            const float tol = 1e-6f;
            return u >= -tol && u <= 1f + tol && v >= -tol && v <= 1f + tol;
        }

        private static Vector3[] SubCurve(VirtualLineSegment segment, float t0, float t1)
        {
            // Splitting at t0 keeps the part after t0, and t1 is rescaled into it, e.g. t0 0.25
            // and t1 0.75 give (0.75 − 0.25) / 0.75 ≈ 0.667; the part before that point is the
            // piece.
            var right = BezierCurveHelper.DeCasteljauSplit(t0, segment.CurveP0, segment.CurveP1, segment.CurveP2, segment.CurveP3).rightCurve;
            // A t0 of 1 or more would divide by zero, so the local parameter falls back to 0.
            float local = t0 >= 1f ? 0f : (t1 - t0) / (1f - t0);
            return BezierCurveHelper.DeCasteljauSplit(local, right[0], right[1], right[2], right[3]).leftCurve;
        }

        /// <summary>
        /// Walks the faces of the planar graph over the given nodes: at each node the walk turns to
        /// the next edge clockwise from the one it came by, which traces bounded faces
        /// counter-clockwise (positive area) and the outer face clockwise. Dangling edges are pruned
        /// first, as no cycle runs through them.
        /// </summary>
        private static List<(List<string> polygonNodeIds, List<Vector3> hullPoints)> ExtractFaces(
            Dictionary<string, SketchPlanePoint> graph, IEnumerable<string> nodeIds, Dictionary<string, VirtualLineSegment> edgeSegments, Matrix4x4 localToWorld, int samplesPerCurve)
        {
            var result = new List<(List<string>, List<Vector3>)>();
            var adjacency = new Dictionary<string, HashSet<string>>(System.StringComparer.Ordinal);
            // Adjacency holds only nodes present in the graph and the links between them, added in
            // both directions so each link can be walked either way.
            foreach (var id in nodeIds)
            {
                if (graph.ContainsKey(id))
                    adjacency[id] = new HashSet<string>(System.StringComparer.Ordinal);
            }
            foreach (var id in adjacency.Keys)
            {
                foreach (var nb in graph[id].ConnectedNeighbors)
                {
                    if (nb != id && adjacency.ContainsKey(nb))
                    {
                        adjacency[id].Add(nb);
                        adjacency[nb].Add(id);
                    }
                }
            }

            // Nodes with fewer than two links are removed repeatedly, so a whole dangling chain
            // goes end by end; isolated nodes go too.
            bool pruned = true;
            while (pruned)
            {
                pruned = false;
                foreach (var id in new List<string>(adjacency.Keys))
                {
                    if (adjacency[id].Count >= 2)
                        continue;
                    foreach (var nb in adjacency[id])
                        adjacency[nb].Remove(id);
                    adjacency.Remove(id);
                    pruned = true;
                }
            }
            // Fewer than three nodes cannot hold a face, so the result is empty.
            if (adjacency.Count < 3)
                return result;

            // Curved pieces are looked up by "start|end" in their stored direction; LeavingAngle
            // and BuildHull also try the reverse key.
            var curves = new Dictionary<string, VirtualLineSegment>(System.StringComparer.Ordinal);
            if (edgeSegments != null)
            {
                foreach (var seg in edgeSegments.Values)
                {
                    if (seg.IsCurved)
                        curves[seg.StartNodeId + "|" + seg.EndNodeId] = seg;
                }
            }

            // Neighbours of each node in counter-clockwise order of their leaving direction.
            var ordered = new Dictionary<string, List<string>>(System.StringComparer.Ordinal);
            foreach (var kvp in adjacency)
            {
                var origin = graph[kvp.Key].ToVec2;
                var sortedNeighbours = new List<string>(kvp.Value);
                // Sorting by ascending atan2 angle orders neighbours counter-clockwise from −π;
                // equal angles fall back to ordinal id order.
                sortedNeighbours.Sort((x, y) =>
                {
                    int c = LeavingAngle(kvp.Key, x, origin, graph, curves).CompareTo(LeavingAngle(kvp.Key, y, origin, graph, curves));
                    return c != 0 ? c : string.CompareOrdinal(x, y);
                });
                ordered[kvp.Key] = sortedNeighbours;
            }

            var usedHalfEdges = new HashSet<string>(System.StringComparer.Ordinal);
            var startIds = new List<string>(ordered.Keys);
            startIds.Sort(System.StringComparer.Ordinal);
            // Each half-edge u→v is used by one face walk only; fixed orders of start ids and
            // first steps make the faces come out in the same order.
            foreach (var startId in startIds)
            {
                foreach (var firstNext in ordered[startId])
                {
                    if (usedHalfEdges.Contains(startId + "|" + firstNext))
                        continue;
                    var face = new List<string>();
                    string u = startId;
                    string v = firstNext;
                    int guard = 0;
                    // From half-edge u→v the walk leaves v by the neighbour just before u in v's
                    // counter-clockwise list. It stops on reaching a half-edge already used,
                    // normally its own first one, and the guard caps it at 100000 steps.
                    while (usedHalfEdges.Add(u + "|" + v) && guard++ < 100000)
                    {
                        face.Add(u);
                        var around = ordered[v];
                        int index = around.IndexOf(u);
                        // Adding around.Count before the modulo wraps index 0 to the last
                        // neighbour; u is always in v's list because adjacency and pruning are
                        // symmetric.
                        string w = around[(index - 1 + around.Count) % around.Count];
                        u = v;
                        v = w;
                    }
                    // Walks of fewer than three nodes give no polygon.
                    if (face.Count < 3)
                        continue;
                    var hull = BuildHull(face, graph, curves, localToWorld, samplesPerCurve, out float area);
                    // Faces with area of at most 1e-7, the outer face among them, are dropped only
                    // after their half-edges are marked used.
                    if (area <= MinFaceArea)
                        continue;
                    result.Add((face, hull));
                }
            }
            return result;
        }

        private static float LeavingAngle(string fromId, string toId, Vector2 origin, Dictionary<string, SketchPlanePoint> graph, Dictionary<string, VirtualLineSegment> curves)
        {
            // Straight links use the direction to the neighbour. For a curve, a point 5% along
            // from this node's end stands in for the tangent, so a curve that bends away from its
            // chord is ordered by where it actually leaves.
            Vector2 direction = graph[toId].ToVec2 - origin;
            if (curves.TryGetValue(fromId + "|" + toId, out var seg))
            {
                var p = BezierCurveHelper.BezierCurvePoint(0.05f, seg.CurveP0, seg.CurveP1, seg.CurveP2, seg.CurveP3);
                direction = new Vector2(p.x, p.z) - origin;
            }
            else if (curves.TryGetValue(toId + "|" + fromId, out seg))
            {
                // When the curve is stored from the neighbour to this node, this node's end is at
                // t 1, so the point at 0.95 is used.
                var p = BezierCurveHelper.BezierCurvePoint(0.95f, seg.CurveP0, seg.CurveP1, seg.CurveP2, seg.CurveP3);
                direction = new Vector2(p.x, p.z) - origin;
            }
            // Radians in (−π, π], compared only to order the neighbours.
            return Mathf.Atan2(direction.y, direction.x);
        }

        private static List<Vector3> BuildHull(List<string> face, Dictionary<string, SketchPlanePoint> graph, Dictionary<string, VirtualLineSegment> curves,
            Matrix4x4 localToWorld, int samplesPerCurve, out float signedArea)
        {
            var local = new List<Vector2>();
            // Each face node adds its own position, then the interior samples of the edge to the
            // next node, wrapping from the last node back to the first.
            for (int i = 0; i < face.Count; i++)
            {
                string a = face[i];
                string b = face[(i + 1) % face.Count];
                local.Add(graph[a].ToVec2);
                // Below 2 samples no curve points are added and the outline is straight.
                if (samplesPerCurve < 2)
                    continue;
                bool reverse = false;
                if (!curves.TryGetValue(a + "|" + b, out var seg))
                {
                    if (!curves.TryGetValue(b + "|" + a, out seg))
                        continue;
                    reverse = true;
                }
                // With samplesPerCurve 4 this adds t 0.25, 0.5 and 0.75, run as 0.75, 0.5, 0.25
                // when the curve is stored the other way.
                for (int step = 1; step < samplesPerCurve; step++)
                {
                    float t = (float)step / samplesPerCurve;
                    if (reverse)
                        t = 1f - t;
                    var p = BezierCurveHelper.BezierCurvePoint(t, seg.CurveP0, seg.CurveP1, seg.CurveP2, seg.CurveP3);
                    local.Add(new Vector2(p.x, p.z));
                }
            }

            // Shoelace formula over all outline points, curve samples included, in sketch X/Y; the
            // sign gives the walk direction used to drop the outer face.
            signedArea = 0f;
            for (int i = 0; i < local.Count; i++)
            {
                var p = local[i];
                var q = local[(i + 1) % local.Count];
                signedArea += p.x * q.y - q.x * p.y;
            }
            signedArea *= 0.5f;

            var hull = new List<Vector3>(local.Count);
            foreach (var p in local)
                hull.Add(localToWorld.MultiplyPoint3x4(new Vector3(p.x, 0f, p.y)));
            return hull;
        }
    }
}

/*
 * Builds small plane constraint graphs by hand and checks two things: that drawn edges are split
 * where they cross and walked into closed polygons, and that distance constraints and prepared
 * moves reposition points. Polygons runs the steps in the order they need: the intersection graph
 * is computed from the node points, stored back on the graph, and only then are polygons extracted
 * from the stored intersection graph and its edge segments.
 */
using System.Collections.Generic;
using System.Linq;
using Sketch.Core;
using Sketch.Helper;
using UnityEngine;
using Xunit;

namespace Tests.Sketch
{
    /// <summary>
    /// J62/J63: the drawn edges of a surface graph become closed polygons (intersection graph, face
    /// walk), and the constraint graph moves points to satisfy constraints.
    /// </summary>
    public class SurfaceGraphTests
    {
        static PlaneConstraintGraph Graph(params (string id, float x, float y)[] nodes)
        {
            var graph = new PlaneConstraintGraph();
            foreach (var (id, x, y) in nodes)
                graph.TryAddNode(new GraphSketchNode { UniqueID = id, X = x, Y = y });
            return graph;
        }

        static void Edge(PlaneConstraintGraph graph, string a, string b)
        {
            // Each end records the other, so every edge is linked from both of its nodes.
            graph.NodePoints[a].AddNeighbor(b);
            graph.NodePoints[b].AddNeighbor(a);
        }

        static List<(List<string> polygonNodeIds, List<Vector3> hullPoints)> Polygons(PlaneConstraintGraph graph)
        {
            var result = GraphNodeHelper.GetIntersectionGraphFrom(graph.NodePoints, graph);
            graph.UpdateIntersectionGraph(result.Item1, result.Item2);
            // The identity matrix keeps the plane coordinates as they are; 12 is the sampling
            // argument the curved-edge test depends on.
            return GraphNodeHelper.ExtractPolygonsFromTopologyWithExactBoundary(graph.IntersectionGraph, graph.IntersectionEdgeSegments, Matrix4x4.identity, 12);
        }

        [Fact]
        public void ClosedRectangleBecomesOnePolygonWithItsCorners()
        {
            var graph = Graph(("a", 0, 0), ("b", 4, 0), ("c", 4, 3), ("d", 0, 3));
            Edge(graph, "a", "b"); Edge(graph, "b", "c"); Edge(graph, "c", "d"); Edge(graph, "d", "a");

            var polygons = Polygons(graph);

            var polygon = Assert.Single(polygons);
            Assert.Equal(new[] { "a", "b", "c", "d" }, polygon.polygonNodeIds.OrderBy(x => x));
            // Hull points are 3D: a node's plane Y becomes Z, so corner c at (4, 3) appears as (4,
            // 0, 3).
            Assert.Contains(new Vector3(4, 0, 3), polygon.hullPoints);
            Assert.Single(graph.IntersectionSplitMaps);
        }

        [Fact]
        public void LineAcrossASquareSplitsItIntoTwoPolygonsAtStableIntersectionIds()
        {
            var graph = Graph(("a", 0, 0), ("b", 4, 0), ("c", 4, 4), ("d", 0, 4), ("e", 2, -1), ("f", 2, 5));
            Edge(graph, "a", "b"); Edge(graph, "b", "c"); Edge(graph, "c", "d"); Edge(graph, "d", "a"); Edge(graph, "e", "f");

            var polygons = Polygons(graph);

            Assert.Equal(2, polygons.Count);
            Assert.All(polygons, p => Assert.Equal(4, p.polygonNodeIds.Count));
            // Line e-f crosses edge a-b at (2, 0); that crossing gets the id "Int-a-b-0", built
            // from the crossed edge's ends and an index. Each half of the square then has two
            // corners and two crossing points, hence four ids per polygon.
            Assert.Contains("Int-a-b-0", graph.IntersectionGraph.Keys);
            Assert.Equal(new Vector2(2, 0), graph.IntersectionGraph["Int-a-b-0"].ToVec2);
        }

        [Fact]
        public void OpenPolylineAndDanglingEdgesMakeNoPolygon()
        {
            var graph = Graph(("a", 0, 0), ("b", 4, 0), ("c", 4, 3), ("x", 6, 0));
            Edge(graph, "a", "b"); Edge(graph, "b", "c"); Edge(graph, "b", "x");

            // Edges a-b-c never return to a, and b-x hangs off b, so the walk closes no loop.
            Assert.Empty(Polygons(graph));
        }

        [Fact]
        public void CurvedEdgeBoundaryIsSampledAlongTheCurve()
        {
            var graph = Graph(("a", 0, 0), ("b", 4, 0), ("c", 2, 2));
            Edge(graph, "a", "b"); Edge(graph, "b", "c"); Edge(graph, "c", "a");
            ((GraphSketchNode)graph.NodePoints["a"]).AddOrUpdateEdgeInfo("b", new global::DataModel.SerializableVector3(1, 0, -2));
            ((GraphSketchNode)graph.NodePoints["b"]).AddOrUpdateEdgeInfo("a", new global::DataModel.SerializableVector3(-1, 0, -2));

            var polygon = Assert.Single(Polygons(graph));

            // The count is three corners plus 11 points sampled along the curved edge.
            Assert.Equal(3 + 11, polygon.hullPoints.Count);
            Assert.True(polygon.hullPoints.Min(p => p.z) < -1f);
        }

        [Fact]
        public void DistanceConstraintMovesTheTargetPointAndRefusesAZeroOffset()
        {
            var graph = Graph(("a", 2, 0), ("b", 5, 0), ("c", 2, 3));

            // The X distance of 4 is kept from a (x = 2), so the target b moves from x = 5 to x =
            // 6.
            Assert.True(graph.TryAddConstraint("a", "b", PointConstraintType.Dist_X, 4f));
            Assert.True(((SketchPlanePoint)graph.NodePoints["b"]).ConfirmPreparedMove(out var moved));
            Assert.Equal(new Vector2(6, 0), moved);

            // c has the same X as a, so the offset is zero and the constraint is refused; a point
            // paired with itself is refused too.
            Assert.False(graph.TryAddConstraint("a", "c", PointConstraintType.Dist_X, 1f));
            Assert.False(graph.TryAddConstraint("a", "a", PointConstraintType.Dist_Y, 1f));
        }

        [Fact]
        public void AnXDistanceIsAddedToAPairThatAlreadyKeepsItsYDistance()
        {
            var graph = Graph(("a", 2, 0), ("b", 5, 3));

            Assert.True(graph.TryAddConstraint("a", "b", PointConstraintType.Dist_Y, 3f));
            // The Y distance of 3 still holds, so b moves from (5, 3) to (6, 3).
            Assert.True(graph.TryAddConstraint("a", "b", PointConstraintType.Dist_X, 4f));
            Assert.True(((SketchPlanePoint)graph.NodePoints["b"]).ConfirmPreparedMove(out var moved));
            Assert.Equal(new Vector2(6, 3), moved);
        }

        [Fact]
        public void AMoveRefusedOnItsYAxisPreparesNoPartOfIt()
        {
            var point = (SketchPlanePoint)Graph(("a", 0, 0)).NodePoints["a"];

            Assert.True(point.TryPrepareMove(new Vector2(0, 2)));
            // Refusing the second move keeps none of it, not even its X part; confirming yields
            // the first prepared move, (0, 2).
            Assert.False(point.TryPrepareMove(new Vector2(3, 1)));
            Assert.True(point.ConfirmPreparedMove(out var moved));
            Assert.Equal(new Vector2(0, 2), moved);
        }
    }
}

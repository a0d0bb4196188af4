/*
 * Draws shapes on the ground plane of a new sketch with the 2D tools, by drags and by clicks at
 * world points. It then reads the current surface's generated closed polygons and checks their
 * control-point counts and their outline. Outline transforms a polygon's mesh vertices into world
 * space, boxes them, and rounds the box to thousandths, so exact comparisons on x and z hold for
 * the rectangle and triangle. The line test instead counts the scene edges under the surface after
 * its panel's finish button ends a line.
 */
using System.Linq;
using Sketch.Components;
using Sketch.Core;
using UnityEngine;
using Xunit;

namespace Tests.Sketch
{
    /// <summary>J62: shapes drawn on a surface with the mouse become polygon shapes with their outline.</summary>
    public class DrawingTests
    {
        [Fact]
        public void ADraggedRectangleBecomesAPolygonWithItsFourCorners()
        {
            SketchHarness.OpenNewSketch();
            SketchHarness.BeginSketchOnGroundPlane();
            SketchHarness.Tool2D("Rectangle");
            // The drag runs from (-2,0,-1) through (0,0,0) to (2,0,1), so the rectangle's opposite
            // corners are the start and end points.
            SketchHarness.Drag(new Vector3(-2, 0, -1), new Vector3(0, 0, 0), new Vector3(2, 0, 1));

            var surface = DrawingManager.CurrentSketchSurface;
            var polygon = Assert.Single(surface.GeneratedClosedPolygonShapes.Values);
            var outline = Outline(polygon);
            // A rectangle lying on the ground plane has a box whose x and z limits are exactly its
            // corners: x from -2 to 2, z from -1 to 1.
            Assert.Equal((-2f, -1f, 2f, 1f), (outline.min.x, outline.min.z, outline.max.x, outline.max.z));
            Assert.Equal(4, polygon.controlPoints.Count);
        }

        [Fact]
        public void AClosedPolylineBecomesATriangle()
        {
            SketchHarness.OpenNewSketch();
            SketchHarness.BeginSketchOnGroundPlane();
            SketchHarness.Tool2D("Line");
            // Three distinct points followed by a click back on the first close the line into a
            // triangle spanning x 0..3 and z 0..2, with three control points.
            foreach (var p in new[] { new Vector3(0, 0, 0), new Vector3(3, 0, 0), new Vector3(0, 0, 2), new Vector3(0, 0, 0) })
            {
                SketchHarness.Click(p);
                EngineLoop.RunFor(0.5f);
            }
            var surface = DrawingManager.CurrentSketchSurface;
            var polygon = Assert.Single(surface.GeneratedClosedPolygonShapes.Values);
            var outline = Outline(polygon);
            Assert.Equal((0f, 0f, 3f, 2f), (outline.min.x, outline.min.z, outline.max.x, outline.max.z));
            Assert.Equal(3, polygon.controlPoints.Count);
        }

        [Fact]
        public void AnOpenLineOfThreePointsIsEndedByItsPanelsFinishButton()
        {
            SketchHarness.OpenNewSketch();
            SketchHarness.BeginSketchOnGroundPlane();
            SketchHarness.Tool2D("Line");
            const string finish = SketchHarness.Canvas + "SketchView/ToolBarLeft/SideDrawer/LinePanel/FinishRow/FinishButton";
            // The finish button exists only while an open line is being drawn, so FindPath finds
            // nothing before the first point.
            Assert.Null(Player.Commands.FindPath(finish));
            foreach (var p in new[] { new Vector3(0, 0, 0), new Vector3(3, 0, 0), new Vector3(3, 0, 2) })
            {
                SketchHarness.Click(p);
                EngineLoop.RunFor(0.5f);
            }
            Assert.NotNull(Player.Commands.FindPath(finish));
            // Clicking finish ends the line without closing it, so none of the points joins back
            // to the first.
            SketchHarness.Line("click " + finish);
            // The line is ended: the finish hidden again, and the next point starts a new line (no edge from the last).
            Assert.Null(Player.Commands.FindPath(finish));
            SketchHarness.Click(new Vector3(-2, 0, 2));
            EngineLoop.RunFor(0.5f);
            // Three points give two edges. If the line had carried on, the click at (-2,0,2) would
            // have added a third.
            Assert.Equal(2, DrawingManager.CurrentSketchSurface.GetComponentsInChildren<SketchSceneEdge>().Length);
        }

        [Fact]
        public void APolygonDraggedWithSixSidesPickedIsAHexagon()
        {
            SketchHarness.OpenNewSketch();
            SketchHarness.BeginSketchOnGroundPlane();
            SketchHarness.Tool2D("Polygon");
            // Its panel shows its side counts alone: no button (it has no use for one), no empty title or message.
            var panel = Player.Commands.FindPath(SketchHarness.Canvas + "SketchView/ToolBarLeft/SideDrawer/PolygonPanel");
            // The panel must hold neither buttons nor text, only its side-count control.
            Assert.Empty(panel.GetComponentsInChildren<UnityEngine.UI.Button>());
            Assert.Empty(panel.GetComponentsInChildren<TMPro.TMP_Text>());
            // The side count is chosen before the drag, so the polygon is built with 6 corners.
            SketchHarness.Line("pick " + SketchHarness.Canvas + "SketchView/ToolBarLeft/SideDrawer/PolygonPanel/PropertyPanel/NumberOfSides 6");
            SketchHarness.Drag(new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(2, 0, 0));
            var polygon = Assert.Single(DrawingManager.CurrentSketchSurface.GeneratedClosedPolygonShapes.Values);
            Assert.Equal(6, polygon.controlPoints.Count);
        }

        [Fact]
        public void APolygonDraggedAfterAClickWithNoDragIsCentredWhereItsDragBegan()
        {
            SketchHarness.OpenNewSketch();
            SketchHarness.BeginSketchOnGroundPlane();
            SketchHarness.Tool2D("Polygon");
            SketchHarness.Line("pick " + SketchHarness.Canvas + "SketchView/ToolBarLeft/SideDrawer/PolygonPanel/PropertyPanel/NumberOfSides 6");
            // A click with no drag draws nothing and leaves no centre behind for the next shape.
            SketchHarness.Click(new Vector3(3, 0, 2));
            SketchHarness.Drag(new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(2, 0, 0));
            var outline = Outline(Assert.Single(DrawingManager.CurrentSketchSurface.GeneratedClosedPolygonShapes.Values));
            // The drag starts at the origin and ends 2 away, so the centre is (0,0) and the
            // asserted width of 4 is twice that distance.
            Assert.Equal((0f, 0f, 4f), (outline.center.x, outline.center.z, outline.size.x));
        }

        [Fact]
        public void ADraggedCircleBecomesARoundPolygon()
        {
            SketchHarness.OpenNewSketch();
            SketchHarness.BeginSketchOnGroundPlane();
            SketchHarness.Tool2D("Circle");
            // The circle is centred at the drag's start (1,0,1) and reaches the end (3,0,1), a
            // radius of 2 and so a width of 4. The checks allow a tenth of slack for the polygon's
            // corners.
            SketchHarness.Drag(new Vector3(1, 0, 1), new Vector3(2, 0, 1), new Vector3(3, 0, 1));
            var surface = DrawingManager.CurrentSketchSurface;
            var polygon = Assert.Single(surface.GeneratedClosedPolygonShapes.Values);
            var outline = Outline(polygon);
            Assert.Equal(1f, outline.center.x, 1);
            Assert.Equal(1f, outline.center.z, 1);
            Assert.Equal(4f, outline.size.x, 1);
        }

        /// <summary>The world box of the polygon's mesh (its outline on the surface).</summary>
        static Bounds Outline(PolygonShape polygon)
        {
            // The mesh is in local space, so each vertex goes through the polygon's transform to
            // compare with world points. An empty mesh would throw on vertices[0].
            var vertices = polygon.AttachedMeshFilter.sharedMesh.vertices.Select(v => polygon.transform.TransformPoint(v)).ToArray();
            // The box starts from a real vertex with zero size, so it never takes in the origin
            // the way a default Bounds would.
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (var v in vertices) b.Encapsulate(v);
            // Setting min and max recomputes the centre and size, so those also come from the
            // rounded limits.
            b.min = Round(b.min); b.max = Round(b.max);
            return b;
        }

        /// <summary>
        /// Rounds each component to three decimals. For example, -1.99996 becomes -2, which lets
        /// tuple equality match the whole-number corners.
        /// </summary>
        static Vector3 Round(Vector3 v) { return new Vector3(Mathf.Round(v.x * 1000) / 1000, Mathf.Round(v.y * 1000) / 1000, Mathf.Round(v.z * 1000) / 1000); }
    }
}

using System.Linq;
using CyneRa.Legacy;
using UnityEngine;
using Xunit;

namespace Tests.LegacyEditor
{
    /// <summary>J44: a shape drawn freehand in the shape drawer becomes its outline and, done, a mesh.</summary>
    public class CustomShapeTests
    {
        [Fact]
        public void AStrokeDrawnFreehandBecomesTheShapeOutline()
        {
            DrawCircle();
            // The stroke is closed into an outline through its samples, which the drawer fills.
            Assert.True(EngineLoop.RunUntil(() => RuntimeEditor.Instance.GetRageCurve().points.Length >= 20, 10), EditorScenes.Report());
            var curve = RuntimeEditor.Instance.GetRageCurve();
            // Drawn round a circle, the outline's points stand round its centre at one distance.
            var centroid = curve.points.Aggregate(Vector3.zero, (sum, p) => sum + p.point) / curve.points.Length;
            var radii = curve.points.Select(p => Vector2.Distance(p.point, centroid)).ToList();
            Assert.True(radii.Min() > 0.9f * radii.Max(), string.Join(", ", radii));
        }

        /// <summary>
        /// Done drawing: the filled outline becomes a mesh, which goes on to the capture step before the drawer keeps it. The one-piece check asks the MCut
        /// library, which is missing (its controller never started), so the mesh goes through the editor's own
        /// fallback, geometry3Sharp's largest connected piece.
        /// </summary>
        [Fact]
        public void TheDrawnOutlineBecomesAMeshInTheShapeStore()
        {
            DrawCircle();
            // In draw-only mode letting go of the stroke is "done": the drawer saves the shape.
            EngineLoop.Frames(10);

            Assert.False(MCut_Dotnet.MCutController.HasInitialized);
            var mesh = ShapeCapture.Instance.CurrentMesh;
            Assert.True(mesh != null, EditorScenes.Report());
            Assert.True(mesh.vertices.Length > 20 && mesh.triangles.Length > 20 * 3, mesh.vertices.Length + " " + mesh.triangles.Length);
            Assert.All(mesh.triangles, i => Assert.InRange(i, 0, mesh.vertices.Length - 1));
            Assert.True(mesh.isInDrawer);
            // The new shape has gone on to the capture step, where it gets its picture and price.
            Assert.True(ShapeCapture.Instance.rootPanel.activeSelf);
        }

        static void DrawCircle()
        {
            EditorScenes.Open();
            EditorScenes.NewDesign();
            ShapePanelManager.Instance.drawButton.ChangeSelection(true);
            ShapeEditor.Instance.CreateOrEditShape(true);
            EngineLoop.Frames(2);
            Assert.True(ShapeEditor.Instance.drawShape);

            // A stroke round a circle on the screen: press, drag round to just short of the start, release.
            var centre = new Vector2(Screen.width / 2f, Screen.height / 2f);
            var input = DesktopInputManager.Instance;
            var previous = centre + new Vector2(100, 0);
            input.OnMouse1Down(previous, 0);
            EngineLoop.Frames(1);
            for (int i = 1; i < 24; i++)
            {
                var angle = i * Mathf.PI * 2f / 24f;
                var point = centre + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * 100f;
                input.OnDrag(point, point - previous);
                previous = point;
                EngineLoop.Frames(1);
            }
            input.OnMouse1Up(previous, 0);
        }
    }
}

using System.Linq;
using CyneRa.Legacy;
using UnityEngine;
using Xunit;

namespace Tests.LegacyEditor
{
    /// <summary>J44: a shape drawn freehand in the shape drawer becomes its outline (turning it into a mesh needs the MCut library).</summary>
    public class CustomShapeTests
    {
        [Fact]
        public void AStrokeDrawnFreehandBecomesTheShapeOutline()
        {
            EditorScenes.Open();
            EditorScenes.NewDesign();
            ShapePanelManager.Instance.drawButton.ChangeSelection(true);
            ShapeEditor.Instance.CreateOrEditShape(true);
            EngineLoop.Frames(2);
            Assert.True(ShapeEditor.Instance.drawShape);

            // A stroke round a circle on the screen: press, drag, release.
            var centre = new Vector2(Screen.width / 2f, Screen.height / 2f);
            var input = DesktopInputManager.Instance;
            var previous = centre + new Vector2(100, 0);
            input.OnMouse1Down(previous, 0);
            EngineLoop.Frames(1);
            for (int i = 1; i <= 24; i++)
            {
                var angle = i * Mathf.PI * 2f / 24f;
                var point = centre + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * 100f;
                input.OnDrag(point, point - previous);
                previous = point;
                EngineLoop.Frames(1);
            }
            input.OnMouse1Up(previous, 0);
            EngineLoop.Frames(10);
            // The stroke is closed into an outline through its samples, which the drawer fills.
            var curve = RuntimeEditor.Instance.GetRageCurve();
            Assert.True(curve.points.Length >= 20, "points " + curve.points.Length + "\n" + EditorScenes.Report());
            // Drawn round a circle, the outline's points stand round its centre at one distance.
            var centroid = curve.points.Aggregate(Vector3.zero, (sum, p) => sum + p.point) / curve.points.Length;
            var radii = curve.points.Select(p => Vector2.Distance(p.point, centroid)).ToList();
            Assert.True(radii.Min() > 0.9f * radii.Max(), string.Join(", ", radii));
        }
    }
}

using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyneRa.Legacy;
using UnityEngine;
using Xunit;

namespace Tests.LegacyEditor
{
    /// <summary>J44: a shape drawn freehand in the shape drawer becomes its outline, a mesh, and, captured, a shape of the drawer.</summary>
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
        /// Done drawing: the filled outline becomes a mesh, which goes on to the capture step (the MCut library's one-piece check
        /// finds it one piece). The capture's next button keeps it in the drawer under the title typed and puts it on the canvas,
        /// standing on the platform.
        /// </summary>
        [Fact]
        public void TheDrawnOutlineIsCapturedIntoTheDrawerAndOntoTheCanvas()
        {
            DrawCircle();
            // In draw-only mode letting go of the stroke is "done": the drawer saves the shape.
            EngineLoop.Frames(10);

            var mesh = ShapeCapture.Instance.CurrentMesh;
            Assert.True(mesh != null, EditorScenes.Report());
            Assert.True(mesh.vertices.Length > 20 && mesh.triangles.Length > 20 * 3, mesh.vertices.Length + " " + mesh.triangles.Length);
            Assert.All(mesh.triangles, i => Assert.InRange(i, 0, mesh.vertices.Length - 1));
            Assert.True(ShapeCapture.Instance.rootPanel.activeSelf);

            // Its price, 3 to start with: two more and one less.
            foreach (var line in new[] { "type SocialManagers/ShapeCapture/titleInput Moon", "click SocialManagers/ShapeCapture/rootPanel/AddPriceButton",
                                         "click SocialManagers/ShapeCapture/rootPanel/AddPriceButton", "click SocialManagers/ShapeCapture/rootPanel/MinusPriceButton",
                                         "click SocialManagers/ShapeCapture/rootPanel/NextButton" })
                Player.Commands.Run(line);
            EngineLoop.Frames(30);
            Assert.False(ShapeCapture.Instance.rootPanel.activeSelf, EditorScenes.Report());
            Assert.Equal(("Moon", 4), (MeshManager.Instance.GetMeshData(mesh.uniqueID).meshName, MeshManager.Instance.GetMeshData(mesh.uniqueID).cost));
            Assert.True(File.Exists(MakerAssets.PATH_MESHES + mesh.uniqueID + ".msh") && File.Exists(MakerAssets.PATH_MESHES + mesh.uniqueID + ".png"));
            var drawn = ShapeManager.Instance.shapeCanvas.ShapesInCanvas.Single().GetComponent<ViewShape>();
            Assert.Equal(mesh.uniqueID, drawn.dataModelMesh.uniqueID);
            // Its base on the platform (z 0; up is -z): none of it below.
            Assert.Equal(0f, drawn.GetWorldBounds().max.z, 2);
            Assert.Equal(string.Empty, EditorScenes.Report());
        }

        /// <summary>
        /// With the advanced options shown the drawn outline stays to be worked on: its curves' handles shown, the grid snapped to and
        /// sized (pressed and typed), its picked point made sharp and smooth, deleted twice (undone and redone), and drawn anew (after a yes).
        /// </summary>
        [Fact]
        public void TheAdvancedOptionsKeepTheOutlineToAdjustSnapDeleteAndDrawAnew()
        {
            const string Options = "click StartRoot/ShapePanel/panelEditor/advancedOptions/";
            DrawCircle(false, false, "click StartRoot/ShapePanel/panelEditor/buttonAdvancedOptions");
            EngineLoop.Frames(10);
            var editor = ShapeEditor.Instance;
            Assert.True(editor.advancedOptions.activeSelf);
            Assert.Null(ShapeCapture.Instance.CurrentMesh);
            int points = RuntimeEditor.Instance.GetPointCount();
            Assert.True(points >= 20, EditorScenes.Report());

            // Adjusting the curves is on with the points' handles; pressed, both go off (and on again below).
            Assert.True(editor.adjustCurvesButton.isSelected && editor.showControlPoints);
            Player.Commands.Run(Options + "adjustCurvesButton");
            Assert.False(editor.adjustCurvesButton.isSelected || editor.showControlPoints);
            foreach (var line in new[] { "adjustCurvesButton", "toggleSnapToGrid", "buttonIncreaseGridSize", "buttonIncreaseGridSize", "buttonDecreaseGridSize", "buttonPointDelete" })
                Player.Commands.Run(Options + line);
            Assert.Equal((true, true, 20), (editor.showControlPoints, editor.snapToGrid, editor.gridSize));
            // The grid shown, tiled to the size typed (with no fault).
            Player.Commands.Run("type StartRoot/ShapePanel/panelEditor/advancedOptions/gridSizeInput 30");
            var grid = RuntimeEditor.Instance.grid;
            Assert.Equal((true, grid.transform.localScale.x / 30), (grid.activeSelf, grid.GetComponentInChildren<MeshRenderer>().material.mainTextureScale.x));
            Assert.Equal(string.Empty, EditorScenes.Report());
            Assert.Equal(points - 1, RuntimeEditor.Instance.GetPointCount());
            // The point picked made sharp, then smooth (the other button let go).
            var picked = RuntimeEditor.Instance.GetRageCurve().points[RuntimeEditor.Instance.GetActiveControlIndex()];
            Player.Commands.Run(Options + "buttonPointSharp");
            Assert.Equal((false, true, false), (picked.natural, editor.buttonPointSharp.isSelected, editor.buttonPointSmooth.isSelected));
            Player.Commands.Run(Options + "buttonPointSmooth");
            Assert.Equal((true, false), (picked.natural, editor.buttonPointSharp.isSelected));
            // A second point deleted; the four edits undone (both points back), then redone (each point's widgets with it).
            Player.Commands.Run(Options + "buttonPointDelete");
            for (int i = 0; i < 4; i++) { Player.Commands.Run("click StartRoot/ShapePanel/panelEditor/undoButton"); EngineLoop.Frame(); }
            Assert.Equal(points, RuntimeEditor.Instance.GetPointCount());
            for (int i = 0; i < 4; i++) { Player.Commands.Run("click StartRoot/ShapePanel/panelEditor/redoButton"); EngineLoop.Frame(); }
            EngineLoop.Frames(2);
            Assert.Equal((points - 2, 4 * (points - 2)), (RuntimeEditor.Instance.GetPointCount(), RuntimeEditor.Instance.mainAnchor.childCount));
            Player.Commands.Run(Options + "buttonDrawNew");
            Player.Commands.Run("click ReferenceManagerSplash/popupHighRoot/PopupYesNo/buttonLeft");
            EngineLoop.Frames(5);
            Assert.True(RuntimeEditor.Instance.GetPointCount() <= 4, RuntimeEditor.Instance.GetPointCount() + " " + EditorScenes.Report());
        }

        /// <summary>
        /// With the advanced options shown the outline is left by the drawer's cancel, which asks first (no: kept to work on), or kept by
        /// its finish: made a mesh, captured and put in the design as a stroke is without the options.
        /// </summary>
        [Fact]
        public void TheAdvancedOutlineIsKeptByFinishAfterACancelAnsweredNo()
        {
            DrawCircle(false, false, "click StartRoot/ShapePanel/panelEditor/buttonAdvancedOptions");
            EngineLoop.Frames(10);
            Player.Commands.Run("click StartRoot/ShapePanel/panelEditor/CancelButton");
            Player.Commands.Run("click ReferenceManagerSplash/popupHighRoot/PopupYesNo/buttonRight");
            Assert.True(ShapeEditor.IsShapeEditorEnabled && ShapeCapture.Instance.CurrentMesh == null, EditorScenes.Report());
            Player.Commands.Run("click StartRoot/ShapePanel/panelEditor/FinishButton");
            EngineLoop.Frames(10);
            Assert.False(ShapeEditor.IsShapeEditorEnabled);
            Assert.True(ShapeCapture.Instance.rootPanel.activeSelf && ShapeCapture.Instance.CurrentMesh.triangles.Length > 20 * 3, EditorScenes.Report());
            Player.Commands.Run("click SocialManagers/ShapeCapture/rootPanel/NextButton");
            EngineLoop.Frames(30);
            Assert.Equal(ShapeCapture.Instance.CurrentMesh.uniqueID, ShapeManager.Instance.shapeCanvas.ShapesInCanvas.Single().GetComponent<ViewShape>().dataModelMesh.uniqueID);
            Assert.Equal(string.Empty, EditorScenes.Report());
        }

        /// <summary>The drawer's buttons are in the panel its draw button shows: none before draw (a press on the advanced options finds nothing), shown by draw, hidden by draw again.</summary>
        [Fact]
        public void TheDrawButtonShowsAndHidesTheDrawersButtons()
        {
            EditorScenes.SignInAndStartShaper();
            var parts = new[] { ShapeEditor.Instance.buttonAdvancedOptions.gameObject, ShapeEditor.Instance.undoButton.gameObject };
            Player.Commands.Run("click StartRoot/ShapePanel/panelEditor/buttonAdvancedOptions");
            Assert.DoesNotContain(parts, part => part.activeInHierarchy);
            Player.Commands.Run("click StartRoot/ShapePanel/drawButton");
            Assert.All(parts, part => Assert.True(part.activeInHierarchy));
            // The advanced options' label says they are off until they are turned on.
            Assert.Equal("Pro tools off", ShapeEditor.Instance.advancedOptionsLabel.text);
            Player.Commands.Run("click StartRoot/ShapePanel/panelEditor/buttonAdvancedOptions");
            Assert.Equal("Pro tools on", ShapeEditor.Instance.advancedOptionsLabel.text);
            Player.Commands.Run("click StartRoot/ShapePanel/drawButton");
            Assert.DoesNotContain(parts, part => part.activeInHierarchy);
            Assert.Equal(string.Empty, EditorScenes.Report());
        }

        /// <summary>A stroke that ends on its first point (its outline closed by the user) is captured as well.</summary>
        [Fact]
        public void AStrokeEndingOnItsStartIsCaptured()
        {
            DrawCircle(true);
            EngineLoop.Frames(10);

            Assert.True(ShapeCapture.Instance.rootPanel.activeSelf, EditorScenes.Report());
            Assert.True(ShapeCapture.Instance.CurrentMesh.triangles.Length > 20 * 3);
            Assert.Equal(string.Empty, EditorScenes.Report());
        }

        /// <summary>
        /// A straight stroke makes a flat shape: the capture's next button keeps it in the drawer and closes, and the canvas,
        /// which deletes a shape of no size as it is selected, is left without it.
        /// </summary>
        [Fact]
        public void AStraightStrokeIsCapturedWithNoShapeLeftOnTheCanvas()
        {
            Draw(Enumerable.Range(0, 15).Select(i => new Vector3(i * 20 - 140, 0)));
            EngineLoop.Frames(10);
            Assert.True(ShapeCapture.Instance.rootPanel.activeSelf, EditorScenes.Report());

            Player.Commands.Run("click SocialManagers/ShapeCapture/rootPanel/NextButton");
            EngineLoop.Frames(30);
            Assert.False(ShapeCapture.Instance.rootPanel.activeSelf, EditorScenes.Report());
            Assert.Empty(ShapeManager.Instance.shapeCanvas.ShapesInCanvas);
            Assert.Equal(string.Empty, EditorScenes.Report());
        }

        /// <summary>
        /// Online (ada), the drawn shape captured into the drawer is uploaded into her drawer on the app server stand-in; the undo of
        /// its drawing (the drawing ended) takes it off the canvas and out of her drawer on the server.
        /// </summary>
        [Fact]
        public void TheUndoOfADrawnShapeTakesItOutOfTheUsersDrawerOnTheServer()
        {
            var server = Tests.LegacySocial.LegacyScenes.Serve();
            try
            {
                Tests.LegacySocial.LegacyScenes.LoginOnline();
                Tests.LegacySocial.LegacyScenes.Line(Tests.LegacySocial.LegacyScenes.CloseNews);
                DrawCircle(false, true);
                EngineLoop.Frames(10);
                var mesh = ShapeCapture.Instance.CurrentMesh;
                Player.Commands.Run("type SocialManagers/ShapeCapture/titleInput Moon");
                Player.Commands.Run("click SocialManagers/ShapeCapture/rootPanel/NextButton");
                Assert.True(EngineLoop.RunUntil(() => server.Store.Mesh(mesh.uniqueID)?.drawers.Count == 1, 600), EditorScenes.Report());
                EngineLoop.Frames(30);
                Player.Commands.Run("click StartRoot/uiBarsEditorScreenCamera/undoButton");
                Assert.True(EngineLoop.RunUntil(() => server.Store.Mesh(mesh.uniqueID).drawers.Count == 0, 600), EditorScenes.Report());
                Assert.Empty(ShapeManager.Instance.shapeCanvas.ShapesInCanvas);
            }
            finally
            {
                Tests.LegacySocial.LegacyScenes.Stop(server);
                Tests.LegacySocial.LegacyScenes.Cleanup();
            }
        }

        /// <summary>A stroke round a circle on the screen with the drawer's draw button on: press, drag round to just short of the start (or onto it), release.</summary>
        internal static void DrawCircle(bool closed = false, bool online = false, params string[] before)
        {
            var points = Enumerable.Range(0, 24).Select(i => new Vector3(Mathf.Cos(i * Mathf.PI / 12f), Mathf.Sin(i * Mathf.PI / 12f)) * 100f).ToList();
            if (closed) points.Add(points[0]);
            Draw(points, online, before);
        }

        /// <summary>A stroke through the given points (from the screen's centre) with the drawer's draw button on: press, drag, release.</summary>
        static void Draw(IEnumerable<Vector3> points, bool online = false, params string[] before)
        {
            if (online) EditorScenes.StartShaper();
            else EditorScenes.SignInAndStartShaper();
            Player.Commands.Run("click StartRoot/ShapePanel/drawButton");
            foreach (var line in before) Player.Commands.Run(line);
            EngineLoop.Frames(2);
            Assert.True(ShapeEditor.Instance.drawShape);

            var centre = new Vector3(Screen.width / 2f, Screen.height / 2f);
            bool first = true;
            foreach (var point in points)
            {
                Input.SetMousePosition(centre + point);
                if (first)
                {
                    EngineLoop.Frame();
                    Input.SetMouseButton(0, true);
                    first = false;
                }
                EngineLoop.Frames(2);
            }
            Input.SetMouseButton(0, false);
        }
    }
}

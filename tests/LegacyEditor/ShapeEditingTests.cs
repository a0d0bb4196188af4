/*
 * Drives the legacy editor's shape editing steps on cubes added to a new design: duplicate, group,
 * delete, palette colouring, hide and show, and lock. Two longer scenes drive the player's UI
 * commands instead. Most tests call ShapeManager on the current selection, then run engine frames
 * before checking the canvas lists and the shape models. The colour-picker scene stores a design
 * on a local test server and stops the server in a finally block. The slider scene leaves the
 * editor to save the design, then reopens it to check the stored material values.
 */
using System.Linq;
using CyneRa.Legacy;
using UnityEngine;
using Xunit;

namespace Tests.LegacyEditor
{
    /// <summary>J39: copy, group, delete, hide and show, lock, colour of shapes in the legacy editor.</summary>
    public class ShapeEditingTests
    {
        [Fact]
        public void CopyingPutsADuplicateBesideTheOriginalAndSelectsIt()
        {
            EditorScenes.Open();
            EditorScenes.NewDesign();
            var original = EditorScenes.AddCube();

            ShapeManager.Instance.DuplicateLayers();
            // Sixty frames give the copy time to appear before the canvas is counted.
            EngineLoop.Frames(60);

            var shapes = ShapeManager.Instance.shapeCanvas.ShapesInCanvas;
            Assert.Equal(2, shapes.Count);
            // Single picks the one canvas object that is not the original, and fails unless there
            // is exactly one.
            var copy = shapes.Single(s => s != original.gameObject).GetComponent<ViewShape>();
            Assert.Equal(new[] { copy.gameObject }, ShapeManager.Instance.selectedShapes);
            Assert.Equal(original.dataModelShape.modelBase.meshUID, copy.dataModelShape.modelBase.meshUID);
            // The copy has the same mesh but a new shape ID, so it is a distinct shape of the
            // design.
            Assert.NotEqual(original.dataModelShape.modelBase.shapeID, copy.dataModelShape.modelBase.shapeID);
            // The copy is placed 5 units from the original, checked to one decimal.
            Assert.Equal(5f, Vector3.Distance(original.transform.position, copy.transform.position), 1);
        }

        [Fact]
        public void GroupingTwoShapesGivesThemOneGroupLedByTheFirst()
        {
            EditorScenes.Open();
            EditorScenes.NewDesign();
            // Placed at x 30 so the two cubes stand apart; the later AddCube leaves the cube named
            // first as the selection.
            var second = EditorScenes.AddCube(new Vector3(30, 0, 0));
            var first = EditorScenes.AddCube();

            // Toggles grouping with only first selected, adds second to the selection, then
            // toggles again; the checks below show both end up in one group.
            ShapeManager.Instance.ToggleGrouping();
            ShapeManager.Instance.SelectOrDeselectShape(second.gameObject, true, false, true);
            ShapeManager.Instance.ToggleGrouping();
            EngineLoop.Frames(2);

            var group = first.dataModelShape.modelBase.groupUID;
            Assert.False(string.IsNullOrEmpty(group), EditorScenes.Report());
            Assert.Equal(group, second.dataModelShape.modelBase.groupUID);
            Assert.True(first.dataModelShape.modelBase.isGroupKing);
            // The group king, the shape that leads the group, is the one selected first.
            Assert.Same(first.gameObject, ShapeManager.Instance.GetGroupKing(group));
        }

        [Fact]
        public void DeletingTakesTheSelectionOffTheCanvas()
        {
            EditorScenes.Open();
            EditorScenes.NewDesign();
            var kept = EditorScenes.AddCube(new Vector3(30, 0, 0));
            var removed = EditorScenes.AddCube();

            // DeleteShape acts on the selection, which is the cube added last, so the cube at x 30
            // stays.
            ShapeManager.Instance.DeleteShape();
            EngineLoop.Frames(5);

            Assert.Equal(new[] { kept.gameObject }, ShapeManager.Instance.shapeCanvas.ShapesInCanvas);
            // Unity's overloaded == reports a destroyed object as null, so this checks that the
            // view was destroyed, not just taken off the canvas.
            Assert.True(removed == null);
            // The data list must hold no shape with ID 2, the ID this check expects the deleted
            // cube to carry.
            Assert.DoesNotContain(ShapeManager.Instance.shapeCanvas.dataShapes, d => d.modelBase.shapeID == 2);
            Assert.Empty(ShapeManager.Instance.selectedShapes);
        }

        [Fact]
        public void APaletteColourColoursTheSelectedShape()
        {
            EditorScenes.Open();
            EditorScenes.NewDesign();
            var view = EditorScenes.AddCube();
            // A bare PaletteColor on a new object serves as the swatch; its metallic of 0.5 must
            // reach the shape's material data.
            var swatch = new GameObject("Red").AddComponent<PaletteColor>();
            swatch.metallic = 0.5f;

            ShapeManager.Instance.SetMaker3DColor(Color.red, swatch);
            EngineLoop.Frames(2);

            Assert.Equal(Color.red, view.GetColour());
            // The x component is the metallic value, following the order in the method's name:
            // metallic, smoothness, normal strength.
            Assert.Equal(0.5f, view.dataModelShape.GetMetallicSmoothnessNormalStrength(ShapeManager.Instance.CurrentTime).x, 2);
        }

        /// <summary>
        /// ada's design from the server (D-5), opened from the gallery with no history: a tap selects its shape, a press on the colour
        /// picker's map colours it with the map's colour under the pointer (two far-apart presses, two colours), Return in the picker's
        /// hex field sets the colour typed (an empty field changes nothing), undo takes it back.
        /// </summary>
        [Fact]
        public void TheColourPickerAndItsHexFieldColourAShapeOfADesignWithNoHistory()
        {
            // The design is stored on the local server before login, so the gallery can list and
            // open it; its data field is a saved design payload used as is.
            var server = Tests.LegacySocial.LegacyScenes.Serve();
            // ada's Block: one cube, saved with no steps.
            server.Store.designs.Add(new AppServer.Design { uid = "D-5", title = "Block", owner = 501, created = "2024-03-03 09:00:00", modified = "2024-03-03 09:00:00", data = "CuEBCqUBLQAAAEA1AAAAQEoMCMgBEMgBGMgBIP8BUgkIZBBkGGQg/wFaCQgoECgYKCD/AWIDIP8BagwI/wEQ/wEY/wEg/wF1AAAAP30AAAA/hQHNzEw+jQHNzEw+lQEAAIA/tQEAAABA5QHD9Sg+7QEzM7M+9QEAAEA/+gEVDQAAgD81AACAP10AAIA/hQEAAIA/ggIVDQAAgD81AACAP10AAIA/hQEAAIA/EiRiNjJiY2FkNy02ZjRiLTRhODctYTAzNS02MjBmYjg0MTM0YmYaAFIAiAECkAH///////////8BGhQfiwgAaOYeawD/AwAAAAAAAAAAAA==" });
            // Everything after the server starts runs in try, so the finally block stops the
            // server and cleans up even when an assertion fails.
            try
            {
                Tests.LegacySocial.LegacyScenes.LoginOnline();
                Tests.LegacySocial.LegacyScenes.Line(Tests.LegacySocial.LegacyScenes.CloseNews);
                Tests.LegacySocial.LegacyScenes.OpenFromGallery("D-5");
                Tests.LegacySocial.LegacyScenes.Line("click StartRoot/Gallery/SelectedGalleryItem/Button (Edit)");
                ViewShape shape = null;
                // Waits up to 900 frames for the editor to be on and the canvas to hold a shape,
                // capturing that shape's view inside the lambda.
                Assert.True(EngineLoop.RunUntil(() => ShapeManager.Instance.isEditorEnabled && (shape = ShapeManager.Instance.shapeCanvas.ShapesInCanvas.FirstOrDefault()?.GetComponent<ViewShape>()) != null, 900));
                EngineLoop.Frames(10);
                // The design was opened with no history, so no undo step exists before the colour
                // changes.
                Assert.Empty(ShapeManager.Instance.shapeCanvas.undoStates);
                var before = shape.GetColour();
                EditorInputTests.Tap(EditorInputTests.ScreenOf(shape.gameObject));
                Assert.Equal(new[] { shape.gameObject }, ShapeManager.Instance.selectedShapes);

                var picker = ReferenceManagerStart.Instance.colorPicker;
                var bounds = picker.GetComponent<Collider>().bounds;
                // Presses at 10% and 90% across the picker collider's box, far enough apart to
                // land on different colours.
                foreach (var at in new[] { 0.1f, 0.9f })
                {
                    // Lerp between the corners of the bounds gives a world point on the picker;
                    // the UI camera turns it into screen pixels for the mouse line.
                    var point = ReferenceManagerStart.Instance.otherUICamera.WorldToScreenPoint(Vector3.Lerp(bounds.min, bounds.max, at));
                    Tests.LegacySocial.LegacyScenes.Line("mouse " + (int)point.x + " " + (int)point.y);
                    Tests.LegacySocial.LegacyScenes.Line("click StartRoot/ShapePanel/colorsPanel/colorPicker");
                    // The press fraction is scaled to a map pixel: 0.1 gives 6 and 0.9 gives 56,
                    // and the shape's colour must match that pixel within 0.01.
                    var mapped = (int)(at * 63);
                    Assert.True(Vector4.Distance(((Texture2D)picker.uiTex.mainTexture).GetPixel(mapped, mapped), shape.GetColour()) < 0.01f);
                }
                // The first line sets green; the second gives the field no text, and the colour
                // must stay green.
                Tests.LegacySocial.LegacyScenes.Line("type StartRoot/ShapePanel/colorsPanel/colorPicker/HexInput #00FF00");
                Tests.LegacySocial.LegacyScenes.Line("type StartRoot/ShapePanel/colorsPanel/colorPicker/HexInput");
                Assert.Equal(Color.green, shape.GetColour());
                // A single undo must bring back the colour read before the first press.
                Tests.LegacySocial.LegacyScenes.Line("click StartRoot/uiBarsEditorScreenCamera/undoButton");
                Assert.Equal(before, shape.GetColour());
            }
            finally
            {
                Tests.LegacySocial.LegacyScenes.Stop(server);
                Tests.LegacySocial.LegacyScenes.Cleanup();
            }
        }

        /// <summary>
        /// From the Player's start: the colour picker's metallic and smoothness sliders set the selected one of two shapes (a slider
        /// given no number changes nothing), one undo takes the moves back, and a move after it stays on that shape once the design
        /// is saved and opened again in a new session.
        /// </summary>
        [Fact]
        public void TheMaterialSlidersSetTheSelectedShapeAndItsSavedDesignKeepsThem()
        {
            // Builds a cube and a cylinder through the input helper; the cylinder is the shape the
            // sliders must change, and the cube is the other shape.
            var cylinder = EditorInputTests.CubeAndCylinder();
            var cube = ShapeManager.Instance.shapeCanvas.ShapesInCanvas.Single(s => s != cylinder.gameObject).GetComponent<ViewShape>();
            // The cube's starting values also serve as the cylinder's baseline below, so both
            // shapes must start from equal material values.
            var before = cube.dataModelShape.GetMetallicSmoothnessNormalStrength(ShapeManager.Instance.CurrentTime);
            // The third line gives the smoothness slider no number, which must leave smoothness at
            // 0.2.
            foreach (var line in new[] { "sliderMetallic 0.9", "sliderSmoothness 0.2", "sliderSmoothness" })
                Player.Commands.Run("type StartRoot/ShapePanel/colorsPanel/colorPicker/" + line);
            Assert.Equal(new Vector3(0.9f, 0.2f, before.z), cylinder.dataModelShape.GetMetallicSmoothnessNormalStrength(ShapeManager.Instance.CurrentTime));
            // One undo takes back both slider moves, returning the cylinder to the starting
            // vector.
            Player.Commands.Run("click StartRoot/uiBarsEditorScreenCamera/undoButton");
            EngineLoop.Frames(5);
            Assert.Equal(before, cylinder.dataModelShape.GetMetallicSmoothnessNormalStrength(ShapeManager.Instance.CurrentTime));
            Player.Commands.Run("type StartRoot/ShapePanel/colorsPanel/colorPicker/sliderMetallic 0.6");
            // Keeps the design so its global UID can be compared after reopening.
            var design = ShapeManager.Instance.GetDesign();
            Player.Commands.Run("click Cameras/PopupsCamera/backButton");
            // The back button leaves the editor and saves the design; the test waits up to 600
            // frames for the editor to turn off.
            Assert.True(EngineLoop.RunUntil(() => !ShapeManager.Instance.isEditorEnabled, 600), EditorScenes.Report());

            EditorScenes.ReopenFirstDesign(2);
            Assert.Equal(design.globalUID, ShapeManager.Instance.GetDesign().globalUID);
            // Keys each reopened shape's material values by its mesh name, so the checks don't
            // depend on canvas order; ToDictionary throws if two shapes share a mesh name.
            var opened = ShapeManager.Instance.shapeCanvas.ShapesInCanvas.Select(s => s.GetComponent<ViewShape>()).ToDictionary(s => s.dataModelMesh.meshName, s => s.dataModelShape.GetMetallicSmoothnessNormalStrength(ShapeManager.Instance.CurrentTime));
            // Only the move made after the undo stays: metallic 0.6, with smoothness and normal
            // strength as they started; the cube is unchanged.
            Assert.Equal(new Vector3(0.6f, before.y, before.z), opened["Cylinder"]);
            Assert.Equal(before, opened["Cube"]);
        }

        [Fact]
        public void HiddenShapesShowAgainAndLockedShapesStayLocked()
        {
            EditorScenes.Open();
            var design = EditorScenes.NewDesign();
            var view = EditorScenes.AddCube();

            ShapeManager.Instance.HideAllShapes();
            // Hiding and showing switch the enabled flag of the view's renderer.
            Assert.False(view.GetComponent<Renderer>().enabled);
            ShapeManager.Instance.ShowHiddenShapes();
            Assert.True(view.GetComponent<Renderer>().enabled);

            // The canvas is prepared for saving first; LockShapes must then mark every shape in
            // the design's list as locked.
            ShapeManager.Instance.PrepareCanvasToSave();
            ShapeManager.Instance.LockShapes(design);
            Assert.All(design.shapeList, s => Assert.True(s.modelBase.isLocked));
        }
    }
}

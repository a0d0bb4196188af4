using System.Linq;
using CyneRa.Legacy;
using DataModel;
using UnityEngine;
using Xunit;
using static Tests.LegacyEditor.EditorInputTests;

namespace Tests.LegacyEditor
{
    /// <summary>
    /// J40: the boolean of overlapping shapes. A new design is older than MCut's designs, so the editor takes its legacy CSG path:
    /// the selected shape is cut with the shapes it overlaps by the CSG library, and the boolean's apply makes the result a shape.
    /// </summary>
    public class BooleanTests
    {
        static void EnterBooleanMode()
        {
            Tap(ScreenOf(Icon(ShapeUIType.MenuIcon)));
            EngineLoop.Frames(60);
            Tap(ScreenOf(Icon(ShapeUIType.MenuBooleanIcon)));
            EngineLoop.Frames(30);
        }

        [Fact]
        public void TheCylinderCutsThenIntersectsTheCubeAndUndoBringsBothBack()
        {
            var cylinder = CubeAndCylinder();
            var cube = ShapeManager.Instance.shapeCanvas.ShapesInCanvas.First().GetComponent<ViewShape>();
            // Lowered 20 into the cube it stands on.
            cylinder.Move(new Vector3(0, 0, 20), ShapeManager.Instance.CurrentTime);
            int cylinderTriangles = cylinder.meshForDisplay.triangles.Length / 3;
            EnterBooleanMode();

            // The boolean mode starts as a subtraction, the selected cylinder the cutter: the cube with the cylinder's end taken out.
            Assert.Equal(ModifierType.Subtract, ShapeManager.Instance.booleanMode);
            Assert.True(cylinder.appliedCSG, EditorScenes.Report());
            Assert.Equal(40f, cylinder.meshForCollision.bounds.size.z, 1);
            Assert.NotEqual(cylinderTriangles, cylinder.meshForCollision.triangles.Length / 3);
            // The mode's switch (a click, then the pointer's release) makes it the part of the cube inside the cylinder.
            Player.Commands.Run("click EditorRoot/SpecialModeUI/PanelRoot/BooleanPage/_modeToggle");
            Tap(new Vector3(Screen.width - 20, 50));
            Assert.Equal(ModifierType.Intersect, ShapeManager.Instance.booleanMode);
            Assert.Equal(20.1f, cylinder.meshForCollision.bounds.size.z, 1);

            Player.Commands.Run("click EditorRoot/SpecialModeUI/PanelRoot/BooleanPage/_applyBtn");
            EngineLoop.Frames(30);
            var result = ShapeManager.Instance.shapeCanvas.ShapesInCanvas.Select(s => s.GetComponent<ViewShape>()).Single(s => s != cube && s != cylinder);
            Assert.Equal(new[] { cylinder.dataModelShape.modelBase.shapeID, cube.dataModelShape.modelBase.shapeID }, result.dataModelShape.modelBase.createdByShapes.OrderByDescending(id => id));
            Assert.Equal(20.1f, result.meshForDisplay.bounds.size.z, 1);
            // Where the two overlapped (the result is not dropped to the ground as a new shape from the drawer is).
            Assert.Equal(cylinder.collisionObject.transform.TransformPoint(cylinder.meshForCollision.bounds.center), result.transform.TransformPoint(result.meshForDisplay.bounds.center));
            Assert.False(cube.GetComponent<Renderer>().enabled || cylinder.GetComponent<Renderer>().enabled);

            Player.Commands.Run("click StartRoot/uiBarsEditorScreenCamera/undoButton");
            EngineLoop.Frames(30);
            var shapes = ShapeManager.Instance.shapeCanvas.ShapesInCanvas.Select(s => s.GetComponent<ViewShape>()).ToList();
            Assert.Equal(new[] { "Cube", "Cylinder" }, shapes.Select(s => s.dataModelMesh.meshName));
            Assert.All(shapes, s => Assert.True(s.GetComponent<Renderer>().enabled));
            Assert.Equal(cylinderTriangles, shapes[1].meshForDisplay.triangles.Length / 3);
        }

        [Fact]
        public void ADesignFromAppVersion4Point10TakesMCutAsOneFrom4Point8Does()
        {
            EditorScenes.Open();
            var design = EditorScenes.NewDesign();

            design.appVersion = "v4.8.0.100";
            Assert.True(ShapeManager.Instance.ShouldUseMCut(design), EditorScenes.Report());
            design.appVersion = "v4.10.0.100";
            Assert.True(ShapeManager.Instance.ShouldUseMCut(design));
        }

        [Fact]
        public void ABooleanOfAShapeThatOverlapsNoneTellsTheUserAndCancelTakesItOff()
        {
            EditorScenes.SignInAndStartShaper();
            Player.Commands.Run("click StartRoot/ShapePanel/shape3DInShapePanelGrid/001");
            EngineLoop.Frames(30);
            var cylinder = ShapeManager.Instance.selectedShapes.Single().GetComponent<ViewShape>();
            EnterBooleanMode();

            Assert.Equal(ModifierType.Subtract, ShapeManager.Instance.booleanMode);
            Assert.True(ShapeManager.Instance.messagePanel.activeSelf);
            Assert.Equal(SmartLocalization.LanguageManager.Instance.GetTextValue("EditorScreenBooleanFail"), ShapeManager.Instance.messageLabel.text);
            Assert.False(cylinder.appliedCSG);
            // 3 s on, the message is gone.
            EngineLoop.RunFor(3.1f);
            Assert.False(ShapeManager.Instance.messageLabel.gameObject.activeInHierarchy);

            Player.Commands.Run("click EditorRoot/SpecialModeUI/PanelRoot/BooleanPage/_cancelBtn");
            EngineLoop.Frames(30);
            Assert.Equal(ModifierType.None, ShapeManager.Instance.booleanMode);
            Assert.Empty(cylinder.dataModelShape.modelBase.modifiers);
            Assert.True(cylinder.GetComponent<Renderer>().enabled);
        }
    }
}

using System;
using System.IO;
using System.Linq;
using CyneRa.Legacy;
using UnityEngine;
using Xunit;

namespace Tests.LegacyEditor
{
    /// <summary>J42: a legacy design saved on the device and opened again in the editor, shapes, places, colours and history kept.</summary>
    public class SaveLoadTests
    {
        /// <summary>
        /// From the Player's start: two shapes from the drawer, one coloured red and then a custom green (the background's custom red cancelled, the light turned), and a text; the editor's back button leaves the editor and saves
        /// the design on the device. In a new session on the same device, the user's designs list it, and its page's open button
        /// opens it in the editor with the same shapes where they were.
        /// </summary>
        [Fact]
        public void ADesignSavedOnLeavingTheEditorOpensAgainInANewSessionWithItsShapesWhereTheyWere()
        {
            var cylinder = EditorInputTests.CubeAndCylinder();
            Player.Commands.Run("click StartRoot/tabButtonParent/Palette/Red");
            EngineLoop.Frames(5);
            // Red pressed again: the custom colour panel, a green typed in its hex field and accepted.
            const string Custom = "StartRoot/Gallery/CustomColourPanel/";
            foreach (var line in new[] { "click StartRoot/tabButtonParent/Palette/Red", "type " + Custom + "ColorPicker/HexInput 00ff00", "click " + Custom + "AcceptButton" })
                Player.Commands.Run(line);
            Assert.Equal((Color.green, false), (cylinder.GetColour(), MEColourPicker.IsColourPickerActive));
            // The background's swatch pressed twice: the panel again; a red typed, then cancelled: the background as it was.
            Player.Commands.Run("click StartRoot/tabButtonParent/tabButtonGrid/workspaceTabButton");
            EngineLoop.Frames(1);
            Player.Commands.Run("click StartRoot/Gallery/workspace/backgroundColourButtons1");
            var background = ShapeManager.Instance.GetDesign().bgColor;
            foreach (var line in new[] { "click StartRoot/Gallery/workspace/backgroundColourButtons1", "type " + Custom + "ColorPicker/HexInput ff0000" })
                Player.Commands.Run(line);
            Assert.NotEqual(background, ShapeManager.Instance.GetDesign().bgColor);
            Player.Commands.Run("click " + Custom + "CancelButton");
            Assert.Equal((background, false), (ShapeManager.Instance.GetDesign().bgColor, MEColourPicker.IsColourPickerActive));
            // The lighting's knob turned half round: the light turned with it.
            Player.Commands.Run("type StartRoot/Gallery/workspace/lighting/angleKnob 0.5");
            Assert.Equal(180f, ReferenceManagerEditor.Instance.directionalLighting.transform.localEulerAngles.z, 3);
            // Typed 3D text, whose mesh is not stored but built again from the text.
            Player.Commands.Run("click EditorRoot/TextPanelState/NewTextButton");
            EngineLoop.Frames(30);
            Player.Commands.Run("type EditorRoot/TextPanelState/TextInput Hi");
            EngineLoop.Frames(30);
            var design = ShapeManager.Instance.GetDesign();
            var shapes = ShapeManager.Instance.shapeCanvas.ShapesInCanvas.Select(s => s.GetComponent<ViewShape>()).ToList();
            var places = shapes.Select(s => (s.dataModelMesh.meshName, s.transform.localPosition)).OrderBy(p => p.meshName).ToList();

            Player.Commands.Run("click Cameras/PopupsCamera/backButton");
            Assert.True(EngineLoop.RunUntil(() => !ShapeManager.Instance.isEditorEnabled, 600), EditorScenes.Report());
            Assert.True(File.Exists(MakerAssets.PATH_DESIGNS + design.globalUID + ".psv"), EditorScenes.Report());

            EditorScenes.SignIn(Application.persistentDataPath);
            Player.Commands.Run("click Cameras/PopupsCamera/HomeMenu/TopBar/MyDesignsTab");
            EngineLoop.RunFor(2f);
            Player.Commands.Run("click StartRoot/homePageCamera/GalleryRoot/GalleryGrid/GalleryWrapContent/GalleryItem0");
            EngineLoop.RunFor(1f);
            Assert.Equal(design.globalUID, DesignManager.Instance.selectedDesign.globalUID);
            Player.Commands.Run("click StartRoot/Gallery/SelectedGalleryItem/Button (Edit)");
            Assert.True(EngineLoop.RunUntil(() => ShapeManager.Instance.isEditorEnabled && ShapeManager.Instance.shapeCanvas.ShapesInCanvas.Count(s => s != null) == 3, 600), EditorScenes.Report());

            var opened = ShapeManager.Instance.shapeCanvas.ShapesInCanvas.Select(s => s.GetComponent<ViewShape>()).ToList();
            Assert.Equal(places, opened.Select(s => (s.dataModelMesh.meshName, s.transform.localPosition)).OrderBy(p => p.meshName));
            Assert.Equal(Color.green, opened.Single(s => s.dataModelMesh.meshName == "Cylinder").GetColour());
            Assert.True(opened.Single(s => s.dataModelShape.modelBase.text == "Hi").meshForDisplay.vertexCount > 24);
            Assert.Equal((design.globalUID, 180f), (ShapeManager.Instance.GetDesign().globalUID, ShapeManager.Instance.GetDesign().lightAngle));
            // A tap selects a shape opened so.
            var reopened = opened.Single(s => s.dataModelMesh.meshName == "Cylinder").gameObject;
            EditorInputTests.Tap(EditorInputTests.ScreenOf(reopened) + new Vector3(0, 30));
            Assert.Equal(new[] { reopened }, ShapeManager.Instance.selectedShapes);
        }

        /// <summary>J80: the design page's Save Image writes the design's picture where the file dialog says, each time it is pressed.</summary>
        [Fact]
        public void TheDesignPagesSaveImageWritesThePicture()
        {
            EditorInputTests.CubeAndCylinder();
            Player.Commands.Run("click Cameras/PopupsCamera/backButton");
            Assert.True(EngineLoop.RunUntil(() => !ShapeManager.Instance.isEditorEnabled, 600), EditorScenes.Report());
            Player.Commands.Run("click Cameras/PopupsCamera/HomeMenu/TopBar/MyDesignsTab");
            EngineLoop.RunFor(2f);
            Player.Commands.Run("click StartRoot/homePageCamera/GalleryRoot/GalleryGrid/GalleryWrapContent/GalleryItem0");
            EngineLoop.RunFor(1f);
            EditorScenes.Errors.Clear();
            foreach (var name in new[] { "first.jpg", "second.jpg" })
            {
                var picture = Path.Combine(Application.persistentDataPath, name);
                Player.Commands.Run("file " + picture);
                Player.Commands.Run("click StartRoot/Gallery/SelectedGalleryItem/SaveImageButton");
                Assert.True(EngineLoop.RunUntil(() => File.Exists(picture), 600), EditorScenes.Report());
                EngineLoop.RunFor(2f);
            }
            Assert.Equal(string.Empty, EditorScenes.Report());
        }

        /// <summary>Opening the editor starts the design's autosaves: while the user goes on editing, the design is written to the device.</summary>
        [Fact]
        public void TheDesignIsAutosavedWhileEditing()
        {
            EditorInputTests.CubeAndCylinder();
            var file = MakerAssets.PATH_DESIGNS + ShapeManager.Instance.GetDesign().globalUID + ".psv";
            Assert.False(File.Exists(file));

            EngineLoop.RunFor(31f);
            Assert.True(File.Exists(file), EditorScenes.Report());
            Assert.Equal(2, MakerAssets.Instance.GetCachedDesign(ShapeManager.Instance.GetDesign().globalUID, DateTime.MinValue).shapeList.Count);
        }

        /// <summary>J53: a free design's Finish (the regular finish panel) leaves the editor and marks the user's finish process used.</summary>
        [Fact]
        public void FinishingAFreeDesignMarksTheFinishProcessUsed()
        {
            EditorInputTests.CubeAndCylinder();
            Player.Commands.Run("click StartRoot/ShapePanel/FinishButton");
            Assert.True(EngineLoop.RunUntil(() => !ShapeManager.Instance.isEditorEnabled, 600), EditorScenes.Report());
            Assert.True(SocialManager.Instance.localUserInfo.hasUsedFinishProcess);
        }

        /// <summary>Quitting the app (the Player's quit line, as closing its window) writes the open design's unsaved edits to the device.</summary>
        [Fact]
        public void TheOpenDesignIsSavedWhenTheAppQuits()
        {
            EditorInputTests.CubeAndCylinder();
            var file = MakerAssets.PATH_DESIGNS + ShapeManager.Instance.GetDesign().globalUID + ".psv";
            Assert.False(File.Exists(file));

            Application.Quit();
            Assert.True(EngineLoop.RunUntil(() => Application.QuitRequested, 300), EditorScenes.Report());
            Assert.True(File.Exists(file), EditorScenes.Report());
            Assert.Equal(2, MakerAssets.Instance.GetCachedDesign(ShapeManager.Instance.GetDesign().globalUID, DateTime.MinValue).shapeList.Count);
        }

        [Fact]
        public void TheHistoryIsSavedWithTheDesignAndUndoesAfterOpening()
        {
            EditorScenes.Open();
            var design = EditorScenes.NewDesign();
            EditorScenes.AddCube();
            EditorScenes.AddCube(new Vector3(20, 0, 0));
            ShapeManager.Instance.SaveCanvas(false);
            EngineLoop.Frames(30);

            EditorScenes.Open(Application.persistentDataPath);
            EditorScenes.Cube();
            var stored = MakerAssets.Instance.GetCachedDesign(design.globalUID, DateTime.MinValue);
            Assert.Equal(2, stored.undoList.Count);
            DesignManager.Instance.selectedDesign = stored;
            DesignManager.Instance.StartGoToEditor("Edit", new GameObject("Button (Edit)"));
            Assert.True(EngineLoop.RunUntil(() => ShapeManager.Instance.shapeCanvas.ShapesInCanvas.Count(s => s != null) == 2, 300), EditorScenes.Report());

            ShapeManager.Instance.Undo();
            EngineLoop.Frames(60);
            Assert.Single(ShapeManager.Instance.shapeCanvas.ShapesInCanvas.Where(s => s != null));
        }

        [Fact]
        public void StepsRecordedUnderTheEditorsOwnNamesAreSavedAsTheKindsTheyAre()
        {
            EditorScenes.Open();
            var design = EditorScenes.NewDesign();
            var second = EditorScenes.AddCube(new Vector3(30, 0, 0));
            EditorScenes.AddCube();
            ShapeManager.Instance.FlipShape();
            ShapeManager.Instance.SetMaker3DColor(Color.red, new GameObject("Red").AddComponent<PaletteColor>());
            ShapeManager.Instance.ToggleGrouping();
            ShapeManager.Instance.SelectOrDeselectShape(second.gameObject, true, false, true);
            ShapeManager.Instance.ToggleGrouping();
            EngineLoop.Frames(2);

            ShapeManager.Instance.SaveCanvas(false);
            EngineLoop.Frames(30);
            Assert.True(File.Exists(MakerAssets.PATH_DESIGNS + design.globalUID + ".psv"), EditorScenes.Report());
            var stored = MakerAssets.Instance.GetCachedDesign(design.globalUID, DateTime.MinValue);
            // Added (Action), flipped (ActionTypeFlip_25), coloured (SetShapeColour), grouped (ActionTypeGrouping_13).
            Assert.Equal(new[] { global::DataModel.UndoRedoType.NewType, global::DataModel.UndoRedoType.NewType, global::DataModel.UndoRedoType.Flip,
                                 global::DataModel.UndoRedoType.ColorChange, global::DataModel.UndoRedoType.Group },
                         stored.undoList.Select(h => h.actionType));
        }

        /// <summary>A design's app version checked against the lowest valid one part by part: a newer two-part version passes an older
        /// three-part one, and a version with a part more than an equal one passes it.</summary>
        [Fact]
        public void ADesignsAppVersionIsCheckedPartByPart()
        {
            Assert.True(DesignInfo.CheckIfVersionValid("v4.10", "v4.8.2"));
            Assert.False(DesignInfo.CheckIfVersionValid("v4.8.2", "v4.10"));
            Assert.True(DesignInfo.CheckIfVersionValid("4.8.0", "4.8"));
        }
    }
}

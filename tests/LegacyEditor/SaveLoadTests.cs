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
        [Fact]
        public void ASavedDesignOpensAgainWithItsShapesWhereTheyWere()
        {
            EditorScenes.Open();
            var design = EditorScenes.NewDesign();
            var red = EditorScenes.AddCube(new Vector3(20, 0, 0));
            ShapeManager.Instance.SetMaker3DColor(Color.red, new GameObject("Red").AddComponent<PaletteColor>());
            var plain = EditorScenes.AddCube();
            var places = new[] { red.transform.localPosition, plain.transform.localPosition };

            ShapeManager.Instance.SaveCanvas(false);
            EngineLoop.Frames(30);
            var file = MakerAssets.PATH_DESIGNS + design.globalUID + ".psv";
            Assert.True(File.Exists(file), "no " + file + "\n" + EditorScenes.Report());

            // A new session on the same device: the design comes from its files and opens in the editor.
            EditorScenes.Open(Application.persistentDataPath);
            EditorScenes.Cube();
            var stored = MakerAssets.Instance.GetCachedDesign(design.globalUID, DateTime.MinValue);
            Assert.NotNull(stored);
            Assert.Equal(2, stored.shapeList.Count);
            DesignManager.Instance.selectedDesign = stored;
            DesignManager.Instance.StartGoToEditor("Edit", new GameObject("Button (Edit)"));
            Assert.True(EngineLoop.RunUntil(() => ShapeManager.Instance.shapeCanvas.ShapesInCanvas.Count(s => s != null) == 2, 300), EditorScenes.Report());

            var shapes = ShapeManager.Instance.shapeCanvas.ShapesInCanvas.Select(s => s.GetComponent<ViewShape>()).ToList();
            Assert.Equal(places.OrderBy(p => p.x), shapes.Select(s => s.transform.localPosition).OrderBy(p => p.x));
            Assert.Contains(shapes, s => s.GetColour() == Color.red);
            Assert.Equal(design.globalUID, ShapeManager.Instance.GetDesign().globalUID);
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
    }
}

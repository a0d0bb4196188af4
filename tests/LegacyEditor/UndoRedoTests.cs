/*
 * Checks the legacy editor's undo and redo through the shape canvas's history lists. Every step
 * goes through Undo or Redo on ShapeManager, followed by 60 frames before any check. The canvas is
 * read again through Only, which skips destroyed entries and requires exactly one shape. The cases
 * are a recorded move, an added cube, a deleted cube, item delete and add states pushed straight
 * into the redo list, and a palette colour.
 */
using System.Linq;
using CyneRa.Legacy;
using UnityEngine;
using Xunit;

namespace Tests.LegacyEditor
{
    /// <summary>J41: undo and redo of the legacy editor's steps (add, move, delete, colour) through the canvas history.</summary>
    public class UndoRedoTests
    {
        static void UndoThenSettle() { ShapeManager.Instance.Undo(); EngineLoop.Frames(60); }
        static void RedoThenSettle() { ShapeManager.Instance.Redo(); EngineLoop.Frames(60); }

        /// <summary>
        /// Drops entries Unity reports as destroyed, asserts exactly one remains and returns it;
        /// after a delete and an undo the shape is a new object, so tests read it through here
        /// instead of reusing the old view.
        /// </summary>
        static GameObject Only()
        {
            var shapes = ShapeManager.Instance.shapeCanvas.ShapesInCanvas.Where(s => s != null).ToList();
            Assert.Single(shapes);
            return shapes[0];
        }

        [Fact]
        public void UndoTakesAMoveBackAndRedoMakesItAgain()
        {
            EditorScenes.Open();
            EditorScenes.NewDesign();
            var view = EditorScenes.AddCube();
            var start = view.transform.position;

            // The step-move arrows record the selection, then move it.
            ShapeManager.Instance.AddSelectedAndChildrenToUndo(global::DataModel.UndoRedoType.Change);
            ShapeManager.Instance.MoveShapeOnAxis(5f, Vector3.right);
            ShapeManager.Instance.ActionComplete();
            EngineLoop.Frames(2);
            var moved = view.transform.position;

            UndoThenSettle();
            // Undo must restore the starting x, and redo the moved x, each to two decimals.
            Assert.Equal(start.x, Only().transform.position.x, 2);
            RedoThenSettle();
            Assert.Equal(moved.x, Only().transform.position.x, 2);
        }

        [Fact]
        public void UndoOfAnAddedShapeTakesItOffAndRedoPutsItBack()
        {
            EditorScenes.Open();
            EditorScenes.NewDesign();
            var view = EditorScenes.AddCube(new Vector3(10, 0, 0));
            var position = view.transform.position;

            // Adding the cube was itself a history step, so one undo empties the canvas and redo
            // puts it back at the same position.
            UndoThenSettle();
            Assert.Empty(ShapeManager.Instance.shapeCanvas.ShapesInCanvas.Where(s => s != null));
            RedoThenSettle();
            Assert.Equal(position, Only().transform.position);
        }

        [Fact]
        public void UndoOfADeleteBringsTheShapeBackWhereItWas()
        {
            EditorScenes.Open();
            EditorScenes.NewDesign();
            var view = EditorScenes.AddCube(new Vector3(10, 0, 0));
            var position = view.transform.position;
            ShapeManager.Instance.DeleteShape();
            EngineLoop.Frames(5);

            UndoThenSettle();
            var back = Only().GetComponent<ViewShape>();
            Assert.Equal(position, back.transform.position);
            Assert.Equal(EditorScenes.ShippedCube, back.dataModelShape.modelBase.meshUID);
            // The undone delete now waits in the redo list.
            Assert.True(ShapeManager.Instance.shapeCanvas.redoStates.Count > 0);
        }

        [Fact]
        public void UndoOfAnItemDeleteOrAddRedoneRepeatsTheStep()
        {
            EditorScenes.Open();
            EditorScenes.NewDesign();
            var canvas = ShapeManager.Instance.shapeCanvas;
            var item = new global::DataModel.Item { name = "Goal" };
            // Gives the canvas game data holding one item and keeps a reference to that same list,
            // so the checks see each change the history makes to it.
            var items = (canvas.editCanvasSaveInfo.gameData = new global::DataModel.DataModelGameData { items = { item } }).items;
            // The game's history holds an item delete that was undone.
            canvas.redoStates.Add(new DesignEditorState(item, global::DataModel.UndoRedoType.DeleteItem, 0, "maker"));

            // Redoing the DeleteItem removes the item, undoing it puts it back, and redoing it
            // again removes it once more.
            RedoThenSettle();
            Assert.Empty(items);
            UndoThenSettle();
            Assert.Equal(new[] { item }, items);
            RedoThenSettle();
            Assert.Empty(items);
            // An item add likewise: redone it adds the item, undone it takes it out, redone again it adds it back.
            canvas.redoStates.Add(new DesignEditorState(item, global::DataModel.UndoRedoType.AddItem, 0, "maker"));
            // The first redo adds the item and the undo removes it, leaving the list empty before
            // the last redo adds it back.
            RedoThenSettle();
            UndoThenSettle();
            Assert.Empty(items);
            RedoThenSettle();
            Assert.Equal(new[] { item }, items);
        }

        [Fact]
        public void UndoOfAColourPutsTheFormerColourBack()
        {
            EditorScenes.Open();
            EditorScenes.NewDesign();
            var view = EditorScenes.AddCube();
            var before = view.GetColour();
            var swatch = new GameObject("Red").AddComponent<PaletteColor>();
            // Setting the colour records its own history step, so one undo returns the colour read
            // before it and redo returns red.
            ShapeManager.Instance.SetMaker3DColor(Color.red, swatch);

            UndoThenSettle();
            Assert.Equal(before, Only().GetComponent<ViewShape>().GetColour());
            RedoThenSettle();
            Assert.Equal(Color.red, Only().GetComponent<ViewShape>().GetColour());
        }
    }
}

/*
 * Exercises the 3D stage. A sketched rectangle is extruded into a solid whose size is read from
 * its world-space mesh bounds, then checked through undo and redo, the STL export's temporary
 * copies, a refused negative height and a tool switched off. WorldBounds turns a solid's mesh into
 * an axis-aligned world box. Shortcut sends the Ctrl chords for undo and redo and waits ten frames
 * after release before returning.
 */
using System.Linq;
using Sketch.Components;
using Sketch.Components.UI;
using Sketch.Core;
using Sketch.Core.FSM;
using UnityEngine;
using Xunit;

namespace Tests.Sketch
{
    /// <summary>J64: a polygon extruded becomes a solid of that height; 3D undo and redo restore it.</summary>
    public class ModellingTests
    {
        /// <summary>
        /// Starts the box at the first world vertex with zero size, not at a default Bounds, which
        /// would sit at the origin and add (0,0,0) to the extent. Every vertex is then
        /// encapsulated. A mesh with no vertices throws on the index.
        /// </summary>
        internal static Bounds WorldBounds(SolidShape solid)
        {
            var mesh = solid.GetComponent<MeshFilter>().sharedMesh;
            var vertices = mesh.vertices.Select(v => solid.transform.TransformPoint(v)).ToArray();
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (var v in vertices) b.Encapsulate(v);
            return b;
        }

        [Fact]
        public void AnExtrudedRectangleBecomesASolidOfThatHeight()
        {
            SketchHarness.OpenNewSketch();
            SketchHarness.BeginSketchOnGroundPlane();
            SketchHarness.Tool2D("Rectangle");
            SketchHarness.Drag(new Vector3(-2, 0, -1), new Vector3(0, 0, 0), new Vector3(2, 0, 1));
            SketchHarness.FinishSketch();

            SketchHarness.ToolButton(SketchStateType.Extrude);
            SketchHarness.Click(new Vector3(0, 0, 0));
            // The cast throws if the active state is not the height-extrude state that the click
            // should have entered.
            var extrude = (SketchDrawingState_HeightExtrude)DrawingManager.SketchStateHandler.CurrentState;
            Assert.NotNull(extrude.TargetSolidShape);
            // The arrow dragged up raises the solid, then the panel's height in millimetres sets it: 20 mm, two sketch units.
            SketchHarness.Drag(SketchDrawingResourceManager.DraggableArrow.transform.position + Vector3.up * 0.5f, new Vector3(0, 1.5f, 0));
            Assert.InRange(WorldBounds(extrude.TargetSolidShape).size.y, 0.5f, 2f);
            // 20 mm at 10 mm per unit sets the height to 2 units.
            SketchHarness.Line("type " + SketchHarness.Canvas + "StereoView/ToolBarLeft/SideDrawer/ExtrudePanel/_inputHeightField 20");
            EngineLoop.Frames(5);

            var solid = extrude.TargetSolidShape;
            var bounds = WorldBounds(solid);
            Assert.Equal(2f, bounds.size.y, 2);
            // The footprint stays the rectangle's 4 by 2.
            Assert.Equal(4f, bounds.size.x, 2);
            Assert.Equal(2f, bounds.size.z, 2);

            // 3D undo and redo (the shortcuts) step back through the height change and the new solid, and forward again.
            SolidShape[] Solids() => DrawingManager.SolidObjectsParentRoot.GetComponentsInChildren<SolidShape>();
            // Three undo states are expected. Two undos leave a single solid 0.01 high, and a
            // third removes it.
            Assert.Equal(3, DrawingManager.SketchDesignDataHandler.SketchShapeCanvas.undoStates.Count);
            Shortcut(KeyCode.Z);
            Shortcut(KeyCode.Z);
            Assert.Equal(0.01f, WorldBounds(Assert.Single(Solids())).size.y, 2);
            Shortcut(KeyCode.Z);
            Assert.Empty(Solids());
            // Three redos replay all three states, back to height 2.
            Shortcut(KeyCode.Y);
            Shortcut(KeyCode.Y);
            Shortcut(KeyCode.Y);
            Assert.Equal(2f, WorldBounds(Assert.Single(Solids())).size.y, 2);
        }

        [Fact]
        public void TheExportsDummyCopiesLeaveTheSolidItsMesh()
        {
            SketchHarness.OpenNewSketch();
            var solid = SketchHarness.DrawAndExtrudeBox(new Vector3(-2, 0, -1), new Vector3(2, 0, 1), 2f);
            // The triangle count is recorded so the mesh can be compared after the copies are
            // cleaned up.
            int triangles = solid.AttachedMeshFilter.sharedMesh.triangles.Length;

            // The STL export's temporary copies of the visible shapes, written and then cleaned up.
            var dummies = global::Sketch.Helper.AdvanceModuleHelper.CreateDummyAdvancedModularShapes(DrawingManager.ExtractAdvancedModularVisibleShapes(), new Vector3(90, 0, 180));
            global::Sketch.Helper.AdvanceModuleHelper.CleanUpDummyShapes(dummies.root);
            EngineLoop.Frames(2);

            // After cleanup, the solid must still have its mesh, with the same triangle count and
            // the 2-unit height.
            Assert.True(solid.AttachedMeshFilter.sharedMesh != null);
            Assert.Equal(triangles, solid.AttachedMeshFilter.sharedMesh.triangles.Length);
            Assert.Equal(2f, WorldBounds(solid).size.y, 2);
        }

        [Fact]
        public void ANegativeHeightTypedInTheExtrudePanelIsRefusedAndLeavesTheSolidAsItWas()
        {
            SketchHarness.OpenNewSketch();
            var solid = SketchHarness.DrawAndExtrudeBox(new Vector3(-2, 0, -1), new Vector3(2, 0, 1), 2f);
            SketchHarness.ToolButton(SketchStateType.Extrude);
            // (0,2,0) is the top centre of the 2-unit box. Assert.Same confirms that the extrude
            // tool targets that existing solid.
            SketchHarness.Click(new Vector3(0, 2, 0));
            Assert.Same(solid, ((SketchDrawingState_HeightExtrude)DrawingManager.SketchStateHandler.CurrentState).TargetSolidShape);

            SketchHarness.Line("type " + SketchHarness.Canvas + "StereoView/ToolBarLeft/SideDrawer/ExtrudePanel/_inputHeightField -50");
            EngineLoop.Frames(5);
            Assert.Equal(2f, WorldBounds(solid).size.y, 2);
            // The refused -50 is replaced in the field by 20.00, the solid's current 2 units in
            // millimetres.
            Assert.Equal("20.00", SketchHarness.Field<TMPro.TMP_InputField>(Object.FindObjectOfType<global::Sketch.UI.StereoView_ExtrudeToolPanelUI>(), "_inputHeightField").text);
        }

        [Fact]
        public void TurningAToolOffGoesBackToMovingShapes()
        {
            SketchHarness.OpenNewSketch();
            SketchHarness.ToolButton(SketchStateType.Extrude);
            Assert.Equal(SketchStateType.Extrude, DrawingManager.CurrentSketchState);
            // The bar's side drawer slides in with the tool's panel and out again once the tool is off.
            var drawer = SketchHarness.Field<Doozy.Engine.UI.UIDrawer>(Object.FindObjectOfType<global::Sketch.UI.StereoView_ToolBarLeftUI>(), "_sideDrawer");
            Assert.True(drawer.Container.RectTransform.Find("ExtrudePanel").gameObject.activeInHierarchy);
            // A second press of the same tool button turns the tool off, and the state becomes
            // Move3DShape.
            SketchHarness.ToolButton(SketchStateType.Extrude);
            Assert.Equal(SketchStateType.Move3DShape, DrawingManager.CurrentSketchState);
            // Half a second gives the drawer time to slide out and deactivate.
            EngineLoop.RunFor(0.5f);
            Assert.False(drawer.gameObject.activeInHierarchy);
        }

        static void Shortcut(KeyCode key)
        {
            Input.SetKey(KeyCode.LeftControl, true);
            Input.PressKey(key);
            EngineLoop.Frames(2);
            Input.SetKey(KeyCode.LeftControl, false);
            EngineLoop.Frames(10);
        }
    }
}

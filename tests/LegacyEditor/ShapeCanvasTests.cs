/*
 * Exercises the legacy editor's shape canvas through the ShapeManager singleton. Each test opens
 * the editor scene, starts a new design and adds a cube, which becomes the sole selection. It then
 * calls one manager operation on that selection and checks the cube's transform or data model.
 * Operations that change a transform are followed by ActionComplete and a couple of engine frames,
 * so results are read only after the step is closed and the scene has updated.
 */
using CyneRa.Legacy;
using UnityEngine;
using Xunit;

namespace Tests.LegacyEditor
{
    /// <summary>J38: shapes on the canvas of the legacy editor — add, select, move, rotate, scale, flip.</summary>
    public class ShapeCanvasTests
    {
        /// <summary>
        /// Maps the shape's world position into the local space of the canvas transform, the
        /// transform that shapes are parented to (see the parent check below).
        /// </summary>
        static Vector3 CanvasPosition(ViewShape view)
        {
            return ShapeManager.Instance.shapeCanvas.canvas.InverseTransformPoint(view.transform.position);
        }

        [Fact]
        public void AShapeFromTheDrawerStandsSelectedOnTheCanvasOfTheNewDesign()
        {
            EditorScenes.Open();
            var design = EditorScenes.NewDesign();
            var view = EditorScenes.AddCube();

            Assert.Equal(EnuDesignType.Shaper, design.designType);
            Assert.NotNull(view);
            Assert.Same(ShapeManager.Instance.shapeCanvas.canvas, view.transform.parent);
            Assert.Contains(view.gameObject, ShapeManager.Instance.shapeCanvas.ShapesInCanvas);
            // The freshly added cube is the whole selection, so later manager calls that act on
            // the selection act on this cube.
            Assert.Equal(new[] { view.gameObject }, ShapeManager.Instance.selectedShapes);
            Assert.Equal(EditorScenes.ShippedCube, view.dataModelShape.modelBase.meshUID);
            // A cube needs at least 8 vertices, one per corner; the report is passed as the
            // assertion message.
            Assert.True(view.meshForDisplay.vertexCount >= 8, EditorScenes.Report());
        }

        [Fact]
        public void MovingTheSelectionAlongAnAxisCarriesTheShapeThatFar()
        {
            EditorScenes.Open();
            EditorScenes.NewDesign();
            var view = EditorScenes.AddCube();
            var before = view.transform.position;

            // Acts on the current selection, which AddCube left as this cube; ActionComplete
            // closes the step and two frames pass before the transform is read.
            ShapeManager.Instance.MoveShapeOnAxis(5f, Vector3.right);
            ShapeManager.Instance.ActionComplete();
            EngineLoop.Frames(2);

            // The x offset must equal the 5 units requested, to two decimals, while y stays where
            // it was.
            Assert.Equal(5f, view.transform.position.x - before.x, 2);
            Assert.Equal(before.y, view.transform.position.y, 2);
        }

        [Fact]
        public void RotatingByAnAngleTurnsTheShapeAboutTheAxis()
        {
            EditorScenes.Open();
            EditorScenes.NewDesign();
            var view = EditorScenes.AddCube();
            var before = view.transform.rotation;

            ShapeManager.Instance.RotateShapeByAngle(90f, Vector3.up);
            ShapeManager.Instance.ActionComplete();
            EngineLoop.Frames(2);

            // Quaternion.Angle returns the smallest angle between the two rotations, so a quarter
            // turn about up reads 90 to one decimal.
            Assert.Equal(90f, Quaternion.Angle(before, view.transform.rotation), 1);
        }

        [Fact]
        public void SettingTheWidthScalesTheShapeToIt()
        {
            EditorScenes.Open();
            EditorScenes.NewDesign();
            var view = EditorScenes.AddCube();
            var before = view.GetWorldBounds().size;

            // The target is twice the width of the world bounds measured before, e.g. a cube 10
            // wide must then read 20.
            ShapeManager.Instance.ScaleShapeTo(DimensionType.X, before.x * 2f);
            ShapeManager.Instance.ActionComplete();
            EngineLoop.Frames(2);

            Assert.Equal(before.x * 2f, view.GetWorldBounds().size.x, 1);
        }

        [Fact]
        public void FlippingMirrorsTheShape()
        {
            EditorScenes.Open();
            EditorScenes.NewDesign();
            var view = EditorScenes.AddCube();

            ShapeManager.Instance.FlipShape();
            EngineLoop.Frames(2);

            var scale = view.transform.localScale;
            // A flip on an odd number of axes makes the product of the scale components negative,
            // e.g. (-1, 1, 1) gives -1; the message prints the scale and the report.
            Assert.True(scale.x * scale.y * scale.z < 0f, "scale " + scale + "\n" + EditorScenes.Report());
            var model = view.dataModelShape.modelBase;
            // The data model must also mark the flip on at least one of its three axis flags, not
            // only the transform.
            Assert.True(model.isFlipped || model.isFlippedY || model.isFlippedZ);
        }
    }
}

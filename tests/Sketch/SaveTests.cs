using System.Linq;
using Sketch.Components;
using Sketch.Core;
using UnityEngine;
using Xunit;

namespace Tests.Sketch
{
    /// <summary>J65: a sketch design saves and opens again with its surface sketch and its solids.</summary>
    public class SaveTests
    {
        [Fact]
        public void ASavedSketchReopensWithItsSurfaceAndSolid()
        {
            SketchHarness.OpenNewSketch();
            SketchHarness.DrawAndExtrudeBox(new Vector3(-2, 0, -1), new Vector3(2, 0, 1), 2f);
            var (saved, changed) = DrawingManager.ManualSaveSketchDesign();
            Assert.True(saved && changed, SketchHarness.Dump());
            var design = DrawingManager.SketchDesignDataHandler.LoadedDesign;
            Assert.Single(design.shapeList);
            Assert.NotEmpty(design.SketchSurfaceMeshes);

            // The exit saves and closes; the design opens again from what was saved into it.
            SketchHarness.Close(true);
            Assert.False(DrawingManager.IsAdvanceModuleActive);
            SketchHarness.Open(design);

            var solid = Assert.Single(DrawingManager.SolidObjectsParentRoot.GetComponentsInChildren<SolidShape>());
            Assert.Equal(2f, ModellingTests.WorldBounds(solid).size.y, 2);
            Assert.Equal(4f, ModellingTests.WorldBounds(solid).size.x, 2);
            var surface = DrawingManager.DefaultPlaneSurfaces[0];
            Assert.Equal(4, surface.SurfaceData.SurfaceConstraintGraph.NodePoints.Count);
        }
    }
}

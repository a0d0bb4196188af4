using System.Linq;
using Sketch.Components;
using Sketch.Core;
using CyneRa.Legacy;
using CyneRa.Utilities;
using UnityEngine;
using Xunit;

namespace Tests.Sketch
{
    /// <summary>J61, J65: a sketch design, with a bevelled edge, saved with the shortcut opens again in the loader's three modes (its picture, its STL export, editing) with its surface sketch and its solid.</summary>
    public class SaveTests
    {
        static SolidShape Solid() { return Assert.Single(DrawingManager.SolidObjectsParentRoot.GetComponentsInChildren<SolidShape>()); }

        [Fact]
        public void ASavedSketchReopensInEachModeWithItsSurfaceAndSolid()
        {
            SketchHarness.OpenNewSketch();
            SketchHarness.DrawAndExtrudeBox(new Vector3(-2, 0, -1), new Vector3(2, 0, 1), 2f);
            // Its top front edge bevelled with the bevel tool's panel.
            string bevel = SketchHarness.Canvas + "StereoView/ToolBarLeft/SideDrawer/BevelPanel/";
            SketchHarness.ToolButton(SketchStateType.Bevel);
            SketchHarness.Click(new Vector3(0, 2, 0));
            SketchHarness.Click(new Vector3(0, 2, -1));
            SketchHarness.Line("type " + bevel + "_amountInputField 0.5");
            SketchHarness.Line("click " + bevel + "ApplyRow/applyButton");
            Assert.True(EngineLoop.RunUntil(() => DrawingManager.CurrentSketchState == SketchStateType.Move3DShape, 600), SketchHarness.Dump());
            // The bevel's beta warning is read and closed (the popups queued after it wait until then).
            SketchHarness.Line("click PopupCanvas/SketchMessagePopup/OKButton/_OKBtn");
            int bevelledTriangles = Solid().AttachedMeshFilter.sharedMesh.triangles.Length / 3;
            SketchHarness.Shortcut(KeyCode.S);
            var design = DrawingManager.SketchDesignDataHandler.LoadedDesign;
            Assert.Equal(2, design.shapeList.Count);
            Assert.NotEmpty(design.SketchSurfaceMeshes);
            SketchHarness.Close(true);
            Assert.False(DrawingManager.IsAdvanceModuleActive);

            // The gallery's image button: the design loads out of sight and its picture is handed back.
            var picture = Assert.IsType<Texture2D>(SketchHarness.Open(design, AdvanceModuleMode.SnapshotMode));
            Assert.Equal(Screen.width, picture.width);
            Assert.Equal(4f, ModellingTests.WorldBounds(Solid()).size.x, 2);
            SketchHarness.Dispose(AdvanceModuleMode.SnapshotMode);
            // The STL export the gallery's get-STL popup starts: the design loads in the background and its solid is written.
            string stl = System.IO.Path.Combine(Application.persistentDataPath, "box.stl");
            SketchHarness.Line("file " + stl);
            DesignManager.Instance.selectedDesign = design;
            STLExportService.Instance.StartUserSTLExportProcess(design);
            Assert.True(EngineLoop.RunUntil(() => System.IO.File.Exists(stl) && !UnityEngine.SceneManagement.SceneManager.GetSceneByName(Player.AdvanceModuleScene.Name).isLoaded, 900), SketchHarness.Dump());
            var bytes = System.IO.File.ReadAllBytes(stl);
            Assert.Equal(bevelledTriangles, System.BitConverter.ToInt32(bytes, 80));
            // The box stands on the file's +Z (Z up), its height from 0 to 2.
            var zs = Enumerable.Range(0, bevelledTriangles * 3).Select(i => System.BitConverter.ToSingle(bytes, 84 + i / 3 * 50 + 12 + i % 3 * 12 + 8)).ToList();
            Assert.Equal(0f, zs.Min(), 1);
            Assert.Equal(2f, zs.Max(), 1);
            EngineLoop.Frames(30);

            // The gallery's own designs, the design's card, and the open button of its page: the design opens for editing.
            SketchHarness.Line("click Cameras/PopupsCamera/HomeMenu/TopBar/MyDesignsTab");
            EngineLoop.RunFor(2f);
            SketchHarness.Line("click StartRoot/homePageCamera/GalleryRoot/GalleryGrid/GalleryWrapContent/GalleryItem0");
            EngineLoop.RunFor(1f);
            Assert.Same(design, DesignManager.Instance.selectedDesign);
            SketchHarness.Line("click StartRoot/Gallery/SelectedGalleryItem/Button (Edit)");
            Assert.True(EngineLoop.RunUntil(() => DrawingManager.IsAdvanceModuleActive && DrawingManager.CurrentSketchState == SketchStateType.Move3DShape, 900), SketchHarness.Dump());
            Assert.Equal(2f, ModellingTests.WorldBounds(Solid()).size.y, 2);
            Assert.Equal(bevelledTriangles, Solid().AttachedMeshFilter.sharedMesh.triangles.Length / 3);
            var surface = DrawingManager.DefaultPlaneSurfaces[0];
            Assert.Equal(4, surface.SurfaceData.SurfaceConstraintGraph.NodePoints.Count);
        }

        [Fact]
        public void ALineDeletedFromTheSketchStaysDeletedWhenTheSavedDesignReopens()
        {
            SketchHarness.OpenNewSketch();
            SketchHarness.BeginSketchOnGroundPlane();
            SketchHarness.Tool2D("Rectangle");
            SketchHarness.Drag(new Vector3(-1, 0, -1), new Vector3(1, 0, 0), new Vector3(3, 0, 1));
            SketchHarness.Tool2D("Move");
            EngineLoop.Frames(2);
            int Lines() { return DrawingManager.DefaultPlaneSurfaces[0].SurfaceData.SurfaceConstraintGraph.NodePoints.Values.Sum(n => n.ConnectedNeighbors.Count) / 2; }
            Assert.Equal(4, Lines());

            // The front line's wheel, its "Delete line".
            SketchHarness.RightClick(new Vector3(1, 0, -1));
            var wheel = Object.FindObjectOfType<global::Sketch.UI.ContextWheel.SketchEdgeContextWheel>();
            Assert.True(wheel != null && EngineLoop.RunUntil(() => wheel.HasInitialized, 120), SketchHarness.Dump());
            SketchHarness.ClickUI(SketchHarness.Field<UnityEngine.UI.Button>(wheel.SpawnedContextButtons[2], "m_button").gameObject);
            Assert.Equal(3, Lines());
            SketchHarness.FinishSketch();
            SketchHarness.Shortcut(KeyCode.S);
            var design = DrawingManager.SketchDesignDataHandler.LoadedDesign;
            SketchHarness.Close(true);

            // Opened again for editing, the sketch's records are replayed: the deleted line stays deleted.
            SketchHarness.Open(design);
            Assert.Equal(3, Lines());
        }
    }
}

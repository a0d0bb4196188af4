using System.Linq;
using CyneRa.Legacy;
using PicaVoxel;
using UnityEngine;
using Xunit;

namespace Tests.LegacyEditor
{
    /// <summary>J45: the voxel editor (Blocker) — blocks placed on the volume, saved into the design and loaded back.</summary>
    public class VoxelEditorTests
    {
        static Volume Volume { get { return World.Instance.modifyTerrain.voxelObject; } }

        static Vector3 CellCentre(int x, int y, int z)
        {
            return Volume.GetVoxelWorldPosition(x, y, z);
        }

        [Fact]
        public void BlocksPlacedOnTheVolumeAreSavedWithTheDesignAndLoadBack()
        {
            EditorScenes.Open();
            var design = EditorScenes.NewDesign(EnuDesignType.Voxel);
            Assert.True(EnuDesignType.Voxel == design.designType, EditorScenes.Report());
            var red = World.Instance.modifyTerrain.SelectColour(new Color32(255, 0, 0, 255), 0, 0);
            World.Instance.modifyTerrain.AddBlockAtMousePosition(CellCentre(3, 4, 5));
            World.Instance.modifyTerrain.AddBlockAtMousePosition(CellCentre(6, 4, 5));
            Assert.Equal(2, Volume.GetCurrentFrame().GetNumActiveVoxels());

            World.Instance.modifyTerrain.PrepareForSave();
            Assert.StartsWith("MEv1", design.otherData);

            Volume.GetCurrentFrame().ClearData();
            Assert.Equal(0, Volume.GetCurrentFrame().GetNumActiveVoxels());
            Assert.True(World.Instance.LoadData(design.otherData), EditorScenes.Report());
            Assert.Equal(red, Volume.GetVoxelAtArrayPosition(3, 4, 5).Value.data);
            Assert.Equal(new Color32(255, 0, 0, 255), Volume.PaletteColors[red]);
            Assert.True(Volume.GetVoxelAtArrayPosition(6, 4, 5).Value.Active);
            Assert.Equal(2, Volume.GetCurrentFrame().GetNumActiveVoxels());
        }

        [Fact]
        public void AnOldDenseDesignWithBlocksOfTwoLoadsItsBlocksIntoTheHalvedVolume()
        {
            EditorScenes.Open();
            EditorScenes.NewDesign(EnuDesignType.Voxel);
            // The old dense layout: one byte a cell, x, then height, then z (120 x 40 x 120); the size index (2: blocks of
            // two) in the top bits of the fourth byte, the colour in the low bits.
            var bytes = new byte[576000];
            bytes[3] = 2 << 5;
            bytes[10 * 40 * 120 + 0 * 120 + 10] = 5;
            Assert.True(World.Instance.LoadData(System.Convert.ToBase64String(bytes)), EditorScenes.Report());
            Assert.Equal(40, Volume.ZSize);
            Assert.Equal(1, Volume.GetCurrentFrame().GetNumActiveVoxels());
            Assert.Equal(6, Volume.GetVoxelAtArrayPosition(5, 5, 39).Value.data);
        }

        [Fact]
        public void TheWorkspacesDepthFieldEmptiedKeepsTheBlockVolumesDepth()
        {
            EditorScenes.Open();
            EditorScenes.NewDesign(EnuDesignType.Voxel);
            var workspace = DesignManager.Instance.workspace;
            Player.Commands.Run("click StartRoot/tabButtonParent/tabButtonGrid/workspaceTabButton");
            var depth = (workspace.zAxisInput.text, Volume.ZSize);
            Player.Commands.Run("type StartRoot/Gallery/workspace/zAxisInputParent/zAxisInput");
            Assert.Equal(depth, (workspace.zAxisInput.text, Volume.ZSize));
        }

        static Vector3 ScreenOf(int x, int y, int z) { return ReferenceManagerSplash.Instance.editorShapesCamera.WorldToScreenPoint(CellCentre(x, y, z)); }

        static void Tap(Vector3 at)
        {
            Input.SetMousePosition(at);
            EngineLoop.Frame();
            Input.SetMouseButton(0, true);
            EngineLoop.Frames(10);
            Input.SetMouseButton(0, false);
            EngineLoop.Frames(10);
        }

        static string Cells()
        {
            var cells = new System.Collections.Generic.List<string>();
            for (int z = 0; z < Volume.ZSize; z++)
                for (int y = 0; y < Volume.YSize; y++)
                    for (int x = 0; x < Volume.XSize; x++)
                        if (Volume.GetVoxelAtArrayPosition(x, y, z).Value.Active) cells.Add(x + "," + y + "," + z);
            return string.Join(" ", cells);
        }

        static void Tool(string field)
        {
            Player.Commands.Run("click StartRoot/" + field);
            EngineLoop.Frames(5);
        }

        /// <summary>A new voxel design with an L of three blocks, selected by a tap of the select tool.</summary>
        static void SelectAnL()
        {
            EditorScenes.SignInAndStartShaper("VoxelButton");
            Tap(ScreenOf(20, 20, 39));
            Tap(ScreenOf(21, 20, 39));
            Tap(ScreenOf(21, 21, 39));
            Tool("VoxelPanel/selectableCamera");
            Tap(ScreenOf(21, 20, 39));
        }

        static Vector3 IconOnScreen(ShapeUIType type) { return EditorInputTests.ScreenOf(EditorInputTests.Icon(type)); }

        [Fact]
        public void BlocksAddedAndRemovedWithTheMouseAreUndoneAndRedoneByTheButtons()
        {
            EditorScenes.SignInAndStartShaper("VoxelButton");
            Assert.Equal(EnuDesignType.Voxel, ShapeManager.Instance.GetDesign().designType);
            // The empty design's AR tab is shielded by its own shield, under it; no tab shield stands at StartRoot.
            Assert.True(Player.Commands.FindPath("StartRoot/tabButtonParent/tabButtonGrid/arTabButton/ARShield") != null && Player.Commands.FindPath("StartRoot/dynamicTabShields0") == null);
            // The add tool is on: a click on the floor puts a block on its bottom layer, a click on that block's side one beside it,
            // each in the palette colour chosen before it.
            Tool("tabButtonParent/Palette/Yellow");
            Tap(ScreenOf(20, 20, 39));
            Tool("tabButtonParent/Palette/Blue");
            Tap(ScreenOf(21, 20, 39));
            Assert.Equal("20,20,39 21,20,39", Cells());
            Assert.Equal(new Color32(255, 235, 4, 255), Volume.PaletteColors[Volume.GetVoxelAtArrayPosition(20, 20, 39).Value.data]);
            Assert.Equal(new Color32(0, 0, 255, 255), Volume.PaletteColors[Volume.GetVoxelAtArrayPosition(21, 20, 39).Value.data]);

            Player.Commands.Run("click StartRoot/uiBarsEditorScreenCamera/undoButton");
            EngineLoop.Frames(5);
            Assert.Equal("20,20,39", Cells());
            Player.Commands.Run("click StartRoot/uiBarsEditorScreenCamera/redoButton");
            EngineLoop.Frames(5);
            Assert.Equal("20,20,39 21,20,39", Cells());

            Tool("VoxelPanel/selectableSubtract");
            Assert.False(ReferenceManagerStart.Instance.selectableAdd.isSelected);
            Tap(ScreenOf(20, 20, 39));
            Assert.Equal("21,20,39", Cells());
            // Ctrl+Z brings the removed block back.
            Input.SetKey(KeyCode.LeftControl, true);
            Input.PressKey(KeyCode.Z);
            EngineLoop.Frames(3);
            Input.SetKey(KeyCode.LeftControl, false);
            Assert.Equal("20,20,39 21,20,39", Cells());

            // The block size slider at its middle adds a block of 3 (a cube of 27 on the floor), at its end one of 5; back to 1.
            Tool("VoxelPanel/selectableAdd");
            Player.Commands.Run("type StartRoot/VoxelPanel/blockSizePanel/blockSizeSlider 0.5");
            Tap(ScreenOf(10, 10, 39));
            Assert.Equal(2 + 27, Volume.GetCurrentFrame().GetNumActiveVoxels());
            Player.Commands.Run("type StartRoot/VoxelPanel/blockSizePanel/blockSizeSlider 1");
            Tap(ScreenOf(30, 10, 39));
            Assert.Equal(2 + 27 + 125, Volume.GetCurrentFrame().GetNumActiveVoxels());
            Player.Commands.Run("type StartRoot/VoxelPanel/blockSizePanel/blockSizeSlider 0");
            Tap(ScreenOf(12, 25, 39));
            Assert.Equal(2 + 27 + 125 + 1, Volume.GetCurrentFrame().GetNumActiveVoxels());
            Assert.Equal(string.Empty, EditorScenes.Report());
            // The editor left: the block size panel is hidden with the blocks panel.
            Player.Commands.Run("click Cameras/PopupsCamera/backButton");
            Assert.True(EngineLoop.RunUntil(() => !ShapeManager.Instance.isEditorEnabled, 600));
            Assert.False(ReferenceManagerStart.Instance.blockSizePanel.activeInHierarchy);
        }

        /// <summary>The blocks' destroy button turns the destroy mode on, and the place button turns it off.</summary>
        [Fact]
        public void TheDestroyAndPlaceButtonsTurnTheDestroyModeOnAndOff()
        {
            EditorScenes.Open();
            var clickType = typeof(EventManager).GetField("clicktype", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            foreach (var (name, destroy) in new[] { ("ButtonDestroy", true), ("ButtonPlace", false) })
            {
                var button = new GameObject(name).AddComponent<EventManager>();
                clickType.SetValue(button, EventManager.enuClickType.SetBlockerMode);
                button.OnClick();
                Assert.Equal(destroy, World.Instance.modifyTerrain.destroyMode);
            }
        }

        [Fact]
        public void ASelectedShapeFlipsByTheMenuAndTheFlipIsUndone()
        {
            SelectAnL();
            Tap(IconOnScreen(ShapeUIType.MenuIcon));
            EngineLoop.Frames(60);
            Tap(IconOnScreen(ShapeUIType.FlipIcon));
            // Seen from the front, the L is mirrored left to right.
            Assert.Equal("20,20,39 21,20,39 20,21,39", Cells());

            Player.Commands.Run("click StartRoot/uiBarsEditorScreenCamera/undoButton");
            EngineLoop.Frames(5);
            Assert.Equal("20,20,39 21,20,39 21,21,39", Cells());
            Assert.Equal(string.Empty, EditorScenes.Report());
        }

        /// <summary>A selection smaller than the icons keeps them apart: its rotate icon turns it, the menu's flip and duplicate flip and copy it.</summary>
        [Fact]
        public void ASmallSelectionIsTurnedFlippedAndCopiedByItsIcons()
        {
            SelectAnL();

            var rotate = IconOnScreen(ShapeUIType.RotateIcon);
            var centre = ScreenOf(21, 20, 39);
            EditorInputTests.Drag(rotate, centre + Quaternion.Euler(0, 0, 90) * (rotate - centre));
            Assert.Equal("21,20,39 20,21,39 21,21,39", Cells());
            Tap(IconOnScreen(ShapeUIType.MenuIcon));
            EngineLoop.Frames(60);
            Tap(IconOnScreen(ShapeUIType.FlipIcon));
            Assert.Equal("20,20,39 20,21,39 21,21,39", Cells());
            Tap(IconOnScreen(ShapeUIType.DuplicateIcon));
            EngineLoop.Frames(10);
            // The copy stands beside it on the floor (the bottom layer), selected.
            Assert.Equal(6, Cells().Split(' ').Length);
            Assert.All(Cells().Split(' '), cell => Assert.EndsWith(",39", cell));
            Assert.Contains("20,20,39 20,21,39", Cells());
            Assert.Equal(3, World.Instance.modifyTerrain._selectedPoints.Count);
            Assert.Equal(string.Empty, EditorScenes.Report());
        }

        /// <summary>
        /// Online (ada), the blocks panel's category button lists the user's blocks and the server's block pack; the pack pressed shows
        /// its block (locked) in the panel's grid and closes the list; the user's blocks again, none (twice).
        /// </summary>
        [Fact]
        public void TheBlocksPanelsCategoryListChoosesABlockPack()
        {
            var server = Tests.LegacySocial.LegacyScenes.Serve();
            try
            {
                const string Brick = "7b2e0c1a-0000-4000-8000-00000000b101";
                server.Store.meshes.Add(new AppServer.StoredMesh { uid = Brick, name = "Brick", type = 3, cost = 2, owner = -1, isPublic = true, modified = "2024-01-01 00:00:00" });
                server.Store.shapePacks.Add(new AppServer.ShapePack { id = 103, type = 1, name = "Brick pack", cost = 4, meshes = { Brick } });
                Tests.LegacySocial.LegacyScenes.LoginOnline();
                EditorScenes.StartShaper("VoxelButton");
                var list = VoxelPanelManager.Instance.categoryRootPanel;
                var grid = ReferenceManagerStart.Instance.shape3DInVoxelGrid.transform;
                Player.Commands.Run("click StartRoot/VoxelPanel/categoryButton");
                Assert.Equal(new[] { "_mine", "_103" }, list.GetComponentsInChildren<CategoryButton>().Select(b => b.category));
                Player.Commands.Run("click StartRoot/VoxelPanel/categoryRootPanel/Categories/pack103");
                Assert.True(EngineLoop.RunUntil(() => grid.childCount == 1 && grid.gameObject.activeInHierarchy, 300), EditorScenes.Report());
                Assert.Equal(("_103", false), (UserSettings.Instance.currentCategoryVoxel, list.activeSelf));
                Player.Commands.Run("click StartRoot/VoxelPanel/categoryButton");
                Player.Commands.Run("click StartRoot/VoxelPanel/categoryRootPanel/Categories/Category");
                Assert.True(EngineLoop.RunUntil(() => grid.childCount == 0, 300), EditorScenes.Report());
                Assert.Equal(("_mine", false), (UserSettings.Instance.currentCategoryVoxel, list.activeSelf));
                // The pack again, then the user's blocks again (known by now to be none): the pack's block gone, the no-results sign.
                foreach (var line in new[] { "categoryButton", "categoryRootPanel/Categories/pack103" }) Player.Commands.Run("click StartRoot/VoxelPanel/" + line);
                Assert.True(EngineLoop.RunUntil(() => grid.childCount == 1, 300));
                foreach (var line in new[] { "categoryButton", "categoryRootPanel/Categories/Category" }) Player.Commands.Run("click StartRoot/VoxelPanel/" + line);
                Assert.True(EngineLoop.RunUntil(() => grid.childCount == 0, 300));
                Assert.True(VoxelPanelManager.Instance.noResultsObject.activeSelf);
            }
            finally
            {
                Tests.LegacySocial.LegacyScenes.Stop(server);
                Tests.LegacySocial.LegacyScenes.Cleanup();
            }
        }
    }
}

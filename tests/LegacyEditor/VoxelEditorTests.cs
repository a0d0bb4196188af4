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
        public void TheRemoveToolEmptiesTheCellItIsUsedOn()
        {
            EditorScenes.Open();
            EditorScenes.NewDesign(EnuDesignType.Voxel);
            World.Instance.modifyTerrain.SelectColour(new Color32(0, 0, 255, 255), 0, 0);
            World.Instance.modifyTerrain.AddBlockAtMousePosition(CellCentre(2, 2, 2));
            Assert.True(Volume.GetVoxelAtArrayPosition(2, 2, 2).Value.Active);

            ReferenceManagerStart.Instance.selectableSubtract.isSelected = true;
            World.Instance.modifyTerrain.AddBlockAtMousePosition(CellCentre(2, 2, 2));
            Assert.False(Volume.GetVoxelAtArrayPosition(2, 2, 2).Value.Active);
        }
    }
}

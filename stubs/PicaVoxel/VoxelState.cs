// Stand-in for PicaVoxel.VoxelState (PicaVoxel): whether a voxel is filled.
namespace PicaVoxel
{
    public enum VoxelState : byte { Inactive = 0, Active = 1, Hidden = 2 }
}

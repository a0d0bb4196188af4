// Stand-in for PicaVoxel.MeshingMode (PicaVoxel): how chunk meshes are built (not drawn here).
namespace PicaVoxel
{
    public enum MeshingMode { Greedy, Culled, Marching }
}

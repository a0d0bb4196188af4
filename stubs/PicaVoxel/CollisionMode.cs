// Stand-in for PicaVoxel.CollisionMode (PicaVoxel): which colliders chunks get.
namespace PicaVoxel
{
    public enum CollisionMode { None, Box, MeshColliderConvex, MeshColliderConcave }
}

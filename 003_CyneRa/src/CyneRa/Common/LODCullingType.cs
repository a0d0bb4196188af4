/*
 * Chooses whether LOD culling is decided by screen ratio or by distance.
 */
namespace CyneRa.Common
{
    public enum LODCullingType
    {
        UsingScreenRatio,
        UsingDistance
    }
}

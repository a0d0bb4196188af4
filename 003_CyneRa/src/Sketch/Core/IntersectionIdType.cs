/*
 * Three intersection id kinds; DesignNotLoad comes first and is the default.
 */
namespace Sketch.Core
{
    public enum IntersectionIdType
    {
        DesignNotLoad,
        Legacy,
        Normal
    }
}

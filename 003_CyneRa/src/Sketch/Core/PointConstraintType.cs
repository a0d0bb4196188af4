/*
 * Four point constraint kinds; Dist_X comes first and is the default.
 */
namespace Sketch.Core
{
    public enum PointConstraintType
    {
        Dist_X,
        Dist_Y,
        Dist_XY,
        Angle
    }
}

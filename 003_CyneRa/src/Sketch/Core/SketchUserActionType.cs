/*
 * Five user action kinds; None comes first and is the default.
 */
namespace Sketch.Core
{
    public enum SketchUserActionType
    {
        None,
        PointSelected,
        OneNodeSelected,
        TwoNodesSelected,
        ShapeSelected
    }
}

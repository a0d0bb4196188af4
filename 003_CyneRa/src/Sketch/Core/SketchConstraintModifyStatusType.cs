/*
 * Constraint change outcomes; Success comes first and is the default value.
 */
namespace Sketch.Core
{
    public enum SketchConstraintModifyStatusType
    {
        Success,
        AddNewConstraintFailed,
        RemoveConstraintFailed
    }
}

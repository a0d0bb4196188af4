/*
 * Four constraint wheel actions; None comes first and is the default.
 */
namespace Sketch.Data.ContextWheel
{
    public enum ContextWheelConstraintActionType
    {
        None,
        AddConstraint,
        EditConstraint,
        RemoveConstraint
    }
}

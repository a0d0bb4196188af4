/*
 * Three edge wheel actions; AddNode comes first and is the default.
 */
namespace Sketch.Data.ContextWheel
{
    public enum EdgeContextWheelActionType
    {
        AddNode,
        AddConstraint,
        RemoveEdge
    }
}

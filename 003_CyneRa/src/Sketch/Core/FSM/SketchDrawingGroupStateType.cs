/*
 * Four group drawing states; None comes first and is the default.
 */
namespace Sketch.Core.FSM
{
    public enum SketchDrawingGroupStateType
    {
        None,
        SelectingGroupMembers,
        SelectingAnchorShape,
        Geometry
    }
}

/*
 * Four magnet drawing states; None comes first and is the default.
 */
namespace Sketch.Core.FSM
{
    public enum SketchDrawingMagnetStateType
    {
        None,
        SelectingShape,
        SelectingTarget,
        SelectSnapPoint
    }
}

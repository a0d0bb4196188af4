/*
 * Five boolean drawing states; None comes first and is the default.
 */
namespace Sketch.Core.FSM
{
    public enum SketchDrawingBooleanStateType
    {
        None,
        SelectingSourceShapes,
        SelectingCutShapes,
        Processing,
        ExitBoolean
    }
}

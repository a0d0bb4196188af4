/*
 * Four pattern drawing states; None comes first and is the default.
 */
namespace Sketch.Core.FSM
{
    public enum SketchDrawingPatternStateType
    {
        None,
        SelectingSourceShape,
        EditingPattern,
        Processing
    }
}

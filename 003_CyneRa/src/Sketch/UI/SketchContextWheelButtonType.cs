/*
 * Four values with Default as 0, so an unset field reads Default.
 */
namespace Sketch.UI
{
    public enum SketchContextWheelButtonType
    {
        Default,
        First,
        Last,
        Single
    }
}

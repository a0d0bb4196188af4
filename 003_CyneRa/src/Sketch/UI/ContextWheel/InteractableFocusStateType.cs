/*
 * Four values numbered 0 to 3; an unset field reads as None.
 */
namespace Sketch.UI.ContextWheel
{
    public enum InteractableFocusStateType
    {
        None,
        Hovering,
        Selected,
        Displaying
    }
}

/*
 * Four values; None is 0, and Top, Center, Bottom follow as 1 to 3.
 */
namespace Sketch.UI.Hierarchy
{
    public enum DropZoneType
    {
        None,
        Top,
        Center,
        Bottom
    }
}

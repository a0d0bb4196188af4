/*
 * Pointer state on the view cube; None is the zero default.
 */
namespace Custom.Tool
{
    public enum ViewCubePointerStatusType { None, PointerDown, PointerUp, Dragging }
}

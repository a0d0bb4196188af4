/*
 * Seven tool modes; None comes first and is the default.
 */
namespace Sketch.Core
{
    public enum SketchToolModeType
    {
        None,
        Line,
        Spline,
        Rectangle,
        Circle,
        Polygon,
        Scale
    }
}

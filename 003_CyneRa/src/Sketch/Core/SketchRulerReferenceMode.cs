/*
 * Two ruler reference modes; Shape comes first and is the default.
 */
namespace Sketch.Core
{
    public enum SketchRulerReferenceMode
    {
        Shape,
        Grid
    }
}

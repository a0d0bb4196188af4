/*
 * Three values numbered 0 to 2, so an unset field holds X.
 */
namespace Sketch.Tool.AlignmentTool
{
    public enum AlignmentAxis
    {
        X,
        Y,
        Z
    }
}

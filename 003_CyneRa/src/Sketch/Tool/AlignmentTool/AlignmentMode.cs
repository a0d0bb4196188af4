/*
 * Three values, Min = 0, Center = 1, Max = 2; an unset field holds Min.
 */
namespace Sketch.Tool.AlignmentTool
{
    public enum AlignmentMode
    {
        Min,
        Center,
        Max
    }
}

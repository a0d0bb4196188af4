/*
 * Three pattern kinds; Linear comes first, so it is the default.
 */
namespace Sketch.Core.FSM
{
    public enum PatternMode
    {
        Linear,
        Radial,
        Circular
    }
}

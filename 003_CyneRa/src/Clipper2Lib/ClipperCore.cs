/*
 * Clipping options: the boolean operation, whether a path is subject or clip, the fill rule that
 * decides insideness, and an internal point-in-polygon outcome.
 */
namespace Clipper2Lib
{
    public enum ClipType
    {
        None = 0,
        Intersection = 1,
        Union = 2,
        Difference = 3,
        Xor = 4
    }

    public enum PathType
    {
        Subject = 0,
        Clip = 1
    }

    public enum FillRule
    {
        EvenOdd = 0,
        NonZero = 1,
        Positive = 2,
        Negative = 3
    }

    internal enum PipResult
    {
        Inside = 0,
        Outside = 1,
        OnEdge = 2
    }
}

/*
 * Offset settings: how corners are joined and how path ends are capped.
 */
namespace Clipper2Lib
{
    public enum JoinType
    {
        Square = 0,
        Round = 1,
        Miter = 2
    }

    public enum EndType
    {
        Polygon = 0,
        Joined = 1,
        Butt = 2,
        Square = 3,
        Round = 4
    }
}

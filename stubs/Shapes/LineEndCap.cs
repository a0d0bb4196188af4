// Stand-in for Shapes.LineEndCap (Shapes asset).
namespace Shapes
{
    public enum LineEndCap
    {
        None = 0,
        Square = 1,
        Round = 2
    }
}

/*
 * Three-way angle classification with values -1, 0 and 1, usable as a sign.
 */
namespace GardaZo.Bevel
{
    public enum AngleKind
    {
        Smaller = -1,
        Straight = 0,
        Larger = 1,
    }
}

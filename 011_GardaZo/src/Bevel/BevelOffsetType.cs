/*
 * Five ways to interpret Amount; both BevelParams presets use Offset.
 */
namespace GardaZo.Bevel
{
    public enum BevelOffsetType
    {
        Offset = 0,

        Width = 1,

        Depth = 2,

        Percent = 3,

        Absolute = 4
    }
}

/*
 * Snapping either moves only or moves and rotates. MoveOnly is the default.
 */
namespace CyneRa.Legacy
{
    public enum SnappingMode
    {
        MoveOnly,
        MoveAndRotate
    }
}

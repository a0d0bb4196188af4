/*
 * Two vertex-mesh fill methods; both BevelParams presets use ADJ.
 */
namespace GardaZo.Bevel
{
    public enum VMeshMethod
    {
        ADJ = 0,

        CUTOFF = 1
    }
}

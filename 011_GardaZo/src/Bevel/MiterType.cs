/*
 * Miter styles for inner and outer corners; both presets use Sharp.
 */
namespace GardaZo.Bevel
{
    public enum MiterType
    {
        Sharp = 0,

        Arc = 1,

        Patch = 2
    }
}

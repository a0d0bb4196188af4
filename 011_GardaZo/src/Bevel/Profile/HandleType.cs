/*
 * Four handle types, Auto through Aligned, in the Profile namespace.
 */
namespace GardaZo.Bevel.Profile
{
    public enum HandleType
    {
        Auto = 0,

        Vector = 1,

        Free = 2,

        Aligned = 3
    }
}

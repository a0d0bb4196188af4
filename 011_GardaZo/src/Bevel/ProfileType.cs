/*
 * Chooses a superellipse or custom profile; both presets use Superellipse.
 */
namespace GardaZo.Bevel
{
    public enum ProfileType
    {
        Superellipse = 0,

        Custom = 1
    }
}

/*
 * Face strength levels, plus the mode choosing which faces get them; both BevelParams presets use
 * None.
 */
namespace GardaZo.Bevel
{
    public enum FaceStrength
    {
        None = 0,
        Weak = 1,
        Medium = 2,
        Strong = 3,
    }

    public enum FaceStrengthMode
    {
        None = 0,
        New = 1,
        Affected = 2,
        All = 3,
    }
}

/*
 * String keys for cooldown added and removed events; each value equals its name.
 */
namespace Custom.CoolDownSystem
{
    public static class CustomCoolDownConstantUtils
    {
        public const string CCD_OnAddCoolDown = "CCD_OnAddCoolDown";
        public const string CCD_OnCoolDownRemoved = "CCD_OnCoolDownRemoved";
    }
}

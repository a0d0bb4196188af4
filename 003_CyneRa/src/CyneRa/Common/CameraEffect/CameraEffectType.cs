/*
 * Camera effect kinds: none, fade in and out, fade in only, or fade out only.
 */
namespace CyneRa.Common.CameraEffect
{
    public enum CameraEffectType
    {
        None,
        GenericFadeInOut,
        GenericFadeInOnly,
        GenericFadeOutOnly,
    }
}

/*
 * Plays or stops a UI effect.
 */
namespace Doozy.Engine.UI
{
    public enum UIEffectBehavior { Play, Stop }
}

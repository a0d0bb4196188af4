/*
 * Animate with a named ease or with an AnimationCurve.
 */
namespace Doozy.Engine.UI.Animation
{
    public enum EaseType { Ease, AnimationCurve }
}

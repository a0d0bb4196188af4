/*
 * The animation channels: move, rotate, scale and fade.
 */
namespace Doozy.Engine.UI.Animation
{
    public enum AnimationAction { Move, Rotate, Scale, Fade }
}

/*
 * Animation roles; Undefined is the zero default value.
 */
namespace Doozy.Engine.UI.Animation
{
    public enum AnimationType { Undefined, Show, Hide, Loop, Punch, State }
}

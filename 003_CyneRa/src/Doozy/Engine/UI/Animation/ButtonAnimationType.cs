/*
 * Button animation styles: punch, state or Animator driven.
 */
namespace Doozy.Engine.UI.Animation
{
    public enum ButtonAnimationType { Punch, State, Animator }
}

/*
 * Selects the loop animation for normal or selected button state.
 */
namespace Doozy.Engine.UI.Animation
{
    public enum ButtonLoopAnimationType { Normal, Selected }
}

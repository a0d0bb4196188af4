/*
 * What a view does at start: nothing, hide, or show animation.
 */
namespace Doozy.Engine.UI
{
    public enum UIViewStartBehavior { DoNothing, Hide, PlayShowAnimation }
}

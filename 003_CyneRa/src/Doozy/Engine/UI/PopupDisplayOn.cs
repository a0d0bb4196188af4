/*
 * Whether a popup shows on the popup canvas or the target canvas.
 */
namespace Doozy.Engine.UI
{
    public enum PopupDisplayOn { PopupCanvas, TargetCanvas }
}

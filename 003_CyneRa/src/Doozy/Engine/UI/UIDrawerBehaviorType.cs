/*
 * Drawer behaviors for opening, closing and dragging.
 */
namespace Doozy.Engine.UI
{
    public enum UIDrawerBehaviorType { Open, Close, Drag }
}

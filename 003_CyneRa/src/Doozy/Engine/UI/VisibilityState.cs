/*
 * Visible is zero, so an uninitialized field reads as Visible.
 */
namespace Doozy.Engine.UI
{
    public enum VisibilityState { Visible, NotVisible, Hiding, Showing }
}

/*
 * Drawer container sizing: full screen, screen percentage or fixed size.
 */
namespace Doozy.Engine.UI
{
    public enum UIDrawerContainerSize { FullScreen, PercentageOfScreen, FixedSize }
}

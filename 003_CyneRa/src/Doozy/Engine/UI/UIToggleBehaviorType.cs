/*
 * Toggle events a behavior can respond to.
 */
namespace Doozy.Engine.UI
{
    public enum UIToggleBehaviorType { OnClick, OnPointerEnter, OnPointerExit, OnSelected, OnDeselected }
}

/*
 * Button events a behavior can respond to, from clicks to selection.
 */
namespace Doozy.Engine.UI
{
    public enum UIButtonBehaviorType { OnClick, OnDoubleClick, OnLongClick, OnPointerEnter, OnPointerExit, OnPointerDown, OnPointerUp, OnSelected, OnDeselected, OnRightClick }
}

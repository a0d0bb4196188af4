/*
 * Chooses whether a context wheel shows in default or drop-down form.
 */
namespace Custom.ContextWheel
{
    public enum ContextWheelDisplayType { Default, DropDownMenu }
}

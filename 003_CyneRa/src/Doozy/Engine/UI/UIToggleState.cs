/*
 * On is first, so default(UIToggleState) is On.
 */
namespace Doozy.Engine.UI
{
    public enum UIToggleState { On, Off }
}

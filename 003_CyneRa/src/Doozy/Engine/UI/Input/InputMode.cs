/*
 * Input source: none, a KeyCode or a virtual button.
 */
namespace Doozy.Engine.UI.Input
{
    public enum InputMode { None, KeyCode, VirtualButton }
}

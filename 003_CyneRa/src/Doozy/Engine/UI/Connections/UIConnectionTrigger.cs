/*
 * Triggers for a UI connection: button clicks, game event, time delay.
 */
namespace Doozy.Engine.UI.Connections
{
    public enum UIConnectionTrigger { ButtonClick, ButtonDoubleClick, ButtonLongClick, GameEvent, TimeDelay }
}

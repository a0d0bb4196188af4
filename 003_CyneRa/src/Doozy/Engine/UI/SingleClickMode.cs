/*
 * Single click handled instantly or after a delay.
 */
namespace Doozy.Engine.UI
{
    public enum SingleClickMode { Instant, Delayed }
}

/*
 * Orientation a UI element targets: portrait, landscape or any.
 */
namespace Doozy.Engine.UI
{
    public enum TargetOrientation { Portrait, Landscape, Any }
}

/*
 * String keys for context wheel events: spawning at a transform, at a position, at the mouse, or
 * nested; hiding; disposing all; and spawned and hidden notices. Each value equals its constant's
 * name.
 */
namespace Custom.ContextWheel
{
    /// <summary>
    /// Being const, these strings are copied into calling code at compile time, so changing a value
    /// needs those callers rebuilt.
    /// </summary>
    public static class ContextWheelConstantUtils
    {
        public const string ContextWheelEvent_OnSpawnContextWheel_Trasform = "ContextWheelEvent_OnSpawnContextWheel_Trasform";
        public const string ContextWheelEvent_OnSpawnContextWheel_Position = "ContextWheelEvent_OnSpawnContextWheel_Position";
        public const string ContextWheelEvent_OnSpawnContextWheelAtMousePosition = "ContextWheelEvent_OnSpawnContextWheelAtMousePosition";
        public const string ContextWheelEvent_OnSpawnNestedContextWheel = "ContextWheelEvent_OnSpawnNestedContextWheel";
        public const string ContextWheelEvent_OnHideContextWheel = "ContextWheelEvent_OnHideContextWheel";
        public const string ContextWheelEvent_OnDisposeAll = "ContextWheelEvent_OnDisposeAll";
        public const string ContextWheelEvent_OnContextWheelSpawned = "ContextWheelEvent_OnContextWheelSpawned";
        public const string ContextWheelEvent_OnContextWheelHided = "ContextWheelEvent_OnContextWheelHided";
    }
}

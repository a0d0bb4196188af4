namespace CyneRa.Utilities
{
    /// <summary>
    /// Shared timings of the fade animations.
    /// </summary>
    public static class EntityCustomeEvent
    {
        public const float FaderAnimTime = 0.5f;
    }
}

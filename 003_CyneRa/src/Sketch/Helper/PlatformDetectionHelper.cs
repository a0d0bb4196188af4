using UnityEngine;

namespace Sketch.Helper
{
    /// <summary>Mouse input on desktop players, touch on mobile ones.</summary>
    public static class PlatformDetectionHelper
    {
        public static bool UseMouseInput => !Application.isMobilePlatform;
    }
}

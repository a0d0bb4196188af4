/*
 * Passes messages unchanged to Unity's Debug.Log, LogWarning and LogError.
 */
using UnityEngine;

namespace CyneRa.Utilities
{
    /// <summary>
    /// Logs that are kept in release builds.
    /// </summary>
    public static class DebugLogUtils
    {
        public static void LogRelease(object message)
        {
            Debug.Log(message);
        }

        public static void LogWarningRelease(object message)
        {
            Debug.LogWarning(message);
        }

        public static void LogErrorRelease(object message)
        {
            Debug.LogError(message);
        }
    }
}

// Stand-in for UnityEngine.CrashReportHandler.CrashReportHandler (Unity engine): crash reports go nowhere; the metadata set is kept.
using System.Collections.Generic;

namespace UnityEngine.CrashReportHandler
{
    public static class CrashReportHandler
    {
        static readonly Dictionary<string, string> s_Metadata = new Dictionary<string, string>();

        public static bool enableCaptureExceptions { get; set; } = true;
        public static uint logBufferSize { get; set; } = 10;
        public static void SetUserMetadata(string key, string value) { s_Metadata[key] = value; }
        public static string GetUserMetadata(string key) { return s_Metadata.TryGetValue(key, out var v) ? v : null; }
    }
}

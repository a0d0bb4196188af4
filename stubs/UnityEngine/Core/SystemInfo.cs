// Stand-in for UnityEngine.SystemInfo (Unity engine): the device's description; the Player and tests may set it.
namespace UnityEngine
{
    public static class SystemInfo
    {
        /// <summary>Megabytes of system memory.</summary>
        public static int systemMemorySize { get; set; } = 8192;
        public static string deviceModel { get; set; } = "PC";
    }
}

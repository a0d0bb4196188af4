// Stand-in for UnityEngine.SystemInfo (Unity engine): the device's description; the Player and tests may set it.
namespace UnityEngine
{
    public static class SystemInfo
    {
        /// <summary>Megabytes of system memory.</summary>
        public static int systemMemorySize { get; set; } = 8192;
        public static string deviceModel { get; set; } = "PC";
        public static string deviceName { get; set; } = System.Environment.MachineName;
        public static string operatingSystem { get; set; } = System.Runtime.InteropServices.RuntimeInformation.OSDescription;
        public static DeviceType deviceType { get; set; } = DeviceType.Desktop;
        /// <summary>A fixed id for this machine (Unity gives each device its own).</summary>
        public static string deviceUniqueIdentifier { get; set; } = "00000000000000000000000000000000";
    }
}

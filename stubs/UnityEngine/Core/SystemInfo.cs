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
        /// <summary>
        /// Fixed at Linux whatever the host runs, where Unity reports the real family; every
        /// property here but processorCount has a setter, while Unity's are read-only.
        /// </summary>
        public static OperatingSystemFamily operatingSystemFamily { get; set; } = OperatingSystemFamily.Linux;
        public static string processorType { get; set; } = System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString();
        public static int processorCount { get { return System.Environment.ProcessorCount; } }
        public static int processorFrequency { get; set; }
        public static int graphicsMemorySize { get; set; }
        public static int graphicsDeviceID { get; set; }
        public static string graphicsDeviceName { get; set; } = "";
        public static string graphicsDeviceVersion { get; set; } = "";
        public static UnityEngine.Rendering.GraphicsDeviceType graphicsDeviceType { get; set; } = UnityEngine.Rendering.GraphicsDeviceType.OpenGLCore;
        /// <summary>A fixed id for this machine (Unity gives each device its own).</summary>
        public static string deviceUniqueIdentifier { get; set; } = "00000000000000000000000000000000";
    }

    public enum OperatingSystemFamily { Other = 0, MacOSX = 1, Windows = 2, Linux = 3 }
}

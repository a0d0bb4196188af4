// Stand-in for UnityEngine.DeviceType (Unity engine), with Unity's numbers.
namespace UnityEngine
{
    public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }
}

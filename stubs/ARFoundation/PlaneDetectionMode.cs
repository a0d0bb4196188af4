// Stand-in for UnityEngine.XR.ARSubsystems.PlaneDetectionMode (AR Subsystems): which planes to look for.
namespace UnityEngine.XR.ARSubsystems
{
    [System.Flags]
    public enum PlaneDetectionMode { None = 0, Horizontal = 1, Vertical = 2 }
}

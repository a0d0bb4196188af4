// Stand-in for UnityEngine.XR.ARFoundation.CameraFacingDirection (AR Foundation): which way the device camera looks.
namespace UnityEngine.XR.ARFoundation
{
    public enum CameraFacingDirection { None = 0, World = 1, User = 2 }
}

// Stand-in for UnityEngine.XR.ARFoundation.ARCameraManager (AR Foundation): the AR camera's facing; a request takes effect at once.
namespace UnityEngine.XR.ARFoundation
{
    public class ARCameraManager : MonoBehaviour
    {
        public CameraFacingDirection requestedFacingDirection { get => currentFacingDirection; set => currentFacingDirection = value; }
        public CameraFacingDirection currentFacingDirection { get; private set; } = CameraFacingDirection.World;
    }
}

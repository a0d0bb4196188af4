// Stand-in for UnityEngine.XR.ARFoundation.ARRaycastManager (AR Foundation): casts against AR trackables; none are tracked here.
namespace UnityEngine.XR.ARFoundation
{
    public class ARRaycastManager : MonoBehaviour
    {
    }
}

// Stand-in for UnityEngine.XR.ARFoundation.ARPlane (AR Foundation): a detected plane; its centre is its position and its normal its up.
namespace UnityEngine.XR.ARFoundation
{
    public class ARPlane : MonoBehaviour
    {
        public Vector3 center => transform.position;
        public Vector3 normal => transform.up;
    }
}

// Stand-in for UnityEngine.XR.ARFoundation.ARPlane (AR Foundation): a detected plane; its centre is its position, its normal its up, its size (metres) along its x and z.
namespace UnityEngine.XR.ARFoundation
{
    public class ARPlane : MonoBehaviour
    {
        public Vector3 center => transform.position;
        public Vector3 normal => transform.up;
        public Vector2 size { get; internal set; }
    }
}

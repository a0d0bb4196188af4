// Stand-in for UnityEngine.XR.ARFoundation.ARPlaneMeshVisualizer (AR Foundation): draws a plane's mesh; not rendered.
namespace UnityEngine.XR.ARFoundation
{
    public class ARPlaneMeshVisualizer : MonoBehaviour
    {
    }
}

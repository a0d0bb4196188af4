// Stand-in for ARFeatheredPlaneMeshVisualizer (AR Foundation samples): fades a plane's edges; not rendered.
namespace UnityEngine.XR.ARFoundation
{
    public class ARFeatheredPlaneMeshVisualizer : MonoBehaviour
    {
    }
}

// Stand-in for UnityEngine.XR.ARFoundation.ARPlaneMeshVisualizer (AR Foundation): gives its plane's mesh (a rectangle of the plane's size, facing up) to the plane's mesh filter and collider; not rendered.
namespace UnityEngine.XR.ARFoundation
{
    public class ARPlaneMeshVisualizer : MonoBehaviour
    {
        Vector2 m_Drawn;

        void Update()
        {
            var plane = GetComponent<ARPlane>();
            if (plane == null || plane.size == m_Drawn) return;
            m_Drawn = plane.size;
            float x = m_Drawn.x / 2f, z = m_Drawn.y / 2f;
            var mesh = new Mesh { vertices = new[] { new Vector3(-x, 0f, -z), new Vector3(-x, 0f, z), new Vector3(x, 0f, z), new Vector3(x, 0f, -z) }, triangles = new[] { 0, 1, 2, 0, 2, 3 } };
            if (GetComponent<MeshFilter>() is MeshFilter filter) filter.sharedMesh = mesh;
            if (GetComponent<MeshCollider>() is MeshCollider collider) collider.sharedMesh = mesh;
        }
    }
}

// Stand-in for UnityEngine.RaycastHit (Unity engine): what a ray hit (point, normal, distance, triangle, collider).
namespace UnityEngine
{
    public struct RaycastHit
    {
        internal Vector3 m_Point;
        internal Vector3 m_Normal;
        internal float m_Distance;
        internal int m_FaceID;
        internal Vector3 m_Barycentric;
        internal Collider m_Collider;

        public Vector3 point { get => m_Point; set => m_Point = value; }
        public Vector3 normal { get => m_Normal; set => m_Normal = value; }
        public float distance { get => m_Distance; set => m_Distance = value; }

        /// <summary>The index of the hit triangle in the mesh's triangle list (mesh.triangles[3*i..3*i+2]); -1 unless a mesh collider was hit.</summary>
        public int triangleIndex => m_FaceID;

        /// <summary>Weights of the hit triangle's three corners: point = x*v0 + y*v1 + z*v2.</summary>
        public Vector3 barycentricCoordinate { get => m_Barycentric; set => m_Barycentric = value; }

        public Collider collider => m_Collider;
        public Transform transform => m_Collider == null ? null : m_Collider.transform;
    }
}

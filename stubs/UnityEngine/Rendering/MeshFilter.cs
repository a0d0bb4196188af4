// Stand-in for UnityEngine.MeshFilter (Unity engine): holds the mesh; .mesh makes the object its own copy on first use, as Unity does.
namespace UnityEngine
{
    public sealed class MeshFilter : Component
    {
        Mesh m_Mesh;
        bool m_OwnMesh;

        public Mesh sharedMesh
        {
            get => m_Mesh;
            set { m_Mesh = value; m_OwnMesh = false; }
        }

        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null) { m_Mesh = new Mesh(); m_OwnMesh = true; }
                else if (!m_OwnMesh)
                {
                    var copy = Instantiate(m_Mesh);
                    copy.name = m_Mesh.name + " Instance";
                    m_Mesh = copy;
                    m_OwnMesh = true;
                }
                return m_Mesh;
            }
            set { m_Mesh = value; m_OwnMesh = true; }
        }
    }
}

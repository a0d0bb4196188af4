// Stand-in for UnityEngine.ProBuilder.MeshOperations.MeshImporter (ProBuilder package): makes a ProBuilderMesh from the object's MeshFilter mesh.
namespace UnityEngine.ProBuilder.MeshOperations
{
    public sealed class MeshImporter
    {
        readonly GameObject m_GameObject;

        public MeshImporter(GameObject gameObject)
        {
            m_GameObject = gameObject;
        }

        /// <summary>Adds (or reuses) the ProBuilderMesh and fills it with one face per triangle.</summary>
        public bool Import()
        {
            var filter = m_GameObject.GetComponent<MeshFilter>();
            if (filter == null || filter.sharedMesh == null)
                return false;
            var pb = m_GameObject.GetComponent<ProBuilderMesh>() ?? m_GameObject.AddComponent<ProBuilderMesh>();
            pb.SetFromMesh(filter.sharedMesh);
            return true;
        }
    }
}

using UnityEngine;

namespace MantisLODEditor
{
    public static class MeshUuidExtension
    {
        /// <summary>
        /// The key a mesh's LOD table is kept under: the same for every holder sharing one mesh
        /// object, different for different meshes.
        /// </summary>
        public static string get_uuid_from_mesh(this Mesh mesh)
        {
            return mesh.name + "_" + mesh.GetInstanceID();
        }
    }
}

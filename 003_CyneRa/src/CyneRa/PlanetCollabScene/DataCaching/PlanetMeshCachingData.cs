/*
 * Holds the raw vertices, normals, per-submesh triangle indices and material names of a cached
 * mesh, and turns them into a Unity Mesh. LoadMeshAsync builds an instance from a cache file and
 * calls ToMesh, and SaveMeshAsync writes these same fields.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.DataCaching
{
    [System.Serializable]
    public class PlanetMeshCachingData
    {
        public Vector3[] vertices;
        public List<int[]> submeshIndices; // Triangles per submesh
        public List<string> matFileNames; // List of mat data per submesh
        public Vector3[] normals; // Flat shaded normals
        
        /// <summary>
        /// Stores the passed arrays and lists by reference, without copying them.
        /// </summary>
        public PlanetMeshCachingData(Vector3[] verts, List<int[]> submeshes, List<string> matNames, Vector3[] tempNormals)
        {
            vertices = verts;
            submeshIndices = submeshes;
            matFileNames = matNames;
            normals = tempNormals;
        }

        /// <summary>
        /// Returns null when there are fewer than three vertices or when the normal count differs
        /// from the vertex count. LoadMeshAsync treats that null as a failed load.
        /// </summary>
        public Mesh ToMesh(bool uploadToGPU = true)
        {
            if (vertices == null || vertices.Length == 0 || vertices.Length < 3)
            {
                return null;
            }

            if (normals == null || normals.Length == 0 || normals.Length != vertices.Length)
            {
                return null;
            }
            
            var mesh = new Mesh();
            // For example, 70000 vertices switch to 32-bit indices, while 60000 stay at 16-bit.
            mesh.indexFormat = vertices.Length > 65535 ? UnityEngine.Rendering.IndexFormat.UInt32 : UnityEngine.Rendering.IndexFormat.UInt16;
            mesh.vertices = vertices;

            // subMeshCount is set before the SetTriangles loop so that every submesh index used in
            // the loop is valid.
            mesh.subMeshCount = submeshIndices.Count;
            
            mesh.normals = normals;
            for (int subMeshIndex = 0; subMeshIndex < submeshIndices.Count; subMeshIndex++)
            {
                mesh.SetTriangles(submeshIndices[subMeshIndex], subMeshIndex);
            }
            
            mesh.RecalculateBounds();
            
            // Upload mesh data to GPU and free system memory if requested
            if (uploadToGPU)
            {
                // UploadMeshData(true) drops the mesh's CPU-side copy and makes it unreadable from
                // script. The arrays held by this object stay available.
                mesh.UploadMeshData(true);
            }
            
            return mesh;
        }
    }
}

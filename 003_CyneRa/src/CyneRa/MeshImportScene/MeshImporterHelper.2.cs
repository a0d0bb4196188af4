using System;
using System.IO;
using g3;

namespace CyneRa.MeshImportScene
{
    public static partial class MeshImporterHelper
    {
        /// <summary>
        /// Reads the chosen OBJ or STL file into a mesh, refuses it when it is empty or not
        /// manifold, and keeps its largest connected piece as the imported mesh. An empty path
        /// means the dialog was cancelled.
        /// </summary>
        private static bool PreProcessImportedMesh(string importFilePath, out ImportMeshDataContainer importedMeshContainer, out string failReason)
        {
            importedMeshContainer = null;
            failReason = null;

            if (string.IsNullOrEmpty(importFilePath))
            {
                failReason = "No mesh file was chosen";
                return false;
            }

            string extension = Path.GetExtension(importFilePath).TrimStart('.').ToLowerInvariant();
            if (Array.IndexOf(VisibleFileExtension, extension) < 0)
            {
                failReason = "Only " + string.Join(", ", VisibleFileExtension) + " files can be imported";
                return false;
            }

            DMesh3 importedDMesh;
            try
            {
                using (FileStream stream = File.OpenRead(importFilePath))
                {
                    importedDMesh = StandardMeshReader.ReadMesh(stream, extension);
                }
            }
            catch (Exception exception)
            {
                failReason = "The mesh file could not be read: " + exception.Message;
                return false;
            }

            if (importedDMesh == null || importedDMesh.TriangleCount == 0)
            {
                failReason = "The mesh file holds no triangles";
                return false;
            }

            if (!importedDMesh.CheckValidity())
            {
                failReason = "The imported shape is not manifold or has other defects";
                return false;
            }

            importedMeshContainer = CreateNativeMesh(MeshConnectedComponents.LargestT(importedDMesh), Path.GetFileNameWithoutExtension(importFilePath));
            if (importedMeshContainer == null)
            {
                failReason = "The winding order of the imported shape could not be found";
                return false;
            }

            return true;
        }
    }
}

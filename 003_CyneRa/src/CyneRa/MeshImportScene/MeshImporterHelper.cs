/*
 * Loads a user-chosen OBJ or STL file into a Unity mesh and registers it as a user mesh.
 * StartMeshImportProcess opens a file dialog and reads the file with the g3 mesh library. It
 * rejects empty, invalid or unreadable meshes and keeps the largest connected component.
 * CreateNativeMesh then rebuilds that component as a Unity Mesh with clockwise winding, centred on
 * the origin and scaled to fit DefaultMeshBound. ConvertAndAddToLocalShaper later turns the
 * resulting container into a DataModelMesh, adds tags and UVs, and hands it to MeshManager.
 */
using System;
using System.Collections.Generic;
using Crosstales.FB;
using g3;
using CyneRa.Helper;
using CyneRa.Legacy;
using MCut_Dotnet;
using Newtonsoft.Json;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;
using Vector3 = UnityEngine.Vector3;

namespace CyneRa.MeshImportScene
{
    /// <summary>
    /// Carries one imported mesh from the import step to the conversion step.
    /// </summary>
    [Serializable]
    public class ImportMeshDataContainer
    {
        public string meshId;
        public string meshName;
        public string meshDescription;
        public Mesh nativeMesh;
        /// <summary>
        /// These lists hold the positions and triangle indices as read from the file. They are
        /// neither scaled nor rewound; nativeMesh holds the centred, scaled and rewound version.
        /// </summary>
        public List<Vector3> vertices;
        public List<int> indices;
        public GameObject referencedSceneObject;
        
        /// <summary>
        /// Without a scene object these fall back to the origin, no rotation and unit scale; the
        /// scale is the local scale, not the world scale.
        /// </summary>
        public Vector3 WorldSpacePos => referencedSceneObject != null ? referencedSceneObject.transform.position : Vector3.zero;
        public Quaternion WorldSpaceRot => referencedSceneObject != null ? referencedSceneObject.transform.rotation : Quaternion.identity;
        public Vector3 WorldSpaceScale => referencedSceneObject != null ? referencedSceneObject.transform.localScale : Vector3.one;
    }

    public static partial class MeshImporterHelper
    {
        /// <summary>
        /// Used both as the dialog filter and as the allowed list when the chosen path is checked.
        /// </summary>
        public static string[] VisibleFileExtension = new[] {"obj", "stl"};
        /// <summary>
        /// Centred at the origin and 4 units on each side; imported meshes are fitted inside it.
        /// </summary>
        public static Bounds DefaultMeshBound = new Bounds(Vector3.zero, Vector3.one * 4);
        
        /// <summary>
        /// Runs synchronously. Exactly one of the two callbacks is invoked, if it is not null, and
        /// the failure callback receives the reason text.
        /// </summary>
        public static void StartMeshImportProcess(Action<ImportMeshDataContainer> onImportSuccess, Action<string> onImportFailed)
        {
            string importFilePath = GetImportMeshFilePath();
            
            if (PreProcessImportedMesh(importFilePath, out ImportMeshDataContainer importedMeshContainer, out string failReason))
            {
                onImportSuccess?.Invoke(importedMeshContainer);
            }
            else
            {
                onImportFailed?.Invoke(failReason);
            }
        }
        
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

            // Compared in lower case without the dot, so "Model.OBJ" gives "obj" and passes the
            // check.
            string extension = System.IO.Path.GetExtension(importFilePath).TrimStart('.').ToLowerInvariant();
            if (Array.IndexOf(VisibleFileExtension, extension) < 0)
            {
                failReason = "Only " + string.Join(", ", VisibleFileExtension) + " files can be imported";
                return false;
            }

            DMesh3 importedDMesh;
            try
            {
                using (System.IO.FileStream stream = System.IO.File.OpenRead(importFilePath))
                {
                    // The extension tells the reader which format to parse.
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

            // CreateNativeMesh returns null only when no winding order can be found for the faces.
            importedMeshContainer = CreateNativeMesh(MeshConnectedComponents.LargestT(importedDMesh), System.IO.Path.GetFileNameWithoutExtension(importFilePath));
            if (importedMeshContainer == null)
            {
                failReason = "The winding order of the imported shape could not be found";
                return false;
            }

            return true;
        }
        /// <summary>
        /// Moves the mesh's bounds centre to the origin and scales it uniformly so it fits inside
        /// targetBounds; only the target's size is used, never its centre. Example: a mesh of size
        /// (2,8,1) and a 4-unit target give scales 2, 0.5 and 4, so 0.5 is chosen and the result
        /// has size (1,4,0.5). The input mesh is changed in place and returned.
        /// </summary>
        private static Mesh ShiftAndScaleMesh(Mesh inputMesh, Bounds targetBounds)
        {
            // Calculate the current bounds of the mesh
            Vector3[] vertices = inputMesh.vertices;
            Bounds currentBounds = inputMesh.bounds;
            
            // Calculate the center of the mesh
            Vector3 meshCenter = currentBounds.center;
            
            // Calculate the size of the mesh
            Vector3 meshSize = currentBounds.size;
            
            // Calculate uniform scale to fit within target bounds
            Vector3 targetSize = targetBounds.size;
            // A flat mesh with zero size on one axis gets an infinite scale on that axis, so the
            // minimum comes from the other axes.
            float scaleX = targetSize.x / meshSize.x;
            float scaleY = targetSize.y / meshSize.y;
            float scaleZ = targetSize.z / meshSize.z;
            
            // Use the smallest scale to maintain aspect ratio
            float uniformScale = Mathf.Min(scaleX, scaleY, scaleZ);
            
            // Create new vertices array
            Vector3[] newVertices = new Vector3[vertices.Length];
            
            // Apply shift and scale to all vertices
            for (int i = 0; i < vertices.Length; i++)
            {
                // Shift vertex by negative center offset
                Vector3 shiftedVertex = vertices[i] - meshCenter;
                
                // Uniformly scale the vertex
                newVertices[i] = shiftedVertex * uniformScale;
            }
            
            // Update mesh with new vertices
            inputMesh.vertices = newVertices;
            
            // Recalculate bounds and normals to reflect changes
            inputMesh.RecalculateBounds();
            // Normals are rebuilt after moving the vertices; the bounds were recalculated just
            // before, so they match the new positions.
            inputMesh.RecalculateNormals();
            
            return inputMesh;
        }
        
        private static string GetImportMeshFilePath()
        {
            string title = string.Empty;
            string documentsDir = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            
            // The dialog starts in the desktop folder and allows one file of the listed
            // extensions; the returned path goes straight to PreProcessImportedMesh.
            return FileBrowser.Instance.OpenSingleFile("Choose a mesh file", documentsDir, title, VisibleFileExtension);
        }
        
        private static ImportMeshDataContainer CreateNativeMesh(in DMesh3 singleConnectedDMesh, in string meshName)
        {
            List<UnityEngine.Vector3> worldPosList = new List<UnityEngine.Vector3>();
            List<int> indicesList = new List<int>();
            
            // Positions are copied in index order so that the triangle indices copied below keep
            // pointing at the same vertices.
            for (int i = 0; i < singleConnectedDMesh.VertexCount; i++)
            {
                worldPosList.Add(new Vector3(singleConnectedDMesh.GetVertexf(i).x, singleConnectedDMesh.GetVertexf(i).y, singleConnectedDMesh.GetVertexf(i).z));
            }
            
            for (int i = 0; i < singleConnectedDMesh.TriangleCount; ++i)
            {
                var tri = singleConnectedDMesh.GetTriangle(i);
                var i0 = tri[0];
                var i1 = tri[1];
                var i2 = tri[2];
                indicesList.Add(i0);
                indicesList.Add(i1);
                indicesList.Add(i2);
            }
            
            UnityEngine.Vector3[] vertices = worldPosList.ToArray();
            
            // Groups the flat index list into triples, one per face: [0,1,2,2,1,3] becomes
            // [[0,1,2],[2,1,3]].
            MCut_Dotnet.ConversionHelper.ConvertToListList(indicesList, 3, out List<List<int>> faces);
            
            MCut_Dotnet.WindOrderType wot = MCut_Dotnet.MCutHelper.GetMeshWindingOrder(vertices, faces);
            
            if (wot == MCut_Dotnet.WindOrderType.None)
            {
                UnityEngine.Debug.LogError("RebuildMesh: Get winding order error...");
                return null;
            }
            
            // Reverse the winding order to meet D3D11 standard
            if (wot != MCut_Dotnet.WindOrderType.CW)
            {
                // Faces that are not clockwise are reversed, so every rebuilt mesh has clockwise
                // winding, which Unity treats as front-facing.
                faces = MCut_Dotnet.MCutHelper.ReverseWindingOrder(faces);
            }
            
            // The flattened, possibly reversed indices are what the Unity mesh uses; indicesList
            // keeps the original order.
            List<int> indices = MCut_Dotnet.ConversionHelper.ConvertToList(faces);
            
            // Recreate mesh
            var rebuildMesh = new UnityEngine.Mesh()
            {
                name = string.IsNullOrEmpty(meshName) 
                    ? "TestImportedMesh" 
                    : meshName,
                indexFormat = vertices.Length > 65535 
                    ? IndexFormat.UInt32 
                    : IndexFormat.UInt16,
            };
            
            rebuildMesh.SetVertices(vertices);
            // 16-bit indices can address vertices 0 to 65535 only, so a mesh with 70000 vertices
            // is given UInt32 before its triangles are set.
            rebuildMesh.triangles = indices.ToArray();
            
            // Calculate normals and tangets needed for rendering
            rebuildMesh.RecalculateNormals();
            // Normals, tangents and bounds are computed before ShiftAndScaleMesh, which recomputes
            // only bounds and normals after moving the vertices.
            rebuildMesh.RecalculateTangents();
            
            // Recalculate the bounding box of the mesh for correct camera control.
            rebuildMesh.RecalculateBounds();
            
            // Returns the same mesh it was given, so rebuildMesh now holds the centred, scaled
            // vertices.
            ShiftAndScaleMesh(rebuildMesh, DefaultMeshBound);
            
            return new ImportMeshDataContainer()
            {
                meshId = Guid.NewGuid().ToString(),
                meshName = string.IsNullOrEmpty(meshName) 
                    ? "TestImportedMesh" 
                    : meshName,
                nativeMesh = rebuildMesh,
                vertices = worldPosList,
                indices = indicesList
            };
        }

        /// <summary>
        /// Builds a local, public, user-type DataModelMesh from the container and passes it to the
        /// callback. A null container yields a null callback result, and nothing is registered.
        /// </summary>
        public static void ConvertAndAddToLocalShaper(ImportMeshDataContainer importedMeshData, string[] aTags, string languageCode = "en", Action<DataModelMesh> onComplete = null)
        {
            if (importedMeshData == null)
            {
                onComplete?.Invoke(null);
                return;
            }
            
            DataModelMesh toBeImportedMesh = new DataModelMesh();
            toBeImportedMesh.isOnServer = false;
            toBeImportedMesh.uniqueID = importedMeshData.meshId;
            toBeImportedMesh.meshName = importedMeshData.meshName;
            toBeImportedMesh.SetLocalisedName(importedMeshData.meshName);
            toBeImportedMesh.isPublic = true;
            toBeImportedMesh.meshType = DataModel.MeshType.User;
            
            foreach (string tag in aTags)
            {
                DataModel.DataModelTag tempTag = new DataModel.DataModelTag();
                
                tempTag.text = tag;
                tempTag.userID = SocialManager.Instance.m_nUserID;
                tempTag.languageCode = languageCode;
                
                // Tags already present, as judged by DesignActionHelper.TagExists, are skipped, so
                // repeated entries in aTags are added once.
                if (!DesignActionHelper.TagExists(toBeImportedMesh.tagDatas, tempTag))
                {
                    toBeImportedMesh.tagDatas.Add(tempTag);
                }
            }
            
            toBeImportedMesh.isInDrawer = false;
            toBeImportedMesh.attachmentPoints = new Vector3[0];
            toBeImportedMesh.attachmentRotations = new Vector3[0];
            toBeImportedMesh.initialScale = 1;
            // Geometry comes from nativeMesh, so the stored mesh has the centred, scaled,
            // clockwise data rather than the raw lists.
            toBeImportedMesh.triangles = importedMeshData.nativeMesh.triangles;
            toBeImportedMesh.vertices = importedMeshData.nativeMesh.vertices;
            toBeImportedMesh.uv = importedMeshData.nativeMesh != null ? importedMeshData.nativeMesh.uv : null;
            
            // CreateNativeMesh sets no UVs, so Unity returns an empty array here and UVs are
            // generated from the vertex positions.
            if (toBeImportedMesh.uv.Length == 0)
            {
                toBeImportedMesh.uv = UvCalculator.CalculateUVs(importedMeshData.nativeMesh.vertices, 1);
            }
            
            toBeImportedMesh.isBaseDataLoaded = true;
            toBeImportedMesh.GenerateSmoothSplitMesh();
           
            toBeImportedMesh.isGenerated = true;
            toBeImportedMesh.ownerID = 0;

            // The mesh is registered with MeshManager before onComplete runs, so the callback
            // already sees it added.
            MeshManager.Instance.AddMeshData(toBeImportedMesh);
            
            onComplete?.Invoke(toBeImportedMesh);
        }
    }
}

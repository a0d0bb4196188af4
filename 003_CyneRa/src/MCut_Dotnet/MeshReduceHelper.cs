/*
 * Simplifies a triangle mesh with MantisLODEditor. The arrays are loaded into a temporary Unity
 * mesh, and the library prepares it, simplifies it and applies the requested quality. The reduced
 * vertices and triangles are then copied out and the temporary mesh is destroyed. False is
 * returned only for null or empty input.
 */
using System;
using System.Collections.Generic;
using Custom.Tool;
using MantisLODEditor;
using UnityEngine;
using UnityEngine.Rendering;

namespace MCut_Dotnet
{
    public static class MeshReduceHelper
    {
        /// <summary>
        /// User MantisLODEditor open source lib to simplify mesh quality
        /// </summary>
        /// <param name="targetMesh"></param>
        /// <returns></returns>
        public static bool GetSimplifiedMesh(Vector3[] targetVertices, int[] targetIndices, out List<Vector3> convertedVertices, out List<int> convertedIndices, Single quality = 90f)
        {
            convertedVertices = null;
            convertedIndices = null;

            if (targetVertices == null)
                return false;

            if (targetIndices == null)
                return false;

            if (targetVertices.Length == 0)
                return false;

            if (targetIndices.Length == 0)
                return false;

            // 32-bit indices let the temporary mesh hold more than 65,535 vertices.
            var newUnityMesh = new UnityEngine.Mesh();
            //free to use ushort if you dont really need 32-bit for index
            newUnityMesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            newUnityMesh.SetVertices(targetVertices);
            newUnityMesh.SetTriangles(targetIndices, 0);

            var backupMantisMesh = new MantisLODEditor.Mantis_Mesh[1] { new Mantis_Mesh { mesh = newUnityMesh } };


            MantisLODEditorUtility.PrepareSimplify(backupMantisMesh, true);
            MantisLODEditorUtility.Simplify(backupMantisMesh, true, true, true, true, true, true, 0);
            MantisLODEditorUtility.SetQuality(backupMantisMesh, quality);

            // The result is copied after SetQuality and before FinishSimplify is called.
            convertedVertices = new List<Vector3>(backupMantisMesh[0].mesh.vertices);
            convertedIndices = new List<int>(backupMantisMesh[0].mesh.triangles);

            MantisLODEditorUtility.FinishSimplify(backupMantisMesh, true, false);

            if (newUnityMesh != null)
                UnityEngine.Object.Destroy(newUnityMesh);

            return true;
        }
    }
}

/*
 * Serializes mesh data as Wavefront OBJ text and can write that text to disk. The GameObject,
 * MCutInput and flat-triangle overloads all turn their input into double coordinates plus per-face
 * index lists, then pass it to the five-argument ExportToObjStr, which emits one g line, one v
 * line per vertex and one f line per face. Local-space input is moved into world space through a
 * transform, x is mirrored when ConvertLeftRightHandCoord is set, and faces are written reversed
 * when the transform's scale mirrors the mesh. CheckAndParseVertices separately fills whichever of
 * the float or double vertex lists is missing.
 */
using MCut_Dotnet;
using CyneRa.Geometry3Sharp;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

namespace Custom.Tool
{
    public static class MeshToObjHelper
    { 
        // Convert MCUT's Output from MCUt Plugin to *.Obj mesh 
        //                                                      OR
        // Concert Left-Handed Unity Mesh to Right-Handed *.Obj mesh  - Testing
        public static bool ConvertLeftRightHandCoord { get; set; } = true;

        public static string ExportToObjStr(GameObject targetGOs)
        {
            return ExportToObjStr(MCutHelper.GetMCutInputFromGameObject(targetGOs));
        }

        public static string ExportToObjStr(MCutInput inputData)
        {
            if (inputData == null) return string.Empty;

            // DoubleVerts is filled on the caller's input object, so the doubles remain there
            // after the call.
            if (inputData.DoubleVerts == null ||inputData.DoubleVerts.Count == 0)
            {
                inputData.DoubleVerts = ConversionHelper.ConvertToDoubleList(inputData.Verts);
            }

            return ExportToObjStr(inputData.TargetName, inputData.IsWorldSpace, inputData.ShapeTransform, 
                                  inputData.DoubleVerts, inputData.PolygonIndices);
        }

        public static string ExportToObjStr(List<Vector3> vertices,  List<int> triangleIndices, string objName)
        {
            List<double> doubleVertices = ConversionHelper.ConvertToDoubleList(vertices);
            // Groups the flat list in threes, one face per triangle; the data is treated as
            // already in world space, so no transform is applied.
            ConversionHelper.ConvertToListList(triangleIndices, 3, out List<List<int>> indices);
             
            return ExportToObjStr(objName, true, null, doubleVertices, indices);
        }

        public static string ExportToObjStr(string meshName, bool isWorldSpace, Transform shapeTransform, 
                                            List<double> verts, List<List<int>> indices)
        { 
            StringBuilder mStringBuilder = new StringBuilder();
            string newObjectName = meshName; 
                                                  
            mStringBuilder.AppendLine("g " + newObjectName);

            // check if we need to transform the newly created object vertices to match the shape
            if (shapeTransform != null && !isWorldSpace)
            {
                // When a child named mcut exists, its transform is used instead of the shape's
                // own.
                var mcutTargetGO = shapeTransform.Find("mcut");

                if(mcutTargetGO != null)
                {
                    shapeTransform = mcutTargetGO;
                }
            }

            // Only the sign matters: a negative product of the scale components means an odd
            // number of mirrored axes. For example, (-1, 2, 1) gives -2, which turns the faces
            // over below; world-space output or a missing transform uses 1.
            float determinantSign = isWorldSpace ? 1 : (shapeTransform ? shapeTransform.lossyScale.x * shapeTransform.lossyScale.y * shapeTransform.lossyScale.z : 1);

            // Coordinates are packed as x, y, z per vertex; a leftover of one or two values is
            // ignored.
            int numVertices = verts.Count / 3;

            for (int i = 0; i < numVertices; ++i)
            {
                var globalVertPos = new g3.Vector3d(verts[(i * 3) + 0], verts[(i * 3) + 1], verts[(i * 3) + 2]);
                
                if (!isWorldSpace && shapeTransform != null)
                {
                    // Applies scale, then rotation about the origin, then translation, which is
                    // the order a Unity transform uses to go from local to world space.
                    globalVertPos = Geometry3SharpLibHelper.MultiplyVec3s_Double(globalVertPos, new g3.Vector3d(shapeTransform.lossyScale.x, shapeTransform.lossyScale.y, shapeTransform.lossyScale.z));

                    // Convert rotation and position: only if in local output mode
                    globalVertPos = Geometry3SharpLibHelper.RotateAroundPoint_Double(globalVertPos, g3.Vector3d.Zero, shapeTransform.rotation);
                    globalVertPos = globalVertPos + new g3.Vector3d(shapeTransform.position.x, shapeTransform.position.y, shapeTransform.position.z);
                }

                // Negating x mirrors each vertex across the YZ plane, swapping Unity's left-handed
                // axes for right-handed ones; LoadFromString negates x again on read.
                if(ConvertLeftRightHandCoord)
                    globalVertPos.x *= -1;

                // The invariant culture keeps the decimal separator a period whatever the system
                // locale, so locales that use a comma do not change the numbers written.
                mStringBuilder.AppendLine("v " + globalVertPos.x.ToString(CultureInfo.InvariantCulture) + " " + globalVertPos.y.ToString(CultureInfo.InvariantCulture) + " " + globalVertPos.z.ToString(CultureInfo.InvariantCulture));
            }


            string newObjectIndices = string.Empty;
            for (int i = 0; i < indices.Count; ++i)
            {
                int[] tri = indices[i].ToArray();

                // output indices of the triangle
                newObjectIndices = "f";

                // OBJ indices are one-based, so tri [0, 1, 2] becomes f 1 2 3, or f 3 2 1 when a
                // negative scale mirrors the mesh.
                if(determinantSign < 0 && isWorldSpace == false)
                {
                    for (int j = tri.Length - 1; j >= 0; --j)
                    {
                        newObjectIndices += " " + ((tri[j] + 1).ToString());
                    } 
                }
                else
                {
                    for (int j = 0; j < tri.Length; ++j)
                    {
                        newObjectIndices += " " + ((tri[j] + 1).ToString());
                    }
                }

                mStringBuilder.AppendLine(newObjectIndices);
            }

            return mStringBuilder.ToString();
        }

        /// <summary>
        /// Ensures Verts and DoubleVerts are both filled from whichever one has data. Returns true
        /// if both already had data or one was built from the other, and false when both are null
        /// or empty. Lists that both exist are not compared, and the float copies keep only single
        /// precision.
        /// </summary>
        public static bool CheckAndParseVertices(ref MCutInput meshInfo)
        {
            bool hasDoubleVerts = false;
            bool hasVerts = false;

            if(meshInfo.DoubleVerts != null && meshInfo.DoubleVerts.Count > 0)
            {
                hasDoubleVerts = true;
            }

            if (meshInfo.Verts != null && meshInfo.Verts.Count > 0)
            {
                hasVerts = true;
            }

            bool success = (hasVerts && hasDoubleVerts);

            if (!success)
            {
                if (hasDoubleVerts && !hasVerts)
                {
                    meshInfo.Verts = new List<Vector3>();
                    int numVertices = meshInfo.DoubleVerts.Count / 3;

                    for (int i = 0; i < numVertices; ++i)
                    {
                        Vector3 vertex = new Vector3((float)meshInfo.DoubleVerts[i * 3], (float)meshInfo.DoubleVerts[i * 3 + 1], (float)meshInfo.DoubleVerts[i * 3 + 2]);
                        meshInfo.Verts.Add(vertex);
                    }

                    success = true;
                }
                else if (!hasDoubleVerts && hasVerts)
                {
                    meshInfo.DoubleVerts = new List<double>();

                    for (int i = 0; i < meshInfo.Verts.Count; ++i)
                    {
                        double x = meshInfo.Verts[i].x;
                        double y = meshInfo.Verts[i].y;
                        double z = meshInfo.Verts[i].z;
                        meshInfo.DoubleVerts.Add(x);
                        meshInfo.DoubleVerts.Add(y);
                        meshInfo.DoubleVerts.Add(z);
                    }

                    success = true;
                }
            }

            return success;
        }


        #region Convert MCUT Output _Scripts to a *.Obj mesh file
        public static bool ExportMeshToObjDisk(string savePath, GameObject target)
        {
            string RawObjStr = ExportToObjStr(target);

            // The string overloads always emit at least a g line, so an empty result here means
            // the input was null.
            if (RawObjStr == string.Empty || string.IsNullOrEmpty(RawObjStr))
                return false;

            using (Stream stream = MCutHelper.GenerateStreamFromString(RawObjStr))
            {
                // File.Create overwrites any existing file at savePath; the stream length also
                // serves as the buffer size.
                var fileStream = File.Create(savePath, (int)stream.Length);
                byte[] bytesInStream = new byte[stream.Length];
                stream.Read(bytesInStream, 0, (int)bytesInStream.Length);
                fileStream.Write(bytesInStream, 0, bytesInStream.Length);
                fileStream.Close();
            }
            return true;
        }

        public static bool ExportMeshToObjDisk(string savePath,string objStr)
        {
            // Unlike the GameObject overload, the text is written as given, with no check that it
            // is OBJ.
            if (objStr == string.Empty || string.IsNullOrEmpty(objStr))
                return false;

            using (Stream stream = MCutHelper.GenerateStreamFromString(objStr))
            {
                var fileStream = File.Create(savePath, (int)stream.Length);
                byte[] bytesInStream = new byte[stream.Length];
                stream.Read(bytesInStream, 0, (int)bytesInStream.Length);
                fileStream.Write(bytesInStream, 0, bytesInStream.Length);
                fileStream.Close();
            }
            return true;
        }

        #endregion
    }
}

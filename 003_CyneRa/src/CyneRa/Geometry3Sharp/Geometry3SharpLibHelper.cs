/*
 * Turns an indexed triangle mesh, given as Unity vertex and index lists, into a Geometry3Sharp
 * DMesh3 by writing it to a binary STL stream and reading that stream back. The mesh is then
 * validated and split by connectivity, and the result is copied back into plain vertex and index
 * lists. ConvertMeshDataToDMesh keeps only the largest connected component, and
 * ConvertMeshDataToDMeshes returns every component. Both catch and log any exception and report
 * failure through their bool result. The remaining methods are double-precision vector helpers
 * that rotate a Vector3d by a Unity Quaternion, multiply two vectors component-wise, and rotate
 * about a pivot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using g3;
using UnityEngine;

namespace CyneRa.Geometry3Sharp
{
    public static class Geometry3SharpLibHelper
    {
        #region CONVERT INDEXED VERTICES TO DMESH

        /// <summary>
        /// On failure resultMeshData stays (null, null), so callers must check the returned bool
        /// before touching either list.
        /// </summary>
        public static bool ConvertMeshDataToDMesh(List<Vector3> targetVertices, List<int> targetIndices, out (List<Vector3> vertices, List<int> indices) resultMeshData)
        {
            resultMeshData = (null, null);

            // Any exception from the STL export or read is caught below, logged with its stack
            // trace, and turned into a false result.
            try
            {
                (Stream stream, BinaryWriter bw) = STL.ExportBinarySTLStream(targetVertices.ToArray(), targetIndices.ToArray());

                //Convert the target mesh into DMesh so we can take advantage of Geometry3Sharps mesh cutting features later
                DMesh3 mesh = StandardMeshReader.ReadMesh(stream, "stl");

                // Cleanup dirty stl data
                stream.Close();
                // Both are closed only after ReadMesh has consumed the stream, so the DMesh3 no
                // longer depends on them.
                bw.Close();

                //Validate mesh
                if (mesh.CheckValidity())
                {
                    //Keep only the largest connected component
                    DMesh3 centreResult = MeshConnectedComponents.LargestT(mesh);

                    List<Vector3> resultSortedOutVertices = new List<Vector3>();
                    List<int> resultSortedOutIndices = new List<int>();

                    // Vertices are copied in ID order 0..VertexCount-1, so the triangle indices
                    // copied below can be used directly as positions in this list.
                    for (int i = 0; i < centreResult.VertexCount; i++)
                    {
                        // GetVertexf yields float coordinates, narrowing the mesh's
                        // double-precision vertex to a Unity Vector3.
                        resultSortedOutVertices.Add(new Vector3(centreResult.GetVertexf(i).x, centreResult.GetVertexf(i).y, centreResult.GetVertexf(i).z));
                    }


                    // Each triangle appends its three vertex indices in order, so the index list
                    // holds 3 × TriangleCount entries (two triangles give six ints).
                    for (int t = 0; t < centreResult.TriangleCount; t++)
                    {
                        Index3i triIndices = centreResult.GetTriangle(t);
                        int i0 = triIndices.a;
                        int i1 = triIndices.b;
                        int i2 = triIndices.c;
                        resultSortedOutIndices.Add(i0);
                        resultSortedOutIndices.Add(i1);
                        resultSortedOutIndices.Add(i2);
                    }

                    resultMeshData = (resultSortedOutVertices, resultSortedOutIndices);

                    return true;
                }

                // Reached only when CheckValidity fails; execution falls through to the false
                // return.
                Debug.LogError($"ConvertMeshDataToDMesh - Error: Import Shape is not manifold or has other defects");
            }
            catch (Exception exception)
            {
                Debug.LogError($"{exception.Message}{Environment.NewLine}{exception.StackTrace}");
            }

            return false;
        }

        /// <summary>
        /// The list starts empty rather than null, but an exception partway through the loop can
        /// leave some components in it, so its contents count only when the method returns true.
        /// </summary>
        public static bool ConvertMeshDataToDMeshes(List<Vector3> targetVertices, List<int> targetIndices, out List<(List<Vector3> vertices, List<int> indices)> convertedMeshDatas)
        {
            convertedMeshDatas = new List<(List<Vector3> vertices, List<int> indices)>();

            try
            {
                (Stream stream, BinaryWriter bw) = STL.ExportBinarySTLStream(targetVertices.ToArray(), targetIndices.ToArray());
                //Convert the target mesh into DMesh so we can take advantage of Geometry3Sharps mesh cutting features later
                DMesh3 mesh = StandardMeshReader.ReadMesh(stream, "stl");

                // Cleanup dirty stl data
                stream.Close();
                bw.Close();

                //Validate the original stl mesh
                if (mesh.CheckValidity())
                {
                    // Each component becomes its own mesh, so the indices copied below refer to
                    // that component's own vertex list, not to the input mesh.
                    DMesh3[] convertedDMeshes = MeshConnectedComponents.Separate(mesh);

                    foreach (DMesh3 convertedMesh in convertedDMeshes)
                    {
                        List<Vector3> convertedVertices = new List<Vector3>();
                        List<int> convertedIndices = new List<int>();

                        for (int i = 0; i < convertedMesh.VertexCount; i++)
                        {
                            convertedVertices.Add(new Vector3(convertedMesh.GetVertexf(i).x, convertedMesh.GetVertexf(i).y, convertedMesh.GetVertexf(i).z));
                        }

                        for (int t = 0; t < convertedMesh.TriangleCount; t++)
                        {
                            Index3i triIndices = convertedMesh.GetTriangle(t);
                            int i0 = triIndices.a;
                            int i1 = triIndices.b;
                            int i2 = triIndices.c;
                            convertedIndices.Add(i0);
                            convertedIndices.Add(i1);
                            convertedIndices.Add(i2);
                        }

                        convertedMeshDatas.Add((convertedVertices, convertedIndices));
                    }


                    return true;
                }

                // Same log text as the single-component method, so the message alone does not tell
                // the two callers apart.
                Debug.LogError($"ConvertMeshDataToDMesh - Error: Import Shape is not manifold or has other defects");
            }
            catch (Exception exception)
            {
                Debug.LogError($"{exception.Message}{Environment.NewLine}{exception.StackTrace}");
            }

            return false;
        }
        #endregion

        #region VECTOR/QUATERNION EXTENSIONS

        /// <summary>
        /// Expands the quaternion into the terms of a 3×3 rotation matrix and multiplies the vector
        /// by it, assuming a unit quaternion; e.g. (0,0,0.7071,0.7071), 90° about z, gives
        /// zz2≈1.414, z2≈1, wz≈1, so (1,0,0) maps to (0,1,0). The quaternion's components are
        /// floats, so quat.x * 2f is computed in float before being widened.
        /// </summary>
        public static Vector3d AngleMultiplyDouble(Quaternion quat, Vector3d vec)
        {
            // From PositionHelper. Same as the unity port but using doubles instead of floats
            Vector3d res;
            double xy2 = quat.x * 2f;
            double yy2 = quat.y * 2f;
            double zz2 = quat.z * 2f;

            double x2 = quat.x * xy2;
            double y2 = quat.y * yy2;
            double z2 = quat.z * zz2;
            double xy = quat.x * yy2;
            double xz = quat.x * zz2;
            double yz = quat.y * zz2;
            double wx = quat.w * xy2;
            double wy = quat.w * yy2;
            double wz = quat.w * zz2;

            res.x = (1f - (y2 + z2)) * vec.x + (xy - wz) * vec.y + (xz + wy) * vec.z;
            res.y = (xy + wz) * vec.x + (1f - (x2 + z2)) * vec.y + (yz - wx) * vec.z;
            res.z = (xz - wy) * vec.x + (yz + wx) * vec.y + (1f - (x2 + y2)) * vec.z;
            return res;
        }

        /// <summary>
        /// Component-wise product, not a dot or cross product: (1,2,3) and (4,5,6) give (4,10,18).
        /// </summary>
        public static Vector3d MultiplyVec3s_Double(Vector3d v1, Vector3d v2)
        {
            return new Vector3d((v1.x * v2.x), (v1.y * v2.y), (v1.z * v2.z));
        }

        /// <summary>
        /// Moves the point into pivot-relative space, rotates it, and moves it back; e.g. point
        /// (2,0,0), pivot (1,0,0), 90° about z: offset (1,0,0) becomes (0,1,0), giving (1,1,0).
        /// </summary>
        public static Vector3d RotateAroundPoint_Double(Vector3d point, Vector3d pivot, Quaternion angle)
        {
            // From Position Helper
            return AngleMultiplyDouble(angle, point - pivot) + pivot;
        }
        #endregion
    }
}

/*
 * Turns OBJ text into a Unity Mesh in two steps. LoadFromString tokenizes the text into vertex and
 * face lists held in a TriangleMeshResult, and RebuildMesh then fan-triangulates the faces, forces
 * clockwise winding and builds the Mesh. The TriangleMeshResult constructor offers another way in:
 * it takes MCutInput data, moves it to world space and makes its winding clockwise. Only v and f
 * lines contribute data, and x is negated on read, matching the exporter when
 * ConvertLeftRightHandCoord is set.
 */
using MCut_Dotnet;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace Custom.Tool
{
    /// <summary>
    /// Holds the parsed mesh as floats and as doubles, the faces as per-polygon index lists, and
    /// the finished Mesh once RebuildMesh succeeds.
    /// </summary>
    public class TriangleMeshResult
    {
        public string meshName;
        public Mesh TriangulatedMesh { get; set; }
        public string ObjString { get; set; }
        public List<Vector3> MeshVertices { get; set; } = new List<Vector3>();
        public List<List<int>> MeshIndices { get; set; } = new List<List<int>>();
        public List<double> MeshDoubleVerts { get; set; } = new List<double>();
        public Vector3 ReferredLossyScale { get; set; } = Vector3.one;  

        public TriangleMeshResult() { }

        public TriangleMeshResult(MCutInput targetInput, bool ignoreFacing = false, bool ignoreWorldSpace = false)
        {
            if(!ignoreWorldSpace)
            {
                targetInput = MCutHelper.FromLocalToWorld(targetInput);
            }

            if(!ignoreFacing)
            {
                // A winding of None is first computed from the vertices; if it is still None, an
                // error is logged and the indices stay as they were.
                if (targetInput.WindOrderType == WindOrderType.None)
                {
                    targetInput.WindOrderType = MCutHelper.GetMeshWindingOrder(targetInput.Verts.ToArray(), targetInput.PolygonIndices);
                }

                switch (targetInput.WindOrderType)
                {
                    case WindOrderType.CCW:
                        // CCW faces are reversed so that every result built here ends up CW, the
                        // same order RebuildMesh enforces.
                        targetInput.PolygonIndices = MCutHelper.ReverseWindingOrder(targetInput.PolygonIndices);
                        targetInput.WindOrderType = WindOrderType.CW;
                        break;

                    case WindOrderType.None:
                        Debug.LogError("Failed to Get Correct Winding Order...");
                        break;
                }
            }

            // Setting the Required Values
            meshName = targetInput.TargetName;
            // These assign the input's own lists rather than copies, so a later change through
            // either object is seen by the other.
            MeshVertices = targetInput.Verts;
            MeshDoubleVerts = targetInput.DoubleVerts;
            MeshIndices = targetInput.PolygonIndices;
            ObjString = targetInput.ObjString;
            ReferredLossyScale = targetInput.ReferredLossyScale;
        }
    }

    public static class ObjToMeshHelper
    {
        //// ObJ RawString to Unity Mesh

        public static TriangleMeshResult LoadFromString(string input)
        {
            TriangleMeshResult resultMesh = new TriangleMeshResult();
            resultMesh.ObjString = input; 

            using (var stream = GenerateStreamFromString(input))
            {
                StreamReader sr = new StreamReader(stream);
                List<int> currIndices = new List<int>();
                CharReadHelper t = new CharReadHelper(sr, 4096);

                while (true)
                {
                    t.SkipWhitespaces();
                    if (t.endReached)
                    {
                        break;
                    }

                    t.ReadUntilWhiteSpace();

                    if (t.Is("#"))
                    {
                        t.SkipUntilNewLine();
                    }
                    else if (t.Is("mtllib"))
                    {
                        t.SkipWhitespaces();
                        t.ReadUntilNewLine();
                    }
                    else if (t.Is("v"))
                    {
                        t.SkipWhitespaces();
                        // The sign of x is flipped, and a v line with only two numbers gets z = 0.
                        double x = -t.ReadDouble();
                        t.SkipWhitespaces();
                        double y = t.ReadDouble();
                        t.SkipWhitespaces(out bool reachedEndOfLine);
                        double z = 0.0;
                        if (!reachedEndOfLine)
                        {
                            z = t.ReadDouble();
                        }

                        resultMesh.MeshDoubleVerts.Add(x);
                        resultMesh.MeshDoubleVerts.Add(y);
                        resultMesh.MeshDoubleVerts.Add(z);

                        Vector3 vertex = new Vector3((float)x, (float)y, (float)z);
                        resultMesh.MeshVertices.Add(vertex);
                    }
                    else if (t.Is("vn"))
                    {

                    }
                    else if (t.Is("vt"))
                    {
                        // vn and vt lines add no data; their numbers are read next as an
                        // unrecognized token, which skips the rest of the line.
                        continue;
                    }
                    else if (t.Is("usemtl"))
                    {
                        t.SkipWhitespaces();
                        t.ReadUntilNewLine();
                    }
                    else if (t.Is("o") || t.Is("g"))
                    {
                        // object / group 
                        t.ReadUntilNewLine();
                        var objectName = t.GetString(1);
                    }
                    else if (t.Is("f"))
                    {
                        // Get Triangles(Polygon) 
                        while (true)
                        {
                            t.SkipWhitespaces(out bool reachedEndOfLine);
                            if (reachedEndOfLine)
                                break;


                            int v = int.MinValue;
                            v = t.ReadInt();

                            // int.MinValue is left as is, because subtracting one from it would
                            // wrap to int.MaxValue.
                            if(v > int.MinValue)
                            {
                                v = v - 1; // convert from one-based indexing https://en.wikipedia.org/wiki/Wavefront_.obj_file#Obj_does_not_use_zero-based_indices
                            }

                            currIndices.Add(v);
                        }

                        // A copy is stored because currIndices is reused for the next face.
                        resultMesh.MeshIndices.Add(new List<int>(currIndices));
                        currIndices.Clear();
                    }
                    else
                    {
                        // unrecognized
                        t.SkipUntilNewLine();
                    }
                }
            }

            return resultMesh;
        }

        // Rebuild Mesh.. always in world space
        public static void RebuildMesh(ref TriangleMeshResult meshResult)
        {
            // Polygons are fan-split into triangles so the winding is read from, and the flattened
            // list holds, whole triangles.
            var triangles = new List<List<int>>();
            foreach (var poly in meshResult.MeshIndices)
            {
                // Fan split: a quad [0, 1, 2, 3] becomes [0, 1, 2] and [0, 2, 3], and a face with
                // fewer than three indices adds nothing.
                for (int i = 1; i + 1 < poly.Count; i++)
                {
                    triangles.Add(new List<int> { poly[0], poly[i], poly[i + 1] });
                }
            }

            WindOrderType polyWindingOrder = MCutHelper.GetMeshWindingOrder(meshResult.MeshVertices.ToArray(), triangles);
            if (polyWindingOrder == WindOrderType.None)
            {
                Debug.LogError("RebuildMesh: Get winding order error...");
                // On failure TriangulatedMesh keeps its previous value, which is null for a result
                // fresh from LoadFromString.
                return;
            }
            if (polyWindingOrder != WindOrderType.CW)
            {
                // Both lists are reversed together so that MeshIndices stays consistent with the
                // triangles actually used.
                meshResult.MeshIndices = MCutHelper.ReverseWindingOrder(meshResult.MeshIndices);
                triangles = MCutHelper.ReverseWindingOrder(triangles);
            }

            var finalIndices = ConversionHelper.ConvertToList(triangles);

            // 16-bit indices reach only 65535, so larger vertex counts switch to 32-bit indices.
            var mesh = new Mesh { name = meshResult.meshName, indexFormat = meshResult.MeshVertices.Count > 65535 ? UnityEngine.Rendering.IndexFormat.UInt32 : UnityEngine.Rendering.IndexFormat.UInt16 }; 

            // Vertices are set before triangles because Unity rejects triangle indices beyond the
            // current vertex count.
            mesh.SetVertices(meshResult.MeshVertices);
            mesh.triangles = finalIndices.ToArray();
            mesh.RecalculateNormals();
            mesh.RecalculateTangents();
            mesh.RecalculateBounds();

            meshResult.TriangulatedMesh = mesh;
        }

        public static Stream GenerateStreamFromString(string s)
        {
            var stream = new MemoryStream();
            // The writer is flushed but not disposed, since disposing it would also close the
            // MemoryStream; resetting the position to 0 lets the reader start at the beginning.
            var writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }

    }
}

// Stand-in for UnityEngine.Mesh (Unity engine): keeps vertex data and submesh indices with Unity's checks; RecalculateNormals/Bounds/Tangents compute.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        const int MaxUInt16Vertices = 65535;

        Vector3[] m_Vertices = new Vector3[0];
        Vector3[] m_Normals = new Vector3[0];
        Vector4[] m_Tangents = new Vector4[0];
        Color[] m_Colors = new Color[0];
        Vector4[][] m_UVs = new Vector4[8][];
        int[][] m_Indices = { new int[0] };
        MeshTopology[] m_Topologies = { MeshTopology.Triangles };
        Bounds m_Bounds;
        IndexFormat m_IndexFormat = IndexFormat.UInt16;
        bool m_Readable = true;

        public Mesh() { }

        public bool isReadable => m_Readable;
        public int vertexCount => m_Vertices.Length;
        public Bounds bounds { get => m_Bounds; set => m_Bounds = value; }

        public IndexFormat indexFormat
        {
            get => m_IndexFormat;
            set
            {
                if (value == IndexFormat.UInt16 && m_Vertices.Length > MaxUInt16Vertices)
                {
                    Debug.LogError("Mesh has more than 65535 vertices; it needs IndexFormat.UInt32.");
                    return;
                }
                m_IndexFormat = value;
            }
        }

        public Vector3[] vertices
        {
            get => (Vector3[])m_Vertices.Clone();
            set => SetVertexArray(value ?? new Vector3[0]);
        }

        public Vector3[] normals { get => (Vector3[])m_Normals.Clone(); set => SetChannel(ref m_Normals, value, "normals"); }
        public Vector4[] tangents { get => (Vector4[])m_Tangents.Clone(); set => SetChannel(ref m_Tangents, value, "tangents"); }
        public Color[] colors { get => (Color[])m_Colors.Clone(); set => SetChannel(ref m_Colors, value, "colors"); }

        public Color32[] colors32
        {
            get { var r = new Color32[m_Colors.Length]; for (int i = 0; i < r.Length; i++) r[i] = m_Colors[i]; return r; }
            set
            {
                if (value == null) { SetChannel(ref m_Colors, null, "colors32"); return; }
                var c = new Color[value.Length];
                for (int i = 0; i < c.Length; i++) c[i] = value[i];
                SetChannel(ref m_Colors, c, "colors32");
            }
        }

        public Vector2[] uv { get => GetUV2(0); set => SetUVArray(0, ToV4(value), 2); }
        public Vector2[] uv2 { get => GetUV2(1); set => SetUVArray(1, ToV4(value), 2); }
        public Vector2[] uv3 { get => GetUV2(2); set => SetUVArray(2, ToV4(value), 2); }
        public Vector2[] uv4 { get => GetUV2(3); set => SetUVArray(3, ToV4(value), 2); }

        /// <summary>All triangles of the mesh (every submesh in order); setting it leaves one submesh.</summary>
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                for (int i = 0; i < m_Indices.Length; i++) all.AddRange(TrianglesOf(i));
                return all.ToArray();
            }
            set
            {
                if (!ValidIndices(value ?? new int[0], MeshTopology.Triangles, 0, "triangles")) return;
                m_Indices = new[] { (int[])(value ?? new int[0]).Clone() };
                m_Topologies = new[] { MeshTopology.Triangles };
                RecalculateBounds();
            }
        }

        public int subMeshCount
        {
            get => m_Indices.Length;
            set
            {
                if (value < 0) { Debug.LogError("Mesh.subMeshCount can't be negative."); return; }
                int old = m_Indices.Length;
                Array.Resize(ref m_Indices, value);
                Array.Resize(ref m_Topologies, value);
                for (int i = old; i < value; i++) { m_Indices[i] = new int[0]; m_Topologies[i] = MeshTopology.Triangles; }
            }
        }

        public void Clear() { Clear(true); }

        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = new Vector3[0];
            m_Normals = new Vector3[0];
            m_Tangents = new Vector4[0];
            m_Colors = new Color[0];
            m_UVs = new Vector4[8][];
            m_Indices = new[] { new int[0] };
            m_Topologies = new[] { MeshTopology.Triangles };
            m_Bounds = default;
        }

        public void SetVertices(List<Vector3> inVertices) { SetVertexArray(inVertices.ToArray()); }
        public void SetVertices(Vector3[] inVertices) { SetVertexArray((Vector3[])inVertices.Clone()); }
        public void GetVertices(List<Vector3> vertices) { vertices.Clear(); vertices.AddRange(m_Vertices); }

        public void SetNormals(List<Vector3> inNormals) { SetChannel(ref m_Normals, inNormals.ToArray(), "normals"); }
        public void SetNormals(Vector3[] inNormals) { SetChannel(ref m_Normals, inNormals, "normals"); }
        public void GetNormals(List<Vector3> normals) { normals.Clear(); normals.AddRange(m_Normals); }

        public void SetTangents(List<Vector4> inTangents) { SetChannel(ref m_Tangents, inTangents.ToArray(), "tangents"); }
        public void SetTangents(Vector4[] inTangents) { SetChannel(ref m_Tangents, inTangents, "tangents"); }
        public void GetTangents(List<Vector4> tangents) { tangents.Clear(); tangents.AddRange(m_Tangents); }

        public void SetColors(List<Color> inColors) { colors = inColors.ToArray(); }
        public void SetColors(Color[] inColors) { colors = inColors; }
        public void SetColors(List<Color32> inColors) { colors32 = inColors.ToArray(); }
        public void SetColors(Color32[] inColors) { colors32 = inColors; }
        public void GetColors(List<Color> colors) { colors.Clear(); colors.AddRange(m_Colors); }
        public void GetColors(List<Color32> colors) { colors.Clear(); colors.AddRange(colors32); }

        public void SetUVs(int channel, List<Vector2> uvs) { SetUVArray(channel, ToV4(uvs.ToArray()), 2); }
        public void SetUVs(int channel, Vector2[] uvs) { SetUVArray(channel, ToV4(uvs), 2); }
        public void SetUVs(int channel, List<Vector3> uvs) { SetUVArray(channel, ToV4(uvs.ToArray()), 3); }
        public void SetUVs(int channel, Vector3[] uvs) { SetUVArray(channel, ToV4(uvs), 3); }
        public void SetUVs(int channel, List<Vector4> uvs) { SetUVArray(channel, uvs.ToArray(), 4); }
        public void SetUVs(int channel, Vector4[] uvs) { SetUVArray(channel, (Vector4[])uvs?.Clone(), 4); }

        public void GetUVs(int channel, List<Vector2> uvs) { uvs.Clear(); foreach (var v in UVChannel(channel)) uvs.Add(v); }
        public void GetUVs(int channel, List<Vector3> uvs) { uvs.Clear(); foreach (var v in UVChannel(channel)) uvs.Add(v); }
        public void GetUVs(int channel, List<Vector4> uvs) { uvs.Clear(); uvs.AddRange(UVChannel(channel)); }

        public void SetTriangles(int[] triangles, int submesh) { SetTriangles(triangles, submesh, true, 0); }
        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds, int baseVertex = 0) { SetIndices(triangles, MeshTopology.Triangles, submesh, calculateBounds, baseVertex); }
        public void SetTriangles(List<int> triangles, int submesh) { SetTriangles(triangles.ToArray(), submesh, true, 0); }
        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds, int baseVertex = 0) { SetIndices(triangles.ToArray(), MeshTopology.Triangles, submesh, calculateBounds, baseVertex); }

        public void SetIndices(int[] indices, MeshTopology topology, int submesh) { SetIndices(indices, topology, submesh, true, 0); }
        public void SetIndices(List<int> indices, MeshTopology topology, int submesh, bool calculateBounds = true, int baseVertex = 0) { SetIndices(indices.ToArray(), topology, submesh, calculateBounds, baseVertex); }

        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds, int baseVertex = 0)
        {
            if (submesh < 0 || submesh >= m_Indices.Length)
            {
                Debug.LogError("Failed setting triangles. Submesh index is out of bounds.");
                return;
            }
            var shifted = new int[indices?.Length ?? 0];
            for (int i = 0; i < shifted.Length; i++) shifted[i] = indices[i] + baseVertex;
            if (!ValidIndices(shifted, topology, 0, "indices")) return;
            m_Indices[submesh] = shifted;
            m_Topologies[submesh] = topology;
            if (calculateBounds) RecalculateBounds();
        }

        public int[] GetTriangles(int submesh)
        {
            if (submesh < 0 || submesh >= m_Indices.Length)
            {
                Debug.LogError("Failed getting triangles. Submesh index is out of bounds.");
                return new int[0];
            }
            return TrianglesOf(submesh).ToArray();
        }

        public void GetTriangles(List<int> triangles, int submesh) { triangles.Clear(); triangles.AddRange(GetTriangles(submesh)); }

        public int[] GetIndices(int submesh)
        {
            if (submesh < 0 || submesh >= m_Indices.Length)
            {
                Debug.LogError("Failed getting indices. Submesh index is out of bounds.");
                return new int[0];
            }
            return (int[])m_Indices[submesh].Clone();
        }

        public void GetIndices(List<int> indices, int submesh) { indices.Clear(); indices.AddRange(GetIndices(submesh)); }
        public uint GetIndexCount(int submesh) { return (uint)m_Indices[submesh].Length; }
        public MeshTopology GetTopology(int submesh) { return m_Topologies[submesh]; }

        /// <summary>Each vertex gets the normalized sum of the (area-weighted) normals of the triangles that use it.</summary>
        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            for (int s = 0; s < m_Indices.Length; s++)
            {
                var tris = TrianglesOf(s);
                for (int i = 0; i + 2 < tris.Count; i += 3)
                {
                    int a = tris[i], b = tris[i + 1], c = tris[i + 2];
                    var fn = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                    n[a] += fn; n[b] += fn; n[c] += fn;
                }
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = default; return; }
            Vector3 lo = m_Vertices[0], hi = m_Vertices[0];
            foreach (var v in m_Vertices) { lo = Vector3.Min(lo, v); hi = Vector3.Max(hi, v); }
            var b = new Bounds();
            b.SetMinMax(lo, hi);
            m_Bounds = b;
        }

        /// <summary>Tangents from UV channel 0 and the normals (per-triangle UV derivatives, Gram-Schmidt, handedness in w).</summary>
        public void RecalculateTangents()
        {
            int count = m_Vertices.Length;
            var uv0 = m_UVs[0];
            if (uv0 == null || m_Normals.Length != count)
            {
                Debug.LogError("Recalculating tangents needs normals and UVs in channel 0.");
                return;
            }
            var tan = new Vector3[count];
            var bit = new Vector3[count];
            for (int s = 0; s < m_Indices.Length; s++)
            {
                var tris = TrianglesOf(s);
                for (int i = 0; i + 2 < tris.Count; i += 3)
                {
                    int a = tris[i], b = tris[i + 1], c = tris[i + 2];
                    Vector3 e1 = m_Vertices[b] - m_Vertices[a], e2 = m_Vertices[c] - m_Vertices[a];
                    float s1 = uv0[b].x - uv0[a].x, t1 = uv0[b].y - uv0[a].y, s2 = uv0[c].x - uv0[a].x, t2 = uv0[c].y - uv0[a].y;
                    float det = s1 * t2 - s2 * t1;
                    if (Math.Abs(det) < 1e-12f) continue;
                    float r = 1f / det;
                    var sdir = (e1 * t2 - e2 * t1) * r;
                    var tdir = (e2 * s1 - e1 * s2) * r;
                    tan[a] += sdir; tan[b] += sdir; tan[c] += sdir;
                    bit[a] += tdir; bit[b] += tdir; bit[c] += tdir;
                }
            }
            var result = new Vector4[count];
            for (int i = 0; i < count; i++)
            {
                var nrm = m_Normals[i];
                var t = (tan[i] - nrm * Vector3.Dot(nrm, tan[i])).normalized;
                float w = Vector3.Dot(Vector3.Cross(nrm, tan[i]), bit[i]) < 0f ? -1f : 1f;
                result[i] = new Vector4(t.x, t.y, t.z, w);
            }
            m_Tangents = result;
        }

        public void MarkDynamic() { }

        /// <summary>The data goes to the graphics device; with markNoLongerReadable the CPU copy is released.</summary>
        public void UploadMeshData(bool markNoLongerReadable)
        {
            if (markNoLongerReadable) m_Readable = false;
        }

        void SetVertexArray(Vector3[] value)
        {
            if (m_IndexFormat == IndexFormat.UInt16 && value.Length > MaxUInt16Vertices)
            {
                Debug.LogError("Mesh.vertices is too large. A mesh may not have more than 65000 vertices.");
                return;
            }
            int count = value.Length;
            if (count != m_Vertices.Length)
            {
                // Changing the vertex count resizes every other vertex attribute the mesh has.
                Resize(ref m_Normals, count);
                Resize(ref m_Tangents, count);
                Resize(ref m_Colors, count);
                for (int ch = 0; ch < m_UVs.Length; ch++)
                    if (m_UVs[ch] != null) Array.Resize(ref m_UVs[ch], count);
            }
            m_Vertices = value;
        }

        static void Resize<T>(ref T[] channel, int count)
        {
            if (channel.Length > 0) Array.Resize(ref channel, count);
        }

        void SetChannel<T>(ref T[] channel, T[] value, string what)
        {
            if (value == null || value.Length == 0) { channel = new T[0]; return; }
            if (value.Length != m_Vertices.Length)
            {
                Debug.LogError("Mesh." + what + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
                return;
            }
            channel = (T[])value.Clone();
        }

        void SetUVArray(int channel, Vector4[] value, int dimension)
        {
            if (channel < 0 || channel >= m_UVs.Length)
            {
                Debug.LogError("The uv index is invalid. Must be in the range 0 to 7.");
                return;
            }
            if (value == null || value.Length == 0) { m_UVs[channel] = null; return; }
            if (value.Length != m_Vertices.Length)
            {
                Debug.LogError("Mesh.uv is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
                return;
            }
            m_UVs[channel] = value;
        }

        Vector4[] UVChannel(int channel)
        {
            if (channel < 0 || channel >= m_UVs.Length) return new Vector4[0];
            return m_UVs[channel] ?? new Vector4[0];
        }

        Vector2[] GetUV2(int channel)
        {
            var src = UVChannel(channel);
            var r = new Vector2[src.Length];
            for (int i = 0; i < r.Length; i++) r[i] = src[i];
            return r;
        }

        static Vector4[] ToV4(Vector2[] a)
        {
            if (a == null) return null;
            var r = new Vector4[a.Length];
            for (int i = 0; i < a.Length; i++) r[i] = a[i];
            return r;
        }

        static Vector4[] ToV4(Vector3[] a)
        {
            if (a == null) return null;
            var r = new Vector4[a.Length];
            for (int i = 0; i < a.Length; i++) r[i] = a[i];
            return r;
        }

        /// <summary>The triangles of one submesh: its indices for Triangles topology, each quad split in two for Quads, none otherwise.</summary>
        List<int> TrianglesOf(int submesh)
        {
            var idx = m_Indices[submesh];
            var r = new List<int>();
            if (m_Topologies[submesh] == MeshTopology.Triangles) r.AddRange(idx);
            else if (m_Topologies[submesh] == MeshTopology.Quads)
                for (int i = 0; i + 3 < idx.Length; i += 4)
                    r.AddRange(new[] { idx[i], idx[i + 1], idx[i + 2], idx[i], idx[i + 2], idx[i + 3] });
            return r;
        }

        bool ValidIndices(int[] indices, MeshTopology topology, int submesh, string what)
        {
            int per = topology == MeshTopology.Triangles ? 3 : topology == MeshTopology.Quads ? 4 : topology == MeshTopology.Lines ? 2 : 1;
            if (indices.Length % per != 0)
            {
                Debug.LogError("Failed setting " + what + ". The number of supplied indices must be a multiple of " + per + ".");
                return false;
            }
            foreach (int i in indices)
            {
                if (i < 0 || i >= m_Vertices.Length)
                {
                    Debug.LogError("Failed setting " + what + ". Some indices are referencing out of bounds vertices. IndexCount: " + indices.Length + ", VertexCount: " + m_Vertices.Length);
                    return false;
                }
            }
            return true;
        }
    }
}

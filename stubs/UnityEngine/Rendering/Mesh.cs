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
        readonly int[] m_UVDimensions = new int[8];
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

        /// <summary>
        /// keepVertexLayout is ignored and every attribute is dropped; in Unity, true keeps the
        /// vertex layout for the data set afterwards.
        /// </summary>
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
        public void SetVertices(Unity.Collections.NativeArray<Vector3> inVertices) { SetVertexArray(inVertices.ToArray()); }
        public void SetNormals(Unity.Collections.NativeArray<Vector3> inNormals) { SetNormals(inNormals.ToArray()); }
        public void SetColors(Unity.Collections.NativeArray<Color> inColors) { SetColors(inColors.ToArray()); }
        public void SetUVs(int channel, Unity.Collections.NativeArray<Vector2> uvs) { SetUVs(channel, uvs.ToArray()); }

        /// <summary>The submesh's indices are indices[start .. start + length).</summary>
        public void SetIndices(Unity.Collections.NativeArray<int> indices, int start, int length, MeshTopology topology, int submesh, bool calculateBounds = true, int baseVertex = 0)
        {
            var part = new int[length];
            for (int k = 0; k < length; k++) part[k] = indices[start + k];
            SetIndices(part, topology, submesh, calculateBounds, baseVertex);
        }

        /// <summary>The layout of the mesh's vertex data: position, then normal, tangent, colour and the UV channels it has (with the dimension they were set with).</summary>
        public VertexAttributeDescriptor[] GetVertexAttributes()
        {
            var list = new List<VertexAttributeDescriptor>();
            if (m_Vertices.Length > 0) list.Add(new VertexAttributeDescriptor(VertexAttribute.Position, VertexAttributeFormat.Float32, 3));
            if (m_Normals.Length > 0) list.Add(new VertexAttributeDescriptor(VertexAttribute.Normal, VertexAttributeFormat.Float32, 3));
            if (m_Tangents.Length > 0) list.Add(new VertexAttributeDescriptor(VertexAttribute.Tangent, VertexAttributeFormat.Float32, 4));
            // Colours always report Float32 x4 here, also after colors32; Unity stores colours set
            // through colors32 as UNorm8 x4.
            if (m_Colors.Length > 0) list.Add(new VertexAttributeDescriptor(VertexAttribute.Color, VertexAttributeFormat.Float32, 4));
            for (int c = 0; c < m_UVs.Length; c++)
                if (m_UVs[c] != null) list.Add(new VertexAttributeDescriptor(VertexAttribute.TexCoord0 + c, VertexAttributeFormat.Float32, m_UVDimensions[c] > 0 ? m_UVDimensions[c] : 2));
            return list.ToArray();
        }

        /// <summary>Whether the mesh has data for the attribute (position, normal, tangent, color, UV channels).</summary>
        public bool HasVertexAttribute(VertexAttribute attr)
        {
            switch (attr)
            {
                case VertexAttribute.Position: return m_Vertices.Length > 0;
                case VertexAttribute.Normal: return m_Normals.Length > 0;
                case VertexAttribute.Tangent: return m_Tangents.Length > 0;
                case VertexAttribute.Color: return m_Colors.Length > 0;
                default:
                    int channel = (int)attr - (int)VertexAttribute.TexCoord0;
                    return channel >= 0 && channel < m_UVs.Length && m_UVs[channel] != null;
            }
        }
        public void GetVertices(List<Vector3> vertices) { vertices.Clear(); vertices.AddRange(m_Vertices); }

        public void SetNormals(List<Vector3> inNormals) { SetChannel(ref m_Normals, inNormals.ToArray(), "normals"); }
        public void SetNormals(Vector3[] inNormals) { SetChannel(ref m_Normals, inNormals, "normals"); }
        public void GetNormals(List<Vector3> normals) { normals.Clear(); normals.AddRange(m_Normals); }

        public void SetTangents(List<Vector4> inTangents) { SetChannel(ref m_Tangents, inTangents.ToArray(), "tangents"); }
        public void SetTangents(Vector4[] inTangents) { SetChannel(ref m_Tangents, inTangents, "tangents"); }
        public void GetTangents(List<Vector4> tangents) { tangents.Clear(); tangents.AddRange(m_Tangents); }

        public void SetColors(List<Color> inColors) { colors = inColors?.ToArray(); }
        public void SetColors(Color[] inColors) { colors = inColors; }
        public void SetColors(List<Color32> inColors) { colors32 = inColors?.ToArray(); }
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

        /// <summary>
        /// baseVertex is added into the stored indices, so the submesh keeps no separate base
        /// vertex; Unity keeps it apart and returns it through GetBaseVertex.
        /// </summary>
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
            // Only the flag changes: the CPU data stays and every getter still returns it, whereas
            // Unity frees it and refuses reads from a mesh that is no longer readable.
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
            m_UVDimensions[channel] = dimension;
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
        // ---- Bones, vertex streams, CombineMeshes and MeshData (added for the design display merge and STL export) ----

        BoneWeight[] m_BoneWeights = new BoneWeight[0];
        Matrix4x4[] m_Bindposes = new Matrix4x4[0];

        public BoneWeight[] boneWeights
        {
            get => (BoneWeight[])m_BoneWeights.Clone();
            set => m_BoneWeights = value == null ? new BoneWeight[0] : (BoneWeight[])value.Clone();
        }

        public Matrix4x4[] bindposes
        {
            get => (Matrix4x4[])m_Bindposes.Clone();
            set => m_Bindposes = value == null ? new Matrix4x4[0] : (Matrix4x4[])value.Clone();
        }

        /// <summary>All attributes are kept interleaved in one stream, as Unity lays out a mesh by default.</summary>
        public int vertexBufferCount => m_Vertices.Length > 0 ? 1 : 0;

        /// <summary>Bytes per vertex in the stream: position 12, normal 12, tangent 16, color 16, 8 per UV channel.</summary>
        public int GetVertexBufferStride(int stream)
        {
            if (stream != 0 || m_Vertices.Length == 0) return 0;
            int stride = 12;
            if (m_Normals.Length > 0) stride += 12;
            if (m_Tangents.Length > 0) stride += 16;
            if (m_Colors.Length > 0) stride += 16;
            // Each present UV channel counts 8 bytes whatever dimension it was set with, while
            // Unity's stride grows with the dimension (12 bytes for 3, 16 for 4), the dimension
            // GetVertexAttributes reports.
            foreach (var ch in m_UVs) if (ch != null) stride += 8;
            return stride;
        }

        /// <summary>
        /// Appends each instance's mesh (all its vertices, the triangles of its submesh) moved by its
        /// matrix when useMatrices; one submesh in all when mergeSubMeshes, else one per instance.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine) { CombineMeshes(combine, true, true); }
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes) { CombineMeshes(combine, mergeSubMeshes, true); }

        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            var verts = new List<Vector3>();
            var norms = new List<Vector3>();
            var tans = new List<Vector4>();
            var cols = new List<Color>();
            var uvs = new List<Vector4>[8];
            bool anyNormals = false, anyTangents = false, anyColors = false;
            var anyUV = new bool[8];
            foreach (var ci in combine)
            {
                if (ci.mesh == null) continue;
                anyNormals |= ci.mesh.m_Normals.Length > 0;
                anyTangents |= ci.mesh.m_Tangents.Length > 0;
                anyColors |= ci.mesh.m_Colors.Length > 0;
                for (int c = 0; c < 8; c++) anyUV[c] |= ci.mesh.m_UVs[c] != null;
            }
            for (int c = 0; c < 8; c++) if (anyUV[c]) uvs[c] = new List<Vector4>();

            var subIndices = new List<List<int>>();
            foreach (var ci in combine)
            {
                var m = ci.mesh;
                if (m == null) continue;
                if (ci.subMeshIndex < 0 || ci.subMeshIndex >= m.m_Indices.Length)
                {
                    Debug.LogError("Combine mesh: submesh index " + ci.subMeshIndex + " is out of range for mesh " + m.name + ".");
                    continue;
                }
                int offset = verts.Count;
                var mat = ci.transform;
                for (int i = 0; i < m.m_Vertices.Length; i++)
                {
                    verts.Add(useMatrices ? mat.MultiplyPoint3x4(m.m_Vertices[i]) : m.m_Vertices[i]);
                    if (anyNormals)
                    {
                        var n = i < m.m_Normals.Length ? m.m_Normals[i] : Vector3.zero;
                        norms.Add(useMatrices ? mat.MultiplyVector(n).normalized : n);
                    }
                    if (anyTangents)
                    {
                        var t = i < m.m_Tangents.Length ? m.m_Tangents[i] : Vector4.zero;
                        if (useMatrices) { var d = mat.MultiplyVector(new Vector3(t.x, t.y, t.z)).normalized; t = new Vector4(d.x, d.y, d.z, t.w); }
                        tans.Add(t);
                    }
                    if (anyColors) cols.Add(i < m.m_Colors.Length ? m.m_Colors[i] : Color.white);
                    for (int c = 0; c < 8; c++)
                        if (anyUV[c]) uvs[c].Add(m.m_UVs[c] != null ? m.m_UVs[c][i] : Vector4.zero);
                }
                var idx = new List<int>();
                foreach (int k in m.m_Indices[ci.subMeshIndex]) idx.Add(k + offset);
                if (mergeSubMeshes && subIndices.Count > 0) subIndices[0].AddRange(idx);
                else subIndices.Add(idx);
            }

            if (m_IndexFormat == IndexFormat.UInt16 && verts.Count > MaxUInt16Vertices)
            {
                Debug.LogError("Mesh.CombineMeshes: the result has more than 65535 vertices; set indexFormat to UInt32 first.");
                return;
            }

            Clear();
            m_Vertices = verts.ToArray();
            m_Normals = anyNormals ? norms.ToArray() : new Vector3[0];
            m_Tangents = anyTangents ? tans.ToArray() : new Vector4[0];
            m_Colors = anyColors ? cols.ToArray() : new Color[0];
            for (int c = 0; c < 8; c++) m_UVs[c] = anyUV[c] ? uvs[c].ToArray() : null;
            if (subIndices.Count == 0) subIndices.Add(new List<int>());
            m_Indices = new int[subIndices.Count][];
            m_Topologies = new MeshTopology[subIndices.Count];
            for (int s = 0; s < subIndices.Count; s++) { m_Indices[s] = subIndices[s].ToArray(); m_Topologies[s] = MeshTopology.Triangles; }
            RecalculateBounds();
        }

        /// <summary>The submesh's range in the mesh's index buffer (all submeshes' indices in order).</summary>
        public SubMeshDescriptor GetSubMesh(int index)
        {
            int start = 0;
            for (int s = 0; s < index; s++) start += m_Indices[s].Length;
            return new SubMeshDescriptor(start, m_Indices[index].Length, m_Topologies[index]);
        }

        public static MeshDataArray AcquireReadOnlyMeshData(Mesh mesh) { return AcquireReadOnlyMeshData(new List<Mesh> { mesh }); }
        public static MeshDataArray AcquireReadOnlyMeshData(Mesh[] meshes) { return AcquireReadOnlyMeshData(new List<Mesh>(meshes)); }

        /// <summary>Read-only views of the meshes: their positions and all submesh indices in one buffer.</summary>
        public static MeshDataArray AcquireReadOnlyMeshData(List<Mesh> meshes)
        {
            var data = new MeshData[meshes.Count];
            for (int i = 0; i < data.Length; i++)
            {
                var m = meshes[i];
                var store = new MeshData.Store { Vertices = (Vector3[])m.m_Vertices.Clone(), Format = m.m_IndexFormat,
                    Normals = (Vector3[])m.m_Normals.Clone(), Colors = (Color[])m.m_Colors.Clone(), UV0 = (Vector4[])(m.m_UVs[0] ?? new Vector4[0]).Clone() };
                var all = new List<int>();
                store.SubMeshes = new SubMeshDescriptor[m.m_Indices.Length];
                for (int s = 0; s < m.m_Indices.Length; s++)
                {
                    store.SubMeshes[s] = new SubMeshDescriptor(all.Count, m.m_Indices[s].Length, m.m_Topologies[s]);
                    all.AddRange(m.m_Indices[s]);
                }
                store.SetIndices(all.ToArray());
                data[i] = new MeshData { m_Store = store };
            }
            return new MeshDataArray { m_Data = data };
        }

        public static MeshDataArray AllocateWritableMeshData(int meshCount)
        {
            var data = new MeshData[meshCount];
            for (int i = 0; i < meshCount; i++) data[i] = new MeshData { m_Store = new MeshData.Store() };
            return new MeshDataArray { m_Data = data };
        }

        /// <summary>Writes the written mesh data (positions, submesh indices) into the mesh and releases the data.</summary>
        public static void ApplyAndDisposeWritableMeshData(MeshDataArray data, Mesh mesh, MeshUpdateFlags flags = MeshUpdateFlags.Default)
        {
            var store = data[0].m_Store;
            mesh.Clear();
            mesh.m_IndexFormat = store.Format;
            mesh.m_Vertices = (Vector3[])store.Vertices.Clone();
            var all = store.AllIndices();
            int count = Math.Max(1, store.SubMeshes.Length);
            mesh.m_Indices = new int[count][];
            mesh.m_Topologies = new MeshTopology[count];
            for (int s = 0; s < count; s++)
            {
                var d = s < store.SubMeshes.Length ? store.SubMeshes[s] : new SubMeshDescriptor(0, 0);
                var part = new int[d.indexCount];
                for (int k = 0; k < part.Length; k++) part[k] = all[d.indexStart + k] + d.baseVertex;
                mesh.m_Indices[s] = part;
                mesh.m_Topologies[s] = d.topology;
            }
            if ((flags & MeshUpdateFlags.DontRecalculateBounds) == 0) mesh.RecalculateBounds();
            data.Dispose();
        }

        /// <summary>The meshes' data views of Mesh.AcquireReadOnlyMeshData / AllocateWritableMeshData.</summary>
        public struct MeshDataArray : IDisposable
        {
            internal MeshData[] m_Data;
            public int Length => m_Data.Length;
            public MeshData this[int index] => m_Data[index];
            public void Dispose() { m_Data = null; }
        }

        /// <summary>One mesh's data: positions (Float32 x3) and an index buffer of 16- or 32-bit indices with submesh ranges.</summary>
        public struct MeshData
        {
            internal sealed class Store
            {
                public Vector3[] Vertices = new Vector3[0];
                public Vector3[] Normals = new Vector3[0];
                public Color[] Colors = new Color[0];
                public Vector4[] UV0 = new Vector4[0];
                public int[] Indices32 = new int[0];
                public ushort[] Indices16 = new ushort[0];
                public IndexFormat Format = IndexFormat.UInt16;
                public SubMeshDescriptor[] SubMeshes = new SubMeshDescriptor[0];

                public void SetIndices(int[] all)
                {
                    if (Format == IndexFormat.UInt32) { Indices32 = all; return; }
                    Indices16 = new ushort[all.Length];
                    for (int i = 0; i < all.Length; i++) Indices16[i] = (ushort)all[i];
                }

                public int[] AllIndices()
                {
                    if (Format == IndexFormat.UInt32) return Indices32;
                    var r = new int[Indices16.Length];
                    for (int i = 0; i < r.Length; i++) r[i] = Indices16[i];
                    return r;
                }
            }

            internal Store m_Store;

            public int vertexCount => m_Store.Vertices.Length;
            public IndexFormat indexFormat => m_Store.Format;

            public int subMeshCount
            {
                get => m_Store.SubMeshes.Length;
                set
                {
                    var a = m_Store.SubMeshes;
                    Array.Resize(ref a, value);
                    m_Store.SubMeshes = a;
                }
            }

            public void GetVertices(Unity.Collections.NativeArray<Vector3> outVertices)
            {
                for (int i = 0; i < outVertices.Length && i < m_Store.Vertices.Length; i++) outVertices[i] = m_Store.Vertices[i];
            }

            public void GetNormals(Unity.Collections.NativeArray<Vector3> outNormals)
            {
                for (int i = 0; i < outNormals.Length && i < m_Store.Normals.Length; i++) outNormals[i] = m_Store.Normals[i];
            }

            public void GetColors(Unity.Collections.NativeArray<Color> outColors)
            {
                for (int i = 0; i < outColors.Length && i < m_Store.Colors.Length; i++) outColors[i] = m_Store.Colors[i];
            }

            public void GetUVs(int channel, Unity.Collections.NativeArray<Vector2> outUVs)
            {
                // Unity's MeshData reads any of the eight UV channels; this store keeps channel 0
                // only, so any other channel throws.
                if (channel != 0) throw new ArgumentException("The stand-in mesh data keeps UV channel 0 only.");
                for (int i = 0; i < outUVs.Length && i < m_Store.UV0.Length; i++) outUVs[i] = m_Store.UV0[i];
            }

            /// <summary>The submesh's indices (plus its base vertex when applyBaseVertex) into outIndices.</summary>
            public void GetIndices(Unity.Collections.NativeArray<int> outIndices, int submesh, bool applyBaseVertex = true)
            {
                var d = m_Store.SubMeshes[submesh];
                var all = m_Store.AllIndices();
                for (int k = 0; k < d.indexCount && k < outIndices.Length; k++) outIndices[k] = all[d.indexStart + k] + (applyBaseVertex ? d.baseVertex : 0);
            }

            /// <summary>The vertex buffer itself (positions as Vector3 or float3); writes go to this data.</summary>
            public Unity.Collections.NativeArray<T> GetVertexData<T>(int stream = 0) where T : struct
            {
                if (typeof(T) == typeof(Vector3)) return (Unity.Collections.NativeArray<T>)(object)Unity.Collections.NativeArray<Vector3>.Wrap(m_Store.Vertices);
                throw new ArgumentException("The stand-in mesh data holds positions only (Vector3).");
            }

            /// <summary>The index buffer itself, as ushort for UInt16 data or int for UInt32 data.</summary>
            public Unity.Collections.NativeArray<T> GetIndexData<T>() where T : struct
            {
                if (typeof(T) == typeof(int) && m_Store.Format == IndexFormat.UInt32) return (Unity.Collections.NativeArray<T>)(object)Unity.Collections.NativeArray<int>.Wrap(m_Store.Indices32);
                if (typeof(T) == typeof(ushort) && m_Store.Format == IndexFormat.UInt16) return (Unity.Collections.NativeArray<T>)(object)Unity.Collections.NativeArray<ushort>.Wrap(m_Store.Indices16);
                throw new ArgumentException("Type passed to GetIndexData can't capture the index buffer (" + m_Store.Format + ").");
            }

            public SubMeshDescriptor GetSubMesh(int index) { return m_Store.SubMeshes[index]; }

            /// <summary>
            /// The attribute descriptors are ignored and only positions are kept, so normals,
            /// colours or UVs written through MeshData never reach the mesh; Unity lays out and
            /// applies every attribute listed.
            /// </summary>
            public void SetVertexBufferParams(int vertexCount, params VertexAttributeDescriptor[] attributes)
            {
                m_Store.Vertices = new Vector3[vertexCount];
            }

            public void SetIndexBufferParams(int indexCount, IndexFormat format)
            {
                m_Store.Format = format;
                m_Store.Indices32 = format == IndexFormat.UInt32 ? new int[indexCount] : new int[0];
                m_Store.Indices16 = format == IndexFormat.UInt16 ? new ushort[indexCount] : new ushort[0];
            }

            /// <summary>
            /// flags are ignored and nothing is checked or computed; Unity's SetSubMesh validates
            /// the indices against the vertex count and computes the submesh bounds unless the
            /// flags turn that off.
            /// </summary>
            public void SetSubMesh(int index, SubMeshDescriptor desc, MeshUpdateFlags flags = MeshUpdateFlags.Default)
            {
                m_Store.SubMeshes[index] = desc;
            }
        }
    }
}

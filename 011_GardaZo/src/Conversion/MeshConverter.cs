using System.Collections.Generic;
using GardaZo.DataStructures;
using UnityEngine;

namespace GardaZo.Conversion
{
    /// <summary>
    /// Converts Unity Mesh &lt;-&gt; HalfEdgeMesh.
    /// Unshares vertices by position, links twins, computes normals.
    /// </summary>
    public static class MeshConverter
    {
        /// <summary>
        /// Two positions weld when they are closer than this distance, compared squared against
        /// sqrMagnitude so no square root is taken.
        /// </summary>
        private const float WeldTolerance = 0.000001f;

        /// <summary>
        /// Extracts mesh data from a Unity Mesh into a serializable snapshot.
        /// Safe to call from background threads.
        /// </summary>
        public static MeshDataSnapshot Snapshot(Mesh mesh)
        {
            // The constructor reads the Unity mesh API and may call RecalculateNormals on the
            // source mesh, so this call has the same threading needs as that API.
            return new MeshDataSnapshot(mesh);
        }

        /// <summary>
        /// Converts a snapshot back into a HalfEdgeMesh topology structure.
        /// Welds coincident vertices and pairs twin half-edges.
        /// </summary>
        public static HalfEdgeMesh FromSnapshot(MeshDataSnapshot snapshot)
        {
            // Each original vertex index maps to exactly one welded handle, so every triangle
            // corner can be resolved after welding.
            var heMesh = new HalfEdgeMesh();
            var originalVertexMapping = new Dictionary<int, VertexHandle>();

            // 1. Create Vertices (Welding)
            var positionToVertexMap = new Dictionary<long, List<VertexHandle>>();
            for (int i = 0; i < snapshot.Vertices.Length; i++)
            {
                Vector3 pos = snapshot.Vertices[i];
                // The hash only picks a bucket of candidates; the tolerance test below decides the
                // weld. Points within tolerance that round to different micro-units land in
                // different buckets and stay separate.
                long hash = SpatialHash(pos);
                bool found = false;

                if (positionToVertexMap.TryGetValue(hash, out var candidates))
                {
                    foreach (var candidate in candidates)
                    {
                        Vector3 candidatePos = heMesh.GetVertex(candidate).Position;
                        // The first candidate within tolerance wins, so welding is order
                        // dependent. The kept vertex holds the position and normal of the first
                        // original index seen.
                        if ((pos - candidatePos).sqrMagnitude < WeldTolerance * WeldTolerance)
                        {
                            originalVertexMapping[i] = candidate;
                            found = true;
                            break;
                        }
                    }
                }

                if (!found)
                {
                    // Only non-welded vertices take a normal from the snapshot, so Normals must
                    // have an entry for every vertex index.
                    var newVertex = heMesh.AddVertex(pos, snapshot.Normals[i]);
                    // candidates is null only when the hash had no bucket yet; otherwise the
                    // existing list is extended in place.
                    if (candidates == null)
                    {
                        candidates = new List<VertexHandle>();
                        positionToVertexMap[hash] = candidates;
                    }
                    candidates.Add(newVertex);
                    originalVertexMapping[i] = newVertex;
                }
            }
            // This mapping lets callers trace each welded vertex back to the source indices that
            // fed it.
            heMesh.SetOriginalVertexMapping(originalVertexMapping);

            // Channel count determined by snapshot
            int uvCount = snapshot.UVChannels != null ? snapshot.UVChannels.Length : 0;
            if (uvCount > 0)
                heMesh.InitializeUVLayers(uvCount);

            int colorCount = snapshot.ColorChannels != null ? snapshot.ColorChannels.Length : 0;
            if (colorCount > 0)
                heMesh.InitializeColorLayers(colorCount);

            // 2. Reconstruct Faces from Triangles
            var uniqueTris = new HashSet<long>();
            for (int i = 0; i < snapshot.Triangles.Length; i += 3)
            {
                int i1 = snapshot.Triangles[i];
                int i2 = snapshot.Triangles[i + 1];
                int i3 = snapshot.Triangles[i + 2];

                // Every triangle index must be a valid source vertex index; otherwise the
                // dictionary lookup throws.
                var v1 = originalVertexMapping[i1];
                var v2 = originalVertexMapping[i2];
                var v3 = originalVertexMapping[i3];

                // Skip degenerate tris post-welding
                if (v1 == v2 || v2 == v3 || v1 == v3)
                    continue;

                // The key ignores corner order and winding, so the same three welded vertices
                // listed in either direction add only one face.
                long triKey = CanonicalTriangleKey(v1.Index, v2.Index, v3.Index);
                if (!uniqueTris.Add(triKey))
                    continue;

                var face = heMesh.AddTriangle(v1, v2, v3);

                // Assign per-channel UV/Color data to loops
                int originalVertexOffset = 0;
                // Corner order matches the half-edge order from AddTriangle, so
                // originalVertexOffset indexes the source vertex for each loop.
                var vertices = new[] { i1, i2, i3 };
                foreach (var halfEdge in heMesh.GetFaceHalfEdges(face))
                {
                    for (int ch = 0; ch < uvCount; ch++)
                    {
                        var uvs = snapshot.UVChannels[ch];
                        // Channels shorter than the vertex array are tolerated; loops past the end
                        // keep whatever default the mesh layer holds.
                        if (vertices[originalVertexOffset] < uvs.Length)
                            heMesh.SetLoopUV(halfEdge, ch, uvs[vertices[originalVertexOffset]]);
                    }
                    for (int ch = 0; ch < colorCount; ch++)
                    {
                        var colors = snapshot.ColorChannels[ch];
                        if (vertices[originalVertexOffset] < colors.Length)
                            heMesh.SetLoopColor(halfEdge, ch, colors[vertices[originalVertexOffset]]);
                    }
                    heMesh.SetLoopNormal(halfEdge, snapshot.Normals[vertices[originalVertexOffset]]);
                    originalVertexOffset++;
                }
            }

            // 3. Pair twins topologically
            heMesh.PairTwins();

            // 4. Compute Face Normals (Newell) and mark smooth shading
            ComputeAllFaceNormals(heMesh);

            // Detect smooth shading: a face is smooth when any of its vertex normals
            // deviates noticeably from the face normal.
            foreach (var face in heMesh.AllFaces())
            {
                var faceData = heMesh.GetFace(face);
                if (faceData.IsDeleted) continue;

                // Check if any face vertex has a significantly different normal than the face normal
                bool allVertexNormalsMatchFace = true;
                foreach (var he in heMesh.GetFaceHalfEdges(face))
                {
                    var loopNormal = heMesh.GetLoopNormal(he);
                    // Near-zero loop normals are ignored, so they never mark a face smooth. A
                    // dot below 0.9999 means roughly more than 0.8 degrees apart.
                    if (loopNormal.sqrMagnitude > 0.001f &&
                        Vector3.Dot(loopNormal.normalized, faceData.Normal.normalized) < 0.9999f)
                    {
                        allVertexNormalsMatchFace = false;
                        break;
                    }
                }

                // A face is flat only when every usable vertex normal matches its face normal.
                faceData.IsSmooth = !allVertexNormalsMatchFace;
                heMesh.SetFace(face, faceData);
            }

            return heMesh;
        }

        /// <summary>
        /// Converts a halfedge mesh into a mesh data snapshot.
        /// Emits one output vertex per loop and triangulates each face,
        /// grouping triangles by material index.
        /// </summary>
        public static MeshDataSnapshot ToSnapshot(HalfEdgeMesh heMesh)
        {
            var vertices = new List<Vector3>();
            var normals = new List<Vector3>();
            var triangles = new List<int>();
            var faceTriangleMap = new Dictionary<int, List<int>>();

            int uvLayerCount = heMesh.UVLayerCount;
            List<Vector2>[] uvChannels = null;
            if (uvLayerCount > 0)
            {
                uvChannels = new List<Vector2>[uvLayerCount];
                for (int i = 0; i < uvLayerCount; i++)
                    uvChannels[i] = new List<Vector2>();
            }

            int colorLayerCount = heMesh.ColorLayerCount;
            List<Color32>[] colorChannels = null;
            if (colorLayerCount > 0)
            {
                colorChannels = new List<Color32>[colorLayerCount];
                for (int i = 0; i < colorLayerCount; i++)
                    colorChannels[i] = new List<Color32>();
            }

            // 1. Generate vertices and triangles per face
            foreach (var face in heMesh.AllFaces())
            {
                var faceVertices = heMesh.GetFaceVertices(face);
                // Faces with fewer than three vertices produce no output vertices, so loop data
                // and triangles stay aligned.
                if (faceVertices.Count < 3) continue;

                // Use the stored FaceData.Normal — don't recompute
                var faceData = heMesh.GetFace(face);

                int matIndex = faceData.MaterialIndex;
                if (!faceTriangleMap.TryGetValue(matIndex, out var matTris))
                {
                    matTris = new List<int>();
                    faceTriangleMap[matIndex] = matTris;
                }

                // Triangulation returns face-local corner indices, and this offset turns them into
                // global output indices.
                int faceVertexOffset = vertices.Count;

                // Convert each loop to a unique vertex
                var loopPositions = new List<Vector3>(faceVertices.Count);
                foreach (var halfEdgeHandle in heMesh.GetFaceHalfEdges(face))
                {
                    var he = heMesh.GetHalfEdge(halfEdgeHandle);
                    var v = heMesh.GetVertex(he.Origin);

                    // Vertices are not shared between faces. A quad emits 4 output vertices, so a
                    // cube gives 24 even though it has 8 positions.
                    vertices.Add(v.Position);

                    // Each output vertex takes the normal stored on its loop
                    normals.Add(heMesh.GetLoopNormal(halfEdgeHandle));

                    loopPositions.Add(v.Position);

                    if (uvChannels != null)
                    {
                        for (int ch = 0; ch < uvLayerCount; ch++)
                            uvChannels[ch].Add(heMesh.GetLoopUV(halfEdgeHandle, ch));
                    }
                    if (colorChannels != null)
                    {
                        for (int ch = 0; ch < colorLayerCount; ch++)
                            colorChannels[ch].Add(heMesh.GetLoopColor(halfEdgeHandle, ch));
                    }
                }

                // Triangulate this face
                var tris = Operations.OperationHelpers.TriangulatePolygon(loopPositions, faceData.Normal);
                for (int i = 0; i < tris.Count; i += 3)
                {
                    int t0 = faceVertexOffset + tris[i];
                    int t1 = faceVertexOffset + tris[i + 1];
                    int t2 = faceVertexOffset + tris[i + 2];
                    triangles.Add(t0); triangles.Add(t1); triangles.Add(t2);
                    matTris.Add(t0); matTris.Add(t1); matTris.Add(t2);
                }
            }

            // Build submesh triangle arrays
            int[][] subMeshTriangles = null;
            // With a single material key, the output leaves SubMeshTriangles null and relies only
            // on Triangles.
            if (faceTriangleMap.Count > 1)
            {
                int maxMat = 0;
                foreach (int key in faceTriangleMap.Keys)
                    if (key > maxMat) maxMat = key;

                // Material indices become submesh slots directly. For keys {0, 3}, slots 1 and 2
                // are empty arrays so indices stay aligned.
                subMeshTriangles = new int[maxMat + 1][];
                for (int i = 0; i <= maxMat; i++)
                {
                    if (faceTriangleMap.TryGetValue(i, out var tris))
                        subMeshTriangles[i] = tris.ToArray();
                    else
                        subMeshTriangles[i] = new int[0];
                }
            }

            // Build UV channel arrays
            Vector2[][] uvChannelArrays = null;
            if (uvChannels != null)
            {
                uvChannelArrays = new Vector2[uvLayerCount][];
                for (int i = 0; i < uvLayerCount; i++)
                    uvChannelArrays[i] = uvChannels[i].ToArray();
            }

            // Build color channel arrays
            Color32[][] colorChannelArrays = null;
            if (colorChannels != null)
            {
                colorChannelArrays = new Color32[colorLayerCount][];
                for (int i = 0; i < colorLayerCount; i++)
                    colorChannelArrays[i] = colorChannels[i].ToArray();
            }

            return new MeshDataSnapshot(
                vertices.ToArray(),
                normals.ToArray(),
                triangles.ToArray(),
                subMeshTriangles,
                uvChannelArrays,
                colorChannelArrays
            );
        }

        /// <summary>
        /// Writes a snapshot into a Unity Mesh.
        /// Uses the Unity mesh API, so it must run on the main thread.
        /// Bounds are re-computed after applying.
        /// </summary>
        public static void ApplyToMesh(MeshDataSnapshot snapshot, Mesh targetMesh)
        {
            targetMesh.Clear();
            targetMesh.indexFormat = snapshot.Vertices.Length > 65535
                ? UnityEngine.Rendering.IndexFormat.UInt32
                : UnityEngine.Rendering.IndexFormat.UInt16;
            // Vertices must be set before triangles, so that index validation sees the new vertex
            // count.
            targetMesh.vertices = snapshot.Vertices;
            targetMesh.normals = snapshot.Normals;

            // UV channels — preserve all non-empty channels
            if (snapshot.UVChannels != null)
            {
                for (int ch = 0; ch < snapshot.UVChannels.Length; ch++)
                {
                    // A null or empty channel is skipped, and the other channels keep their own
                    // slot numbers.
                    if (snapshot.UVChannels[ch] != null && snapshot.UVChannels[ch].Length > 0)
                        targetMesh.SetUVs(ch, snapshot.UVChannels[ch]);
                }
            }

            // Color channels — only channel 0 is applied
            if (snapshot.ColorChannels != null && snapshot.ColorChannels.Length > 0
                && snapshot.ColorChannels[0] != null && snapshot.ColorChannels[0].Length > 0)
            {
                targetMesh.colors32 = snapshot.ColorChannels[0];
            }

            // Submesh topology — detect multi-submesh from triangle array
            if (snapshot.SubMeshTriangles != null && snapshot.SubMeshTriangles.Length > 1)
            {
                // subMeshCount is set before SetTriangles so that every index i has a slot.
                targetMesh.subMeshCount = snapshot.SubMeshTriangles.Length;
                for (int i = 0; i < snapshot.SubMeshTriangles.Length; i++)
                {
                    targetMesh.SetTriangles(snapshot.SubMeshTriangles[i], i);
                }
            }
            else
            {
                targetMesh.triangles = snapshot.Triangles;
            }

            // Recompute bounds after applying
            targetMesh.RecalculateBounds();
        }

        /// <summary>
        /// Computes normals for every face in the mesh (Newell's method).
        /// Updates FaceData.Normal for all faces.
        /// </summary>
        public static void ComputeAllFaceNormals(HalfEdgeMesh mesh)
        {
            foreach (var face in mesh.AllFaces())
            {
                var faceVertices = mesh.GetFaceVertices(face);
                if (faceVertices.Count < 3) continue;

                Vector3 n = QuadReconstructor.ComputeNewellNormal(mesh, faceVertices);
                var faceData = mesh.GetFace(face);
                faceData.Normal = n;
                mesh.SetFace(face, faceData);
            }
        }

        /// <summary>
        /// Computes vertex normals as area-weighted average of adjacent face normals.
        /// Updates VertexData.Normal for all vertices and syncs loop normals.
        /// When BevelJobConfig enables the Burst normal job, the work is dispatched to it.
        /// </summary>
        public static void ComputeAllVertexNormals(HalfEdgeMesh mesh)
        {
            // Use Burst job path when enabled
            if (Bevel.Jobs.BevelJobConfig.UseBurstJobs && Bevel.Jobs.BevelJobConfig.UseNormalComputeJob)
            {
                ComputeAllVertexNormalsBurst(mesh);
                return;
            }

            // Each adjacent face adds normal × area × strength weight. Larger faces and higher
            // strengths pull the vertex normal harder.
            foreach (var vertex in mesh.AllVertices())
            {
                Vector3 accumulatedNormal = Vector3.zero;
                
                foreach (var he in mesh.GetVertexOutgoing(vertex))
                {
                    var heData = mesh.GetHalfEdge(he);
                    if (!heData.Face.IsValid) continue;

                    var faceData = mesh.GetFace(heData.Face);
                    float faceArea = ComputeFaceArea(mesh, heData.Face);
                    float strengthWeight = GetStrengthWeight(faceData.Strength);
                    accumulatedNormal += faceData.Normal * faceArea * strengthWeight;
                }

                // Normalize vertex normal
                var vertexData = mesh.GetVertex(vertex);
                // An isolated vertex, or one whose contributions cancel out, falls back to up so
                // the normal is never zero.
                vertexData.Normal = accumulatedNormal.sqrMagnitude > 0 
                    ? accumulatedNormal.normalized 
                    : Vector3.up;
                
                mesh.SetVertex(vertex, vertexData);

                // Sync to loops belonging to this vertex
                foreach (var he in mesh.GetVertexOutgoing(vertex))
                {
                    // Every outgoing loop takes the same normal, so shading comes out smooth
                    // across all faces around the vertex.
                    mesh.SetLoopNormal(he, vertexData.Normal);
                }
            }
        }

        /// <summary>
        /// Burst-accelerated normal computation: extracts mesh data,
        /// dispatches the Burst normal job, then syncs loop normals
        /// from the resulting vertex normals.
        /// </summary>
        private static void ComputeAllVertexNormalsBurst(HalfEdgeMesh mesh)
        {
            // Gather vertex handles and their adjacent face indices
            var vertexHandles = new List<VertexHandle>();
            // Handle indices may be sparse, so both vertices and faces get compacted into dense
            // array positions for the job.
            var vertexIndices = new Dictionary<int, int>(); // vertexHandle.Index → array index
            foreach (var vertex in mesh.AllVertices())
            {
                vertexIndices[vertex.Index] = vertexHandles.Count;
                vertexHandles.Add(vertex);
            }
            int vertexCount = vertexHandles.Count;

            var faceHandles = new List<FaceHandle>();
            var faceIndices = new Dictionary<int, int>(); // faceHandle.Index → array index
            foreach (var face in mesh.AllFaces())
            {
                faceIndices[face.Index] = faceHandles.Count;
                faceHandles.Add(face);
            }
            int faceCount = faceHandles.Count;

            // Build per-vertex adjacent face index arrays
            var adjacentFaces = new int[vertexCount][];
            for (int v = 0; v < vertexCount; v++)
            {
                var adjacent = new List<int>();
                foreach (var he in mesh.GetVertexOutgoing(vertexHandles[v]))
                {
                    var heData = mesh.GetHalfEdge(he);
                    // Boundary half-edges with no face add nothing to the adjacency list.
                    if (heData.Face.IsValid && faceIndices.TryGetValue(heData.Face.Index, out var fidx))
                        adjacent.Add(fidx);
                }
                adjacentFaces[v] = adjacent.ToArray();
            }

            // Build face normal + area + strength arrays
            var faceNormals = new Vector3[faceCount];
            var faceAreas = new float[faceCount];
            var faceStrengths = new float[faceCount];
            for (int f = 0; f < faceCount; f++)
            {
                var faceData = mesh.GetFace(faceHandles[f]);
                faceNormals[f] = faceData.Normal;
                faceAreas[f] = ComputeFaceArea(mesh, faceHandles[f]);
                faceStrengths[f] = GetStrengthWeight(faceData.Strength);
            }

            // Dispatch the Burst normal computation
            Bevel.Jobs.BurstJobScheduler.ScheduleNormalComputation(
                mesh, vertexIndices, faceNormals, faceAreas, faceStrengths, adjacentFaces);

            // Read back vertex normals and sync them to the loops
            for (int v = 0; v < vertexCount; v++)
            {
                var vertexData = mesh.GetVertex(vertexHandles[v]);

                // Sync loop normals
                foreach (var he in mesh.GetVertexOutgoing(vertexHandles[v]))
                {
                    mesh.SetLoopNormal(he, vertexData.Normal);
                }
            }
        }

        /// <summary>
        /// Computes area of a single face.
        /// </summary>
        public static float ComputeFaceArea(HalfEdgeMesh mesh, FaceHandle face)
        {
            var vertices = mesh.GetFaceVertices(face);
            if (vertices.Count < 3) return 0;

            // The cross products are summed as vectors before taking the length, which gives the
            // area of a planar polygon (the fan sums exactly). A unit square gives a vector of
            // length 2, so the area is 1.
            Vector3 totalArea = Vector3.zero;
            var first = mesh.GetVertex(vertices[0]).Position;

            for (int i = 1; i < vertices.Count - 1; i++)
            {
                var v1 = mesh.GetVertex(vertices[i]).Position;
                var v2 = mesh.GetVertex(vertices[i + 1]).Position;
                totalArea += Vector3.Cross(v1 - first, v2 - first);
            }

            return totalArea.magnitude * 0.5f;
        }

        /// <summary>
        /// Returns the strength weight for vertex normal averaging.
        /// </summary>
        private static float GetStrengthWeight(int strength)
        {
            // Strength 1 counts a quarter as much as strength 3; unknown values count fully.
            switch (strength)
            {
                case 1: return 0.25f;
                case 2: return 0.5f;
                case 3: return 1.0f;
                default: return 1.0f;
            }
        }

        private static long CanonicalTriangleKey(int a, int b, int c)
        {
            // These three swaps sort a, b, c ascending, so any permutation gives the same key.
            if (a > b) { int t = a; a = b; b = t; }
            if (b > c) { int t = b; b = c; c = t; }
            if (a > b) { int t = a; a = b; b = t; }
            // Each index gets 21 bits. Indices at or above 2^21 (2,097,152) overlap neighbouring
            // fields and can make distinct triangles collide.
            return ((long)a << 42) | ((long)b << 21) | (long)c;
        }

        private static long SpatialHash(Vector3 pos)
        {
            // Positions are truncated to micro-units, matching the weld tolerance scale. Both
            // 0.0000005 and -0.0000005 become 0.
            long x = (long)(pos.x * 1000000);
            long y = (long)(pos.y * 1000000);
            long z = (long)(pos.z * 1000000);
            return x * 73856093 ^ y * 19349663 ^ z * 83492791;
        }
    }
}

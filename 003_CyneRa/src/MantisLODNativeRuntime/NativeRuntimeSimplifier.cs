/*
 * Reduces a mesh snapshot by repeatedly collapsing its cheapest edge until a face-count target is
 * reached, then writes the surviving triangles out as compact vertex and index lists.
 * BuildWorkingMesh first welds positions into unique vertices and gives each triangle a ring of
 * three linked half-edges. Face normals, the vertex-to-edge index and the boundary and symmetry
 * flags follow, and then every edge is costed and pushed onto a min-heap. ContractUntilTarget pops
 * edges and recosts the dirty ones, while ContractEdge merges one endpoint into the other and
 * marks nearby edges dirty. One WorkingMesh and one Scratch are shared by all steps of a call and
 * disposed at its end.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using Unity.Burst;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;

namespace MantisLODNativeRuntime
{
    /// <summary>
    /// Holds no state between calls; everything lives in the WorkingMesh and Scratch created inside
    /// each public call.
    /// </summary>
    internal static class NativeRuntimeSimplifier
    {
        /// <summary>
        /// Produces one simplified mesh at settings.quality. The target is the number of alive
        /// faces after welding, times quality clamped to [0.01, 1], rounded, with a floor of 1. For
        /// example, 1000 faces at quality 0.3 give 300, quality 0 acts as 0.01 and gives 10, and 3
        /// faces at 0.1 round to 0 and become 1. The returned result holds lists made with
        /// allocator.
        /// </summary>
        public static RuntimeSimplifyResult Simplify(
            MeshReadSnapshot input,
            RuntimeSimplifySettings settings,
            Allocator allocator,
            CancellationToken cancellationToken)
        {
            var work = BuildWorkingMesh(input, settings, allocator);
            var scratch = new Scratch(allocator);

            try
            {
                // Checked once here before preprocessing; ContractUntilTarget checks again on
                // every popped edge.
                cancellationToken.ThrowIfCancellationRequested();
                // The order matters. Face normals feed CostOfEdge, and CalculateVertexEdgeRefs
                // must fill each vertex's edgeRefStart and edgeRefCount before DetectBoundaries
                // and DetectSymmetryApprox walk those ranges.
                CalculateAllFaceNormals(ref work);
                CalculateVertexEdgeRefs(ref work, allocator);
                DetectBoundaries(ref work);
                DetectSymmetryApprox(ref work);

                // The heap works over this view of the edge list. From here on, edges are only
                // edited in place and never appended in this class, so the length stays equal to
                // the heap capacity.
                var edgeArray = work.edges.AsArray();
                var heap = new NativeMinHeap(work.edges.Length, edgeArray, allocator);
                try
                {
                    CalculateInitialCostsAndBuildHeap(ref work, ref heap, ref scratch);

                    // If no faces survive welding, both this and the target become 1, so
                    // ContractUntilTarget does no work.
                    int originalAliveFaces = math.max(1, work.aliveFaceCount);
                    int targetFaceCount = math.max(
                        1,
                        (int)math.round(originalAliveFaces * math.clamp(settings.quality, 0.01f, 1f)));

                    ContractUntilTarget(ref work, ref heap, ref scratch, targetFaceCount, cancellationToken);
                    // EmitResult only reads work. The finally blocks then release heap, scratch
                    // and work, so the result is the only allocation that outlives the call.
                    return EmitResult(ref work, input, settings, allocator);
                }
                finally
                {
                    // An inner finally releases the heap even if costing, contraction or emission
                    // throws, before scratch and work are released.
                    heap.Dispose();
                }
            }
            finally
            {
                scratch.Dispose();
                work.Dispose();
            }
        }

        /// <summary>
        /// Produces one result per entry of qualities from a single progressive contraction and
        /// writes each into results at the same index, so results needs at least qualities.Length
        /// slots. Contraction only removes faces, so levels are visited from the largest face
        /// target down to the smallest.
        /// </summary>
        public static void SimplifyToLevels(
            MeshReadSnapshot input,
            RuntimeSimplifySettings settings,
            float[] qualities,
            Allocator allocator,
            CancellationToken cancellationToken,
            RuntimeSimplifyResult[] results)
        {
            var work = BuildWorkingMesh(input, settings, allocator);
            var scratch = new Scratch(allocator);

            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                CalculateAllFaceNormals(ref work);
                CalculateVertexEdgeRefs(ref work, allocator);
                DetectBoundaries(ref work);
                DetectSymmetryApprox(ref work);

                var edgeArray = work.edges.AsArray();
                var heap = new NativeMinHeap(work.edges.Length, edgeArray, allocator);
                try
                {
                    CalculateInitialCostsAndBuildHeap(ref work, ref heap, ref scratch);

                    int originalAliveFaces = math.max(1, work.aliveFaceCount);
                    int levelCount = qualities.Length;

                    // Same target formula as Simplify, applied to each level.
                    var targetCounts = new int[levelCount];
                    for (int i = 0; i < levelCount; ++i)
                    {
                        targetCounts[i] = math.max(
                            1,
                            (int)math.round(originalAliveFaces * math.clamp(qualities[i], 0.01f, 1f)));
                    }

                    // sorted holds level indices, reordered so their targets descend; targetCounts
                    // itself stays in input order.
                    var sorted = new int[levelCount];
                    for (int i = 0; i < levelCount; ++i)
                        sorted[i] = i;

                    // Insertion sort by descending target face count
                    for (int i = 1; i < levelCount; ++i)
                    {
                        int key = sorted[i];
                        int keyTarget = targetCounts[key];
                        int j = i - 1;
                        // Entries with smaller targets shift right. The strict < keeps equal
                        // targets in input order, so tied levels are emitted in the order given.
                        while (j >= 0 && targetCounts[sorted[j]] < keyTarget)
                        {
                            sorted[j + 1] = sorted[j];
                            j--;
                        }

                        sorted[j + 1] = key;
                    }

                    // Example with 1000 faces and qualities {0.25, 1, 0.5}: targets are {250,
                    // 1000, 500} and sorted is {1, 2, 0}. Level 1 is emitted untouched,
                    // contraction then runs to 500 for level 2, and it continues from there to 250
                    // for level 0.
                    for (int idx = 0; idx < levelCount; ++idx)
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        int levelIdx = sorted[idx];
                        // Each call continues from the mesh left by the previous level, so a later
                        // level never has more faces than an earlier one.
                        ContractUntilTarget(ref work, ref heap, ref scratch,
                            targetCounts[levelIdx], cancellationToken);

                        // Each EmitResult builds fresh lists, so contraction for later levels does
                        // not change results already stored.
                        results[levelIdx] = EmitResult(ref work, input, settings, allocator);
                    }
                }
                finally
                {
                    heap.Dispose();
                }
            }
            finally
            {
                scratch.Dispose();
                work.Dispose();
            }
        }

        /// <summary>
        /// Reusable neighbourhood lists, allocated once per call and cleared rather than
        /// reallocated before each use. GatherCommonFaceInfo fills commonFaces, commonIndices and
        /// commonMats during costing, GatherContractData fills indexPairs and commonFaces during
        /// contraction, and only ContractEdge uses edgeDiff and affectedFaces. CostOfEdge and
        /// ContractEdge both write commonFaces, so its contents hold only until the next call of
        /// either.
        /// </summary>
        private struct Scratch : IDisposable
        {
            public NativeList<int> commonFaces;
            public NativeList<int> commonIndices;
            public NativeList<int> commonMats;
            public NativeList<int> edgeDiff;
            public NativeList<int2> indexPairs;
            public NativeList<int> affectedFaces;

            /// <summary>
            /// Starting capacities are small; the lists grow on Add as needed.
            /// </summary>
            public Scratch(Allocator allocator)
            {
                commonFaces = new NativeList<int>(32, allocator);
                commonIndices = new NativeList<int>(32, allocator);
                commonMats = new NativeList<int>(32, allocator);
                edgeDiff = new NativeList<int>(64, allocator);
                indexPairs = new NativeList<int2>(32, allocator);
                affectedFaces = new NativeList<int>(64, allocator);
            }

            /// <summary>
            /// Called at the start of every ContractEdge; the gather helpers also clear the lists
            /// they fill.
            /// </summary>
            public void ClearAll()
            {
                commonFaces.Clear();
                commonIndices.Clear();
                commonMats.Clear();
                edgeDiff.Clear();
                indexPairs.Clear();
                affectedFaces.Clear();
            }

            /// <summary>
            /// The IsCreated guards let Dispose run on a default Scratch.
            /// </summary>
            public void Dispose()
            {
                if (commonFaces.IsCreated) commonFaces.Dispose();
                if (commonIndices.IsCreated) commonIndices.Dispose();
                if (commonMats.IsCreated) commonMats.Dispose();
                if (edgeDiff.IsCreated) edgeDiff.Dispose();
                if (indexPairs.IsCreated) indexPairs.Dispose();
                if (affectedFaces.IsCreated) affectedFaces.Dispose();
            }
        }

        /// <summary>
        /// Half-edge form of the mesh being simplified. Each face owns three edges linked by next
        /// in a cycle. Edge i runs from edges[i].vertex to edges[edges[i].next].vertex, and its
        /// index field holds the original (pre-weld) vertex index of that corner, which is what
        /// EmitResult writes out. vertices are the welded unique positions. vertexEdgeRefs is one
        /// flat list in which each vertex's outgoing edges sit in the run [edgeRefStart,
        /// edgeRefStart + edgeRefCount).
        /// </summary>
        private struct WorkingMesh : IDisposable
        {
            public NativeList<HalfVertex> vertices;
            public NativeList<HalfEdge> edges;
            public NativeList<HalfFace> faces;
            /// <summary>
            /// After incremental updates in ContractEdge this can hold runs no vertex points at;
            /// only the ranges recorded on vertices are meaningful.
            /// </summary>
            public NativeList<int> vertexEdgeRefs;
            /// <summary>
            /// Maps each original vertex index to its welded vertex; read only while faces are
            /// being built.
            /// </summary>
            public NativeArray<int> originalToUnique;
            /// <summary>
            /// The original* arrays are the snapshot's own arrays, indexed by original vertex
            /// index; Dispose does not touch them.
            /// </summary>
            public NativeArray<float3> originalPositions;
            public NativeArray<float3> originalNormals;
            public NativeArray<float4> originalColors;
            public NativeArray<float2> originalUv0;
            public NativeArray<int> originalFlatTriangles;
            public NativeArray<int> originalSubMeshStarts;
            public NativeArray<int> originalSubMeshLengths;
            /// <summary>
            /// Bounding box of the welded positions, seeded with MaxValue and MinValue so the first
            /// point sets both corners.
            /// </summary>
            public float3 min;
            public float3 max;
            /// <summary>
            /// Squared bounding-box diagonal. CostOfEdge adds it as a flat penalty for each
            /// protected feature, and ContractUntilTarget stops at an edge whose cost reaches it.
            /// Example: a box from (0,0,0) to (2,1,2) gives 4 + 1 + 4 = 9.
            /// </summary>
            public float maxSquareLength;
            /// <summary>
            /// Number of faces whose alive flag is set; ContractEdge decrements it and the
            /// contraction loop compares it with the target.
            /// </summary>
            public int aliveFaceCount;
            public int subMeshCount;
            public bool hasNormals;
            public bool hasColors;
            public bool hasUv0;
            public RuntimeSimplifySettings settings;
            public Allocator allocator;

            /// <summary>
            /// Disposes only what BuildWorkingMesh allocated for this struct.
            /// </summary>
            public void Dispose()
            {
                if (vertices.IsCreated) vertices.Dispose();
                if (edges.IsCreated) edges.Dispose();
                if (faces.IsCreated) faces.Dispose();
                if (vertexEdgeRefs.IsCreated) vertexEdgeRefs.Dispose();
                if (originalToUnique.IsCreated) originalToUnique.Dispose();
            }
        }

        /// <summary>
        /// Welds the snapshot's positions into unique vertices, then turns each submesh's triangle
        /// list into faces of three linked half-edges, tagging each face with its submesh index as
        /// mat. Each kept triangle appends exactly three edges and one face, so face f owns edges
        /// 3f, 3f+1 and 3f+2.
        /// </summary>
        private static WorkingMesh BuildWorkingMesh(
            MeshReadSnapshot input,
            RuntimeSimplifySettings settings,
            Allocator allocator)
        {
            // Capacities are estimates from the vertex and index counts; the lists grow if needed.
            var work = new WorkingMesh
            {
                vertices = new NativeList<HalfVertex>(input.vertexCount, allocator),
                faces = new NativeList<HalfFace>(math.max(4, input.flatTriangles.Length / 3), allocator),
                edges = new NativeList<HalfEdge>(math.max(8, input.flatTriangles.Length), allocator),
                vertexEdgeRefs = new NativeList<int>(math.max(8, input.flatTriangles.Length), allocator),
                originalToUnique = new NativeArray<int>(input.vertexCount, allocator),
                originalPositions = input.positions,
                originalNormals = input.normals,
                originalColors = input.colors,
                originalUv0 = input.uv0,
                originalFlatTriangles = input.flatTriangles,
                originalSubMeshStarts = input.subMeshStarts,
                originalSubMeshLengths = input.subMeshLengths,
                subMeshCount = input.subMeshCount,
                hasNormals = input.hasNormals,
                hasColors = input.hasColors,
                hasUv0 = input.hasUv0,
                settings = settings,
                allocator = allocator,
                min = new float3(float.MaxValue),
                max = new float3(float.MinValue)
            };

            // Weld
            if (settings.exactPositionDedup)
            {
                // Exact mode: vertices merge only when all three coordinates have identical bit
                // patterns, so 0.0 and -0.0 stay apart.
                var exactMap = new System.Collections.Generic.Dictionary<ExactFloat3Key, int>(input.vertexCount);
                for (int i = 0; i < input.vertexCount; ++i)
                {
                    float3 p = input.positions[i];
                    var key = new ExactFloat3Key(p);

                    if (!exactMap.TryGetValue(key, out int id))
                    {
                        // Welded ids are handed out in first-seen order, so welded vertex 0 sits
                        // at the first original vertex's position.
                        id = work.vertices.Length;
                        exactMap.Add(key, id);
                        work.vertices.Add(new HalfVertex
                        {
                            alive = 1,
                            onBoundary = 0,
                            onSymmetry = 0,
                            position = p,
                            edgeRefStart = 0,
                            edgeRefCount = 0
                        });
                        // Bounds change only when a new distinct position appears, which still
                        // covers every position in the input.
                        work.min = math.min(work.min, p);
                        work.max = math.max(work.max, p);
                    }

                    work.originalToUnique[i] = id;
                }
            }
            else
            {
                // Quantized mode: each coordinate is scaled by 100000 and rounded, and positions
                // that land on the same grid cell merge. For example, x = 0.123456 and x =
                // 0.123461 both give 12346 and weld, while 0.12344 gives 12344 and does not.
                var weldMap = new System.Collections.Generic.Dictionary<Long3Key, int>(input.vertexCount);
                for (int i = 0; i < input.vertexCount; ++i)
                {
                    float3 p = input.positions[i];
                    var key = Long3Key.FromFloat3(p, 100000.0f);

                    if (!weldMap.TryGetValue(key, out int id))
                    {
                        id = work.vertices.Length;
                        weldMap.Add(key, id);
                        // The welded vertex keeps the first position seen in its cell; later
                        // members of the cell only map to it.
                        work.vertices.Add(new HalfVertex
                        {
                            alive = 1,
                            onBoundary = 0,
                            onSymmetry = 0,
                            position = p,
                            edgeRefStart = 0,
                            edgeRefCount = 0
                        });
                        work.min = math.min(work.min, p);
                        work.max = math.max(work.max, p);
                    }

                    work.originalToUnique[i] = id;
                }
            }

            // faceIndex counts only the faces actually created, so it stays equal to faces.Length
            // and matches the face field stored on each edge.
            int faceIndex = 0;
            // Submeshes are read in order, and each face records its submesh index as mat.
            for (int materialIndex = 0; materialIndex < input.subMeshCount; ++materialIndex)
            {
                int start = input.subMeshStarts[materialIndex];
                int len = input.subMeshLengths[materialIndex];

                // Walks this submesh's slice of flatTriangles one triangle (three indices) at a
                // time.
                for (int t = 0; t < len; t += 3)
                {
                    int i0 = input.flatTriangles[start + t];
                    int i1 = input.flatTriangles[start + t + 1];
                    int i2 = input.flatTriangles[start + t + 2];

                    int v0 = work.originalToUnique[i0];
                    int v1 = work.originalToUnique[i1];
                    int v2 = work.originalToUnique[i2];

                    // A triangle with two corners on the same welded vertex has zero area and a
                    // self-loop edge, so it is dropped here and never becomes a face.
                    if (v0 == v1 || v1 == v2 || v2 == v0)
                        continue;

                    // The three edges get consecutive indices and link e0→e1→e2→e0, forming the
                    // ring that ComputeFaceNormal and ContractEdge walk through next.
                    int e0 = work.edges.Length;
                    int e1 = e0 + 1;
                    int e2 = e0 + 2;

                    work.edges.Add(new HalfEdge
                    {
                        alive = 1,
                        pqIndex = -1,
                        vertex = v0,
                        index = i0,
                        face = faceIndex,
                        next = e1,
                        cost = 0f
                    });

                    work.edges.Add(new HalfEdge
                    {
                        alive = 1,
                        pqIndex = -1,
                        vertex = v1,
                        index = i1,
                        face = faceIndex,
                        next = e2,
                        cost = 0f
                    });

                    work.edges.Add(new HalfEdge
                    {
                        alive = 1,
                        pqIndex = -1,
                        vertex = v2,
                        index = i2,
                        face = faceIndex,
                        next = e0,
                        cost = 0f
                    });

                    // normal stays default until CalculateAllFaceNormals fills it.
                    work.faces.Add(new HalfFace
                    {
                        alive = 1,
                        mat = materialIndex,
                        edge = e0,
                        normal = default
                    });

                    faceIndex++;
                }
            }

            // Only the kept, non-degenerate triangles are counted; this is the base that the
            // quality targets multiply.
            work.aliveFaceCount = work.faces.Length;
            work.maxSquareLength = math.lengthsq(work.max - work.min);
            return work;
        }

        /// <summary>
        /// Builds or rebuilds the CSR vertex→edge index (vertexEdgeRefs).
        /// Two-pass: first count edges per vertex, then prefix-sum and fill.
        /// </summary>
        private static void CalculateVertexEdgeRefs(ref WorkingMesh work, Allocator allocator)
        {
            // counts serves twice: first as per-vertex totals, then, once zeroed, as per-vertex
            // write cursors. Example: counts {2, 3, 1} give starts {0, 2, 5} and a total of 6
            // refs.
            var counts = new NativeArray<int>(work.vertices.Length, allocator, NativeArrayOptions.ClearMemory);
            try
            {
                for (int i = 0; i < work.edges.Length; ++i)
                {
                    HalfEdge edge = work.edges[i];
                    // Dead edges are left out, so a vertex whose edges were all moved or killed
                    // ends up with a count of 0.
                    if (edge.alive == 0) continue;
                    int v = edge.vertex;
                    counts[v]++;
                }

                int currentStart = 0;
                for (int i = 0; i < work.vertices.Length; ++i)
                {
                    var v = work.vertices[i];
                    v.edgeRefStart = currentStart;
                    v.edgeRefCount = counts[i];
                    work.vertices[i] = v;
                    currentStart += counts[i];
                    counts[i] = 0;
                }

                work.vertexEdgeRefs.Clear();
                // The fill pass below writes every slot in [0, total), so nothing uninitialized is
                // left behind.
                work.vertexEdgeRefs.ResizeUninitialized(currentStart);

                for (int i = 0; i < work.edges.Length; ++i)
                {
                    HalfEdge edge = work.edges[i];
                    if (edge.alive == 0) continue;
                    int v = edge.vertex;
                    // Within each run, edges end up in increasing edge-index order.
                    int write = work.vertices[v].edgeRefStart + counts[v];
                    work.vertexEdgeRefs[write] = i;
                    counts[v]++;
                }
            }
            finally
            {
                counts.Dispose();
            }
        }

        /// <summary>
        /// Fills normal for each alive face. CostOfEdge compares these normals, so this must run
        /// before any costing.
        /// </summary>
        private static void CalculateAllFaceNormals(ref WorkingMesh work)
        {
            for (int i = 0; i < work.faces.Length; ++i)
            {
                var face = work.faces[i];
                if (face.alive == 0) continue;
                face.normal = ComputeFaceNormal(ref work, i);
                work.faces[i] = face;
            }
        }

        /// <summary>
        /// Reads the face's three welded positions through its edge ring and returns the unit
        /// normal of (v1 - v0) × (v2 - v0), so the side it points to follows the winding.
        /// </summary>
        private static float3 ComputeFaceNormal(ref WorkingMesh work, int faceIndex)
        {
            var face = work.faces[faceIndex];
            var e0 = work.edges[face.edge];
            var e1 = work.edges[e0.next];
            var e2 = work.edges[e1.next];

            float3 v0 = work.vertices[e0.vertex].position;
            float3 v1 = work.vertices[e1.vertex].position;
            float3 v2 = work.vertices[e2.vertex].position;

            float3 n = math.cross(v1 - v0, v2 - v0);
            // The negated comparison also catches NaN, so zero-area or non-finite triangles get
            // (0, 1, 0) instead of a normalized zero or NaN vector.
            return !(math.lengthsq(n) > 1e-20f) ? new float3(0, 1, 0) : math.normalize(n);
        }

        /// <summary>
        /// Flags both endpoints of every edge that lies on exactly one face as onBoundary. It runs
        /// once before contraction, so the flags describe the welded input mesh.
        /// </summary>
        private static void DetectBoundaries(ref WorkingMesh work)
        {
            for (int i = 0; i < work.edges.Length; ++i)
            {
                HalfEdge edge = work.edges[i];
                if (edge.alive == 0) continue;

                if (IsBoundaryEdge(ref work, i))
                {
                    MarkVertexBoundary(ref work, edge.vertex);
                    int other = work.edges[edge.next].vertex;
                    MarkVertexBoundary(ref work, other);
                }
            }
        }

        /// <summary>
        /// Runs only when symmetry protection is on and UVs exist, since the test compares UVs. It
        /// flags both endpoints of each edge that IsSymmetryEdge accepts.
        /// </summary>
        private static void DetectSymmetryApprox(ref WorkingMesh work)
        {
            if (!work.settings.protectSymmetry || !work.hasUv0)
                return;

            for (int i = 0; i < work.edges.Length; ++i)
            {
                HalfEdge edge = work.edges[i];
                if (edge.alive == 0) continue;

                if (IsSymmetryEdge(ref work, i))
                {
                    MarkVertexSymmetry(ref work, edge.vertex);
                    int other = work.edges[edge.next].vertex;
                    MarkVertexSymmetry(ref work, other);
                }
            }
        }

        /// <summary>
        /// Counts faces that contain both endpoints by matching face ids between the two vertices'
        /// outgoing edges; thanks to the break, each of v0's edges counts at most once. One shared
        /// face returns true, and any other count returns false. Both scans stop after
        /// EffectiveMaxDegreeForCostCalc edges, so at high-degree vertices only the first edges of
        /// each run are compared.
        /// </summary>
        private static bool IsBoundaryEdge(ref WorkingMesh work, int edgeIndex)
        {
            HalfEdge edge = work.edges[edgeIndex];
            int v0 = edge.vertex;
            int v1 = work.edges[edge.next].vertex;
            int sharedFaceCount = 0;

            HalfVertex vv0 = work.vertices[v0];
            HalfVertex vv1 = work.vertices[v1];
            int max0 = math.min(vv0.edgeRefCount, work.settings.EffectiveMaxDegreeForCostCalc);
            int max1 = math.min(vv1.edgeRefCount, work.settings.EffectiveMaxDegreeForCostCalc);

            for (int i = 0; i < max0; ++i)
            {
                int ei = work.vertexEdgeRefs[vv0.edgeRefStart + i];
                HalfEdge a = work.edges[ei];
                if (a.alive == 0) continue;

                for (int j = 0; j < max1; ++j)
                {
                    int ej = work.vertexEdgeRefs[vv1.edgeRefStart + j];
                    HalfEdge b = work.edges[ej];
                    if (b.alive == 0) continue;
                    if (a.face == b.face)
                    {
                        sharedFaceCount++;
                        break;
                    }
                }
            }

            return sharedFaceCount == 1;
        }

        /// <summary>
        /// Accepts an edge that runs v0→v1 in as many faces as v1→v0, at least once. In addition,
        /// for every face using v0→v1, some face using v1→v0 must have an opposite corner with a
        /// different original index but a matching UV.
        /// </summary>
        private static bool IsSymmetryEdge(ref WorkingMesh work, int edgeIndex)
        {
            HalfEdge edge = work.edges[edgeIndex];

            int v0 = edge.vertex;
            int v1 = work.edges[edge.next].vertex;

            HalfVertex vert0 = work.vertices[v0];
            HalfVertex vert1 = work.vertices[v1];

            // Counts faces whose ring goes from v0 to v1; the next loop counts the reverse
            // direction.
            int v0tov1 = 0;
            for (int i = 0; i < vert0.edgeRefCount; ++i)
            {
                int ei = work.vertexEdgeRefs[vert0.edgeRefStart + i];
                HalfEdge a = work.edges[ei];
                if (a.alive == 0) continue;
                if (work.edges[a.next].vertex == v1)
                    v0tov1++;
            }

            int v1tov0 = 0;
            for (int i = 0; i < vert1.edgeRefCount; ++i)
            {
                int ei = work.vertexEdgeRefs[vert1.edgeRefStart + i];
                HalfEdge a = work.edges[ei];
                if (a.alive == 0) continue;
                if (work.edges[a.next].vertex == v0)
                    v1tov0++;
            }

            if (v0tov1 == 0 || v0tov1 != v1tov0)
                return false;

            for (int i = 0; i < vert0.edgeRefCount; ++i)
            {
                int ei = work.vertexEdgeRefs[vert0.edgeRefStart + i];
                HalfEdge a = work.edges[ei];
                if (a.alive == 0) continue;
                if (work.edges[a.next].vertex != v1) continue;

                // The opposite corner is the third edge of a's ring. It is taken by original index
                // because UVs are stored per original vertex.
                int aOpp = work.edges[work.edges[a.next].next].index;
                bool found = false;

                for (int j = 0; j < vert1.edgeRefCount; ++j)
                {
                    int ej = work.vertexEdgeRefs[vert1.edgeRefStart + j];
                    HalfEdge b = work.edges[ej];
                    if (b.alive == 0) continue;
                    if (work.edges[b.next].vertex != v0) continue;

                    int bOpp = work.edges[work.edges[b.next].next].index;
                    // SameFloat2 allows only 1e-7 per component, so this is close to an exact UV
                    // match.
                    if (aOpp != bOpp && SameFloat2(work.originalUv0[aOpp], work.originalUv0[bOpp]))
                    {
                        found = true;
                        break;
                    }
                }

                if (!found) return false;
            }

            return true;
        }

        /// <summary>
        /// Costs and pushes every alive edge once. Cost depends on which endpoint is the start, so
        /// the two half-edges of a shared edge can get different costs and collapse toward
        /// different vertices.
        /// </summary>
        private static void CalculateInitialCostsAndBuildHeap(
            ref WorkingMesh work,
            ref NativeMinHeap heap,
            ref Scratch scratch)
        {
            for (int i = 0; i < work.edges.Length; ++i)
            {
                HalfEdge edge = work.edges[i];
                if (edge.alive == 0) continue;

                edge.cost = CostOfEdge(ref work, i, ref scratch);
                work.edges[i] = edge;
                heap.Push(i);
            }
        }

        /// <summary>
        /// Estimates the error of collapsing this edge's start vertex into its end vertex. The base
        /// term is the squared edge length times a weighted mix of normal change, boundary turn and
        /// triangle shape. Each protected feature the collapse would break adds the whole
        /// maxSquareLength instead. Example: edgeLenSq 4, spendModifier 1, maxError 0.1,
        /// borderCorrection 0 and maxShapeError 0.2 give 4 × (2 + 0 + 0.2) / 41 ≈ 0.215.
        /// </summary>
        private static float CostOfEdge(ref WorkingMesh work, int edgeIndex, ref Scratch scratch)
        {
            HalfEdge edge = work.edges[edgeIndex];
            int fromVertex = edge.vertex;
            int toVertex = work.edges[edge.next].vertex;

            HalfVertex from = work.vertices[fromVertex];
            HalfVertex to = work.vertices[toVertex];

            float3 fromPos = from.position;
            float3 toPos = to.position;
            float edgeLenSq = math.lengthsq(toPos - fromPos);

            // commonFaces are the faces containing both endpoints, which the collapse deletes.
            // commonIndices hold the start vertex's original corner index in each of them, and
            // commonMats hold their materials.
            GatherCommonFaceInfo(ref work, fromVertex, toVertex,
                ref scratch.commonFaces, ref scratch.commonIndices, ref scratch.commonMats);

            bool handleNormal = false;
            bool handleColor = false;
            bool handleUv = false;
            bool handleMat = false;

            float maxError = 0f;
            float maxShapeError = 0f;

            // Only the first EffectiveMaxDegreeForCostCalc edges around the start vertex are
            // examined; each iteration looks at one face around it.
            int maxDegree = math.min(from.edgeRefCount, work.settings.EffectiveMaxDegreeForCostCalc);

            for (int i = 0; i < maxDegree; ++i)
            {
                int edgeRefIndex = work.vertexEdgeRefs[from.edgeRefStart + i];
                HalfEdge otherEdge = work.edges[edgeRefIndex];
                if (otherEdge.alive == 0) continue;

                bool isCommonFace = false;
                float minFaceDot = float.MaxValue;

                // minFaceDot becomes the distance from this face's normal to the closest deleted
                // face's normal. (1 - dot) / 2 is 0 for equal normals, 0.5 at 90 degrees and 1 for
                // opposite normals.
                for (int j = 0; j < scratch.commonFaces.Length; ++j)
                {
                    int commonFace = scratch.commonFaces[j];

                    float3 nA = work.faces[otherEdge.face].normal;
                    float3 nB = work.faces[commonFace].normal;

                    float faceDiff = (1f - math.dot(nA, nB)) * 0.5f;
                    if (faceDiff < minFaceDot)
                        minFaceDot = faceDiff;

                    if (otherEdge.face == commonFace)
                        isCommonFace = true;
                }

                // With no common faces, minFaceDot stays at MaxValue, and the second test keeps it
                // out of maxError.
                if (minFaceDot > maxError && minFaceDot < float.MaxValue)
                    maxError = minFaceDot;

                // Faces that survive the collapse are checked for distortion and for attribute
                // seams. With no common faces, the match lists are empty, so every enabled seam
                // flag is set on the first surviving face.
                if (!isCommonFace)
                {
                    if (work.settings.protectShape)
                    {
                        // This is the triangle as it would be after the collapse: the start vertex
                        // replaced by toVertex, plus the face's other two corners b and c.
                        int a = toVertex;
                        int b = work.edges[otherEdge.next].vertex;
                        int c = work.edges[work.edges[otherEdge.next].next].vertex;

                        float3 pa = work.vertices[a].position;
                        float3 pb = work.vertices[b].position;
                        float3 pc = work.vertices[c].position;

                        float shapeErr = EstimateTriangleShape(pa, pb, pc);
                        maxShapeError = math.max(maxShapeError, shapeErr);
                    }

                    // Normal seam: this face's corner at the start vertex has a normal that
                    // matches none of the start vertex's corners in the deleted faces. One
                    // mismatch is enough, so the check is skipped once the flag is set.
                    if (work.settings.protectNormal && work.hasNormals && !handleNormal)
                    {
                        bool matched = false;

                        for (int g = 0; g < scratch.commonIndices.Length; ++g)
                        {
                            int test = scratch.commonIndices[g];
                            if (SameFloat3(work.originalNormals[otherEdge.index], work.originalNormals[test]))
                            {
                                matched = true;
                                break;
                            }
                        }

                        if (!matched)
                            handleNormal = true;
                    }

                    // Color seams count only when colors are not used as a detail map; in that
                    // mode colors feed spendModifier instead.
                    if (!work.settings.useDetailMap && work.hasColors && !handleColor)
                    {
                        bool matched = false;
                        for (int g = 0; g < scratch.commonIndices.Length; ++g)
                        {
                            int test = scratch.commonIndices[g];
                            if (SameFloat4(work.originalColors[otherEdge.index], work.originalColors[test]))
                            {
                                matched = true;
                                break;
                            }
                        }
                        if (!matched) handleColor = true;
                    }

                    if (work.hasUv0 && !handleUv)
                    {
                        bool matched = false;
                        for (int g = 0; g < scratch.commonIndices.Length; ++g)
                        {
                            int test = scratch.commonIndices[g];
                            if (SameFloat2(work.originalUv0[otherEdge.index], work.originalUv0[test]))
                            {
                                matched = true;
                                break;
                            }
                        }
                        if (!matched) handleUv = true;
                    }

                    // Material seam: this face's submesh is not among the deleted faces'
                    // submeshes.
                    if (!handleMat)
                    {
                        bool matched = false;
                        for (int g = 0; g < scratch.commonMats.Length; ++g)
                        {
                            if (work.faces[otherEdge.face].mat == scratch.commonMats[g])
                            {
                                matched = true;
                                break;
                            }
                        }
                        if (!matched) handleMat = true;
                    }
                }
            }

            // Each seam flag adds the whole squared bounding diagonal, which on its own reaches
            // the cutoff used by ContractUntilTarget.
            float mkDegreeError = handleNormal ? work.maxSquareLength : 0f;
            float mkDegreeColor = handleColor ? work.maxSquareLength : 0f;
            float mkDegreeUv = handleUv ? work.maxSquareLength : 0f;
            float mkDegreeMat = handleMat ? work.maxSquareLength : 0f;

            float cornerError = 0f;
            float borderCorrection = 0f;
            HalfVertex v0v = work.vertices[fromVertex];
            HalfVertex v1v = work.vertices[toVertex];

            // With protectBoundary, any boundary endpoint is penalized. Otherwise, moving a
            // boundary vertex onto an interior one is penalized, moving it onto another boundary
            // vertex costs the turn angle in borderCorrection, and an interior start vertex has no
            // boundary cost.
            if (work.settings.protectBoundary)
            {
                if (v0v.onBoundary != 0 || v1v.onBoundary != 0)
                    cornerError = work.maxSquareLength;
            }
            else
            {
                if (v0v.onBoundary != 0)
                {
                    if (v1v.onBoundary != 0)
                    {
                        for (int i = 0; i < v0v.edgeRefCount; ++i)
                        {
                            int eIdx = work.vertexEdgeRefs[v0v.edgeRefStart + i];
                            HalfEdge e = work.edges[eIdx];
                            if (e.alive == 0) continue;

                            // e leaves the start vertex, and e.next.next runs from the face's
                            // third vertex back to the start. If that edge is on the boundary, its
                            // direction is compared with the collapse direction.
                            int other = work.edges[work.edges[e.next].next].vertex;

                            if (IsBoundaryEdge(ref work, work.edges[e.next].next))
                            {
                                float3 p0 = work.vertices[other].position;
                                float3 p1 = fromPos;
                                float3 p2 = toPos;

                                float3 d0 = math.normalizesafe(p1 - p0, default);
                                float3 d1 = math.normalizesafe(p2 - p1, default);
                                // This is (1 - cos) / 2 of the turn at the start vertex: 0 when
                                // other, from and to lie on a line in that order, and 0.5 at a
                                // right-angle corner.
                                float cornerDiff = (1f - math.dot(d0, d1)) * 0.5f;
                                borderCorrection = math.max(borderCorrection, cornerDiff);
                            }
                        }
                    }
                    else
                    {
                        cornerError = work.maxSquareLength;
                    }
                }
            }

            float degreeErrorSym = 0f;
            // Penalizes pulling a vertex on the symmetry line onto one off it; the reverse
            // direction gets no penalty.
            if (work.settings.protectSymmetry && v0v.onSymmetry != 0 && v1v.onSymmetry == 0)
                degreeErrorSym = work.maxSquareLength;

            // Squaring keeps maxError within [0, 1] but shrinks small values: 0.1 becomes 0.01
            // while 0.9 becomes 0.81, so only strong normal changes keep much weight.
            if (work.settings.protectDetail)
                maxError *= maxError;

            double spendModifier = 1.0;
            // Scales the base term by the red channel of the start corner's color. For example,
            // detailBoost 2 with red 0.5 gives 2.
            if (work.settings.useDetailMap && work.hasColors)
                spendModifier = 1.0 + (work.settings.detailBoost * work.originalColors[edge.index].x);

            // The floor keeps the base term above zero on flat areas, so flat edges still rank by
            // their length.
            if (maxError < 0.000001f)
                maxError = 0.000001f;

            // The weights 20, 20 and 1 are divided by their sum, 41.
            float cost =
                (float)(edgeLenSq * spendModifier * ((maxError * 20.0 + borderCorrection * 20.0 + maxShapeError * 1.0) / 41.0)
                + cornerError + degreeErrorSym + mkDegreeError + mkDegreeColor + mkDegreeUv + mkDegreeMat);

            return cost;
        }

        /// <summary>
        /// Pops the cheapest edge until the alive face count reaches targetFaceCount or the heap is
        /// empty. It also stops at the first clean edge whose cost is NaN, infinite or at least
        /// maxSquareLength, and once recosts plus successful contractions exceed eight times the
        /// edge count.
        /// </summary>
        private static void ContractUntilTarget(
            ref WorkingMesh work,
            ref NativeMinHeap heap,
            ref Scratch scratch,
            int targetFaceCount,
            CancellationToken ct)
        {
            int contractCount = 0;
            int safetyLimit = work.edges.Length * 8;

            while (work.aliveFaceCount > targetFaceCount && heap.HasTop)
            {
                ct.ThrowIfCancellationRequested();

                // A negative index means the heap gave nothing, and the loop ends.
                int edgeIndex = heap.Pop();
                if (edgeIndex < 0) break;

                HalfEdge edge = work.edges[edgeIndex];
                // Dead edges and edges on dead faces are dropped without being pushed back.
                if (edge.alive == 0) continue;
                if (edge.face < 0 || edge.face >= work.faces.Length || work.faces[edge.face].alive == 0)
                    continue;

                // The stored cost is stale after a nearby contraction. The edge is recosted and
                // goes back into the heap, possibly behind other edges now.
                if (edge.dirty != 0)
                {
                    edge.dirty = 0;
                    edge.cost = CostOfEdge(ref work, edgeIndex, ref scratch);
                    work.edges[edgeIndex] = edge;
                    heap.Push(edgeIndex);
                    contractCount++;

                    if (contractCount > safetyLimit) return;
                    continue;
                }

                // Any active penalty adds maxSquareLength, so with a nonnegative base cost this
                // means the cheapest remaining edge would break a protected feature. Contraction
                // ends here even if the target is not met, and the popped edge is not pushed back.
                if (float.IsNaN(edge.cost) || float.IsInfinity(edge.cost) || edge.cost >= work.maxSquareLength)
                    break;

                // A failed contraction throws the edge away and does not count toward the limit.
                if (ContractEdge(ref work, edgeIndex, ref heap, ref scratch))
                {
                    contractCount++;
                    if (contractCount > safetyLimit) break;
                }
            }
        }

        /// <summary>
        /// Collapses the start vertex into the end vertex, which keeps its position. Faces
        /// containing both vertices are deleted with their edges, the start vertex's other edges
        /// move to the end vertex with new original corner indices, and adjacency is updated. The
        /// surrounding faces then get fresh normals and dirty edges. It returns false without
        /// changing the mesh when the endpoints coincide or the shared-face lists come back empty.
        /// </summary>
        private static bool ContractEdge(ref WorkingMesh work, int edgeIndex, ref NativeMinHeap heap, ref Scratch scratch)
        {
            scratch.ClearAll();

            HalfEdge edge = work.edges[edgeIndex];
            int from = edge.vertex;
            int to = work.edges[edge.next].vertex;

            if (from == to)
                return false;

            // Unlike the cost gather, this scans full vertex runs with no degree cap.
            GatherContractData(ref work, from, to, ref scratch.indexPairs, ref scratch.commonFaces);

            if (scratch.commonFaces.Length == 0)
                return false;

            if (scratch.indexPairs.Length == 0)
                return false;

            // Bit 1 of scratchMark tags faces about to be deleted so the loops below skip them.
            for (int i = 0; i < scratch.commonFaces.Length; ++i)
            {
                int faceIdx = scratch.commonFaces[i];
                HalfFace f = work.faces[faceIdx];
                f.scratchMark = 1;
                work.faces[faceIdx] = f;
            }

            HalfVertex vFrom = work.vertices[from];
            for (int i = 0; i < vFrom.edgeRefCount; ++i)
            {
                int eIdx = work.vertexEdgeRefs[vFrom.edgeRefStart + i];
                HalfEdge e = work.edges[eIdx];
                if (e.alive == 0) continue;

                if ((work.faces[e.face].scratchMark & 1) != 0)
                    continue;

                // Retargets the edge to start at the end vertex. Its corner index must change too,
                // because output triangles use original indices.
                e.vertex = to;

                // The default is the end vertex's corner in the last shared face. The loop instead
                // takes the first shared face whose start corner has the same UV as this edge's
                // corner. Without UVs, the first pair always matches.
                int bestIdx = scratch.indexPairs[scratch.indexPairs.Length - 1].y;
                for (int k = 0; k < scratch.indexPairs.Length; ++k)
                {
                    int2 pair = scratch.indexPairs[k];
                    if (!work.hasUv0 || SameFloat2(work.originalUv0[e.index], work.originalUv0[pair.x]))
                    {
                        bestIdx = pair.y;
                        break;
                    }
                }

                e.index = bestIdx;
                work.edges[eIdx] = e;
                // edgeDiff collects every surviving edge that now starts at the end vertex: the
                // moved edges here and the end vertex's own edges below.
                scratch.edgeDiff.Add(eIdx);
            }

            HalfVertex vTo = work.vertices[to];
            for (int i = 0; i < vTo.edgeRefCount; ++i)
            {
                int eIdx = work.vertexEdgeRefs[vTo.edgeRefStart + i];
                HalfEdge e = work.edges[eIdx];
                if (e.alive == 0) continue;

                if ((work.faces[e.face].scratchMark & 1) != 0)
                    continue;

                scratch.edgeDiff.Add(eIdx);
            }

            // Bit 2 deduplicates, so each surviving face around the merged vertex enters
            // affectedFaces only once.
            for (int i = 0; i < scratch.edgeDiff.Length; ++i)
            {
                int eIdx = scratch.edgeDiff[i];
                if (eIdx < 0 || eIdx >= work.edges.Length) continue;
                HalfEdge e = work.edges[eIdx];
                if (e.alive == 0) continue;

                int f = e.face;
                if (f < 0 || f >= work.faces.Length) continue;

                HalfFace face = work.faces[f];
                if (face.alive == 0) continue;
                if ((face.scratchMark & 2) != 0) continue;

                face.scratchMark |= 2;
                work.faces[f] = face;
                scratch.affectedFaces.Add(f);
            }

            // Deletes the shared faces; the alive check avoids counting a face twice if it is
            // listed twice.
            for (int i = 0; i < scratch.commonFaces.Length; ++i)
            {
                int faceIdx = scratch.commonFaces[i];
                HalfFace f = work.faces[faceIdx];
                if (f.alive == 0) continue;
                f.alive = 0;
                work.faces[faceIdx] = f;
                work.aliveFaceCount--;

                int e = f.edge;
                int e1 = work.edges[e].next;
                int e2 = work.edges[e1].next;

                // KillEdge marks each edge dead and passes its recorded heap slot to heap.Remove;
                // ContractUntilTarget also skips dead edges if one is popped.
                KillEdge(ref work, ref heap, e);
                KillEdge(ref work, ref heap, e1);
                KillEdge(ref work, ref heap, e2);
            }

            // The start vertex is retired, and edgeRefCount is zeroed so any walk of its run sees
            // nothing.
            var dead = work.vertices[from];
            dead.alive = 0;
            dead.edgeRefCount = 0;
            work.vertices[from] = dead;

            // A full rebuild runs when requested, or when appending would make the ref list longer
            // than twice the edge count. Example: 300 edges, 590 refs and 15 new refs give 605 >
            // 600, so the list is rebuilt and compacted.
            bool effectiveRebuildAdj = work.settings.rebuildAdjacencyEveryCollapse ||
                                       work.settings.highAccuracyMode ||
                                       (work.vertexEdgeRefs.Length + scratch.edgeDiff.Length > work.edges.Length * 2);
            if (effectiveRebuildAdj)
            {
                CalculateVertexEdgeRefs(ref work, work.allocator);
            }
            else
            {
                // Incremental path: appends the end vertex's new run at the tail and points
                // edgeRefStart there. Its old run stays in the list unreferenced, so the list
                // grows until the check above forces a rebuild. Other vertices' runs can still
                // list edges killed here, which their walks skip by the alive flag.
                int temp = work.vertexEdgeRefs.Length;
                int count = 0;
                for (int i = 0; i < scratch.edgeDiff.Length; ++i)
                {
                    int e = scratch.edgeDiff[i];
                    if (e < 0 || e >= work.edges.Length) continue;
                    if (work.edges[e].alive == 0) continue;
                    work.vertexEdgeRefs.Add(e);
                    count++;
                }

                var collapsed = work.vertices[to];
                collapsed.edgeRefStart = temp;
                collapsed.edgeRefCount = count;
                work.vertices[to] = collapsed;
            }

            // Normals are refreshed before edges are marked dirty, so the later recost sees the
            // new geometry.
            for (int i = 0; i < scratch.affectedFaces.Length; ++i)
            {
                int faceIndex = scratch.affectedFaces[i];
                RecomputeOwningFaceNormal(ref work, faceIndex);
            }

            // Every edge of each affected face is marked dirty, including edges that start at
            // neighbouring vertices, because their faces changed.
            for (int i = 0; i < scratch.affectedFaces.Length; ++i)
            {
                int faceIndex = scratch.affectedFaces[i];
                var face = work.faces[faceIndex];
                if (face.alive == 0) continue;

                int e = face.edge;
                int e1 = work.edges[e].next;
                int e2 = work.edges[e1].next;

                MarkEdgeDirty(ref work, e);
                MarkEdgeDirty(ref work, e1);
                MarkEdgeDirty(ref work, e2);
            }

            // Clears the marks on affected faces so later contractions start from zero.
            for (int i = 0; i < scratch.affectedFaces.Length; ++i)
            {
                int faceIndex = scratch.affectedFaces[i];
                var f = work.faces[faceIndex];
                f.scratchMark = 0;
                work.faces[faceIndex] = f;
            }

            return true;
        }

        /// <summary>
        /// Converts the current working mesh into output arrays indexed by original vertex. Only
        /// original vertices referenced by an alive face are kept, compacted in their original
        /// order. Triangles are written submesh by submesh, so each submesh's range is contiguous.
        /// Attributes are copied from the input snapshot rather than from the welded vertices.
        /// </summary>
        private static RuntimeSimplifyResult EmitResult(
            ref WorkingMesh work,
            MeshReadSnapshot input,
            RuntimeSimplifySettings settings,
            Allocator allocator)
        {
            // One byte per original vertex, set when a corner of an alive face references that
            // vertex.
            var usedVertex = new NativeArray<byte>(input.vertexCount, allocator, NativeArrayOptions.ClearMemory);
            var remap = default(NativeArray<int>);

            try
            {
                int aliveFaceCount = 0;
                for (int faceIndex = 0; faceIndex < work.faces.Length; ++faceIndex)
                {
                    HalfFace face = work.faces[faceIndex];
                    if (face.alive == 0)
                        continue;

                    int e0 = face.edge;
                    int e1 = work.edges[e0].next;
                    int e2 = work.edges[e1].next;

                    usedVertex[work.edges[e0].index] = 1;
                    usedVertex[work.edges[e1].index] = 1;
                    usedVertex[work.edges[e2].index] = 1;

                    aliveFaceCount++;
                }

                remap = new NativeArray<int>(input.vertexCount, allocator, NativeArrayOptions.UninitializedMemory);

                // Example: used flags {1, 0, 1, 1} give remap {0, -1, 1, 2} and 3 output vertices.
                int uniqueVertexCount = 0;
                for (int i = 0; i < input.vertexCount; ++i)
                {
                    if (usedVertex[i] != 0)
                        remap[i] = uniqueVertexCount++;
                    else
                        remap[i] = -1;
                }

                // Every list and array here uses allocator and goes to the caller inside the
                // result; the finally block releases only usedVertex and remap. subMeshLengths is
                // cleared because it is built up with +=, while every subMeshStarts entry is
                // written below.
                var result = new RuntimeSimplifyResult
                {
                    positions = new NativeList<float3>(uniqueVertexCount, allocator),
                    normals = input.hasNormals ? new NativeList<float3>(uniqueVertexCount, allocator) : default,
                    colors = input.hasColors ? new NativeList<float4>(uniqueVertexCount, allocator) : default,
                    uv0 = input.hasUv0 ? new NativeList<float2>(uniqueVertexCount, allocator) : default,
                    flatTriangles = new NativeList<int>(aliveFaceCount * 3, allocator),
                    subMeshStarts = new NativeArray<int>(input.subMeshCount, allocator, NativeArrayOptions.UninitializedMemory),
                    subMeshLengths = new NativeArray<int>(input.subMeshCount, allocator, NativeArrayOptions.ClearMemory),
                    hasNormals = input.hasNormals,
                    hasColors = input.hasColors,
                    hasUv0 = input.hasUv0,
                    valid = true
                };

                for (int i = 0; i < input.vertexCount; ++i)
                {
                    if (remap[i] < 0)
                        continue;

                    result.positions.Add(input.positions[i]);
                    if (input.hasNormals) result.normals.Add(input.normals[i]);
                    if (input.hasColors) result.colors.Add(input.colors[i]);
                    if (input.hasUv0) result.uv0.Add(input.uv0[i]);
                }

                int cursor = 0;
                // Makes one pass over all faces per submesh, so the work is the submesh count
                // times the face count.
                for (int materialIndex = 0; materialIndex < input.subMeshCount; ++materialIndex)
                {
                    result.subMeshStarts[materialIndex] = cursor;

                    for (int faceIndex = 0; faceIndex < work.faces.Length; ++faceIndex)
                    {
                        var face = work.faces[faceIndex];
                        if (face.alive == 0)
                            continue;
                        if (face.mat != materialIndex)
                            continue;

                        int e0 = face.edge;
                        int e1 = work.edges[e0].next;
                        int e2 = work.edges[e1].next;

                        int nv0 = remap[work.edges[e0].index];
                        int nv1 = remap[work.edges[e1].index];
                        int nv2 = remap[work.edges[e2].index];

                        // Drops triangles in which two corners ended up with the same original
                        // index after corners were reassigned.
                        if (nv0 < 0 || nv1 < 0 || nv2 < 0)
                            continue;
                        if (nv0 == nv1 || nv1 == nv2 || nv2 == nv0)
                            continue;

                        result.flatTriangles.Add(nv0);
                        result.flatTriangles.Add(nv1);
                        result.flatTriangles.Add(nv2);
                        result.subMeshLengths[materialIndex] += 3;
                        cursor += 3;
                    }
                }

                return result;
            }
            finally
            {
                if (remap.IsCreated) remap.Dispose();
                usedVertex.Dispose();
            }
        }

        /// <summary>
        /// Finds faces containing both vertices by matching face ids across their outgoing edges,
        /// with both scans capped at EffectiveMaxDegreeForCostCalc. For each such face it records
        /// the face, vFrom's corner index there and the face's material. Each vFrom edge
        /// contributes at most one entry.
        /// </summary>
        private static void GatherCommonFaceInfo(
            ref WorkingMesh work,
            int vFrom,
            int vTo,
            ref NativeList<int> commonFaces,
            ref NativeList<int> commonIndices,
            ref NativeList<int> commonMats)
        {
            commonFaces.Clear();
            commonIndices.Clear();
            commonMats.Clear();

            HalfVertex from = work.vertices[vFrom];
            HalfVertex to = work.vertices[vTo];

            int max0 = math.min(from.edgeRefCount, work.settings.EffectiveMaxDegreeForCostCalc);
            int max1 = math.min(to.edgeRefCount, work.settings.EffectiveMaxDegreeForCostCalc);

            for (int i = 0; i < max0; ++i)
            {
                int ei = work.vertexEdgeRefs[from.edgeRefStart + i];
                HalfEdge a = work.edges[ei];
                if (a.alive == 0) continue;

                for (int j = 0; j < max1; ++j)
                {
                    int ej = work.vertexEdgeRefs[to.edgeRefStart + j];
                    HalfEdge b = work.edges[ej];
                    if (b.alive == 0) continue;
                    if (a.face != b.face) continue;

                    commonIndices.Add(a.index);
                    commonMats.Add(work.faces[a.face].mat);
                    commonFaces.Add(a.face);
                    break;
                }
            }
        }

        /// <summary>
        /// Performs the same shared-face search without the degree cap, for ContractEdge. For each
        /// shared face it also stores vFrom's corner index paired with vTo's corner index, taken
        /// from whichever of the next two ring positions vTo occupies.
        /// </summary>
        private static void GatherContractData(
            ref WorkingMesh work,
            int vFrom,
            int vTo,
            ref NativeList<int2> indexPairs,
            ref NativeList<int> commonFaces)
        {
            indexPairs.Clear();
            commonFaces.Clear();

            HalfVertex from = work.vertices[vFrom];
            HalfVertex to = work.vertices[vTo];

            int max0 = from.edgeRefCount;
            int max1 = to.edgeRefCount;

            for (int i = 0; i < max0; ++i)
            {
                int ei = work.vertexEdgeRefs[from.edgeRefStart + i];
                HalfEdge a = work.edges[ei];
                if (a.alive == 0) continue;

                for (int j = 0; j < max1; ++j)
                {
                    int ej = work.vertexEdgeRefs[to.edgeRefStart + j];
                    HalfEdge b = work.edges[ej];
                    if (b.alive == 0) continue;
                    if (a.face != b.face) continue;

                    int otherVertex = work.edges[a.next].vertex;
                    int otherVertex2 = work.edges[work.edges[a.next].next].vertex;

                    if (otherVertex == vTo)
                        indexPairs.Add(new int2(a.index, work.edges[a.next].index));
                    else if (otherVertex2 == vTo)
                        indexPairs.Add(new int2(a.index, work.edges[work.edges[a.next].next].index));

                    commonFaces.Add(a.face);
                    break;
                }
            }
        }

        /// <summary>
        /// The bounds and alive checks let ContractEdge pass in any collected face index.
        /// </summary>
        private static void RecomputeOwningFaceNormal(ref WorkingMesh work, int faceIndex)
        {
            if ((uint)faceIndex >= (uint)work.faces.Length)
                return;

            HalfFace face = work.faces[faceIndex];
            if (face.alive == 0)
                return;

            face.normal = ComputeFaceNormal(ref work, faceIndex);
            work.faces[faceIndex] = face;
        }

        /// <summary>
        /// Does nothing for an edge that is already dead; a negative pqIndex skips the heap call.
        /// </summary>
        private static void KillEdge(ref WorkingMesh work, ref NativeMinHeap heap, int edgeIndex)
        {
            HalfEdge e = work.edges[edgeIndex];
            if (e.alive == 0) return;

            e.alive = 0;
            if (e.pqIndex >= 0)
                heap.Remove(e.pqIndex);

            work.edges[edgeIndex] = e;
        }

        private static void MarkVertexBoundary(ref WorkingMesh work, int vertexIndex)
        {
            HalfVertex v = work.vertices[vertexIndex];
            v.onBoundary = 1;
            work.vertices[vertexIndex] = v;
        }

        private static void MarkVertexSymmetry(ref WorkingMesh work, int vertexIndex)
        {
            HalfVertex v = work.vertices[vertexIndex];
            v.onSymmetry = 1;
            work.vertices[vertexIndex] = v;
        }

        /// <summary>
        /// Ignores dead or out-of-range edges. The flag is acted on when ContractUntilTarget next
        /// pops the edge.
        /// </summary>
        private static void MarkEdgeDirty(ref WorkingMesh work, int edgeIndex)
        {
            if (edgeIndex < 0 || edgeIndex >= work.edges.Length) return;

            HalfEdge edge = work.edges[edgeIndex];
            if (edge.alive == 0) return;

            edge.dirty = 1;
            work.edges[edgeIndex] = edge;
        }

        // --- Math helpers ------------------------------------------------------

        private static float EstimateTriangleShape(float3 a, float3 b, float3 c)
        {
            // Measures how uneven the triangle's angles are, using dot products of its unit edge
            // directions taken around the ring. An equilateral triangle gives -0.5 for all three
            // dots and returns 0. Example: a = (0,0,0), b = (1,0,0), c = (0,1,0) give dots 0,
            // -0.707 and -0.707, returning about 0.354. Zero-length edges normalize to zero
            // vectors and contribute 0.
            float3 t = math.normalizesafe(b - a, default);
            float3 nb = math.normalizesafe(c - b, default);
            float3 na = math.normalizesafe(a - c, default);

            float abc = math.dot(na, t);
            float bac = math.dot(t, nb);
            float cba = math.dot(nb, na);

            float maxVal = math.max(abc, math.max(bac, cba));
            float minVal = math.min(abc, math.min(bac, cba));

            return (maxVal - minVal) * 0.5f;
        }

        /// <summary>
        /// The tolerance is 1e-7 per component, close to exact equality for values of ordinary
        /// size.
        /// </summary>
        private static bool SameFloat2(float2 a, float2 b)
            => math.abs(a.x - b.x) <= 0.0000001f && math.abs(a.y - b.y) <= 0.0000001f;

        private static bool SameFloat3(float3 a, float3 b)
            => math.abs(a.x - b.x) <= 0.0000001f && math.abs(a.y - b.y) <= 0.0000001f && math.abs(a.z - b.z) <= 0.0000001f;

        private static bool SameFloat4(float4 a, float4 b)
            => math.abs(a.x - b.x) <= 0.0000001f && math.abs(a.y - b.y) <= 0.0000001f &&
               math.abs(a.z - b.z) <= 0.0000001f && math.abs(a.w - b.w) <= 0.0000001f;

        // --- Key structs -------------------------------------------------------

        private readonly struct Long3Key : IEquatable<Long3Key>
        {
            /// <summary>
            /// Grid-cell key for welding: each coordinate is scaled, rounded to a long and compared
            /// exactly.
            /// </summary>
            private readonly long _x, _y, _z;
            private Long3Key(long x, long y, long z) { _x = x; _y = y; _z = z; }

            public static Long3Key FromFloat3(float3 v, float scale) =>
                new Long3Key(
                    (long)math.round(v.x * scale),
                    (long)math.round(v.y * scale),
                    (long)math.round(v.z * scale));

            public bool Equals(Long3Key other) => _x == other._x && _y == other._y && _z == other._z;
            public override bool Equals(object obj) => obj is Long3Key o && Equals(o);
            /// <summary>
            /// Mixes the three hashes with multiply-by-397 and XOR, so the order of the coordinates
            /// affects the hash.
            /// </summary>
            public override int GetHashCode() =>
                unchecked((_x.GetHashCode() * 397 ^ _y.GetHashCode()) * 397 ^ _z.GetHashCode());
        }

        private readonly struct ExactFloat3Key : IEquatable<ExactFloat3Key>
        {
            /// <summary>
            /// Raw float bit patterns from math.asint, so equality is bitwise: 0.0 and -0.0 differ,
            /// and a NaN matches only the same NaN bits.
            /// </summary>
            private readonly int _x, _y, _z;

            public ExactFloat3Key(float3 v)
            {
                _x = math.asint(v.x);
                _y = math.asint(v.y);
                _z = math.asint(v.z);
            }

            public bool Equals(ExactFloat3Key other) => _x == other._x && _y == other._y && _z == other._z;
            public override bool Equals(object obj) => obj is ExactFloat3Key o && Equals(o);
            public override int GetHashCode() =>
                unchecked((_x * 397 ^ _y) * 397 ^ _z);
        }
    }
}

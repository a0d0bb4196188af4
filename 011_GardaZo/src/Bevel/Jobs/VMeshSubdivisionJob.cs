using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;

namespace GardaZo.Bevel.Jobs
{
    /// <summary>
    /// Burst-compiled single-threaded job for Step 5: VMesh Catmull-Clark subdivision.
    ///
    /// This job runs on a single thread because edge points and updated
    /// vertices read face and edge points written earlier in the same pass.
    ///
    /// Process:
    ///   1. Compute face points (average of the quad's vertices)
    ///   2. Compute edge points (4-point average for edges shared by two quads, midpoint for boundary edges)
    ///   3. Compute updated vertex positions (Catmull-Clark adjacent smoothing)
    ///
    /// All neighbor data is pre-computed on the CPU and passed as read-only
    /// NativeArrays. The job only performs the arithmetic.
    /// </summary>
    [BurstCompile]
    public struct VMeshSubdivisionJob : IJob
    {
        /// <summary>Current vertex positions (after BoundVert offset).</summary>
        [ReadOnly] public NativeArray<float3> Positions;

        /// <summary>Flattened quad vertex index data: Quad q uses indices [4*q .. 4*q+3].</summary>
        [ReadOnly] public NativeArray<int> QuadVertices;

        /// <summary>Number of quads.</summary>
        [ReadOnly] public int QuadCount;

        /// <summary>True if a custom profile is used.</summary>
        [ReadOnly] public bool IsCustomProfile;

        // --- Graph connectivity CSR data from CPU ---

        /// <summary>First endpoint vertex index per edge.</summary>
        [ReadOnly] public NativeArray<int> EdgeV0;

        /// <summary>Second endpoint vertex index per edge.</summary>
        [ReadOnly] public NativeArray<int> EdgeV1;

        /// <summary>Edge adjacency to quads: EdgeQuad0[e] is the first quad index.</summary>
        [ReadOnly] public NativeArray<int> EdgeQuad0;

        /// <summary>Second adjacent quad to edges, -1 if boundary edge.</summary>
        [ReadOnly] public NativeArray<int> EdgeQuad1;

        /// <summary>Total number of edges.</summary>
        [ReadOnly] public int EdgeCount;

        /// <summary>Vertex-to-quad adjacency CSR offsets (VertQuadOffsets[v]..VertQuadOffsets[v+1]).</summary>
        [ReadOnly] public NativeArray<int> VertQuadOffsets;

        /// <summary>Vertex-to-quad adjacency CSR data.</summary>
        [ReadOnly] public NativeArray<int> VertQuadData;

        /// <summary>Vertex-to-edge adjacency CSR offsets.</summary>
        [ReadOnly] public NativeArray<int> VertEdgeOffsets;

        /// <summary>Vertex-to-edge adjacency CSR data.</summary>
        [ReadOnly] public NativeArray<int> VertEdgeData;

        /// <summary>Vertex type per vertex: 0=interior, 1=boundary, 2=center.</summary>
        [ReadOnly] public NativeArray<int> VertexType;

        // --- Output buffers ---

        /// <summary>Output updated vertex positions after VMesh subdivision (size: V + Q + E).</summary>
        public NativeArray<float3> OutputPositions;

        /// <summary>Single-threaded computation of the full VMesh subdivision pass.</summary>
        public void Execute()
        {
            // OutputPositions must hold at least V+Q+EdgeCount entries; face points start at V and
            // edge points start at V+Q.
            int V = Positions.Length;
            int Q = QuadCount;

            // Compute face points
            for (int q = 0; q < Q; q++)
            {
                float3 sum = float3.zero;
                int count = 0;
                for (int j = 0; j < 4; j++)
                {
                    int vi = QuadVertices[q * 4 + j];
                    if (vi >= 0 && vi < V)
                    {
                        sum += Positions[vi];
                        count++;
                    }
                }
                // A quad with no valid vertices gets the origin as its face point rather than a
                // division by zero.
                OutputPositions[V + q] = count > 0 ? sum / count : float3.zero;
            }

            // Compute edge points
            for (int e = 0; e < EdgeCount; e++)
            {
                int v0 = EdgeV0[e];
                int v1 = EdgeV1[e];
                int q0 = EdgeQuad0[e];
                int q1 = EdgeQuad1[e];

                if (q0 >= 0 && q1 >= 0)
                {
                    // Interior edge points average both endpoints and the two face points, so face
                    // points must already be written, which is why the stages run in this order.
                    OutputPositions[V + Q + e] = (
                        Positions[v0] + Positions[v1] +
                        OutputPositions[V + q0] + OutputPositions[V + q1]
                    ) * 0.25f;
                }
                else
                {
                    OutputPositions[V + Q + e] = (Positions[v0] + Positions[v1]) * 0.5f;
                }
            }

            // Compute updated vertex positions
            for (int vi = 0; vi < V; vi++)
            {
                int vtype = VertexType[vi];
                if (vtype == 1)
                {
                    ComputeBoundaryVertex(vi, V, Q);
                }
                else if (vtype == 2)
                {
                    ComputeCenterVertex(vi, V, Q);
                }
                else
                {
                    ComputeInteriorVertex(vi, V, Q);
                }
            }
        }

        /// <summary>Updates a profile boundary vertex by averaging with its boundary-only neighbors.</summary>
        private void ComputeBoundaryVertex(int vi, int V, int Q)
        {
            float3 p1 = float3.zero;
            float3 p2 = float3.zero;
            int boundaryCount = 0;

            int edgeStart = VertEdgeOffsets[vi];
            int edgeEnd = VertEdgeOffsets[vi + 1];

            for (int ei = edgeStart; ei < edgeEnd; ei++)
            {
                int edgeIdx = VertEdgeData[ei];
                // Boundary edge: only 1 adjacent quad
                if (EdgeQuad1[edgeIdx] < 0)
                {
                    int otherV = (EdgeV0[edgeIdx] == vi) ? EdgeV1[edgeIdx] : EdgeV0[edgeIdx];
                    // Only the first two boundary neighbors are kept; any extra ones increase the
                    // count and cause the vertex to be left unchanged.
                    if (boundaryCount == 0)
                        p1 = Positions[otherV];
                    else
                        p2 = Positions[otherV];
                    boundaryCount++;
                }
            }

            if (boundaryCount == 2)
            {
                // This moves the vertex by a sixth of its discrete Laplacian along the boundary
                // curve; vertices without exactly two boundary neighbors, such as corners, stay
                // where they are.
                OutputPositions[vi] = Positions[vi] - (1.0f / 6.0f) * (p1 + p2 - 2.0f * Positions[vi]);
            }
            else
            {
                OutputPositions[vi] = Positions[vi];
            }
        }

        /// <summary>Updates the center vertex by averaging with edge points.</summary>
        private void ComputeCenterVertex(int vi, int V, int Q)
        {
            int quadStart = VertQuadOffsets[vi];
            int quadEnd = VertQuadOffsets[vi + 1];
            // n counts the quads around the center and sets the Sabin blending weight; F averages
            // the center's edge points, not its face points.
            int n = quadEnd - quadStart;

            float3 F = float3.zero;
            int edgeStart = VertEdgeOffsets[vi];
            int edgeEnd = VertEdgeOffsets[vi + 1];
            int edgeCount = edgeEnd - edgeStart;

            for (int ei = edgeStart; ei < edgeEnd; ei++)
            {
                int edgeIdx = VertEdgeData[ei];
                F += OutputPositions[V + Q + edgeIdx];
            }

            if (edgeCount > 0)
                F /= edgeCount;

            float gamma = SabinGamma(n);
            OutputPositions[vi] = gamma * Positions[vi] + (1.0f - gamma) * F;
        }

        /// <summary>Updates an interior vertex via Catmull-Clark adjacent averaging.</summary>
        private void ComputeInteriorVertex(int vi, int V, int Q)
        {
            int quadStart = VertQuadOffsets[vi];
            int quadEnd = VertQuadOffsets[vi + 1];
            int quadCount = quadEnd - quadStart;

            // Vertices touching fewer than three quads are left in place, which avoids the
            // degenerate Catmull-Clark cases at valence 1 and 2.
            if (quadCount < 3)
            {
                OutputPositions[vi] = Positions[vi];
                return;
            }

            // Face centroid
            float3 F = float3.zero;
            for (int i = quadStart; i < quadEnd; i++)
            {
                int qi = VertQuadData[i];
                F += OutputPositions[V + qi];
            }
            F /= quadCount;

            // Edge point average
            float3 R = float3.zero;
            int edgeStart = VertEdgeOffsets[vi];
            int edgeEnd = VertEdgeOffsets[vi + 1];
            int edgeCount = edgeEnd - edgeStart;

            for (int ei = edgeStart; ei < edgeEnd; ei++)
            {
                int edgeIdx = VertEdgeData[ei];
                R += OutputPositions[V + Q + edgeIdx];
            }

            if (edgeCount > 0)
                R /= edgeCount;

            // This is the Catmull-Clark rule (F + 2R + (n-3)P)/n with n = 4 fixed, so every
            // interior vertex is treated as valence 4 whatever its actual quad count.
            OutputPositions[vi] = R - 0.25f * F + 0.25f * Positions[vi];
        }

        /// <summary>Computes the Sabin gamma weight via Newton-Raphson for arbitrary n.</summary>
        private static float SabinGamma(int n)
        {
            switch (n)
            {
                // Values for n = 3 to 6 are precomputed so they match the Newton solve below; n =
                // 4 gives 0.25.
                case 3: return 0.06524758824621f;
                case 4: return 0.25f;
                case 5: return 0.40198344338834f;
                case 6: return 0.52342324897385f;
                default:
                    float cosTerm = math.cos(math.PI / n);
                    float coeffA = 4.0f * cosTerm * cosTerm - 3.0f;
                    float coeffB = -2.0f * cosTerm;

                    // Newton's method on the cubic x^3 + A x + B starts at x = 1 and stops after
                    // 30 steps, when it settles, or when the derivative vanishes.
                    float x = 1.0f;
                    for (int i = 0; i < 30; i++)
                    {
                        float fx = x * x * x + coeffA * x + coeffB;
                        float dfx = 3.0f * x * x + coeffA;
                        if (math.abs(dfx) < 1e-12f) break;
                        float newX = x - fx / dfx;
                        if (math.abs(newX - x) < 1e-10f) break;
                        x = newX;
                    }

                    float denom = x * x * (cosTerm * x + 1.0f);
                    // A near-zero denominator falls back to the valence-4 weight of 0.25; the
                    // result is clamped to [0,1] so the blend stays convex.
                    if (math.abs(denom) < 1e-12f)
                        return 0.25f;
                    return math.clamp((cosTerm * x + 2.0f * cosTerm * cosTerm - 1.0f) / denom, 0.0f, 1.0f);
            }
        }
    }
}

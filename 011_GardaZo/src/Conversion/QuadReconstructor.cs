using System.Collections.Generic;
using UnityEngine;
using GardaZo.DataStructures;

namespace GardaZo.Conversion
{
    /// <summary>
    /// Reconstructs quad and n-gon faces from a triangle-only mesh by identifying
    /// pairs of coplanar adjacent triangles and merging them.
    /// </summary>
    public static class QuadReconstructor
    {
        /// <summary>
        /// Result of quad reconstruction: which edges were removed (merged triangles).
        /// </summary>
        public struct ReconstructionResult
        {
            public int MergedPairCount;
            public int RemainingTriangleCount;
            public HashSet<long> RemovedEdgeKeys; // canonical edge keys of internal merged edges
        }

        /// <summary>
        /// Identifies coplanar adjacent triangle pairs and merges them into quad faces.
        /// Modifies the mesh in-place (removes diagonal edges, fuses faces).
        /// </summary>
        public static ReconstructionResult ReconstructQuads(
            HalfEdgeMesh mesh,
            float normalDotThreshold = 0.9999f,
            float shapeAngleThreshold = 0.698132f)
        {
            // RemainingTriangleCount starts at zero and is counted only after all merging ends.
            var result = new ReconstructionResult
            {
                RemovedEdgeKeys = new HashSet<long>(),
            };

            // Pass 1: merge triangles into quads
            MergeCoplanarPairs(mesh, ref result, normalDotThreshold, shapeAngleThreshold, trianglesOnly: true);

            // Pass 2: retry — now quads exist; merge remaining triangles with adjacent quads and n-gons
            for (int retry = 0; retry < 8; retry++)
            {
                int beforeCount = result.MergedPairCount;
                MergeCoplanarPairs(mesh, ref result, normalDotThreshold, shapeAngleThreshold, trianglesOnly: false);
                if (result.MergedPairCount == beforeCount) break; // no more merges
            }

            // Count remaining triangles (those that couldn't be paired)
            foreach (var fh in mesh.AllFaces())
            {
                if (mesh.GetFaceVertexCount(fh) == 3)
                    result.RemainingTriangleCount++;
            }

            return result;
        }

        /// <summary>
        /// Core merge loop. trianglesOnly=true for Pass 1; false for Pass 2 which also handles quads and n-gons.
        /// </summary>
        static void MergeCoplanarPairs(HalfEdgeMesh mesh, ref ReconstructionResult result,
            float normalDotThreshold, float shapeAngleThreshold, bool trianglesOnly)
        {
            // Build candidate list — re-evaluate each iteration since faces change
            var candidates = new List<(HalfEdgeHandle edgeH, float score)>();
            foreach (var edgeH in mesh.AllEdges())
            {
                var heData = mesh.GetHalfEdge(edgeH);
                if (heData.IsDeleted) continue;
                if (!heData.Twin.IsValid) continue;

                var faceA = heData.Face;
                var faceB = mesh.GetHalfEdge(heData.Twin).Face;
                if (!faceA.IsValid || !faceB.IsValid) continue;

                if (trianglesOnly)
                {
                    // Pass 1: only consider pairs of adjacent triangles
                    if (mesh.GetFaceVertexCount(faceA) != 3 || mesh.GetFaceVertexCount(faceB) != 3) continue;
                }
                else
                {
                    // Pass 2: skip if both faces are already quads (avoid combining real quad+quad)
                    if (mesh.GetFaceVertexCount(faceA) >= 4 && mesh.GetFaceVertexCount(faceB) >= 4) continue;
                }

                Vector3 nA = mesh.GetFace(faceA).Normal;
                Vector3 nB = mesh.GetFace(faceB).Normal;
                float dot = Vector3.Dot(nA, nB);
                // With the default 0.9999 the faces may differ by at most about 0.81°.
                if (dot < normalDotThreshold) continue;
                if (IsFanSpoke(mesh, edgeH, nA, normalDotThreshold)) continue;

                if (trianglesOnly)
                {
                    // Pass 1 needs exactly four corners in order [A1, V0, A2, V1], so it uses the
                    // quad-specific checks.
                    if (!WouldFormConvexQuad(mesh, edgeH, nA)) continue;
                    // For triangle pairs, also check the aspect-ratio / shape threshold
                    if (!PassesShapeThreshold(mesh, edgeH, shapeAngleThreshold)) continue;
                }
                else
                {
                    // For a triangle next to a quad or n-gon, only check convexity (no strict angle requirement —
                    // the threshold already makes them coplanar)
                    if (!WouldFormConvexPolygon(mesh, edgeH, nA)) continue;
                }

                candidates.Add((edgeH, dot));
            }

            // Candidates are sorted by descending normal dot, so the flattest pairs claim their
            // faces first when two candidates share a face.
            candidates.Sort((a, b) => b.score.CompareTo(a.score));

            var usedFaceIndices = new HashSet<int>();
            foreach (var (edgeH, _) in candidates)
            {
                var heData = mesh.GetHalfEdge(edgeH);
                // Earlier merges in this loop delete half-edges, so a candidate found during the
                // scan may no longer exist.
                if (heData.IsDeleted) continue;
                var twinH = heData.Twin;
                var twinData = mesh.GetHalfEdge(twinH);
                if (twinData.IsDeleted) continue;

                var faceA = heData.Face;
                var faceB = twinData.Face;
                // A face already merged this pass may have been replaced by MergeFaces, so any
                // later candidate touching it is skipped until the next pass rebuilds the list
                // from the new topology.
                if (usedFaceIndices.Contains(faceA.Index) || usedFaceIndices.Contains(faceB.Index)) continue;

                var vA = heData.Origin;
                var vB = mesh.GetDestination(edgeH);
                long edgeKey = MakeEdgeKey(vA.Index, vB.Index);
                // The key is recorded from vertex indices before MergeFaces runs, since the
                // half-edge is removed by the merge.
                result.RemovedEdgeKeys.Add(edgeKey);

                usedFaceIndices.Add(faceA.Index);
                usedFaceIndices.Add(faceB.Index);

                var merged = mesh.MergeFaces(faceA, faceB, edgeH);
                result.MergedPairCount++;

                var outVerts = mesh.GetFaceVertices(merged);
                // The merged polygon needs a fresh normal; keeping faceA's would ignore faceB's
                // slight tilt.
                Vector3 newNormal = ComputeNewellNormal(mesh, outVerts);
                var fd = mesh.GetFace(merged);
                fd.Normal = newNormal;
                mesh.SetFace(merged, fd);
            }
        }

        /// <summary>Returns true if the shared edge is the spoke of a fan: at least one endpoint
        /// vertex has 3+ outgoing faces and ALL outgoing faces are parallel to the reference normal.</summary>
        static bool IsFanSpoke(HalfEdgeMesh mesh, HalfEdgeHandle sharedEdge, Vector3 refNormal, float normalDotThreshold)
        {
            var heData = mesh.GetHalfEdge(sharedEdge);
            var vOrigin = heData.Origin;
            var vDest = mesh.GetDestination(sharedEdge);
            return IsFanCenter(mesh, vOrigin, refNormal, normalDotThreshold) ||
                   IsFanCenter(mesh, vDest, refNormal, normalDotThreshold);
        }

        static bool IsFanCenter(HalfEdgeMesh mesh, VertexHandle vertex, Vector3 refNormal, float normalDotThreshold)
        {
            int faceCount = 0, parallelCount = 0;
            foreach (var heH in mesh.GetVertexOutgoing(vertex))
            {
                var faceH = mesh.GetHalfEdge(heH).Face;
                if (!faceH.IsValid) continue;
                faceCount++;
                if (Vector3.Dot(mesh.GetFace(faceH).Normal, refNormal) >= normalDotThreshold)
                    parallelCount++;
            }
            // A vertex only counts as a fan centre with three or more incident faces, all parallel
            // to the reference normal; two faces never qualify.
            return faceCount > 2 && parallelCount == faceCount;
        }

        /// <summary>
        /// Checks whether merging two triangles across the shared edge would produce a
        /// convex 4-sided polygon (i.e. not a dart or bowtie shape).
        /// </summary>
        static bool WouldFormConvexQuad(HalfEdgeMesh mesh, HalfEdgeHandle sharedEdge, Vector3 faceNormal)
        {
            var merged = GetMergedQuadVertices(mesh, sharedEdge);
            if (merged == null || merged.Count != 4) return false;

            // Check all 4 vertices form a convex polygon using cross products of turning angles
            for (int i = 0; i < 4; i++)
            {
                var a = mesh.GetVertex(merged[i]).Position;
                var b = mesh.GetVertex(merged[(i + 1) % 4]).Position;
                var c = mesh.GetVertex(merged[(i + 2) % 4]).Position;
                // For a CCW convex polygon, cross(b-a, c-b) should have the same sign as faceNormal
                float sign = Vector3.Dot(Vector3.Cross(b - a, c - b), faceNormal);
                // A zero result (collinear corner) is allowed; only a negative turn rejects the
                // quad.
                if (sign < 0f) return false;
            }
            return true;
        }

        /// <summary>Checks convexity for an arbitrary merged polygon of any size.</summary>
        static bool WouldFormConvexPolygon(HalfEdgeMesh mesh, HalfEdgeHandle sharedEdge, Vector3 faceNormal)
        {
            var verts = GetMergedPolygonVertices(mesh, sharedEdge);
            // Fewer than four vertices means the walk produced no real merge, so the candidate is
            // rejected.
            if (verts == null || verts.Count < 4) return false;
            int n = verts.Count;
            for (int i = 0; i < n; i++)
            {
                var a = mesh.GetVertex(verts[i]).Position;
                var b = mesh.GetVertex(verts[(i + 1) % n]).Position;
                var c = mesh.GetVertex(verts[(i + 2) % n]).Position;
                float sign = Vector3.Dot(Vector3.Cross(b - a, c - b), faceNormal);
                if (sign < 0f) return false;
            }
            return true;
        }

        /// <summary>
        /// Checks whether the resulting merged quad is "ideal" — i.e. each of the 4 corners
        /// is close to 90°, which means the quad has a good aspect ratio.
        /// Degenerate darts (90° + 90° + ~180° + ~0°) will fail this test.
        /// </summary>
        static bool PassesShapeThreshold(HalfEdgeMesh mesh, HalfEdgeHandle sharedEdge, float shapeAngleThreshold)
        {
            var merged = GetMergedQuadVertices(mesh, sharedEdge);
            if (merged == null || merged.Count != 4) return false;

            for (int i = 0; i < 4; i++)
            {
                var prev = mesh.GetVertex(merged[(i + 3) % 4]).Position;
                var cur  = mesh.GetVertex(merged[i]).Position;
                var next = mesh.GetVertex(merged[(i + 1) % 4]).Position;
                var dPrev = (prev - cur).normalized;
                var dNext = (next - cur).normalized;
                // The clamp keeps rounding error from pushing the dot just past ±1, where Acos
                // returns NaN and the comparison below would be false.
                float angle = Mathf.Acos(Mathf.Clamp(Vector3.Dot(dPrev, dNext), -1f, 1f));
                // The default threshold 0.698132 rad is about 40°, so every corner must lie
                // between about 50° and 130°.
                if (Mathf.Abs(angle - Mathf.PI / 2f) > shapeAngleThreshold) return false;
            }
            return true;
        }

        /// <summary>Returns the vertices of the two faces combined across the shared edge, in winding order.</summary>
        static List<VertexHandle> GetMergedPolygonVertices(HalfEdgeMesh mesh, HalfEdgeHandle sharedEdge)
        {
            var verts = new List<VertexHandle>();
            var heData = mesh.GetHalfEdge(sharedEdge);
            if (!heData.Twin.IsValid) return null;
            var twinData = mesh.GetHalfEdge(heData.Twin);

            // Collect face A vertices: walk from heData.Next to heData.Prev (skipping the shared edge)
            var cur = heData.Next;
            // The cap of 100 steps bounds the walk if a Next loop never returns to the shared
            // edge; a longer face would be truncated.
            int safety = 100;
            // The walk starts after the shared edge and stops on it, so each face adds every
            // vertex except the shared edge's destination, and the two walks together list each
            // polygon vertex once.
            while (cur.Index != sharedEdge.Index && safety-- > 0)
            {
                verts.Add(mesh.GetHalfEdge(cur).Origin);
                cur = mesh.GetHalfEdge(cur).Next;
            }
            // Collect face B vertices: walk from twinData.Next to twinData.Prev (skipping the twin edge)
            cur = twinData.Next;
            safety = 100;
            while (cur.Index != heData.Twin.Index && safety-- > 0)
            {
                verts.Add(mesh.GetHalfEdge(cur).Origin);
                cur = mesh.GetHalfEdge(cur).Next;
            }
            return verts;
        }

        /// <summary>
        /// Returns the 4 vertex handles of the quad formed by two triangles sharing sharedEdge.
        /// Result: [A1, V0, A2, V1] where sharedEdge goes V0→V1, A1 and A2 are the non-shared vertices.
        /// </summary>
        static List<VertexHandle> GetMergedQuadVertices(HalfEdgeMesh mesh, HalfEdgeHandle sharedEdge)
        {
            var heData = mesh.GetHalfEdge(sharedEdge);
            var twinData = mesh.GetHalfEdge(heData.Twin);

            var vertsA = mesh.GetFaceVertices(heData.Face);
            var vertsB = mesh.GetFaceVertices(twinData.Face);

            var v0 = heData.Origin;
            var v1 = mesh.GetDestination(sharedEdge);

            VertexHandle? a1 = null, a2 = null;
            // Each face is assumed to be a triangle, so the first vertex off the shared edge is
            // its only one.
            foreach (var v in vertsA) if (v != v0 && v != v1) { a1 = v; break; }
            foreach (var v in vertsB) if (v != v0 && v != v1) { a2 = v; break; }

            if (!a1.HasValue || !a2.HasValue) return null;
            // The order goes A1, V0, A2, V1 around the merged quad, matching the winding the
            // convexity and angle checks walk.
            return new List<VertexHandle> { a1.Value, v0, a2.Value, v1 };
        }

        /// <summary>Recomputes Newell-method normal from an ordered vertex list.</summary>
        public static Vector3 ComputeNewellNormal(HalfEdgeMesh mesh, List<VertexHandle> verts)
        {
            Vector3 n = Vector3.zero;
            int m = verts.Count;
            for (int i = 0; i < m; i++)
            {
                var a = mesh.GetVertex(verts[i]).Position;
                var b = mesh.GetVertex(verts[(i + 1) % m]).Position;
                // Each term is twice the signed area projected onto one axis plane, which stays
                // stable for non-planar n-gons; only the direction is kept.
                n.x += (a.y - b.y) * (a.z + b.z);
                n.y += (a.z - b.z) * (a.x + b.x);
                n.z += (a.x - b.x) * (a.y + b.y);
            }
            // A zero Newell sum (degenerate or collinear polygon) falls back to Vector3.up rather
            // than normalizing a zero vector.
            return n.sqrMagnitude > 0f ? n.normalized : Vector3.up;
        }

        /// <summary>Returns a canonical int64 edge key for a pair of vertex indices.</summary>
        public static long MakeEdgeKey(int a, int b)
        {
            int lo = a < b ? a : b;
            int hi = a < b ? b : a;
            // The low index fills the high 32 bits and the high index is cast to uint so a
            // negative value cannot sign-extend over them; (3,7) and (7,3) both give 3<<32|7 =
            // 12884901895.
            return ((long)lo << 32) | (uint)hi;
        }
    }
}

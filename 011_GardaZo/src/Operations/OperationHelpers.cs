/*
 * Shared helpers for building and removing faces in a HalfEdgeMesh. TriangulatePolygon ear-clips a
 * planar polygon given as positions and uses PointInTriangle for the ear test.
 * CreateTriangulatedFace runs that on vertex handles and adds one mesh triangle per index triple,
 * while CreatePolygonFace adds a single n-gon with a supplied normal. DeleteFaceAndEdges unlinks a
 * face from its neighbours, and the Collect methods gather the faces and vertices touching a set
 * of edges.
 */
using System.Collections.Generic;
using GardaZo.DataStructures;
using GardaZo.Conversion;
using UnityEngine;

namespace GardaZo.Operations
{
    /// <summary>
    /// Shared helper methods used by multiple mesh operations for triangulation,
    /// geometric tests, and mesh cleanup.
    /// </summary>
    public static class OperationHelpers
    {
        /// <summary>
        /// Ear clipping returns a flat list of indices into positions, three per triangle, wound
        /// around faceNormal. A square (0,0),(1,0),(1,1),(0,1) yields 3,0,1 and then 3,1,2. Fewer
        /// than three positions give an empty list.
        /// </summary>
        public static List<int> TriangulatePolygon(List<Vector3> positions, Vector3 faceNormal)
        {
            var result = new List<int>();
            if (positions.Count < 3) return result;
            if (positions.Count == 3)
            {
                result.Add(0); result.Add(1); result.Add(2);
                return result;
            }

            var remaining = new List<int>();
            for (int i = 0; i < positions.Count; i++) remaining.Add(i);
            // An n-gon needs n-2 clips, so n*n passes bounds the loop even if the fallback branch
            // runs on every pass.
            int maxIterations = positions.Count * positions.Count;

            while (remaining.Count > 2 && maxIterations-- > 0)
            {
                bool earFound = false;
                for (int i = 0; i < remaining.Count; i++)
                {
                    int prevIdx = (i - 1 + remaining.Count) % remaining.Count;
                    int nextIdx = (i + 1) % remaining.Count;
                    var prev = positions[remaining[prevIdx]];
                    var cur = positions[remaining[i]];
                    var next = positions[remaining[nextIdx]];

                    var cross = Vector3.Cross(cur - prev, next - cur);
                    // Only corners that turn counterclockwise about faceNormal can be ears, so
                    // reflex and collinear corners (dot zero or less) are skipped.
                    if (Vector3.Dot(cross, faceNormal) <= 0) continue;

                    bool isEar = true;
                    for (int j = 0; j < remaining.Count; j++)
                    {
                        if (j == prevIdx || j == i || j == nextIdx) continue;
                        // Another remaining vertex inside or on the candidate triangle
                        // disqualifies it, because PointInTriangle counts the border as inside.
                        if (PointInTriangle(positions[remaining[j]], prev, cur, next, faceNormal))
                        {
                            isEar = false;
                            break;
                        }
                    }

                    if (!isEar) continue;

                    result.Add(remaining[prevIdx]);
                    result.Add(remaining[i]);
                    result.Add(remaining[nextIdx]);
                    // Removing the tip shifts the neighbour indices, so the scan restarts on the
                    // next while pass.
                    remaining.RemoveAt(i);
                    earFound = true;
                    break;
                }

                // If no corner qualifies, as with degenerate or self-crossing input, the first
                // three remaining vertices are emitted whatever their shape and the middle one is
                // dropped, so the loop still progresses.
                if (!earFound)
                {
                    if (remaining.Count < 3) break;
                    result.Add(remaining[0]);
                    result.Add(remaining[1]);
                    result.Add(remaining[2]);
                    remaining.RemoveAt(1);
                }
            }

            return result;
        }

        /// <summary>
        /// p is inside when the three edge cross products, projected on normal, never disagree in
        /// sign. A zero from a point on an edge or vertex therefore counts as inside, and either
        /// winding of a, b, c works.
        /// </summary>
        public static bool PointInTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c, Vector3 normal)
        {
            var e0 = b - a;
            var e1 = c - b;
            var e2 = a - c;

            var d0 = p - a;
            var d1 = p - b;
            var d2 = p - c;

            float cross0 = Vector3.Dot(Vector3.Cross(e0, d0), normal);
            float cross1 = Vector3.Dot(Vector3.Cross(e1, d1), normal);
            float cross2 = Vector3.Dot(Vector3.Cross(e2, d2), normal);

            bool strictNeg = cross0 < 0 || cross1 < 0 || cross2 < 0;
            bool strictPos = cross0 > 0 || cross1 > 0 || cross2 > 0;
            return !(strictNeg && strictPos);
        }

        public static Vector3 ComputeFaceNormal(HalfEdgeMesh mesh, FaceHandle face)
        {
            var verts = mesh.GetFaceVertices(face);
            // A face with fewer than three vertices has no plane, so it falls back to world up.
            if (verts.Count < 3) return Vector3.up;
            return QuadReconstructor.ComputeNewellNormal(mesh, verts);
        }

        public static FaceHandle CreatePolygonFace(HalfEdgeMesh mesh, List<VertexHandle> polygon, Vector3 faceNormal)
        {
            var face = mesh.AddPolygonFace(polygon);
            var data = mesh.GetFace(face);
            data.Normal = faceNormal;
            mesh.SetFace(face, data);
            return face;
        }

        public static List<FaceHandle> CreateTriangulatedFace(
            HalfEdgeMesh mesh, List<VertexHandle> polygon, Vector3 faceNormal)
        {
            var positions = new List<Vector3>();
            foreach (var vh in polygon)
                positions.Add(mesh.GetVertex(vh).Position);

            // faceNormal only steers the ear test here; it is not assigned to the new triangles.
            var tris = TriangulatePolygon(positions, faceNormal);
            var faces = new List<FaceHandle>();
            for (int i = 0; i < tris.Count; i += 3)
            {
                var face = mesh.AddTriangle(polygon[tris[i]], polygon[tris[i + 1]], polygon[tris[i + 2]]);
                faces.Add(face);
            }
            return faces;
        }

        public static void DeleteFaceAndEdges(HalfEdgeMesh mesh, FaceHandle face)
        {
            // The loop is copied first so that removing half-edges does not disturb its traversal.
            var toRemove = new List<HalfEdgeHandle>();
            foreach (var he in mesh.GetFaceHalfEdges(face))
                toRemove.Add(he);

            foreach (var he in toRemove)
            {
                var heData = mesh.GetHalfEdge(he);
                if (heData.Twin.IsValid)
                {
                    var twin = heData.Twin;
                    var twinData = mesh.GetHalfEdge(twin);
                    // Clearing the twin's back-link and registering it as unpaired leaves the
                    // neighbour with an open border edge instead of a link to a removed half-edge.
                    twinData.Twin = HalfEdgeHandle.Invalid;
                    mesh.SetHalfEdge(twin, twinData);
                    mesh.RegisterUnpairedEdge(twin);
                }
                mesh.RemoveHalfEdge(he);
            }
            mesh.RemoveFace(face);
        }

        public static HashSet<FaceHandle> CollectAdjacentFaces(HalfEdgeMesh mesh, HashSet<HalfEdgeHandle> edges)
        {
            var faces = new HashSet<FaceHandle>();
            foreach (var he in edges)
            {
                // A border edge has an invalid side, and that side is skipped; the set keeps a
                // face reached through several edges only once.
                var (left, right) = mesh.GetEdgeFaces(he);
                if (left.IsValid) faces.Add(left);
                if (right.IsValid) faces.Add(right);
            }
            return faces;
        }

        public static HashSet<VertexHandle> CollectAffectedVertices(HalfEdgeMesh mesh, HashSet<HalfEdgeHandle> edges)
        {
            var verts = new HashSet<VertexHandle>();
            foreach (var he in edges)
            {
                var (v1, v2) = mesh.GetEdgeVertices(he);
                verts.Add(v1);
                verts.Add(v2);
            }
            return verts;
        }
    }
}

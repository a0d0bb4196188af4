/*
 * Welds the mesh vertices by position and builds a half-edge structure from the kept triangles. It
 * then runs every collapse to the end, records each one as a trace, and reverts them all, so the
 * structure is back at full detail. SetQuality moves a cursor through those traces, applying or
 * undoing them one at a time, and then writes the alive faces back to the mesh. The call order
 * matters: Simplify skips meshes that PrepareSimplify has not given origin_triangles, and
 * SetQuality skips meshes that Simplify has not recorded. The record is kept per Mantis_Mesh in a
 * weak table until FinishSimplify removes it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using MantisLOD;
using UnityEngine;

namespace MantisLODEditor
{
    /// <summary>
    /// Progressive-mesh simplification of Mantis_Mesh entries (the managed MantisLOD simplifier).
    /// PrepareSimplify keeps each mesh's triangles, Simplify records the whole sequence of vertex
    /// collapses (cheapest first, by edge length times curvature), SetQuality writes the triangles
    /// left at a quality of 0..100 % of the faces into the mesh and into out_triangles/out_count,
    /// and FinishSimplify drops the record, putting the original triangles back if asked.
    /// Vertex positions are never moved: a collapse merges one vertex into a neighbour.
    /// Of the protect flags only protect_boundary changes the order (boundary vertices go last).
    /// </summary>
    public static class MantisLODEditorUtility
    {
        /// <summary>
        /// This is added to the cost when moving a vertex would turn a neighbouring face over, so
        /// such collapses sort behind any collapse whose length times curvature stays below it.
        /// </summary>
        private const float FlipPenalty = 1000000f;

        /// <summary>
        /// Holds one mesh's record. The first applied traces are in effect and the rest are not,
        /// and aliveFaces is the number of faces still alive at that point.
        /// </summary>
        private class Progress
        {
            public List<My_Half_vertex> vertices = new List<My_Half_vertex>();
            public List<My_Half_face> faces = new List<My_Half_face>();
            public List<My_Half_trace> traces = new List<My_Half_trace>();
            public int applied;
            public int aliveFaces;
            public int subMeshCount;
        }

        /// <summary>
        /// Keys are compared by reference, and an entry lasts only while its Mantis_Mesh is still
        /// reachable.
        /// </summary>
        private static readonly ConditionalWeakTable<Mantis_Mesh, Progress> progresses = new ConditionalWeakTable<Mantis_Mesh, Progress>();

        public static void PrepareSimplify(Mantis_Mesh[] mantis_meshes, bool keep_origin_triangles)
        {
            foreach (Mantis_Mesh mantis_mesh in mantis_meshes)
            {
                if (mantis_mesh == null || mantis_mesh.mesh == null) continue;
                Mesh mesh = mantis_mesh.mesh;
                // Unless asked to keep the originals again, an earlier capture is left in place,
                // so triangles that were already simplified are not taken as the originals.
                if (keep_origin_triangles || mantis_mesh.origin_triangles == null)
                {
                    mantis_mesh.origin_triangles = new int[mesh.subMeshCount][];
                    for (int submesh = 0; submesh < mesh.subMeshCount; submesh++)
                    {
                        mantis_mesh.origin_triangles[submesh] = mesh.GetTriangles(submesh);
                    }
                }
                // The output stays empty until SetQuality writes it.
                mantis_mesh.out_triangles = null;
                mantis_mesh.out_count = 0;
            }
        }

        public static void Simplify(Mantis_Mesh[] mantis_meshes, bool protect_boundary, bool protect_detail, bool protect_symmetry, bool protect_normal, bool protect_shape, bool use_detail_map, int detail_boost)
        {
            foreach (Mantis_Mesh mantis_mesh in mantis_meshes)
            {
                if (mantis_mesh == null || mantis_mesh.mesh == null || mantis_mesh.origin_triangles == null) continue;
                // The mesh itself is not written here. After Rewind the record stands at full
                // detail with applied at 0, and AddOrUpdate replaces any earlier record.
                Progress progress = Build(mantis_mesh);
                Collapse(progress, protect_boundary);
                Rewind(progress);
                progresses.AddOrUpdate(mantis_mesh, progress);
            }
        }

        /// <summary>
        /// quality is in percent of the original faces; values outside 0..100 are clamped.
        /// </summary>
        public static void SetQuality(Mantis_Mesh[] mantis_meshes, float quality)
        {
            foreach (Mantis_Mesh mantis_mesh in mantis_meshes)
            {
                if (mantis_mesh == null || mantis_mesh.mesh == null) continue;
                if (!progresses.TryGetValue(mantis_mesh, out Progress progress)) continue;

                // The target counts only the faces Build kept. For example, 1000 faces at quality
                // 37.5 give a target of 375, and quality 0 gives 0.
                int target = Mathf.CeilToInt(progress.faces.Count * Mathf.Clamp(quality, 0f, 100f) / 100f);
                while (progress.applied > 0 && progress.aliveFaces < target) Undo(progress);
                // Collapses are taken in recorded order, so the result can stay above the target.
                // At 380 alive faces with a target of 375, a trace that erases 2 faces leaves 378;
                // if the next trace would erase 4, the loop stops at 378.
                while (progress.applied < progress.traces.Count && progress.aliveFaces > target)
                {
                    // A collapse that would leave fewer faces than asked is not applied.
                    if (progress.aliveFaces - progress.traces[progress.applied].erased_faces.Count < target) break;
                    Apply(progress);
                }
                WriteTriangles(mantis_mesh, progress);
            }
        }

        public static void FinishSimplify(Mantis_Mesh[] mantis_meshes, bool restore_origin_triangles, bool keep_progress)
        {
            foreach (Mantis_Mesh mantis_mesh in mantis_meshes)
            {
                if (mantis_mesh == null) continue;
                if (restore_origin_triangles && mantis_mesh.mesh != null && mantis_mesh.origin_triangles != null)
                {
                    // This resets the submesh count to the captured one before each list is put
                    // back.
                    mantis_mesh.mesh.subMeshCount = mantis_mesh.origin_triangles.Length;
                    for (int submesh = 0; submesh < mantis_mesh.origin_triangles.Length; submesh++)
                    {
                        mantis_mesh.mesh.SetTriangles(mantis_mesh.origin_triangles[submesh], submesh);
                    }
                }
                // With keep_progress set, the record survives and SetQuality can be called again.
                if (!keep_progress) progresses.Remove(mantis_mesh);
            }
        }

        /// <summary>
        /// Releases the runtime LOD tables of a progressive mesh; a null mesh is ignored.
        /// </summary>
        public static void FinishRuntimeLOD(ProgressiveMesh progressive_mesh)
        {
            if (progressive_mesh == null) return;
            // Only the tables are emptied; the progressive mesh itself is kept.
            progressive_mesh.lod_meshes_dic?.Clear();
        }

        private static Progress Build(Mantis_Mesh mantis_mesh)
        {
            var progress = new Progress { subMeshCount = mantis_mesh.origin_triangles.Length };
            Vector3[] positions = mantis_mesh.mesh.vertices;
            // Positions the comparer treats as equal share one vertex, so vertices split at seams
            // collapse together. Each corner keeps its own original index in its edge.
            var welded = new Dictionary<Vector3, My_Half_vertex>(new Vector3Comparer());
            // Maps each original vertex index to its welded vertex.
            var byIndex = new My_Half_vertex[positions.Length];
            for (int i = 0; i < positions.Length; i++)
            {
                if (!welded.TryGetValue(positions[i], out My_Half_vertex vertex))
                {
                    vertex = new My_Half_vertex { position = positions[i] };
                    welded.Add(positions[i], vertex);
                    progress.vertices.Add(vertex);
                }
                byIndex[i] = vertex;
            }

            for (int submesh = 0; submesh < mantis_mesh.origin_triangles.Length; submesh++)
            {
                int[] triangles = mantis_mesh.origin_triangles[submesh];
                // The t + 2 bound skips a trailing triple that is incomplete.
                for (int t = 0; t + 2 < triangles.Length; t += 3)
                {
                    My_Half_vertex a = byIndex[triangles[t]], b = byIndex[triangles[t + 1]], c = byIndex[triangles[t + 2]];
                    // Triangles that welding reduces to fewer than three distinct vertices are not
                    // in faces, so WriteTriangles leaves them out even at 100 %.
                    if (a == b || b == c || c == a) continue;
                    var face = new My_Half_face { mat = submesh };
                    var e0 = new My_Half_edge { v = a, face = face, index = triangles[t] };
                    var e1 = new My_Half_edge { v = b, face = face, index = triangles[t + 1] };
                    var e2 = new My_Half_edge { v = c, face = face, index = triangles[t + 2] };
                    e0.next = e1;
                    e1.next = e2;
                    e2.next = e0;
                    face.edge = e0;
                    // The normal follows the winding order a, b, c.
                    face.n = Normal(face);
                    a.edges.Add(e0);
                    b.edges.Add(e1);
                    c.edges.Add(e2);
                    progress.faces.Add(face);
                }
            }
            progress.aliveFaces = progress.faces.Count;

            // An edge u->w with no twin w->u lies on the boundary.
            foreach (My_Half_vertex vertex in progress.vertices)
            {
                foreach (My_Half_edge edge in vertex.edges)
                {
                    My_Half_vertex to = edge.next.v;
                    // If none of the edges leaving `to` leads back to this vertex, the edge has no
                    // twin, and both of its ends are marked as boundary.
                    if (!to.edges.Exists(other => other.next.v == vertex))
                    {
                        vertex.on_boundary = true;
                        to.on_boundary = true;
                    }
                }
            }
            return progress;
        }

        private static Vector3 Normal(My_Half_face face)
        {
            Vector3 a = face.edge.v.position, b = face.edge.next.v.position, c = face.edge.next.next.v.position;
            // A face of zero area gives a zero normal.
            return Vector3.Cross(b - a, c - a).normalized;
        }

        private static IEnumerable<My_Half_face> Faces(My_Half_vertex vertex)
        {
            foreach (My_Half_edge edge in vertex.edges)
            {
                // vertex.edges keeps the edges of dead faces, so this filter is what hides them.
                if (edge.face.alive) yield return edge.face;
            }
        }

        private static bool HasVertex(My_Half_face face, My_Half_vertex vertex)
        {
            return face.edge.v == vertex || face.edge.next.v == vertex || face.edge.next.next.v == vertex;
        }

        private static float Cost(My_Half_vertex u, My_Half_vertex v, bool protect_boundary)
        {
            float edgeLength = Vector3.Distance(u.position, v.position);
            // sides holds the faces that contain both u and v, which are the faces the collapse
            // erases.
            var sides = new List<My_Half_face>();
            foreach (My_Half_face face in Faces(u))
            {
                if (HasVertex(face, v)) sides.Add(face);
            }

            float curvature = 0f;
            float penalty = 0f;
            foreach (My_Half_face face in Faces(u))
            {
                float minCurvature = 1f;
                foreach (My_Half_face side in sides)
                {
                    // (1 - dot) / 2 is 0 for parallel normals, 0.5 at 90 degrees and 1 for
                    // opposite ones. On a flat patch the result is 0, so the collapse costs
                    // nothing however long the edge is. If sides is empty, the value stays at 1.
                    minCurvature = Mathf.Min(minCurvature, (1f - Vector3.Dot(face.n, side.n)) / 2f);
                }
                curvature = Mathf.Max(curvature, minCurvature);

                if (!HasVertex(face, v))
                {
                    // Moving u onto v must not turn this face over.
                    My_Half_edge corner = face.edge;
                    while (corner.v != u) corner = corner.next;
                    Vector3 b = corner.next.v.position, c = corner.next.next.v.position;
                    // This is the face's normal direction once u is replaced by v. A dot product
                    // of zero or less means the face would turn over or become degenerate.
                    Vector3 moved = Vector3.Cross(b - v.position, c - v.position);
                    if (Vector3.Dot(moved, face.n) <= 0f) penalty = FlipPenalty;
                }
            }
            // The extra 1 makes a boundary collapse cost at least its edge length.
            if (u.on_boundary && protect_boundary) curvature += 1f;
            return edgeLength * curvature + penalty;
        }

        private static void Collapse(Progress progress, bool protect_boundary)
        {
            var costs = new Dictionary<My_Half_vertex, (float cost, My_Half_vertex target)>();
            // Stores u's cheapest target among the vertices it shares an alive face with. The
            // target is null when u has no alive face.
            void Evaluate(My_Half_vertex u)
            {
                float best = float.MaxValue;
                My_Half_vertex target = null;
                foreach (My_Half_face face in Faces(u))
                {
                    My_Half_edge corner = face.edge;
                    for (int k = 0; k < 3; k++, corner = corner.next)
                    {
                        if (corner.v == u) continue;
                        float cost = Cost(u, corner.v, protect_boundary);
                        if (cost < best)
                        {
                            best = cost;
                            target = corner.v;
                        }
                    }
                }
                costs[u] = (best, target);
            }

            foreach (My_Half_vertex vertex in progress.vertices) Evaluate(vertex);

            int alive = progress.aliveFaces;
            // The loop ends when no faces remain or when no live vertex has a target. Each step
            // scans all vertices for the cheapest one.
            while (alive > 0)
            {
                My_Half_vertex u = null;
                float best = float.MaxValue;
                foreach (My_Half_vertex vertex in progress.vertices)
                {
                    if (!vertex.alive) continue;
                    var entry = costs[vertex];
                    if (entry.target != null && entry.cost < best)
                    {
                        best = entry.cost;
                        u = vertex;
                    }
                }
                if (u == null) break;

                My_Half_vertex v = costs[u].target;
                // The neighbours are gathered before Apply, which kills u. Any vertex whose target
                // was u shares a face with u, so it is re-evaluated below.
                var neighbours = new HashSet<My_Half_vertex>();
                foreach (My_Half_face face in Faces(u))
                {
                    neighbours.Add(face.edge.v);
                    neighbours.Add(face.edge.next.v);
                    neighbours.Add(face.edge.next.next.v);
                }
                neighbours.Remove(u);

                // The trace is recorded against the current state, so the traces must later be
                // replayed in this same order.
                My_Half_trace trace = Record(u, v);
                progress.traces.Add(trace);
                Apply(trace);
                alive -= trace.erased_faces.Count;
                foreach (My_Half_vertex neighbour in neighbours) Evaluate(neighbour);
            }
        }

        // Works out which faces a collapse of u onto v erases and which corners move to v.
        private static My_Half_trace Record(My_Half_vertex u, My_Half_vertex v)
        {
            var trace = new My_Half_trace { v_from = u, v_to = v };
            foreach (My_Half_face face in Faces(u))
            {
                if (HasVertex(face, v)) trace.erased_faces.Add(face);
            }

            foreach (My_Half_edge edge in u.edges)
            {
                // Corners on dead faces, and corners on faces this collapse erases, keep their
                // index.
                if (!edge.face.alive || trace.erased_faces.Contains(edge.face)) continue;
                int indexTo = -1;
                // Take v's original index from an erased face that shares this corner's index at
                // u (same seam side); otherwise from any erased face; otherwise v's first corner.
                foreach (My_Half_face erased in trace.erased_faces)
                {
                    My_Half_edge corner = erased.edge;
                    while (corner.v != u) corner = corner.next;
                    // This is the corner at v in the erased face.
                    My_Half_edge atV = corner.next.v == v ? corner.next : corner.next.next;
                    if (corner.index == edge.index || indexTo < 0) indexTo = atV.index;
                    if (corner.index == edge.index) break;
                }
                // If no face is erased, v's first corner is used, which may lie on a face that is
                // now dead.
                if (indexTo < 0) indexTo = v.edges[0].index;
                trace.updated_edge_indices.Add(new My_Half_edge_index { edge = edge, index_from = edge.index, index_to = indexTo });
            }
            return trace;
        }

        /// <summary>
        /// The moved edges stay in v_from.edges, and Revert relies on this when it points them
        /// back.
        /// </summary>
        private static void Apply(My_Half_trace trace)
        {
            foreach (My_Half_face face in trace.erased_faces) face.alive = false;
            foreach (My_Half_edge_index moved in trace.updated_edge_indices)
            {
                moved.edge.index = moved.index_to;
                moved.edge.v = trace.v_to;
                trace.v_to.edges.Add(moved.edge);
                moved.edge.face.n = Normal(moved.edge.face);
            }
            trace.v_from.alive = false;
        }

        private static void Revert(My_Half_trace trace)
        {
            trace.v_from.alive = true;
            // Changes are reverted in reverse order so that undoing mirrors Apply.
            for (int i = trace.updated_edge_indices.Count - 1; i >= 0; i--)
            {
                My_Half_edge_index moved = trace.updated_edge_indices[i];
                moved.edge.index = moved.index_from;
                moved.edge.v = trace.v_from;
                trace.v_to.edges.Remove(moved.edge);
                moved.edge.face.n = Normal(moved.edge.face);
            }
            foreach (My_Half_face face in trace.erased_faces) face.alive = true;
        }

        private static void Apply(Progress progress)
        {
            // The trace is taken at applied before the count increases, and Undo decreases the
            // count first, so the two calls are exact inverses.
            My_Half_trace trace = progress.traces[progress.applied++];
            Apply(trace);
            progress.aliveFaces -= trace.erased_faces.Count;
        }

        private static void Undo(Progress progress)
        {
            My_Half_trace trace = progress.traces[--progress.applied];
            Revert(trace);
            progress.aliveFaces += trace.erased_faces.Count;
        }

        private static void Rewind(Progress progress)
        {
            // Traces are reverted last-first because each later one was recorded on top of the
            // earlier ones.
            for (int i = progress.traces.Count - 1; i >= 0; i--) Revert(progress.traces[i]);
            progress.applied = 0;
            progress.aliveFaces = progress.faces.Count;
        }

        /// <summary>
        /// Alive faces are grouped by mat, and each face writes its corners' original indices in
        /// winding order. out_triangles joins the submeshes in order: two submeshes with 3 and 1
        /// alive faces give 12 indices and an out_count of 4.
        /// </summary>
        private static void WriteTriangles(Mantis_Mesh mantis_mesh, Progress progress)
        {
            var bySubmesh = new List<int>[progress.subMeshCount];
            for (int submesh = 0; submesh < bySubmesh.Length; submesh++) bySubmesh[submesh] = new List<int>();
            foreach (My_Half_face face in progress.faces)
            {
                if (!face.alive) continue;
                bySubmesh[face.mat].Add(face.edge.index);
                bySubmesh[face.mat].Add(face.edge.next.index);
                bySubmesh[face.mat].Add(face.edge.next.next.index);
            }

            var all = new List<int>();
            Mesh mesh = mantis_mesh.mesh;
            mesh.subMeshCount = bySubmesh.Length;
            for (int submesh = 0; submesh < bySubmesh.Length; submesh++)
            {
                mesh.SetTriangles(bySubmesh[submesh], submesh);
                all.AddRange(bySubmesh[submesh]);
            }
            mantis_mesh.out_triangles = all.ToArray();
            mantis_mesh.out_count = all.Count / 3;
        }
    }
}

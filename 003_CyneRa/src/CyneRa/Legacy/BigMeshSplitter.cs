/*
 * Rewrites a DataModelMesh with 65535 or more vertices into vertex groups that are each close to
 * or under the 16-bit index limit. Process first builds a graph in which each Vertex knows every
 * Triangle that uses it. It then calls WalkTri on each unwalked triangle to flood-fill its
 * connected component into the accumulating fields. Each whole component goes into the current
 * working group, and a new group starts when the vertex total would reach 65534. Finally the
 * vertices are reordered so each group is contiguous. triangleSets gets indices local to each
 * group, triangleSetOffsets gets each group's start, and triangles gets global indices.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CyneRa.Legacy
{
    internal class BigMeshSplitter
    {
        private class Vertex
        {
            /// <summary>
            /// Position in the rewritten vertex array; it stays 0 until Process lays out the
            /// groups.
            /// </summary>
            public int index;
            public Vector3 vertex;
            public Vector2 uv;
            /// <summary>
            /// Every triangle that uses this vertex, filled by the Triangle constructor; this is
            /// how the walk steps from a vertex to its neighbouring faces.
            /// </summary>
            public HashSet<Triangle> triangles;

            public Vertex(Vector3 vertex, Vector2 uv)
            {
                this.index = 0;
                this.vertex = vertex;
                this.uv = uv;
                this.triangles = new HashSet<Triangle>();
            }
        }

        private class Triangle
        {
            public Vertex v0;
            public Vertex v1;
            public Vertex v2;
            /// <summary>
            /// Set once WalkTri reaches the triangle, so Process skips triangles already taken in
            /// by an earlier component's walk.
            /// </summary>
            public bool walked;

            public Triangle(Vertex v0, Vertex v1, Vertex v2)
            {
                this.v0 = v0;
                this.v1 = v1;
                this.v2 = v2;
                // Registering with each corner builds the vertex-to-triangle adjacency as
                // triangles are created.
                v0.triangles.Add(this);
                v1.triangles.Add(this);
                v2.triangles.Add(this);
            }
        }

        /*
         * Walk along adjacent faces from the seed
         * Accumulate them into sets small enough to call Unity functions on
         * Once we have a small enough set, split off into a separate group and keep walking along that group
         */
        private List<Triangle> workingTris = new List<Triangle>();
        private List<Vertex> workingVerts = new List<Vertex>();

        private List<Triangle> accumulatingTris = new List<Triangle>();
        private List<Vertex> accumulatingVerts = new List<Vertex>();

        /// <summary>
        /// These sets mirror the accumulating lists for fast membership tests, while the lists keep
        /// the order of discovery.
        /// </summary>
        private HashSet<Triangle> accumulatingTrisSet = new HashSet<Triangle>();
        private HashSet<Vertex> accumulatingVertsSet = new HashSet<Vertex>();
        
        public void Process(DataModelMesh dataModelMesh)
        {
            if (dataModelMesh == null)
            {
                Debug.LogError($"BigMeshSplitter got null dataModelMesh");
                return;
            }
            if (dataModelMesh.vertices == null)
            {
                Debug.LogError($"BigMeshSplitter got a dataModelMesh with a null vert list (how did this happen!?)");
                return;
            }
            
            // Meshes below the threshold are left untouched, and their triangleSets and
            // triangleSetOffsets are not assigned.
            if (dataModelMesh.vertices.Length < 65535)
            {
                return;
            }

            List<Vertex> mverts = new List<Vertex>();
            List<Triangle> mtris = new List<Triangle>();
            
            for (int i = 0; i < dataModelMesh.vertices.Length; i++)
            {
                // Expects uv to have at least as many entries as vertices; each Vertex pairs a
                // position with its UV.
                mverts.Add(new Vertex(dataModelMesh.vertices[i], dataModelMesh.uv[i]));
            }

            for (int i = 0; i < dataModelMesh.triangles.Length; i += 3)
            {
                // Expects the index array to hold whole triples of valid vertex indices.
                mtris.Add(new Triangle(mverts[dataModelMesh.triangles[i + 0]], mverts[dataModelMesh.triangles[i + 1]], mverts[dataModelMesh.triangles[i + 2]]));
            }

            var newTriSets = new List<List<Triangle>>();
            var newVertSets = new List<List<Vertex>>();
            var offsets = new List<int>();
            
            // These fields live on the instance, so leftovers from a previous Process call are
            // cleared first.
            workingTris.Clear();
            workingVerts.Clear();
            accumulatingTris.Clear();
            accumulatingVerts.Clear();
            accumulatingTrisSet.Clear();
            accumulatingVertsSet.Clear();
            
            for (int i = 0; i < mtris.Count; i++)
            {
                if (mtris[i].walked)
                {
                    continue;
                }

                WalkTri(mtris[i]);
                
                // Checks before adding the new component. For example, a working group of 62000
                // plus a 4000-vertex walk gives 66000, so the 62000 group is closed and the 4000
                // vertices begin the next group.
                if (workingVerts.Count + accumulatingVerts.Count >= 65534)
                {
                    // start a new accumulating set
                    newTriSets.Add(workingTris);
                    newVertSets.Add(workingVerts);
                    workingTris = new List<Triangle>();
                    workingVerts = new List<Vertex>();
                }

                // collect all the elements of the walk into the working set
                workingVerts.AddRange(accumulatingVerts);
                workingTris.AddRange(accumulatingTris);
                // The accumulators are replaced so the next walk starts empty. The sets must be
                // reset too, because WalkTri skips anything already in them.
                accumulatingVerts = new List<Vertex>();
                accumulatingTris = new List<Triangle>();
                accumulatingVertsSet = new HashSet<Vertex>();
                accumulatingTrisSet = new HashSet<Triangle>();
            }
            
            if (workingTris.Count > 0)
            {
                // we must terminate a working set at the end
                newTriSets.Add(workingTris);
                newVertSets.Add(workingVerts);
            }

            var vertices = new List<Vector3>();
            var uv = new List<Vector2>();
            
            for (int i = 0; i < newVertSets.Count; i++)
            {
                // Records where each group starts in the flattened array; groups of 60000 and
                // 10000 vertices give offsets 0 and 60000.
                offsets.Add(vertices.Count);
                for (int j = 0; j < newVertSets[i].Count; j++)
                {
                    // Each vertex belongs to exactly one component and so one group, so it gets
                    // one global index. Vertices no triangle uses are never walked and are dropped
                    // here.
                    newVertSets[i][j].index = vertices.Count;
                    vertices.Add(newVertSets[i][j].vertex);
                    uv.Add(newVertSets[i][j].uv);
                }
            }

            dataModelMesh.triangleSets = new List<int[]>();
            dataModelMesh.triangleSetOffsets = new List<int>();
            for (int i = 0; i < newTriSets.Count; i++)
            {
                List<int> triangles = new List<int>();
                foreach (var tri in newTriSets[i])
                {
                    // Subtracting the group's offset gives a local index; for example, global
                    // 60005 in a group starting at 60000 becomes 5.
                    triangles.Add(tri.v0.index - offsets[i]);
                    triangles.Add(tri.v1.index - offsets[i]);
                    triangles.Add(tri.v2.index - offsets[i]);
                }
                dataModelMesh.triangleSets.Add(triangles.ToArray());
                dataModelMesh.triangleSetOffsets.Add(offsets[i]);
            }
            // The arrays are replaced in group order, which makes the old triangle indices stale;
            // triangles is rebuilt below.
            dataModelMesh.vertices = vertices.ToArray();
            dataModelMesh.uv = uv.ToArray();

            // Same triangle order as triangleSets, but with global indices into the new vertex
            // array.
            var newTris = new List<int>();
            
            for (int i = 0; i < newTriSets.Count; i++)
            {
                foreach (var tri in newTriSets[i])
                {
                    newTris.Add(tri.v0.index);
                    newTris.Add(tri.v1.index);
                    newTris.Add(tri.v2.index);
                }
            }

            dataModelMesh.triangles = newTris.ToArray();
        }

        /// <summary>
        /// Flood-fills the connected component containing first into accumulatingTris and
        /// accumulatingVerts. Each pass takes at most one pending triangle and one pending vertex.
        /// A triangle queues its corners, and a vertex queues the triangles that use it. The loop
        /// ends when both frontiers are empty, meaning every face reachable through shared vertices
        /// has been collected.
        /// </summary>
        private void WalkTri(Triangle first)
        {
            HashSet<Triangle> trisToVisit = new HashSet<Triangle>();
            HashSet<Vertex> vertsToVisit = new HashSet<Vertex>();
            
            trisToVisit.Add(first);
            while (trisToVisit.Count > 0 || vertsToVisit.Count > 0)
            {
                if (trisToVisit.Count > 0)
                {
                    Triangle tri = trisToVisit.First();
                    trisToVisit.Remove(tri);
                    // Marked walked even if already accumulated, so the outer loop in Process
                    // never restarts a walk from it.
                    tri.walked = true;
                    // A triangle can be queued from several of its corners; the set check adds it
                    // only once.
                    if (!accumulatingTrisSet.Contains(tri))
                    {
                        accumulatingTris.Add(tri);
                        accumulatingTrisSet.Add(tri);
                        if (!accumulatingVertsSet.Contains(tri.v0))
                        {
                            vertsToVisit.Add(tri.v0);
                        }
                        if (!accumulatingVertsSet.Contains(tri.v1))
                        {
                            vertsToVisit.Add(tri.v1);
                        }
                        if (!accumulatingVertsSet.Contains(tri.v2))
                        {
                            vertsToVisit.Add(tri.v2);
                        }
                    }
                }

                if (vertsToVisit.Count > 0)
                {
                    Vertex v = vertsToVisit.First();
                    vertsToVisit.Remove(v);
                    // A vertex can be queued by several triangles before it is processed, so this
                    // check keeps it out of the list twice.
                    if (!accumulatingVertsSet.Contains(v))
                    {
                        accumulatingVerts.Add(v);
                        accumulatingVertsSet.Add(v);
                        foreach (var tri in v.triangles)
                        {
                            if (!accumulatingTrisSet.Contains(tri))
                            {
                                trisToVisit.Add(tri);
                            }
                        }
                    }
                }
            }
        }
    }
}

/*
 * Turns a screen position into a pick on a Unity mesh by raycasting against the Collider on the
 * MeshFilter's own GameObject and reading the hit triangle from the readable sharedMesh. PickEdge
 * and PickEdgesInRange project that triangle's three corners to screen space and measure the pixel
 * distance from the cursor to each edge with PointToSegmentDistance. PickEdge keeps the single
 * nearest edge and can skip edges a CoplanarEdgeFilter flags, while PickEdgesInRange returns every
 * edge in range in ascending distance. PickFace stops after the raycast and reports the triangle's
 * vertex indices. Only edges of the hit triangle are considered, so an edge of a neighbouring
 * triangle is found only when the ray hits that triangle.
 */
using System;
using System.Collections.Generic;
using GardaZo.DataStructures;
using UnityEngine;

namespace GardaZo.Picking
{
    /// <summary>
    /// Ray-cast based edge picking against a mesh's triangle collider.
    /// Maps a screen position to the nearest mesh edge using Unity's physics system.
    /// </summary>
    public static class EdgePicker
    {
        /// <summary>
        /// Pick the nearest edge to a screen position within maxScreenDistance pixels.
        /// </summary>
        public static EdgePickResult? PickEdge(MeshFilter meshFilter, Camera camera, Vector2 screenPoint, float maxScreenDistance = 10f)
            => PickEdge(meshFilter, camera, screenPoint, maxScreenDistance, null);

        /// <summary>
        /// Pick the nearest edge, optionally filtering out coplanar (internal triangulation) edges.
        /// </summary>
        public static EdgePickResult? PickEdge(MeshFilter meshFilter, Camera camera, Vector2 screenPoint,
            float maxScreenDistance, CoplanarEdgeFilter coplanarFilter)
        {
            // Each failed precondition, such as a missing camera, an unreadable mesh, no collider
            // or a missed ray, returns null rather than throwing.
            if (meshFilter == null || camera == null) return null;

            var mesh = meshFilter.sharedMesh;
            // The triangles and vertices read below need a CPU-readable mesh.
            if (mesh == null || !mesh.isReadable) return null;

            var collider = meshFilter.GetComponent<Collider>();
            if (collider == null) return null;

            // Raycast through the collider to find which triangle was hit
            var ray = camera.ScreenPointToRay(new Vector3(screenPoint.x, screenPoint.y, 0));
            // Raycasting this one collider ignores other scene objects, and the far clip plane
            // caps the distance.
            if (!collider.Raycast(ray, out RaycastHit hit, camera.farClipPlane))
                return null;

            // triangleIndex is the index into the mesh's triangle array (index/3).
            int ti = hit.triangleIndex;
            // Unity reports -1 when the collider hit is not a MeshCollider, which leaves no
            // triangle to read.
            if (ti < 0) return null;

            // Triangle vertex indices: triangles[ti*3], triangles[ti*3+1], triangles[ti*3+2]
            var triangles = mesh.triangles;
            var positions = mesh.vertices;
            var tf = meshFilter.transform;

            // These are indices into the Unity mesh's vertex array, so the returned EdgePair names
            // those indices and not half-edge handles.
            int i0 = triangles[ti * 3];
            int i1 = triangles[ti * 3 + 1];
            int i2 = triangles[ti * 3 + 2];

            var w0 = tf.TransformPoint(positions[i0]);
            var w1 = tf.TransformPoint(positions[i1]);
            var w2 = tf.TransformPoint(positions[i2]);
            // Casting to Vector2 drops the depth component, so distances are measured in pixels on
            // the screen plane.
            var s0 = (Vector2)camera.WorldToScreenPoint(w0);
            var s1 = (Vector2)camera.WorldToScreenPoint(w1);
            var s2 = (Vector2)camera.WorldToScreenPoint(w2);

            // Check all 3 edges of the hit triangle
            float bestScreenDist = float.MaxValue;
            var bestEdge = new EdgePair();
            var bestWorldPoint = Vector3.zero;

            // Edges are tested in corner order 0-1, 1-2, 2-0. CheckEdge replaces the best only on
            // a strictly smaller distance, so a tie keeps the earlier edge.
            CheckEdge(screenPoint, s0, s1, w0, w1, i0, i1, ref bestScreenDist, ref bestEdge, ref bestWorldPoint, coplanarFilter);
            CheckEdge(screenPoint, s1, s2, w1, w2, i1, i2, ref bestScreenDist, ref bestEdge, ref bestWorldPoint, coplanarFilter);
            CheckEdge(screenPoint, s2, s0, w2, w0, i2, i0, ref bestScreenDist, ref bestEdge, ref bestWorldPoint, coplanarFilter);

            // If the filter rejects all three edges, the best distance stays at float.MaxValue and
            // this also returns null.
            if (bestScreenDist > maxScreenDistance)
                return null;

            return new EdgePickResult
            {
                Edge = bestEdge,
                WorldPoint = bestWorldPoint,
                ScreenDistance = bestScreenDist,
                TriangleIndex = ti
            };
        }

        /// <summary>
        /// Pick all edges within maxScreenDistance pixels, sorted by distance.
        /// </summary>
        public static EdgePickResult[] PickEdgesInRange(MeshFilter meshFilter, Camera camera,
            Vector2 screenPoint, float maxScreenDistance = 15f)
        {
            // Unlike PickEdge, this returns an empty array on failure and applies no coplanar
            // filter.
            if (meshFilter == null || camera == null)
                return Array.Empty<EdgePickResult>();

            var mesh = meshFilter.sharedMesh;
            if (mesh == null || !mesh.isReadable)
                return Array.Empty<EdgePickResult>();

            // Use raycast to find the hit triangle, then gather edges
            var collider = meshFilter.GetComponent<Collider>();
            if (collider == null)
                return Array.Empty<EdgePickResult>();

            var ray = camera.ScreenPointToRay(new Vector3(screenPoint.x, screenPoint.y, 0));
            if (!collider.Raycast(ray, out RaycastHit hit, camera.farClipPlane))
                return Array.Empty<EdgePickResult>();

            int ti = hit.triangleIndex;
            if (ti < 0)
                return Array.Empty<EdgePickResult>();

            var triangles = mesh.triangles;
            var positions = mesh.vertices;
            var tf = meshFilter.transform;

            int i0 = triangles[ti * 3];
            int i1 = triangles[ti * 3 + 1];
            int i2 = triangles[ti * 3 + 2];

            var w0 = tf.TransformPoint(positions[i0]);
            var w1 = tf.TransformPoint(positions[i1]);
            var w2 = tf.TransformPoint(positions[i2]);
            var s0 = (Vector2)camera.WorldToScreenPoint(w0);
            var s1 = (Vector2)camera.WorldToScreenPoint(w1);
            var s2 = (Vector2)camera.WorldToScreenPoint(w2);

            var results = new List<EdgePickResult>();
            TryAddEdge(results, screenPoint, s0, s1, w0, w1, i0, i1, ti, maxScreenDistance);
            TryAddEdge(results, screenPoint, s1, s2, w1, w2, i1, i2, ti, maxScreenDistance);
            // Each edge is kept on its own when it is within maxScreenDistance (inclusive), so
            // zero to three results come back.
            TryAddEdge(results, screenPoint, s2, s0, w2, w0, i2, i0, ti, maxScreenDistance);

            // Ascending pixel distance puts the closest edge at index 0.
            results.Sort((a, b) => a.ScreenDistance.CompareTo(b.ScreenDistance));
            return results.ToArray();
        }

        /// <summary>
        /// Pick a triangle face via physics raycast.
        /// Returns the three original-mesh vertex indices of the picked triangle.
        /// </summary>
        public static FacePickResult? PickFace(MeshFilter meshFilter, Camera camera, Vector2 screenPoint)
        {
            if (meshFilter == null || camera == null) return null;

            var mesh = meshFilter.sharedMesh;
            if (mesh == null || !mesh.isReadable) return null;

            var collider = meshFilter.GetComponent<Collider>();
            if (collider == null) return null;

            // Raycast through the collider to find which triangle was hit
            var ray = camera.ScreenPointToRay(new Vector3(screenPoint.x, screenPoint.y, 0));
            if (!collider.Raycast(ray, out RaycastHit hit, camera.farClipPlane))
                return null;

            int ti = hit.triangleIndex;
            if (ti < 0) return null;

            // Triangle vertex indices: triangles[ti*3], triangles[ti*3+1], triangles[ti*3+2]
            var triangles = mesh.triangles;
            // Reading the triangle's three entries needs ti*3+2 to stay inside the triangle array.
            if (ti * 3 + 2 >= triangles.Length) return null;

            int v0 = triangles[ti * 3];
            int v1 = triangles[ti * 3 + 1];
            int v2 = triangles[ti * 3 + 2];

            // WorldPoint is the actual ray hit on the collider surface, whereas the edge pickers
            // interpolate along an edge.
            return new FacePickResult
            {
                VertexA = v0,
                VertexB = v1,
                VertexC = v2,
                TriangleIndex = ti,
                WorldPoint = hit.point
            };
        }

        /// <summary>
        /// Updates the running best through the ref arguments. Filtered edges return before any
        /// distance work.
        /// </summary>
        private static void CheckEdge(Vector2 screenPoint, Vector2 screenA, Vector2 screenB,
            Vector3 worldA, Vector3 worldB, int indexA, int indexB,
            ref float bestDist, ref EdgePair bestEdge, ref Vector3 bestWorldPoint,
            CoplanarEdgeFilter coplanarFilter)
        {
            if (coplanarFilter != null && coplanarFilter.IsCoplanar(indexA, indexB))
                return;

            float t;
            float dist = PointToSegmentDistance(screenPoint, screenA, screenB, out t);
            if (dist < bestDist)
            {
                bestDist = dist;
                bestEdge = new EdgePair(indexA, indexB);
                // The screen-space segment parameter t is reused to place the world point between
                // the edge's world endpoints.
                bestWorldPoint = Vector3.Lerp(worldA, worldB, t);
            }
        }

        private static void TryAddEdge(List<EdgePickResult> results, Vector2 screenPoint,
            Vector2 screenA, Vector2 screenB, Vector3 worldA, Vector3 worldB,
            int indexA, int indexB, int triIndex, float maxDist)
        {
            float t;
            float dist = PointToSegmentDistance(screenPoint, screenA, screenB, out t);
            if (dist <= maxDist)
            {
                results.Add(new EdgePickResult
                {
                    Edge = new EdgePair(indexA, indexB),
                    WorldPoint = Vector3.Lerp(worldA, worldB, t),
                    ScreenDistance = dist,
                    TriangleIndex = triIndex
                });
            }
        }

        /// <summary>
        /// Projects p onto segment ab and clamps t to [0,1] so the closest point stays on the
        /// segment. For a=(0,0), b=(10,0), p=(4,3): t=40/100=0.4, the closest point is (4,0) and
        /// the distance is 3. For p=(-2,1), t clamps to 0 and the distance is about 2.24.
        /// </summary>
        private static float PointToSegmentDistance(Vector2 p, Vector2 a, Vector2 b, out float t)
        {
            var ab = b - a;
            float lenSq = ab.sqrMagnitude;
            // Endpoints that project to nearly the same pixel would divide by almost zero, so this
            // uses the distance to a with t=0.
            if (lenSq < 1e-8f)
            {
                t = 0f;
                return Vector2.Distance(p, a);
            }

            t = Mathf.Clamp01(Vector2.Dot(p - a, ab) / lenSq);
            var closest = a + ab * t;
            return Vector2.Distance(p, closest);
        }
    }
}

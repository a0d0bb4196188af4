using System;
using System.Collections.Generic;
using System.IO;
using Unity.Mathematics;
using UnityEngine;
using GardaZo.DataStructures;
using GardaZo.Operations;
using GardaZo.Bevel.UVSystem;
using static GardaZo.Operations.OperationHelpers;

namespace GardaZo.Bevel
{
    /// <summary>
    /// Fractional bevel operation on a half-edge mesh.
    /// </summary>
    public partial class BevelOperation
    {
        // ------------------------------------------------------------------
        // Diagnostic face reconstruction flag.
        // ------------------------------------------------------------------
        public const bool DiagFaceRecon = false;

        // ------------------------------------------------------------------
        // Working state
        // ------------------------------------------------------------------
        List<EdgeHalf> globalEdgeHalfs;
        Dictionary<int, FaceKind> _faceKindMap;   // tracks kind of each created face
        HashSet<int> _longTagHalfEdges;           // IsLongTag half-edges from arc generation

        // ---- Diagnostic helpers ----------------------------------------
        static string DiagPath =>
            System.IO.Path.Combine(UnityEngine.Application.dataPath, "..", "F03_Diag.log");
        // Marks a face's FaceKind.  No-op when the map hasn't been allocated.
        void RecordFaceKind(FaceHandle f, FaceKind fkind)
        {
            // A null map means face kinds are not being tracked for this run, and the call then
            // does nothing.
            if (_faceKindMap != null)
                _faceKindMap[f.Index] = fkind;
        }

        // Looks up the kind of a face.  If never recorded, Orig (0).
        FaceKind GetFaceKind(FaceHandle f)
        {
            // An unrecorded face, or an unallocated map, reads as Orig. Faces that were never
            // created by the bevel therefore count as original.
            if (_faceKindMap != null && _faceKindMap.TryGetValue(f.Index, out var k))
                return k;
            return FaceKind.Orig;
        }

        // ------------------------------------------------------------------
        // Bevel-boundary tracking of half-edges and vertices.
        // Both sets are keyed by handle index.
        // ------------------------------------------------------------------

        HashSet<int> _outVerts;               // bevel-boundary vertices
        HashSet<int> _outEdges;               // bevel-boundary half-edges
        // Texture layer analysis & caching
        UVSystem.MathLayerInfo _mathLayerInfo;
        Dictionary<int, UVSystem.UVFace> _uvFaceHash;
        List<UVSystem.UVVertMap> _uvVertMaps;

        // -----------------------------------------------------------------------
        // Diagnostic helpers — ConditionalAttribute("BEVEL_DIAG") so every call
        // site is erased by the compiler when BEVEL_DIAG is absent.
        [System.Diagnostics.Conditional("BEVEL_DIAG")]
        public static void DiagLog(string msg)
        {
            // This line is reached only in builds with BEVEL_DIAG defined. Each message is
            // appended as one line to a log next to the project's data folder.
            File.AppendAllText(DiagPath, msg + "\n");
        }

        // Flag a half-edge as a bevel-boundary edge.
        void FlagOutEdge(HalfEdgeHandle he)
        {
            // Both boundary sets are optional, so a null set disables tracking silently rather
            // than throwing.
            _outEdges?.Add(he.Index);
        }

        // Flag a vertex as a bevel-boundary vertex.
        void FlagOutVert(VertexHandle v)
        {
            _outVerts?.Add(v.Index);
        }

        /// <summary>Remove a half-edge from the bevel-boundary edges.</summary>
        void DisableFlagOutEdge(HalfEdgeHandle he)
        {
            // Removing an index that was never flagged does nothing.
            _outEdges?.Remove(he.Index);
        }

        // ------------------------------------------------------------------
        // Ngon Face Creation
        // ------------------------------------------------------------------
        /// <summary>
        /// Creates a polygon face from the given vertices and fills in its
        /// material and UV data.
        ///
        /// Parameters:
        ///   vertArr    – Ordered vertex handles of the new face.
        ///   faceNormal – Normal vector passed to CreatePolygonFace.
        ///   faceArr    – Per-side representative faces.
        ///                Element k is used for the k-th boundary side during UV interp.
        ///   faceRep    – Representative face.
        ///                Used for material inheritance after face creation.
        ///   snapEdgeArr – Per-side reference edges for UV interpolation snapping.
        ///   originalBevelVert – The original mesh vertex being bevelled.
        ///   newVertToOrigMap – Maps newly created bevel vertex indices → originalBevelVert.
        ///   matNr      – Material index override.
        ///                Pass -1 to inherit from faceRep.
        ///   doInterp   – If true, perform UV/vertex-color interpolation for each new loop.
        /// </summary>
        internal FaceHandle BevCreateNgon(
            HalfEdgeMesh mesh,
            List<VertexHandle> vertArr,
            Vector3 faceNormal,
            FaceHandle[] faceArr,
            FaceHandle faceRep,
            HalfEdgeHandle[] snapEdgeArr,
            VertexHandle originalBevelVert,
            Dictionary<int, VertexHandle> newVertToOrigMap,
            int matNr,
            bool doInterp)
        {
            // invariant: ngon must have at least 3 verts
            if (vertArr.Count < 3)
                return FaceHandle.Invalid;

            // — invariant: face creation must produce a valid handle
            FaceHandle face = CreatePolygonFace(mesh, vertArr, faceNormal);
            // A failed face creation returns before any flags or UV registration, so no half-edge
            // of a failed face ever enters the boundary set.
            if (!face.IsValid) return FaceHandle.Invalid;

            FaceData fd = mesh.GetFace(face);

            // Inherit material and strength from faceRep
            if (faceRep.IsValid
                || (faceArr != null && faceArr.Length > 0 && faceArr[0].IsValid))
            {
                // faceRep takes precedence and faceArr[0] is the fallback. The outer condition
                // already guarantees one of them is valid, so the Invalid branch is only a guard.
                var src = faceRep.IsValid ? faceRep :
                          (faceArr != null && faceArr.Length > 0 && faceArr[0].IsValid)
                              ? faceArr[0] : FaceHandle.Invalid;
                if (src.IsValid)
                {
                    var srcFd       = mesh.GetFace(src);
                    fd.MaterialIndex = srcFd.MaterialIndex;
                    fd.Strength      = srcFd.Strength;
                }
            }

            // Material override for arc faces
            if (matNr >= 0)
                fd.MaterialIndex = matNr;

            // The edits to fd take effect only through SetFace, so any change to fd after this
            // line would need another SetFace.
            mesh.SetFace(face, fd);

            // UV interpolation via mean value coordinates
            if (doInterp && mesh.UVLayerCount > 0)
            {
                // A non-empty faceArr passes this check even when its entries are invalid. Such
                // sides fall back to faceRep per loop, and a loop with no valid source keeps its
                // existing UVs.
                if (faceRep.IsValid || (faceArr != null && faceArr.Length > 0))
                {
                    // iEdge pairs the k-th half-edge in GetFaceHalfEdges order with faceArr[k] and
                    // snapEdgeArr[k]. The callers must build those arrays in the same winding
                    // order as vertArr.
                    int iEdge = 0;
                    var newFaceLoops = mesh.GetFaceHalfEdges(face);
                    foreach (HalfEdgeHandle loop in newFaceLoops)
                    {
                        var src = (faceArr != null && iEdge < faceArr.Length && faceArr[iEdge].IsValid)
                                  ? faceArr[iEdge] : faceRep;

                        if (src.IsValid)
                        {
                            HalfEdgeData loopData = mesh.GetHalfEdge(loop);
                            Vector3 point = mesh.GetVertex(loopData.Origin).Position;
                            // Only the sample point used for interpolation is snapped; the vertex
                            // position itself is never moved.
                            Vector3 target = point;

                            // Snap to the reference edge segment
                            if (snapEdgeArr != null && iEdge < snapEdgeArr.Length && snapEdgeArr[iEdge].IsValid)
                            {
                                HalfEdgeHandle snapEdge = snapEdgeArr[iEdge];
                                var (eV1, eV2) = mesh.GetEdgeVertices(snapEdge);
                                Vector3 e1 = mesh.GetVertex(eV1).Position;
                                Vector3 e2 = mesh.GetVertex(eV2).Position;
                                target = ClosestPointOnLineSegment(point, e1, e2);
                            }

                            InterpolateLoopFromFace(mesh, loop, target, src);
                        }
                        iEdge++;
                    }
                }
            }

            // Flag all face-boundary half-edges as out-edges
            foreach (var he in mesh.GetFaceHalfEdges(face))
            {
                FlagOutEdge(he);
            }

            // UV vertex base map: registers this UV face and updates indices.
            var uvFace = UVVertMap.RegisterUVFace(_uvFaceHash, face, faceRep, faceArr);
            UVVertMap.UpdateUVVertMap(mesh, _uvVertMaps, _uvFaceHash, uvFace, originalBevelVert, newVertToOrigMap);

            return face;
        }

        // ---- UV Interpolation via Mean Value Coordinates ---------------------

        /// <summary>
        /// UV and vertex color interpolation via Mean Value
        /// Coordinates. Reads loops from <paramref name="sourceFace"/> and
        /// writes to <paramref name="loop"/>.
        /// </summary>
        internal static void InterpolateLoopFromFace(
            HalfEdgeMesh mesh,
            HalfEdgeHandle loop,
            Vector3 point,
            FaceHandle sourceFace)
        {
            int uvLayers = mesh.UVLayerCount;
            int colorLayers = mesh.ColorLayerCount;

            if (uvLayers <= 0 && colorLayers <= 0) return;

            // Gather source face loops and positions
            var sourceLoops = new List<HalfEdgeHandle>();
            var polygon = new List<Vector3>();
            foreach (var srcLoop in mesh.GetFaceHalfEdges(sourceFace))
            {
                sourceLoops.Add(srcLoop);
                polygon.Add(mesh.GetVertex(mesh.GetHalfEdge(srcLoop).Origin).Position);
            }

            int N = polygon.Count;
            // A source with fewer than 3 loops leaves the target loop's UVs and colours untouched.
            if (N < 3) return;

            // Compute MVC weights
            float[] weights = ComputeMeanValueCoordinates(point, polygon);

            // Interpolate UV layers
            for (int uvIdx = 0; uvIdx < uvLayers; uvIdx++)
            {
                Vector2 newUv = Vector2.zero;
                for (int i = 0; i < N; i++)
                {
                    newUv += weights[i] * mesh.GetLoopUV(sourceLoops[i], uvIdx);
                }
                mesh.SetLoopUV(loop, uvIdx, newUv);
            }

            // Interpolate vertex color layers
            for (int colorIdx = 0; colorIdx < colorLayers; colorIdx++)
            {
                // The channels are accumulated as floats and rounded only once at the end, so
                // precision is not lost per term.
                float r = 0, g = 0, b = 0, a = 0;

                for (int i = 0; i < N; i++)
                {
                    Color32 col = mesh.GetLoopColor(sourceLoops[i], colorIdx);
                    r += weights[i] * col.r;
                    g += weights[i] * col.g;
                    b += weights[i] * col.b;
                    a += weights[i] * col.a;
                }

                // The weighted sum can drift slightly outside 0–255 from float error or
                // unnormalised weights, so each channel is clamped before the byte cast.
                mesh.SetLoopColor(loop, colorIdx, new Color32(
                    (byte)Mathf.Clamp(Mathf.RoundToInt(r), 0, 255),
                    (byte)Mathf.Clamp(Mathf.RoundToInt(g), 0, 255),
                    (byte)Mathf.Clamp(Mathf.RoundToInt(b), 0, 255),
                    (byte)Mathf.Clamp(Mathf.RoundToInt(a), 0, 255)));
            }
        }

        /// <summary>
        /// MVC calculation with n-gon support, degenerate fallback, and normalization.
        /// </summary>
        private static float[] ComputeMeanValueCoordinates(Vector3 point, List<Vector3> polygon)
        {
            int n = polygon.Count;
            var weights = new float[n];
            var us = new Vector3[n];
            var ds = new float[n];

            for (int i = 0; i < n; i++)
            {
                us[i] = polygon[i] - point;
                ds[i] = us[i].magnitude;
                // A point on a polygon vertex copies that vertex's data exactly. The returned
                // array is 1 there and 0 elsewhere, which also avoids dividing by a zero distance
                // below.
                if (ds[i] < 1e-8f)
                {
                    weights[i] = 1.0f;
                    return weights;
                }
            }

            float totalWeight = 0f;

            for (int i = 0; i < n; i++)
            {
                int prev = (i + n - 1) % n;
                Vector3 cross = Vector3.Cross(us[prev], us[i]);
                float crossLen = cross.magnitude;
                float dot = Vector3.Dot(us[prev], us[i]);
                // The denominator is |u_prev||u_i| + u_prev·u_i, which goes to zero when the two
                // directions are opposite, that is, when the point lies on the edge between them.
                float denom = ds[prev] * ds[i] + dot;

                if (Mathf.Abs(denom) < 1e-10f)
                {
                    // On an edge the weights become a linear blend of its two endpoints. For
                    // example, ds[prev]=1 and ds[i]=3 give t=0.25, so prev gets 0.75 and i gets
                    // 0.25, and the nearer end dominates.
                    float t = ds[prev] / (ds[prev] + ds[i]);
                    weights = new float[n];
                    weights[prev] = 1f - t;
                    weights[i] = t;
                    return weights;
                }

                // crossLen/denom equals tan(θ/2) for the angle θ between the two vectors. crossLen
                // is unsigned, so every contribution is non-negative.
                float tanHalf = crossLen / denom;
                weights[i] += tanHalf / ds[i];
                weights[prev] += tanHalf / ds[prev];
            }

            for (int i = 0; i < n; i++)
                totalWeight += weights[i];

            // Normalising makes the weights sum to 1, so interpolated UVs stay within the range
            // spanned by the source. If the total is near zero the raw weights are returned
            // unchanged.
            if (totalWeight > 1e-10f)
                for (int i = 0; i < n; i++)
                    weights[i] /= totalWeight;

            return weights;
        }

        /// <summary>
        /// Returns the point of segment a–b closest to <paramref name="point"/>.
        /// </summary>
        private static Vector3 ClosestPointOnLineSegment(Vector3 point, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float ab2 = Vector3.Dot(ab, ab);
            // A zero-length segment has no direction, so its start point is returned rather than
            // dividing by zero.
            if (ab2 < 1e-12f) return a;
            // t is clamped so the result stays on the segment. For example, a=(0,0,0), b=(2,0,0)
            // and point=(3,1,0) give 1.5, which clamps to 1 and returns b.
            float t = Mathf.Clamp01(Vector3.Dot(point - a, ab) / ab2);
            return a + t * ab;
        }

        private const float BEVEL_SMALL_ANG = 0.17453292f;
    }
}

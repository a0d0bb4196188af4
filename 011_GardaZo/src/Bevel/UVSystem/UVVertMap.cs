/*
 * Keeps, per UV layer, a grouping of the corners around each vertex into buckets whose UVs are to
 * be made equal, then averages each bucket. DetermineUVVertConnectivity seeds a vertex's buckets
 * from its current UVs. RegisterUVFace records the attached face (AttachedFrep) of each new face,
 * UpdateUVVertMap files each corner of a registered face into a bucket by comparing attached
 * faces, and BevelMergeUVs writes the averages back. The maps are keyed by vertex index and the
 * face table by face index, so they only make sense against the mesh whose indices built them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GardaZo.DataStructures;

namespace GardaZo.Bevel.UVSystem
{
    /// <summary>
    /// Per-UV-layer map: for each vertex, the set of "UV vert buckets" of its loops.
    /// Loops in the same bucket share UVs and, after the bevel, get averaged.
    /// Port of BMesh's `uv_map` / `uv_map[layer]` in `bevel_build_boundary`/`bevel_build_poly_ex`.
    /// </summary>
    public class UVVertMap
    {
        // vert.Index -> buckets, each a set of loops sharing UVs in this layer
        private readonly Dictionary<int, List<HashSet<HalfEdgeHandle>>> _map =
            new Dictionary<int, List<HashSet<HalfEdgeHandle>>>();

        // ------------------------------------------------------------------
        // Map access
        // ------------------------------------------------------------------
        public List<HashSet<HalfEdgeHandle>> GetBuckets(VertexHandle v)
        {
            // Returns null rather than an empty list for a vertex never added, which is how
            // UpdateUVVertMap detects a vertex it has not seen yet.
            return _map.TryGetValue(v.Index, out List<HashSet<HalfEdgeHandle>> buckets) ? buckets : null;
        }

        public bool Contains(VertexHandle v) => _map.ContainsKey(v.Index);

        public void AddNew(VertexHandle v, List<HashSet<HalfEdgeHandle>> buckets)
        {
            // Replaces any bucket list already stored for the vertex.
            _map[v.Index] = buckets;
        }

        public List<HashSet<HalfEdgeHandle>> GetOrCreate(VertexHandle v)
        {
            if (!_map.TryGetValue(v.Index, out List<HashSet<HalfEdgeHandle>> buckets))
            {
                buckets = new List<HashSet<HalfEdgeHandle>>();
                _map[v.Index] = buckets;
            }
            return buckets;
        }

        /// <summary>
        /// Exposes the live lists, so a caller that edits them changes the map.
        /// </summary>
        public IEnumerable<List<HashSet<HalfEdgeHandle>>> AllBucketLists() => _map.Values;

        // ------------------------------------------------------------------
        // DetermineUVVertConnectivity
        // Buckets outgoing loops around origVert by UV coordinates per layer.
        // ------------------------------------------------------------------
        public static void DetermineUVVertConnectivity(HalfEdgeMesh mesh, VertexHandle v, List<UVVertMap> uvVertMaps)
        {
            // uvVertMaps must hold an entry for each UV layer, because it is indexed by layer
            // without a bounds check.
            int uvLayerCount = mesh.UVLayerCount;
            
            // Buckets outgoing loops around origVert by UV coordinates per layer
            for (int layerIndex = 0; layerIndex < uvLayerCount; layerIndex++)
            {
                List<HashSet<HalfEdgeHandle>> buckets = new List<HashSet<HalfEdgeHandle>>();
                
                foreach (HalfEdgeHandle l in mesh.GetVertexOutgoing(v))
                {
                    Vector2 uv = mesh.GetLoopUV(l, layerIndex);
                    bool combined = false;
                    
                    // A loop joins the first bucket holding any loop within the tolerance on both
                    // axes. Buckets are never merged, so a loop near members of two buckets joins
                    // only the earlier one. Example: UVs (0,0), (0.5,0) and (0.00005,0) give
                    // buckets {first, third} and {second}.
                    foreach (var bucket in buckets)
                    {
                        foreach (var testLoop in bucket)
                        {
                            Vector2 testUV = mesh.GetLoopUV(testLoop, layerIndex);
                            if (Mathf.Abs(uv.x - testUV.x) < UVContiguity.StdUVConnectLimit && 
                                Mathf.Abs(uv.y - testUV.y) < UVContiguity.StdUVConnectLimit)
                            {
                                bucket.Add(l);
                                combined = true;
                                break;
                            }
                        }
                        if (combined) break;
                    }
                    
                    if (!combined)
                    {
                        buckets.Add(new HashSet<HalfEdgeHandle> { l });
                    }
                }
                
                // AddNew overwrites, so calling this again for the same vertex discards its
                // earlier buckets.
                uvVertMaps[layerIndex].AddNew(v, buckets);
            }
        }

        public static UVFace? FindUVFace(Dictionary<int, UVFace> uvFaceHash, FaceHandle face)
        {
            if (uvFaceHash.TryGetValue(face.Index, out UVFace uvFace))
            {
                return uvFace;
            }
            return null;
        }

        public static UVFace RegisterUVFace(Dictionary<int, UVFace> uvFaceHash, FaceHandle newFace, FaceHandle faceRep, FaceHandle[] faceArr)
        {
            // An invalid new face gets a record with both handles invalid, and that record is not
            // stored in the table.
            if (!newFace.IsValid)
                return new UVFace { Face = FaceHandle.Invalid, AttachedFrep = FaceHandle.Invalid };

            UVFace uvFace = new UVFace { Face = newFace, AttachedFrep = FaceHandle.Invalid };

            // A valid first entry of faceArr takes precedence over faceRep as the attached face.
            // With neither, AttachedFrep stays invalid and UpdateUVVertMap ignores this face.
            if (faceArr != null && faceArr.Length > 0 && faceArr[0].IsValid)
            {
                uvFace.AttachedFrep = faceArr[0];
            }
            else if (faceRep.IsValid)
            {
                uvFace.AttachedFrep = faceRep;
            }

            // Registering the same face twice keeps only the later record.
            uvFaceHash[newFace.Index] = uvFace;
            return uvFace;
        }

        public static void UpdateUVVertMap(HalfEdgeMesh mesh, List<UVVertMap> uvVertMaps, Dictionary<int, UVFace> uvFaceHash,
            UVFace uvFace, VertexHandle originalBevelVert, Dictionary<int, VertexHandle> newVertToOrigMap)
        {
            // Faces with no attached face are left out of every layer's buckets.
            if (!uvFace.AttachedFrep.IsValid) return;

            for (int i = 0; i < uvVertMaps.Count; i++)
            {
                UVVertMap uvm = uvVertMaps[i];
                foreach (HalfEdgeHandle le in mesh.GetFaceHalfEdges(uvFace.Face))
                {
                    VertexHandle currVert = mesh.GetHalfEdge(le).Origin;
                    var buckets = uvm.GetBuckets(currVert);

                    // A vertex with no buckets yet starts with one bucket holding just this
                    // corner.
                    if (buckets == null)
                    {
                        uvm.AddNew(currVert, new List<HashSet<HalfEdgeHandle>> { new HashSet<HalfEdgeHandle> { le } });
                        continue;
                    }

                    // Corners are matched through an original vertex: the mapped original when
                    // newVertToOrigMap has one, otherwise originalBevelVert.
                    VertexHandle bucketVert = currVert;
                    if (newVertToOrigMap != null && newVertToOrigMap.TryGetValue(currVert.Index, out var mapped))
                    {
                        bucketVert = mapped;
                    }
                    else
                    {
                        bucketVert = originalBevelVert;
                    }

                    // le_org is the attached face's corner at that original vertex, and it stays
                    // Invalid if the attached face does not touch that vertex.
                    HalfEdgeHandle le_org = FindLoopInFace(mesh, uvFace.AttachedFrep, bucketVert);
                    
                    bool found_le = false;
                    // Searches the other corners at this vertex for one on a registered face whose
                    // attached face is the same as this face's. Failing that, it accepts one whose
                    // attached-face corner shares a bucket with le_org in this layer's buckets at
                    // the original vertex.
                    foreach (HalfEdgeHandle otherL in mesh.GetVertexOutgoing(currVert))
                    {
                        if (otherL == le) continue;
                        HalfEdgeData otherHE = mesh.GetHalfEdge(otherL);
                        if (!otherHE.Face.IsValid) continue;

                        UVFace? matchUVFace = FindUVFace(uvFaceHash, otherHE.Face);
                        if (matchUVFace.HasValue && matchUVFace.Value.AttachedFrep.IsValid)
                        {
                            FaceHandle matchFrep = matchUVFace.Value.AttachedFrep;
                            HalfEdgeHandle le_match = FindLoopInFace(mesh, matchFrep, bucketVert);
                            
                            bool isDirectContiguous = false;
                            if (le_org.IsValid && le_match.IsValid)
                            {
                                var bucketsOrig = uvm.GetBuckets(bucketVert);
                                if (bucketsOrig != null)
                                {
                                    foreach (var b in bucketsOrig)
                                    {
                                        if (b.Contains(le_org) && b.Contains(le_match))
                                        {
                                            isDirectContiguous = true;
                                            break;
                                        }
                                    }
                                }
                            }

                            if (uvFace.AttachedFrep == matchUVFace.Value.AttachedFrep || isDirectContiguous)
                            {
                                // The corner joins the bucket already holding otherL. If otherL
                                // sits in no bucket, the search moves on to the next neighbor.
                                foreach (var bucket in buckets)
                                {
                                    if (bucket.Contains(otherL))
                                    {
                                        bucket.Add(le);
                                        found_le = true;
                                        break;
                                    }
                                }
                                if (found_le) break;
                            }
                        }
                    }

                    // If we didn't find the same or a contiguous frep, loops are disconnected
                    if (!found_le)
                    {
                        // A corner left alone in its bucket is never averaged by BevelMergeUVs.
                        buckets.Add(new HashSet<HalfEdgeHandle> { le });
                    }
                }
            }
        }

        /// <summary>
        /// For each layer, replaces every corner UV in a bucket of two or more with the bucket's
        /// mean. Example: corners at (0.2,0.4) and (0.2002,0.4) both become (0.2001,0.4). Layers
        /// beyond the number of maps are skipped.
        /// </summary>
        public static void BevelMergeUVs(HalfEdgeMesh mesh, List<UVVertMap> uvVertMaps)
        {
            int uvLayerCount = mesh.UVLayerCount;
            for (int layerIndex = 0; layerIndex < uvLayerCount; layerIndex++)
            {
                if (layerIndex >= uvVertMaps.Count) break;

                foreach (var buckets in uvVertMaps[layerIndex].AllBucketLists())
                {
                    foreach (var bucket in buckets)
                    {
                        if (bucket.Count <= 1) continue;

                        Vector2 avgUv = Vector2.zero;
                        foreach (var l in bucket)
                            avgUv += mesh.GetLoopUV(l, layerIndex);
                        avgUv /= bucket.Count;

                        foreach (var l in bucket)
                            mesh.SetLoopUV(l, layerIndex, avgUv);
                    }
                }
            }
        }

        private static HalfEdgeHandle FindLoopInFace(HalfEdgeMesh mesh, FaceHandle face, VertexHandle vert)
        {
            // Returns Invalid for an invalid face without walking it. Otherwise it returns the
            // first half-edge of the face that leaves vert.
            if (!face.IsValid) return HalfEdgeHandle.Invalid;
            foreach (HalfEdgeHandle he in mesh.GetFaceHalfEdges(face))
            {
                if (mesh.GetHalfEdge(he).Origin == vert)
                    return he;
            }
            return HalfEdgeHandle.Invalid;
        }
    }
}

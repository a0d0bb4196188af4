/*
 * Stores a polygon mesh as index-based half-edge, vertex and face lists, where handles are plain
 * list indices and removal only flags an entry and pushes its index onto a free stack for the next
 * add to reuse. AddTriangle and AddPolygonFace link a closed Next/Prev ring, give each vertex an
 * outgoing half-edge if it has none, and pair twins at once through a map of still-unpaired
 * directed edges keyed by (origin, destination) vertex indices. PairTwins rebuilds that pairing in
 * bulk and reseeds the map, so incremental adds can continue after it. Edge flags are mirrored
 * onto twins, while normals, UVs and colors are kept per half-edge as per-corner loop data.
 * Traversal helpers walk face rings and vertex fans, and Validate reports broken twin and
 * Next/Prev links.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GardaZo.DataStructures
{
    public class HalfEdgeMesh
    {
        /// <summary>
        /// Slots are never taken out of these lists, so a handle's index keeps pointing at the same
        /// slot after deletions; deleted slots keep IsDeleted set until they are reused.
        /// </summary>
        private readonly List<HalfEdgeData> _halfEdges = new List<HalfEdgeData>();
        private readonly List<VertexData> _vertices = new List<VertexData>();
        private readonly List<FaceData> _faces = new List<FaceData>();

        /// <summary>
        /// Indices of removed slots; the Add methods pop from these first, so the most recently
        /// freed slot is reused first.
        /// </summary>
        private readonly Stack<int> _freeHalfEdges = new Stack<int>();
        private readonly Stack<int> _freeVertices = new Stack<int>();
        private readonly Stack<int> _freeFaces = new Stack<int>();

        /// <summary>
        /// Directed edges with no twin yet, keyed by (origin index, destination index). A new
        /// half-edge from b to a looks up (a, b) here to find its twin; if two unpaired half-edges
        /// run in the same direction, the later one replaces the earlier entry.
        /// </summary>
        private readonly Dictionary<(int v0, int v1), HalfEdgeHandle> _unpairedEdgeMap
            = new Dictionary<(int, int), HalfEdgeHandle>();

        /// <summary>
        /// Maps indices from a source vertex list to the vertex that stands for them here; null
        /// until SetOriginalVertexMapping is called.
        /// </summary>
        private Dictionary<int, VertexHandle> _originalToWelded;
        private int _uvLayerCount;
        private int _colorLayerCount;

        public int UVLayerCount => _uvLayerCount;
        public int ColorLayerCount => _colorLayerCount;

        /// <summary>
        /// These counts include deleted slots still held in the lists; the Active counts below
        /// subtract the free stacks.
        /// </summary>
        public int HalfEdgeCount => _halfEdges.Count;
        public int VertexCount => _vertices.Count;
        public int FaceCount => _faces.Count;

        public int ActiveHalfEdgeCount => _halfEdges.Count - _freeHalfEdges.Count;
        public int ActiveVertexCount => _vertices.Count - _freeVertices.Count;
        public int ActiveFaceCount => _faces.Count - _freeFaces.Count;

        /// <summary>
        /// Handles index the lists directly with no deleted check, so a handle to a removed slot
        /// returns whatever entry the slot holds.
        /// </summary>
        public HalfEdgeData GetHalfEdge(HalfEdgeHandle h) => _halfEdges[h.Index];
        public VertexData GetVertex(VertexHandle v) => _vertices[v.Index];
        public FaceData GetFace(FaceHandle f) => _faces[f.Index];

        /// <summary>
        /// To change one field, callers read the entry with Get, change it and store it back here;
        /// the class uses the same read, change and store pattern throughout.
        /// </summary>
        public void SetHalfEdge(HalfEdgeHandle h, HalfEdgeData data) => _halfEdges[h.Index] = data;
        public void SetVertex(VertexHandle v, VertexData data) => _vertices[v.Index] = data;
        public void SetFace(FaceHandle f, FaceData data) => _faces[f.Index] = data;

        public VertexHandle AddVertex(Vector3 position, Vector3 normal = default)
        {
            var data = new VertexData
            {
                Position = position,
                Normal = normal,
                OutgoingHalfEdge = HalfEdgeHandle.Invalid,
                IsDeleted = false
            };

            int idx;
            // Reuse a freed slot when one exists, otherwise append; either way the returned handle
            // is the list index.
            if (_freeVertices.Count > 0)
            {
                idx = _freeVertices.Pop();
                _vertices[idx] = data;
            }
            else
            {
                idx = _vertices.Count;
                _vertices.Add(data);
            }

            return new VertexHandle(idx);
        }

        public HalfEdgeHandle AddHalfEdge()
        {
            // Returns an unlinked half-edge; AddTriangle, AddPolygonFace and AddWireEdge replace
            // the whole entry right after.
            var data = new HalfEdgeData
            {
                Origin = VertexHandle.Invalid,
                Twin = HalfEdgeHandle.Invalid,
                Next = HalfEdgeHandle.Invalid,
                Prev = HalfEdgeHandle.Invalid,
                Face = FaceHandle.Invalid,
                BevelWeight = 0f,
                IsSeam = false,
                IsSharp = false,
                Normal = Vector3.zero,
                HasLoopNormal = false,
                IsDeleted = false
            };

            int idx;
            if (_freeHalfEdges.Count > 0)
            {
                idx = _freeHalfEdges.Pop();
                _halfEdges[idx] = data;
            }
            else
            {
                idx = _halfEdges.Count;
                _halfEdges.Add(data);
            }

            return new HalfEdgeHandle(idx);
        }

        public FaceHandle AddFace()
        {
            // A new face has no ring until FirstHalfEdge is set, and starts as smooth.
            var data = new FaceData
            {
                FirstHalfEdge = HalfEdgeHandle.Invalid,
                Normal = Vector3.zero,
                IsSmooth = true,
                IsDeleted = false
            };

            int idx;
            if (_freeFaces.Count > 0)
            {
                idx = _freeFaces.Pop();
                _faces[idx] = data;
            }
            else
            {
                idx = _faces.Count;
                _faces.Add(data);
            }

            return new FaceHandle(idx);
        }

        private void PairEdgeImmediate(HalfEdgeHandle heHandle, int origin, int dest)
        {
            // The twin of origin→dest runs dest→origin. Example: triangle (0,1,2) stores 0→1 under
            // key (0,1); a later face with edge 1→0 looks up (0,1), links the two as twins and
            // removes the entry so it cannot be paired a second time.
            var twinKey = (dest, origin);
            if (_unpairedEdgeMap.TryGetValue(twinKey, out HalfEdgeHandle twinHandle))
            {
                var he = _halfEdges[heHandle.Index];
                he.Twin = twinHandle;
                _halfEdges[heHandle.Index] = he;

                var twinHe = _halfEdges[twinHandle.Index];
                twinHe.Twin = heHandle;
                _halfEdges[twinHandle.Index] = twinHe;

                _unpairedEdgeMap.Remove(twinKey);
            }
            else
            {
                var key = (origin, dest);
                // No partner yet, so this half-edge waits under its own direction.
                _unpairedEdgeMap[key] = heHandle;
            }
        }

        /// <summary>Registers an unpaired boundary half-edge in the unpaired edge map for incremental pairing.</summary>
        public void RegisterUnpairedEdge(HalfEdgeHandle heHandle)
        {
            var he = _halfEdges[heHandle.Index];
            // Deleted and already-twinned half-edges are left out, so only open boundary edges are
            // registered; Next must be valid because the destination is read from it.
            if (he.IsDeleted || he.Twin.IsValid) return;

            int origin = he.Origin.Index;
            int dest = _halfEdges[he.Next.Index].Origin.Index;
            var key = (origin, dest);
            _unpairedEdgeMap[key] = heHandle;
        }

        private void UnregisterUnpairedEdge(HalfEdgeHandle heHandle)
        {
            var he = _halfEdges[heHandle.Index];
            if (he.IsDeleted) return;

            if (he.Twin.IsValid) return;

            int origin = he.Origin.Index;
            int dest = _halfEdges[he.Next.Index].Origin.Index;
            var key = (origin, dest);
            // The entry is removed only if it still points at this half-edge, so another half-edge
            // stored later under the same key stays in the map.
            if (_unpairedEdgeMap.TryGetValue(key, out HalfEdgeHandle mapped)
                && mapped.Index == heHandle.Index)
            {
                _unpairedEdgeMap.Remove(key);
            }
        }

        public FaceHandle AddTriangle(VertexHandle v0, VertexHandle v1, VertexHandle v2)
        {
            // AddFace and AddHalfEdge reuse freed slots; the three half-edge entries are then
            // replaced by a ring he0→he1→he2→he0 whose origins are v0, v1, v2 in that order.
            var face = AddFace();

            var he0 = AddHalfEdge();
            var he1 = AddHalfEdge();
            var he2 = AddHalfEdge();

            _halfEdges[he0.Index] = new HalfEdgeData
            {
                Origin = v0,
                Twin = HalfEdgeHandle.Invalid,
                Next = he1,
                Prev = he2,
                Face = face,
                IsDeleted = false
            };

            _halfEdges[he1.Index] = new HalfEdgeData
            {
                Origin = v1,
                Twin = HalfEdgeHandle.Invalid,
                Next = he2,
                Prev = he0,
                Face = face,
                IsDeleted = false
            };

            _halfEdges[he2.Index] = new HalfEdgeData
            {
                Origin = v2,
                Twin = HalfEdgeHandle.Invalid,
                Next = he0,
                Prev = he1,
                Face = face,
                IsDeleted = false
            };

            var faceData = _faces[face.Index];
            faceData.FirstHalfEdge = he0;
            _faces[face.Index] = faceData;

            // Only vertices with no outgoing half-edge yet take these, so a vertex keeps the first
            // one assigned to it.
            SetVertexOutgoingIfNeeded(v0, he0);
            SetVertexOutgoingIfNeeded(v1, he1);
            SetVertexOutgoingIfNeeded(v2, he2);

            // Pairing runs after the ring is stored because PairEdgeImmediate reads and writes
            // these entries; the winding of the face decides each edge's key.
            PairEdgeImmediate(he0, v0.Index, v1.Index);
            PairEdgeImmediate(he1, v1.Index, v2.Index);
            PairEdgeImmediate(he2, v2.Index, v0.Index);

            return face;
        }

        public FaceHandle AddPolygonFace(List<VertexHandle> vertices)
        {
            int count = vertices.Count;
            // Fewer than three vertices cannot form a ring, so nothing is allocated in that case.
            if (count < 3)
                throw new ArgumentException("A face requires at least 3 vertices.");

            var face = AddFace();
            // All half-edges are allocated before linking because each entry refers to its
            // neighbors' handles. Example with 4 vertices: half-edge 0 gets Next = 1 and Prev = (0
            // - 1 + 4) % 4 = 3.
            var heHandles = new HalfEdgeHandle[count];

            for (int i = 0; i < count; i++)
                heHandles[i] = AddHalfEdge();

            for (int i = 0; i < count; i++)
            {
                _halfEdges[heHandles[i].Index] = new HalfEdgeData
                {
                    Origin = vertices[i],
                    Twin = HalfEdgeHandle.Invalid,
                    Next = heHandles[(i + 1) % count],
                    Prev = heHandles[(i - 1 + count) % count],
                    Face = face,
                    IsDeleted = false
                };
            }

            var faceData = _faces[face.Index];
            faceData.FirstHalfEdge = heHandles[0];
            _faces[face.Index] = faceData;

            for (int i = 0; i < count; i++)
            {
                SetVertexOutgoingIfNeeded(vertices[i], heHandles[i]);
            }

            // Immediate pairing — no weld needed for downstream construction
            for (int i = 0; i < count; i++)
            {
                // The destination of edge i is the origin of edge i + 1, wrapping so the last edge
                // ends at vertex 0.
                int origin = vertices[i].Index;
                int dest = vertices[(i + 1) % count].Index;
                PairEdgeImmediate(heHandles[i], origin, dest);
            }

            return face;
        }

        /// <summary>Adds a wire edge (two half-edges with no face) connecting v0 and v1.</summary>
        public HalfEdgeHandle AddWireEdge(VertexHandle v0, VertexHandle v1)
        {
            // The two halves are twinned to each other directly, so this edge never enters the
            // unpaired map; Next, Prev and Face stay invalid because there is no face ring.
            var he0 = AddHalfEdge();
            var he1 = AddHalfEdge();

            _halfEdges[he0.Index] = new HalfEdgeData
            {
                Origin = v0,
                Twin = he1,
                Next = HalfEdgeHandle.Invalid,
                Prev = HalfEdgeHandle.Invalid,
                Face = FaceHandle.Invalid,
                IsDeleted = false
            };

            _halfEdges[he1.Index] = new HalfEdgeData
            {
                Origin = v1,
                Twin = he0,
                Next = HalfEdgeHandle.Invalid,
                Prev = HalfEdgeHandle.Invalid,
                Face = FaceHandle.Invalid,
                IsDeleted = false
            };

            SetVertexOutgoingIfNeeded(v0, he0);
            SetVertexOutgoingIfNeeded(v1, he1);

            // Returns the half-edge that starts at v0.
            return he0;
        }

        public int GetFaceVertexCount(FaceHandle f)
        {
            // Counts by walking Next from the first half-edge until it comes back; a face with no
            // ring gives 0.
            var first = _faces[f.Index].FirstHalfEdge;
            if (!first.IsValid) return 0;

            int count = 0;
            var current = first;
            do
            {
                count++;
                current = _halfEdges[current.Index].Next;
            }
            while (current != first);

            return count;
        }

        public FaceHandle MergeFaces(FaceHandle f1, FaceHandle f2, HalfEdgeHandle sharedHE)
        {
            // Requires sharedHE to have a twin and to lie between f1 and f2 in either direction,
            // otherwise it throws before changing anything.
            var heData = _halfEdges[sharedHE.Index];
            var twinHE = heData.Twin;
            if (!twinHE.IsValid)
                throw new InvalidOperationException("Cannot merge faces on a boundary edge.");

            var twinData = _halfEdges[twinHE.Index];

            if (!((heData.Face == f1 && twinData.Face == f2) || (heData.Face == f2 && twinData.Face == f1)))
                throw new InvalidOperationException("Shared edge does not connect the specified faces.");

            // The four neighbors are read before any write, since the splice changes their links.
            // Example: f1 ring c→a, a→b (shared), b→c and f2 ring b→a (twin), a→d, d→b. After the
            // splice c→a leads to a→d and d→b leads to b→c, giving the single ring c→a, a→d, d→b,
            // b→c.
            var prevOfShared = heData.Prev;
            var nextOfShared = heData.Next;
            var prevOfTwin = twinData.Prev;
            var nextOfTwin = twinData.Next;

            var prev0Data = _halfEdges[prevOfShared.Index];
            prev0Data.Next = nextOfTwin;
            _halfEdges[prevOfShared.Index] = prev0Data;

            var nextTwinData = _halfEdges[nextOfTwin.Index];
            nextTwinData.Prev = prevOfShared;
            _halfEdges[nextOfTwin.Index] = nextTwinData;

            var prev1Data = _halfEdges[prevOfTwin.Index];
            prev1Data.Next = nextOfShared;
            _halfEdges[prevOfTwin.Index] = prev1Data;

            var nextSharedData = _halfEdges[nextOfShared.Index];
            nextSharedData.Prev = prevOfTwin;
            _halfEdges[nextOfShared.Index] = nextSharedData;

            // The face of sharedHE survives, whichever of f1 and f2 that is; the twin's face is
            // the one removed.
            var survivingFace = heData.Face;
            var mergedFace = twinData.Face;

            // Walks the merged ring from nextOfTwin up to nextOfShared, relabeling half-edges of
            // the removed face; the cap of 1000 steps ends the walk if nextOfShared is never
            // reached.
            var currentHE = nextOfTwin;
            int safety = 1000;
            while (currentHE != nextOfShared && safety-- > 0)
            {
                var heD = _halfEdges[currentHE.Index];
                if (heD.Face == mergedFace)
                {
                    heD.Face = survivingFace;
                    _halfEdges[currentHE.Index] = heD;
                }
                currentHE = heD.Next;
            }

            var faceData = _faces[survivingFace.Index];
            // prevOfShared stays in the merged ring, while the old first half-edge might be
            // sharedHE, which is removed below.
            faceData.FirstHalfEdge = prevOfShared;
            _faces[survivingFace.Index] = faceData;

            // sharedHE starts at v0 and twinHE at v1; their replacements nextOfTwin and
            // nextOfShared start at those same vertices, so each vertex keeps a live outgoing
            // half-edge on the merged face.
            var v0 = heData.Origin;
            var v1 = twinData.Origin;

            FixVertexOutgoing(v0, sharedHE, replacement: nextOfTwin);
            FixVertexOutgoing(v1, twinHE, replacement: nextOfShared);

            // Both halves of the shared edge have twins, so removing them leaves the unpaired map
            // unchanged.
            RemoveHalfEdge(sharedHE);
            RemoveHalfEdge(twinHE);
            RemoveFace(mergedFace);

            return survivingFace;
        }

        private void FixVertexOutgoing(VertexHandle v, HalfEdgeHandle removed, HalfEdgeHandle replacement)
        {
            var vd = _vertices[v.Index];
            // Only a vertex whose outgoing half-edge is the removed one is repointed.
            if (vd.OutgoingHalfEdge == removed)
            {
                vd.OutgoingHalfEdge = replacement;
                _vertices[v.Index] = vd;
            }
        }

        private void SetVertexOutgoingIfNeeded(VertexHandle v, HalfEdgeHandle he)
        {
            var vd = _vertices[v.Index];
            if (!vd.OutgoingHalfEdge.IsValid)
            {
                vd.OutgoingHalfEdge = he;
                _vertices[v.Index] = vd;
            }
        }

        public void PairTwins()
        {
            // Rebuilds twin links for every live half-edge that has none, keeping existing twins.
            // Each half-edge looks for a waiting reverse edge; a match links both and removes the
            // entry, otherwise it waits under its own key. Example: edges 0→1, 1→2 and 1→0 in that
            // order pair the first and third, leaving 1→2 unpaired.
            _unpairedEdgeMap.Clear();
            var fwdEdges = new Dictionary<(int origin, int dest), HalfEdgeHandle>();
            for (int i = 0; i < _halfEdges.Count; i++)
            {
                var he = _halfEdges[i];
                if (he.IsDeleted || he.Twin.IsValid) continue;

                int origin = he.Origin.Index;
                // Next must be valid on every live half-edge without a twin, since the destination
                // comes from it.
                int dest = _halfEdges[he.Next.Index].Origin.Index;
                var key = (origin, dest);
                var twinKey = (dest, origin);

                if (fwdEdges.TryGetValue(twinKey, out HalfEdgeHandle twinHandle))
                {
                    var hHandle = new HalfEdgeHandle(i);
                    var heToSet = _halfEdges[i];
                    heToSet.Twin = twinHandle;
                    _halfEdges[i] = heToSet;

                    var twinHeToSet = _halfEdges[twinHandle.Index];
                    twinHeToSet.Twin = hHandle;
                    _halfEdges[twinHandle.Index] = twinHeToSet;

                    fwdEdges.Remove(twinKey);
                }
                else
                {
                    fwdEdges[key] = new HalfEdgeHandle(i);
                }
            }

            // Leftover boundary edges seed the unpaired map, so later AddTriangle or
            // AddPolygonFace calls can pair against them.
            foreach (var kvp in fwdEdges)
            {
                _unpairedEdgeMap[kvp.Key] = kvp.Value;
            }
        }

        public void SetEdgeBevelWeight(HalfEdgeHandle h, float weight)
        {
            var he = _halfEdges[h.Index];
            he.BevelWeight = weight;
            _halfEdges[h.Index] = he;

            // Edge attributes are written to both halves, so either half-edge reads the same
            // value; a boundary half-edge has only itself to update.
            if (he.Twin.IsValid)
            {
                var twin = _halfEdges[he.Twin.Index];
                twin.BevelWeight = weight;
                _halfEdges[he.Twin.Index] = twin;
            }
        }

        /// <summary>
        /// Reads only this half-edge; the setter keeps the twin in step.
        /// </summary>
        public float GetEdgeBevelWeight(HalfEdgeHandle h) => _halfEdges[h.Index].BevelWeight;

        public void SetEdgeSharp(HalfEdgeHandle h, bool sharp)
        {
            var he = _halfEdges[h.Index];
            he.IsSharp = sharp;
            _halfEdges[h.Index] = he;

            if (he.Twin.IsValid)
            {
                var twin = _halfEdges[he.Twin.Index];
                twin.IsSharp = sharp;
                _halfEdges[he.Twin.Index] = twin;
            }
        }

        public void SetEdgeSeam(HalfEdgeHandle h, bool seam)
        {
            var he = _halfEdges[h.Index];
            he.IsSeam = seam;
            _halfEdges[h.Index] = he;

            if (he.Twin.IsValid)
            {
                var twin = _halfEdges[he.Twin.Index];
                twin.IsSeam = seam;
                _halfEdges[he.Twin.Index] = twin;
            }
        }

        // ── Loop Normals ────────────────────────────────────────────────

        /// <summary>Sets a custom normal for this half-edge loop (exclusive loop, not shared with twin).</summary>
        public void SetLoopNormal(HalfEdgeHandle he, Vector3 normal)
        {
            // Loop data belongs to one half-edge, that is one face corner at its origin vertex, so
            // the twin is left unchanged.
            var data = _halfEdges[he.Index];
            data.Normal = normal;
            data.HasLoopNormal = true;
            _halfEdges[he.Index] = data;
        }

        /// <summary>Gets the loop normal, falling back to the vertex normal if no custom loop normal is set.</summary>
        public Vector3 GetLoopNormal(HalfEdgeHandle he)
        {
            var data = _halfEdges[he.Index];
            // Without a custom normal, the origin vertex's normal is returned.
            return data.HasLoopNormal ? data.Normal : _vertices[data.Origin.Index].Normal;
        }

        /// <summary>Clears the custom loop normal, reverting to the vertex normal.</summary>
        public void ClearLoopNormal(HalfEdgeHandle he)
        {
            var data = _halfEdges[he.Index];
            data.HasLoopNormal = false;
            // Normal is reset to zero as well, the value a fresh half-edge starts with.
            data.Normal = Vector3.zero;
            _halfEdges[he.Index] = data;
        }

        // ── Loop UVs ────────────────────────────────────────────────────

        /// <summary>Initializes UV channel arrays on all loops for the specified UV channel count.</summary>
        public void InitializeUVLayers(int layerCount)
        {
            // The count is stored before the early return, so a count of zero or less records no
            // layers and allocates nothing.
            _uvLayerCount = layerCount;
            if (layerCount <= 0) return;

            for (int i = 0; i < _halfEdges.Count; i++)
            {
                var he = _halfEdges[i];
                if (!he.IsDeleted)
                {
                    // Arrays of a different length are replaced by new zeroed ones, losing their
                    // stored UVs; arrays of the right length are kept. Deleted slots and
                    // half-edges added after this call get no array here.
                    if (he.UVs == null || he.UVs.Length != layerCount)
                        he.UVs = new Vector2[layerCount];
                    _halfEdges[i] = he;
                }
            }
        }

        /// <summary>Sets the UV coordinates for a specific loop and UV channel.</summary>
        public void SetLoopUV(HalfEdgeHandle he, int layerIndex, Vector2 uv)
        {
            var data = _halfEdges[he.Index];
            // A missing or too-short array is regrown to UVLayerCount with its old values copied,
            // so in that case layerIndex must be below UVLayerCount.
            if (data.UVs == null || data.UVs.Length <= layerIndex)
            {
                var newArr = new Vector2[_uvLayerCount];
                if (data.UVs != null)
                    Array.Copy(data.UVs, newArr, data.UVs.Length);
                data.UVs = newArr;
            }
            data.UVs[layerIndex] = uv;
            _halfEdges[he.Index] = data;
        }

        /// <summary>Gets the UV coordinates for a specific loop and UV channel.</summary>
        public Vector2 GetLoopUV(HalfEdgeHandle he, int layerIndex)
        {
            var data = _halfEdges[he.Index];
            // Missing data reads as (0, 0) instead of throwing.
            if (data.UVs == null || layerIndex >= data.UVs.Length) return Vector2.zero;
            return data.UVs[layerIndex];
        }

        private void EnsureLoopUVs(HalfEdgeHandle he)
        {
            // Grows the array to UVLayerCount and keeps stored values; unlike SetLoopUV it writes
            // no coordinate and does nothing when no layers are set.
            if (_uvLayerCount <= 0) return;
            var data = _halfEdges[he.Index];
            if (data.UVs == null || data.UVs.Length < _uvLayerCount)
            {
                var newArr = new Vector2[_uvLayerCount];
                if (data.UVs != null)
                    Array.Copy(data.UVs, newArr, data.UVs.Length);
                data.UVs = newArr;
                _halfEdges[he.Index] = data;
            }
        }

        // ── Loop Vertex Colors ──────────────────────────────────────────

        /// <summary>Initializes vertex color channel arrays on all loops for the specified channel count.</summary>
        public void InitializeColorLayers(int layerCount)
        {
            // Same scheme as InitializeUVLayers, for Color32 layers.
            _colorLayerCount = layerCount;
            if (layerCount <= 0) return;

            for (int i = 0; i < _halfEdges.Count; i++)
            {
                var he = _halfEdges[i];
                if (!he.IsDeleted)
                {
                    if (he.Colors == null || he.Colors.Length != layerCount)
                        he.Colors = new Color32[layerCount];
                    _halfEdges[i] = he;
                }
            }
        }

        /// <summary>Sets the vertex color for a specific loop and color channel.</summary>
        public void SetLoopColor(HalfEdgeHandle he, int layerIndex, Color32 color)
        {
            var data = _halfEdges[he.Index];
            // Grows like SetLoopUV, to ColorLayerCount.
            if (data.Colors == null || data.Colors.Length <= layerIndex)
            {
                var newArr = new Color32[_colorLayerCount];
                if (data.Colors != null)
                    Array.Copy(data.Colors, newArr, data.Colors.Length);
                data.Colors = newArr;
            }
            data.Colors[layerIndex] = color;
            _halfEdges[he.Index] = data;
        }

        /// <summary>Gets the vertex color for a specific loop and color channel.</summary>
        public Color32 GetLoopColor(HalfEdgeHandle he, int layerIndex)
        {
            var data = _halfEdges[he.Index];
            // Missing color data reads as opaque white.
            if (data.Colors == null || layerIndex >= data.Colors.Length) return new Color32(255, 255, 255, 255);
            return data.Colors[layerIndex];
        }

        private void EnsureLoopColors(HalfEdgeHandle he)
        {
            // Same growth rule as EnsureLoopUVs, for colors.
            if (_colorLayerCount <= 0) return;
            var data = _halfEdges[he.Index];
            if (data.Colors == null || data.Colors.Length < _colorLayerCount)
            {
                var newArr = new Color32[_colorLayerCount];
                if (data.Colors != null)
                    Array.Copy(data.Colors, newArr, data.Colors.Length);
                data.Colors = newArr;
                _halfEdges[he.Index] = data;
            }
        }

        public void RemoveHalfEdge(HalfEdgeHandle h)
        {
            // Unregistering comes first because it reads the half-edge's origin and Next while it
            // is still live; once IsDeleted is set it would skip the entry.
            UnregisterUnpairedEdge(h);

            var he = _halfEdges[h.Index];
            // Links stored in the entry are not cleared; the slot index goes onto the free stack
            // for reuse.
            he.IsDeleted = true;
            _halfEdges[h.Index] = he;
            _freeHalfEdges.Push(h.Index);
        }

        public void RemoveVertex(VertexHandle v)
        {
            // Only flags the vertex; half-edges using it as origin are not changed.
            var vd = _vertices[v.Index];
            vd.IsDeleted = true;
            _vertices[v.Index] = vd;
            _freeVertices.Push(v.Index);
        }

        public void RemoveFace(FaceHandle f)
        {
            // Only flags the face; its half-edges keep pointing at it.
            var fd = _faces[f.Index];
            fd.IsDeleted = true;
            _faces[f.Index] = fd;
            _freeFaces.Push(f.Index);
        }

        public VertexHandle GetDestination(HalfEdgeHandle h)
        {
            // The destination is the origin of the next half-edge in the face ring, so Next must
            // be valid.
            return _halfEdges[_halfEdges[h.Index].Next.Index].Origin;
        }

        public (VertexHandle v0, VertexHandle v1) GetEdgeVertices(HalfEdgeHandle h)
        {
            var he = _halfEdges[h.Index];
            var dest = GetDestination(h);
            return (he.Origin, dest);
        }

        public (FaceHandle, FaceHandle) GetEdgeFaces(HalfEdgeHandle h)
        {
            var he = _halfEdges[h.Index];
            // A half-edge with no twin is on the boundary, so the second face is Invalid.
            FaceHandle other = he.Twin.IsValid ? _halfEdges[he.Twin.Index].Face : FaceHandle.Invalid;
            return (he.Face, other);
        }

        public bool IsBoundaryEdge(HalfEdgeHandle h)
        {
            var he = _halfEdges[h.Index];
            return !he.Twin.IsValid;
        }

        public IEnumerable<HalfEdgeHandle> GetFaceHalfEdges(FaceHandle f)
        {
            // Lazily walks the Next ring from FirstHalfEdge; a face with no ring yields nothing.
            var first = _faces[f.Index].FirstHalfEdge;
            if (!first.IsValid) yield break;

            var current = first;
            do
            {
                yield return current;
                current = _halfEdges[current.Index].Next;
            }
            while (current != first);
        }

        public List<VertexHandle> GetFaceVertices(FaceHandle f)
        {
            var verts = new List<VertexHandle>();
            foreach (var heH in GetFaceHalfEdges(f))
            {
                verts.Add(_halfEdges[heH.Index].Origin);
            }
            return verts;
        }

        public IEnumerable<HalfEdgeHandle> GetVertexOutgoing(VertexHandle v)
        {
            // Rotates around v: the Prev of an outgoing half-edge ends at v, so its twin starts at
            // v and is the next outgoing one. If the fan closes, the walk comes back to first.
            var first = _vertices[v.Index].OutgoingHalfEdge;
            if (!first.IsValid) yield break;

            var current = first;
            bool hitBoundary = false;
            do
            {
                yield return current;

                var prev = _halfEdges[current.Index].Prev;
                if (!prev.IsValid) { hitBoundary = true; break; }
                var twin = _halfEdges[prev.Index].Twin;
                if (!twin.IsValid) { hitBoundary = true; break; }
                current = twin;
            }
            while (current != first);

            // Leaving the loop through a break means a boundary was hit and not that the fan
            // closed.
            if (hitBoundary)
            {
                // Sweeps the other way from first: the twin of an outgoing half-edge ends at v, so
                // its Next leaves v again. This reaches the outgoing half-edges on the far side of
                // the boundary, stopping at the next boundary or on returning to first.
                current = first;
                var twinOfFirst = _halfEdges[current.Index].Twin;
                while (twinOfFirst.IsValid)
                {
                    var next = _halfEdges[twinOfFirst.Index].Next;
                    if (next == first) break;
                    yield return next;
                    twinOfFirst = _halfEdges[next.Index].Twin;
                }
            }
        }

        public HalfEdgeHandle FindHalfEdge(VertexHandle origin, VertexHandle dest)
        {
            // Linear in the number of edges around origin; returns the first half-edge whose
            // destination matches, or Invalid when none does.
            foreach (var heH in GetVertexOutgoing(origin))
            {
                if (GetDestination(heH) == dest)
                    return heH;
            }
            return HalfEdgeHandle.Invalid;
        }

        public IEnumerable<HalfEdgeHandle> AllHalfEdges()
        {
            // Each All enumerator skips deleted slots and builds handles from list indices.
            for (int i = 0; i < _halfEdges.Count; i++)
            {
                if (!_halfEdges[i].IsDeleted)
                    yield return new HalfEdgeHandle(i);
            }
        }

        public IEnumerable<VertexHandle> AllVertices()
        {
            for (int i = 0; i < _vertices.Count; i++)
            {
                if (!_vertices[i].IsDeleted)
                    yield return new VertexHandle(i);
            }
        }

        public IEnumerable<FaceHandle> AllFaces()
        {
            for (int i = 0; i < _faces.Count; i++)
            {
                if (!_faces[i].IsDeleted)
                    yield return new FaceHandle(i);
            }
        }

        public IEnumerable<HalfEdgeHandle> AllEdges()
        {
            for (int i = 0; i < _halfEdges.Count; i++)
            {
                var he = _halfEdges[i];
                if (he.IsDeleted) continue;
                // Yields one half-edge per edge: the lower index of a twin pair, or the half-edge
                // itself when it has no twin. Example: twins 4 and 9 yield only 4.
                if (!he.Twin.IsValid || i < he.Twin.Index)
                    yield return new HalfEdgeHandle(i);
            }
        }

        public void SetOriginalVertexMapping(Dictionary<int, VertexHandle> mapping)
        {
            // Keeps the dictionary passed in, so later changes the caller makes to it are seen
            // here.
            _originalToWelded = mapping;
        }

        public Dictionary<int, VertexHandle> GetOriginalVertexMapping() => _originalToWelded;

        public VertexHandle ResolveOriginalVertex(int originalIndex)
        {
            // Returns Invalid when no mapping was set or the index is not in it.
            if (_originalToWelded != null && _originalToWelded.TryGetValue(originalIndex, out VertexHandle welded))
                return welded;
            return VertexHandle.Invalid;
        }

        public List<string> Validate()
        {
            // Collects one message per broken link instead of stopping at the first.
            var issues = new List<string>();

            for (int i = 0; i < _halfEdges.Count; i++)
            {
                var he = _halfEdges[i];
                if (he.IsDeleted) continue;

                var h = new HalfEdgeHandle(i);

                // Twin links must be symmetric and point at a live half-edge.
                if (he.Twin.IsValid)
                {
                    var twinData = _halfEdges[he.Twin.Index];
                    if (twinData.IsDeleted)
                        issues.Add($"HalfEdge {i}: twin {he.Twin.Index} is deleted");
                    else if (twinData.Twin != h)
                        issues.Add($"HalfEdge {i}: twin's twin is {twinData.Twin.Index}, expected {i}");
                }

                // Next and Prev must be each other's inverse, checked from both sides.
                if (he.Next.IsValid)
                {
                    var nextData = _halfEdges[he.Next.Index];
                    if (nextData.IsDeleted)
                        issues.Add($"HalfEdge {i}: next {he.Next.Index} is deleted");
                    else if (nextData.Prev != h)
                        issues.Add($"HalfEdge {i}: next's prev is {nextData.Prev.Index}, expected {i}");
                }

                if (he.Prev.IsValid)
                {
                    var prevData = _halfEdges[he.Prev.Index];
                    if (prevData.IsDeleted)
                        issues.Add($"HalfEdge {i}: prev {he.Prev.Index} is deleted");
                    else if (prevData.Next != h)
                        issues.Add($"HalfEdge {i}: prev's next is {prevData.Next.Index}, expected {i}");
                }

                if (he.Face.IsValid)
                {
                    // Follows Next for at most 100 steps trying to return to h; reaching an
                    // invalid Next ends the walk without a report, while using up all steps is
                    // reported as an open loop.
                    var current = he.Next;
                    int remainingVisits = 100;
                    while (current != h && remainingVisits-- > 0)
                    {
                        if (!current.IsValid) break;
                        current = _halfEdges[current.Index].Next;
                    }
                    if (remainingVisits <= 0)
                        issues.Add($"HalfEdge {i}: face loop does not close (infinite loop)");
                }
            }

            return issues;
        }

        /// <summary>
        /// Runs the full Validate pass and discards the messages.
        /// </summary>
        public bool IsValid() => Validate().Count == 0;
    }
}

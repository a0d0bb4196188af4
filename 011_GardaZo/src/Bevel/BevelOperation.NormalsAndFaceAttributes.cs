/*
 * Supporting steps for a bevel operation on a half-edge mesh. The code tests whether two
 * half-edges meet through a shared or neighbouring face, records how many selected edges touch
 * each vertex, and builds columns of intermediate profile vertices at the ends of beveled edges.
 * It also assigns loop normals to new edge-strip and vertex-cap faces, sets face strength and
 * material, reattaches wire edges to the new boundary, copies seam and sharp flags onto strip
 * ends, and detects the weld-cross case. Most steps share the same structures: the bevel edge and
 * bevel vertex lists, the global bound-vertex list, and the map from mesh vertex index to bevel
 * vertex index. Each bevel vertex reaches its bound vertices through FirstBoundVertIndex and
 * BoundVertCount. The normal and strength passes classify faces with GetFaceKind, and the normal
 * pass also reads the instance's _longTagHalfEdges set.
 */
using System;
using System.Collections.Generic;
using GardaZo.API;
using GardaZo.Bevel.Profile;
using GardaZo.Bevel.VMesh;
using GardaZo.Conversion;
using GardaZo.DataStructures;
using GardaZo.Math;
using UnityEngine;

namespace GardaZo.Bevel
{
    public partial class BevelOperation {
        /// <summary>
        /// Returns true when any face on either side of he1 is the same face as any face on either
        /// side of he2. It checks four pairs in turn: he1 face with he2 face, he1-twin face with
        /// he2 face, he1-twin face with he2-twin face, and he1 face with he2-twin face. Faces are
        /// compared by Index, and every comparison first requires both faces to be valid, so
        /// boundary half-edges with no face never match.
        /// </summary>
        private static bool EdgesShareFaceAtVert(HalfEdgeMesh mesh, HalfEdgeHandle he1, HalfEdgeHandle he2)
{
    if (!he1.IsValid || !he2.IsValid) return false;
    var h1 = mesh.GetHalfEdge(he1);
    var h2 = mesh.GetHalfEdge(he2);
    // Direct face match
    if (h1.Face.IsValid && h2.Face.IsValid && h1.Face.Index == h2.Face.Index) return true;
    // Cross-face: twin of he1's face matches he2's face, etc.
    if (h1.Twin.IsValid)
    {
        var tw1Face = mesh.GetHalfEdge(h1.Twin).Face;
        if (tw1Face.IsValid && h2.Face.IsValid && tw1Face.Index == h2.Face.Index) return true;
        if (h2.Twin.IsValid)
        {
            // Reached only when he1 has a twin, so the twin-against-twin comparison is skipped for
            // a boundary he1.
            var tw2Face = mesh.GetHalfEdge(h2.Twin).Face;
            if (tw1Face.IsValid && tw2Face.IsValid && tw1Face.Index == tw2Face.Index) return true;
        }
    }
    if (h2.Twin.IsValid)
    {
        var tw2Face = mesh.GetHalfEdge(h2.Twin).Face;
        if (h1.Face.IsValid && tw2Face.IsValid && h1.Face.Index == tw2Face.Index) return true;
    }
    return false;
}

        /// <summary>
/// Check if two edges are neighbours within the face of he1 or the face
/// of its twin.
/// </summary>
private static bool EdgesFaceConnectedAtVert(HalfEdgeMesh mesh, HalfEdgeHandle he1, HalfEdgeHandle he2)
{
    if (!he1.IsValid || !he2.IsValid) return false;
    // Testing he2's twin as well makes the result the same whichever direction of he2's edge is
    // passed in.
    var twH2 = mesh.GetHalfEdge(he2).Twin;

    // Check faces of he1
    var h1 = mesh.GetHalfEdge(he1);
    if (h1.Face.IsValid)
    {
        // A match on Prev or Next means he2, or its twin, sits directly before or after some
        // half-edge in this face's loop.
        foreach (var neigh in mesh.GetFaceHalfEdges(h1.Face))
        {
            var n = mesh.GetHalfEdge(neigh);
            // neigh is a sibling half-edge in the same face
            if (n.Prev == he2 || n.Next == he2) return true;
            if (twH2.IsValid) { if (n.Prev == twH2 || n.Next == twH2) return true; }
        }
    }
    // Check faces of twin of he1
    if (h1.Twin.IsValid)
    {
        // Repeats the same neighbour test in the face on the other side of he1, if that face
        // exists.
        var twin1 = mesh.GetHalfEdge(h1.Twin);
        if (twin1.Face.IsValid)
        {
            foreach (var neigh in mesh.GetFaceHalfEdges(twin1.Face))
            {
                var n = mesh.GetHalfEdge(neigh);
                if (n.Prev == he2 || n.Next == he2) return true;
                if (twH2.IsValid) { if (n.Prev == twH2 || n.Next == twH2) return true; }
            }
        }
    }
    return false;
}

        // =============================================================================
        //  Helpers
        // =============================================================================

        private void RegisterVertex(
    Dictionary<int, BevelVertex> vertexMap,
    Dictionary<int, List<int>> vertexEdgeIndices,
    VertexHandle vertex, int edgeIdx,
    HalfEdgeMesh mesh, BevelParams parameters)
{
    // The per-vertex list of selected edge indices is created the first time a vertex is seen. A
    // repeated edge index would be appended again, not removed as a duplicate.
    if (!vertexEdgeIndices.TryGetValue(vertex.Index, out var edgeIndices))
    {
        edgeIndices = new List<int>();
        vertexEdgeIndices[vertex.Index] = edgeIndices;
    }
    edgeIndices.Add(edgeIdx);

    // On first registration the vertex starts as terminal, with one selected edge. Its
    // bound-vertex and VMesh indices are still unset (-1, count 0) until later phases fill them.
    if (!vertexMap.ContainsKey(vertex.Index))
    {
        vertexMap[vertex.Index] = new BevelVertex
        {
            OriginalVertex = vertex,
            Position = mesh.GetVertex(vertex).Position,
            SelectedEdgeCount = 1,
            FirstBoundVertIndex = -1,
            BoundVertCount = 0,
            InnerMiterType = parameters.InnerMiterType,
            OuterMiterType = parameters.OuterMiterType,
            IsTerminal = true,
            IsJunction = false,
            VMeshIndex = -1,
            Index = -1,
        };
    }
    else
    {
        // BevelVertex is a struct (it is used as BevelVertex? below), so the indexer returns a
        // copy and the write-back on the last line is required. Example: a second edge at the same
        // vertex gives SelectedEdgeCount 2, IsTerminal false and IsJunction true.
        var bv = vertexMap[vertex.Index];
        bv.SelectedEdgeCount++;
        bv.IsTerminal = bv.SelectedEdgeCount == 1;
        bv.IsJunction = bv.SelectedEdgeCount >= 2;
        vertexMap[vertex.Index] = bv;
    }
}
/// <summary>
/// Gathers every face touching the affected vertices by walking each vertex's outgoing half-edges.
/// The HashSet drops faces reached from several vertices, and half-edges with no face are skipped.
/// </summary>
private static HashSet<FaceHandle> CollectAllFacesAtVertices(HalfEdgeMesh mesh, HashSet<int> affectedVertices)
{
    var faces = new HashSet<FaceHandle>();
    foreach (int vi in affectedVertices)
    {
        var v = new VertexHandle(vi);
        foreach (var he in mesh.GetVertexOutgoing(v))
        {
            var heData = mesh.GetHalfEdge(he);
            if (heData.Face.IsValid) faces.Add(heData.Face);
        }
    }
    return faces;
}
// =============================================================================
//  Phase 3b — Pre-compute terminal profile columns
// =============================================================================
//
// For each terminal edge endpoint (V0 and V1), create intermediate vertices
// along the profile curve from bound_v0 to bound_v1.
//
private Dictionary<long, VertexHandle[]> PreComputeTerminalProfileColumns(
    HalfEdgeMesh mesh,
    List<BevelEdge> bevelEdges,
    List<BevelVertex> bevelVertices,
    List<BoundVert> globalBoundVerts,
    Dictionary<int, int> vertIdxToBevelIdx,
    ProfileCurve profile,
    int segments,
    List<(int bevelIdx, VMeshData vmeshData)> vmeshDataList)
{
    var columns = new Dictionary<long, VertexHandle[]>();
    // With one segment or fewer there are no interior profile points, so an empty map is returned
    // and no vertices are added.
    if (segments <= 1) return columns;

    // Both ends of every bevel edge are tried. Each column is stored under EdgeVertKey(edge index,
    // vertex index), so the two ends do not collide.
    foreach (var edge in bevelEdges)
    {
        CreateTerminalColumn(mesh, edge, edge.V0, bevelVertices, globalBoundVerts,
            vertIdxToBevelIdx, profile, segments, columns, vmeshDataList);
        CreateTerminalColumn(mesh, edge, edge.V1, bevelVertices, globalBoundVerts,
            vertIdxToBevelIdx, profile, segments, columns, vmeshDataList);
    }
    return columns;
}

/// <summary>
/// Create a profile column for one end of an edge.
/// </summary>
private void CreateTerminalColumn(
    HalfEdgeMesh mesh,
    BevelEdge edge, VertexHandle vertex,
    List<BevelVertex> bevelVertices,
    List<BoundVert> globalBoundVerts,
    Dictionary<int, int> vertIdxToBevelIdx,
    ProfileCurve profile, int segments,
    Dictionary<long, VertexHandle[]> columns,
    List<(int bevelIdx, VMeshData vmeshData)> vmeshDataList)
{
    // Ends whose vertex was not beveled get no column.
    if (!vertIdxToBevelIdx.TryGetValue(vertex.Index, out int bevelIdx)) return;
    var bv = bevelVertices[bevelIdx];

    // Skip if VMesh boundary column handles this
    if (bv.VMeshIndex >= 0 && bv.VMeshIndex < vmeshDataList.Count)
    {
        // When this vertex's VMesh already has a boundary column for this edge, that column is
        // used instead, and building another would add duplicate vertices.
        var vmeshData = vmeshDataList[bv.VMeshIndex].Item2;
        if (vmeshData.EdgeBoundaryColumns != null &&
            vmeshData.EdgeBoundaryColumns.ContainsKey(edge.Index))
            return;
    }

    // Side 0 and side 1 bound vertices at this end of the edge. A negative result means one could
    // not be found, and then no column is made.
    int boundVIdx0 = FindBoundVert(edge, vertex, 0, bevelVertices, globalBoundVerts, vertIdxToBevelIdx);
    int boundVIdx1 = FindBoundVert(edge, vertex, 1, bevelVertices, globalBoundVerts, vertIdxToBevelIdx);
    if (boundVIdx0 < 0 || boundVIdx1 < 0) return;

    Vector3 p0 = globalBoundVerts[boundVIdx0].Position;
    Vector3 p1 = globalBoundVerts[boundVIdx1].Position;

    // The column holds segments + 1 entries. Its two ends reuse the existing bound mesh vertices,
    // and only indices 1 to segments - 1 get new vertices. For example, segments = 3 keeps col[0]
    // and col[3] and adds col[1] and col[2].
    var col = new VertexHandle[segments + 1];
    col[0] = globalBoundVerts[boundVIdx0].MeshVertex;
    col[segments] = globalBoundVerts[boundVIdx1].MeshVertex;

    // ---- Compute original edge midpoint and mesh normal ----
    Vector3 V0pos = mesh.GetVertex(edge.V0).Position;
    Vector3 V1pos = mesh.GetVertex(edge.V1).Position;
    // edgeMid is the point ProjectToEdge gives from the original edge line and the two bound
    // positions. It serves as the middle control point of the profile mapping.
    Vector3 edgeMid = GeometryMath.ProjectToEdge(V0pos, V1pos, p0, p1);

    bool hasCurve = false;
    Vector3 curveNormal = Vector3.zero;
    Vector3 edgeDir = Vector3.zero;

    Vector3 v1disp = edgeMid - p0;
    Vector3 v2disp = edgeMid - p1;
    // The curve plane needs both offsets to be non-zero and the three points to be non-collinear.
    // The -0.9994 dot limit rejects directions more than about 178 degrees apart, and the
    // cross-product check rejects parallel ones. Otherwise hasCurve stays false and a fallback
    // mapping is used.
    if (v1disp.sqrMagnitude > 1e-12f && v2disp.sqrMagnitude > 1e-12f)
    {
        Vector3 v1 = v1disp.normalized;
        Vector3 v2 = v2disp.normalized;
        if (Vector3.Dot(v1, v2) > -0.9994f)
        {
            Vector3 cross3 = Vector3.Cross(v1, v2);
            if (cross3.sqrMagnitude > 1e-12f)
            {
                curveNormal = cross3.normalized;
                edgeDir = edge.Direction;
                hasCurve = true;
            }
        }
    }

    // ---- Compute arc center + radius ----
    Vector3 centerFull = GeometryMath.FilletArcCenter(
        mesh.GetVertex(vertex).Position,
        edge.FaceLeftNormal, edge.FaceRightNormal,
        edge.Direction, edge.Offset);
    // Fallback arc: unit start and end directions from the fillet centre at this vertex, with the
    // radius taken as the distance from the centre to p0.
    Vector3 diff = p0 - centerFull;
    Vector3 arcStart = diff.normalized;
    diff = p1 - centerFull;
    Vector3 arcEnd = diff.normalized;
    float radius = Vector3.Distance(p0, centerFull);

    float angle = GeometryMath.AngleBetween(edge.FaceLeftNormal, edge.FaceRightNormal);
    // Face normals within 0.0001 rad of parallel or anti-parallel make the ends coplanar, so the
    // profile becomes a straight line between p0 and p1.
    bool isFlat = angle < 0.0001f || angle > Mathf.PI - 0.0001f;

    // t runs strictly between 0 and 1. For segments = 4 it takes 0.25, 0.5 and 0.75. The placement
    // is chosen in priority order: straight lerp when flat, then the curve-plane mapping, then the
    // circular arc when the radius exceeds 1e-6, then lerp again.
    for (int j = 1; j < segments; j++)
    {
        float t = (float)j / segments;
        Vector3 w;

        if (isFlat)
        {
            w = Vector3.Lerp(p0, p1, t);
        }
        else
        {
            var v = profile.Evaluate(t);
            if (hasCurve)
            {
                w = ProfileCurve.MapToWorldBlender(v, p0, edgeMid, p1, p0, curveNormal, edgeDir);
            }
            else if (radius > 1e-6f)
            {
                w = ProfileCurve.MapToWorld(v, centerFull, arcStart, arcEnd, radius);
            }
            else
            {
                w = Vector3.Lerp(p0, p1, t);
            }
        }

        // Each interior point becomes a new mesh vertex, so calling this twice for the same edge
        // end would add a second set.
        col[j] = mesh.AddVertex(w);
    }

    columns[EdgeVertKey(edge.Index, vertex.Index)] = col;
}
internal void ComputeHardenedNormals(
    HalfEdgeMesh mesh,
    List<BevelEdge> bevelEdges,
    List<BoundVert> globalBoundVerts,
    HashSet<FaceHandle> originalAffectedFaces)
{
    // If no loop normals, mark original boundary as sharp first
    bool hasLoopNormals = false;
    // The scan stops at the first live half-edge that already carries a loop normal. Only when
    // none exists does BevelEdgesSharpBoundary run before the normals are averaged.
    foreach (var he in mesh.AllHalfEdges())
    {
        var heData = mesh.GetHalfEdge(he);
        if (!heData.IsDeleted && heData.HasLoopNormal)
        {
            hasLoopNormals = true;
            break;
        }
    }
    if (!hasLoopNormals)
    {
        // Fall back: mark all edge-face boundary edges as sharp
        BevelEdgesSharpBoundary(mesh);
    }

    // Compute vertex-average normals first
    MeshConverter.ComputeAllVertexNormals(mesh);

    // For non-smooth ("sharp") bevel faces, assign specific loop normals
    foreach (var fh in mesh.AllFaces())
    {
        var face = mesh.GetFace(fh);
        if (face.IsDeleted) continue;
        var kind = GetFaceKind(fh);
        // Only edge-strip and vertex-cap faces receive explicit loop normals. Faces of every other
        // kind are left untouched by this loop.
        if (kind != FaceKind.Edge && kind != FaceKind.Vert) continue;

        var loopHalfEdges = mesh.GetFaceHalfEdges(fh);
        foreach (var he in loopHalfEdges)
        {
            var heData = mesh.GetHalfEdge(he);
            var vert = heData.Origin;

            // Find the neighbors of this corner in the face
            var prevHe = heData.Prev;

            FaceHandle neighFace = FaceHandle.Invalid;
            HalfEdgeHandle neighHalfEdge = HalfEdgeHandle.Invalid;
            // neighFace lies across the half-edge that ends at this corner. neighHalfEdge is that
            // half-edge's twin, which starts at this corner's vertex. neighFace may be invalid on
            // a boundary, and neighKind then becomes None.
            var prevData = mesh.GetHalfEdge(prevHe);
            if (prevData.Twin.IsValid)
            {
                neighFace = mesh.GetHalfEdge(prevData.Twin).Face;
                neighHalfEdge = prevData.Twin;
            }

            FaceHandle neighFace2 = FaceHandle.Invalid;
            HalfEdgeHandle neighHalfEdge2 = HalfEdgeHandle.Invalid;
            // neighFace2 lies across the outgoing half-edge. neighHalfEdge2 is the twin's Next,
            // which also starts at this corner's vertex, inside neighFace2.
            if (heData.Twin.IsValid)
            {
                var twData = mesh.GetHalfEdge(heData.Twin);
                if (twData.Face.IsValid)
                {
                    neighFace2 = twData.Face;
                    neighHalfEdge2 = twData.Next;
                }
            }

            FaceKind neighKind = neighFace.IsValid ? GetFaceKind(neighFace) : FaceKind.None;
            FaceKind neighKind2 = neighFace2.IsValid ? GetFaceKind(neighFace2) : FaceKind.None;

            // Determine normal assignment based on face kind
            Vector3? assignedNormal = null;

            // prevIsLong tests he itself, while prevIsLong2 below tests prevHe; both look up
            // membership in _longTagHalfEdges.
            bool prevIsLong = _longTagHalfEdges.Contains(he.Index);

            // The branches are tested in order, so only the first matching neighbour decides. When
            // neighFace2 is an edge face whose neighHalfEdge2 is not long-tagged, no normal is
            // assigned and the Recon rules are never reached. Averaging two unit normals such as
            // (0,1,0) and (1,0,0) gives about (0.707, 0.707, 0).
            if (kind == FaceKind.Edge)
            {
                bool prevIsLong2 = _longTagHalfEdges.Contains(prevHe.Index);
                // Edge bevel strip faces:
                if (neighKind == FaceKind.Edge && prevIsLong)
                {
                    // Blend normals with the neighboring edge face
                    var neighF = mesh.GetFace(neighFace);
                    var faceNormal1 = face.Normal;
                    var faceNormal2 = neighF.Normal;
                    assignedNormal = (faceNormal1 + faceNormal2).normalized;
                }
                else if (neighKind2 == FaceKind.Edge)
                {
                    if (neighHalfEdge2.IsValid && _longTagHalfEdges.Contains(neighHalfEdge2.Index))
                    {
                        var neighF = mesh.GetFace(neighFace2);
                        var faceNormal1 = face.Normal;
                        var faceNormal2 = neighF.Normal;
                        assignedNormal = (faceNormal1 + faceNormal2).normalized;
                    }
                }
                else if (neighKind == FaceKind.Recon && prevIsLong)
                {
                    // Blend with the adjacent original face
                    assignedNormal = mesh.GetFace(neighFace).Normal;
                }
                else if (neighKind2 == FaceKind.Recon && prevIsLong2)
                {
                    assignedNormal = mesh.GetFace(neighFace2).Normal;
                }
            }
            else if (kind == FaceKind.Vert)
            {
                // Vertex cap faces:
                if (neighKind == FaceKind.Vert && neighKind2 == FaceKind.Vert)
                {
                    // A cap corner between two other cap faces keeps the smooth vertex-averaged
                    // normal.
                    assignedNormal = mesh.GetVertex(vert).Normal;
                }
                else if (neighKind == FaceKind.Recon)
                {
                    // Blend with adjacent original face
                    assignedNormal = mesh.GetFace(neighFace).Normal;
                }
                else if (neighKind2 == FaceKind.Recon)
                {
                    assignedNormal = mesh.GetFace(neighFace2).Normal;
                }
                else
                {
                    // Check cross-face connections
                    FaceKind crossKind1 = FaceKind.None;
                    Vector3 crossNormal1 = Vector3.zero;
                    FaceKind crossKind2 = FaceKind.None;
                    Vector3 crossNormal2 = Vector3.zero;

                    // Looks one face further around the vertex. pd.Prev ends at this vertex inside
                    // neighFace, and its twin's face is the next face beyond neighFace.
                    if (neighHalfEdge.IsValid)
                    {
                        var pd = mesh.GetHalfEdge(neighHalfEdge);
                        var ppd = mesh.GetHalfEdge(pd.Prev);
                        if (ppd.Twin.IsValid)
                        {
                            var ptd = mesh.GetHalfEdge(ppd.Twin);
                            if (ptd.Face.IsValid)
                            {
                                crossKind1 = GetFaceKind(ptd.Face);
                                crossNormal1 = mesh.GetFace(ptd.Face).Normal;
                            }
                        }
                    }
                    if (neighHalfEdge2.IsValid)
                    {
                        // On the other side, the twin of neighHalfEdge2 reaches the face beyond
                        // neighFace2 around the same vertex.
                        var nd = mesh.GetHalfEdge(neighHalfEdge2);
                        if (nd.Twin.IsValid)
                        {
                            var ntd = mesh.GetHalfEdge(nd.Twin);
                            if (ntd.Face.IsValid)
                            {
                                crossKind2 = GetFaceKind(ntd.Face);
                                crossNormal2 = mesh.GetFace(ntd.Face).Normal;
                            }
                        }
                    }

                    // An edge face followed by a reconstructed face copies that face's normal. An
                    // edge face with an edge face beyond it averages the two, provided the other
                    // neighbour is a cap face. Any other combination leaves the corner unassigned.
                    if (neighKind == FaceKind.Edge && crossKind1 == FaceKind.Recon)
                    {
                        assignedNormal = crossNormal1;
                    }
                    else if (neighKind == FaceKind.Edge && neighKind2 == FaceKind.Vert && crossKind1 == FaceKind.Edge)
                    {
                        assignedNormal = (mesh.GetFace(neighFace).Normal + crossNormal1).normalized;
                    }
                    else if (neighKind2 == FaceKind.Edge && neighKind == FaceKind.Vert && crossKind2 == FaceKind.Edge)
                    {
                        assignedNormal = (mesh.GetFace(neighFace2).Normal + crossNormal2).normalized;
                    }
                }
            }

            // No loop normal is set when no rule matched.
            if (assignedNormal.HasValue)
            {
                mesh.SetLoopNormal(he, assignedNormal.Value);
            }
        }
    }
}
// =============================================================================
//  Cap normal computation for seam boundaries
// =============================================================================

private static Vector3 ComputeQuadNormal(HalfEdgeMesh mesh, List<VertexHandle> quad)
{
    // Only the first three vertices are used. Fewer than three, or collinear ones whose cross
    // product normalizes to zero, return Vector3.up.
    if (quad.Count < 3) return Vector3.up;
    var a = mesh.GetVertex(quad[0]).Position;
    var b = mesh.GetVertex(quad[1]).Position;
    var c = mesh.GetVertex(quad[2]).Position;
    var n = Vector3.Cross(b - a, c - a).normalized;
    return n.sqrMagnitude > 0.001f ? n : Vector3.up;
}

/// <summary>
/// Newell's method sums a term over every edge, so all vertices contribute and slightly non-planar
/// polygons still get an averaged normal. Example: the square (0,0,0), (1,0,0), (1,1,0), (0,1,0)
/// sums to z = 2 and returns (0,0,1).
/// </summary>
private static Vector3 ComputeNewellNormal(HalfEdgeMesh mesh, List<VertexHandle> polygon)
{
    var normal = Vector3.zero;
    int n = polygon.Count;
    for (int i = 0; i < n; i++)
    {
        var vi = mesh.GetVertex(polygon[i]).Position;
        var vi1 = mesh.GetVertex(polygon[(i + 1) % n]).Position;
        normal.x += (vi.y - vi1.y) * (vi.z + vi1.z);
        normal.y += (vi.z - vi1.z) * (vi.x + vi1.x);
        normal.z += (vi.x - vi1.x) * (vi.y + vi1.y);
    }
    return normal.sqrMagnitude > 1e-12f ? normal.normalized : Vector3.up;
}

private static Vector3 ComputeCapNormal(
    HalfEdgeMesh mesh,
    BevelVertex bv, List<VertexHandle> capPoly,
    List<BoundVert> globalBoundVerts)
{
    // Same Newell sum as ComputeNewellNormal, followed by an orientation step.
    if (capPoly.Count < 3) return Vector3.up;
    // Compute face normal via Newell's method
    Vector3 normal = Vector3.zero;
    for (int i = 0; i < capPoly.Count; i++)
    {
        var cur = mesh.GetVertex(capPoly[i]).Position;
        var next = mesh.GetVertex(capPoly[(i + 1) % capPoly.Count]).Position;
        normal.x += (cur.y - next.y) * (cur.z + next.z);
        normal.y += (cur.z - next.z) * (cur.x + next.x);
        normal.z += (cur.x - next.x) * (cur.y + next.y);
    }
    normal = normal.normalized;

    // Compute polygon centroid
    Vector3 capCenter = Vector3.zero;
    foreach (var vh in capPoly)
        capCenter += mesh.GetVertex(vh).Position;
    capCenter /= (float)capPoly.Count;

    // Ensure outward facing
    var outwardDir = (bv.Position - capCenter).normalized;
    if (Vector3.Dot(normal, outwardDir) < 0)
        normal = -normal;

    // A degenerate polygon normalizes to zero, and the outward direction is returned in its place.
    return normal.sqrMagnitude > 0.001f ? normal : outwardDir;
}

// =============================================================================
//  Face strength application
// =============================================================================

private void BevelSetWeightedNormalFaceStrength(HalfEdgeMesh mesh, FaceStrengthMode mode)
{
    // Strength rises from vertex caps (1) to edge strips (2) to reconstructed and original faces
    // (3). The mode >= comparisons depend on the numeric order of FaceStrengthMode values, and
    // original faces change only under All. Faces of any other kind keep their strength.
    foreach (var fh in mesh.AllFaces())
    {
        var face = mesh.GetFace(fh);
        if (face.IsDeleted) continue;
        var kind = GetFaceKind(fh);

        bool apply;
        int strength;
        switch (kind)
        {
            case FaceKind.Vert:  strength = 1; apply = mode >= FaceStrengthMode.New; break;
            case FaceKind.Edge:  strength = 2; apply = mode >= FaceStrengthMode.New; break;
            case FaceKind.Recon: strength = 3; apply = mode >= FaceStrengthMode.Affected; break;
            case FaceKind.Orig:  strength = 3; apply = mode == FaceStrengthMode.All; break;
            default: apply = false; strength = 0; break;
        }
        if (apply)
        {
            face.Strength = strength;
            mesh.SetFace(fh, face);
        }
    }
}

// =============================================================================
//  Face strength helpers
// =============================================================================

private static void SetFaceStrength(HalfEdgeMesh mesh, List<FaceHandle> faces, int strength)
{
    // Deleted faces are skipped. Each changed face is written back with SetFace.
    foreach (var fh in faces)
    {
        var face = mesh.GetFace(fh);
        if (face.IsDeleted) continue;
        face.Strength = strength;
        mesh.SetFace(fh, face);
    }
}

private static void SetFaceMaterial(HalfEdgeMesh mesh, List<FaceHandle> faces, int materialIndex)
{
    // A negative material index means "leave materials unchanged".
    if (materialIndex < 0) return;
    foreach (var fh in faces)
    {
        var face = mesh.GetFace(fh);
        if (face.IsDeleted) continue;
        face.MaterialIndex = materialIndex;
        mesh.SetFace(fh, face);
    }
}

// =============================================================================
//  Wire edge reattachment
// =============================================================================

internal static void BevelReattachWires(
    HalfEdgeMesh mesh, BevelVertex bv, List<BoundVert> globalBoundVerts,
    List<BevelVertex> bevelVertices, Dictionary<int, int> vertIdxToBevelIdx)
{
    // Wire edges are only moved when the vertex has wires and was actually given bound vertices.
    if (bv.WireEdges == null || bv.WireEdges.Count == 0) return;
    if (bv.BoundVertCount == 0) return; // not beveled — skip

    foreach (var heh in bv.WireEdges)
    {
        // vOrigRight is the far end of the wire. boundVleft starts as that far end, and maxDist
        // tracks the smallest squared distance seen so far.
        var vOrigRight = mesh.GetDestination(heh);
        var boundVright = VertexHandle.Invalid;
        var boundVleft = vOrigRight;
        float maxDist = float.MaxValue;

        BevelVertex? otherBev = null;
        if (vertIdxToBevelIdx.TryGetValue(vOrigRight.Index, out int obi))
            otherBev = bevelVertices[obi];

        // This vertex's bound vertices are walked through the NextIndex chain, BoundVertCount
        // steps in all. Entries without a mesh vertex are skipped but still count as steps.
        int bvIdx = bv.FirstBoundVertIndex;
        for (int i = 0; i < bv.BoundVertCount; i++)
        {
            var bvert = globalBoundVerts[bvIdx];
            if (!bvert.MeshVertex.IsValid) { bvIdx = bvert.NextIndex; continue; }

            // When the far end is itself beveled, the closest pair of bound vertices across both
            // ends is chosen. The far end's bound vertices are read as a contiguous block starting
            // at its FirstBoundVertIndex.
            if (otherBev.HasValue && otherBev.Value.BoundVertCount > 0)
            {
                int obvIdx = otherBev.Value.FirstBoundVertIndex;
                for (int j = 0; j < otherBev.Value.BoundVertCount; j++)
                {
                    var obv = globalBoundVerts[obvIdx + j];
                    if (!obv.MeshVertex.IsValid) continue;
                    float dist = (obv.Position - bvert.Position).sqrMagnitude;
                    if (dist < maxDist)
                    {
                        boundVright = bvert.MeshVertex;
                        boundVleft = obv.MeshVertex;
                        maxDist = dist;
                    }
                }
            }
            else
            {
                // An unbeveled far end keeps its original vertex, and the wire attaches to the
                // bound vertex nearest it.
                float dist = (mesh.GetVertex(vOrigRight).Position - bvert.Position).sqrMagnitude;
                if (dist < maxDist)
                {
                    boundVright = bvert.MeshVertex;
                    boundVleft = vOrigRight;
                    maxDist = dist;
                }
            }

            bvIdx = bvert.NextIndex;
        }

        // Nothing is added when no endpoint was found, when both ends are the same vertex, or when
        // a half-edge from boundVright to boundVleft already exists.
        if (boundVright.IsValid && boundVleft.IsValid && boundVright.Index != boundVleft.Index)
        {
            if (!mesh.FindHalfEdge(boundVright, boundVleft).IsValid)
                mesh.AddWireEdge(boundVright, boundVleft);
        }
    }
}

// =============================================================================
//  Copy edge seam/sharp flags to strip boundary edges
// =============================================================================

private void CopyEdgeFlagsToStripBoundaries(
    HalfEdgeMesh mesh,
    List<BevelEdge> bevelEdges,
    List<BevelVertex> bevelVertices,
    List<BoundVert> globalBoundVerts,
    Dictionary<int, int> vertIdxToBevelIdx)
{
    foreach (var edge in bevelEdges)
    {
        BevelEdge e = edge;
        // Only edges flagged as seam or sharp have anything to copy.
        if (!e.IsSeam && !e.IsSharp) continue;

        // Left means the bound vertices at V0 and right those at V1; 0 and 1 are the two sides of
        // the edge.
        int boundVLeft0 = FindBoundVert(edge, edge.V0, 0, bevelVertices, globalBoundVerts, vertIdxToBevelIdx);
        int boundVLeft1 = FindBoundVert(edge, edge.V0, 1, bevelVertices, globalBoundVerts, vertIdxToBevelIdx);
        int boundVRight0 = FindBoundVert(edge, edge.V1, 0, bevelVertices, globalBoundVerts, vertIdxToBevelIdx);
        int boundVRight1 = FindBoundVert(edge, edge.V1, 1, bevelVertices, globalBoundVerts, vertIdxToBevelIdx);

        if (boundVLeft0 < 0 || boundVLeft1 < 0 || boundVRight0 < 0 || boundVRight1 < 0)
            continue;

        // Re-resolve through junction rings for consistency
        if (vertIdxToBevelIdx.TryGetValue(edge.V0.Index, out int bi0))
        {
            var bv = bevelVertices[bi0];
            // At a junction the bound vertex is replaced by the ring entry for the same mesh
            // vertex, found by FindRingBoundVert. A negative result keeps the index from
            // FindBoundVert.
            if (bv.IsJunction)
            {
                int r0 = FindRingBoundVert(bv, globalBoundVerts, globalBoundVerts[boundVLeft0].MeshVertex);
                int r1 = FindRingBoundVert(bv, globalBoundVerts, globalBoundVerts[boundVLeft1].MeshVertex);
                if (r0 >= 0) boundVLeft0 = r0;
                if (r1 >= 0) boundVLeft1 = r1;
            }
        }
        if (vertIdxToBevelIdx.TryGetValue(edge.V1.Index, out int bi1))
        {
            var bv = bevelVertices[bi1];
            if (bv.IsJunction)
            {
                int r0 = FindRingBoundVert(bv, globalBoundVerts, globalBoundVerts[boundVRight0].MeshVertex);
                int r1 = FindRingBoundVert(bv, globalBoundVerts, globalBoundVerts[boundVRight1].MeshVertex);
                if (r0 >= 0) boundVRight0 = r0;
                if (r1 >= 0) boundVRight1 = r1;
            }
        }

        var left0 = globalBoundVerts[boundVLeft0].MeshVertex;
        var left1 = globalBoundVerts[boundVLeft1].MeshVertex;
        var right0 = globalBoundVerts[boundVRight0].MeshVertex;
        var right1 = globalBoundVerts[boundVRight1].MeshVertex;

        // Strip end boundary edges
        var stripEnd = mesh.FindHalfEdge(left0, right1);
        if (!stripEnd.IsValid) stripEnd = mesh.FindHalfEdge(right1, left0);
        var stripEnd2 = mesh.FindHalfEdge(right0, left1);
        if (!stripEnd2.IsValid) stripEnd2 = mesh.FindHalfEdge(left1, right0);

        // Flags are only added, never cleared, so an edge already marked keeps its mark.
        if (stripEnd.IsValid)
        {
            if (e.IsSeam) mesh.SetEdgeSeam(stripEnd, true);
            if (e.IsSharp) mesh.SetEdgeSharp(stripEnd, true);
        }
        if (stripEnd2.IsValid)
        {
            if (e.IsSeam) mesh.SetEdgeSeam(stripEnd2, true);
            if (e.IsSharp) mesh.SetEdgeSharp(stripEnd2, true);
        }
    }
}

// =============================================================================
//  Weld vertex (special N-gon mode)
// =============================================================================

private static bool IsWeldCross(BevelVertex bv, List<EdgeHalf> globalEdgeHalfs)
{
    // A weld cross needs exactly four edges at the vertex with exactly two selected. Its edge
    // halves sit contiguously from EdgeHalfStart, and a negative start means none were recorded.
    if (bv.EdgeCount != 4 || bv.SelectedEdgeCount != 2) return false;
    int idx = bv.EdgeHalfStart;
    if (idx < 0) return false;
    bool i0 = globalEdgeHalfs[idx].IsBev;
    bool i1 = globalEdgeHalfs[idx + 1].IsBev;
    bool i2 = globalEdgeHalfs[idx + 2].IsBev;
    bool i3 = globalEdgeHalfs[idx + 3].IsBev;
    // The two beveled halves must be opposite each other. IsBev pattern T,F,T,F returns true,
    // while T,T,F,F returns false.
    return (i0 && i2) || (i1 && i3);
}
    }
}

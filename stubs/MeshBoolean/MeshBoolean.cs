// The mesh boolean the boolean stand-ins share (stubs/MCut_Dotnet, stubs/CsgUnityMaster, stubs/BooleanRT), in place of the
// native and asset-store libraries that can't be had: union, difference and intersection of closed triangle meshes, by
// BSP trees of their polygons split by planes; the relation of two meshes (crossing, one inside the other, apart) and the
// connected pieces of a mesh; an engine mesh taken in as such a mesh.
using System;
using System.Collections.Generic;
using System.Threading;

public static class MeshBoolean
{
    public enum Operation { Union, Difference, Intersection }

    public enum Relation { Apart, Crossing, FirstInsideSecond, SecondInsideFirst }

    /// <summary>A triangle mesh: positions (x, y, z a vertex), texture coordinates (u, v a vertex, or null) and triangles.</summary>
    public sealed class Mesh
    {
        public double[] Positions;
        public double[] Uvs;
        public int[] Triangles;
        public int VertexCount { get { return Positions.Length / 3; } }

        /// <summary>An engine mesh's triangles and texture coordinates, its vertices brought through the matrix.</summary>
        public static Mesh Of(UnityEngine.Mesh mesh, UnityEngine.Matrix4x4 matrix)
        {
            var vertices = mesh.vertices;
            var uv = mesh.uv;
            var positions = new double[vertices.Length * 3];
            var uvs = new double[vertices.Length * 2];
            for (int i = 0; i < vertices.Length; i++)
            {
                var v = matrix.MultiplyPoint3x4(vertices[i]);
                positions[3 * i] = v.x; positions[3 * i + 1] = v.y; positions[3 * i + 2] = v.z;
                if (i < uv.Length) { uvs[2 * i] = uv[i].x; uvs[2 * i + 1] = uv[i].y; }
            }
            return new Mesh { Positions = positions, Uvs = uvs, Triangles = mesh.triangles };
        }
    }

    struct Vertex
    {
        public double X, Y, Z, U, V;

        public Vertex Lerp(Vertex o, double t)
        {
            return new Vertex { X = X + (o.X - X) * t, Y = Y + (o.Y - Y) * t, Z = Z + (o.Z - Z) * t, U = U + (o.U - U) * t, V = V + (o.V - V) * t };
        }
    }

    /// <summary>A convex polygon with its plane (normal n, offset w: n·p = w on it).</summary>
    sealed class Polygon
    {
        public Vertex[] Vertices;
        public double Nx, Ny, Nz, W;
        public double MinX = double.MaxValue, MinY = double.MaxValue, MinZ = double.MaxValue, MaxX = double.MinValue, MaxY = double.MinValue, MaxZ = double.MinValue;

        public Polygon(Vertex[] vertices, double nx, double ny, double nz, double w)
        {
            Vertices = vertices;
            Nx = nx; Ny = ny; Nz = nz; W = w;
            foreach (var v in vertices)
            {
                MinX = Math.Min(MinX, v.X); MinY = Math.Min(MinY, v.Y); MinZ = Math.Min(MinZ, v.Z);
                MaxX = Math.Max(MaxX, v.X); MaxY = Math.Max(MaxY, v.Y); MaxZ = Math.Max(MaxZ, v.Z);
            }
        }

        public Polygon Flipped()
        {
            var reversed = (Vertex[])Vertices.Clone();
            Array.Reverse(reversed);
            return new Polygon(reversed, -Nx, -Ny, -Nz, -W);
        }

        public double Area()
        {
            double x = 0, y = 0, z = 0;
            for (int i = 1; i + 1 < Vertices.Length; i++)
            {
                Cross(Vertices[0], Vertices[i], Vertices[i + 1], out var cx, out var cy, out var cz);
                x += cx; y += cy; z += cz;
            }
            return Math.Sqrt(x * x + y * y + z * z) / 2;
        }
    }

    /// <summary>A node of a BSP tree: its splitting plane, the space in front of it and behind it (no node: outside, inside).</summary>
    sealed class Node
    {
        public double Nx, Ny, Nz, W;
        public Node Front, Back;
    }

    /// <summary>A node of a bounding box tree over polygons: its box, and its two halves or (a leaf) its polygons.</summary>
    sealed class BoxNode
    {
        public double MinX = double.MaxValue, MinY = double.MaxValue, MinZ = double.MaxValue, MaxX = double.MinValue, MaxY = double.MinValue, MaxZ = double.MinValue;
        public BoxNode Low, High;
        public Polygon[] Items;
    }

    /// <summary>
    /// One operand: its polygons, the BSP tree of its solid and whether both stand for its complement now; the box tree of
    /// its surface as it came.
    /// </summary>
    sealed class Solid
    {
        public List<Polygon> Polygons;
        public Node Tree;
        public BoxNode Surface;
        public bool Inverted;
    }

    const int Coplanar = 0, Front = 1, Back = 2, Spanning = 3;

    static void Cross(Vertex a, Vertex b, Vertex c, out double x, out double y, out double z)
    {
        double ux = b.X - a.X, uy = b.Y - a.Y, uz = b.Z - a.Z, vx = c.X - a.X, vy = c.Y - a.Y, vz = c.Z - a.Z;
        x = uy * vz - uz * vy; y = uz * vx - ux * vz; z = ux * vy - uy * vx;
    }

    /// <summary>The operation on two closed meshes; the result faces the way the first mesh faces.</summary>
    public static Mesh Perform(Mesh a, Mesh b, Operation operation, Action<int> progress = null, CancellationToken cancel = default)
    {
        double eps = Tolerance(a, b);
        var A = ToSolid(a, eps, cancel, out bool aInward);
        var B = ToSolid(b, eps, cancel, out _);
        progress?.Invoke(30);
        // A union keeps A's faces outside B and B's outside A (of their shared faces, A's). A difference is the complement of
        // (not A) joined with B, an intersection that of (not A) joined with (not B): the same clipping on inverted operands.
        switch (operation)
        {
            case Operation.Union:
                ClipTo(A, B, eps, cancel); ClipTo(B, A, eps, cancel); Invert(B); ClipTo(B, A, eps, cancel); Invert(B);
                break;
            case Operation.Difference:
                Invert(A); ClipTo(A, B, eps, cancel); ClipTo(B, A, eps, cancel); Invert(B); ClipTo(B, A, eps, cancel); Invert(B);
                break;
            default:
                Invert(A); ClipTo(B, A, eps, cancel); Invert(B); ClipTo(A, B, eps, cancel); ClipTo(B, A, eps, cancel);
                break;
        }
        progress?.Invoke(70);
        var result = new List<Polygon>(A.Polygons.Count + B.Polygons.Count);
        result.AddRange(A.Polygons);
        result.AddRange(B.Polygons);
        // After a difference or an intersection the polygons face into the complement: turned back they bound the result.
        bool flip = (operation != Operation.Union) ^ aInward;
        var mesh = ToMesh(result, flip, eps, a.Uvs != null);
        progress?.Invoke(100);
        return mesh;
    }

    /// <summary>How two closed meshes lie: apart (touching at most), one inside the other, or crossing.</summary>
    public static Relation Relate(Mesh a, Mesh b)
    {
        double eps = Tolerance(a, b);
        var A = ToSolid(a, eps, default, out _);
        var B = ToSolid(b, eps, default, out _);
        double areaA = Area(A.Polygons), areaB = Area(B.Polygons);
        double aOutside = Area(Outside(A, B, eps)), bOutside = Area(Outside(B, A, eps));
        double tolerance = 1e-6 * (areaA + areaB);
        bool aIn = areaA - aOutside > tolerance, bIn = areaB - bOutside > tolerance;
        if (!aIn && !bIn) return Relation.Apart;
        if (aOutside <= tolerance) return Relation.FirstInsideSecond;
        if (bOutside <= tolerance) return Relation.SecondInsideFirst;
        return Relation.Crossing;
    }

    /// <summary>The pieces of a mesh whose triangles are joined by shared corners (corners at one place count as one).</summary>
    public static List<Mesh> Components(Mesh mesh)
    {
        var weld = Weld(mesh.Positions, Tolerance(mesh, mesh));
        int n = mesh.VertexCount;
        var parent = new int[weld.Count];
        for (int i = 0; i < parent.Length; i++) parent[i] = i;
        int Find(int i) { while (parent[i] != i) i = parent[i] = parent[parent[i]]; return i; }
        for (int t = 0; t + 2 < mesh.Triangles.Length; t += 3)
        {
            int r = Find(weld.Index[mesh.Triangles[t]]);
            parent[Find(weld.Index[mesh.Triangles[t + 1]])] = r;
            parent[Find(weld.Index[mesh.Triangles[t + 2]])] = r;
        }
        var pieces = new Dictionary<int, List<int>>();
        var order = new List<int>();
        for (int t = 0; t + 2 < mesh.Triangles.Length; t += 3)
        {
            int root = Find(weld.Index[mesh.Triangles[t]]);
            if (!pieces.TryGetValue(root, out var list)) { pieces[root] = list = new List<int>(); order.Add(root); }
            list.Add(t);
        }
        var result = new List<Mesh>();
        foreach (int root in order)
        {
            var map = new Dictionary<int, int>();
            var positions = new List<double>();
            var uvs = mesh.Uvs != null ? new List<double>() : null;
            var triangles = new List<int>();
            foreach (int t in pieces[root])
                for (int k = 0; k < 3; k++)
                {
                    int i = mesh.Triangles[t + k];
                    if (!map.TryGetValue(i, out int j))
                    {
                        map[i] = j = positions.Count / 3;
                        positions.Add(mesh.Positions[3 * i]); positions.Add(mesh.Positions[3 * i + 1]); positions.Add(mesh.Positions[3 * i + 2]);
                        if (uvs != null) { uvs.Add(mesh.Uvs[2 * i]); uvs.Add(mesh.Uvs[2 * i + 1]); }
                    }
                    triangles.Add(j);
                }
            result.Add(new Mesh { Positions = positions.ToArray(), Uvs = uvs?.ToArray(), Triangles = triangles.ToArray() });
        }
        return result;
    }

    /// <summary>The signed volume the triangles enclose (positive when they face outwards by the right-hand rule).</summary>
    public static double Volume(Mesh mesh)
    {
        double volume = 0;
        var p = mesh.Positions;
        for (int t = 0; t + 2 < mesh.Triangles.Length; t += 3)
        {
            int a = 3 * mesh.Triangles[t], b = 3 * mesh.Triangles[t + 1], c = 3 * mesh.Triangles[t + 2];
            volume += p[a] * (p[b + 1] * p[c + 2] - p[b + 2] * p[c + 1]) - p[a + 1] * (p[b] * p[c + 2] - p[b + 2] * p[c]) + p[a + 2] * (p[b] * p[c + 1] - p[b + 1] * p[c]);
        }
        return volume / 6;
    }

    /// <summary>A length below which two points count as one: a millionth of the size of both meshes together.</summary>
    static double Tolerance(Mesh a, Mesh b)
    {
        double min = double.MaxValue, max = double.MinValue;
        foreach (var p in new[] { a.Positions, b.Positions })
            foreach (var v in p) { min = Math.Min(min, v); max = Math.Max(max, v); }
        return max > min ? (max - min) * 1e-6 : 1e-9;
    }

    static Solid ToSolid(Mesh mesh, double eps, CancellationToken cancel, out bool inward)
    {
        inward = Volume(mesh) < 0;
        var solid = new Solid { Polygons = new List<Polygon>(mesh.Triangles.Length / 3) };
        var p = mesh.Positions;
        Vertex At(int i) { return new Vertex { X = p[3 * i], Y = p[3 * i + 1], Z = p[3 * i + 2], U = mesh.Uvs != null ? mesh.Uvs[2 * i] : 0, V = mesh.Uvs != null ? mesh.Uvs[2 * i + 1] : 0 }; }
        for (int t = 0; t + 2 < mesh.Triangles.Length; t += 3)
        {
            var vs = inward ? new[] { At(mesh.Triangles[t + 2]), At(mesh.Triangles[t + 1]), At(mesh.Triangles[t]) }
                            : new[] { At(mesh.Triangles[t]), At(mesh.Triangles[t + 1]), At(mesh.Triangles[t + 2]) };
            Cross(vs[0], vs[1], vs[2], out var nx, out var ny, out var nz);
            double length = Math.Sqrt(nx * nx + ny * ny + nz * nz);
            if (length <= eps * eps) continue;
            nx /= length; ny /= length; nz /= length;
            solid.Polygons.Add(new Polygon(vs, nx, ny, nz, nx * vs[0].X + ny * vs[0].Y + nz * vs[0].Z));
        }
        solid.Tree = Build(solid.Polygons, eps, cancel);
        solid.Surface = Boxes(solid.Polygons.ToArray(), 0, solid.Polygons.Count);
        return solid;
    }

    /// <summary>The box tree of the polygons: halved along the box's longest side until a few are left.</summary>
    static BoxNode Boxes(Polygon[] items, int start, int count)
    {
        var node = new BoxNode();
        for (int i = start; i < start + count; i++)
        {
            var p = items[i];
            node.MinX = Math.Min(node.MinX, p.MinX); node.MinY = Math.Min(node.MinY, p.MinY); node.MinZ = Math.Min(node.MinZ, p.MinZ);
            node.MaxX = Math.Max(node.MaxX, p.MaxX); node.MaxY = Math.Max(node.MaxY, p.MaxY); node.MaxZ = Math.Max(node.MaxZ, p.MaxZ);
        }
        if (count <= 4)
        {
            node.Items = new Polygon[count];
            Array.Copy(items, start, node.Items, 0, count);
            return node;
        }
        double dx = node.MaxX - node.MinX, dy = node.MaxY - node.MinY, dz = node.MaxZ - node.MinZ;
        Comparison<Polygon> along = dx >= dy && dx >= dz ? (a, b) => (a.MinX + a.MaxX).CompareTo(b.MinX + b.MaxX)
                                  : dy >= dz ? (a, b) => (a.MinY + a.MaxY).CompareTo(b.MinY + b.MaxY)
                                  : (Comparison<Polygon>)((a, b) => (a.MinZ + a.MaxZ).CompareTo(b.MinZ + b.MaxZ));
        Array.Sort(items, start, count, Comparer<Polygon>.Create(along));
        node.Low = Boxes(items, start, count / 2);
        node.High = Boxes(items, start + count / 2, count - count / 2);
        return node;
    }

    static bool Overlap(BoxNode b, Polygon p, double eps)
    {
        return p.MaxX >= b.MinX - eps && p.MinX <= b.MaxX + eps && p.MaxY >= b.MinY - eps && p.MinY <= b.MaxY + eps && p.MaxZ >= b.MinZ - eps && p.MinZ <= b.MaxZ + eps;
    }

    /// <summary>Whether the polygon's box meets the box of a polygon of the surface (else it is wholly inside or outside).</summary>
    static bool NearSurface(BoxNode root, Polygon p, double eps)
    {
        var stack = new Stack<BoxNode>();
        stack.Push(root);
        while (stack.Count > 0)
        {
            var node = stack.Pop();
            if (!Overlap(node, p, eps)) continue;
            if (node.Items == null) { stack.Push(node.Low); stack.Push(node.High); continue; }
            foreach (var q in node.Items)
                if (p.MaxX >= q.MinX - eps && p.MinX <= q.MaxX + eps && p.MaxY >= q.MinY - eps && p.MinY <= q.MaxY + eps && p.MaxZ >= q.MinZ - eps && p.MinZ <= q.MaxZ + eps)
                    return true;
        }
        return false;
    }

    /// <summary>Whether a point away from the surface is inside the tree's solid.</summary>
    static bool Inside(Node node, Vertex v)
    {
        while (node != null)
        {
            if (node.Nx * v.X + node.Ny * v.Y + node.Nz * v.Z - node.W >= 0)
            {
                if (node.Front == null) return false;
                node = node.Front;
            }
            else
            {
                if (node.Back == null) return true;
                node = node.Back;
            }
        }
        return false;
    }

    /// <summary>Sorts a polygon to the lists of a plane: lying in it (facing its way or the other), in front, behind, or cut in two.</summary>
    static void Split(Polygon polygon, double nx, double ny, double nz, double w, double eps,
                      List<Polygon> coplanarFront, List<Polygon> coplanarBack, List<Polygon> front, List<Polygon> back)
    {
        var vs = polygon.Vertices;
        int kind = 0;
        Span<int> kinds = vs.Length <= 32 ? stackalloc int[vs.Length] : new int[vs.Length];
        for (int i = 0; i < vs.Length; i++)
        {
            double d = nx * vs[i].X + ny * vs[i].Y + nz * vs[i].Z - w;
            kinds[i] = d < -eps ? Back : d > eps ? Front : Coplanar;
            kind |= kinds[i];
        }
        switch (kind)
        {
            case Coplanar:
                (nx * polygon.Nx + ny * polygon.Ny + nz * polygon.Nz > 0 ? coplanarFront : coplanarBack).Add(polygon);
                break;
            case Front: front.Add(polygon); break;
            case Back: back.Add(polygon); break;
            default:
                var f = new List<Vertex>(vs.Length + 1);
                var b = new List<Vertex>(vs.Length + 1);
                for (int i = 0; i < vs.Length; i++)
                {
                    int j = (i + 1) % vs.Length;
                    if (kinds[i] != Back) f.Add(vs[i]);
                    if (kinds[i] != Front) b.Add(vs[i]);
                    if ((kinds[i] | kinds[j]) == Spanning)
                    {
                        double di = nx * vs[i].X + ny * vs[i].Y + nz * vs[i].Z - w;
                        double dj = nx * vs[j].X + ny * vs[j].Y + nz * vs[j].Z - w;
                        var v = vs[i].Lerp(vs[j], di / (di - dj));
                        f.Add(v);
                        b.Add(v);
                    }
                }
                if (f.Count >= 3) front.Add(new Polygon(f.ToArray(), polygon.Nx, polygon.Ny, polygon.Nz, polygon.W));
                if (b.Count >= 3) back.Add(new Polygon(b.ToArray(), polygon.Nx, polygon.Ny, polygon.Nz, polygon.W));
                break;
        }
    }

    /// <summary>
    /// The BSP tree of a closed mesh's polygons. Each node's plane is the one of a few sampled polygons that cuts the fewest
    /// others and parts them most evenly, so the tree stays shallow and the pieces few.
    /// </summary>
    static Node Build(List<Polygon> polygons, double eps, CancellationToken cancel)
    {
        if (polygons.Count == 0) return null;
        var root = new Node();
        var stack = new Stack<(Node, List<Polygon>)>();
        stack.Push((root, polygons));
        var scratch = new List<Polygon>();
        while (stack.Count > 0)
        {
            cancel.ThrowIfCancellationRequested();
            var (node, list) = stack.Pop();
            Polygon best = list[0];
            if (list.Count > 3)
            {
                int bestScore = int.MaxValue;
                int samples = Math.Min(5, list.Count);
                for (int s = 0; s < samples; s++)
                {
                    var candidate = list[s * list.Count / samples];
                    int inFront = 0, behind = 0, cut = 0;
                    for (int o = 0; o < list.Count; o += 1 + list.Count / 64)
                    {
                        var other = list[o];
                        int kind = 0;
                        foreach (var v in other.Vertices)
                        {
                            double d = candidate.Nx * v.X + candidate.Ny * v.Y + candidate.Nz * v.Z - candidate.W;
                            kind |= d < -eps ? Back : d > eps ? Front : Coplanar;
                        }
                        if (kind == Front) inFront++;
                        else if (kind == Back) behind++;
                        else if (kind == Spanning) cut++;
                    }
                    int score = 4 * cut + Math.Abs(inFront - behind);
                    if (score < bestScore) { bestScore = score; best = candidate; }
                }
            }
            node.Nx = best.Nx; node.Ny = best.Ny; node.Nz = best.Nz; node.W = best.W;
            var front = new List<Polygon>();
            var back = new List<Polygon>();
            foreach (var polygon in list) Split(polygon, node.Nx, node.Ny, node.Nz, node.W, eps, scratch, scratch, front, back);
            scratch.Clear();
            if (front.Count > 0) stack.Push((node.Front = new Node(), front));
            if (back.Count > 0) stack.Push((node.Back = new Node(), back));
        }
        return root;
    }

    /// <summary>The parts of the polygons outside the tree's solid (in a face of it: those facing its way).</summary>
    static List<Polygon> Clip(Node root, List<Polygon> polygons, double eps, CancellationToken cancel)
    {
        var kept = new List<Polygon>();
        if (root == null) { kept.AddRange(polygons); return kept; }
        var stack = new Stack<(Node, List<Polygon>)>();
        stack.Push((root, polygons));
        while (stack.Count > 0)
        {
            cancel.ThrowIfCancellationRequested();
            var (node, list) = stack.Pop();
            var front = new List<Polygon>();
            var back = new List<Polygon>();
            foreach (var polygon in list) Split(polygon, node.Nx, node.Ny, node.Nz, node.W, eps, front, back, front, back);
            if (node.Front != null) { if (front.Count > 0) stack.Push((node.Front, front)); }
            else kept.AddRange(front);
            if (node.Back != null && back.Count > 0) stack.Push((node.Back, back));
        }
        return kept;
    }

    /// <summary>
    /// The parts of the solid's polygons outside the other. A polygon away from the other's surface is kept or dropped
    /// whole, by where its centre lies; one near it is cut by the other's tree, and kept whole if no piece of it is dropped.
    /// </summary>
    static List<Polygon> Outside(Solid solid, Solid other, double eps, CancellationToken cancel = default)
    {
        var kept = new List<Polygon>();
        var single = new List<Polygon>(1);
        foreach (var p in solid.Polygons)
        {
            cancel.ThrowIfCancellationRequested();
            if (!Overlap(other.Surface, p, eps))
            {
                if (!other.Inverted) kept.Add(p);
                continue;
            }
            if (!NearSurface(other.Surface, p, eps))
            {
                var centre = new Vertex();
                foreach (var v in p.Vertices) { centre.X += v.X / p.Vertices.Length; centre.Y += v.Y / p.Vertices.Length; centre.Z += v.Z / p.Vertices.Length; }
                if (!Inside(other.Tree, centre)) kept.Add(p);
                continue;
            }
            single.Clear();
            single.Add(p);
            var pieces = Clip(other.Tree, single, eps, cancel);
            double area = p.Area();
            if (pieces.Count > 1 && Area(pieces) >= area * (1 - 1e-9)) kept.Add(p);
            else kept.AddRange(pieces);
        }
        return kept;
    }

    static void ClipTo(Solid solid, Solid other, double eps, CancellationToken cancel)
    {
        solid.Polygons = Outside(solid, other, eps, cancel);
    }

    static void Invert(Solid solid)
    {
        for (int i = 0; i < solid.Polygons.Count; i++) solid.Polygons[i] = solid.Polygons[i].Flipped();
        var stack = new Stack<Node>();
        if (solid.Tree != null) stack.Push(solid.Tree);
        while (stack.Count > 0)
        {
            var node = stack.Pop();
            node.Nx = -node.Nx; node.Ny = -node.Ny; node.Nz = -node.Nz; node.W = -node.W;
            (node.Front, node.Back) = (node.Back, node.Front);
            if (node.Front != null) stack.Push(node.Front);
            if (node.Back != null) stack.Push(node.Back);
        }
        solid.Inverted = !solid.Inverted;
    }

    static double Area(List<Polygon> polygons)
    {
        double area = 0;
        foreach (var p in polygons) area += p.Area();
        return area;
    }

    sealed class Welded
    {
        public int[] Index;
        public List<int> Firsts = new List<int>();
        public int Count { get { return Firsts.Count; } }
    }

    /// <summary>Numbers the points so that points within the tolerance of one another share a number.</summary>
    static Welded Weld(double[] positions, double eps)
    {
        int n = positions.Length / 3;
        var welded = new Welded { Index = new int[n] };
        var cells = new Dictionary<(long, long, long), List<int>>();
        double cell = eps * 4;
        for (int i = 0; i < n; i++)
        {
            double x = positions[3 * i], y = positions[3 * i + 1], z = positions[3 * i + 2];
            long cx = (long)Math.Floor(x / cell), cy = (long)Math.Floor(y / cell), cz = (long)Math.Floor(z / cell);
            int found = -1;
            for (long dx = -1; dx <= 1 && found < 0; dx++)
                for (long dy = -1; dy <= 1 && found < 0; dy++)
                    for (long dz = -1; dz <= 1 && found < 0; dz++)
                        if (cells.TryGetValue((cx + dx, cy + dy, cz + dz), out var list))
                            foreach (int w in list)
                            {
                                int f = 3 * welded.Firsts[w];
                                if (Math.Abs(positions[f] - x) <= eps && Math.Abs(positions[f + 1] - y) <= eps && Math.Abs(positions[f + 2] - z) <= eps) { found = w; break; }
                            }
            if (found < 0)
            {
                found = welded.Firsts.Count;
                welded.Firsts.Add(i);
                if (!cells.TryGetValue((cx, cy, cz), out var list)) cells[(cx, cy, cz)] = list = new List<int>();
                list.Add(found);
            }
            welded.Index[i] = found;
        }
        return welded;
    }

    /// <summary>
    /// The polygons as one triangle mesh: their corners welded, each corner of a polygon that lies on an edge of another put
    /// into that edge too (the splits leave such corners), so the pieces join watertight; a polygon with corners along its
    /// edges is fanned from its centre.
    /// </summary>
    static Mesh ToMesh(List<Polygon> polygons, bool flip, double eps, bool withUvs)
    {
        var corners = new List<Vertex>();
        foreach (var p in polygons) corners.AddRange(p.Vertices);
        var flat = new double[corners.Count * 3];
        for (int i = 0; i < corners.Count; i++) { flat[3 * i] = corners[i].X; flat[3 * i + 1] = corners[i].Y; flat[3 * i + 2] = corners[i].Z; }
        var weld = Weld(flat, eps);
        var points = new List<Vertex>();
        foreach (int first in weld.Firsts) points.Add(corners[first]);
        // The welded points sorted along x, for the search of the points on an edge.
        var byX = new int[points.Count];
        for (int i = 0; i < byX.Length; i++) byX[i] = i;
        Array.Sort(byX, (i, j) => points[i].X.CompareTo(points[j].X));
        var xs = new double[byX.Length];
        for (int i = 0; i < xs.Length; i++) xs[i] = points[byX[i]].X;

        var outPositions = new List<double>(points.Count * 3);
        var outUvs = new List<double>(points.Count * 2);
        foreach (var v in points) { outPositions.Add(v.X); outPositions.Add(v.Y); outPositions.Add(v.Z); outUvs.Add(v.U); outUvs.Add(v.V); }
        var triangles = new List<int>();
        int next = 0;
        var ring = new List<int>();
        var onEdge = new List<(double, int)>();
        foreach (var p in polygons)
        {
            ring.Clear();
            int count = p.Vertices.Length;
            bool extra = false;
            for (int k = 0; k < count; k++)
            {
                int a = weld.Index[next + k], b = weld.Index[next + (k + 1) % count];
                if (ring.Count == 0 || ring[ring.Count - 1] != a) ring.Add(a);
                if (a == b) continue;
                Vertex pa = points[a], pb = points[b];
                double ex = pb.X - pa.X, ey = pb.Y - pa.Y, ez = pb.Z - pa.Z, length2 = ex * ex + ey * ey + ez * ez;
                onEdge.Clear();
                int from = LowerBound(xs, Math.Min(pa.X, pb.X) - eps);
                for (int s = from; s < xs.Length && xs[s] <= Math.Max(pa.X, pb.X) + eps; s++)
                {
                    int c = byX[s];
                    if (c == a || c == b) continue;
                    Vertex pc = points[c];
                    double t = ((pc.X - pa.X) * ex + (pc.Y - pa.Y) * ey + (pc.Z - pa.Z) * ez) / length2;
                    if (t <= 0 || t >= 1) continue;
                    double dx = pa.X + ex * t - pc.X, dy = pa.Y + ey * t - pc.Y, dz = pa.Z + ez * t - pc.Z;
                    if (dx * dx + dy * dy + dz * dz <= eps * eps) onEdge.Add((t, c));
                }
                if (onEdge.Count == 0) continue;
                onEdge.Sort((l, r) => l.Item1.CompareTo(r.Item1));
                foreach (var (_, c) in onEdge) ring.Add(c);
                extra = true;
            }
            next += count;
            if (ring.Count > 1 && ring[0] == ring[ring.Count - 1]) ring.RemoveAt(ring.Count - 1);
            if (ring.Count < 3) continue;
            if (!extra)
            {
                for (int k = 1; k + 1 < ring.Count; k++) AddTriangle(triangles, ring[0], ring[k], ring[k + 1], flip);
                continue;
            }
            // Fanned from the centre: the corners on the edges make no slivers then.
            double cx = 0, cy = 0, cz = 0, cu = 0, cv = 0;
            foreach (int r in ring) { cx += points[r].X; cy += points[r].Y; cz += points[r].Z; cu += points[r].U; cv += points[r].V; }
            int centre = outPositions.Count / 3;
            outPositions.Add(cx / ring.Count); outPositions.Add(cy / ring.Count); outPositions.Add(cz / ring.Count);
            outUvs.Add(cu / ring.Count); outUvs.Add(cv / ring.Count);
            for (int k = 0; k < ring.Count; k++) AddTriangle(triangles, centre, ring[k], ring[(k + 1) % ring.Count], flip);
        }
        return new Mesh { Positions = outPositions.ToArray(), Uvs = withUvs ? outUvs.ToArray() : null, Triangles = triangles.ToArray() };
    }

    static void AddTriangle(List<int> triangles, int a, int b, int c, bool flip)
    {
        triangles.Add(a);
        triangles.Add(flip ? c : b);
        triangles.Add(flip ? b : c);
    }

    static int LowerBound(double[] sorted, double value)
    {
        int lo = 0, hi = sorted.Length;
        while (lo < hi)
        {
            int mid = (lo + hi) / 2;
            if (sorted[mid] < value) lo = mid + 1; else hi = mid;
        }
        return lo;
    }
}

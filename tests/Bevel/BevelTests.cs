/*
 * Builds meshes in code (a cube with four vertices per face, a two-cube box, a regular tetrahedron
 * and a grid wrapped into a tube), runs them through the bevel library and checks the geometry
 * that comes back by position within a tolerance. Most bevel checks take one path: edge vertex
 * pairs become stable edge handles, which go with the parameters to BevelProcessor.ProcessAsync,
 * and the result snapshot is copied into a fresh Mesh. Other checks call single pieces directly:
 * the offset math, handle resolution after renumbering, camera picking, coplanar filtering, quad
 * rebuilding, and face-boundary and edge-loop selection. Points are matched by position rather
 * than by index, because each face holds its own copies of the corners it shares.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GardaZo.API;
using GardaZo.Conversion;
using GardaZo.DataStructures;
using GardaZo.Picking;
using GardaZo.Resolution;
using UnityEngine;
using Xunit;

namespace Tests.Bevel
{
    /// <summary>J21–J23: the bevel library on meshes built here, joined as the sketch bevel tool joins it.</summary>
    public class BevelTests
    {
        /// <summary>
        /// Position tolerance; matches compare squared distances against Eps * Eps, so two points
        /// count as one when they are closer than 1e-4.
        /// </summary>
        const float Eps = 1e-4f;

        /// <summary>A unit cube at the origin as Unity builds one: 4 vertices a face (24), two clockwise triangles a face.</summary>
        static Mesh Cube(Vector3 offset = default)
        {
            // Faces are laid out in this order (+x, -x, +y, -y, +z, -z), four vertices each, and
            // the two-cube box further down depends on that order when it skips faces by index.
            var normals = new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
            var verts = new List<Vector3>();
            var tris = new List<int>();
            foreach (var n in normals)
            {
                // The up and down faces seed with right, because up would be parallel to their
                // normal and its cross product would be zero.
                var u = Mathf.Abs(n.y) > 0.5f ? Vector3.right : Vector3.up;
                // v = n × u and then u = v × n give two in-face axes at right angles to each other
                // and to n; for n = right: u = up, v = forward, and u stays up.
                var v = Vector3.Cross(n, u);
                u = Vector3.Cross(v, n);
                int b = verts.Count;
                // The signs run round the square in order; for n = right, corner (-1, -1) is (1,
                // -1, -1) * 0.5 = (0.5, -0.5, -0.5).
                foreach (var (su, sv) in new[] { (-1, -1), (1, -1), (1, 1), (-1, 1) })
                    verts.Add(offset + (n + u * su + v * sv) * 0.5f);
                // Both triangles share the b to b + 2 diagonal, which is the edge the coplanar
                // filter later has to hide.
                tris.AddRange(new[] { b, b + 1, b + 2, b, b + 2, b + 3 });
            }
            var mesh = new Mesh { vertices = verts.ToArray(), triangles = tris.ToArray() };
            // No vertex is shared between faces, so each face gets flat normals.
            mesh.RecalculateNormals();
            return mesh;
        }

        /// <summary>
        /// Returns the first vertex within Eps, or -1 if there is none; the shared corners exist
        /// three times, so this picks the copy on the earliest face, and TopFrontEdge's ends come
        /// from the -x and +x faces, not the top face.
        /// </summary>
        static int IndexAt(Mesh mesh, Vector3 p) => System.Array.FindIndex(mesh.vertices, v => (v - p).sqrMagnitude < Eps * Eps);

        /// <summary>The cube's edge where the top (+y) and front (-z) faces meet.</summary>
        static EdgePair TopFrontEdge(Mesh cube) => new EdgePair(IndexAt(cube, new Vector3(-0.5f, 0.5f, -0.5f)), IndexAt(cube, new Vector3(0.5f, 0.5f, -0.5f)));

        /// <summary>
        /// Keeps the first point of each cluster closer than Eps, so counts give geometric corners
        /// whatever the per-face duplication; the search is quadratic, which is fine for these
        /// small meshes.
        /// </summary>
        static List<Vector3> Distinct(Vector3[] points)
        {
            var result = new List<Vector3>();
            foreach (var p in points)
                if (!result.Any(q => (q - p).sqrMagnitude < Eps * Eps)) result.Add(p);
            return result;
        }

        /// <summary>
        /// Mints handles from the vertex pairs, bevels, and fails with the library's own error
        /// message when the result is not a success; the result snapshot is written into a new
        /// Mesh.
        /// </summary>
        static async Task<Mesh> Bevel(Mesh source, EdgePair edge, BevelParams parameters)
        {
            var handles = StableEdgeHandleFactory.MintMany(source, new[] { edge });
            var result = await BevelProcessor.ProcessAsync(source, handles, parameters);
            Assert.True(result.Success, result.ErrorMessage);
            var target = new Mesh();
            MeshConverter.ApplyToMesh(result.ResultSnapshot, target);
            return target;
        }

        [Fact]
        public async Task Chamfer_of_one_cube_edge_cuts_it_at_the_amount_from_the_edge()
        {
            // Cube() is deterministic, so indices taken from a second cube name the same edge on
            // the first.
            var mesh = await Bevel(Cube(), TopFrontEdge(Cube()), BevelParams.DefaultChamfer);

            // 7 faces: 5 quads and the two end faces, now pentagons; each face has its own vertices.
            Assert.Equal(4 * 5 + 5 * 2, mesh.vertexCount);
            // A pentagon fans into 3 triangles, so 5 quads and 2 pentagons make 5 * 2 + 2 * 3 =
            // 16.
            Assert.Equal(2 * 5 + 3 * 2, mesh.triangles.Length / 3);
            var points = Distinct(mesh.vertices);
            // The 8 corners lose the edge's 2 ends and gain 2 points at each end: 8 - 2 + 4 = 10.
            Assert.Equal(10, points.Count);
            // The expected points take the default amount as 0.1: each end of the edge splits into
            // one point 0.1 back along the top and one 0.1 down the front.
            foreach (var x in new[] { -0.5f, 0.5f })
            {
                Assert.Contains(points, p => (p - new Vector3(x, 0.5f, -0.4f)).sqrMagnitude < Eps * Eps);
                Assert.Contains(points, p => (p - new Vector3(x, 0.4f, -0.5f)).sqrMagnitude < Eps * Eps);
                Assert.DoesNotContain(points, p => (p - new Vector3(x, 0.5f, -0.5f)).sqrMagnitude < Eps * Eps);
            }
            // Normals come back from the vertex-normal job as unit vectors.
            Assert.All(mesh.normals, n => Assert.Equal(1f, n.magnitude, 3));
        }

        [Fact]
        public async Task Fillet_with_four_segments_rounds_the_edge_on_a_quarter_circle()
        {
            var parameters = BevelParams.DefaultFillet;
            var mesh = await Bevel(Cube(), TopFrontEdge(Cube()), parameters);

            // Each end of the edge becomes segments + 1 points; 4 strip quads, end faces of 8 corners.
            var points = Distinct(mesh.vertices);
            // With 4 segments: 8 - 2 + 2 * 5 = 16 distinct points.
            Assert.Equal(8 - 2 + 2 * (parameters.Segments + 1), points.Count);
            // Top, front, back and bottom stay quads (16), the strip has 4 quads (16), and each
            // end face has its 3 untouched corners plus 5 arc points (2 * 8 = 16), giving 48.
            Assert.Equal(4 * 4 + 4 * parameters.Segments + 8 * 2, mesh.vertexCount);
            // An 8-cornered end face fans into 6 triangles: 8 + 8 + 12 = 28.
            Assert.Equal(2 * 4 + 2 * parameters.Segments + 6 * 2, mesh.triangles.Length / 3);

            // Profile 0.5 is a circle: the rounded points lie at the amount from the line 0.1 inside both faces.
            var rounded = points.Where(p => p.y > 0.35f && p.z < -0.35f).ToList();
            // The box y > 0.35, z < -0.35 takes in the arc points, including the two cut points at
            // 0.4, and no untouched corner.
            Assert.Equal(2 * (parameters.Segments + 1), rounded.Count);
            // Each point's distance from the axis line y = 0.4, z = -0.4 must equal the amount to
            // 3 places; for the end point (x, 0.5, -0.4) the distance is (0.1, 0), length 0.1.
            foreach (var p in rounded)
                Assert.Equal(parameters.Amount, new Vector2(p.y - 0.4f, p.z + 0.4f).magnitude, 3);
        }

        [Fact]
        public async Task Chamfer_of_two_edges_in_line_cuts_their_shared_vertex_square_to_them()
        {
            // Two cubes side by side as one box (their inner faces left out), and its top front edge, two edges in line.
            var verts = new List<Vector3>();
            var tris = new List<int>();
            // Face 0 (+x) of the left cube and face 1 (-x) of the right cube both lie at x = 0 and
            // are dropped, so the box is open inside.
            foreach (var (cube, inner) in new[] { (Cube(new Vector3(-0.5f, 0f, 0f)), 0), (Cube(new Vector3(0.5f, 0f, 0f)), 1) })
                for (int f = 0; f < 6; f++)
                {
                    if (f == inner) continue;
                    int b = verts.Count;
                    // Relies on Cube's layout of four consecutive vertices per face, in normal
                    // order.
                    verts.AddRange(cube.vertices.Skip(f * 4).Take(4));
                    tris.AddRange(new[] { b, b + 1, b + 2, b, b + 2, b + 3 });
                }
            var box = new Mesh { vertices = verts.ToArray(), triangles = tris.ToArray() };
            box.RecalculateNormals();
            // IndexAt returns the left cube's copy of the middle point, so both edges share one
            // index there.
            int middle = IndexAt(box, new Vector3(0f, 0.5f, -0.5f));
            var edges = new[] { new EdgePair(IndexAt(box, new Vector3(-1f, 0.5f, -0.5f)), middle), new EdgePair(middle, IndexAt(box, new Vector3(1f, 0.5f, -0.5f))) };
            // The offsets are not slid along the edges between the two (the top's and the front's middle edges).
            var parameters = BevelParams.DefaultChamfer;
            parameters.LoopSlide = false;

            // Reads the snapshot's vertices directly instead of converting to a Mesh.
            var result = await BevelProcessor.ProcessAsync(box, StableEdgeHandleFactory.MintMany(box, edges), parameters);
            Assert.True(result.Success, result.ErrorMessage);
            // At the middle vertex the cut lies across the edge, at the amount inside the top and the front, not along the edge.
            var points = Distinct(result.ResultSnapshot.Vertices);
            Assert.Contains(points, p => (p - new Vector3(0f, 0.5f, -0.4f)).sqrMagnitude < Eps * Eps);
            Assert.Contains(points, p => (p - new Vector3(0f, 0.4f, -0.5f)).sqrMagnitude < Eps * Eps);
            // Apart from the cut at x = 0, every point must keep |x| of 1, so nothing at the
            // middle has slid along the edge.
            Assert.DoesNotContain(points, p => Mathf.Abs(p.x) > Eps && Mathf.Abs(p.x) < 0.9f);
        }

        [Fact]
        public void Offset_points_at_a_vertex_between_faces_of_different_slopes_slide_each_leg_by_the_amount()
        {
            // The first face lies flat (normal up), the second slopes up and back from the vertex; every corner of each is 90 degrees.
            Vector3 v = Vector3.zero, v1 = new Vector3(1f, 0f, 0f), v2 = new Vector3(0f, 1f, -1f);
            Vector3 e0 = new Vector3(1f, 0f, -1f), e4 = new Vector3(0f, 0f, -1f), e3 = new Vector3(-1f, 1f, -1f), e5 = new Vector3(-1f, 0f, 0f);
            // The first leg v to v1 lies in the flat face and the second, v to v2, lies in the
            // sloped face whose normal is passed as (0, -1, -1) normalized; 0.1 is the offset
            // distance.
            GardaZo.Math.GeometryMath.OffsetMeetLinesPercentOrAbsolute(v, v1, v2, e0, e3, e4, e5, 0.1f, false,
                Vector3.up, new Vector3(0f, -1f, -1f).normalized, out var off1a, out var off1b, out var off2a, out var off2b);

            // The flat face's leg moves a full 0.1 along -z at both of its ends.
            Assert.Equal(new Vector3(0f, 0f, -0.1f), off1a);
            Assert.Equal(new Vector3(1f, 0f, -0.1f), off1b);
            // The sloped face's leg moves 0.1 along -x, so off2b is v2 + (-0.1, 0, 0); the slope
            // does not scale the distance.
            Assert.Equal(new Vector3(-0.1f, 0f, 0f), off2a);
            Assert.Equal(new Vector3(-0.1f, 1f, -1f), off2b);
        }

        /// <summary>The corners of a regular tetrahedron with edges of length 1.</summary>
        static readonly Vector3[] TetrahedronCorners =
        {
            new Vector3(0f, 0f, 0f), new Vector3(1f, 0f, 0f), new Vector3(0.5f, 0f, Mathf.Sqrt(3f) / 2f),
            new Vector3(0.5f, Mathf.Sqrt(2f / 3f), Mathf.Sqrt(3f) / 6f)
        };

        /// <summary>The regular tetrahedron as Unity builds one: 3 vertices a face, wound as the cube's faces are.</summary>
        static Mesh Tetrahedron()
        {
            var c = TetrahedronCorners;
            // The centre serves only to tell which way each face points.
            var centre = (c[0] + c[1] + c[2] + c[3]) / 4f;
            var verts = new List<Vector3>();
            foreach (var (i, j, k) in new[] { (0, 1, 2), (0, 3, 1), (1, 3, 2), (2, 3, 0) })
                verts.AddRange(Vector3.Dot(Vector3.Cross(c[j] - c[i], c[k] - c[i]), c[i] - centre) > 0f
                    ? new[] { c[i], c[j], c[k] } : new[] { c[i], c[k], c[j] });
            // Triangles are simply 0 to 11: each face owns its three vertices.
            var mesh = new Mesh { vertices = verts.ToArray(), triangles = Enumerable.Range(0, verts.Count).ToArray() };
            mesh.RecalculateNormals();
            return mesh;
        }

        [Fact]
        public async Task Two_edges_at_any_corner_of_a_regular_tetrahedron_are_clamped_alike()
        {
            var mesh = Tetrahedron();
            var parameters = BevelParams.DefaultChamfer;
            // 0.6 on edges of length 1 meeting at 60 degrees is more than the two cuts can take
            // without overlap.
            parameters.Amount = 0.6f;

            // The corners are alike, so a chamfer too wide for two edges meeting at 60 degrees is clamped alike at each.
            var offsets = new List<float>();
            // Edge s to s + 1 leaves the corner and edge s + 2 to s arrives at it, so corner and
            // vertex order both vary while the geometry stays the same.
            for (int s = 0; s < 4; s++)
            {
                var corner = TetrahedronCorners[s];
                var edges = new[]
                {
                    new EdgePair(IndexAt(mesh, corner), IndexAt(mesh, TetrahedronCorners[(s + 1) % 4])),
                    new EdgePair(IndexAt(mesh, TetrahedronCorners[(s + 2) % 4]), IndexAt(mesh, corner))
                };
                // Each run starts from the same untouched mesh.
                var result = await BevelProcessor.ProcessAsync(mesh, StableEdgeHandleFactory.MintMany(mesh, edges), parameters);
                Assert.True(result.Success, result.ErrorMessage);
                Assert.True(result.OffsetsWereClamped);
                offsets.Add(result.EffectiveOffset);
            }
            // All four clamped offsets must agree to 2 decimal places and stay below the requested
            // 0.6.
            Assert.All(offsets, o => Assert.Equal(offsets[0], o, 2));
            Assert.True(offsets[0] < parameters.Amount);
        }

        [Fact]
        public async Task Fillet_with_the_step_profile_cuts_a_stair_of_square_faces()
        {
            var parameters = BevelParams.DefaultFillet;
            // Profile 0 is the step profile named in the method's own name.
            parameters.Profile = 0f;
            var mesh = await Bevel(Cube(), TopFrontEdge(Cube()), parameters);

            // Profile 0 steps in to the line 0.1 inside both faces and out again, so every face stays square to an axis.
            var v = mesh.vertices;
            var t = mesh.triangles;
            for (int i = 0; i < t.Length; i += 3)
            {
                // Face normal from the cross product; a degenerate triangle would give a zero
                // vector and fail the check below.
                var n = Vector3.Cross(v[t[i + 1]] - v[t[i]], v[t[i + 2]] - v[t[i]]).normalized;
                // A unit normal whose largest component is 1 has its other components at 0, so the
                // face lies square to an axis.
                Assert.Equal(1f, Mathf.Max(Mathf.Abs(n.x), Mathf.Abs(n.y), Mathf.Abs(n.z)), 3);
            }
            // The stair's inner corner on the -x end face, 0.1 inside both the top and the front.
            Assert.Contains(Distinct(v), p => (p - new Vector3(-0.5f, 0.4f, -0.4f)).sqrMagnitude < Eps * Eps);
        }

        [Fact]
        public async Task Edge_handles_resolve_to_the_same_edge_after_the_mesh_is_rebuilt()
        {
            var cube = Cube();
            var edge = TopFrontEdge(cube);
            // The handle records the end positions (PositionA, PositionB) checked below.
            var handle = StableEdgeHandleFactory.Mint(cube, edge.VertexA, edge.VertexB);

            // The rebuild numbers the vertices anew (faces in reverse order), as a regenerated shape does.
            var verts = cube.vertices.Reverse().ToArray();
            // Index i maps to Length - 1 - i, so every triangle keeps its positions and winding;
            // for example, vertex 0 becomes 23.
            var tris = cube.triangles.Select(i => verts.Length - 1 - i).ToArray();
            var rebuilt = new Mesh { vertices = verts, triangles = tris };
            rebuilt.RecalculateNormals();

            var heMesh = MeshConverter.FromSnapshot(MeshConverter.Snapshot(rebuilt));
            var resolved = new StableEdgeResolver(heMesh).Resolve(in handle);
            // High or better is needed; the resolver's Diagnostic is the failure message.
            Assert.True(resolved.Confidence >= ResolveConfidence.High, resolved.Diagnostic);
            var (a, b) = heMesh.GetEdgeVertices(resolved.Edge);
            var ends = new[] { heMesh.GetVertex(a).Position, heMesh.GetVertex(b).Position };
            // Either end may come back as either vertex, so each handle position is only required
            // to be among the two.
            Assert.Contains(ends, p => (p - handle.PositionA).sqrMagnitude < Eps * Eps);
            Assert.Contains(ends, p => (p - handle.PositionB).sqrMagnitude < Eps * Eps);

            // The old handle still drives a bevel of the rebuilt mesh.
            var result = await BevelProcessor.ProcessAsync(rebuilt, new[] { handle }, BevelParams.DefaultChamfer);
            Assert.True(result.Success, result.ErrorMessage);
            // The same 10 points as the single-edge chamfer.
            Assert.Equal(10, Distinct(result.ResultSnapshot.Vertices).Count);
        }

        [Fact]
        public async Task A_handle_whose_edge_is_gone_fails_the_bevel_with_a_message()
        {
            var handle = StableEdgeHandleFactory.Mint(Cube(), TopFrontEdge(Cube()));
            // Shifted 3 along x, so no point of this cube lies where the handle's ends were.
            var moved = Cube(new Vector3(3f, 0f, 0f));

            Assert.Equal(ResolveConfidence.Unresolved, StableEdgeHandleFactory.Resolve(moved, handle).Confidence);
            var result = await BevelProcessor.ProcessAsync(moved, new[] { handle }, BevelParams.DefaultChamfer);
            Assert.False(result.Success);
            // Only the prefix is fixed; the rest of the message is not checked.
            Assert.StartsWith("No StableEdgeHandle could be resolved", result.ErrorMessage);
        }

        [Fact]
        public async Task Zero_amount_and_empty_selection_are_refused()
        {
            var cube = Cube();
            var handles = StableEdgeHandleFactory.MintMany(cube, new[] { TopFrontEdge(cube) });
            var parameters = BevelParams.DefaultChamfer;
            parameters.Amount = 0f;

            // Each refusal is checked on its own: a zero amount with a valid selection, and an
            // empty selection with the default amount.
            Assert.Equal("Amount must be positive.", (await BevelProcessor.ProcessAsync(cube, handles, parameters)).ErrorMessage);
            Assert.Equal("No edges selected.", (await BevelProcessor.ProcessAsync(cube, new StableEdgeHandle[0], BevelParams.DefaultChamfer)).ErrorMessage);
        }

        /// <summary>The cube with a mesh collider, seen by a camera 5 units in front of its front (-z) face.</summary>
        static (MeshFilter filter, Camera camera) Scene()
        {
            var shape = new GameObject("Shape");
            var filter = shape.AddComponent<MeshFilter>();
            filter.sharedMesh = Cube();
            shape.AddComponent<MeshCollider>();
            var eye = new GameObject("Camera");
            // A Unity camera with the default rotation looks along +z, so it faces the cube's -z
            // face head on.
            eye.transform.position = new Vector3(0f, 0f, -5f);
            return (filter, eye.AddComponent<Camera>());
        }

        [Fact]
        public void A_screen_point_over_an_edge_picks_that_edge()
        {
            var (filter, camera) = Scene();
            var filterOfDiagonals = new CoplanarEdgeFilter(filter.sharedMesh, 1f);
            // Projects a point on the top front edge and moves it 3 pixels down in screen y (up is
            // +y), onto the front face; the conversion to Vector2 drops the depth.
            Vector2 nearTopEdge = camera.WorldToScreenPoint(new Vector3(0.1f, 0.5f, -0.5f)) - new Vector3(0f, 3f, 0f);

            // The picked edge must lie within 4 pixels, and the point sits 3 pixels from the edge.
            var hit = EdgePicker.PickEdge(filter, camera, nearTopEdge, 10f, filterOfDiagonals);

            Assert.True(hit.HasValue);
            var mesh = filter.sharedMesh;
            var ends = new[] { mesh.vertices[hit.Value.Edge.VertexA], mesh.vertices[hit.Value.Edge.VertexB] };
            // Both ends must lie on the line y = 0.5, z = -0.5, the top front edge, not on a face
            // diagonal.
            Assert.All(ends, p => Assert.True(Mathf.Abs(p.y - 0.5f) < Eps && Mathf.Abs(p.z + 0.5f) < Eps));
            Assert.True(hit.Value.ScreenDistance < 4f);

            var face = EdgePicker.PickFace(filter, camera, nearTopEdge);
            Assert.True(face.HasValue);
            // The face pick lands on the front face, at z = -0.5.
            Assert.Equal(-0.5f, face.Value.WorldPoint.z, 4);
            // A point near the screen corner, well clear of the cube, must pick nothing.
            Assert.Null(EdgePicker.PickEdge(filter, camera, new Vector2(10f, 10f)));
        }

        [Fact]
        public void Coplanar_filtering_hides_the_diagonals_of_the_cube_faces()
        {
            var (filter, camera) = Scene();
            var mesh = filter.sharedMesh;
            // The front face's centre lies on its b to b + 2 diagonal.
            Vector2 faceCentre = camera.WorldToScreenPoint(new Vector3(0f, 0f, -0.5f));

            // Unfiltered, the point on the front face's diagonal picks the diagonal; filtered, nothing is near.
            var diagonal = EdgePicker.PickEdge(filter, camera, faceCentre, 10f);
            Assert.True(diagonal.HasValue);
            var filterOfDiagonals = new CoplanarEdgeFilter(mesh, 1f);
            Assert.True(filterOfDiagonals.IsCoplanar(diagonal.Value.Edge));
            // Once the diagonal is hidden, no edge is within 10 pixels of the centre.
            Assert.Null(EdgePicker.PickEdge(filter, camera, faceCentre, 10f, filterOfDiagonals));

            // Over every triangle edge: coplanar exactly when the ends differ in two coordinates (a face diagonal).
            var v = mesh.vertices;
            var t = mesh.triangles;
            for (int i = 0; i < t.Length; i++)
            {
                // Pairs each triangle slot with the next slot in the same triangle, wrapping from
                // slot 2 back to slot 0, so all three edges of every triangle are visited.
                int a = t[i], b = t[i % 3 == 2 ? i - 2 : i + 1];
                var d = v[a] - v[b];
                // A side of a cube face differs in one coordinate and a diagonal in two.
                int differing = (Mathf.Abs(d.x) > Eps ? 1 : 0) + (Mathf.Abs(d.y) > Eps ? 1 : 0) + (Mathf.Abs(d.z) > Eps ? 1 : 0);
                Assert.Equal(differing == 2, filterOfDiagonals.IsCoplanar(a, b));
            }
        }

        [Fact]
        public void Quads_are_rebuilt_from_the_triangle_pairs_of_a_cube()
        {
            var heMesh = MeshConverter.FromSnapshot(MeshConverter.Snapshot(Cube()));

            var result = QuadReconstructor.ReconstructQuads(heMesh);

            // One merged pair and one removed diagonal per face: 6 of each, with no triangle left
            // over.
            Assert.Equal(6, result.MergedPairCount);
            Assert.Equal(0, result.RemainingTriangleCount);
            Assert.Equal(6, result.RemovedEdgeKeys.Count);
            Assert.Equal(6, heMesh.AllFaces().Count());
            Assert.All(heMesh.AllFaces(), f => Assert.Equal(4, heMesh.GetFaceVertexCount(f)));
            var back = MeshConverter.ToSnapshot(heMesh);
            // Converting back splits each quad again, giving 24 vertices and 12 triangles.
            Assert.Equal(24, back.VertexCount);
            Assert.Equal(12, back.TriangleCount);
        }

        [Fact]
        public void The_boundary_of_a_picked_cube_face_is_its_four_edges()
        {
            var cube = Cube();
            var heMesh = MeshConverter.FromSnapshot(MeshConverter.Snapshot(cube));
            var t = cube.triangles;

            // The first triangle lies on the +x face, so its boundary should be that face's
            // square.
            var boundary = FaceRegionSelector.SelectSurfaceBoundary(heMesh, t[0], t[1], t[2], 1f);

            Assert.Equal(4, boundary.Count);
            float x = cube.vertices[t[0]].x;
            // Every boundary edge must lie in the picked face's plane, x = 0.5.
            Assert.All(boundary, e => Assert.True(Mathf.Abs(cube.vertices[e.VertexA].x - x) < Eps && Mathf.Abs(cube.vertices[e.VertexB].x - x) < Eps));
        }

        [Fact]
        public void An_edge_loop_runs_round_a_grid_wrapped_into_a_tube()
        {
            // A grid of 8 columns round and 3 rows up, wrapped into a tube of radius 1.
            const int columns = 8, rows = 3;
            var verts = new List<Vector3>();
            // Rows 0 to 3 give 4 rings of 8 vertices, with vertex r * columns + c at height r.
            for (int r = 0; r <= rows; r++)
                for (int c = 0; c < columns; c++)
                {
                    float angle = c * 2f * Mathf.PI / columns;
                    verts.Add(new Vector3(Mathf.Cos(angle), r, Mathf.Sin(angle)));
                }
            var tris = new List<int>();
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < columns; c++)
                {
                    // b wraps with (c + 1) % columns, so the last column joins the first and
                    // closes the tube; d and e are a and b one ring up.
                    int a = r * columns + c, b = r * columns + (c + 1) % columns, d = a + columns, e = b + columns;
                    tris.AddRange(new[] { a, d, e, a, e, b });
                }
            var mesh = new Mesh { vertices = verts.ToArray(), triangles = tris.ToArray() };
            mesh.RecalculateNormals();
            var heMesh = MeshConverter.FromSnapshot(MeshConverter.Snapshot(mesh));

            // Vertices 16 and 17 are columns 0 and 1 of ring 2, at y = 2, an inner ring with faces
            // above and below.
            var loop = EdgeLoopSelector.SelectLoop(heMesh, new EdgePair(columns * 2, columns * 2 + 1));

            Assert.Equal(columns, loop.Count);
            Assert.All(loop, e => Assert.True(verts[e.VertexA].y == 2f && verts[e.VertexB].y == 2f));
            // The loop must pass through 8 different vertices, so it closes round the ring once
            // with no repeats.
            Assert.Equal(columns, loop.SelectMany(e => new[] { e.VertexA, e.VertexB }).Distinct().Count());
        }
    }
}

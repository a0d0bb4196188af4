/*
 * Draws screen-space outlines around registered renderers and lines along their hard mesh edges as
 * a post-process on the attached camera. Static Register and Unregister methods fill three
 * renderer sets on the component stored in Instance by Awake; these calls do nothing while no
 * instance exists. Each frame, OnRenderImage draws object silhouettes into one R8 texture and
 * depth-tested edge lines into another, then binds both to the outline material, which composites
 * them over the source image in a single Blit. Edge-line meshes are built once per source mesh,
 * cached, and destroyed together with the materials in OnDestroy.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Sketch.Rendering
{
    [RequireComponent(typeof(Camera))]
    public class ScreenSpaceOutlineEffect : MonoBehaviour
    {
        [Header("Shaders")]
        [SerializeField] private Shader _silhouetteShader;
        [SerializeField] private Shader _screenSpaceOutlineShader;
        /// <summary>
        /// GetObjectId uses this as the number of distinct ID values; 85 and the step of 31 share
        /// no factor, so 85 consecutive indices get 85 different IDs before the sequence repeats.
        /// </summary>
        private const int ObjectIdPaletteSize = 85;
        /// <summary>
        /// Successive objects are spaced 31 palette slots apart, so neighbours get very different
        /// grey levels; EdgeKey.GetHashCode also reuses this value as its multiplier.
        /// </summary>
        private const int ObjectIdPaletteStep = 31;

        [Header("Outline Settings")]
        public Color outlineColor = new Color(0.2f, 0.2f, 0.2f, 1.0f);
        [Range(0.5f, 5f)] public float outlineThickness = 1.0f;
        public Color meshEdgeColor = new Color(0f, 0f, 0f, 0.9f);
        [Range(1f, 4f)] public float meshEdgeThickness = 1.5f;

        private Material _silhouetteMaterial;
        private Material _outlineMaterial;
        private Material _meshEdgeMaterial;
        private Camera _camera;
        // Renderers that participate in the outline group.
        private readonly HashSet<Renderer> _registeredRenderers = new HashSet<Renderer>();
        /// <summary>
        /// Selection-only renderers are drawn into the silhouette even when their Renderer
        /// component is disabled.
        /// </summary>
        private readonly HashSet<Renderer> _selectionOnlyRenderers = new HashSet<Renderer>();
        private readonly HashSet<Renderer> _meshEdgeRenderers = new HashSet<Renderer>();
        /// <summary>
        /// Maps each source mesh to the generated line mesh of its hard and boundary edges; the
        /// values belong to this component, the keys do not.
        /// </summary>
        private readonly Dictionary<Mesh, Mesh> _hardEdgeMeshCache = new Dictionary<Mesh, Mesh>();

        /// <summary>
        /// Two faces whose unit normals have a dot product below 0.98, an angle of roughly 11.5
        /// degrees or more, make their shared edge hard.
        /// </summary>
        private const float HardEdgeNormalDotThreshold = 0.98f;
        /// <summary>
        /// Positions are rounded to 1/10000 of a unit, so split vertices at the same place, such as
        /// UV seams, produce the same edge key.
        /// </summary>
        private const float EdgeVertexQuantizeScale = 10000f;

        /// <summary>
        /// Maps an index to a value in (0, 1), leaving 0 for the black background. Index 1 gives
        /// (31 % 85 + 1) / 86 = 32/86 ≈ 0.372, index 2 gives 63/86 ≈ 0.733, and index 3 gives (93 %
        /// 85 + 1) / 86 = 9/86 ≈ 0.105.
        /// </summary>
        private static float GetObjectId(int objectIndex)
        {
            return (((objectIndex * ObjectIdPaletteStep) % ObjectIdPaletteSize) + 1) / (ObjectIdPaletteSize + 1f);
        }

        // Register a renderer to be outlined as a combined group
        public static void Register(Renderer renderer)
        {
            if (Instance != null && renderer != null)
            {
                Instance._registeredRenderers.Add(renderer);
            }
        }

        // Unregister a renderer
        public static void Unregister(Renderer renderer)
        {
            // Removes the renderer from the group set and the mesh-edge set but not from the
            // selection set; use UnregisterSelectionOutline for that one.
            if (Instance != null && renderer != null)
            {
                // HashSet.Remove is a no-op when the item isn't present, so no Contains guard needed.
                Instance._registeredRenderers.Remove(renderer);
                Instance._meshEdgeRenderers.Remove(renderer);
            }
        }

        public static void RegisterMeshEdges(Renderer renderer)
        {
            if (Instance != null && renderer != null)
            {
                Instance._meshEdgeRenderers.Add(renderer);
            }
        }

        public static void UnregisterMeshEdges(Renderer renderer)
        {
            if (Instance != null && renderer != null)
            {
                Instance._meshEdgeRenderers.Remove(renderer);
            }
        }

        public static void RegisterSelectionOutline(Renderer renderer)
        {
            if (Instance != null && renderer != null)
            {
                Instance._selectionOnlyRenderers.Add(renderer);
            }
        }

        public static void UnregisterSelectionOutline(Renderer renderer)
        {
            if (Instance != null && renderer != null)
            {
                Instance._selectionOnlyRenderers.Remove(renderer);
            }
        }
        // Singleton pattern for easy access
        public static ScreenSpaceOutlineEffect Instance { get; private set; }

        private void Awake()
        {
            // The most recently awakened component takes Instance; OnDestroy clears it only if it
            // still points at this component.
            Instance = this;
            _camera = GetComponent<Camera>();

            // Create outline material
            if (_silhouetteShader != null)
            {
                _silhouetteMaterial = new Material(_silhouetteShader);
            }
            else
            {
                Debug.LogError("ScreenSpaceOutlineEffect: silhouette shader reference not assigned.");
            }

            if (_screenSpaceOutlineShader != null)
            {
                _outlineMaterial = new Material(_screenSpaceOutlineShader);
            }
            else
            {
                Debug.LogError("ScreenSpaceOutlineEffect: outline shader reference not assigned.");
            }

            // The edge material blends by alpha, culls nothing, writes no depth and tests
            // LessEqual, so edge lines behind the depth primed in RenderMeshEdges are rejected.
            var edgeShader = Shader.Find("Hidden/Internal-Colored");
            if (edgeShader != null)
            {
                _meshEdgeMaterial = new Material(edgeShader);
                _meshEdgeMaterial.hideFlags = HideFlags.HideAndDontSave;
                _meshEdgeMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                _meshEdgeMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                _meshEdgeMaterial.SetInt("_Cull", 0);
                _meshEdgeMaterial.SetInt("_ZWrite", 0);
                _meshEdgeMaterial.SetInt("_ZTest", (int)UnityEngine.Rendering.CompareFunction.LessEqual); // LEqual
                _meshEdgeMaterial.SetColor("_Color", Color.white);
            }
            else
            {
                Debug.LogError("ScreenSpaceOutlineEffect: Hidden/Internal-Colored shader not found.");
            }
        }

        /// <summary>
        /// Only objects created by this component are destroyed: the three materials and the cached
        /// edge meshes, never the source meshes used as cache keys.
        /// </summary>
        private void OnDestroy()
        {
            if (_silhouetteMaterial != null)
            {
                Destroy(_silhouetteMaterial);
            }

            if (_outlineMaterial != null)
            {
                Destroy(_outlineMaterial);
            }

            if (_meshEdgeMaterial != null)
            {
                Destroy(_meshEdgeMaterial);
            }

            foreach (Mesh mesh in _hardEdgeMeshCache.Values)
            {
                if (mesh != null)
                {
                    Destroy(mesh);
                }
            }

            _hardEdgeMeshCache.Clear();

            if (Instance == this)
            {
                Instance = null;
            }
        }
        

        // This is used to pass the render result to the next pass
        private void OnRenderImage(RenderTexture src, RenderTexture dst)
        {
            // With a missing material, or with all three sets empty, the frame is copied through
            // unchanged. A missing edge material does not stop the effect; RenderMeshEdges then
            // returns a black texture.
            if (_outlineMaterial == null || _silhouetteMaterial == null ||
                (_registeredRenderers.Count == 0 && _selectionOnlyRenderers.Count == 0 && _meshEdgeRenderers.Count == 0))
            {
                UnityEngine.Graphics.Blit(src, dst);
                return;
            }

            // Create a temporary render texture for the silhouette render
            RenderTexture silhouetteRT = RenderTexture.GetTemporary(
                src.width, src.height, 16, RenderTextureFormat.R8);
            // Point filtering keeps ID values exact at object borders, where bilinear filtering
            // would blend two IDs into a value that belongs to a third object.
            silhouetteRT.filterMode = FilterMode.Point;

            // Set the render target to the silhouette texture
            RenderTexture prevRT = RenderTexture.active;
            // The silhouette pass draws into the temporary texture; the previous target is
            // restored before the edge pass and the final Blit.
            RenderTexture.active = silhouetteRT;

            // Clear with black (background)
            GL.Clear(true, true, Color.black);

            // Render silhouettes manually by drawing meshes
            GL.PushMatrix();
            GL.LoadProjectionMatrix(_camera.projectionMatrix);

            // The index is shared by both sets, so selection-only objects continue numbering after
            // group objects and each drawn object gets its own ID, up to 85.
            int objectIndex = 0;
            RenderSilhouetteSet(_registeredRenderers, false, ref objectIndex);
            RenderSilhouetteSet(_selectionOnlyRenderers, true, ref objectIndex);
            GL.PopMatrix();

            // Restore the render target
            RenderTexture.active = prevRT;
            // A texture is always returned, even for an empty set, so both temporaries can be
            // released unconditionally at the end.
            RenderTexture meshEdgeRT = RenderMeshEdges(_meshEdgeRenderers, src.width, src.height);

            // Set the silhouette texture for the outline shader
            _outlineMaterial.SetTexture("_SilhouetteTex", silhouetteRT);
            _outlineMaterial.SetTexture("_MeshEdgeTex", meshEdgeRT);
            _outlineMaterial.SetColor("_OutlineColor", outlineColor);
            _outlineMaterial.SetColor("_MeshEdgeColor", meshEdgeColor);
            _outlineMaterial.SetFloat("_OutlineThickness", outlineThickness);
            _outlineMaterial.SetFloat("_MeshEdgeThickness", meshEdgeThickness);

            // Render the outline using our post-processing effect
            UnityEngine.Graphics.Blit(src, dst, _outlineMaterial);

            // Release temporary render textures
            RenderTexture.ReleaseTemporary(silhouetteRT);
            RenderTexture.ReleaseTemporary(meshEdgeRT);
        }

        /// <summary>
        /// Renderers that fail TryGetRenderableMesh are skipped without using up an index. Each
        /// mesh is drawn with its MeshFilter's world matrix.
        /// </summary>
        private void RenderSilhouetteSet(HashSet<Renderer> renderers, bool includeDisabledRenderers, ref int objectIndex)
        {
            foreach (Renderer renderer in renderers)
            {
                if (!TryGetRenderableMesh(renderer, includeDisabledRenderers, out MeshFilter filter, out Mesh mesh))
                    continue;

                objectIndex++;
                // The ID is set before SetPass because SetPass is what applies the material's
                // current properties to the following DrawMeshNow.
                _silhouetteMaterial.SetFloat("_ObjectID", GetObjectId(objectIndex));
                _silhouetteMaterial.SetPass(0);
                UnityEngine.Graphics.DrawMeshNow(mesh, filter.transform.localToWorldMatrix);
            }
        }

        /// <summary>
        /// Returns a temporary texture that the caller must release. Bilinear filtering lets the
        /// outline shader sample the thin lines smoothly.
        /// </summary>
        private RenderTexture RenderMeshEdges(HashSet<Renderer> renderers, int width, int height)
        {
            RenderTexture meshEdgeRT = RenderTexture.GetTemporary(width, height, 16, RenderTextureFormat.R8);
            meshEdgeRT.filterMode = FilterMode.Bilinear;

            RenderTexture prevRT = RenderTexture.active;
            RenderTexture.active = meshEdgeRT;
            GL.Clear(true, true, Color.black);

            // Without the edge material the black texture is returned as is, so no mesh edges
            // appear.
            if (_meshEdgeMaterial == null)
            {
                RenderTexture.active = prevRT;
                return meshEdgeRT;
            }

            // The depth pass primes the depth buffer for every registered renderer. The edge mesh
            // is then drawn with LEqual, so only visible edges emit white edge geometry.
            GL.PushMatrix();
            GL.LoadProjectionMatrix(_camera.projectionMatrix);

            // The depth pass uses ID 0, the same value the texture was cleared to.
            _silhouetteMaterial.SetFloat("_ObjectID", 0f);
            _silhouetteMaterial.SetPass(0);
            foreach (Renderer renderer in renderers)
            {
                if (!TryGetRenderableMesh(renderer, false, out MeshFilter filter, out Mesh mesh))
                    continue;

                UnityEngine.Graphics.DrawMeshNow(mesh, filter.transform.localToWorldMatrix);
            }

            _meshEdgeMaterial.SetColor("_Color", Color.white);
            _meshEdgeMaterial.SetPass(0);

            // Second pass over the same renderers, with the same visibility rules, drawing each
            // one's cached line mesh.
            foreach (Renderer renderer in renderers)
            {
                if (!TryGetRenderableMesh(renderer, false, out MeshFilter filter, out Mesh mesh))
                    continue;

                Mesh edgeMesh = GetHardEdgeMesh(mesh);
                // A mesh that has no boundary and no hard edges produces a line mesh with no
                // vertices.
                if (edgeMesh == null || edgeMesh.vertexCount == 0)
                    continue;

                UnityEngine.Graphics.DrawMeshNow(edgeMesh, filter.transform.localToWorldMatrix);
            }

            GL.PopMatrix();
            RenderTexture.active = prevRT;
            return meshEdgeRT;
        }

        /// <summary>
        /// Succeeds only for a renderer whose GameObject is active in the hierarchy and that has a
        /// MeshFilter with a shared mesh. A disabled Renderer component is accepted only when
        /// includeDisabledRenderer is true.
        /// </summary>
        private static bool TryGetRenderableMesh(Renderer renderer, bool includeDisabledRenderer, out MeshFilter meshFilter, out Mesh mesh)
        {
            meshFilter = null;
            mesh = null;

            if (renderer == null || !renderer.gameObject.activeInHierarchy)
                return false;

            if (!includeDisabledRenderer && !renderer.enabled)
                return false;

            meshFilter = renderer.GetComponent<MeshFilter>();
            if (meshFilter == null || meshFilter.sharedMesh == null)
                return false;

            mesh = meshFilter.sharedMesh;
            return true;
        }

        /// <summary>
        /// Builds the line mesh once per source Mesh instance and returns the cached one after
        /// that; the cache is emptied only in OnDestroy.
        /// </summary>
        private Mesh GetHardEdgeMesh(Mesh sourceMesh)
        {
            if (sourceMesh == null)
                return null;

            if (_hardEdgeMeshCache.TryGetValue(sourceMesh, out Mesh cachedMesh))
                return cachedMesh;

            Vector3[] vertices = sourceMesh.vertices;
            int[] triangles = sourceMesh.triangles;
            var edges = new Dictionary<EdgeKey, EdgeInfo>();

            // Reads whole index triples only, so a trailing incomplete triangle is ignored.
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                int indexA = triangles[i];
                int indexB = triangles[i + 1];
                int indexC = triangles[i + 2];

                if (!IsValidVertexIndex(vertices, indexA) ||
                    !IsValidVertexIndex(vertices, indexB) ||
                    !IsValidVertexIndex(vertices, indexC))
                {
                    continue;
                }

                Vector3 a = vertices[indexA];
                Vector3 b = vertices[indexB];
                Vector3 c = vertices[indexC];
                Vector3 faceNormal = Vector3.Cross(b - a, c - a);

                // Triangles with zero area have no usable normal and add no edges.
                if (faceNormal.sqrMagnitude <= Mathf.Epsilon)
                    continue;

                faceNormal.Normalize();
                // Each of the three edges receives this face's normal; edges are keyed by
                // position, not by index, so faces that sit on split vertices still count as
                // neighbours.
                AddHardEdgeCandidate(edges, vertices, indexA, indexB, faceNormal);
                AddHardEdgeCandidate(edges, vertices, indexB, indexC, faceNormal);
                AddHardEdgeCandidate(edges, vertices, indexC, indexA, faceNormal);
            }

            var outputVertices = new List<Vector3>();
            var outputIndices = new List<int>();

            foreach (EdgeInfo edge in edges.Values)
            {
                // An edge is drawn when exactly one face uses it (an open boundary) or when its
                // faces differ enough in direction.
                if (!edge.ShouldDraw) continue;

                // No vertices are shared: N drawn edges give 2N vertices and 2N indices.
                outputIndices.Add(outputVertices.Count);
                outputVertices.Add(edge.A);
                outputIndices.Add(outputVertices.Count);
                outputVertices.Add(edge.B);
            }

            var mesh = new Mesh
            {
                name = sourceMesh.name + "_HardEdges",
                hideFlags = HideFlags.HideAndDontSave
            };
            // 16-bit indices reach only 65535; for example, 32768 edges give 65536 vertices and
            // need 32-bit indices.
            if (outputVertices.Count > 65535)
            {
                mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            }
            mesh.SetVertices(outputVertices);
            mesh.SetIndices(outputIndices, MeshTopology.Lines, 0, true, 0);
            mesh.RecalculateBounds();

            _hardEdgeMeshCache[sourceMesh] = mesh;
            return mesh;
        }

        /// <summary>
        /// Key that ignores edge direction: A→B and B→A produce the same value. For example,
        /// (1,0,0)→(0,0,0) and (0,0,0)→(1,0,0) both store _a = (0,0,0) and _b = (10000,0,0).
        /// </summary>
        private readonly struct EdgeKey
        {
            private readonly Vector3Int _a;
            private readonly Vector3Int _b;

            public EdgeKey(Vector3 a, Vector3 b)
            {
                Vector3Int qa = Quantize(a);
                Vector3Int qb = Quantize(b);

                if (Compare(qa, qb) <= 0)
                {
                    _a = qa;
                    _b = qb;
                }
                else
                {
                    _a = qb;
                    _b = qa;
                }
            }

            public override bool Equals(object obj)
            {
                if (obj is EdgeKey key)
                {
                    return _a.Equals(key._a) && _b.Equals(key._b);
                }

                return false;
            }

            public override int GetHashCode()
            {
                int hash = 17;
                hash = hash * ObjectIdPaletteStep + _a.GetHashCode();
                hash = hash * ObjectIdPaletteStep + _b.GetHashCode();
                return hash;
            }

            private static Vector3Int Quantize(Vector3 value)
            {
                return new Vector3Int(
                    Mathf.RoundToInt(value.x * EdgeVertexQuantizeScale),
                    Mathf.RoundToInt(value.y * EdgeVertexQuantizeScale),
                    Mathf.RoundToInt(value.z * EdgeVertexQuantizeScale));
            }

            /// <summary>
            /// Orders by x, then y, then z, which puts the two endpoints in a fixed order.
            /// </summary>
            private static int Compare(Vector3Int a, Vector3Int b)
            {
                if (a.x != b.x) return a.x.CompareTo(b.x);
                if (a.y != b.y) return a.y.CompareTo(b.y);
                return a.z.CompareTo(b.z);
            }
        }

        /// <summary>
        /// Collects the normals of the faces that share one edge. Each normal is compared only with
        /// the first one, so faces at (0,1,0) and (1,0,0) give dot 0 &lt; 0.98 and mark the edge
        /// hard, while coplanar faces give dot 1 and do not.
        /// </summary>
        private sealed class EdgeInfo
        {
            private Vector3 _firstNormal;
            private int _normalCount;
            private bool _isHard;

            public EdgeInfo(Vector3 a, Vector3 b)
            {
                A = a;
                B = b;
            }

            public Vector3 A { get; }
            public Vector3 B { get; }
            /// <summary>
            /// A single face means an open boundary; two or more faces draw only if one of them
            /// turned the edge hard.
            /// </summary>
            public bool ShouldDraw => _normalCount == 1 || _isHard;

            public void AddNormal(Vector3 normal)
            {
                if (_normalCount == 0)
                {
                    _firstNormal = normal;
                }
                else if (Vector3.Dot(_firstNormal, normal) < HardEdgeNormalDotThreshold)
                {
                    _isHard = true;
                }

                _normalCount++;
            }
        }

        private static bool IsValidVertexIndex(Vector3[] vertices, int index)
        {
            return index >= 0 && index < vertices.Length;
        }

        private static void AddHardEdgeCandidate(Dictionary<EdgeKey, EdgeInfo> edges, Vector3[] vertices, int indexA, int indexB, Vector3 faceNormal)
        {
            if (!IsValidVertexIndex(vertices, indexA) || !IsValidVertexIndex(vertices, indexB))
                return;

            Vector3 a = vertices[indexA];
            Vector3 b = vertices[indexB];
            // Edges between vertices at the same position have no length and are skipped.
            if ((a - b).sqrMagnitude <= Mathf.Epsilon)
                return;

            var key = new EdgeKey(a, b);
            // The first face to reach an edge creates its entry and keeps that face's own
            // unrounded endpoints for drawing.
            if (!edges.TryGetValue(key, out EdgeInfo edge))
            {
                edge = new EdgeInfo(a, b);
                edges.Add(key, edge);
            }

            edge.AddNormal(faceNormal);
        }
    }
}

/*
 * Keeps at most one preview object for text placement and owns the mesh it shows, destroying that
 * mesh when it is swapped out or cleared. CreateOrReplaceGhost clears any earlier ghost and builds
 * a new one at the given position and scale. UpdateGhostMesh swaps the mesh on the existing ghost,
 * and callers move the ghost through the returned or exposed transform.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Sketch.Helper
{
    /// <summary>
    /// Draggable preview mesh for Text placement (same material policy as <see cref="Sketch_ClonePreviewRenderHelper"/>).
    /// </summary>
    public static class Sketch_TextGhostPreviewHelper
    {
        private const float GhostAlpha = 0.9f;
        private static GameObject _ghost;
        /// <summary>
        /// The mesh this helper will destroy on replace or clear; a caller must not destroy a mesh
        /// after handing it over.
        /// </summary>
        private static Mesh _ownedMesh;
        private static readonly MaterialPropertyBlock PreviewPropertyBlock = new MaterialPropertyBlock();

        public static bool HasGhost => _ghost != null;

        public static Transform GhostTransform => _ghost != null ? _ghost.transform : null;

        public static Transform CreateOrReplaceGhost(Mesh displayMesh, Vector3 position, float uniformScale)
        {
            // Handing back the mesh the current ghost already owns keeps it alive.
            if (_ownedMesh == displayMesh)
                _ownedMesh = null;
            // Clearing destroys the old ghost and its owned mesh, unless that mesh is the one just
            // passed in.
            ClearGhost();
            // A null mesh leaves no ghost at all, because the old one is already gone.
            if (displayMesh == null)
                return null;

            _ghost = new GameObject("TextGhost");
            _ghost.layer = LayerMask.NameToLayer("3DScene");
            _ghost.transform.position = position;
            // Rotation is reset and scale is uniform: a uniformScale of 0.5 gives a local scale of
            // (0.5,0.5,0.5).
            _ghost.transform.rotation = Quaternion.identity;
            _ghost.transform.localScale = Vector3.one * uniformScale;

            var mf = _ghost.AddComponent<MeshFilter>();
            _ownedMesh = displayMesh;
            mf.sharedMesh = displayMesh;

            var mr = _ghost.AddComponent<MeshRenderer>();
            mr.sharedMaterial = ResolveGhostMeshMaterial();

            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;
            ApplyPreviewColor(mr, new Color(Color.cyan.r, Color.cyan.g, Color.cyan.b, GhostAlpha));

            return _ghost.transform;
        }

        public static bool UpdateGhostMesh(Mesh displayMesh)
        {
            if (_ghost == null || displayMesh == null)
                return false;

            var mf = _ghost.GetComponent<MeshFilter>();
            if (mf == null)
                return false;

            // Passing the mesh already shown keeps it; any other earlier mesh is destroyed before
            // ownership moves to the new one.
            if (_ownedMesh != null && _ownedMesh != displayMesh)
                Object.Destroy(_ownedMesh);

            _ownedMesh = displayMesh;
            mf.sharedMesh = displayMesh;
            return true;
        }

        /// <summary>
        /// Either part may be absent; each one is destroyed and forgotten only if it is present.
        /// </summary>
        public static void ClearGhost()
        {
            if (_ghost != null)
            {
                Object.Destroy(_ghost);
                _ghost = null;
            }

            if (_ownedMesh != null)
            {
                Object.Destroy(_ownedMesh);
                _ownedMesh = null;
            }
        }

        private static Material ResolveGhostMeshMaterial()
        {
            if (Sketch.Components.UI.SketchDrawingResourceManager.TransparentDefaultShapeMaterial != null)
                return Sketch.Components.UI.SketchDrawingResourceManager.TransparentDefaultShapeMaterial;
            return Sketch.Components.UI.SketchDrawingResourceManager.SolidDefaultShapeMaterial;
        }

        private static void ApplyPreviewColor(Renderer renderer, Color color)
        {
            if (renderer == null)
                return;

            PreviewPropertyBlock.Clear();
            PreviewPropertyBlock.SetColor("_Color", color);
            PreviewPropertyBlock.SetColor("_BaseColor", color);
            renderer.SetPropertyBlock(PreviewPropertyBlock);
        }
    }
}

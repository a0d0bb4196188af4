/*
 * Draws cyan see-through copies of a set of solid shapes, shifted by an offset. RefreshPreview
 * destroys the earlier ghosts, works out one world-space shift and builds one ghost per shape,
 * sharing that shape's mesh. Every ghost goes into a static list so the next refresh or
 * ClearPreview can destroy it.
 */
using System.Collections.Generic;
using Sketch.Components;
using Sketch.Components.UI;
using UnityEngine;
using UnityEngine.Rendering;

namespace Sketch.Helper
{
    public static class Sketch_ClonePreviewRenderHelper
    {
        /// <summary>
        /// Holds every ghost created since the last clear, shared by all callers.
        /// </summary>
        private static readonly List<GameObject> GhostObjects = new List<GameObject>();
        /// <summary>
        /// One block is reused for every ghost and cleared before each use, so no earlier color
        /// carries over.
        /// </summary>
        private static readonly MaterialPropertyBlock PreviewPropertyBlock = new MaterialPropertyBlock();
        private const float GhostAlpha = 0.9f;

        public static void RefreshPreview(List<SolidShape> sourceShapes, Vector3 offset)
        {
            ClearPreview();
            if (sourceShapes == null)
                return;

            // One delta for the whole set keeps the ghosts in the same arrangement as their
            // sources.
            var frameDelta = ResolveCloneFrameDelta(sourceShapes, offset);
            foreach (var sourceShape in sourceShapes)
            {
                if (sourceShape == null)
                    continue;

                CreateGhostMeshObject(
                    sourceShape,
                    sourceShape.transform.position + frameDelta,
                    sourceShape.transform.rotation);
            }
        }

        public static Vector3 ResolveCloneFrameDelta(IReadOnlyList<SolidShape> shapes, Vector3 offset)
        {
            if (shapes != null)
            {
                foreach (var shape in shapes)
                {
                    if (shape == null)
                        continue;

                    // The offset is read in the first non-null shape's local frame: with offset
                    // (1,0,0) and that shape turned 90 degrees about Y, the result is (0,0,-1).
                    // With no non-null shape, the offset is returned unchanged.
                    return shape.transform.rotation * offset;
                }
            }

            return offset;
        }

        public static void ClearPreview()
        {
            foreach (var ghostObject in GhostObjects)
            {
                if (ghostObject != null)
                    Object.Destroy(ghostObject);
            }

            GhostObjects.Clear();
        }

        private static void CreateGhostMeshObject(SolidShape sourceShape, Vector3 targetPosition, Quaternion targetRotation)
        {
            if (sourceShape == null || sourceShape.AttachedMeshFilter == null)
                return;

            var mesh = sourceShape.AttachedMeshFilter.sharedMesh;
            if (mesh == null)
                return;

            var ghostObject = new GameObject("CloneGhost");
            ghostObject.layer = LayerMask.NameToLayer("3DScene");
            ghostObject.transform.position = targetPosition;
            ghostObject.transform.rotation = targetRotation;
            ghostObject.transform.localScale = sourceShape.transform.localScale;

            var meshFilter = ghostObject.AddComponent<MeshFilter>();
            // The source mesh is shared, not copied, so destroying a ghost leaves the mesh itself
            // alone.
            meshFilter.sharedMesh = mesh;

            Renderer meshRenderer = ghostObject.AddComponent<MeshRenderer>();
            meshRenderer.sharedMaterial = ResolveGhostMeshMaterial();

            meshRenderer.shadowCastingMode = ShadowCastingMode.Off;
            meshRenderer.receiveShadows = false;
            // Color is set through a property block, so the shared material stays unchanged for
            // other renderers.
            ApplyPreviewColor(meshRenderer, new Color(Color.cyan.r, Color.cyan.g, Color.cyan.b, GhostAlpha));

            GhostObjects.Add(ghostObject);
        }

        private static Material ResolveGhostMeshMaterial()
        {
            if (SketchDrawingResourceManager.TransparentDefaultShapeMaterial != null)
                return SketchDrawingResourceManager.TransparentDefaultShapeMaterial;
            return SketchDrawingResourceManager.SolidDefaultShapeMaterial;
        }

        private static void ApplyPreviewColor(Renderer renderer, Color color)
        {
            if (renderer == null)
                return;

            PreviewPropertyBlock.Clear();
            // Both common color property names are set, so the tint works whichever of them the
            // shader uses.
            PreviewPropertyBlock.SetColor("_Color", color);
            PreviewPropertyBlock.SetColor("_BaseColor", color);
            renderer.SetPropertyBlock(PreviewPropertyBlock);
        }
    }
}

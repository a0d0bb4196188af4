/*
 * Builds and tears down temporary preview objects for linear and radial shape patterns.
 * RefreshPreview first destroys everything from the previous call, then validates the request. It
 * either lays copies out on a world-axis grid (linear) or rotates them about an axis through the
 * center (radial); the radial case also adds a translucent sphere and a segmented circle marking
 * the orbit. Every created object goes into one static list shared by all calls, and ClearPreview
 * empties it, so each refresh replaces the last preview. The radial axis is derived with the same
 * steps the radial pattern action uses to place the real copies.
 */
using System.Collections.Generic;
using Sketch.Components;
using Sketch.Components.UI;
using Sketch.Core.FSM;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;

namespace CyneRa.Actions
{
    public static class StereoAction_PatternPreviewRenderer
    {
        /// <summary>
        /// Serves both as a plain distance limit and, squared, as a threshold on squared vector
        /// lengths (0.001 squared is 0.000001), so near-zero radii and degenerate vectors are
        /// rejected.
        /// </summary>
        private const float MinRadialOrbitDistance = 0.001f;
        /// <summary>
        /// With 36 segments, each edge of the orbit circle spans 360 / 36 = 10 degrees.
        /// </summary>
        private const int CircleSegmentCount = 36;
        private const float RadialVolumeAlpha = 0.12f;
        private const float WireframeWidth = 0.08f;
        /// <summary>
        /// Static and shared by every caller: it holds each ghost, sphere and circle edge until
        /// ClearPreview destroys them, so only one preview set can be live at once.
        /// </summary>
        private static readonly List<GameObject> GhostObjects = new List<GameObject>();
        /// <summary>
        /// One block is reused for every renderer; ApplyPreviewColor clears it before each use so
        /// no color from the previous renderer carries over.
        /// </summary>
        private static readonly MaterialPropertyBlock PreviewPropertyBlock = new MaterialPropertyBlock();

        /// <summary>
        /// Validation differs by mode. Linear needs at least one enabled axis, Count of 2 or more
        /// and a non-zero spacing. Radial needs Count of 2 or more and a rotation axis derived from
        /// the reference shape. The warning label passed in is only ever hidden, here through
        /// ClearPreview.
        /// </summary>
        public static void RefreshPreview(
            List<SolidShape> sourceShapes,
            SolidShape referenceShape,
            PatternRequest request,
            Color ghostColor,
            PatternPreviewMaterials previewMaterials,
            TextMeshProUGUI previewLimitWarning = null)
        {
            // Clearing comes before any validation, so a request that is rejected still removes
            // the stale preview instead of leaving it on screen.
            ClearPreview(previewLimitWarning);

            if (sourceShapes == null || sourceShapes.Count == 0)
            {
                return;
            }

            if (request.Mode == PatternMode.Linear)
            {
                if (!HasAnyAxisEnabled(request))
                {
                    return;
                }

                // A zero spacing would stack every copy on the original. A negative spacing passes
                // this check and lays the copies out along the negative axes.
                if (request.Count < 2 || Mathf.Approximately(request.Spacing, 0f))
                {
                    return;
                }

                RenderLinearPreview(sourceShapes, request, ghostColor, previewMaterials);
                return;
            }

            // Count 1 would produce no copies, because the radial loop starts at index 1.
            if (request.Count < 2)
            {
                return;
            }

            // Fails when no usable reference shape exists or the reference sits on the center,
            // since no orbit plane can be formed then.
            if (!TryGetRotationAxis(sourceShapes, referenceShape, request.CenterPosition, request.PlaneRotationDegrees, out Vector3 rotationAxis, out Vector3 referencePosition))
            {
                return;
            }

            RenderRadialPreview(sourceShapes, request, ghostColor, previewMaterials, rotationAxis, referencePosition);
        }

        /// <summary>
        /// Runs the same checks as the radial branch of RefreshPreview without creating any
        /// objects, so a caller can decide up front whether a radial preview is possible.
        /// </summary>
        public static bool CanRenderRadialPreview(
            List<SolidShape> sourceShapes,
            SolidShape referenceShape,
            PatternRequest request)
        {
            if (sourceShapes == null || sourceShapes.Count == 0)
            {
                return false;
            }

            if (request.Count < 2)
            {
                return false;
            }

            return TryGetRotationAxis(sourceShapes, referenceShape, request.CenterPosition, request.PlaneRotationDegrees, out _, out _);
        }

        /// <summary>
        /// Object.Destroy is deferred to the end of the frame, so ghosts stay visible until then.
        /// Entries already destroyed elsewhere compare equal to null and are skipped before the
        /// list is reset.
        /// </summary>
        public static void ClearPreview(TextMeshProUGUI previewLimitWarning = null)
        {
            foreach (GameObject ghostObject in GhostObjects)
            {
                if (ghostObject != null)
                {
                    Object.Destroy(ghostObject);
                }
            }

            GhostObjects.Clear();
            if (previewLimitWarning != null)
            {
                previewLimitWarning.gameObject.SetActive(false);
            }
        }

        private static bool HasAnyAxisEnabled(PatternRequest request)
        {
            return request.XAxisEnabled || request.YAxisEnabled || request.ZAxisEnabled;
        }

        /// <summary>
        /// Each enabled axis contributes Count cells and each disabled axis one. For example, with
        /// X and Z enabled, Count 3 and spacing 2, there are 3 × 1 × 3 = 9 cells; skipping the
        /// origin leaves 8 offsets, such as (2,0,0) and (4,0,4). Every source shape is copied into
        /// each of those offsets.
        /// </summary>
        private static void RenderLinearPreview(
            List<SolidShape> sourceShapes,
            PatternRequest request,
            Color ghostColor,
            PatternPreviewMaterials previewMaterials)
        {
            int xCount = request.XAxisEnabled ? request.Count : 1;
            int yCount = request.YAxisEnabled ? request.Count : 1;
            int zCount = request.ZAxisEnabled ? request.Count : 1;

            // The bounds act only as a gate here: if no source shape has a mesh renderer, nothing
            // is drawn.
            if (!TryComputeSourceBounds(sourceShapes, out Bounds bounds))
            {
                return;
            }

            for (int x = 0; x < xCount; x++)
            {
                for (int y = 0; y < yCount; y++)
                {
                    for (int z = 0; z < zCount; z++)
                    {
                        // Cell (0,0,0) is where the originals already sit, so no ghost is drawn
                        // there.
                        if (x == 0 && y == 0 && z == 0)
                        {
                            continue;
                        }

                        // Offsets use world axes, so the copies are spaced along X, Y and Z
                        // regardless of each shape's own rotation.
                        Vector3 offset = (Vector3.right * request.Spacing * x) +
                                         (Vector3.up * request.Spacing * y) +
                                         (Vector3.forward * request.Spacing * z);

                        foreach (SolidShape sourceShape in sourceShapes)
                        {
                            if (sourceShape == null)
                            {
                                continue;
                            }

                            CreateGhostMeshObject(
                                sourceShape,
                                sourceShape.transform.position + offset,
                                sourceShape.transform.rotation,
                                ghostColor,
                                previewMaterials);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The orbit radius is the distance from the center to the reference position, not to each
        /// shape. Copies are placed at angles i × 360 / Count for i from 1 to Count − 1; Count 4
        /// gives 90, 180 and 270 degrees. Each copy's position is rotated about the center and its
        /// orientation is turned by the same rotation.
        /// </summary>
        private static void RenderRadialPreview(
            List<SolidShape> sourceShapes,
            PatternRequest request,
            Color ghostColor,
            PatternPreviewMaterials previewMaterials,
            Vector3 rotationAxis,
            Vector3 referencePosition)
        {
            Vector3 centerPosition = request.CenterPosition;
            float orbitRadius = (referencePosition - centerPosition).magnitude;

            if (orbitRadius <= MinRadialOrbitDistance)
            {
                return;
            }

            // The orbit volume is a sphere centered on the pattern center that reaches the
            // reference shape, tinted with the ghost color at a fixed low alpha.
            EmitPreviewSphere(
                centerPosition,
                orbitRadius,
                ResolveRadialVolumeMaterial(previewMaterials),
                new Color(ghostColor.r, ghostColor.g, ghostColor.b, RadialVolumeAlpha));

            // The circle lies in the plane perpendicular to the rotation axis, which is the plane
            // the copies move in, and is drawn fully opaque.
            EmitWireframeCircle(
                centerPosition,
                rotationAxis,
                orbitRadius,
                CircleSegmentCount,
                ResolveWireframeMaterial(previewMaterials),
                new Color(ghostColor.r, ghostColor.g, ghostColor.b, 1f));

            float angleStep = 360f / request.Count;

            for (int i = 1; i < request.Count; i++)
            {
                Quaternion rotation = Quaternion.AngleAxis(angleStep * i, rotationAxis);

                foreach (SolidShape sourceShape in sourceShapes)
                {
                    if (sourceShape == null)
                    {
                        continue;
                    }

                    // For example, with the center at the origin, a shape at (1,0,0), an axis of
                    // Vector3.up and 90 degrees, Unity's AngleAxis maps the offset to (0,0,-1).
                    Vector3 targetPosition = centerPosition + (rotation * (sourceShape.transform.position - centerPosition));
                    // Multiplying on the left applies the orbit rotation in world space after the
                    // shape's own rotation, so the copy keeps its orientation relative to the
                    // ring.
                    Quaternion targetRotation = rotation * sourceShape.transform.rotation;

                    CreateGhostMeshObject(
                        sourceShape,
                        targetPosition,
                        targetRotation,
                        ghostColor,
                        previewMaterials);
                }
            }
        }

        /// <summary>
        /// r is the unit direction from the center to the reference. A tangent perpendicular to r
        /// starts from world up, is turned about r by planeRotationDegrees, and the axis is r ×
        /// tangent. For example, with the center at the origin, the reference at (2,0,0) and 0
        /// degrees, r is (1,0,0), the tangent is (0,1,0) and the axis is (0,0,1), giving a vertical
        /// ring in the XY plane. At 90 degrees the tangent becomes (0,0,1) and the axis (0,-1,0),
        /// giving a horizontal ring.
        /// </summary>
        private static bool TryGetRotationAxis(List<SolidShape> sourceShapes, SolidShape referenceShape, Vector3 centerPosition, float planeRotationDegrees, out Vector3 rotationAxis, out Vector3 referencePosition)
        {
            rotationAxis = Vector3.zero;
            referencePosition = Vector3.zero;

            // Unity's overloaded null check is used, so a destroyed reference shape falls back to
            // the source list here.
            SolidShape firstSourceShape = referenceShape != null ? referenceShape : sourceShapes?.Find(shape => shape != null);
            if (firstSourceShape == null)
            {
                return false;
            }

            referencePosition = firstSourceShape.transform.position;
            Vector3 radius = referencePosition - centerPosition;
            // A reference on the center gives no direction to orbit from.
            if (radius.sqrMagnitude <= MinRadialOrbitDistance * MinRadialOrbitDistance)
            {
                return false;
            }

            Vector3 radiusDirection = radius.normalized;
            if (!TryGetStableVerticalPlaneTangent(radiusDirection, out Vector3 baseTangent))
            {
                return false;
            }

            Vector3 tangentDirection = Quaternion.AngleAxis(planeRotationDegrees, radiusDirection) * baseTangent;
            rotationAxis = Vector3.Cross(radiusDirection, tangentDirection).normalized;
            // r and the tangent are perpendicular unit vectors, so their cross product normally
            // has length 1; this check only rejects a degenerate result.
            return rotationAxis.sqrMagnitude > MinRadialOrbitDistance * MinRadialOrbitDistance;
        }

        /// <summary>
        /// Merges the world-space renderer bounds of every source that has a mesh renderer. Shapes
        /// that are null or have no renderer are skipped.
        /// </summary>
        private static bool TryComputeSourceBounds(List<SolidShape> sourceShapes, out Bounds bounds)
        {
            bounds = default;
            bool hasBounds = false;

            foreach (SolidShape sourceShape in sourceShapes)
            {
                if (sourceShape == null || sourceShape.AttachedMeshRenderer == null)
                {
                    continue;
                }

                if (!hasBounds)
                {
                    // The bounds are seeded from the first valid renderer rather than from the
                    // default value, because growing the default would also pull in the origin.
                    bounds = sourceShape.AttachedMeshRenderer.bounds;
                    hasBounds = true;
                    continue;
                }

                bounds.Encapsulate(sourceShape.AttachedMeshRenderer.bounds);
            }

            return hasBounds;
        }

        private static Material ResolveGhostMeshMaterial(PatternPreviewMaterials previewMaterials)
        {
            return previewMaterials.GhostMeshMaterial != null
                ? previewMaterials.GhostMeshMaterial
                : ResolveDefaultPreviewMaterial();
        }

        /// <summary>
        /// Each resolver tries its own specific material first, then the ghost mesh material, then
        /// the transparent default and finally the solid default.
        /// </summary>
        private static Material ResolveWireframeMaterial(PatternPreviewMaterials previewMaterials)
        {
            if (previewMaterials.WireframeMaterial != null)
            {
                return previewMaterials.WireframeMaterial;
            }

            return previewMaterials.GhostMeshMaterial != null ? previewMaterials.GhostMeshMaterial : ResolveDefaultPreviewMaterial();
        }

        private static Material ResolveRadialVolumeMaterial(PatternPreviewMaterials previewMaterials)
        {
            if (previewMaterials.RadialVolumeMaterial != null)
            {
                return previewMaterials.RadialVolumeMaterial;
            }

            return previewMaterials.GhostMeshMaterial != null ? previewMaterials.GhostMeshMaterial : ResolveDefaultPreviewMaterial();
        }

        private static Material ResolveDefaultPreviewMaterial()
        {
            return SketchDrawingResourceManager.TransparentDefaultShapeMaterial != null
                ? SketchDrawingResourceManager.TransparentDefaultShapeMaterial
                : SketchDrawingResourceManager.SolidDefaultShapeMaterial;
        }

        /// <summary>
        /// The ghost shares the source's mesh asset and gets only a MeshFilter and a MeshRenderer,
        /// so it has no collider. It has no parent, so its local scale is also its world scale.
        /// Sources without a mesh filter or shared mesh are skipped silently.
        /// </summary>
        private static void CreateGhostMeshObject(
            SolidShape sourceShape,
            Vector3 targetPosition,
            Quaternion targetRotation,
            Color ghostColor,
            PatternPreviewMaterials previewMaterials)
        {
            if (sourceShape == null || sourceShape.AttachedMeshFilter == null)
            {
                return;
            }

            Mesh sharedMesh = sourceShape.AttachedMeshFilter.sharedMesh;
            if (sharedMesh == null)
            {
                return;
            }

            GameObject ghostObject = new GameObject("PatternGhost");
            ghostObject.layer = LayerMask.NameToLayer("3DScene");
            ghostObject.transform.position = targetPosition;
            ghostObject.transform.rotation = targetRotation;
            ghostObject.transform.localScale = sourceShape.transform.localScale;

            ghostObject.AddComponent<MeshFilter>().sharedMesh = sharedMesh;
            Renderer renderer = ghostObject.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = ResolveGhostMeshMaterial(previewMaterials);
            renderer.shadowCastingMode = ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            // Ghost meshes are tinted cyan and take only the alpha from ghostColor; the sphere and
            // the circle use ghostColor's RGB.
            ApplyPreviewColor(renderer, new Color(Color.cyan.r, Color.cyan.g, Color.cyan.b, ghostColor.a));

            GhostObjects.Add(ghostObject);
        }

        /// <summary>
        /// Builds an orthonormal pair, right and up, perpendicular to the axis and walks
        /// segmentCount + 1 points around it. The first and last points coincide (0 and 360
        /// degrees), which closes the loop. Each consecutive pair becomes its own LineRenderer
        /// object, so 36 segments create 36 objects.
        /// </summary>
        private static void EmitWireframeCircle(Vector3 center, Vector3 axis, float radius, int segmentCount, Material material, Color color)
        {
            Vector3 normalizedAxis = axis.normalized;
            Vector3 right = GetPerpendicularDirection(normalizedAxis);
            Vector3 up = Vector3.Cross(normalizedAxis, right).normalized;
            float magnitude = Mathf.Abs(radius);
            Vector3? previousPoint = null;

            for (int i = 0; i <= segmentCount; i++)
            {
                float angleDegrees = 360f * i / segmentCount;
                float angle = angleDegrees * Mathf.Deg2Rad;
                Vector3 circlePoint = center + ((right * Mathf.Cos(angle)) + (up * Mathf.Sin(angle))) * magnitude;

                if (previousPoint.HasValue)
                {
                    EmitWireframeSegment(previousPoint.Value, circlePoint, material, color);
                }

                previousPoint = circlePoint;
            }
        }

        /// <summary>
        /// Unity's primitive sphere has a diameter of 1 at unit scale, so the scale is twice the
        /// radius. Nothing is created when the radius is not positive or no material resolved.
        /// </summary>
        private static void EmitPreviewSphere(Vector3 center, float radius, Material material, Color color)
        {
            if (radius <= 0f || material == null)
            {
                return;
            }

            GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            sphere.name = "PatternRadialVolume";
            sphere.layer = LayerMask.NameToLayer("3DScene");
            sphere.transform.position = center;
            sphere.transform.localScale = Vector3.one * (radius * 2f);

            // CreatePrimitive adds a collider; removing it keeps the preview volume out of physics
            // queries.
            Collider collider = sphere.GetComponent<Collider>();
            if (collider != null)
            {
                Object.Destroy(collider);
            }

            MeshRenderer renderer = sphere.GetComponent<MeshRenderer>();
            if (renderer != null)
            {
                renderer.sharedMaterial = material;
                renderer.shadowCastingMode = ShadowCastingMode.Off;
                renderer.receiveShadows = false;
                ApplyPreviewColor(renderer, color);
            }

            GhostObjects.Add(sphere);
        }

        private static void EmitWireframeSegment(Vector3 start, Vector3 end, Material material, Color color)
        {
            GameObject edgeObject = new GameObject("PatternFootprintEdge");
            edgeObject.layer = LayerMask.NameToLayer("3DScene");
            LineRenderer lineRenderer = edgeObject.AddComponent<LineRenderer>();
            lineRenderer.useWorldSpace = true;
            lineRenderer.positionCount = 2;
            lineRenderer.SetPosition(0, start);
            lineRenderer.SetPosition(1, end);
            lineRenderer.startWidth = WireframeWidth;
            lineRenderer.endWidth = WireframeWidth;
            lineRenderer.sharedMaterial = material;
            lineRenderer.shadowCastingMode = ShadowCastingMode.Off;
            ApplyPreviewColor(lineRenderer, color);
            GhostObjects.Add(edgeObject);
        }

        /// <summary>
        /// Both _Color and _BaseColor are set so the tint is picked up by shaders using either of
        /// these common color property names.
        /// </summary>
        private static void ApplyPreviewColor(Renderer renderer, Color color)
        {
            if (renderer == null)
            {
                return;
            }

            PreviewPropertyBlock.Clear();
            PreviewPropertyBlock.SetColor("_Color", color);
            PreviewPropertyBlock.SetColor("_BaseColor", color);
            renderer.SetPropertyBlock(PreviewPropertyBlock);
        }

        /// <summary>
        /// Projects world up onto the plane perpendicular to the axis, switching to world right
        /// when the axis is within about 8 degrees of vertical (|dot| &gt; 0.99), where up would
        /// project to almost nothing.
        /// </summary>
        private static Vector3 GetPerpendicularDirection(Vector3 axis)
        {
            Vector3 projected = Vector3.ProjectOnPlane(Mathf.Abs(Vector3.Dot(axis.normalized, Vector3.up)) > 0.99f ? Vector3.right : Vector3.up, axis);
            return projected.normalized;
        }

        /// <summary>
        /// Tries world up, then forward, then right, keeping the first one whose projection
        /// perpendicular to the radius is not degenerate. For example, for a radius of (0,1,0), up
        /// projects to zero, so forward yields (0,0,1).
        /// </summary>
        private static bool TryGetStableVerticalPlaneTangent(Vector3 normalizedRadius, out Vector3 planeTangent)
        {
            planeTangent = Vector3.ProjectOnPlane(Vector3.up, normalizedRadius);
            if (planeTangent.sqrMagnitude > MinRadialOrbitDistance * MinRadialOrbitDistance)
            {
                planeTangent.Normalize();
                return true;
            }

            planeTangent = Vector3.ProjectOnPlane(Vector3.forward, normalizedRadius);
            if (planeTangent.sqrMagnitude > MinRadialOrbitDistance * MinRadialOrbitDistance)
            {
                planeTangent.Normalize();
                return true;
            }

            planeTangent = Vector3.ProjectOnPlane(Vector3.right, normalizedRadius);
            if (planeTangent.sqrMagnitude > MinRadialOrbitDistance * MinRadialOrbitDistance)
            {
                planeTangent.Normalize();
                return true;
            }

            return false;
        }
    }
}

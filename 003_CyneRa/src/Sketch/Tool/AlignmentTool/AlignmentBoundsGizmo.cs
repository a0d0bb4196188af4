using System.Collections.Generic;
using UnityEngine;

namespace Sketch.Tool.AlignmentTool
{
    /// <summary>
    /// Three-gizmo renderer for <see cref="AlignmentTool"/>:
    /// <list type="bullet">
    ///   <item><b>Mover outline</b> — wireframe box around the union of
    ///         the working set's bounds, drawn in the mover outline colour.</item>
    ///   <item><b>Reference box</b> — wireframe box around the
    ///         inspect scope reference region, colored by reference mode.</item>
    ///   <item><b>Snap plane</b> — closed quad outline through the
    ///         reference's aligned coordinate on the active axis, used as
    ///         the "where it'll land" preview while the slider scrubs.</item>
    /// </list>
    ///
    /// LineRenderers are pooled in the prefab and only enabled/disabled,
    /// so the per-refresh path doesn't allocate.
    /// </summary>
    [DisallowMultipleComponent]
    public class AlignmentBoundsGizmo : MonoBehaviour
    {
        [Header("Singleton outlines")]
        [SerializeField] private LineRenderer _aggregateMoverOutline;
        [SerializeField] private LineRenderer _referenceBox;
        [SerializeField] private LineRenderer _snapPlane;

        [Header("Reference colours")]
        [SerializeField] private Color _selectionBoundsReferenceColor = new(0.32941177f, 0.8784314f, 0.9490196f, 0.9490196f);
        [SerializeField] private Color _lastSelectedReferenceColor = new(1f, 0.64f, 0.16f, 0.95f);

        [Header("Mover outline colour")]
        [SerializeField] private Color _moverOutlineColor = new(0.3f, 0.6f, 1f, 0.9f);

        [Header("Per-axis preview colours")]
        [SerializeField] private Color _xAxisPreviewColor = new(1f, 0.2f, 0.2f, 0.95f);   // Red.
        [SerializeField] private Color _yAxisPreviewColor = new(0.2f, 1f, 0.3f, 0.95f);    // Green.
        [SerializeField] private Color _zAxisPreviewColor = new(0.1f, 0.25f, 1f, 0.95f);   // Blue.

        [Header("Per-shape outline pools (sized in prefab)")]
        [SerializeField] private LineRenderer[] _moverOutlines;
        [SerializeField] private LineRenderer[] _previewOutlines;

        private MaterialPropertyBlock _propertyBlock;
        private static readonly int s_ColorPropertyId = Shader.PropertyToID("_Color");

        /// <summary>Maximum number of working-set shapes the per-shape
        /// outlines can represent. Selections above this fall back to
        /// the single combined outline.</summary>
        public int MoverOutlinePoolCapacity =>
            _moverOutlines == null ? 0 : _moverOutlines.Length;

        /// <summary>
        /// Outlines may be enabled in the prefab. Hiding them here keeps anything from showing
        /// before the first Show call.
        /// </summary>
        private void Awake()
        {
            HideAll();
        }

        /// <summary>
        /// Repaints according to the supplied selections and reference.
        /// If <paramref name="selections"/> has at most
        /// <see cref="MoverOutlinePoolCapacity"/> entries, each entry
        /// gets its own outline; otherwise the whole working set collapses
        /// to the combined outline.
        /// Allocation-free.
        /// </summary>
        /// <param name="selections">
        ///   Shape world bounds of the working set.
        /// </param>
        /// <param name="reference">
        ///   Reference region the move-by is measured against.
        /// </param>
        /// <param name="axis">
        ///   Move direction. Colors the per-shape preview outlines so
        ///   the user can read which axis is active at a glance.
        /// </param>
        /// <param name="mode">Which reference coordinate to align.</param>
        /// <param name="hasReference">
        ///   True once a non-zero reference box has actually been
        ///   captured. When false, the reference box and snap plane are
        ///   hidden regardless of <paramref name="referenceMode"/>;
        ///   without this flag the reference outline would
        ///   paint as soon as the user entered the mode, even before
        ///   picking a shape to lock the reference from.
        /// </param>
        /// <param name="referenceMode">
        ///   Selects the colour used for the reference outline.
        /// </param>
        /// <param name="showPreview">
        ///   Whether to draw the per-shape projected outlines. When
        ///   false, the preview boxes and the snap plane are hidden.
        /// </param>
        /// <param name="worldOffset">
        ///   The current drag offset along <paramref name="axis"/>,
        ///   added to the reference before computing each shape's
        ///   delta so the preview shows where the shape will land
        ///   AFTER the slider's offset is applied.
        /// </param>
        public void Show(
                IReadOnlyList<Bounds> selections,
                Bounds reference,
                AlignmentAxis axis,
                AlignmentMode mode,
                bool hasReference,
                AlignmentReferenceMode referenceMode,
                bool showPreview,
                Vector3 worldOffset)
        {
            // A null list is treated as an empty selection.
            int count = selections?.Count ?? 0;

            // With nothing selected and no reference, no outline has anything to show.
            if (count == 0 && !hasReference)
            {
                HideAll();

                return;
            }

            Color axisColor = GetAxisPreviewColor(axis);
            int poolCapacity = MoverOutlinePoolCapacity;

            // Per-shape path. It needs a non-empty pool; with no pool, every selection uses the
            // combined outline, even a single shape. An empty selection that has a reference also
            // lands here and just disables every pool entry.
            if (poolCapacity > 0 && count <= poolCapacity)
            {
                if (_aggregateMoverOutline != null)
                {
                    _aggregateMoverOutline.enabled = false;
                }

                // Walks the whole pool, not just the first count entries, so slots left on by a
                // larger earlier selection are switched off.
                for (int i = 0; i < _moverOutlines.Length; i++)
                {
                    LineRenderer lr = _moverOutlines[i];

                    if (lr == null)
                    {
                        continue;
                    }

                    bool active = i < count;
                    lr.enabled = active;

                    if (!active)
                    {
                        continue;
                    }

                    SetLineColor(lr, _moverOutlineColor);
                    DrawBox(lr, selections[i]);
                }

                int previewPoolCapacity = _previewOutlines != null
                    ? _previewOutlines.Length
                    : 0;

                for (int i = 0; i < previewPoolCapacity; i++)
                {
                    LineRenderer previewLine = _previewOutlines[i];

                    if (previewLine == null)
                    {
                        continue;
                    }

                    // A preview needs the preview flag, a shape at this index and a captured
                    // reference. If the preview pool is shorter than the mover pool, shapes past
                    // its end get no preview.
                    if (!showPreview ||
                        i >= count ||
                        !hasReference)
                    {
                        previewLine.enabled = false;

                        continue;
                    }

                    // Uses the same AlignmentCalculator.ComputeAxisDelta as the applied move, so
                    // the preview lands where the shape will.
                    Vector3 shapeDelta = ComputeAlignmentDelta(
                        selections[i],
                        reference,
                        axis,
                        mode,
                        worldOffset);

                    // A squared length under 1e-6 means a shift under 0.001 world units. A shape
                    // already on target gets no preview drawn over its own outline.
                    if (shapeDelta.sqrMagnitude < 1e-6f)
                    {
                        previewLine.enabled = false;

                        continue;
                    }

                    previewLine.enabled = true;
                    SetLineColor(previewLine, axisColor);
                    DrawBox(previewLine, TranslateBounds(selections[i], shapeDelta));
                }
            }
            else
            {
                // The pool may still hold outlines from an earlier, smaller selection, so they are
                // cleared before the combined outline is drawn. No per-shape previews are drawn on
                // this path.
                HideIndividualOutlines();

                if (_aggregateMoverOutline != null)
                {
                    // CombineBounds reads the first entry, so an empty selection must not reach
                    // it.
                    if (count > 0)
                    {
                        SetLineColor(_aggregateMoverOutline, _moverOutlineColor);
                        DrawBox(_aggregateMoverOutline, CombineBounds(selections));
                        _aggregateMoverOutline.enabled = true;
                    }
                    else
                    {
                        _aggregateMoverOutline.enabled = false;
                    }
                }
            }

            // The reference box depends only on hasReference, not on how many shapes are selected.
            if (_referenceBox != null)
            {
                if (hasReference)
                {
                    SetLineColor(_referenceBox, GetReferenceColor(referenceMode));
                    DrawBox(_referenceBox, reference);
                    _referenceBox.enabled = true;
                }
                else
                {
                    _referenceBox.enabled = false;
                }
            }

            if (_snapPlane != null)
            {
                // Drawn on both the per-shape and the combined path, so a large selection still
                // sees where it will land.
                if (showPreview && hasReference)
                {
                    SetLineColor(_snapPlane, axisColor);
                    DrawSnapPlane(_snapPlane, reference, worldOffset, axis, mode);
                    _snapPlane.enabled = true;
                }
                else
                {
                    _snapPlane.enabled = false;
                }
            }
        }

        /// <summary>
        /// Picks the preview color to use for the given axis. Centralized
        /// so the per-shape preview boxes and snap plane
        /// always agree on which color corresponds to which axis.
        /// </summary>
        private Color GetAxisPreviewColor(AlignmentAxis axis)
        {
            // Any value other than X or Y gets the Z colour.
            return axis switch
            {
                AlignmentAxis.X => _xAxisPreviewColor,
                AlignmentAxis.Y => _yAxisPreviewColor,
                _ => _zAxisPreviewColor
            };
        }

        /// <summary>
        /// Hides every outline (mover, preview, reference and snap plane).
        /// </summary>
        public void Hide()
        {
            HideAll();
        }

        private Color GetReferenceColor(AlignmentReferenceMode referenceMode)
        {
            // Every mode other than LastSelectedShape uses the selection-bounds colour.
            return referenceMode == AlignmentReferenceMode.LastSelectedShape
                ? _lastSelectedReferenceColor
                : _selectionBoundsReferenceColor;
        }

        /// <summary>
        /// Sets a LineRenderer's start and end color and tints it via a
        /// <see cref="MaterialPropertyBlock"/>. The block API
        /// tints the (shared) base material per-renderer without allocating
        /// a new material instance.
        ///
        /// <para>Assumes the LineRenderer's material exposes a tint
        /// property named <c>_Color</c>. If the assigned material uses a
        /// different tint property (e.g. <c>_BaseColor</c> on URP Lit),
        /// either change <see cref="s_ColorPropertyId"/> to match, or
        /// assign a material whose shader reads <c>_Color</c>.
        /// LineRenderer's <c>startColor</c>/<c>endColor</c> are
        /// updated alongside the property block.</para>
        /// </summary>
        private void SetLineColor(LineRenderer lineRenderer, Color color)
        {
            lineRenderer.startColor = color;
            lineRenderer.endColor = color;

            // One block is created lazily and reused for every renderer. Reading the renderer's
            // current block first keeps any other properties already set on it; only the tint is
            // overwritten.
            _propertyBlock ??= new MaterialPropertyBlock();
            lineRenderer.GetPropertyBlock(_propertyBlock);
            _propertyBlock.SetColor(s_ColorPropertyId, color);
            lineRenderer.SetPropertyBlock(_propertyBlock);
        }

        private void HideAll()
        {
            HideIndividualOutlines();

            if (_aggregateMoverOutline != null)
            {
                _aggregateMoverOutline.enabled = false;
            }

            if (_referenceBox != null)
            {
                _referenceBox.enabled = false;
            }

            if (_snapPlane != null)
            {
                _snapPlane.enabled = false;
            }
        }

        private void HideIndividualOutlines()
        {
            if (_moverOutlines != null)
            {
                for (int i = 0; i < _moverOutlines.Length; i++)
                {
                    if (_moverOutlines[i] != null)
                    {
                        _moverOutlines[i].enabled = false;
                    }
                }
            }

            if (_previewOutlines != null)
            {
                for (int i = 0; i < _previewOutlines.Length; i++)
                {
                    if (_previewOutlines[i] != null)
                    {
                        _previewOutlines[i].enabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Bounds is a struct, so this edits a copy and the caller's entry stays unchanged.
        /// </summary>
        private static Bounds TranslateBounds(Bounds bounds, Vector3 delta)
        {
            bounds.center += delta;

            return bounds;
        }

        /// <summary>
        /// Precondition: at least one entry. An empty list fails on bounds[0].
        /// </summary>
        private static Bounds CombineBounds(IReadOnlyList<Bounds> bounds)
        {
            Bounds result = bounds[0];

            for (int i = 1; i < bounds.Count; i++)
            {
                result.Encapsulate(bounds[i]);
            }

            return result;
        }

        /// <summary>
        /// Computes the world-space translation needed to land
        /// <paramref name="mover"/> on the reference per the given
        /// mode/axis/offset. Reduces the per-shape delta into a Vector3
        /// containing only the active axis so the preview outline
        /// translates along the same direction the slider moves.
        /// </summary>
        private static Vector3 ComputeAlignmentDelta(
            Bounds mover,
            Bounds reference,
            AlignmentAxis axis,
            AlignmentMode mode,
            Vector3 worldOffset)
        {
            float delta = AlignmentCalculator.ComputeAxisDelta(mover, reference, axis, mode, worldOffset);
            Vector3 result = Vector3.zero;
            // Only the active axis is non-zero, so the preview slides along the same line as the
            // slider.
            WriteAxis(ref result, axis, delta);

            return result;
        }

        /// <summary>
        /// Axis accessor used by this class. Duplicated rather than
        /// referenced from <see cref="AlignmentCalculator"/> because that
        /// sibling's reader/writer are private; importing a single helper
        /// would either require widening the calculator's API or pulling
        /// in extra types here for one switch.
        /// </summary>
        private static float ReadAxis(Vector3 v, AlignmentAxis a)
        {
            return a switch
            {
                AlignmentAxis.X => v.x,
                AlignmentAxis.Y => v.y,
                _ => v.z
            };
        }

        // See ReadAxis above for why this is duplicated.
        private static void WriteAxis(ref Vector3 value, AlignmentAxis axis, float axisValue)
        {
            // There is no default arm. A value outside X, Y and Z leaves the vector untouched,
            // whereas ReadAxis maps it to Z.
            switch (axis)
            {
                case AlignmentAxis.X:
                    value.x = axisValue;

                    break;
                case AlignmentAxis.Y:
                    value.y = axisValue;

                    break;
                case AlignmentAxis.Z:
                    value.z = axisValue;

                    break;
            }
        }

        /// <summary>
        /// Writes 16 positions (8 corners, two passes with a repeated
        /// start) to produce an axis-aligned wireframe box. Callers must
        /// supply a LineRenderer with <c>loop = false</c>.
        /// </summary>
        private static void DrawBox(LineRenderer lr, Bounds b)
        {
            if (lr.positionCount != 16)
            {
                lr.positionCount = 16;
            }

            Vector3 min = b.min;
            Vector3 max = b.max;
            Vector3 c000 = new(min.x, min.y, min.z);
            Vector3 c100 = new(max.x, min.y, min.z);
            Vector3 c110 = new(max.x, max.y, min.z);
            Vector3 c010 = new(min.x, max.y, min.z);
            Vector3 c001 = new(min.x, min.y, max.z);
            Vector3 c101 = new(max.x, min.y, max.z);
            Vector3 c111 = new(max.x, max.y, max.z);
            Vector3 c011 = new(min.x, max.y, max.z);

            // One continuous strip covers all 12 edges. It starts by tracing the min-Z face, then
            // climbs to max Z. Every corner meets three edges, so no single path avoids repeats:
            // 100-101, 111-110 and 011-010 are each drawn twice.
            lr.SetPosition(0, c000);
            lr.SetPosition(1, c100);
            lr.SetPosition(2, c110);
            lr.SetPosition(3, c010);
            lr.SetPosition(4, c000);
            lr.SetPosition(5, c001);
            lr.SetPosition(6, c101);
            lr.SetPosition(7, c100);
            lr.SetPosition(8, c101);
            lr.SetPosition(9, c111);
            lr.SetPosition(10, c110);
            lr.SetPosition(11, c111);
            lr.SetPosition(12, c011);
            lr.SetPosition(13, c010);
            lr.SetPosition(14, c011);
            lr.SetPosition(15, c001);
        }

        /// <summary>
        /// Builds a world-space quad perpendicular to <paramref name="axis"/>
        /// and at the reference's aligned-coordinate slice (after worldOffset).
        /// For example: axis=Y centers the quad at
        /// <c>(reference.center.x, ↓, reference.center.z)</c> so it visibly
        /// marks the cut Y the movers are about to be moved to.
        ///
        /// <para>Quad sits slightly larger than the reference footprint
        /// (1.15x on the two in-plane axes), and the LineRenderer is
        /// set to looping so the four corners close into a continuous square.</para>
        /// </summary>
        private static void DrawSnapPlane(
            LineRenderer lr,
            Bounds reference,
            Vector3 worldOffset,
            AlignmentAxis axis,
            AlignmentMode mode)
        {
            if (lr.positionCount != 4)
            {
                lr.positionCount = 4;
            }

            // Looping closes the quad from the last corner back to the first, so four positions
            // are enough.
            if (!lr.loop)
            {
                lr.loop = true;
            }

            Vector3 center = reference.center;
            // Same coordinate choice as the calculator: Min and Max pick the reference's bound,
            // and anything else picks its center.
            float snapCoord = mode switch
            {
                AlignmentMode.Min => ReadAxis(reference.min, axis),
                AlignmentMode.Max => ReadAxis(reference.max, axis),
                _ => ReadAxis(reference.center, axis)
            };
            // Only the active axis of the offset counts. For example, axis Y, mode Min, reference
            // min.y = 2 and offset.y = 0.5 put the plane at y = 2.5.
            snapCoord += ReadAxis(worldOffset, axis);
            WriteAxis(ref center, axis, snapCoord);

            // Despite the name, this scales all three extents; the switch below keeps only the two
            // in-plane ones. Extents (1, 2, 1) become (1.15, 2.3, 1.15).
            Vector3 halfXZ = reference.extents * 1.15f;

            // Pick the two in-plane coordinates from the reference box
            // and zero out the snap-axis coord so the quad sits flat.
            Vector3 halfU;
            Vector3 halfV;

            switch (axis)
            {
                case AlignmentAxis.X:
                    halfU = new Vector3(0f, halfXZ.y, 0f);
                    halfV = new Vector3(0f, 0f, halfXZ.z);

                    break;
                case AlignmentAxis.Y:
                    halfU = new Vector3(halfXZ.x, 0f, 0f);
                    halfV = new Vector3(0f, 0f, halfXZ.z);

                    break;
                default:
                    halfU = new Vector3(halfXZ.x, 0f, 0f);
                    halfV = new Vector3(0f, halfXZ.y, 0f);

                    break;
            }

            // Corners go (+U+V), (+U-V), (-U-V), (-U+V) around the rectangle, so no two edges
            // cross.
            lr.SetPosition(0, center + halfU + halfV);
            lr.SetPosition(1, center + halfU - halfV);
            lr.SetPosition(2, center - halfU - halfV);
            lr.SetPosition(3, center - halfU + halfV);
        }
    }
}

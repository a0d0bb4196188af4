using System.Collections.Generic;
using Sketch.Components;
using UnityEngine;

namespace Sketch.Tool.AlignmentTool
{
    /// <summary>
    /// Pure math helpers for the alignment pipeline. No mutation, no
    /// Unity input or UI dependencies. Given movers + a
    /// reference + axis + mode + offset, returns the per-shape target
    /// world positions the move-shape pipeline can consume.
    ///
    /// <para>Bounds note: every input <see cref="Bounds"/> lives in world
    /// space (callers convert shape local bounds via
    /// <c>TransformPoint</c> on the transform's eight corners — see
    /// <see cref="WorldBounds"/>).</para>
    ///
    /// <para>Multi-shape handling: this calculator works at
    /// <see cref="AlignmentUnit"/> granularity, where each unit is a set
    /// of shapes that move as one rigid body.
    /// The unit's bounds are the union of its members' world AABBs;
    /// <see cref="ComputeAlignment"/> applies a single per-unit axis
    /// delta to every member so the group translates as a rigid body
    /// without any inter-shape gap growing or shrinking. Targets are
    /// emitted per shape.</para>
    /// </summary>
    public static class AlignmentCalculator
    {
        /// <summary>
        /// One computed translation: which shape to move and the world
        /// position it should land on.
        /// </summary>
        public readonly struct AlignTarget
        {
            public readonly SolidShape Shape;
            public readonly Vector3 NewWorldPosition;

            public AlignTarget(SolidShape shape, Vector3 newWorldPosition)
            {
                Shape = shape;
                NewWorldPosition = newWorldPosition;
            }
        }

        /// <summary>
        /// A group of shapes that move as one rigid body (or a single
        /// standalone shape, which is just a unit of size 1), together
        /// with the world-space <see cref="WorldBounds"/> of the whole unit.
        /// </summary>
        public class AlignmentUnit
        {
            public readonly IList<SolidShape> Shapes;
            /// <summary>
            /// Captured once at construction. Moving the member shapes later does not update it.
            /// </summary>
            public readonly Bounds WorldBounds;

            public AlignmentUnit(IList<SolidShape> shapes, Bounds worldBounds)
            {
                Shapes = shapes;
                WorldBounds = worldBounds;
            }
        }

        /// <summary>
        /// For each unit in <paramref name="movers"/> whose aligned axis has
        /// a non-zero delta to the reference, emits one
        /// <see cref="AlignTarget"/> per member shape of the unit;
        /// every member gets the SAME delta on the aligned axis (and
        /// zero on the other axes), so a selected group keeps its
        /// inter-shape layout while it translates. Units whose delta
        /// is effectively zero contribute no entries.
        /// </summary>
        /// <param name="movers">Units of shapes still representing
        /// the live working set.</param>
        /// <param name="referenceWorldBounds">World-space bounds of the
        /// reference region.</param>
        /// <param name="axis">Which world axis to align along.</param>
        /// <param name="mode">Which bound coordinate on the reference and
        /// on the moving units to use.</param>
        /// <param name="worldOffset">
        /// Slider-driven drag-out offset, applied on top of the reference
        /// before delta calculation, so the moving unit translates along
        /// the same direction as the reference visual.
        /// </param>
        public static List<AlignTarget> ComputeAlignment(
            IEnumerable<AlignmentUnit> movers,
            Bounds referenceWorldBounds,
            AlignmentAxis axis,
            AlignmentMode mode,
            Vector3 worldOffset)
        {
            List<AlignTarget> results = new();

            // Never returns null: a null mover list yields an empty result.
            if (movers == null)
            {
                return results;
            }

            foreach (AlignmentUnit unit in movers)
            {
                // Null or empty units are skipped and produce no targets.
                if (unit == null || unit.Shapes == null || unit.Shapes.Count == 0)
                {
                    continue;
                }

                // The unit's bounds are already world space, so
                // ComputeAxisDelta can read them directly — no reconstruction
                // through SolidShape.meshBounds is needed.
                float delta = ComputeAxisDelta(
                    unit.WorldBounds,
                    referenceWorldBounds,
                    axis,
                    mode,
                    worldOffset);

                // A unit that is already aligned contributes nothing, so the result can be empty
                // even when every unit is valid.
                if (Mathf.Approximately(delta, 0f))
                {
                    continue;
                }

                // One delta for the whole unit, applied to every member so
                // the group moves as a rigid body.
                Vector3 translate = Vector3.zero;
                WriteAxis(ref translate, axis, delta);

                foreach (SolidShape shape in unit.Shapes)
                {
                    // A null member is skipped; the other members still get the same delta.
                    if (shape == null)
                    {
                        continue;
                    }

                    // The delta is measured on bounds but applied to the transform's position. The
                    // offset between pivot and bounds therefore does not change where the bounds
                    // land.
                    results.Add(new AlignTarget(
                        shape,
                        shape.transform.position + translate));
                }
            }

            return results;
        }

        /// <summary>
        /// Returns the scalar shift to add to
        /// <paramref name="moverWorldBounds"/> along <paramref name="axis"/> so
        /// its <paramref name="mode"/> coordinate lands on the reference's
        /// same-mode coordinate (plus the optional drag-out offset).
        /// </summary>
        public static float ComputeAxisDelta(
            Bounds moverWorldBounds,
            Bounds referenceWorldBounds,
            AlignmentAxis axis,
            AlignmentMode mode,
            Vector3 worldOffset)
        {
            // Example: axis Y, mode Min, reference min.y = 2, offset.y = 0.5 and mover min.y = 5
            // give 2.5 - 5 = -2.5, which moves the mover down.
            Vector3 refCoord = GetModeCoord(referenceWorldBounds, mode);
            Vector3 moverCoord = GetModeCoord(moverWorldBounds, mode);

            // Only the active axis of the offset is read; its other components are ignored.
            float refValue = ReadAxis(refCoord, axis) + ReadAxis(worldOffset, axis);
            float moverValue = ReadAxis(moverCoord, axis);

            return refValue - moverValue;
        }

        /// <summary>
        /// Computes the world bounds of <paramref name="shape"/> from its
        /// mesh bounds and transform: grab the shape's
        /// local <see cref="Bounds"/>, push all 8 corners through
        /// <see cref="Transform.TransformPoint(Vector3)"/>, AABB-encapsulate.
        /// <para>
        /// World bounds are recomputed per call.
        /// </para>
        /// </summary>
        public static Bounds WorldBounds(SolidShape shape)
        {
            if (shape == null)
            {
                // A null shape yields default Bounds: zero size, centred at the origin.
                return default;
            }

            // With rotation, the result is the AABB of the rotated box, which can be larger than
            // the mesh itself.
            Bounds local = shape.meshBounds;
            Transform t = shape.transform;
            Vector3 center = local.center;
            Vector3 ext = local.extents;

            // TransformPoint applies position, rotation and scale.
            Vector3 initial = t.TransformPoint(center + new Vector3(-ext.x, -ext.y, -ext.z));
            // Seeding with a zero-size box at the first corner, instead of default Bounds, keeps
            // the world origin out of the union.
            Bounds world = new(initial, Vector3.zero);
            world.Encapsulate(t.TransformPoint(center + new Vector3(-ext.x, -ext.y, ext.z)));
            world.Encapsulate(t.TransformPoint(center + new Vector3(-ext.x, ext.y, -ext.z)));
            world.Encapsulate(t.TransformPoint(center + new Vector3(-ext.x, ext.y, ext.z)));
            world.Encapsulate(t.TransformPoint(center + new Vector3(ext.x, -ext.y, -ext.z)));
            world.Encapsulate(t.TransformPoint(center + new Vector3(ext.x, -ext.y, ext.z)));
            world.Encapsulate(t.TransformPoint(center + new Vector3(ext.x, ext.y, -ext.z)));
            world.Encapsulate(t.TransformPoint(center + new Vector3(ext.x, ext.y, ext.z)));

            return world;
        }

        /// <summary>
        /// Returns the world AABB that encapsulates every shape in
        /// <paramref name="shapes"/>, each computed via
        /// <see cref="WorldBounds"/>.
        /// </summary>
        public static Bounds CombinedWorldBounds(IEnumerable<SolidShape> shapes)
        {
            // The flag makes the first shape seed the union; encapsulating into default Bounds
            // would always pull in the origin. Null or all-null input returns default Bounds.
            bool hasFirst = false;
            Bounds combined = default;

            if (shapes == null)
            {
                return combined;
            }

            foreach (SolidShape shape in shapes)
            {
                if (shape == null)
                {
                    continue;
                }

                Bounds b = WorldBounds(shape);

                if (!hasFirst)
                {
                    combined = b;

                    hasFirst = true;
                }
                else
                {
                    combined.Encapsulate(b);
                }
            }

            return combined;
        }

        /// <summary>
        /// Returns the world AABB that encapsulates every unit in
        /// <paramref name="units"/>, using each unit's pre-computed
        /// <see cref="AlignmentUnit.WorldBounds"/>. The unit-granularity
        /// counterpart of the shape overload, so a selected group's
        /// members share one union rather than getting a per-shape AABB.
        /// </summary>
        public static Bounds CombinedWorldBounds(IEnumerable<AlignmentUnit> units)
        {
            // Same seeding rule as the shape overload. Null units are skipped, and null or
            // all-null input returns default Bounds.
            bool hasFirst = false;
            Bounds combined = default;

            if (units == null)
            {
                return combined;
            }

            foreach (AlignmentUnit unit in units)
            {
                if (unit == null)
                {
                    continue;
                }

                if (!hasFirst)
                {
                    combined = unit.WorldBounds;

                    hasFirst = true;
                }
                else
                {
                    combined.Encapsulate(unit.WorldBounds);
                }
            }

            return combined;
        }

        private static Vector3 GetModeCoord(Bounds b, AlignmentMode mode)
        {
            // Any mode other than Min or Max aligns centres.
            return mode switch
            {
                AlignmentMode.Min => b.min,
                AlignmentMode.Max => b.max,
                _ => b.center
            };
        }

        private static float ReadAxis(Vector3 v, AlignmentAxis a)
        {
            return a switch
            {
                AlignmentAxis.X => v.x,
                AlignmentAxis.Y => v.y,
                _ => v.z
            };
        }

        /// <summary>
        /// There is no default arm. A value outside X, Y and Z leaves v unchanged.
        /// </summary>
        private static void WriteAxis(ref Vector3 v, AlignmentAxis a, float val)
        {
            switch (a)
            {
                case AlignmentAxis.X:
                    v.x = val;
                    break;
                case AlignmentAxis.Y:
                    v.y = val;
                    break;
                case AlignmentAxis.Z:
                    v.z = val;
                    break;
            }
        }
    }
}

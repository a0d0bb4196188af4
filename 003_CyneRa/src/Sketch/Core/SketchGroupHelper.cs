using System.Collections.Generic;
using System.Linq;
using Sketch.Components;
using Sketch.Core.FSM;
using Sketch.UI.ContextWheel;
using Sketch.UI.Core;
using UnityEngine;

namespace Sketch.Core
{
    /// <summary>
    /// Utility class for handling group-related operations in the sketch system.
    /// </summary>
    public static class SketchGroupHelper
    {
        // Frame-based cache to avoid redundant lookups during the same frame
        private static int _cacheFrame = -1;
        /// <summary>
        /// Keyed by groupUID and cleared on the first lookup of each new frame, so membership
        /// changes made during a frame are not seen until the next frame.
        /// </summary>
        private static readonly Dictionary<string, List<SolidShape>> _groupCache = new Dictionary<string, List<SolidShape>>();

        /// <summary>
        /// Get all SolidShape components that belong to the specified groupUID.
        /// Results are cached per frame to avoid redundant lookups.
        /// </summary>
        /// <param name="groupUID">The group UID to search for</param>
        /// <returns>List of SolidShapes in the group, empty list if none found or groupUID is null</returns>
        public static List<SolidShape> GetAllShapesInGroup(string groupUID)
        {
            // A null or empty UID is never cached and always yields a fresh empty list.
            if (string.IsNullOrEmpty(groupUID))
                return new List<SolidShape>();

            // Frame-based cache to avoid redundant lookups
            if (_cacheFrame != Time.frameCount)
            {
                // The whole cache is dropped once Time.frameCount moves on, so entries never
                // outlive the frame they were built in.
                _groupCache.Clear();
                _cacheFrame = Time.frameCount;
            }

            // The cached list itself is returned, so a caller that modifies it changes what later
            // callers get during the same frame.
            if (_groupCache.TryGetValue(groupUID, out var cachedResults))
                return cachedResults;

            var shapesInGroup = new List<SolidShape>();
            
            var shapeCanvas = GetShapeCanvas();
            if (shapeCanvas == null)
            {
                // The empty result is cached as well, so a missing canvas is not checked again for
                // this UID until the next frame.
                _groupCache[groupUID] = shapesInGroup;
                return shapesInGroup;
            }

            // Use dictionary iteration instead of GetComponentsInChildren (avoids allocation)
            foreach (var kvp in shapeCanvas.ShapesDict)
            {
                // Entries without a SketchViewShape are skipped rather than counted as group
                // members.
                var sketchViewShape = kvp.Value.GetComponent<SketchViewShape>();
                if (sketchViewShape == null)
                    continue;

                // A shape needs both a matching UID and a parent SolidShape to be included; a
                // match with no parent is dropped.
                if (sketchViewShape.dataModelShape.modelBase.groupUID == groupUID &&
                    sketchViewShape.ParentSolidShape != null)
                {
                    shapesInGroup.Add(sketchViewShape.ParentSolidShape);
                }
            }

            _groupCache[groupUID] = shapesInGroup;
            return shapesInGroup;
        }

        /// <summary>
        /// Get all shapes that should be included when selecting a shape, considering group membership.
        /// If the shape is part of a group, returns all shapes in that group.
        /// If not grouped, returns just the single shape.
        /// </summary>
        /// <param name="shape">The primary shape being selected</param>
        /// <returns>List of shapes to select (including group members if applicable)</returns>
        public static List<SolidShape> GetShapesIncludingGroup(SolidShape shape)
        {
            if (shape != null && shape.LocalSketchViewShape != null)
            {
                // Read through LocalSketchViewShape, while group lookups go through each view
                // shape's ParentSolidShape.
                string groupUID = shape.LocalSketchViewShape.dataModelShape.modelBase.groupUID;

                if (!string.IsNullOrEmpty(groupUID))
                {
                    // The count check below counts only members that have a parent solid shape.
                    var groupShapes = GetAllShapesInGroup(groupUID);

                    // Include group members if there are more than 1 shape in the group
                    if (groupShapes.Count > 1)
                        return groupShapes;
                }
            }

            // Return single shape if not grouped or no group members found
            return new List<SolidShape> { shape };
        }

        /// <summary>
        /// Get all GameObjects that should be included when handling a shape, considering group membership.
        /// </summary>
        /// <param name="shape">The primary shape</param>
        /// <returns>List of GameObjects (including group members if applicable)</returns>
        public static List<GameObject> GetShapeGameObjectsIncludingGroup(SolidShape shape)
        {
            // Each member is mapped to its GameObject, in the same order GetShapesIncludingGroup
            // returns them.
            return GetShapesIncludingGroup(shape).Select(s => s.gameObject).ToList();
        }

        /// <summary>
        /// Get world-space bounds for a single shape.
        /// </summary>
        public static Bounds GetWorldBounds(SolidShape shape)
        {
            // A null shape gives a zero-size box at the origin, which will still stretch a
            // combined box towards the origin if it is merged.
            if (shape == null)
                return default;

            var meshBounds = shape.meshBounds;
            var localToWorld = shape.transform;
            var localCenter = meshBounds.center;
            var localExtents = meshBounds.extents;

            // 8 corners of the local AABB
            Vector3 min = localCenter - localExtents;
            Vector3 max = localCenter + localExtents;

            Bounds worldBounds = default;
            bool initialized = false;

            // Bits 0, 1 and 2 of i choose min or max on x, y and z, so i=0 gives
            // (min.x,min.y,min.z), i=5 gives (max.x,min.y,max.z) and i=7 gives all max.
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = new Vector3(
                    (i & 1) == 0 ? min.x : max.x,
                    (i & 2) == 0 ? min.y : max.y,
                    (i & 4) == 0 ? min.z : max.z
                );

                // Every corner is transformed rather than only min and max, so rotated or sheared
                // shapes still give a box that encloses the whole mesh.
                Vector3 worldCorner = localToWorld.TransformPoint(corner);

                if (!initialized)
                {
                    // The box is seeded with the first corner instead of starting from default, so
                    // it does not reach back to the origin.
                    worldBounds = new Bounds(worldCorner, Vector3.zero);
                    initialized = true;
                }
                else
                {
                    worldBounds.Encapsulate(worldCorner);
                }
            }

            return worldBounds;
        }

        /// <summary>
        /// Get the combined world-space bounds of all shapes in a collection.
        /// Each shape's mesh bounds are transformed into world space before encapsulation.
        /// </summary>
        public static Bounds GetCombinedWorldBounds(IEnumerable<SolidShape> shapes)
        {
            // Stays default (zero size at the origin) when the input is empty or contains only
            // null shapes.
            Bounds combined = default;
            bool initialized = false;

            if (shapes == null)
                return combined;

            foreach (var shape in shapes)
            {
                if (shape == null)
                    continue;

                var worldBounds = GetWorldBounds(shape);

                if (!initialized)
                {
                    // Seeded from the first real shape for the same reason, so an untouched
                    // default box never gets merged in.
                    combined = worldBounds;
                    initialized = true;
                }
                else
                {
                    combined.Encapsulate(worldBounds);
                }
            }

            return combined;
        }

        /// <summary>
        /// Compute the combined bounding box of shapes projected into a reference frame.
        /// Transforms each shape's local mesh bounds corners into the frame's local space,
        /// then computes the true AABB in that frame.
        /// 
        /// Returns:
        /// - worldCenter: the center of the combined bounds in world space
        /// - frameSize: the size of the bounds in frame-local axes (x=right, y=up, z=forward)
        /// </summary>
        /// <param name="shapes">Shapes to compute bounds for</param>
        /// <param name="referenceRotation">The frame's rotation in world space</param>
        /// <param name="worldCenter">Output: world-space center of the bounding box</param>
        /// <param name="frameSize">Output: bounding box size in frame-local axes</param>
        /// <returns>True if at least one valid shape was processed</returns>
        public static bool TryGetCombinedBoundsInFrame(
            IEnumerable<SolidShape> shapes,
            Quaternion referenceRotation,
            out Vector3 worldCenter,
            out Vector3 frameSize)
        {
            worldCenter = Vector3.zero;
            frameSize = Vector3.zero;

            if (shapes == null)
                return false;

            // Compute frame local axes
            Vector3 axisRight = referenceRotation * Vector3.right;
            Vector3 axisUp = referenceRotation * Vector3.up;
            Vector3 axisForward = referenceRotation * Vector3.forward;

            float minR = 0f, maxR = 0f;
            float minU = 0f, maxU = 0f;
            float minF = 0f, maxF = 0f;
            bool initialized = false;

            foreach (var shape in shapes)
            {
                if (shape == null)
                    continue;

                var meshBounds = shape.meshBounds;
                var localToWorld = shape.transform;
                var localCenter = meshBounds.center;
                var localExtents = meshBounds.extents;

                // 8 corners of the local AABB
                Vector3 min = localCenter - localExtents;
                Vector3 max = localCenter + localExtents;

                // Uses the same bit-based corner order as GetWorldBounds.
                for (int i = 0; i < 8; i++)
                {
                    Vector3 localCorner = new Vector3(
                        (i & 1) == 0 ? min.x : max.x,
                        (i & 2) == 0 ? min.y : max.y,
                        (i & 4) == 0 ? min.z : max.z
                    );

                    Vector3 worldCorner = localToWorld.TransformPoint(localCorner);

                    // Projects onto frame axes instead of building a world AABB, so a group turned
                    // with the frame gets a tight box rather than a bloated one.
                    float r = Vector3.Dot(worldCorner, axisRight);
                    float u = Vector3.Dot(worldCorner, axisUp);
                    float f = Vector3.Dot(worldCorner, axisForward);

                    if (!initialized)
                    {
                        minR = maxR = r;
                        minU = maxU = u;
                        minF = maxF = f;
                        initialized = true;
                        continue;
                    }

                    // The else-if is enough because min and max start out equal, so one value
                    // cannot both lower the min and raise the max.
                    if (r < minR) minR = r; else if (r > maxR) maxR = r;
                    if (u < minU) minU = u; else if (u > maxU) maxU = u;
                    if (f < minF) minF = f; else if (f > maxF) maxF = f;
                }
            }

            if (!initialized)
                return false;

            frameSize = new Vector3(maxR - minR, maxU - minU, maxF - minF);
            Vector3 centerInFrame = new Vector3((minR + maxR) * 0.5f, (minU + maxU) * 0.5f, (minF + maxF) * 0.5f);
            // Maps the frame-space centre back to world space; this is only exact when the three
            // axes are orthonormal.
            worldCenter = axisRight * centerInFrame.x + axisUp * centerInFrame.y + axisForward * centerInFrame.z;
            return true;
        }

        /// <summary>
        /// Get the centre of the group that includes the given shape.
        /// </summary>
        /// <param name="shape">The shape to find the group centre for</param>
        /// <returns>World-space centre of the group, or the shape's own mesh center if not grouped</returns>
        public static Vector3 GetWorldCenterIncludingGroup(SolidShape shape)
        {
            if (shape == null)
                return Vector3.zero;

            var shapes = GetShapesIncludingGroup(shape);

            // With more than one member, the centre is taken from the world AABB; a single shape
            // uses its own transformed mesh centre.
            if (shapes.Count > 1)
            {
                var bounds = GetCombinedWorldBounds(shapes);
                return bounds.center;
            }

            return shape.transform.TransformPoint(shape.meshBounds.center);
        }

        /// <summary>
        /// Checks whether the shape has a non-empty groupUID (= it's part of a group).
        /// </summary>
        public static bool IsShapeGrouped(SolidShape shape)
        {
            if (shape == null)
                return false;

            var svs = shape.LocalSketchViewShape;
            if (svs == null)
                return false;

            string groupUID = svs.dataModelShape.modelBase.groupUID;
            return !string.IsNullOrEmpty(groupUID);
        }

        /// <summary>
        /// Find the king shape for a given group.
        /// Falls back: if no shape has isGroupKing=true, the first shape found becomes king.
        /// </summary>
        public static SolidShape GetGroupKing(string groupUID)
        {
            // Returns null for an empty UID even if shapes have an empty groupUID.
            if (string.IsNullOrEmpty(groupUID))
                return null;

            var shapeCanvas = GetShapeCanvas();
            if (shapeCanvas == null)
                return null;

            foreach (var kvp in shapeCanvas.ShapesDict)
            {
                var svs = kvp.Value.GetComponent<SketchViewShape>();
                if (svs == null)
                    continue;

                if (svs.dataModelShape.modelBase.groupUID == groupUID &&
                    svs.dataModelShape.modelBase.isGroupKing)
                {
                    return svs.ParentSolidShape;
                }
            }

            // Fallback: first shape in the group becomes king
            foreach (var kvp in shapeCanvas.ShapesDict)
            {
                var svs = kvp.Value.GetComponent<SketchViewShape>();
                if (svs == null)
                    continue;

                if (svs.dataModelShape.modelBase.groupUID == groupUID)
                {
                    // This fallback also writes to the model, so a call that only reads the king
                    // can still mark the first match in dictionary order as king.
                    svs.dataModelShape.modelBase.isGroupKing = true;
                    // May return null if the matching view shape has no parent solid shape.
                    return svs.ParentSolidShape;
                }
            }

            return null;
        }

        /// <summary>
        /// Designate a new king for the group after the previous king is deleted.
        /// Selects the shape with the largest mesh bounds in the group.
        /// </summary>
        public static void AssignNewGroupKing(string groupUID, SolidShape excludeShape)
        {
            var shapeCanvas = GetShapeCanvas();
            if (shapeCanvas == null)
                return;

            SolidShape bestShape = null;
            float bestArea = 0f;

            foreach (var kvp in shapeCanvas.ShapesDict)
            {
                var svs = kvp.Value.GetComponent<SketchViewShape>();
                if (svs == null)
                    continue;

                if (svs.dataModelShape.modelBase.groupUID != groupUID)
                    continue;

                // The outgoing king is skipped by reference, so it can stay in the dictionary
                // while a replacement is picked.
                if (svs.ParentSolidShape == null || svs.ParentSolidShape == excludeShape)
                    continue;

                // These are local mesh bounds; the comparison ignores each shape's scale and
                // rotation.
                var worldBounds = svs.ParentSolidShape.meshBounds;
                // Ranks by the squared diagonal of the box, e.g. a size of (2,1,0) gives 5, rather
                // than by a true volume.
                float volume = worldBounds.size.sqrMagnitude;

                // The bestShape == null check makes the first candidate win even when its size is
                // zero.
                if (bestShape == null || volume > bestArea)
                {
                    bestShape = svs.ParentSolidShape;
                    bestArea = volume;
                }
            }

            if (bestShape != null)
            {
                // Only sets the flag on the new king; the flag is not cleared on any other shape.
                bestShape.LocalSketchViewShape.dataModelShape.modelBase.isGroupKing = true;
            }
        }

        /// <summary>
        /// After selecting a shape, expand the selection set to include all other
        /// shapes in the same group (only during GroupSelectionState).
        /// </summary>
        public static void ExpandSelectionToGroup(SolidShape selectedShape)
        {
            // Runs only in the Geometry group-selection mode; in any other mode a selection stays
            // on the single shape.
            if (SketchDrawingState_Group.GroupSelectionState != SketchDrawingGroupStateType.Geometry)
                return;

            if (selectedShape == null)
                return;

            var svs = selectedShape.LocalSketchViewShape;
            if (svs == null)
                return;

            string groupUID = svs.dataModelShape.modelBase.groupUID;
            if (string.IsNullOrEmpty(groupUID))
                return;

            var groupShapes = GetAllShapesInGroup(groupUID);

            var toSelect = new List<SketchInteractableElement>();
            foreach (var shape in groupShapes)
            {
                // Members already selected are left out, so each shape is selected no more than
                // once.
                if (!SketchInteractableSelection.Instance.HasObject(shape.AttachedSketchInteractable))
                    toSelect.Add(shape.AttachedSketchInteractable);
            }

            if (toSelect.Count > 0)
            {
                SketchInteractableElement.SetSelectedObjects(toSelect, true);
            }
        }

        /// <summary>
        /// After deselecting a shape, collapse the selection by deselecting
        /// all other shapes in the same group (only during GroupSelectionState).
        /// </summary>
        public static void CollapseGroupSelection(SolidShape deselectedShape)
        {
            // Also limited to the Geometry mode, so deselecting outside that mode leaves the other
            // members selected.
            if (SketchDrawingState_Group.GroupSelectionState != SketchDrawingGroupStateType.Geometry)
                return;

            if (deselectedShape == null)
                return;

            var svs = deselectedShape.LocalSketchViewShape;
            if (svs == null)
                return;

            string groupUID = svs.dataModelShape.modelBase.groupUID;
            if (string.IsNullOrEmpty(groupUID))
                return;

            var groupShapes = GetAllShapesInGroup(groupUID);

            var toDeselect = new List<SketchInteractableElement>();
            foreach (var shape in groupShapes)
            {
                if (SketchInteractableSelection.Instance.HasObject(shape.AttachedSketchInteractable))
                    toDeselect.Add(shape.AttachedSketchInteractable);
            }

            if (toDeselect.Count > 0)
            {
                // The false flag is passed on exactly as with the selection call above.
                SketchInteractableElement.DeselectObjects(toDeselect, false);
            }
        }

        /// <summary>
        /// Get shape canvas with null check.
        /// </summary>
        /// <returns>SketchShapeCanvas instance or null if not available</returns>
        private static SketchShapeCanvas GetShapeCanvas()
        {
            return DrawingManager.SketchDesignDataHandler != null 
                ? DrawingManager.SketchDesignDataHandler.SketchShapeCanvas 
                : null;
        }
    }
}

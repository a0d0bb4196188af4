/*
 * Keeps one Linefy polyline per sketch edge id and draws them all every frame over the attached
 * surface. AddOrUpdateEdge either builds a polyline for a new id or rewrites the vertices of the
 * stored one. It stores points in the surface's local space after lifting each world vertex one
 * unit along the surface's up axis. LateUpdate draws only when the attached surface has data, is
 * active, is the current sketch surface and the sketch is not in a stereo state. It uses the
 * surface's local-to-world matrix to bring the points back to world space. Removing an edge
 * disposes its polyline before dropping the entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Linefy;
using Sketch.Core;
using Unity.Mathematics;
using UnityEngine;
using Color = UnityEngine.Color;
using Quaternion = UnityEngine.Quaternion;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

namespace Sketch.Components.UI
{

    [System.Obsolete("This class is no longer used and may be removed in a future update.")]
    public class LinefyEdges : MonoBehaviour
    {
        // Key: Unique edge ID, Value: (SketchSceneEdge, Linefy.Polyline)
        private readonly Dictionary<string, (SketchSceneEdge edge, Polyline polyline)> _edgePolylines = new();

        /// <summary>
        /// Drawing is gated on this surface; edges added with a different targetSurface are still
        /// drawn with this one's matrix.
        /// </summary>
        public SketchOnSurface attachedSurface;

        void OnDestroy()
        {
            ResetLinefyEdges();
        }

        /// <summary>
        /// An unknown id does nothing.
        /// </summary>
        public void TryRemoveEdge(string edgeID)
        {
            if (_edgePolylines.TryGetValue(edgeID, out var value))
            {
                value.polyline?.Dispose();
                _edgePolylines.Remove(edgeID);
            }
        }

        public void ResetLinefyEdges()
        {
            // Dispose all polylines properly to free GPU memory
            var edgesToRemove = new List<string>(_edgePolylines.Keys);
            // Iterates a copy of the keys because TryRemoveEdge removes entries, and changing a
            // Dictionary while enumerating it throws.
            foreach (var edgeId in edgesToRemove)
            {
                TryRemoveEdge(edgeId);
            }
            _edgePolylines.Clear();
        }

        public void AddOrUpdateEdge(SketchOnSurface targetSurface, SketchSceneEdge edge, List<Vector3> vertices)
        {
            var edgeId = edge.UniqueId;

            // Check if we already have a polyline for this edge
            if (!_edgePolylines.TryGetValue(edgeId, out var existingEntry))
            {
                // Create new polyline
                var newPolyline = CreateNewPolyline(targetSurface, vertices);
                // The edge is stored next to its polyline and replaced with the latest edge object
                // on every update.
                _edgePolylines[edgeId] = (edge, newPolyline);
            }
            else
            {
                // Update existing polyline
                var polyline = existingEntry.polyline;
                UpdateExistingPolyline(polyline, targetSurface, vertices);
                _edgePolylines[edgeId] = (edge, polyline);
            }
        }

        private Polyline CreateNewPolyline(SketchOnSurface targetSurface, List<Vector3> vertices)
        {
            // Capacity and count both match the input, so every slot is filled by the loop below.
            var polyline = new Polyline(vertices.Count)
            {
                widthMultiplier = 3f,
                widthMode = WidthMode.PixelsBillboard,
                count = vertices.Count
            };

            for (int i = 0; i < vertices.Count; i++)
            {
                // Example: with the surface at the origin, unrotated and unscaled, a world vertex
                // (2,0,3) is stored as local (2,1,3).
                polyline[i] = new PolylineVertex(targetSurface.transform.InverseTransformPoint(vertices[i] + targetSurface.transform.up), SketchDrawingResourceManager.DefaultSolidColour, width: 2f);
            }

            return polyline;
        }

        private void UpdateExistingPolyline(Polyline existingPolyline, SketchOnSurface targetSurface, List<Vector3> vertices)
        {
            // The count follows the new vertex list, so the polyline can grow or shrink between
            // updates.
            existingPolyline.count = vertices.Count;
            for (int i = 0; i < vertices.Count; i++)
            {
                existingPolyline[i] = new PolylineVertex(targetSurface.transform.InverseTransformPoint(vertices[i] + targetSurface.transform.up), SketchDrawingResourceManager.DefaultSolidColour, width: 2f);
            }
        }

        private void LateUpdate()
        {
            if (attachedSurface == null) return;
            if (attachedSurface.SurfaceData == null) return;
            if (!attachedSurface.IsActive) return;
            if (DrawingManager.CurrentSketchSurface != attachedSurface) return;

            // The layer index is passed to Draw so the lines render on the "3DScene" layer.
            var camMinus2Did = LayerMask.NameToLayer("3DScene");

            if (SketchStateHandler.IsStereoState(DrawingManager.CurrentSketchState, true))
            {
                return;
            }

            // Draw each polyline
            foreach (var (_, polyline) in _edgePolylines.Values)
            {
                // The colour is reapplied every frame, so a change to DefaultSolidColour shows
                // without rebuilding the polylines.
                var color = SketchDrawingResourceManager.DefaultSolidColour;
                for (var i = 0; i < polyline.count; i++) polyline.SetColor(i, color);

                polyline.Draw(attachedSurface.transform.localToWorldMatrix, SketchCameraManager.Instance.SketchCamera, camMinus2Did);
            }
        }
    }
}

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.ProBuilder;

namespace Sketch.MeshEditor
{
    public static class Utility
    {
        public static GameObject PickObject(Camera camera, Vector2 mousePosition, out Vector3 hitPoint)
        {
            // Only colliders on the "3DScene" layer can be picked.
            var layerMask = LayerMask.GetMask("3DScene");
            var ray = camera.ScreenPointToRay(mousePosition);
            // On a miss the caller gets Vector3.zero, so check the return value before using the
            // point.
            hitPoint = Vector3.zero;
            if (Physics.Raycast(ray, out var hit, Mathf.Infinity, layerMask))
            {
                hitPoint = hit.point;
                return hit.collider.gameObject;
            }

            return null;
        }

        public static MeshAndFace PickFace(Camera camera, Vector3 mousePosition, out Vector3 hitPoint)
        {
            MeshAndFace retVal = default(MeshAndFace);
            hitPoint = Vector3.zero;
            GameObject go = PickObject(camera, mousePosition, out hitPoint);

            // The mesh is assigned inside the condition. An object without a ProBuilderMesh yields
            // a null mesh and face.
            if (go == null || (retVal.mesh = go.GetComponent<ProBuilderMesh>()) == null)
                return retVal;

            // Face may still be null if ProBuilder finds no face under the pointer.
            retVal.face = UnityEngine.ProBuilder.SelectionPicker.PickFace(camera, mousePosition, retVal.mesh);
            return retVal;
        }

        /// <summary>
        /// Finds the edge of the picked face that lies closest to the hit point on screen.
        /// </summary>
        /// <param name="cam">The camera used to project the geometry to the screen.</param>
        /// <param name="meshAndFace">The picked mesh and face.</param>
        /// <param name="hitPoint">The world position that was hit.</param>
        /// <param name="minPixelSelectionDistance">The limit an edge's distance measure must stay below.</param>
        /// <returns>The mesh and at most one edge; the edge list is empty if no edge was close enough.</returns>
        public static MeshAndEdges PickEdge(Camera cam, MeshAndFace meshAndFace, Vector3 hitPoint, int minPixelSelectionDistance)
        {
            MeshAndEdges retVal = default(MeshAndEdges);
            retVal.mesh = meshAndFace.mesh;
            retVal.edges = new List<EdgeAndDistance>();

            // Start at infinity so the first edge under the limit always wins.
            float lowest = Mathf.Infinity;

            if (meshAndFace.face != null && meshAndFace.face.edges != null)
            {
                foreach (Edge edge in meshAndFace.face.edges)
                {
                    int index = edge.a;
                    int index2 = edge.b;

                    Vector3 startVertex = retVal.mesh.gameObject.transform.TransformPoint(retVal.mesh.positions[index]);
                    Vector3 endVertex  = retVal.mesh.gameObject.transform.TransformPoint(retVal.mesh.positions[index2]);

                    float sqrMag = GetSqrMagFromEdge(
                        cam.WorldToScreenPoint(startVertex),
                        cam.WorldToScreenPoint(endVertex),
                        cam.WorldToScreenPoint(hitPoint));

                    // The measure is a squared distance, so the limit is in squared pixels: 5
                    // pixels needs a limit of 25. A zero-length edge gives NaN or infinity and
                    // fails both tests.
                    if (sqrMag < lowest && sqrMag < minPixelSelectionDistance)
                    {
                        // Only the closest edge so far is kept.
                        retVal.edges.Clear();

                        EdgeAndDistance selectedEdge = default(EdgeAndDistance);
                        selectedEdge.edge = edge;
                        selectedEdge.distanceToMouse = sqrMag;

                        retVal.edges.Add(selectedEdge);
                        lowest = sqrMag;
                    }
                }
            }

            return retVal;
        }

        static float GetSqrMagFromEdge(Vector3 startVertex, Vector3 endVertex, Vector3 hitPosition)
        {
            // |cross|² / |edge|² is the squared distance from the hit to the edge's infinite line,
            // not the segment. For an edge (0,0)-(10,0) and a hit at (5,3): cross z = 30, 900 /
            // 100 = 9 = 3².
            return Vector3.Cross(hitPosition - startVertex, hitPosition - endVertex).sqrMagnitude / (startVertex - endVertex).sqrMagnitude;
        }
    }
}

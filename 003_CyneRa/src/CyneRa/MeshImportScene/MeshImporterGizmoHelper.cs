/*
 * Draws the wireframe of an axis-aligned box as twelve gizmo lines in the given colour, one for
 * each edge.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace CyneRa.MeshImportScene
{
    public static class MeshImporterGizmoHelper
    {
        public static void DrawBounds(Bounds bounds, Color color)
        {
            Gizmos.color = color;
            
            Vector3 center = bounds.center;
            Vector3 size = bounds.size;
            
            // The first four corners lie on the face at center.z + size.z/2 and the last four on
            // the face at center.z − size.z/2. For example, center 0 and size (2,2,2) give corners
            // at ±1 on each axis.
            Vector3 ppp = center + new Vector3(-size.x, size.y, size.z) * 0.5f;
            Vector3 pmp = center + new Vector3(size.x, size.y, size.z) * 0.5f;
            Vector3 ppm = center + new Vector3(-size.x, -size.y, size.z) * 0.5f;
            Vector3 pmm = center + new Vector3(size.x, -size.y, size.z) * 0.5f;
            Vector3 lpp = center + new Vector3(-size.x, size.y, -size.z) * 0.5f;
            Vector3 lmp = center + new Vector3(size.x, size.y, -size.z) * 0.5f;
            Vector3 lpm = center + new Vector3(-size.x, -size.y, -size.z) * 0.5f;
            Vector3 lmm = center + new Vector3(size.x, -size.y, -size.z) * 0.5f;
            
            // First the loop round the +z face, then the loop round the −z face, then four lines
            // joining matching corners of the two faces.
            Gizmos.DrawLine(ppp, pmp);
            Gizmos.DrawLine(pmp, pmm);
            Gizmos.DrawLine(pmm, ppm);
            Gizmos.DrawLine(ppm, ppp);
            
            Gizmos.DrawLine(lpp, lmp);
            Gizmos.DrawLine(lmp, lmm);
            Gizmos.DrawLine(lmm, lpm);
            Gizmos.DrawLine(lpm, lpp);
            
            Gizmos.DrawLine(ppp, lpp);
            Gizmos.DrawLine(pmp, lmp);
            Gizmos.DrawLine(pmm, lmm);
            Gizmos.DrawLine(ppm, lpm);
        }
    }
}

/*
 * Draws a polyline through a stored list of world points with the Shapes immediate-mode API, for a
 * single camera set by SetPolyline. SetPolyline must be called first: until then, or for any other
 * camera, DrawShapes returns without drawing. Each frame the points are turned around the planet
 * parent's position by its current Euler angles. They are then converted into this object's local
 * space, because Draw.Matrix is its local-to-world matrix, so the line follows the planet as it
 * spins. RenderMode picks the blending and depth testing.
 */
using System.Collections.Generic;
using Shapes;
using UnityEngine;
using UnityEngine.Rendering;

namespace CyneRa.Legacy.OldPlanet

{
    public class DrawPath : ImmediateModeShapeDrawer
    {
        public RenderMode renderMode;
        public float thickness = 3f;
        public Color colour = Color.white;

        private Camera _cam;
        private List<Vector3> _points;
        public override void DrawShapes(Camera cam)
        {
            if (cam != _cam)
            {
                return;
            }

            if (_points == null)
            {
                return;
            }

            using (Draw.Command(cam, CameraEvent.BeforeImageEffects))
            {
                Draw.PolylineGeometry = PolylineGeometry.Billboard;
                Draw.ThicknessSpace = ThicknessSpace.Meters;
                Draw.Matrix = transform.localToWorldMatrix;

                SetRenderMode();

                using (var path = new PolylinePath())
                {
                    for (int i = 0; i < _points.Count; i++)
                    {       
                        // Points are treated as lying on the unrotated planet, and rotating by the
                        // parent's full Euler angles re-applies its present orientation.
                        Vector3 point = RotatePointAroundPivot(_points[i], PlanetManager.Instance.planetParent.position, PlanetManager.Instance.planetParent.eulerAngles);
                        Vector3 localPoint = transform.InverseTransformPoint(point);
                        path.AddPoint(localPoint, thickness, colour);
                    }
            
                    Draw.Polyline(path, closed: false, PolylineJoins.Round);
                }
            }
        }
        /// <summary>
        /// Example: point (1,0,0), pivot (0,0,0) and angles (0,90,0) give (0,0,-1), a quarter turn
        /// about the Y axis.
        /// </summary>
        public Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, Vector3 angles)
        {
            Vector3 dir = point - pivot; // get point direction relative to pivot
            dir = Quaternion.Euler(angles) * dir; // rotate it
            point = dir + pivot; // calculate rotated point
            return point; // return it
        }
        /// <summary>
        /// Front draws opaque only where the line is not hidden by depth; Back draws additively
        /// only where it is hidden; Always draws additively with no depth test.
        /// </summary>
        private void SetRenderMode()
        {
            if (renderMode == RenderMode.Front)
            {
                Draw.BlendMode = ShapesBlendMode.Opaque;
                Draw.ZTest = CompareFunction.LessEqual;
            }
            else if (renderMode == RenderMode.Back)
            {
                Draw.BlendMode = ShapesBlendMode.Additive;
                Draw.ZTest = CompareFunction.Greater;
            }
            else
            {
                Draw.BlendMode = ShapesBlendMode.Additive;
                Draw.ZTest = CompareFunction.Always;
            }
        }
        public void SetPolyline(Camera cam, List<Vector3> points)
        {
            _cam = cam;
            _points = points;
        }

        public enum RenderMode
        {
            Front, Back, Always
        }
    }
}

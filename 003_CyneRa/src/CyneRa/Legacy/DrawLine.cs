/*
 * Draws a thick open polyline through a list of points with the Shapes immediate-mode API, for one
 * chosen camera only. Callers hand over the points, camera, colour and thickness through the
 * SetPolyline overloads. Each frame DrawShapes reads that shared state, sets blending and depth
 * testing from renderMode, and issues one round-jointed strip.
 */
using UnityEngine;
using Shapes;
using System.Collections.Generic;

namespace CyneRa.Legacy
{
    //Polyline (thick line strip) drawer
    public class DrawLine : ImmediateModeShapeDrawer
    {
        public float thickness = 5f;
        public Color colour = Color.white;
        public RenderMode renderMode;

        /// <summary>
        /// Stays null until a SetPolyline overload that takes a camera is called, and while it is
        /// null DrawShapes draws nothing.
        /// </summary>
        private Camera _cam;

        // points to draw in the polyline strip.
        public List<Vector3> _points;

        /// <summary>
        /// Returns 0 rather than throwing when no point list has been set.
        /// </summary>
        public int NumPoints
        {
            get => _points?.Count ?? 0;
        }

        public override void DrawShapes(Camera cam)
        {
            // DrawShapes runs once for each rendering camera, so skipping every other camera keeps
            // the line out of their views.
            if (cam != _cam)
                return;

            if (_points == null)
                return;

            // Queues the commands before the camera's image effects, so post-processing also
            // applies to the line.
            using (Draw.Command(cam, UnityEngine.Rendering.CameraEvent.BeforeImageEffects))
            {
                Draw.PolylineGeometry = PolylineGeometry.Billboard;
                Draw.ThicknessSpace = ThicknessSpace.Noots;
                // Points are read in this object's local space, so moving or scaling the object
                // moves the line.
                Draw.Matrix = transform.localToWorldMatrix;

                // polyline is immediate mode, so in C# you need to use using(var p = new PolylinePath()){} 
                SetRenderMode();
                // SetRenderMode runs first so its blend and depth state is in place when
                // Draw.Polyline reads it. Every point gets the same thickness and colour.
                using (var p = new PolylinePath())
                {
                    for (int i = 0; i < _points.Count; i++)
                    {
                        p.AddPoint(_points[i], thickness, colour);
                    }

                    Draw.Polyline(p, closed: false, joins: PolylineJoins.Round);
                }
            }
        }

        /// <summary>
        /// Front draws opaque where the line is not hidden. Back adds colour only where something
        /// is in front of the line (depth Greater). Any other mode adds colour on top and ignores
        /// depth.
        /// </summary>
        private void SetRenderMode()
        {
            switch (@renderMode)
            {
                case RenderMode.Front:
                    Draw.BlendMode = ShapesBlendMode.Opaque;
                    Draw.ZTest = UnityEngine.Rendering.CompareFunction.LessEqual;
                    break;
                case RenderMode.Back:
                    Draw.BlendMode = ShapesBlendMode.Additive;
                    Draw.ZTest = UnityEngine.Rendering.CompareFunction.Greater;
                    break;
                default:
                    Draw.BlendMode = ShapesBlendMode.Additive;
                    Draw.ZTest = UnityEngine.Rendering.CompareFunction.Always;
                    break;
            }
        }

        public void SetPolyline(List<Vector3> points)
        {
            // Keeps a reference to the caller's list, so later edits to it show on the next frame.
            // The camera stays as it was.
            _points = points;
        }
        public void SetPolyline(Camera cam, List<Vector3> points)
        {
            _cam = cam;
            _points = points;
        }
        public void SetPolyline(Camera cam, List<Vector3> points, Color newColor)
        {
            _cam = cam;
            _points = points;
            colour = newColor;
        }
        public void SetPolyline(Camera cam, List<Vector3> points, Color newColor, float newThickness)
        {
            _cam = cam;
            _points = points;
            colour = newColor;
            thickness = newThickness;
        }

        public enum RenderMode
        {
            Front, Back, Always
        }
    }
}

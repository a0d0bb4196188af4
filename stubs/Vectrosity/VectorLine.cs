// Stand-in for Vectrosity.VectorLine (Vectrosity): the camera lines are drawn for is kept; lines are not drawn.
using UnityEngine;

namespace Vectrosity
{
    public class VectorLine
    {
        static Camera s_Camera;

        public static void SetCamera(Camera camera) { s_Camera = camera; }
        public static void SetCamera3D(Camera camera) { s_Camera = camera; }
        public static Camera GetCamera() { return s_Camera; }

        /// <summary>A screen-space line through the points; lines are not drawn.</summary>
        public static VectorLine SetLine(Color color, params Vector2[] points) { return new VectorLine(); }
    }
}

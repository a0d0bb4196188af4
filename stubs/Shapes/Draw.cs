// Stand-in for Shapes.Draw (Shapes asset): immediate-mode drawing calls; inert.
using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace Shapes
{
    public static class Draw
    {
        sealed class DrawCommand : IDisposable
        {
            public void Dispose() { }
        }

        public static bool UseDashes { get; set; }
        public static PolylineGeometry PolylineGeometry { get; set; }
        public static ThicknessSpace ThicknessSpace { get; set; }
        public static Matrix4x4 Matrix { get; set; } = Matrix4x4.identity;
        public static ShapesBlendMode BlendMode { get; set; }
        public static CompareFunction ZTest { get; set; } = CompareFunction.LessEqual;

        /// <summary>
        /// Returns a disposable whose Dispose does nothing, and the draw calls below have empty
        /// bodies, so nothing renders; in Shapes, disposing the command submits the shapes drawn
        /// inside it to the camera.
        /// </summary>
        public static IDisposable Command(Camera cam, CameraEvent cameraEvent = CameraEvent.BeforeImageEffects) { return new DrawCommand(); }

        public static void Line(Vector3 start, Vector3 end, float thickness, LineEndCap endCaps, Color color) { }
        public static void Line(Vector3 start, Vector3 end, float thickness, Color color) { }
        public static void Triangle(Vector3 a, Vector3 b, Vector3 c, Color color) { }
        public static void Ring(Vector3 pos, Quaternion rot, float radius, Color color) { }
        public static void Ring(Vector3 pos, Quaternion rot, float radius, float thickness, Color color) { }
        public static void Arc(Vector3 pos, Quaternion rot, float radius, float thickness, float angleRadStart, float angleRadEnd, Color color) { }
        public static void RectangleBorder(Vector3 pos, Quaternion rot, Vector2 size, float thickness, float cornerRadius, Color color) { }
        public static void Polyline(PolylinePath path, bool closed = false, PolylineJoins joins = PolylineJoins.Simple) { }
        public static void Text(Vector3 pos, Quaternion rot, string content, float fontSize, Color color) { }
    }
}

// Stand-in for PaintIn3D.P3dPaintSphere (Paint in 3D): a round brush; keeps its colour and radius, painting is not rendered.
using UnityEngine;

namespace PaintIn3D
{
    public class P3dPaintSphere : MonoBehaviour
    {
        public Color Color { get; set; } = Color.white;
        public float Radius { get; set; } = 0.1f;
    }
}

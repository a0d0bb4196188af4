// Stand-in for PaintIn3D.P3dPaintDecal (Paint in 3D): a decal brush; keeps its colour, radius and texture, painting is not rendered.
using UnityEngine;

namespace PaintIn3D
{
    public class P3dPaintDecal : MonoBehaviour
    {
        public Color Color { get; set; } = Color.white;
        public float Radius { get; set; } = 0.1f;
        public Texture Texture { get; set; }
    }
}

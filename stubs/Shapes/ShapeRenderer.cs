// Stand-in for Shapes.ShapeRenderer (Shapes asset): a shape component's colour and depth test; nothing is drawn.
using UnityEngine;
using UnityEngine.Rendering;

namespace Shapes
{
    public class ShapeRenderer : MonoBehaviour
    {
        public Color Color { get; set; } = Color.white;
        public CompareFunction ZTest { get; set; } = CompareFunction.LessEqual;
    }
}

// Stand-in for Linefy.Drawable (Linefy asset): the shared look of a line set; drawing is inert, Dispose frees nothing.
using UnityEngine;

namespace Linefy
{
    public abstract class Drawable : System.IDisposable
    {
        public float widthMultiplier { get; set; } = 1f;
        public WidthMode widthMode { get; set; } = WidthMode.PixelsBillboard;
        public Texture texture { get; set; }
        public bool transparent { get; set; }

        public void Draw(Matrix4x4 matrix, Camera cam = null, int layer = 0) { }
        public void Draw() { }

        public void Dispose() { }
    }
}

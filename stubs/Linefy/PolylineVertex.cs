// Stand-in for Linefy.PolylineVertex (Linefy asset): a vertex of a polyline.
using UnityEngine;

namespace Linefy
{
    public struct PolylineVertex
    {
        public Vector3 position;
        public Color color;
        public float width;
        public float textureOffset;

        public PolylineVertex(Vector3 position, Color color, float width, float textureOffset = 0f)
        {
            this.position = position;
            this.color = color;
            this.width = width;
            this.textureOffset = textureOffset;
        }
    }
}

// Stand-in for Linefy.Line (Linefy asset): one segment of a Lines set.
using UnityEngine;

namespace Linefy
{
    public struct Line
    {
        public Vector3 positionA;
        public Vector3 positionB;
        public Color colorA;
        public Color colorB;
        public float widthA;
        public float widthB;
        public float textureOffsetA;
        public float textureOffsetB;

        public Line(Vector3 positionA, Vector3 positionB)
        {
            this.positionA = positionA;
            this.positionB = positionB;
            colorA = colorB = Color.white;
            widthA = widthB = 1f;
            textureOffsetA = 0f;
            textureOffsetB = 1f;
        }
    }
}

using UnityEngine;

namespace Habrador_Computational_Geometry
{
    /// <summary>
    /// Conversions between Unity's vectors and MyVector2. The plane axis (0 = x, 1 = y, 2 = z) is
    /// the axis that is dropped: 0 keeps (y, z), 1 keeps (x, z), 2 keeps (x, y).
    /// </summary>
    public static class MyVector2Extensions
    {
        public static MyVector2 ToMyVector2(this Vector3 v, int planeAxis)
        {
            switch (planeAxis)
            {
                case 0:
                    return new MyVector2(v.y, v.z);
                case 1:
                    return new MyVector2(v.x, v.z);
                default:
                    return new MyVector2(v.x, v.y);
            }
        }

        public static MyVector2 ToMyVector2(this Vector2 v)
        {
            return new MyVector2(v.x, v.y);
        }

        /// <summary>
        /// Puts the point back in 3D with planeLevel on the dropped axis.
        /// </summary>
        public static Vector3 ToVector3(this MyVector2 v, int planeAxis, float planeLevel)
        {
            switch (planeAxis)
            {
                case 0:
                    return new Vector3(planeLevel, v.x, v.y);
                case 1:
                    return new Vector3(v.x, planeLevel, v.y);
                default:
                    return new Vector3(v.x, v.y, planeLevel);
            }
        }

        /// <summary>
        /// The point on the ground plane (x, z) at the height yPos.
        /// </summary>
        public static Vector3 ToVector3(this MyVector2 v, float yPos = 0f)
        {
            return new Vector3(v.x, yPos, v.y);
        }
    }
}

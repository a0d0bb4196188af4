// Stand-in for g3.Vector3d (geometry3Sharp): a double-precision 3D vector.
using System;

namespace g3
{
    public struct Vector3d
    {
        public double x;
        public double y;
        public double z;

        public Vector3d(double x, double y, double z) { this.x = x; this.y = y; this.z = z; }

        public static readonly Vector3d Zero = new Vector3d(0, 0, 0);

        public double Length => Math.Sqrt(x * x + y * y + z * z);

        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3d operator *(Vector3d a, double s) => new Vector3d(a.x * s, a.y * s, a.z * s);

        public override string ToString() => $"{x:F8} {y:F8} {z:F8}";
    }
}

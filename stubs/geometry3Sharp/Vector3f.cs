// Stand-in for g3.Vector3f (geometry3Sharp): a single-precision 3D vector.
namespace g3
{
    public struct Vector3f
    {
        public float x;
        public float y;
        public float z;

        public Vector3f(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }
}

// Stand-in for g3.Index3i (geometry3Sharp): three vertex ids of a triangle.
namespace g3
{
    public struct Index3i
    {
        public int a;
        public int b;
        public int c;

        public Index3i(int a, int b, int c) { this.a = a; this.b = b; this.c = c; }

        public int this[int i]
        {
            get => i == 0 ? a : i == 1 ? b : c;
            set { if (i == 0) a = value; else if (i == 1) b = value; else c = value; }
        }
    }
}

// Stand-in for UnityEngine.ProBuilder.Edge (ProBuilder package): two vertex indices.
namespace UnityEngine.ProBuilder
{
    public struct Edge
    {
        public int a;
        public int b;

        public Edge(int a, int b)
        {
            this.a = a;
            this.b = b;
        }
    }
}

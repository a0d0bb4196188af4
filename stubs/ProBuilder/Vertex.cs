// Stand-in for UnityEngine.ProBuilder.Vertex (ProBuilder package): a vertex position.
namespace UnityEngine.ProBuilder
{
    public sealed class Vertex
    {
        public Vector3 position { get; set; }
    }
}

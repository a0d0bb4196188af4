// Stand-in for UnityEngine.MeshTopology (Unity engine): how a submesh's indices form primitives.
namespace UnityEngine
{
    public enum MeshTopology
    {
        Triangles = 0,
        Quads = 2,
        Lines = 3,
        LineStrip = 4,
        Points = 5
    }
}

using UnityEngine.ProBuilder;

namespace Sketch.MeshEditor
{
    /// <summary>An edge and its squared screen distance to the pointer.</summary>
    public struct EdgeAndDistance
    {
        public Edge edge;
        public float distanceToMouse;
    }
}

using System.Collections.Generic;
using UnityEngine.ProBuilder;

namespace Sketch.MeshEditor
{
    /// <summary>A picked ProBuilder mesh and the edges near the pointer.</summary>
    public struct MeshAndEdges
    {
        public ProBuilderMesh mesh;
        public List<EdgeAndDistance> edges;
    }
}

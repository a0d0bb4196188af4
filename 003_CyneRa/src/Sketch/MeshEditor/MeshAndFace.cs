using UnityEngine.ProBuilder;

namespace Sketch.MeshEditor
{
    /// <summary>A picked ProBuilder mesh and the face under the pointer (either may be null).</summary>
    public struct MeshAndFace
    {
        public ProBuilderMesh mesh;
        public Face face;
    }
}

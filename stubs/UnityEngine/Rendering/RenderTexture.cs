// Stand-in for UnityEngine.RenderTexture (Unity engine): a texture a camera renders into; keeps its size, draws nothing.
namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }

        public int depth { get; set; }
    }
}

// Stand-in for UnityEngine.RenderTexture (Unity engine): a texture a camera renders into; keeps its size, draws nothing.
namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }

        public int depth { get; set; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { this.format = format; }

        public RenderTextureFormat format { get; set; }

        /// <summary>The texture reads and ReadPixels take from; null means the screen.</summary>
        public static RenderTexture active { get; set; }

        public static RenderTexture GetTemporary(int width, int height) { return new RenderTexture(width, height, 0); }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) { return new RenderTexture(width, height, depthBuffer); }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) { return new RenderTexture(width, height, depthBuffer, format); }
        public static void ReleaseTemporary(RenderTexture temp) { }

        public bool Create() { return true; }
        public int antiAliasing { get; set; } = 1;
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;
        public void Release() { }

        /// <summary>Stand-in only: the pixels drawn into this target (Graphics.Blit copies a Texture2D's pixels here); null when nothing was drawn.</summary>
        internal Color[] Pixels { get; set; }
    }
}

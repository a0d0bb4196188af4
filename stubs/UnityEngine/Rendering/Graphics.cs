// Stand-in for UnityEngine.Graphics (Unity engine): Blit copies a readable texture's pixels into the target (scaled by nearest pixel); nothing is drawn on screen.
namespace UnityEngine
{
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest)
        {
            if (dest == null) return;
            var src = source as Texture2D;
            if (src == null) { dest.Pixels = null; return; }
            var pixels = new Color[dest.width * dest.height];
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                    pixels[y * dest.width + x] = src.GetPixel(x * src.width / Mathf.Max(1, dest.width), y * src.height / Mathf.Max(1, dest.height));
            dest.Pixels = pixels;
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat) { Blit(source, dest); }

        public static void SetRenderTarget(RenderTexture rt) { RenderTexture.active = rt; }

        /// <summary>Draws nothing (rendering is inert).</summary>
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera = null, int submeshIndex = 0, MaterialPropertyBlock properties = null) { }
    }
}

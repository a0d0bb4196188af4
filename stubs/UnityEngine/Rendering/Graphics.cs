// Stand-in for UnityEngine.Graphics (Unity engine): Blit copies a readable texture's pixels into the target (scaled by nearest pixel); nothing is drawn on screen.
namespace UnityEngine
{
    public static class Graphics
    {
        /// <summary>Rendering is inert: instanced draws draw nothing.</summary>
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices, int count, MaterialPropertyBlock properties = null, UnityEngine.Rendering.ShadowCastingMode castShadows = UnityEngine.Rendering.ShadowCastingMode.On, bool receiveShadows = true, int layer = 0) { }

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

        /// <summary>Draws nothing (rendering is inert).</summary>
        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) { }

        public static void SetRenderTarget(RenderTexture rt) { RenderTexture.active = rt; }

        /// <summary>Draws the texture over the whole active render texture (its pixels copied as Blit does); the rectangle is not read.</summary>
        public static void DrawTexture(Rect screenRect, Texture texture)
        {
            if (RenderTexture.active != null) Blit(texture, RenderTexture.active);
        }

        /// <summary>Draws nothing (rendering is inert).</summary>
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera = null, int submeshIndex = 0, MaterialPropertyBlock properties = null) { }
    }
}

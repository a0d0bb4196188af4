// Stand-in for UnityEngine.Texture2D (Unity engine): an image kept as a pixel array (row 0 at the bottom, as in Unity).
namespace UnityEngine
{
    public class Texture2D : Texture
    {
        Color[] m_Pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { Reinitialize(width, height, textureFormat, mipChain); }
        /// <summary>
        /// The linear flag is ignored here; in Unity it selects linear instead of sRGB colour.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height, textureFormat, mipChain) { }

        public TextureFormat format { get; private set; }
        public bool isReadable { get { return true; } }

        public bool Reinitialize(int width, int height) { return Reinitialize(width, height, format, false); }

        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            this.width = width; this.height = height; this.format = format;
            m_Pixels = new Color[width * height];
            return true;
        }

        public bool Resize(int width, int height) { return Reinitialize(width, height); }

        /// <summary>
        /// Clamps outside coordinates to the edge whatever wrapMode, unlike Unity, which clamps or
        /// repeats by wrapMode.
        /// </summary>
        public Color GetPixel(int x, int y) { return m_Pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)]; }
        /// <summary>
        /// Drops writes outside the texture, whereas Unity clamps or repeats them by wrapMode.
        /// </summary>
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) m_Pixels[y * width + x] = color; }
        /// <summary>
        /// Takes the nearest texel, unlike Unity, which blends the four texels around the point.
        /// </summary>
        public Color GetPixelBilinear(float u, float v) { return GetPixel(Mathf.FloorToInt(u * width), Mathf.FloorToInt(v * height)); }
        public Color[] GetPixels() { return (Color[])m_Pixels.Clone(); }
        public void SetPixels(Color[] colors) { colors.CopyTo(m_Pixels, 0); }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var block = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) block[j * blockWidth + i] = GetPixel(x + i, y + j);
            return block;
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }

        public Color32[] GetPixels32()
        {
            var result = new Color32[m_Pixels.Length];
            for (int i = 0; i < result.Length; i++) result[i] = m_Pixels[i];
            return result;
        }

        public void SetPixels32(Color32[] colors) { for (int i = 0; i < colors.Length; i++) m_Pixels[i] = colors[i]; }

        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }

        /// <summary>Raw texture data (compressed formats) is kept as given; the pixels stay as they were.</summary>
        public void LoadRawTextureData(byte[] data) { m_RawData = data; }
        byte[] m_RawData;

        static Texture2D s_Black;
        public static Texture2D blackTexture
        {
            get
            {
                if (s_Black == null) { s_Black = new Texture2D(4, 4); var c = new Color[16]; for (int i = 0; i < 16; i++) c[i] = new Color(0, 0, 0, 0); s_Black.SetPixels(c); }
                return s_Black;
            }
        }

        public Vector2 texelSize => new Vector2(1f / Mathf.Max(1, width), 1f / Mathf.Max(1, height));

        /// <summary>Copies pixels of the active render texture (what Graphics.Blit drew there; grey when nothing was) into this texture at (destX, destY).</summary>
        public void ReadPixels(Rect source, int destX, int destY) { ReadPixels(source, destX, destY, true); }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            var rt = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y;
                    Color c = new Color(0.5f, 0.5f, 0.5f, 1f);
                    if (rt != null && rt.Pixels != null && sx >= 0 && sy >= 0 && sx < rt.width && sy < rt.height) c = rt.Pixels[sy * rt.width + sx];
                    SetPixel(destX + x, destY + y, c);
                }
        }

        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        /// <summary>
        /// Does nothing here; in Unity, makeNoLongerReadable frees the pixel copy and isReadable
        /// turns false.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }
}

// Stand-in for TextureScale (the Unity community wiki script): resizes a readable texture in place, by bilinear or nearest-pixel sampling.
using UnityEngine;

public static class TextureScale
{
    public static void Bilinear(Texture2D tex, int newWidth, int newHeight) { Scale(tex, newWidth, newHeight, true); }

    public static void Point(Texture2D tex, int newWidth, int newHeight) { Scale(tex, newWidth, newHeight, false); }

    /// <summary>
    /// This runs on the calling thread, where the wiki script splits the rows among worker threads.
    /// </summary>
    static void Scale(Texture2D tex, int newWidth, int newHeight, bool bilinear)
    {
        Color[] src = tex.GetPixels();
        int w = tex.width, h = tex.height;
        var dst = new Color[newWidth * newHeight];
        float ratioX = newWidth > 1 ? (w - 1f) / (newWidth - 1f) : 0f;
        float ratioY = newHeight > 1 ? (h - 1f) / (newHeight - 1f) : 0f;
        for (int y = 0; y < newHeight; y++)
        {
            for (int x = 0; x < newWidth; x++)
            {
                float fx = x * ratioX, fy = y * ratioY;
                if (!bilinear)
                {
                    dst[y * newWidth + x] = src[(int)(fy + 0.5f) * w + (int)(fx + 0.5f)];
                    continue;
                }
                int x0 = (int)fx, y0 = (int)fy;
                int x1 = Mathf.Min(x0 + 1, w - 1), y1 = Mathf.Min(y0 + 1, h - 1);
                float tx = fx - x0, ty = fy - y0;
                Color bottom = Color.LerpUnclamped(src[y0 * w + x0], src[y0 * w + x1], tx);
                Color top = Color.LerpUnclamped(src[y1 * w + x0], src[y1 * w + x1], tx);
                dst[y * newWidth + x] = Color.LerpUnclamped(bottom, top, ty);
            }
        }
        tex.Reinitialize(newWidth, newHeight);
        tex.SetPixels(dst);
        tex.Apply();
    }
}

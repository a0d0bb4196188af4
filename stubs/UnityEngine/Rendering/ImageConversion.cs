// Stand-in for UnityEngine.ImageConversion (Unity engine): PNG and JPEG images are decoded and encoded for real with the
// StbImageSharp and StbImageWriteSharp packages (Unity keeps rows bottom-up, the image files top-down).
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data) { return LoadImage(tex, data, false); }

        /// <summary>
        /// markNonReadable is ignored and the pixels stay readable; Unity, given true, frees the
        /// CPU copy so the texture can no longer be read.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (tex == null || data == null) return false;
            ImageResult image;
            try { image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (System.Exception) { return false; }
            tex.Reinitialize(image.Width, image.Height);
            var pixels = new Color32[image.Width * image.Height];
            for (int y = 0; y < image.Height; y++)
                for (int x = 0; x < image.Width; x++)
                {
                    int i = ((image.Height - 1 - y) * image.Width + x) * 4;
                    pixels[y * image.Width + x] = new Color32(image.Data[i], image.Data[i + 1], image.Data[i + 2], image.Data[i + 3]);
                }
            tex.SetPixels32(pixels);
            return true;
        }

        static byte[] TopDownRgba(Texture2D tex)
        {
            var pixels = tex.GetPixels32();
            var bytes = new byte[tex.width * tex.height * 4];
            for (int y = 0; y < tex.height; y++)
                for (int x = 0; x < tex.width; x++)
                {
                    var c = pixels[y * tex.width + x];
                    int i = ((tex.height - 1 - y) * tex.width + x) * 4;
                    bytes[i] = c.r; bytes[i + 1] = c.g; bytes[i + 2] = c.b; bytes[i + 3] = c.a;
                }
            return bytes;
        }

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            using (var stream = new MemoryStream())
            {
                new ImageWriter().WritePng(TopDownRgba(tex), tex.width, tex.height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
                return stream.ToArray();
            }
        }

        public static byte[] EncodeToJPG(this Texture2D tex) { return EncodeToJPG(tex, 75); }

        public static byte[] EncodeToJPG(this Texture2D tex, int quality)
        {
            using (var stream = new MemoryStream())
            {
                new ImageWriter().WriteJpg(TopDownRgba(tex), tex.width, tex.height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, quality);
                return stream.ToArray();
            }
        }
    }
}

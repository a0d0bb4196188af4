// Stand-in for UnityEngine.ImageConversion (Unity engine): PNG images are decoded and encoded for real (8-bit, not interlaced);
// for a JPEG only the size is read (pixels left grey) and EncodeToJPG writes the pixels PNG-encoded (image bytes are otherwise inert).
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data) { return LoadImage(tex, data, false); }

        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            if (tex == null || data == null || data.Length < 8) return false;
            if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G') return LoadPng(tex, data);
            if (data[0] == 0xFF && data[1] == 0xD8) return LoadJpegSize(tex, data);
            return false;
        }

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            int w = tex.width, h = tex.height;
            var raw = new MemoryStream();
            var pixels = tex.GetPixels32();
            for (int y = h - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < w; x++)
                {
                    var c = pixels[y * w + x];
                    raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b); raw.WriteByte(c.a);
                }
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Fastest, true)) raw.WriteTo(zs);

            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            var ihdr = new byte[13];
            WriteBE(ihdr, 0, w); WriteBE(ihdr, 4, h); ihdr[8] = 8; ihdr[9] = 6;
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        public static byte[] EncodeToJPG(this Texture2D tex) { return EncodeToPNG(tex); }
        public static byte[] EncodeToJPG(this Texture2D tex, int quality) { return EncodeToPNG(tex); }

        static bool LoadPng(Texture2D tex, byte[] data)
        {
            int pos = 8, w = 0, h = 0, depth = 0, type = 0, interlace = 0;
            byte[] palette = null, alpha = null;
            var idat = new MemoryStream();
            while (pos + 8 <= data.Length)
            {
                int len = ReadBE(data, pos);
                string name = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
                int body = pos + 8;
                if (body + len > data.Length) return false;
                if (name == "IHDR") { w = ReadBE(data, body); h = ReadBE(data, body + 4); depth = data[body + 8]; type = data[body + 9]; interlace = data[body + 12]; }
                else if (name == "PLTE") { palette = new byte[len]; Array.Copy(data, body, palette, 0, len); }
                else if (name == "tRNS") { alpha = new byte[len]; Array.Copy(data, body, alpha, 0, len); }
                else if (name == "IDAT") idat.Write(data, body, len);
                else if (name == "IEND") break;
                pos = body + len + 4;
            }
            if (w <= 0 || h <= 0) return false;
            tex.Reinitialize(w, h);
            int channels = type == 0 ? 1 : type == 2 ? 3 : type == 3 ? 1 : type == 4 ? 2 : type == 6 ? 4 : 0;
            if (depth != 8 || interlace != 0 || channels == 0) return true; // size only

            byte[] raw;
            idat.Position = 0;
            using (var zs = new ZLibStream(idat, CompressionMode.Decompress))
            using (var outStream = new MemoryStream()) { zs.CopyTo(outStream); raw = outStream.ToArray(); }

            int stride = w * channels;
            var prev = new byte[stride];
            var line = new byte[stride];
            var pixels = new Color32[w * h];
            int p = 0;
            for (int y = 0; y < h && p + 1 + stride <= raw.Length; y++)
            {
                int filter = raw[p++];
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= channels ? line[i - channels] : 0, b = prev[i], c = i >= channels ? prev[i - channels] : 0;
                    int x = raw[p + i];
                    switch (filter)
                    {
                        case 1: x += a; break;
                        case 2: x += b; break;
                        case 3: x += (a + b) / 2; break;
                        case 4:
                            int pa = Math.Abs(b - c), pb = Math.Abs(a - c), pc = Math.Abs(a + b - 2 * c);
                            x += pa <= pb && pa <= pc ? a : pb <= pc ? b : c; break;
                    }
                    line[i] = (byte)x;
                }
                p += stride;
                int row = h - 1 - y;
                for (int x = 0; x < w; x++)
                {
                    int o = x * channels;
                    Color32 col;
                    switch (type)
                    {
                        case 0: col = new Color32(line[o], line[o], line[o], 255); break;
                        case 2: col = new Color32(line[o], line[o + 1], line[o + 2], 255); break;
                        case 3:
                            int k = line[o];
                            col = palette != null && k * 3 + 2 < palette.Length
                                ? new Color32(palette[k * 3], palette[k * 3 + 1], palette[k * 3 + 2], alpha != null && k < alpha.Length ? alpha[k] : (byte)255)
                                : new Color32(0, 0, 0, 255);
                            break;
                        case 4: col = new Color32(line[o], line[o], line[o], line[o + 1]); break;
                        default: col = new Color32(line[o], line[o + 1], line[o + 2], line[o + 3]); break;
                    }
                    pixels[row * w + x] = col;
                }
                var t = prev; prev = line; line = t;
            }
            tex.SetPixels32(pixels);
            return true;
        }

        static bool LoadJpegSize(Texture2D tex, byte[] data)
        {
            int pos = 2;
            while (pos + 9 < data.Length)
            {
                if (data[pos] != 0xFF) { pos++; continue; }
                int marker = data[pos + 1];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    int h = (data[pos + 5] << 8) | data[pos + 6], w = (data[pos + 7] << 8) | data[pos + 8];
                    if (w <= 0 || h <= 0) return false;
                    tex.Reinitialize(w, h);
                    var grey = new Color32[w * h];
                    for (int i = 0; i < grey.Length; i++) grey[i] = new Color32(128, 128, 128, 255);
                    tex.SetPixels32(grey);
                    return true;
                }
                int len = (data[pos + 2] << 8) | data[pos + 3];
                pos += 2 + len;
            }
            return false;
        }

        static int ReadBE(byte[] d, int o) { return (d[o] << 24) | (d[o + 1] << 16) | (d[o + 2] << 8) | d[o + 3]; }
        static void WriteBE(byte[] d, int o, int v) { d[o] = (byte)(v >> 24); d[o + 1] = (byte)(v >> 16); d[o + 2] = (byte)(v >> 8); d[o + 3] = (byte)v; }

        static void Chunk(Stream s, string name, byte[] body)
        {
            var len = new byte[4]; WriteBE(len, 0, body.Length);
            s.Write(len, 0, 4);
            var head = System.Text.Encoding.ASCII.GetBytes(name);
            s.Write(head, 0, 4);
            s.Write(body, 0, body.Length);
            uint crc = Crc(Crc(0xFFFFFFFF, head), body) ^ 0xFFFFFFFF;
            var c = new byte[4]; WriteBE(c, 0, (int)crc);
            s.Write(c, 0, 4);
        }

        static uint[] s_Table;
        static uint Crc(uint crc, byte[] bytes)
        {
            if (s_Table == null)
            {
                var t = new uint[256];
                for (uint n = 0; n < 256; n++) { uint c = n; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1; t[n] = c; }
                s_Table = t;
            }
            foreach (var b in bytes) crc = s_Table[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return crc;
        }
    }
}

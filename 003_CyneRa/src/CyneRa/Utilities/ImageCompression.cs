/*
 * Writes a Texture2D to disk as JPG or PNG bytes. Each encoder first calls IsNotReadable. If the
 * texture's pixels cannot be read on the CPU, that method copies them through a temporary render
 * texture into a new readable texture. The encoder then works from that copy and destroys it after
 * writing. Encoding and writing errors are logged rather than thrown.
 */
using CyneRa.PlanetCollabScene;
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Rendering;

namespace CyneRa.Utilities
{
    public class ImageCompression
    {
        /// <summary>
        /// Returns false with a null copy when the texture is already readable. Otherwise it
        /// returns true with a new ARGB32 texture without mipmaps, which the caller owns and must
        /// destroy.
        /// </summary>
        public static bool IsNotReadable(in Texture2D targetTex, out Texture2D readableTex)
        {
            if (targetTex.isReadable)
            {
                readableTex = null;
                return false;
            }
            var temporary = RenderTexture.GetTemporary(targetTex.width, targetTex.height);
            Graphics.Blit(targetTex, temporary);
            // ReadPixels copies from whichever render texture is active. The temporary one is made
            // active for the read, and the previous target is restored afterwards so the caller's
            // rendering state is unchanged.
            var active = RenderTexture.active;
            RenderTexture.active = temporary;
            readableTex = new Texture2D(targetTex.width, targetTex.height, TextureFormat.ARGB32, false);
            readableTex.ReadPixels(new Rect(0, 0, temporary.width, temporary.height), 0, 0);
            readableTex.Apply();
            RenderTexture.active = active;
            RenderTexture.ReleaseTemporary(temporary);
            return true;
        }
        public static void EncodeJPGToFile(Texture2D texture, int quality, string path)
        {
            // An extension is added only when the path has none: "shot" becomes "shot.jpg", while
            // "shot.png" is kept and receives JPG bytes.
            string ext = Path.GetExtension(path);
            if (ext == null || ext == "")
            {
                ext = ".jpg";
                path = path + ext;
            }

            bool usesReadableCopy = false;
            Texture2D readableTex = null;
            if (IsNotReadable(in texture, out readableTex))
            {
                usesReadableCopy = true;
            }
            Texture2D textureToEncode = texture;
            if (usesReadableCopy)
            {
                textureToEncode = readableTex;
            }
            // OpenWrite sits outside the try, so a failure to open the file reaches the caller.
            // OpenWrite also does not truncate an existing file.
            FileStream output = new FileInfo(path).OpenWrite();
            try
            {
                var bytes = textureToEncode.EncodeToJPG(quality);
                // Truncating first stops the tail of a longer earlier file from surviving after
                // the new bytes.
                output.SetLength(0);
                output.Flush();
                output.Write(bytes, 0, bytes.Length);
            }
            catch (Exception ex)
            {
                Debug.LogError("[EXCEPTION] Texture image was not written to: " + path);
                Debug.LogException(ex);
            }
            output.Close();
            // Only the copy made by IsNotReadable is destroyed; the caller's texture is left
            // alone.
            if (readableTex != null)
            {
                UnityEngine.Object.Destroy(readableTex);
            }
        }

        [Obsolete("The PNG extension doesn't make sense with .jpg, so use 'EncodePNGToFile' instead")]
        public static void EncodePNGToFile_Legacy(Texture2D texture, string path, bool pngExtension = false)
        { 
            // An extension is always appended: "shot" becomes "shot.jpg" by default and "shot.png"
            // with true.
            FileInfo file = new FileInfo(path += pngExtension ? ".png" : ".jpg");

            bool usesReadableCopy = false;
            Texture2D readableTex = null;
            if (IsNotReadable(in texture, out readableTex))
            {
                usesReadableCopy = true;
            }
            Texture2D textureToEncode = texture;
            if (usesReadableCopy)
            {
                textureToEncode = readableTex;
            }
            FileStream output = file.OpenWrite();
            try
            {
                var bytes = textureToEncode.EncodeToPNG();
                output.SetLength(0);
                output.Flush();
                output.Write(bytes, 0, bytes.Length);
            }
            catch (Exception ex)
            {
                Debug.LogError("[EXCEPTION] Texture image was not written to: " + path);
                Debug.LogException(ex);
            }
            output.Close();
            if (readableTex != null)
            {
                UnityEngine.Object.Destroy(readableTex);
            }
        }

        public static void EncodePNGToFile(Texture2D texture, string path, bool withExtension = false)
        {
            // With withExtension false the path is used as given, so the caller must supply any
            // extension; with true, "thumb" becomes "thumb.png".
            string outputPathWithFileName = path += withExtension ? ".png" : string.Empty;

            FileInfo file = new FileInfo(outputPathWithFileName);

            bool usesReadableCopy = false;
            Texture2D readableTex = null;
            if (IsNotReadable(in texture, out readableTex))
            {
                usesReadableCopy = true;
            }
            Texture2D textureToEncode = texture;
            if (usesReadableCopy)
            {
                textureToEncode = readableTex;
            }
            FileStream output = file.OpenWrite();
            try
            {
                var bytes = textureToEncode.EncodeToPNG();
                output.SetLength(0);
                output.Flush();
                output.Write(bytes, 0, bytes.Length);
            }
            catch (Exception ex)
            {
                Debug.LogError("[EXCEPTION] Texture image was not written to: " + outputPathWithFileName);
                Debug.LogException(ex);
            }
            output.Close();
            if (readableTex != null)
            {
                UnityEngine.Object.Destroy(readableTex);
            }
        }
    }
}

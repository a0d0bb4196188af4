using CyneRa.Legacy.QRCode;
using UnityEngine;
using Xunit;

namespace Tests.LegacyOther
{
    /// <summary>J59: a picture of a QR code decodes to its text on the panel's label.</summary>
    public class QRCodeTests
    {
        static Texture2D QrPicture(string text, int size)
        {
            var matrix = new ZXing.QrCode.QRCodeWriter().encode(text, ZXing.BarcodeFormat.QR_CODE, size, size);
            var tex = new Texture2D(size, size);
            var pixels = new Color32[size * size];
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                    pixels[(size - 1 - y) * size + x] = matrix[x, y] ? new Color32(0, 0, 0, 255) : new Color32(255, 255, 255, 255);
            tex.SetPixels32(pixels);
            tex.Apply();
            return tex;
        }

        static DecodeByStaticPic Panel(Texture2D picture)
        {
            var go = new GameObject("QRDecode");
            var panel = go.AddComponent<DecodeByStaticPic>();
            panel.targetTex = picture;
            panel.resultText = new GameObject("Result").AddComponent<UnityEngine.UI.Text>();
            return panel;
        }

        [Fact]
        public void AQrPictureDecodesToItsText()
        {
            EngineLoop.Reset();
            var panel = Panel(QrPicture("classcode:ABC123", 200));
            panel.Decode();
            Assert.Equal("classcode:ABC123", panel.resultText.text);
        }

        [Fact]
        public void APictureWithoutACodeDecodesToNothing()
        {
            EngineLoop.Reset();
            var blank = new Texture2D(64, 64);
            var pixels = new Color32[64 * 64];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = new Color32(255, 255, 255, 255);
            blank.SetPixels32(pixels);
            var panel = Panel(blank);
            panel.Decode();
            Assert.Equal("", panel.resultText.text);
        }
    }
}

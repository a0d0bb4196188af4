// Stand-in for QRCodeDecodeController (QR Code/Barcode Scanner asset): the webcam scanner; no camera here, so a scan never finishes; a still picture is decoded for real with ZXing.Net (the library the asset is built on).
using UnityEngine;

public class QRCodeDecodeController : MonoBehaviour
{
    public delegate void QRScanFinished(string str);

    public event QRScanFinished onQRScanFinished;

    public void StartWork() { }

    public void StopWork() { }

    /// <summary>The text of the QR code in the picture, or empty when none is found.</summary>
    public static string DecodeByStaticPic(Texture2D tex)
    {
        if (tex == null || tex.width <= 0 || tex.height <= 0) return string.Empty;
        var pixels = tex.GetPixels32();
        var rgb = new byte[tex.width * tex.height * 3];
        for (int y = 0; y < tex.height; y++)
            for (int x = 0; x < tex.width; x++)
            {
                // Unity keeps rows bottom-up; the decoder reads them top-down.
                var c = pixels[y * tex.width + x];
                int i = ((tex.height - 1 - y) * tex.width + x) * 3;
                rgb[i] = c.r; rgb[i + 1] = c.g; rgb[i + 2] = c.b;
            }
        var reader = new ZXing.BarcodeReaderGeneric { AutoRotate = true, Options = { TryHarder = true, PossibleFormats = new[] { ZXing.BarcodeFormat.QR_CODE } } };
        var result = reader.Decode(new ZXing.RGBLuminanceSource(rgb, tex.width, tex.height, ZXing.RGBLuminanceSource.BitmapFormat.RGB24));
        return result != null ? result.Text : string.Empty;
    }
}

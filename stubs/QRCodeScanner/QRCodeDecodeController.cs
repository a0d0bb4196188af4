// Stand-in for QRCodeDecodeController (QR Code/Barcode Scanner asset): the webcam scanner. The camera is the picture the Player
// points it at (WebCamTexture.NextPicture); while working, once its device camera has started and gives frames, the scanner reads
// it and, when ZXing.Net (the library the asset is built on) finds a QR code in it, ends the scan with its text. A still picture
// is decoded the same way.
using UnityEngine;

public class QRCodeDecodeController : MonoBehaviour
{
    public delegate void QRScanFinished(string str);

    public event QRScanFinished onQRScanFinished;

    public DeviceCameraController e_DeviceController;

    bool m_Stopped;

    public void StartWork() { m_Stopped = false; }

    public void StopWork() { m_Stopped = true; }

    void Update()
    {
        if (m_Stopped || !e_DeviceController.cameraTexture.didUpdateThisFrame) return;
        var picture = WebCamTexture.TakePicture();
        if (picture == null) return;
        var text = DecodeByStaticPic(picture);
        if (!string.IsNullOrEmpty(text)) onQRScanFinished?.Invoke(text);
    }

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

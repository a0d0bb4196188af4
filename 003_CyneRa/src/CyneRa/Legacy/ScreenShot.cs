using UnityEngine;
using System.IO;

namespace CyneRa.Legacy
{
    /// <summary>
    /// Captures numbered PNG frames into folder while isVideoCapture is set; frame numbers restart
    /// at zero each run, so earlier files get overwritten.
    /// </summary>
    public class ScreenShot : MonoBehaviour
    {
        public static ScreenShot Instance;

        public static string folder = "Assets\\ScreenshotFolder";
        public int frameRate = 25; //set the framerate in the inspector
        private int frames;

        public bool isVideoCapture;

        void Awake()
        {
            Instance = this;
        }

        void Start()
        {
            // A fixed capture rate makes game time advance 1/25 s per frame regardless of real
            // speed, so captured frames play back smoothly at that rate.
            Time.captureFramerate = frameRate; //set the app to run at a fixed frame

            //Create the folder if not present
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);
        }

        public void CaptureScreen()
        {
            if (isVideoCapture)
                ScreenCapture.CaptureScreenshot(string.Format("{0}/img-{1:D04}.png", folder, frames++));
        }
    }
}

// Stand-in for UnityEngine.WebCamTexture (Unity engine): this machine's camera is the picture file the Player's "file" line
// points it at (NextPicture, stand-in only); with none there is no camera device, and the name is the one Unity gives then.
using System.IO;

namespace UnityEngine
{
    public class WebCamTexture : Texture
    {
        /// <summary>Stand-in only: the picture file the camera sees next; the first scan that reads it takes it.</summary>
        public static string NextPicture { get; set; } = "";

        public WebCamTexture() { deviceName = string.IsNullOrEmpty(NextPicture) ? "no camera available." : "Player camera"; }
        public WebCamTexture(string deviceName) { this.deviceName = deviceName; }

        public string deviceName { get; set; }
        public bool isPlaying { get; private set; }
        /// <summary>A started camera's frames come from the frame after its start on.</summary>
        public bool didUpdateThisFrame => isPlaying && Time.frameCount > m_StartFrame;
        int m_StartFrame;
        public static WebCamDevice[] devices => new WebCamDevice[0];
        public void Play() { isPlaying = true; m_StartFrame = Time.frameCount; }
        public void Stop() { isPlaying = false; }
        public void Pause() { }

        /// <summary>Stand-in only: the picture the camera sees, read once (null when it sees none or cannot read it).</summary>
        public static Texture2D TakePicture()
        {
            var path = NextPicture;
            NextPicture = "";
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return null;
            var picture = new Texture2D(2, 2);
            return picture.LoadImage(File.ReadAllBytes(path)) ? picture : null;
        }
    }
}

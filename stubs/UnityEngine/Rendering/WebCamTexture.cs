// Stand-in for UnityEngine.WebCamTexture (Unity engine): this machine has no camera device, so the name is the one Unity gives when none is available.
namespace UnityEngine
{
    public class WebCamTexture : Texture
    {
        public WebCamTexture() { deviceName = "no camera available."; }
        public WebCamTexture(string deviceName) { this.deviceName = deviceName; }

        public string deviceName { get; set; }
        public bool isPlaying { get; private set; }
        public static WebCamDevice[] devices => new WebCamDevice[0];
        public void Play() { }
        public void Stop() { }
        public void Pause() { }
    }
}

// Stand-in for UnityEngine.ScreenCapture (Unity engine): nothing is rendered here, so no screenshot file is written.
namespace UnityEngine
{
    public static class ScreenCapture
    {
        public static void CaptureScreenshot(string filename) { }
        public static void CaptureScreenshot(string filename, int superSize) { }
    }
}

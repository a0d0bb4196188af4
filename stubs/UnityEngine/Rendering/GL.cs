// Stand-in for UnityEngine.GL (Unity engine): immediate-mode drawing calls are inert.
namespace UnityEngine
{
    public static class GL
    {
        /// <summary>
        /// The active render texture's pixels are left unchanged here, whereas Unity clears the
        /// current render target.
        /// </summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth) { }
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadOrtho() { }
        public static void LoadProjectionMatrix(Matrix4x4 mat) { }
        public static void LoadPixelMatrix(float left, float right, float bottom, float top) { }
        public static bool sRGBWrite { get; set; }
    }
}

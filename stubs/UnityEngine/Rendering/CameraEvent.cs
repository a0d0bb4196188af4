// Stand-in for UnityEngine.Rendering.CameraEvent (Unity engine).
namespace UnityEngine.Rendering
{
    /// <summary>
    /// Unity declares more camera events than these.
    /// </summary>
    public enum CameraEvent
    {
        BeforeDepthTexture = 0,
        AfterDepthTexture = 1,
        BeforeForwardOpaque = 4,
        AfterForwardOpaque = 5,
        BeforeImageEffects = 18,
        AfterImageEffects = 19,
        AfterEverything = 20
    }
}

// Stand-in for UnityEngine.RenderTextureFormat (Unity engine).
namespace UnityEngine
{
    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        ARGBHalf = 2,
        Default = 7,
        R8 = 16
    }
}

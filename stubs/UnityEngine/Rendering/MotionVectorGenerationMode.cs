// Stand-in for UnityEngine.MotionVectorGenerationMode (Unity engine).
namespace UnityEngine
{
    public enum MotionVectorGenerationMode
    {
        Camera = 0,
        Object = 1,
        ForceNoMotion = 2
    }
}

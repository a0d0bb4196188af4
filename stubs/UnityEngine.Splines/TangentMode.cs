// Stand-in for UnityEngine.Splines.TangentMode (Unity Splines package).
namespace UnityEngine.Splines
{
    public enum TangentMode
    {
        AutoSmooth = 0,
        Linear = 1,
        Mirrored = 2,
        Continuous = 3,
        Broken = 4
    }
}

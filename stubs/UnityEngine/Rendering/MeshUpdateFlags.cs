// Stand-in for UnityEngine.Rendering.MeshUpdateFlags (Unity engine).
namespace UnityEngine.Rendering
{
    [System.Flags]
    public enum MeshUpdateFlags
    {
        Default = 0,
        DontValidateIndices = 1,
        DontResetBoneBounds = 2,
        DontNotifyMeshUsers = 4,
        DontRecalculateBounds = 8
    }
}

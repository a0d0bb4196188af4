// Stand-in for UnityEngine.CursorMode (Unity engine).
namespace UnityEngine
{
    public enum CursorMode { Auto = 0, ForceSoftware = 1 }
}

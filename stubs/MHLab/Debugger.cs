// Stand-in for the MHLab PATCH debugger (MHLab PATCH): writes the updater's log lines to the Unity log.
namespace MHLab.PATCH
{
    public static class Debugger
    {
        public static void Log(string message) { UnityEngine.Debug.Log("[PATCH] " + message); }
    }
}

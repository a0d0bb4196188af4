// Stand-in for UnityEngine.XR.ARFoundation.ARSessionState (AR Foundation): where the AR session stands.
namespace UnityEngine.XR.ARFoundation
{
    public enum ARSessionState { None = 0, Unsupported = 1, CheckingAvailability = 2, NeedsInstall = 3, Installing = 4, Ready = 5, SessionInitializing = 6, SessionTracking = 7 }
}

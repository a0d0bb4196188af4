// Stand-in for Cysharp.Threading.Tasks.PlayerLoopTiming (UniTask): the loop point a wait resumes at (all resume on Update here).
namespace Cysharp.Threading.Tasks
{
    public enum PlayerLoopTiming
    {
        Initialization = 0,
        EarlyUpdate = 2,
        FixedUpdate = 4,
        PreUpdate = 6,
        Update = 8,
        PreLateUpdate = 10,
        PostLateUpdate = 12
    }
}

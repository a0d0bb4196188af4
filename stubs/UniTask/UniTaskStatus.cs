// Stand-in for Cysharp.Threading.Tasks.UniTaskStatus (UniTask).
namespace Cysharp.Threading.Tasks
{
    public enum UniTaskStatus
    {
        Pending = 0,
        Succeeded = 1,
        Faulted = 2,
        Canceled = 3
    }
}

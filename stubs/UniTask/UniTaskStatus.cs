// Part of the stand-in for Cysharp UniTask (UniTask): the state of a task.
namespace Cysharp.Threading.Tasks
{
    public enum UniTaskStatus { Pending = 0, Succeeded = 1, Faulted = 2, Canceled = 3 }
}

// Stand-in for Cysharp.Threading.Tasks.UniTaskExtensions (UniTask): continuations and coroutine wrapping of UniTasks.
using System;
using System.Collections;

namespace Cysharp.Threading.Tasks
{
    public static class UniTaskExtensions
    {
        public static async UniTask ContinueWith(this UniTask task, Action continuationFunction)
        {
            await task;
            continuationFunction();
        }

        public static async UniTask ContinueWith(this UniTask task, Func<UniTask> continuationFunction)
        {
            await task;
            await continuationFunction();
        }

        public static async UniTask ContinueWith<T>(this UniTask<T> task, Action<T> continuationFunction)
        {
            continuationFunction(await task);
        }

        public static async UniTask ContinueWith<T>(this UniTask<T> task, Func<T, UniTask> continuationFunction)
        {
            await continuationFunction(await task);
        }

        /// <summary>A coroutine that runs until the task completes (an exception is rethrown to the coroutine runner).</summary>
        public static IEnumerator ToCoroutine(this UniTask task, Action<Exception> exceptionHandler = null)
        {
            while (task.Status == UniTaskStatus.Pending) yield return null;
            if (task.Status == UniTaskStatus.Succeeded) yield break;
            try { task.GetAwaiter().GetResult(); }
            catch (Exception e)
            {
                if (exceptionHandler == null) throw;
                exceptionHandler(e);
            }
        }
    }
}

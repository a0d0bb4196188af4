// Stand-in for Cysharp.Threading.Tasks.UniTaskCompletionSource<T> (UniTask): a UniTask<T> completed by hand.
using System;

namespace Cysharp.Threading.Tasks
{
    public class UniTaskCompletionSource<T>
    {
        readonly UniTaskPromise m_Promise = new UniTaskPromise();
        public UniTask<T> Task => new UniTask<T>(m_Promise);
        public bool TrySetResult(T result) => m_Promise.TrySetResult(result);
        public bool TrySetException(Exception exception) => m_Promise.TrySetException(exception);
        public bool TrySetCanceled() => m_Promise.TrySetCanceled();
    }
}

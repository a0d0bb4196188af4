// Stand-in for Cysharp.Threading.Tasks.UniTaskCompletionSource (UniTask): a UniTask completed by hand.
using System;

namespace Cysharp.Threading.Tasks
{
    public class UniTaskCompletionSource
    {
        readonly UniTaskPromise m_Promise = new UniTaskPromise();
        public UniTask Task => new UniTask(m_Promise);
        public bool TrySetResult() => m_Promise.TrySetResult(null);
        public bool TrySetException(Exception exception) => m_Promise.TrySetException(exception);
        public bool TrySetCanceled() => m_Promise.TrySetCanceled();
    }
}

// Stand-in for Cysharp UniTask's UniTaskCompletionSource<T> (UniTask): a task completed by hand.
using System;
using System.Threading;

namespace Cysharp.Threading.Tasks
{
    public class UniTaskCompletionSource<T>
    {
        readonly UniTaskPromise<T> promise = new UniTaskPromise<T>();

        public UniTask<T> Task { get { return new UniTask<T>(promise); } }

        public bool TrySetResult(T result) { return promise.TrySetResult(result); }
        public bool TrySetException(Exception exception) { return promise.TrySetException(exception); }
        public bool TrySetCanceled(CancellationToken cancellationToken = default(CancellationToken)) { return promise.TrySetCanceled(cancellationToken); }
    }
}

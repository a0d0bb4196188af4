// Part of the stand-in for Cysharp UniTask (UniTask): the completion source behind a pending UniTask; continuations run on the thread that completes it.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Cysharp.Threading.Tasks
{
    public sealed class UniTaskPromise<T>
    {
        readonly object gate = new object();
        /// <summary>
        /// A list, so any number of awaiters can wait at once; UniTask's pooled sources hold a
        /// single continuation and throw when a second is added.
        /// </summary>
        List<Action> continuations;
        UniTaskStatus status = UniTaskStatus.Pending;
        T result;
        ExceptionDispatchInfo error;
        bool observed;

        public UniTaskStatus Status { get { lock (gate) return status; } }

        public bool TrySetResult(T value) { return Complete(UniTaskStatus.Succeeded, value, null); }
        public bool TrySetException(Exception ex)
        {
            if (ex is OperationCanceledException) return Complete(UniTaskStatus.Canceled, default(T), ExceptionDispatchInfo.Capture(ex));
            return Complete(UniTaskStatus.Faulted, default(T), ExceptionDispatchInfo.Capture(ex));
        }
        public bool TrySetCanceled(CancellationToken token = default(CancellationToken))
        {
            return Complete(UniTaskStatus.Canceled, default(T), ExceptionDispatchInfo.Capture(new OperationCanceledException(token)));
        }

        bool Complete(UniTaskStatus s, T value, ExceptionDispatchInfo ex)
        {
            List<Action> run;
            lock (gate)
            {
                if (status != UniTaskStatus.Pending) return false;
                status = s; result = value; error = ex;
                run = continuations; continuations = null;
            }
            if (run != null) foreach (var c in run) c();
            return true;
        }

        public void OnCompleted(Action continuation)
        {
            lock (gate)
            {
                if (status == UniTaskStatus.Pending)
                {
                    (continuations ?? (continuations = new List<Action>())).Add(continuation);
                    return;
                }
            }
            continuation();
        }

        public T GetResult()
        {
            lock (gate)
            {
                observed = true;
                if (status == UniTaskStatus.Pending) throw new InvalidOperationException("UniTask is not completed yet.");
            }
            if (error != null) error.Throw();
            return result;
        }

        public Exception Exception { get { return error != null ? error.SourceException : null; } }
        public bool Observed { get { lock (gate) return observed; } }
    }
}

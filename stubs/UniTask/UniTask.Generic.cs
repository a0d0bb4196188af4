// Stand-in for Cysharp.Threading.Tasks.UniTask<T> (UniTask): an awaitable value completed on the engine's frames.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using Cysharp.Threading.Tasks.CompilerServices;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        internal readonly UniTaskPromise Promise;
        readonly T m_Result;

        public UniTask(T result) { Promise = null; m_Result = result; }
        public UniTask(UniTaskPromise promise) { Promise = promise; m_Result = default; }

        public Awaiter GetAwaiter() => new Awaiter(this);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly UniTask<T> m_Task;
            public Awaiter(UniTask<T> task) { m_Task = task; }
            public bool IsCompleted => m_Task.Promise == null || m_Task.Promise.IsCompleted;
            public T GetResult() => m_Task.Promise == null ? m_Task.m_Result : (T)m_Task.Promise.GetResult();
            public void OnCompleted(Action continuation) { if (m_Task.Promise == null) continuation(); else m_Task.Promise.OnCompleted(continuation); }
            public void UnsafeOnCompleted(Action continuation) { OnCompleted(continuation); }
        }

        public static implicit operator UniTask(UniTask<T> task) => new UniTask(task.Promise);

        public void Forget() { ((UniTask)this).Forget(); }

        public UniTask<T> AttachExternalCancellation(CancellationToken cancellationToken)
        {
            if (!cancellationToken.CanBeCanceled) return this;
            var p = new UniTaskPromise();
            var registration = cancellationToken.Register(() => p.TrySetCanceled());
            var awaiter = GetAwaiter();
            awaiter.OnCompleted(() =>
            {
                registration.Dispose();
                try { p.TrySetResult(awaiter.GetResult()); }
                catch (Exception e) { p.TrySetException(e); }
            });
            return new UniTask<T>(p);
        }
    }
}

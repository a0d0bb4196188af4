// Part of the stand-in for Cysharp UniTask (UniTask): await resumes on a thread-pool thread.
using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Cysharp.Threading.Tasks
{
    public readonly struct SwitchToThreadPoolAwaitable
    {
        public Awaiter GetAwaiter() { return new Awaiter(); }

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            public bool IsCompleted { get { return false; } }
            public void GetResult() { }
            public void OnCompleted(Action continuation) { ThreadPool.QueueUserWorkItem(_ => continuation()); }
            public void UnsafeOnCompleted(Action continuation) { ThreadPool.UnsafeQueueUserWorkItem(_ => continuation(), null); }
        }
    }
}

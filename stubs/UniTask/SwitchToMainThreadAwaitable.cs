// Part of the stand-in for Cysharp UniTask (UniTask): await resumes on the main thread (at once if already there).
using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Cysharp.Threading.Tasks
{
    public readonly struct SwitchToMainThreadAwaitable
    {
        readonly CancellationToken cancellationToken;
        public SwitchToMainThreadAwaitable(CancellationToken cancellationToken) { this.cancellationToken = cancellationToken; }
        public Awaiter GetAwaiter() { return new Awaiter(cancellationToken); }

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly CancellationToken cancellationToken;
            public Awaiter(CancellationToken cancellationToken) { this.cancellationToken = cancellationToken; }
            public bool IsCompleted { get { return PlayerLoopHelper.IsMainThread; } }
            public void GetResult() { cancellationToken.ThrowIfCancellationRequested(); }
            /// <summary>
            /// Always queued for the next update; UniTask instead queues it for the
            /// PlayerLoopTiming the awaitable was given.
            /// </summary>
            public void OnCompleted(Action continuation) { PlayerLoopHelper.AddContinuation(continuation); }
            public void UnsafeOnCompleted(Action continuation) { PlayerLoopHelper.AddContinuation(continuation); }
        }
    }
}

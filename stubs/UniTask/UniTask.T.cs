// Stand-in for Cysharp UniTask's UniTask<T> (UniTask): an awaitable result, ready at once or when its promise completes.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using Cysharp.Threading.Tasks.CompilerServices;

namespace Cysharp.Threading.Tasks
{
    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        internal readonly UniTaskPromise<T> source;
        readonly T result;

        public UniTask(T result) { this.result = result; source = null; }
        public UniTask(UniTaskPromise<T> source) { this.source = source; result = default(T); }

        public UniTaskStatus Status { get { return source == null ? UniTaskStatus.Succeeded : source.Status; } }

        public Awaiter GetAwaiter() { return new Awaiter(this); }

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly UniTask<T> task;
            public Awaiter(UniTask<T> task) { this.task = task; }
            public bool IsCompleted { get { return task.Status != UniTaskStatus.Pending; } }
            /// <summary>
            /// The promise keeps its result, so this task can be awaited or read again; the tasks
            /// of UniTask's async methods come from pooled sources that allow one await.
            /// </summary>
            public T GetResult() { return task.source == null ? task.result : task.source.GetResult(); }
            public void OnCompleted(Action continuation) { if (task.source == null) continuation(); else task.source.OnCompleted(continuation); }
            public void UnsafeOnCompleted(Action continuation) { OnCompleted(continuation); }
        }

        public static implicit operator UniTask(UniTask<T> task)
        {
            if (task.source == null) return UniTask.CompletedTask;
            var p = new UniTaskPromise<AsyncUnit>();
            var aw = task.GetAwaiter();
            aw.OnCompleted(() =>
            {
                try { aw.GetResult(); p.TrySetResult(AsyncUnit.Default); } catch (Exception e) { p.TrySetException(e); }
            });
            return new UniTask(p);
        }

        public UniTask<T> AttachExternalCancellation(CancellationToken cancellationToken)
        {
            if (!cancellationToken.CanBeCanceled) return this;
            var p = new UniTaskPromise<T>();
            var aw = GetAwaiter();
            var reg = cancellationToken.Register(() => p.TrySetCanceled(cancellationToken));
            aw.OnCompleted(() =>
            {
                reg.Dispose();
                try { p.TrySetResult(aw.GetResult()); } catch (Exception e) { p.TrySetException(e); }
            });
            return new UniTask<T>(p);
        }

        public void Forget()
        {
            var aw = GetAwaiter();
            aw.OnCompleted(() =>
            {
                try { aw.GetResult(); }
                catch (Exception e) { UniTaskScheduler.PublishUnobservedTaskException(e); }
            });
        }

        public System.Threading.Tasks.Task<T> AsTask()
        {
            var tcs = new System.Threading.Tasks.TaskCompletionSource<T>();
            var aw = GetAwaiter();
            aw.OnCompleted(() =>
            {
                try { tcs.TrySetResult(aw.GetResult()); }
                catch (OperationCanceledException) { tcs.TrySetCanceled(); }
                catch (Exception e) { tcs.TrySetException(e); }
            });
            return tcs.Task;
        }
    }
}

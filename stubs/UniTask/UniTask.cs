// Stand-in for Cysharp.Threading.Tasks.UniTask (UniTask): an awaitable whose waits complete on the engine's frames and time; "thread pool" work runs on the engine's frame too.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using Cysharp.Threading.Tasks.CompilerServices;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        internal readonly UniTaskPromise Promise;

        public UniTask(UniTaskPromise promise) { Promise = promise; }

        public static UniTask CompletedTask => default;

        public UniTaskStatus Status => Promise == null || (Promise.IsCompleted && !Promise.IsFaulted) ? UniTaskStatus.Succeeded
            : !Promise.IsCompleted ? UniTaskStatus.Pending : Promise.IsCanceled ? UniTaskStatus.Canceled : UniTaskStatus.Faulted;

        public Awaiter GetAwaiter() => new Awaiter(Promise);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly UniTaskPromise m_Promise;
            public Awaiter(UniTaskPromise promise) { m_Promise = promise; }
            public bool IsCompleted => m_Promise == null || m_Promise.IsCompleted;
            public void GetResult() { m_Promise?.GetResult(); }
            public void OnCompleted(Action continuation) { if (m_Promise == null) continuation(); else m_Promise.OnCompleted(continuation); }
            public void UnsafeOnCompleted(Action continuation) { OnCompleted(continuation); }
        }

        public static UniTask FromException(Exception exception)
        {
            var p = new UniTaskPromise();
            p.Observed = true;
            p.TrySetException(exception);
            return new UniTask(p);
        }

        public static UniTask<T> FromResult<T>(T value) => new UniTask<T>(value);

        public static UniTask FromCanceled(CancellationToken cancellationToken = default) => FromException(new OperationCanceledException(cancellationToken));

        static UniTask WaitWhile(Func<bool> keepWaiting, CancellationToken cancellationToken)
        {
            var p = new UniTaskPromise();
            UniTaskScheduler.AddWait(() =>
            {
                if (cancellationToken.IsCancellationRequested) { p.TrySetCanceled(); return true; }
                if (keepWaiting()) return false;
                p.TrySetResult(null);
                return true;
            });
            return new UniTask(p);
        }

        public static UniTask Yield(PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default) => DelayFrame(1, timing, cancellationToken);

        public static UniTask NextFrame(PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default) => DelayFrame(1, timing, cancellationToken);

        public static UniTask NextFrame(CancellationToken cancellationToken) => DelayFrame(1, PlayerLoopTiming.Update, cancellationToken);

        public static UniTask DelayFrame(int delayFrameCount, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            int target = Time.frameCount + Math.Max(1, delayFrameCount);
            return WaitWhile(() => Time.frameCount < target, cancellationToken);
        }

        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default, bool cancelImmediately = false)
        {
            return WaitForSeconds(millisecondsDelay / 1000f, ignoreTimeScale, delayTiming, cancellationToken, cancelImmediately);
        }

        public static UniTask Delay(TimeSpan delayTimeSpan, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default, bool cancelImmediately = false)
        {
            return WaitForSeconds((float)delayTimeSpan.TotalSeconds, ignoreTimeScale, delayTiming, cancellationToken, cancelImmediately);
        }

        public static UniTask WaitForSeconds(float duration, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default, bool cancelImmediately = false)
        {
            float end = (ignoreTimeScale ? Time.unscaledTime : Time.time) + duration;
            return WaitWhile(() => (ignoreTimeScale ? Time.unscaledTime : Time.time) < end - 1e-6f, cancellationToken);
        }

        public static UniTask WaitUntil(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default, bool cancelImmediately = false)
        {
            if (predicate()) return CompletedTask;
            return WaitWhile(() => !predicate(), cancellationToken);
        }

        public static UniTask WaitWhile(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default, bool cancelImmediately = false)
        {
            if (!predicate()) return CompletedTask;
            return WaitWhile(predicate, cancellationToken);
        }

        /// <summary>Already on the engine's (only) thread: completes at once.</summary>
        public static UniTask SwitchToMainThread(CancellationToken cancellationToken = default)
        {
            return cancellationToken.IsCancellationRequested ? FromCanceled(cancellationToken) : CompletedTask;
        }

        public static UniTask SwitchToThreadPool() => CompletedTask;

        /// <summary>Runs the work on the next engine frame (the engine has one thread).</summary>
        public static UniTask RunOnThreadPool(Func<UniTask> action, bool configureAwait = true, CancellationToken cancellationToken = default)
        {
            var p = new UniTaskPromise();
            bool started = false;
            UniTaskScheduler.AddWait(() =>
            {
                if (started) return true;
                started = true;
                if (cancellationToken.IsCancellationRequested) { p.TrySetCanceled(); return true; }
                UniTask inner;
                try { inner = action(); }
                catch (Exception e) { p.TrySetException(e); return true; }
                var awaiter = inner.GetAwaiter();
                awaiter.OnCompleted(() =>
                {
                    try { awaiter.GetResult(); p.TrySetResult(null); }
                    catch (Exception e) { p.TrySetException(e); }
                });
                return true;
            });
            return new UniTask(p);
        }

        public static UniTask RunOnThreadPool(Action action, bool configureAwait = true, CancellationToken cancellationToken = default)
        {
            return RunOnThreadPool(() => { action(); return CompletedTask; }, configureAwait, cancellationToken);
        }

        public static UniTask<T> RunOnThreadPool<T>(Func<T> func, bool configureAwait = true, CancellationToken cancellationToken = default)
        {
            var p = new UniTaskPromise();
            T value = default;
            var run = RunOnThreadPool(() => { value = func(); return CompletedTask; }, configureAwait, cancellationToken);
            run.GetAwaiter().OnCompleted(() =>
            {
                try { run.GetAwaiter().GetResult(); p.TrySetResult(value); }
                catch (Exception e) { p.TrySetException(e); }
            });
            return new UniTask<T>(p);
        }

        public static UniTask WhenAll(params UniTask[] tasks) => WhenAll((IEnumerable<UniTask>)tasks);

        public static UniTask WhenAll(IEnumerable<UniTask> tasks)
        {
            var list = new List<UniTask>(tasks);
            var p = new UniTaskPromise();
            int remaining = list.Count;
            if (remaining == 0) return CompletedTask;
            foreach (var task in list)
            {
                var awaiter = task.GetAwaiter();
                awaiter.OnCompleted(() =>
                {
                    try { awaiter.GetResult(); }
                    catch (Exception e) { p.TrySetException(e); return; }
                    if (--remaining == 0) p.TrySetResult(null);
                });
            }
            return new UniTask(p);
        }

        public static UniTask Never(CancellationToken cancellationToken) => WaitWhile(() => true, cancellationToken);

        public void Forget()
        {
            if (Promise == null) return;
            var promise = Promise;
            promise.OnCompleted(() =>
            {
                try { promise.GetResult(); }
                catch (OperationCanceledException) { }
                catch (Exception e) { Debug.LogException(e); }
            });
        }

        public UniTask AttachExternalCancellation(CancellationToken cancellationToken)
        {
            if (!cancellationToken.CanBeCanceled) return this;
            if (cancellationToken.IsCancellationRequested) return FromCanceled(cancellationToken);
            var p = new UniTaskPromise();
            var source = this;
            var registration = cancellationToken.Register(() => p.TrySetCanceled());
            var awaiter = source.GetAwaiter();
            awaiter.OnCompleted(() =>
            {
                registration.Dispose();
                try { awaiter.GetResult(); p.TrySetResult(null); }
                catch (Exception e) { p.TrySetException(e); }
            });
            return new UniTask(p);
        }
    }
}

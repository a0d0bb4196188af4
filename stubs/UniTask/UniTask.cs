// Stand-in for Cysharp UniTask's UniTask (UniTask): an awaitable that completes at once or when its promise completes; waits run on the engine's frames.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using Cysharp.Threading.Tasks.CompilerServices;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly partial struct UniTask
    {
        internal readonly UniTaskPromise<AsyncUnit> source;

        public UniTask(UniTaskPromise<AsyncUnit> source) { this.source = source; }

        public UniTaskStatus Status { get { return source == null ? UniTaskStatus.Succeeded : source.Status; } }

        /// <summary>
        /// The promise keeps its outcome, so one task can be awaited any number of times here,
        /// while UniTask forbids awaiting the same UniTask twice.
        /// </summary>
        public Awaiter GetAwaiter() { return new Awaiter(this); }

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly UniTask task;
            public Awaiter(UniTask task) { this.task = task; }
            public bool IsCompleted { get { return task.Status != UniTaskStatus.Pending; } }
            public void GetResult() { if (task.source != null) task.source.GetResult(); }
            public void OnCompleted(Action continuation) { if (task.source == null) continuation(); else task.source.OnCompleted(continuation); }
            public void UnsafeOnCompleted(Action continuation) { OnCompleted(continuation); }
        }

        public static readonly UniTask CompletedTask = new UniTask();

        public static UniTask FromException(Exception ex)
        {
            var p = new UniTaskPromise<AsyncUnit>();
            p.TrySetException(ex);
            return new UniTask(p);
        }

        public static UniTask<T> FromException<T>(Exception ex)
        {
            var p = new UniTaskPromise<T>();
            p.TrySetException(ex);
            return new UniTask<T>(p);
        }

        public static UniTask<T> FromResult<T>(T value) { return new UniTask<T>(value); }

        public static UniTask FromCanceled(CancellationToken token = default(CancellationToken))
        {
            var p = new UniTaskPromise<AsyncUnit>();
            p.TrySetCanceled(token);
            return new UniTask(p);
        }

        /// <summary>A promise completed by a per-frame step: step returns true when done.</summary>
        static UniTask FrameWait(PlayerLoopTiming timing, CancellationToken token, Func<bool> done)
        {
            var p = new UniTaskPromise<AsyncUnit>();
            PlayerLoopHelper.AddAction(timing, () =>
            {
                if (token.IsCancellationRequested) { p.TrySetCanceled(token); return false; }
                bool finished;
                try { finished = done(); }
                catch (Exception e) { p.TrySetException(e); return false; }
                if (finished) { p.TrySetResult(AsyncUnit.Default); return false; }
                return true;
            });
            return new UniTask(p);
        }

        /// <summary>
        /// Yield is NextFrame here, so it always waits for a new frame count, while UniTask's Yield
        /// can resume later in the same frame if the timing's phase has not run yet.
        /// </summary>
        public static UniTask Yield() { return NextFrame(); }
        public static UniTask Yield(PlayerLoopTiming timing, CancellationToken cancellationToken = default(CancellationToken)) { return NextFrame(timing, cancellationToken); }

        public static UniTask NextFrame(CancellationToken cancellationToken = default(CancellationToken)) { return NextFrame(PlayerLoopTiming.Update, cancellationToken); }

        /// <summary>
        /// cancelImmediately is ignored here, as in Delay, WaitUntil and WaitWhile: a signalled
        /// token is only seen at the next step of the phase, while UniTask with cancelImmediately
        /// set cancels as soon as the token is signalled.
        /// </summary>
        public static UniTask NextFrame(PlayerLoopTiming timing, CancellationToken cancellationToken = default(CancellationToken), bool cancelImmediately = false)
        {
            int frame = Time.frameCount;
            return FrameWait(timing, cancellationToken, () => Time.frameCount != frame);
        }

        public static UniTask DelayFrame(int delayFrameCount, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default(CancellationToken))
        {
            int target = Time.frameCount + delayFrameCount;
            return FrameWait(delayTiming, cancellationToken, () => Time.frameCount >= target);
        }

        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default(CancellationToken), bool cancelImmediately = false)
        {
            return Delay(TimeSpan.FromMilliseconds(millisecondsDelay), ignoreTimeScale, delayTiming, cancellationToken, cancelImmediately);
        }

        public static UniTask Delay(TimeSpan delayTimeSpan, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default(CancellationToken), bool cancelImmediately = false)
        {
            if (cancellationToken.IsCancellationRequested) return FromCanceled(cancellationToken);
            float seconds = (float)delayTimeSpan.TotalSeconds;
            float elapsed = 0f;
            int startFrame = Time.frameCount;
            return FrameWait(delayTiming, cancellationToken, () =>
            {
                if (Time.frameCount == startFrame) return seconds <= 0f;
                elapsed += ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
                return elapsed >= seconds;
            });
        }

        public static UniTask WaitForSeconds(float duration, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default(CancellationToken), bool cancelImmediately = false)
        {
            return Delay(TimeSpan.FromSeconds(duration), ignoreTimeScale, delayTiming, cancellationToken, cancelImmediately);
        }

        public static UniTask WaitForEndOfFrame(CancellationToken cancellationToken = default(CancellationToken)) { return NextFrame(PlayerLoopTiming.LastPostLateUpdate, cancellationToken); }

        public static UniTask WaitUntil(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default(CancellationToken), bool cancelImmediately = false)
        {
            if (predicate()) return CompletedTask;
            return FrameWait(timing, cancellationToken, predicate);
        }

        public static UniTask WaitWhile(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default(CancellationToken), bool cancelImmediately = false)
        {
            if (!predicate()) return CompletedTask;
            return FrameWait(timing, cancellationToken, () => !predicate());
        }

        /// <summary>Resumes on the main thread: at once when already there, else at the next frame's update.</summary>
        public static SwitchToMainThreadAwaitable SwitchToMainThread(CancellationToken cancellationToken = default(CancellationToken))
        {
            return new SwitchToMainThreadAwaitable(cancellationToken);
        }

        public static SwitchToThreadPoolAwaitable SwitchToThreadPool() { return new SwitchToThreadPoolAwaitable(); }

        static void ReturnToMain(bool configureAwait, Action complete)
        {
            if (configureAwait && !PlayerLoopHelper.IsMainThread) PlayerLoopHelper.AddContinuation(complete);
            else complete();
        }

        public static UniTask RunOnThreadPool(Action action, bool configureAwait = true, CancellationToken cancellationToken = default(CancellationToken))
        {
            var p = new UniTaskPromise<AsyncUnit>();
            System.Threading.Tasks.Task.Run(() =>
            {
                Exception error = null;
                try { cancellationToken.ThrowIfCancellationRequested(); action(); } catch (Exception e) { error = e; }
                ReturnToMain(configureAwait, () => { if (error != null) p.TrySetException(error); else p.TrySetResult(AsyncUnit.Default); });
            });
            return new UniTask(p);
        }

        public static UniTask<T> RunOnThreadPool<T>(Func<T> func, bool configureAwait = true, CancellationToken cancellationToken = default(CancellationToken))
        {
            var p = new UniTaskPromise<T>();
            System.Threading.Tasks.Task.Run(() =>
            {
                Exception error = null; T value = default(T);
                try { cancellationToken.ThrowIfCancellationRequested(); value = func(); } catch (Exception e) { error = e; }
                ReturnToMain(configureAwait, () => { if (error != null) p.TrySetException(error); else p.TrySetResult(value); });
            });
            return new UniTask<T>(p);
        }

        public static UniTask RunOnThreadPool(Func<UniTask> func, bool configureAwait = true, CancellationToken cancellationToken = default(CancellationToken))
        {
            var p = new UniTaskPromise<AsyncUnit>();
            System.Threading.Tasks.Task.Run(() =>
            {
                UniTask inner;
                try { cancellationToken.ThrowIfCancellationRequested(); inner = func(); }
                catch (Exception e) { ReturnToMain(configureAwait, () => p.TrySetException(e)); return; }
                var aw = inner.GetAwaiter();
                aw.OnCompleted(() =>
                {
                    Exception error = null;
                    try { aw.GetResult(); } catch (Exception e) { error = e; }
                    ReturnToMain(configureAwait, () => { if (error != null) p.TrySetException(error); else p.TrySetResult(AsyncUnit.Default); });
                });
            });
            return new UniTask(p);
        }

        public static UniTask<T> RunOnThreadPool<T>(Func<UniTask<T>> func, bool configureAwait = true, CancellationToken cancellationToken = default(CancellationToken))
        {
            var p = new UniTaskPromise<T>();
            System.Threading.Tasks.Task.Run(() =>
            {
                UniTask<T> inner;
                try { cancellationToken.ThrowIfCancellationRequested(); inner = func(); }
                catch (Exception e) { ReturnToMain(configureAwait, () => p.TrySetException(e)); return; }
                var aw = inner.GetAwaiter();
                aw.OnCompleted(() =>
                {
                    Exception error = null; T value = default(T);
                    try { value = aw.GetResult(); } catch (Exception e) { error = e; }
                    ReturnToMain(configureAwait, () => { if (error != null) p.TrySetException(error); else p.TrySetResult(value); });
                });
            });
            return new UniTask<T>(p);
        }

        /// <summary>
        /// The tasks are awaited one after another in order, so an earlier task's fault is thrown
        /// first even if a later task faulted sooner, while UniTask's WhenAll watches all tasks at
        /// once and fails with the first fault to occur.
        /// </summary>
        public static async UniTask WhenAll(params UniTask[] tasks) { foreach (var t in tasks) await t; }
        public static async UniTask WhenAll(System.Collections.Generic.IEnumerable<UniTask> tasks) { foreach (var t in tasks) await t; }

        public static async UniTask<T[]> WhenAll<T>(params UniTask<T>[] tasks)
        {
            var r = new T[tasks.Length];
            for (int i = 0; i < tasks.Length; i++) r[i] = await tasks[i];
            return r;
        }

        public static async UniTask<T[]> WhenAll<T>(System.Collections.Generic.IEnumerable<UniTask<T>> tasks)
        {
            var list = new System.Collections.Generic.List<T>();
            foreach (var t in tasks) list.Add(await t);
            return list.ToArray();
        }

        public UniTask AttachExternalCancellation(CancellationToken cancellationToken)
        {
            if (!cancellationToken.CanBeCanceled) return this;
            var p = new UniTaskPromise<AsyncUnit>();
            var self = this;
            var reg = cancellationToken.Register(() => p.TrySetCanceled(cancellationToken));
            GetAwaiter().OnCompleted(() =>
            {
                reg.Dispose();
                try { self.GetAwaiter().GetResult(); p.TrySetResult(AsyncUnit.Default); } catch (Exception e) { p.TrySetException(e); }
            });
            return new UniTask(p);
        }

        /// <summary>Runs the task without awaiting it; a fault is reported to UniTaskScheduler.</summary>
        public void Forget()
        {
            var self = this;
            GetAwaiter().OnCompleted(() =>
            {
                try { self.GetAwaiter().GetResult(); }
                catch (Exception e) { UniTaskScheduler.PublishUnobservedTaskException(e); }
            });
        }

        public System.Threading.Tasks.Task AsTask()
        {
            var tcs = new System.Threading.Tasks.TaskCompletionSource<bool>();
            var self = this;
            GetAwaiter().OnCompleted(() =>
            {
                try { self.GetAwaiter().GetResult(); tcs.TrySetResult(true); }
                catch (OperationCanceledException) { tcs.TrySetCanceled(); }
                catch (Exception e) { tcs.TrySetException(e); }
            });
            return tcs.Task;
        }
    }
}

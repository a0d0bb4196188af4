// Part of the stand-in for Cysharp UniTask (UniTask): the builder behind `async UniTask` methods.
using System;
using System.Runtime.CompilerServices;

namespace Cysharp.Threading.Tasks.CompilerServices
{
    public struct AsyncUniTaskMethodBuilder
    {
        UniTaskPromise<AsyncUnit> promise;
        Exception error;
        bool done;

        public static AsyncUniTaskMethodBuilder Create() { return default(AsyncUniTaskMethodBuilder); }

        public UniTask Task
        {
            get
            {
                if (promise != null) return new UniTask(promise);
                if (error != null) return UniTask.FromException(error);
                if (done) return UniTask.CompletedTask;
                promise = new UniTaskPromise<AsyncUnit>();
                return new UniTask(promise);
            }
        }

        public void SetException(Exception exception)
        {
            if (promise == null) error = exception; else promise.TrySetException(exception);
        }

        public void SetResult()
        {
            if (promise == null) done = true; else promise.TrySetResult(AsyncUnit.Default);
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            if (promise == null) promise = new UniTaskPromise<AsyncUnit>();
            // Boxed anew at each await, after the promise is set so that the copy shares it;
            // UniTask instead keeps one pooled runner object per call.
            IAsyncStateMachine box = stateMachine;
            awaiter.OnCompleted(box.MoveNext);
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            if (promise == null) promise = new UniTaskPromise<AsyncUnit>();
            IAsyncStateMachine box = stateMachine;
            awaiter.UnsafeOnCompleted(box.MoveNext);
        }

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine { stateMachine.MoveNext(); }
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }
    }
}

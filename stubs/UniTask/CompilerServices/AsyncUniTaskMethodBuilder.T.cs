// Part of the stand-in for Cysharp UniTask (UniTask): the builder behind `async UniTask<T>` methods.
using System;
using System.Runtime.CompilerServices;

namespace Cysharp.Threading.Tasks.CompilerServices
{
    public struct AsyncUniTaskMethodBuilder<T>
    {
        UniTaskPromise<T> promise;
        Exception error;
        bool done;
        T result;

        public static AsyncUniTaskMethodBuilder<T> Create() { return default(AsyncUniTaskMethodBuilder<T>); }

        public UniTask<T> Task
        {
            get
            {
                if (promise != null) return new UniTask<T>(promise);
                if (error != null) return UniTask.FromException<T>(error);
                if (done) return new UniTask<T>(result);
                promise = new UniTaskPromise<T>();
                return new UniTask<T>(promise);
            }
        }

        public void SetException(Exception exception)
        {
            if (promise == null) error = exception; else promise.TrySetException(exception);
        }

        public void SetResult(T value)
        {
            if (promise == null) { done = true; result = value; } else promise.TrySetResult(value);
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            if (promise == null) promise = new UniTaskPromise<T>();
            // UniTask moves the state machine into one pooled runner at the first await and reuses
            // it; here each await boxes a fresh copy, whose builder carries the promise set just
            // above.
            IAsyncStateMachine box = stateMachine;
            awaiter.OnCompleted(box.MoveNext);
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            if (promise == null) promise = new UniTaskPromise<T>();
            IAsyncStateMachine box = stateMachine;
            awaiter.UnsafeOnCompleted(box.MoveNext);
        }

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine { stateMachine.MoveNext(); }
        public void SetStateMachine(IAsyncStateMachine stateMachine) { }
    }
}

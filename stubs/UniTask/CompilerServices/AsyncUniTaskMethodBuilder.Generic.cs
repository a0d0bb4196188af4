// Stand-in for Cysharp.Threading.Tasks.CompilerServices.AsyncUniTaskMethodBuilder<T> (UniTask): builds "async UniTask<T>" methods; continuations run inline.
using System;
using System.Runtime.CompilerServices;

namespace Cysharp.Threading.Tasks.CompilerServices
{
    public struct AsyncUniTaskMethodBuilder<T>
    {
        UniTaskPromise m_Promise;
        bool m_Done;
        T m_Result;
        Exception m_Error;

        public static AsyncUniTaskMethodBuilder<T> Create() => default;

        public UniTask<T> Task
        {
            get
            {
                if (m_Promise != null) return new UniTask<T>(m_Promise);
                if (m_Error != null)
                {
                    var failed = new UniTaskPromise();
                    failed.TrySetException(m_Error);
                    return new UniTask<T>(failed);
                }
                if (m_Done) return new UniTask<T>(m_Result);
                m_Promise = new UniTaskPromise();
                return new UniTask<T>(m_Promise);
            }
        }

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();

        public void SetStateMachine(IAsyncStateMachine stateMachine) { }

        public void SetResult(T result)
        {
            if (m_Promise != null) m_Promise.TrySetResult(result);
            else { m_Done = true; m_Result = result; }
        }

        public void SetException(Exception exception)
        {
            if (m_Promise != null) m_Promise.TrySetException(exception);
            else m_Error = exception;
        }

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            if (m_Promise == null) m_Promise = new UniTaskPromise();
            IAsyncStateMachine boxed = stateMachine;
            awaiter.OnCompleted(boxed.MoveNext);
        }

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            if (m_Promise == null) m_Promise = new UniTaskPromise();
            IAsyncStateMachine boxed = stateMachine;
            awaiter.UnsafeOnCompleted(boxed.MoveNext);
        }
    }
}

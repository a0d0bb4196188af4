// Stand-in for Cysharp.Threading.Tasks.CompilerServices.AsyncUniTaskMethodBuilder (UniTask): builds "async UniTask" methods; continuations run inline.
using System;
using System.Runtime.CompilerServices;

namespace Cysharp.Threading.Tasks.CompilerServices
{
    public struct AsyncUniTaskMethodBuilder
    {
        UniTaskPromise m_Promise;
        bool m_Done;
        Exception m_Error;

        public static AsyncUniTaskMethodBuilder Create() => default;

        public UniTask Task
        {
            get
            {
                if (m_Promise != null) return new UniTask(m_Promise);
                if (m_Error != null) return UniTask.FromException(m_Error);
                if (m_Done) return UniTask.CompletedTask;
                m_Promise = new UniTaskPromise();
                return new UniTask(m_Promise);
            }
        }

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();

        public void SetStateMachine(IAsyncStateMachine stateMachine) { }

        public void SetResult()
        {
            if (m_Promise != null) m_Promise.TrySetResult(null);
            else m_Done = true;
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

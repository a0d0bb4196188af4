// Stand-in support for Cysharp.Threading.Tasks (UniTask): the completion state behind a pending UniTask; continuations run inline, on the engine's frame.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;

namespace Cysharp.Threading.Tasks
{
    public sealed class UniTaskPromise
    {
        List<Action> m_Continuations;
        ExceptionDispatchInfo m_Error;
        object m_Result;

        public bool IsCompleted { get; private set; }
        public bool IsFaulted => m_Error != null;
        public bool IsCanceled => m_Error != null && m_Error.SourceException is OperationCanceledException;
        internal bool Observed { get; set; }

        public bool TrySetResult(object result)
        {
            if (IsCompleted) return false;
            m_Result = result;
            Complete();
            return true;
        }

        public bool TrySetException(Exception exception)
        {
            if (IsCompleted) return false;
            m_Error = ExceptionDispatchInfo.Capture(exception);
            Complete();
            return true;
        }

        public bool TrySetCanceled()
        {
            return TrySetException(new OperationCanceledException());
        }

        void Complete()
        {
            IsCompleted = true;
            var continuations = m_Continuations;
            m_Continuations = null;
            if (continuations == null)
                return;
            foreach (var c in continuations) c();
        }

        public void OnCompleted(Action continuation)
        {
            Observed = true;
            if (IsCompleted) { continuation(); return; }
            (m_Continuations ??= new List<Action>()).Add(continuation);
        }

        public object GetResult()
        {
            Observed = true;
            if (!IsCompleted) throw new InvalidOperationException("UniTask is not completed yet.");
            m_Error?.Throw();
            return m_Result;
        }
    }
}

// Stand-in for UnityEngine.Awaitable (Unity engine): an await that completes on a later engine frame (WaitForSecondsAsync counts scaled frame time).
using System;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Awaitable
    {
        bool m_Completed;
        Action m_Continuation;

        public static Awaitable WaitForSecondsAsync(float seconds)
        {
            var awaitable = new Awaitable();
            float elapsed = 0f;
            int startFrame = Time.frameCount;
            Action tick = null;
            tick = () =>
            {
                if (Time.frameCount != startFrame) elapsed += Time.deltaTime;
                if (Time.frameCount == startFrame && seconds > 0f) return;
                if (elapsed < seconds) return;
                EngineLoop.OnUpdate -= tick;
                awaitable.Complete();
            };
            EngineLoop.OnUpdate += tick;
            return awaitable;
        }

        void Complete()
        {
            m_Completed = true;
            var c = m_Continuation;
            m_Continuation = null;
            c?.Invoke();
        }

        public Awaiter GetAwaiter() { return new Awaiter(this); }

        public readonly struct Awaiter : INotifyCompletion
        {
            readonly Awaitable m_Awaitable;
            public Awaiter(Awaitable awaitable) { m_Awaitable = awaitable; }
            public bool IsCompleted => m_Awaitable.m_Completed;
            /// <summary>
            /// GetResult does nothing in this stub, while Unity's rethrows what ended the awaited
            /// operation, such as the exception a cancelled Awaitable raises.
            /// </summary>
            public void GetResult() { }
            public void OnCompleted(Action continuation)
            {
                if (m_Awaitable.m_Completed) continuation();
                else m_Awaitable.m_Continuation += continuation;
            }
        }
    }
}

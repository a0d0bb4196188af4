// Stand-in for UnityEngine.AsyncOperation (Unity engine): progress of a scene load or unload, advanced by the engine's frames.
using System;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal Func<AsyncOperation, bool> m_Step;
        Action<AsyncOperation> m_Completed;

        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }

        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value(this); else m_Completed += value; }
            remove { m_Completed -= value; }
        }

        /// <summary>Runs one frame's work; returns true once done.</summary>
        internal bool Tick()
        {
            if (isDone) return true;
            if (!m_Step(this)) return false;
            progress = 1f;
            isDone = true;
            m_Completed?.Invoke(this);
            return true;
        }
    }
}

// Stand-in for Battlehub.RTCommon.RuntimeTools (Battlehub Runtime Editor): the current tool, with a change event.
using System;

namespace Battlehub.RTCommon
{
    public class RuntimeTools
    {
        RuntimeTool m_Current = RuntimeTool.Move;

        public event Action ToolChanged;

        public RuntimeTool Current
        {
            get => m_Current;
            set
            {
                if (m_Current == value) return;
                m_Current = value;
                ToolChanged?.Invoke();
            }
        }
    }
}

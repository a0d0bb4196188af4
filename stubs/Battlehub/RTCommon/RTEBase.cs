// Stand-in for Battlehub.RTCommon.RTEBase (Battlehub Runtime Editor): the runtime editor component; registers itself as IRTE while it lives.
using UnityEngine;

namespace Battlehub.RTCommon
{
    public class RTEBase : MonoBehaviour, IRTE
    {
        readonly RuntimeSelection m_Selection = new RuntimeSelection();
        readonly RuntimeUndo m_Undo = new RuntimeUndo();
        readonly RuntimeTools m_Tools = new RuntimeTools();
        readonly RuntimeObjects m_Objects = new RuntimeObjects();

        public IRuntimeSelection Selection => m_Selection;
        public IRuntimeUndo Undo => m_Undo;
        public RuntimeTools Tools => m_Tools;
        public IRuntimeObjects Object => m_Objects;

        protected virtual void Awake()
        {
            IOC.Register<IRTE>(this);
        }

        protected virtual void OnDestroy()
        {
            IOC.Unregister<IRTE>(this);
        }
    }
}

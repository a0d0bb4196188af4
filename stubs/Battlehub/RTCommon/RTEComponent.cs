// Stand-in for Battlehub.RTCommon.RTEComponent (Battlehub Runtime Editor): a component of an editor window.
using UnityEngine;

namespace Battlehub.RTCommon
{
    public class RTEComponent : MonoBehaviour
    {
        [SerializeField] RuntimeWindow m_window;

        public RuntimeWindow Window
        {
            get => m_window != null ? m_window : GetComponentInParent<RuntimeWindow>();
            set => m_window = value;
        }

        public IRTE Editor => IOC.Resolve<IRTE>();
    }
}

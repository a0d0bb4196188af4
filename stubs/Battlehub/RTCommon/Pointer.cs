// Stand-in for Battlehub.RTCommon.Pointer (Battlehub Runtime Editor): the pointer of an editor window: screen point and ray.
using UnityEngine;

namespace Battlehub.RTCommon
{
    public class Pointer : MonoBehaviour
    {
        [SerializeField] protected RuntimeWindow m_window;
        [SerializeField] protected bool m_clampToCameraPixelRect = true;

        public virtual Vector2 ScreenPoint => Input.mousePosition;

        public virtual Ray Ray => m_window.Camera.ScreenPointToRay(ScreenPoint);

        protected virtual void Awake()
        {
            if (m_window == null) m_window = GetComponentInParent<RuntimeWindow>();
        }
    }
}

// Stand-in for UnityEngine.UI.LayoutElement (Unity UI): keeps the layout sizes set (-1 means unset); there is no layout pass.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        [SerializeField] float m_PreferredHeight = -1f;

        public float preferredHeight { get => m_PreferredHeight; set => m_PreferredHeight = value; }
    }
}

// Stand-in for Battlehub.RTHandles.BaseHandle (Battlehub Runtime Handles): a transform handle on the selected targets; dragging
// needs the editor's pointer hit tests, which the stand-in doesn't make, so targets move only through their transforms.
using UnityEngine;

namespace Battlehub.RTHandles
{
    public class BaseHandle : MonoBehaviour
    {
        [SerializeField] BaseHandleModel m_model;

        public Transform[] Targets;

        public BaseHandleModel Model
        {
            get
            {
                if (m_model == null) m_model = GetComponentInChildren<BaseHandleModel>() ?? gameObject.AddComponent<BaseHandleModel>();
                return m_model;
            }
            set => m_model = value;
        }
    }
}

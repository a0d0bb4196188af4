// Stand-in for UnityEngine.EventSystems.BaseRaycaster (Unity UI): what EventSystem.RaycastAll asks for the objects under a pointer.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class BaseRaycaster : UIBehaviour
    {
        public virtual Camera eventCamera { get { return null; } }
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
    }
}

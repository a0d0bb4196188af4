// Stand-in for UnityEngine.EventSystems.EventSystem (Unity UI): the current selection, RaycastAll over the active raycasters, and the input module it runs each frame.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    // Unity runs the EventSystem script before the others (script execution order -1000), so pointer events come before the frame's Updates.
    [DefaultExecutionOrder(-1000)]
    public class EventSystem : UIBehaviour
    {
        static EventSystem s_Current;
        GameObject m_Selected;

        public static EventSystem current { get { return s_Current ? s_Current : FindObjectOfType<EventSystem>(); } set { s_Current = value; } }

        public GameObject currentSelectedGameObject { get { return m_Selected; } }

        BaseInputModule m_CurrentInputModule;

        /// <summary>The input module processing this frame: the first active one on this object, chosen in Update as Unity does.</summary>
        public BaseInputModule currentInputModule { get { return m_CurrentInputModule; } }

        protected virtual void Update()
        {
            if (current != this) return;
            var module = GetComponents<BaseInputModule>().FirstOrDefault(m => m.IsModuleSupported() && m.ShouldActivateModule());
            if (module != m_CurrentInputModule)
            {
                if (m_CurrentInputModule) m_CurrentInputModule.DeactivateModule();
                m_CurrentInputModule = module;
                if (module) module.ActivateModule();
                return;
            }
            if (m_CurrentInputModule) m_CurrentInputModule.Process();
        }
        public bool alreadySelecting { get; private set; }

        protected override void OnEnable() { if (!s_Current) s_Current = this; }
        protected override void OnDisable() { if (s_Current == this) s_Current = null; }

        public void SetSelectedGameObject(GameObject selected)
        {
            if (alreadySelecting || selected == m_Selected) return;
            alreadySelecting = true;
            var data = new BaseEventData(this);
            if (m_Selected) foreach (var h in m_Selected.GetComponents<IDeselectHandler>()) h.OnDeselect(data);
            m_Selected = selected;
            if (m_Selected) foreach (var h in m_Selected.GetComponents<ISelectHandler>()) h.OnSelect(data);
            alreadySelecting = false;
        }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (var raycaster in FindObjectsOfType<BaseRaycaster>().Where(r => r.isActiveAndEnabled))
                raycaster.Raycast(eventData, raycastResults);
            // As Unity's: between two cameras' raycasters, the results of the one drawn last (the higher depth) first; else the nearest
            // (an overlay canvas's graphics, at no distance, before the scene's colliders), then in the order the raycasters gave them.
            raycastResults.Sort((a, b) =>
            {
                Camera ca = a.module != null ? a.module.eventCamera : null, cb = b.module != null ? b.module.eventCamera : null;
                return ca != null && cb != null && ca.depth != cb.depth ? cb.depth.CompareTo(ca.depth) : a.distance != b.distance ? a.distance.CompareTo(b.distance) : a.index.CompareTo(b.index);
            });
        }

        public bool IsPointerOverGameObject() { return IsPointerOverGameObject(-1); }

        public bool IsPointerOverGameObject(int pointerId)
        {
            var results = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { pointerId = pointerId, position = Input.mousePosition }, results);
            return results.Count > 0;
        }
    }
}

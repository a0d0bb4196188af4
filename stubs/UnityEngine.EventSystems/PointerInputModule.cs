// Stand-in for UnityEngine.EventSystems.PointerInputModule (Unity UI): keeps the last pointer data of the mouse and of each finger.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class PointerInputModule : BaseInputModule
    {
        public const int kMouseLeftId = -1;
        public const int kMouseRightId = -2;
        public const int kMouseMiddleId = -3;

        protected Dictionary<int, PointerEventData> m_PointerData = new Dictionary<int, PointerEventData>();

        protected bool GetPointerData(int id, out PointerEventData data, bool create)
        {
            if (m_PointerData.TryGetValue(id, out data) || !create) return false;
            data = new PointerEventData(eventSystem) { pointerId = id };
            m_PointerData.Add(id, data);
            return true;
        }

        protected void RemovePointerData(PointerEventData data) { m_PointerData.Remove(data.pointerId); }

        protected PointerEventData GetLastPointerEventData(int id)
        {
            GetPointerData(id, out var data, false);
            return data;
        }

        /// <summary>Moves the pointer's data to a new position and raycasts there; the first result becomes the current raycast and the entered object.</summary>
        protected PointerEventData UpdatePointerData(int id, Vector2 position)
        {
            bool created = GetPointerData(id, out var data, true);
            data.delta = created ? Vector2.zero : position - data.position;
            data.position = position;
            var results = new List<RaycastResult>();
            eventSystem.RaycastAll(data, results);
            data.pointerCurrentRaycast = results.Count > 0 ? results[0] : default;
            data.pointerEnter = data.pointerCurrentRaycast.gameObject;
            return data;
        }

        public override bool IsPointerOverGameObject(int pointerId)
        {
            var data = GetLastPointerEventData(pointerId);
            return data != null && data.pointerEnter != null;
        }
    }
}

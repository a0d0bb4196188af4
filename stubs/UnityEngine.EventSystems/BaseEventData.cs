// Stand-in for UnityEngine.EventSystems.BaseEventData (Unity UI): the data of a UI event.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { this.eventSystem = eventSystem; }

        public EventSystem eventSystem { get; }
        public bool used { get; private set; }
        /// <summary>
        /// With a null event system this stub returns null and drops the set, where Unity's
        /// BaseEventData throws a NullReferenceException.
        /// </summary>
        public GameObject selectedObject { get { return eventSystem == null ? null : eventSystem.currentSelectedGameObject; } set { eventSystem?.SetSelectedGameObject(value); } }

        public void Use() { used = true; }
        public void Reset() { used = false; }
    }
}

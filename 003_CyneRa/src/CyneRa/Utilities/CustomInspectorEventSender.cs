/*
 * Lets an inspector-configured component fire an event through ME_EventService. The key, a payload
 * type and one value per type are set as serialized fields, and TriggerEvent sends the value that
 * matches the chosen type.
 */
using Custom.PriorityEventService;
using UnityEngine;

namespace CyneRa.Utilities
{
    public class CustomInspectorEventSender : MonoBehaviour
    {
        [Header("Event Settings")]
        public string eventKey;
        public CustomEventDataType eventType;

        [Header("Event Data")]
        [SerializeField] protected int _eventIntData;
        [SerializeField] protected bool _eventBoolData;
        [SerializeField] protected float _eventFloatData;
        [SerializeField] protected string _eventStringData;

        public void TriggerEvent()
        {
            // Only the field that matches eventType is sent, and the others are ignored. Any other
            // enum value falls to the default branch and fires the key with no payload.
            switch (eventType)
            {
                case CustomEventDataType.INT:
                    ME_EventService.TriggerEvent(eventKey, new CustomEventData(_eventIntData));
                    break;
                case CustomEventDataType.BOOL:
                    ME_EventService.TriggerEvent(eventKey, new CustomEventData(_eventBoolData));
                    break;
                case CustomEventDataType.FLOAT:
                    ME_EventService.TriggerEvent(eventKey, new CustomEventData(_eventFloatData));
                    break;
                case CustomEventDataType.STRING:
                    ME_EventService.TriggerEvent(eventKey, new CustomEventData(_eventStringData));
                    break;
                default:
                    ME_EventService.TriggerEvent(eventKey);
                    break;
            }
        }
    }
}

/*
 * A Soap event listener for dimension events. Each configured response links a
 * ScriptableEventDimension asset to a UnityEvent that receives the ScriptableObjectDimension
 * payload when the event is raised.
 */
using UnityEngine;
using UnityEngine.Events;
using Obvious.Soap;
using UnityEngine.Serialization;

namespace Sketch.UI
{
    [AddComponentMenu("Soap/EventListeners/EventListenerDimension")]

    public class EventListenerDimension : EventListenerGeneric<ScriptableObjectDimension>
    {
        protected override EventResponse<ScriptableObjectDimension>[] EventResponses => _eventResponses;

        /// <summary>
        /// FormerlySerializedAs keeps responses that were saved under the older field name.
        /// </summary>
        [FormerlySerializedAs("m_eventResponses")] [SerializeField]
        private EventResponse[] _eventResponses;

        [System.Serializable]
        public class EventResponse : EventResponse<ScriptableObjectDimension>
        {
            [SerializeField] [FormerlySerializedAs("mScriptableEvent")]
            private ScriptableEventDimension _scriptableEvent;

            [SerializeField] [FormerlySerializedAs("m_response")]
            private DimensionUnityEvent _response;

            public override ScriptableEvent<ScriptableObjectDimension> ScriptableEvent => _scriptableEvent;
            public override UnityEvent<ScriptableObjectDimension> Response => _response;
        }

        /// <summary>
        /// A concrete subclass so the generic UnityEvent can be serialized and edited in the
        /// inspector.
        /// </summary>
        [System.Serializable]
        public class DimensionUnityEvent : UnityEvent<ScriptableObjectDimension>
        {
        }
    }
}

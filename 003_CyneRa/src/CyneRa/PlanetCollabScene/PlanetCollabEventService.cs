/*
 * Static front for a priority event service keyed by event name, holding plain listeners and
 * listeners that take CustomEventData. Each method forwards to an internal call of the generic
 * base and, while _isDebugMode is set, logs the outcome with the current listener count.
 * Triggering a name fires both kinds of listener registered under it.
 */
using UnityEngine;
using UnityEngine.Events;
using Custom.PriorityEventService;

namespace CyneRa.PlanetCollabScene
{
    /// <summary>
    /// The Obsolete attribute makes every use site give a compiler warning with this message, and
    /// the class still works.
    /// </summary>
    [System.Obsolete("Only used for cross scene event referencing, for planet scene event only, consdier use EventNotifer instead.")]
    public class PlanetCollabEventService : PriorityEventServiceGeneric<PlanetCollabEventService>
    {
        /// <summary>
        /// Static and set to true, and no member here changes it, so every add, successful removal
        /// and trigger is logged.
        /// </summary>
        private static bool _isDebugMode = true;

        /// <summary>
        /// priority goes to the base service, which defines how it orders listeners.
        /// </summary>
        public static void AddListener(string eventName, UnityAction listener, int priority = 0)
        {
            AddListener_Internal(eventName, listener, priority);

            if (_isDebugMode)
            {
                Debug.Log($"[<color=blue>PlanetCollabEventService</color>] <color=green>added listener {listener.Method.Name}, {_events.Count} in total in the queue.</color>");
            }
        }

        /// <summary>
        /// Logs only when the base reports a removal, so removing an unknown listener is silent.
        /// </summary>
        public static void RemoveListener(string eventName, UnityAction listener)
        {
            if (!RemoveListener_Internal(eventName, listener))
            {
                return;
            }

            if (_isDebugMode)
            {
                Debug.Log($"[<color=blue>PlanetCollabEventService</color>] <color=green>removed listener {listener.Method.Name}, {_events.Count} in total in the queue.</color>");
            }
        }

        /// <summary>
        /// Runs plain and typed listeners registered under eventName, and typed ones get null data.
        /// Each log line appears only when its internal call returns true.
        /// </summary>
        public static void TriggerEvent(string eventName)
        {
            if (TriggerEvent_Internal(eventName))
            {
                if (_isDebugMode)
                {
                    Debug.Log($"[<color=blue>PlanetCollabEventService</color>] <color=green>triggered event {eventName}</color>");
                }
            }

            if (TriggerTypedEvent_Internal(eventName, null))
            {
                if (_isDebugMode)
                {
                    Debug.Log($"[<color=blue>PlanetCollabEventService</color>] <color=green>triggered typed event {eventName}</color>");
                }
            }
        }

        /// <summary>
        /// Typed overload, picked by the compiler when the listener takes CustomEventData.
        /// </summary>
        public static void AddListener(string eventName, UnityAction<CustomEventData> listener, int priority = 0)
        {
            AddTypedListener_Internal(eventName, listener, priority);

            if (_isDebugMode)
            {
                Debug.Log($"[<color=blue>PlanetCollabEventService</color>] <color=green>added typed listener {listener.Method.Name}, {_typedEvents.Count} in total in the queue.</color>");
            }
        }

        public static void RemoveListener(string eventName, UnityAction<CustomEventData> listener)
        {
            if (!RemoveTypedListener_Internal(eventName, listener))
            {
                return;
            }

            if (_isDebugMode)
            {
                // This log reports the typed event count from _typedEvents.
                Debug.Log($"[<color=blue>PlanetCollabEventService</color>] <color=green>removed typed listener {listener.Method.Name}, {_typedEvents.Count} in total in the queue.</color>");
            }
        }

        /// <summary>
        /// Works like the parameterless trigger except that typed listeners receive data. Plain
        /// listeners still run without it.
        /// </summary>
        public static void TriggerEvent(string eventName, CustomEventData data)
        {
            if (TriggerEvent_Internal(eventName))
            {
                if (_isDebugMode)
                {
                    Debug.Log($"[<color=blue>PlanetCollabEventService</color>] <color=green>triggered event {eventName}</color>");
                }
            }

            if (TriggerTypedEvent_Internal(eventName, data))
            {
                if (_isDebugMode)
                {
                    Debug.Log($"[<color=blue>PlanetCollabEventService</color>] <color=green>triggered typed event {eventName} with data</color>");
                }
            }
        }
    }
}

using Custom.PriorityEventService;
using UnityEngine;
using UnityEngine.Events;

namespace CyneRa.MeshImportScene
{
    /// <summary>
    /// Static event hub for the mesh import scene, with optional debug logging around the shared
    /// priority event service.
    /// </summary>
    public class MeshImporterEventService : PriorityEventServiceGeneric<MeshImporterEventService>
    {
        
        /// <summary>
        /// Logging is on by default, so every add, remove and trigger writes to the console.
        /// </summary>
        private static bool _isDebugMode = true;
        
        /// <summary>
        /// A function used to add the event data handling method, which is called when event has not been triggered yet.
        /// </summary>
        /// <param name="eventName">The event unique name</param>
        /// <param name="listener">The event handle function without any arguments</param>
        public static void AddListener(string eventName, UnityAction listener, int priority = 0)
        {
            AddListener_Internal(eventName, listener, priority);
            // The total logged counts registered event names in the untyped table, not the
            // listeners for this one event.
            if (_isDebugMode)
            {
                Debug.Log($"[<color=blue>MeshImporterEventService</color>] <color=green>added listener {listener.Method.Name}, {_events.Count} in total in the queue.</color>");
            }
        }

        /// <summary>
        /// A function used to remove the event data handling method, which is called when event has not been triggered yet.
        /// </summary>
        public static void RemoveListener(string eventName, UnityAction listener)
        {
            // Nothing is logged when the listener was not registered, which keeps the
            // unconditional removals in the InitListeners methods quiet.
            if (!RemoveListener_Internal(eventName, listener))
            {
                return;
            }
            if (_isDebugMode)
            {
                Debug.Log($"[<color=blue>MeshImporterEventService</color>] <color=green>removed listener {listener.Method.Name}, {_events.Count} in total in the queue.</color>");
            }
        }

        /// <summary>
        /// A function used to trigger the mapped event handling method, which is called when needed, such as a network receiving event.
        /// </summary>
        public static void TriggerEvent(string eventName)
        {
            // Both the untyped and the typed listeners under the same name are fired; typed
            // listeners receive null data from this overload.
            if (TriggerEvent_Internal(eventName) && _isDebugMode)
            {
                Debug.Log($"[<color=blue>MeshImporterEventService</color>] <color=green>triggered event {eventName}</color>");
            }
            
            // A typed handler reached through this overload must cope with null data, as the
            // handlers in this scene check for it.
            if (TriggerTypedEvent_Internal(eventName, null))
            {
                if (_isDebugMode)
                {
                    Debug.Log($"[<color=blue>MeshImporterEventService</color>] <color=green>triggered typed event {eventName}</color>");
                }
            }
        }

        /// <summary>
        /// A function used to add the typed event data handling method, which is called when event has not been triggered yet.
        /// </summary>
        /// <param name="eventName">The event unique name</param>
        /// <param name="listener">The event handle function with the target typed argument to receive</param>
        public static void AddListener(string eventName, UnityAction<CustomEventData> listener, int priority = 0)
        {
            AddTypedListener_Internal(eventName, listener, priority);
            if (_isDebugMode)
            {
                Debug.Log($"[<color=blue>MeshImporterEventService</color>] <color=green>added typed listener {listener.Method.Name}, {_typedEvents.Count} in total in the queue.</color>");
            }
        }

        /// <summary>
        /// A function used to remove the typed event data handling method, which is called when event has not been triggered yet.
        /// </summary>
        public static void RemoveListener(string eventName, UnityAction<CustomEventData> listener)
        {
            if (!RemoveTypedListener_Internal(eventName, listener))
            {
                return;
            }
            if (_isDebugMode)
            {
                Debug.Log($"[<color=blue>MeshImporterEventService</color>] <color=green>removed typed listener {listener.Method.Name}, {_typedEvents.Count} in total in the queue.</color>");
            }
        }
        
        /// <summary>
        /// A function used to trigger the mapped typed event handling, which is called when need, such as a network receiving event.
        /// </summary>
        public static void TriggerEvent(string eventName, CustomEventData data)
        {
            // The untyped listeners under this name run as well, and they do not receive the data.
            if (TriggerEvent_Internal(eventName) && _isDebugMode)
            {
                Debug.Log($"[<color=blue>MeshImporterEventService</color>] <color=green>triggered event {eventName}</color>");
            }
            
            if (TriggerTypedEvent_Internal(eventName, data))
            {
                if (_isDebugMode)
                {
                    Debug.Log($"[<color=blue>MeshImporterEventService</color>] <color=green>triggered typed event {eventName} with data</color>");
                }
            }
        }
    }
}

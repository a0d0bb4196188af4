/*
 * Lets callers register, remove and fire listeners by event name over a priority-based event
 * service base class. There are two kinds of listener: plain ones, and typed ones that take a
 * CustomEventData. Each public method hands its work to the base class's internal method of the
 * same kind. When the shared static debug flag is set, it then logs a colored message naming the
 * listener method and the base's queue count. Both TriggerEvent overloads fire the plain listeners
 * and the typed listeners registered under the same name.
 */
using UnityEngine;
using UnityEngine.Events;
using Custom.PriorityEventService;

namespace CyneRa.Utilities 
{
    [AddComponentMenu("Makers Utility Services/Event Service")]
    public class ME_EventService : PriorityEventServiceGeneric<ME_EventService>
    {
        /// <summary>
        /// Static, so one flag gates the debug logging of every method in this class, for all
        /// callers.
        /// </summary>
        static bool _isDebugMode;

        public static void AddListener(string eventName, UnityAction listener, int priority = 0) 
        {
            // The priority is passed through unchanged, and 0 is the default when the caller gives
            // none.
            AddListener_Internal(eventName, listener, priority);

            if (_isDebugMode)
            {
                Debug.Log(string.Format("[<color=blue>ME_EventService</color>] <color=green>added listener {0}, {1} in total in the queue.</color>", listener.Method.Name, _events.Count));
            }
        }

        public static void RemoveListener(string eventName, UnityAction listener) 
        {
            // When internal removal reports false, the method returns before logging, so a
            // listener that was not removed leaves no log line.
            if (!RemoveListener_Internal(eventName, listener))
            {
                return;
            }

            if (_isDebugMode)
            {
                Debug.Log(string.Format("[<color=blue>ME_EventService</color>] <color=green>removed listener {0}, {1} in total in the queue.</color>", listener.Method.Name, _events.Count));
            }
        }

        public static void TriggerEvent(string eventName) 
        {
            // Plain listeners under this name are fired first, then typed ones. Each log line
            // appears only when its internal trigger returned true, so firing one name can log
            // zero, one or two lines.
            if (TriggerEvent_Internal(eventName))
            {
                if (_isDebugMode)
                {
                    Debug.Log("[<color=blue>ME_EventService</color>] <color=green>triggered event " + eventName + "</color>");
                }
            }

            // Typed listeners fired through this overload receive null as their CustomEventData
            // and must cope with it.
            if (TriggerTypedEvent_Internal(eventName, null))
            {
                if (_isDebugMode)
                {
                    Debug.Log("[<color=blue>ME_EventService</color>] <color=green>triggered typed event " + eventName + "</color>");
                }
            }
        }

        // ----- Typed Support
        public static void AddListener(string eventName, UnityAction<CustomEventData> listener, int priority = 0) 
        {
            AddTypedListener_Internal(eventName, listener, priority);

            if (_isDebugMode)
            {
                // The count logged here comes from _typedEvents, which is kept apart from the
                // plain _events count.
                Debug.Log(string.Format("[<color=blue>ME_EventService</color>] <color=green>added typed listener {0}, {1} in total in the queue.</color>", listener.Method.Name, _typedEvents.Count));
            }
        }

        public static void RemoveListener(string eventName, UnityAction<CustomEventData> listener) {
            if (!RemoveTypedListener_Internal(eventName, listener))
            {
                return;
            }

            if (_isDebugMode)
            {
                Debug.Log(string.Format("[<color=blue>ME_EventService</color>] <color=green>removed typed listener {0}, {1} in total in the queue.</color>", listener.Method.Name, _typedEvents.Count));
            }
        }

        public static void TriggerEvent(string eventName, CustomEventData data) 
        {
            // The order matches the parameterless overload: plain listeners under the name fire
            // first and never see the data.
            if (TriggerEvent_Internal(eventName))
            {
                if (_isDebugMode)
                {
                    Debug.Log("[<color=blue>ME_EventService</color>] <color=green>triggered event " + eventName + "</color>");
                }
            }

            if (TriggerTypedEvent_Internal(eventName, data))
            {
                if (_isDebugMode)
                {
                    Debug.Log("[<color=blue>ME_EventService</color>] <color=green>triggered typed event " + eventName + " with data</color>");
                }
            }
        }

    }
}

/*
 * Offers static helpers that register, remove and fire listeners under string event names, with
 * one set of calls for plain UnityAction listeners and one for listeners that take
 * CustomEventData. Each call hands off to the matching _Internal method of
 * PriorityEventServiceGeneric. While _isDebugMode is set, each call logs the result along with the
 * count of the base class's _events or _typedEvents collection. Both TriggerEvent overloads fire
 * the plain listeners first and the typed listeners second under the same name, so one trigger
 * reaches both kinds.
 */
using UnityEngine;
using Custom.PriorityEventService;
using UnityEngine.Events;

namespace Sketch.Core
{
    public class SketchEventService : PriorityEventServiceGeneric<SketchEventService>
    {
        /// <summary>
        /// Nothing shown here sets this to false, so every add, and every remove or trigger that
        /// the base confirms, writes a log line.
        /// </summary>
        private static bool _isDebugMode = true;
        public static void AddListener(string eventName, UnityAction listener, int priority = 0)
        {
            AddListener_Internal(eventName, listener, priority);
            if (_isDebugMode)
            {
                Debug.Log($"[<color=blue>SketchEventService</color>] <color=green>added listener {(listener.Method).Name}, {PriorityEventServiceGeneric<SketchEventService>._events.Count} in total in the queue.</color>");
            }
        }
        public static void RemoveListener(string eventName, UnityAction listener)
        {
            // The log line is written only when the base reports that it removed something;
            // removing a listener that was never added returns quietly.
            if (!RemoveListener_Internal(eventName, listener)) return;

            if (_isDebugMode)
            {
                Debug.Log($"[<color=blue>SketchEventService</color>] <color=green>removed listener {(listener.Method).Name}, {PriorityEventServiceGeneric<SketchEventService>._events.Count} in total in the queue.</color>");
            }
        }
        public static void TriggerEvent(string eventName)
        {
            var triggeredNonTyped = TriggerEvent_Internal(eventName);
            if (triggeredNonTyped)
            {
                if (_isDebugMode)
                {
                    Debug.Log($"[<color=blue>SketchEventService</color>] <color=green>triggered event {eventName}</color>");
                }
            }

            // The overload without data still fires the typed listeners for this name and passes
            // null as their CustomEventData, so typed listeners must cope with a null argument.
            var triggeredTyped = TriggerTypedEvent_Internal(eventName, null);
            if (triggeredTyped)
            {
                if (_isDebugMode)
                {
                    Debug.Log($"[<color=blue>SketchEventService</color>] <color=green>triggered typed event {eventName}</color>");
                }
            }
        }
        // Data version
        public static void AddListener(string eventName, UnityAction<CustomEventData> listener, int priority = 0)
        {
            AddTypedListener_Internal(eventName, listener, priority);
            if (_isDebugMode)
            {
                Debug.Log($"[<color=blue>SketchEventService</color>] <color=green>added typed listener {(listener.Method).Name}, {PriorityEventServiceGeneric<SketchEventService>._typedEvents.Count} in total in the queue.</color>");
            }
        }
        public static void RemoveListener(string eventName, UnityAction<CustomEventData> listener)
        {
            if (!RemoveTypedListener_Internal(eventName, listener)) return;

            if (_isDebugMode)
            {
                Debug.Log($"[<color=blue>SketchEventService</color>] <color=green>removed typed listener {(listener.Method).Name}, {PriorityEventServiceGeneric<SketchEventService>._typedEvents.Count} in total in the queue.</color>");
            }
        }
        public static void TriggerEvent(string eventName, CustomEventData data)
        {
            // Plain listeners registered under the same name also run here but get no data; only
            // typed listeners see the data argument.
            var triggeredNonTyped = TriggerEvent_Internal(eventName);
            if (triggeredNonTyped)
            {
                if (_isDebugMode)
                {
                    Debug.Log($"[<color=blue>SketchEventService</color>] <color=green>triggered event {eventName}</color>");
                }
            }

            var triggeredTyped = TriggerTypedEvent_Internal(eventName, data);
            if (triggeredTyped)
            {
                if (_isDebugMode)
                {
                    Debug.Log($"[<color=blue>SketchEventService</color>] <color=green>triggered typed event {eventName} with data</color>");
                }
            }
        }
    }
}

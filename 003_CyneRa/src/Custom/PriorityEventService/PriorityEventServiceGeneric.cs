/*
 * Keeps named events in two static tables of listener lists, one for plain callbacks and one for
 * callbacks that take a CustomEventData. Because the tables are static fields of a generic class,
 * each service type T gets its own pair of tables. Derived services reach them only through the
 * protected _Internal methods, and those all go through the shared Add, Remove and Listeners
 * helpers. Triggering works on a copy of the list, so a handler may add or remove listeners while
 * an event is being sent.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace Custom.PriorityEventService
{
    /// <summary>
    /// Named events with plain and typed listeners, one table of each per service type T.
    /// Listeners with a higher priority run first; equal priorities run in the order added.
    /// </summary>
    public class PriorityEventServiceGeneric<T> : MonoBehaviour where T : PriorityEventServiceGeneric<T>
    {
        protected class PriorityListener<TListener>
        {
            public TListener Listener;
            public int Priority;
        }

        /// <summary>
        /// Static fields belong to each closed type. Every instance of one T shares these tables,
        /// and services with a different T never see these events.
        /// </summary>
        protected static Dictionary<string, List<PriorityListener<UnityAction>>> _events = new Dictionary<string, List<PriorityListener<UnityAction>>>();
        protected static Dictionary<string, List<PriorityListener<UnityAction<CustomEventData>>>> _typedEvents = new Dictionary<string, List<PriorityListener<UnityAction<CustomEventData>>>>();

        static void Add<TListener>(Dictionary<string, List<PriorityListener<TListener>>> table, string eventName, TListener listener, int priority)
        {
            if (!table.TryGetValue(eventName, out var listeners))
            {
                listeners = new List<PriorityListener<TListener>>();
                table.Add(eventName, listeners);
            }
            // The new entry goes before the first entry with a lower priority, or at the end when
            // there is none. For example, adding priority 4 to [5,3,3] gives index 1 and
            // [5,4,3,3]. Adding 3 finds no lower priority and is appended after the existing 3s.
            int index = listeners.FindIndex(entry => entry.Priority < priority);
            listeners.Insert(index < 0 ? listeners.Count : index, new PriorityListener<TListener> { Listener = listener, Priority = priority });
        }

        static bool Remove<TListener>(Dictionary<string, List<PriorityListener<TListener>>> table, string eventName, TListener listener)
        {
            if (!table.TryGetValue(eventName, out var listeners)) return false;
            // Equals compares the delegates. Only the first match is removed, so a listener added
            // twice must be removed twice.
            int index = listeners.FindIndex(entry => Equals(entry.Listener, listener));
            if (index < 0) return false;
            listeners.RemoveAt(index);
            // An emptied list is dropped, so the table never keeps a key with no listeners.
            if (listeners.Count == 0) table.Remove(eventName);
            return true;
        }

        static List<TListener> Listeners<TListener>(Dictionary<string, List<PriorityListener<TListener>>> table, string eventName)
        {
            // Returns a new list. Handlers that add or remove listeners during a trigger change
            // the stored list, not the one being looped over.
            return table.TryGetValue(eventName, out var listeners) ? listeners.Select(entry => entry.Listener).ToList() : new List<TListener>();
        }

        protected static void AddListener_Internal(string eventName, UnityAction listener, int priority)
        {
            Add(_events, eventName, listener, priority);
        }

        protected static bool RemoveListener_Internal(string eventName, UnityAction listener)
        {
            return Remove(_events, eventName, listener);
        }

        protected static bool TriggerEvent_Internal(string eventName)
        {
            var listeners = Listeners(_events, eventName);
            foreach (var listener in listeners) listener.Invoke();
            // True only when at least one listener was registered at the moment the event was
            // triggered.
            return listeners.Count > 0;
        }

        protected static void AddTypedListener_Internal(string eventName, UnityAction<CustomEventData> listener, int priority)
        {
            Add(_typedEvents, eventName, listener, priority);
        }

        protected static bool RemoveTypedListener_Internal(string eventName, UnityAction<CustomEventData> listener)
        {
            return Remove(_typedEvents, eventName, listener);
        }

        protected static bool TriggerTypedEvent_Internal(string eventName, CustomEventData data)
        {
            var listeners = Listeners(_typedEvents, eventName);
            foreach (var listener in listeners) listener.Invoke(data);
            return listeners.Count > 0;
        }
    }
}

using System;
using UnityEngine;

namespace Custom.PriorityEventService
{
    /// <summary>
    /// A shared channel that state machines notify events on; runtime copies are made with Instantiate.
    /// </summary>
    [CreateAssetMenu(menuName = "Custom/Event Notifier")]
    public class EventNotifier : ScriptableObject
    {
        public event Action<string, object> OnEventNotified;

        public void NotifyEvent(string eventName, object eventData = null)
        {
            OnEventNotified?.Invoke(eventName, eventData);
        }

        public void CleanUpEvents()
        {
            OnEventNotified = null;
        }
    }
}

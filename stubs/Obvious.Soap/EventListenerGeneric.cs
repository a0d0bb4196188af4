// Stand-in for Obvious.Soap.EventListenerGeneric<T> (Soap asset): while enabled, forwards its events' raises to the matching responses.
using UnityEngine;

namespace Obvious.Soap
{
    public abstract class EventListenerGeneric<T> : MonoBehaviour
    {
        protected abstract EventResponse<T>[] EventResponses { get; }

        protected virtual void OnEnable()
        {
            if (EventResponses == null) return;
            foreach (var response in EventResponses)
                response?.ScriptableEvent?.RegisterListener(this);
        }

        protected virtual void OnDisable()
        {
            if (EventResponses == null) return;
            foreach (var response in EventResponses)
                response?.ScriptableEvent?.UnregisterListener(this);
        }

        public virtual void OnEventRaised(ScriptableEvent<T> eventRaised, T param)
        {
            foreach (var response in EventResponses)
            {
                if (response != null && ReferenceEquals(response.ScriptableEvent, eventRaised))
                    response.Response?.Invoke(param);
            }
        }
    }
}

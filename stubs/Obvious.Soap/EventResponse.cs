// Stand-in for Obvious.Soap.EventResponse<T> (Soap asset): pairs an event asset with the UnityEvent it fires.
using UnityEngine.Events;

namespace Obvious.Soap
{
    public abstract class EventResponse<T>
    {
        public abstract ScriptableEvent<T> ScriptableEvent { get; }
        public abstract UnityEvent<T> Response { get; }
    }
}

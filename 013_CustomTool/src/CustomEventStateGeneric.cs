/*
 * Event-driven state component that uses a data blackboard and event notifier handed in by its
 * owner. Init stores those references, Enter caches the enter data and subscribes OnEventNotified
 * to the notifier, and Exit unsubscribes it, so subclasses receive notifier events only between
 * Enter and Exit. Init must run before Enter or Exit, because both touch the notifier.
 */
using Custom.PriorityEventService;
using UnityEngine;

namespace Custom.Tool
{
    public class CustomEventStateGeneric : MonoBehaviour, ICustomStateGeneric
    {
        public virtual string GetStateName { get { return StateName; } }
        public const string StateName = "CustomEventStateGeneric";
        [Tooltip("Current State Parent use to record the parent state.")]
        public CustomEventStateGeneric ParentState { get; set; }
        public object CachedEnterData { get; set; }

        [Header("Base Components")]
        [Tooltip("Scriptable data blackboard for caching shared runtime datas.")]
        protected DataBlackboard _localDataBlackBoard;
        [Tooltip("Scriptable event notifier for data communication between internal systems.")]
        protected EventNotifier _localEventNotifier;

        [Header("Generic Settings")]
        [Tooltip("Toggle when debug mode on, and display debug logs")]
        [SerializeField]
        protected bool _isDebugMode = false;

        public void Init(DataBlackboard parentBlackBoard, EventNotifier parentEventNotifier)
        {
            this._localDataBlackBoard = parentBlackBoard;
            this._localEventNotifier = parentEventNotifier;
        }
        public virtual void Enter(object dataObj)
        {
            this.CachedEnterData = dataObj;
            this.InitEventListeners(true);
        }
        public virtual void Execute(object dataObj)
        {
        }
        public virtual void Exit(object dataObj)
        {
            this.InitEventListeners(false);
        }
        public virtual void Dispose()
        {
        }
        protected virtual void InitEventListeners(bool isAdd)
        {
            // Removing the handler first means a repeated Enter leaves exactly one subscription,
            // and removing a handler that was never added does nothing.
            this._localEventNotifier.OnEventNotified -= OnEventNotified;
            if (isAdd)
            {
                this._localEventNotifier.OnEventNotified += OnEventNotified;
            }
        }
        /// <summary>
        /// Empty hook for subclasses, called with each notified event name and payload while
        /// subscribed.
        /// </summary>
        protected virtual void OnEventNotified(string eventName, object eventData)
        {

        }
    }
}

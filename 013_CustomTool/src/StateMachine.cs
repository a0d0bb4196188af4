using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Custom.Editor;
using Custom.SerializableDictionary;
using Custom.PriorityEventService;

namespace Custom.Tool
{
    /// <summary>
    /// The Generic interface for construct state machine.
    /// </summary>
    public interface ICustomStateGeneric
    {
        /// <summary>
        /// The enter method for state.
        /// </summary>
        /// <param name="dataObj">
        /// The data to pass to the state.
        /// </param>
        void Enter(object dataObj);

        /// <summary>
        /// The update method for state.
        /// </summary>
        /// <param name="dataObj">
        /// The data to pass to the state.
        /// </param>
        void Execute(object dataObj);

        /// <summary>
        /// The exit method for state.
        /// </summary>
        /// <param name="dataObj">
        /// The data to pass to the state.
        /// </param>
        void Exit(object dataObj);

        /// <summary>
        /// The dispose method for state.
        /// </summary>
        void Dispose();
    }

    /// <summary>
    /// The Generic interface for construct state machine.
    /// </summary>
    public interface ICustomStateMachineGeneric
    {
        /// <summary>
        /// Changes to the next state.
        /// </summary>
        /// <param name="nextState">
        /// The next state to change to.
        /// </param>
        /// <param name="exitData">
        /// The data to pass to the current state exit method.
        /// </param>
        /// <param name="enterData">
        /// The data to pass to the next state enter method.
        /// </param>
        /// <param name="cloneState">
        /// If true, the state will be cloned and run in the clone mode.
        /// </param>
        void ChangeState(ICustomStateGeneric nextState, object exitData, object enterData, bool cloneState);
    }

    /// <summary>
    /// The scriptable state class for state machine.
    /// </summary>
    public class ScriptableStateGeneric : ScriptableObject, ICustomStateGeneric
    {
        /// <summary>
        /// GetStateName is the key used for lookup by name; subclasses override it to give each
        /// state a distinct name.
        /// </summary>
        public const string StateName = "ScriptableStateGeneric";
        public virtual string GetStateName
        {
            get => StateName;
        }

        [Header("Generic Settings")]
        [Tooltip("Toggle when debug mode on, and display debug logs")]
        [SerializeField] protected bool _isDebugMode = false;

        /// <summary>
        /// These actions are raised from the base virtual methods, so overrides must call the base
        /// to keep them firing.
        /// </summary>
        public System.Action OnStateEnter = null;
        public System.Action OnStateExeute = null;
        public System.Action OnStateExit = null;

        protected CustomScriptableStateMachineGeneric _parentFSM = null;

        /// <summary>
        /// Stores the owning machine; call this before the state is entered.
        /// </summary>
        public virtual void Init(CustomScriptableStateMachineGeneric parent)
        {
            _parentFSM = parent;
        }

        public virtual void Enter(object dataObj)
        {
            OnStateEnter?.Invoke();
        }
        public virtual void Execute(object dataObj)
        {
            OnStateExeute?.Invoke();
        }
        public virtual void Exit(object dataObj)
        {
            OnStateExit?.Invoke();
        }
        public virtual void Dispose()
        {

        }
    }

    /// <summary>
    /// The dictionary class for custom event state, Use this to store all custom event states.
    /// </summary>
    [Serializable]
    public class ScriptableStateGenericDictionary : SerializableDictionaryGeneric<string, ScriptableStateGeneric>
    {

    }

    /// <summary>
    /// An custom state machine.
    /// </summary>
    public class CustomStateQueueGeneric : MonoBehaviour
    {
        /// <summary>
        /// Event names handled by OnEventNotified on the local notifier.
        /// </summary>
        public const string OnStateComplete = "OnStateComplete";
        public const string OnTryChangeState = "OnTryChangeState";
        public const string OnChangePreviousState = "OnChangePreviousState";

        public CustomEventStateGeneric CurrentState { get; protected set; } = null;

        [Header("Base - Components")]
        [Tooltip("The transform root for caching the candidate states.")]
        [SerializeField] protected Transform _candidateStateRoot = null;

        [Tooltip("The transform root for caching the runtime states cloned from candidate states.")]
        [SerializeField] protected Transform _runtimeStateRoot = null;

        [Tooltip("The default state for the CustomStateQueue.")]
        [SerializeField] protected CustomEventStateGeneric _defaultStateTemplate = null;

        [Tooltip("The default error state for the CustomStateQueue")]
        [SerializeField] protected CustomEventStateGeneric _errorStateTemplate = null;

        
        [Tooltip("Scriptable data blackboard for caching shared runtime datas, if use cloned flag enabled, then it will be runtime re-created based on this template.")]
        [SerializeField] protected DataBlackboard _localDataBlackBoardTemplate = null;

        [Tooltip("Clone DataBlackboard template and use the cloned scriptable for the internal data sharing, if this is enabled, then the external systems won't be able to access the local blackboard of this system.")]
        [SerializeField] protected bool _useClonedBlackBoardTemplate = false;

        
        [Tooltip("Scriptable event notifier for data communication between internal systems, it will always be runtime re-cloned based on this template.")]
        [SerializeField] protected EventNotifier _localEventNotifierTemplate = null;

        [Tooltip("Scriptable event notifier for data communication expose to external systems, it will be directly used without runtime re-cloned. Only assign it when you need it.")]
        [SerializeField] protected EventNotifier _externalEventNotifier = null;

        [Tooltip("The runtime scriptable data blackboard for internal data sharing.")]
        [InspectorReadOnly]
        [SerializeField] protected DataBlackboard _localDataBlackBoard = null;

        [Tooltip("The runtime scriptable event notifier for internal event triggering.")]
        [InspectorReadOnly]
        [SerializeField] protected EventNotifier _localEventNotifier = null;

        


        [Header("Base - Templates")]
        [Tooltip("The custom event state dictionary for storing candidate template states.")]
        [SerializeField] protected List<CustomEventStateGeneric> _stateTemplateDictionary = new List<CustomEventStateGeneric>();
        
        [Tooltip("The candidate template states for the CustomStateQueue, the states in this queue will only be executed and load into _runtimeStateQueue at start.")]
        [SerializeField] protected List<CustomEventStateGeneric> _candidateStateQueue = new List<CustomEventStateGeneric>();

        [Header("Base - Runtime")]
        [Tooltip("The runtime event state dictionary for storing all runtime states.")]
        [InspectorReadOnly]
        [SerializeField] protected CustomEventStateDictionary _runtimeStateDictionary = new CustomEventStateDictionary();

        [Tooltip("The runtime states for the CustomStateQueue.")]
        protected List<CustomEventStateGeneric> _runtimeStateQueue = new List<CustomEventStateGeneric>();

        public virtual CustomEventStateGeneric GetStateTemplate(string stateName)
        {
            // Returns the first template whose name matches, or null when nothing matches.
            if(_stateTemplateDictionary == null)
            {
                return null;
            }

            if(_stateTemplateDictionary.Count == 0)
            {
                return null;
            }

            foreach(var state in _stateTemplateDictionary)
            {
                if(state.GetStateName == stateName)
                {
                    return state;
                }
            }

            return null;
        }

        /// <summary>
        /// Change to the given state.
        /// </summary>
        /// <param name="nextState">The next state to change to.</param>
        /// <param name="exitData">The data to pass to the current state exit.</param>
        /// <param name="enterData">The data to pass to the next state enter.</param>
        /// <param name="isParentNotChange">If true, the parent state of the next state will not be changed.</param>
        public virtual void ChangeState(CustomEventStateGeneric nextState, object exitData, object enterData, bool isParentNotChange = false)
        {
            // Exit always runs on the old state before CurrentState is replaced and Enter runs on
            // the new one. A null nextState therefore just exits the current state and leaves the
            // machine idle.
            CurrentState?.Exit(exitData);
            if(!isParentNotChange && nextState != null)
            {
                // Recording the outgoing state as the parent is what lets ChangePreviousState step
                // back later. When isParentNotChange is true, the next state keeps whatever parent
                // it already had, so a return goes to that older state rather than the one being
                // left.
                nextState.ParentState = CurrentState;
            }
            CurrentState = nextState;
            CurrentState?.Enter(enterData);
        }

        protected virtual void ChangePreviousState(object exitData)
        {
            if (CurrentState == null)
            {
                return;
            }
            CurrentState?.Exit(exitData);
            // This walks one link back up the ParentState chain. If the current state has no
            // parent, CurrentState becomes null and Update stops executing anything until another
            // change happens.
            CurrentState = CurrentState.ParentState;
            // The parent is re-entered with its CachedEnterData, not with the data passed here.
            // The exitData given to this method only reaches the state being left.
            CurrentState?.Enter(CurrentState.CachedEnterData);
        }

        protected virtual void Update()
        {
            if (CurrentState != null)
            {
                // Execute receives no data; states must read anything they need from the
                // blackboard.
                CurrentState.Execute(null);
            }
        }

        /// <summary>
        /// The init function for init all states.
        /// </summary>
        /// <returns>True if the states are initialized successfully.</returns>
        protected bool InitStates()
        {
            // These guards return false before existing runtime states are cleaned up, leaving the
            // previous setup untouched.
            if (_stateTemplateDictionary == null)
            {
                return false;
            }

            if (_stateTemplateDictionary.Count == 0)
            {
                return false;
            }

            if(_runtimeStateRoot == null)
            {
                return false;
            }

            CleanUpExistingStates();

            InitComponents();

            foreach (var tempTemplateState in _stateTemplateDictionary)
            {
                // The template must carry a CustomEventStateGeneric component on the same
                // GameObject; this instantiates it under the runtime root.
                CustomEventStateGeneric newState = Instantiate(tempTemplateState.gameObject, _runtimeStateRoot).GetComponent<CustomEventStateGeneric>();

                newState.Init(_localDataBlackBoard, _localEventNotifier);

                _runtimeStateDictionary.Add(newState.GetStateName, newState);
                
                // If the state is not in the candidate state queue, Then just load ready, It won't enabled and executed.
                if(_candidateStateQueue.Where(x => x.GetStateName == tempTemplateState.GetStateName).FirstOrDefault() == null)
                {
                    continue;
                }

                // Queue order follows _stateTemplateDictionary, not _candidateStateQueue. For
                // example, templates A, B, C with candidates C, A give a runtime queue of A, C.
                _runtimeStateQueue.Add(newState);
            }

            return true;
        }

        /// <summary>
        /// The init function for state machine components.
        /// </summary>
        protected void InitComponents()
        {
            if(_localDataBlackBoard == null)
            {
                // The blackboard is created only when it is not already set, so calling InitStates
                // again keeps the existing one. Without the clone flag, the template asset itself
                // is shared with external systems.
                _localDataBlackBoard = _useClonedBlackBoardTemplate ? Instantiate(_localDataBlackBoardTemplate) : _localDataBlackBoardTemplate;
            }
            
            if(_localEventNotifier == null)
            {
                // The local notifier is always a clone, so each machine's internal events stay
                // separate from other machines built from the same template.
                _localEventNotifier = Instantiate(_localEventNotifierTemplate);
            }
        }

        /// <summary>
        /// The cleanup function for cleaning up all existing states.
        /// </summary>
        protected void CleanUpExistingStates()
        {
            if (_runtimeStateDictionary == null)
            {
                return;
            }

            if (_runtimeStateDictionary.Count == 0)
            {
                return;
            }

            // The keys are copied first because removing from a dictionary while enumerating it
            // directly throws.
            foreach (var state in new List<string>(_runtimeStateDictionary.Keys))
            {
                CustomEventStateGeneric tempState = _runtimeStateDictionary[state];
                _runtimeStateDictionary.Remove(state);
                // Dispose runs before Destroy, while the state object is still valid.
                tempState.Dispose();
                Destroy(tempState.gameObject);
            }

            _runtimeStateDictionary.Clear();
            // The runtime queue holds the same objects as the dictionary, so it is emptied along
            // with it.
            _runtimeStateQueue.Clear();
        }

        /// <summary>
        /// The init function for init event listeners.
        /// </summary>
        /// <param name="isAdd">True if add the event listeners.</param>
        protected virtual void InitListeners(bool isAdd)
        {
            // Unsubscribing before subscribing keeps a handler from being registered twice when
            // this is called repeatedly. Passing false only unsubscribes.
            _localEventNotifier.OnEventNotified -= OnEventNotified;
            
            if (_externalEventNotifier != null)
            {
                _externalEventNotifier.OnEventNotified -= OnExternalEventNotified;
            }

            if (isAdd)
            {
                _localEventNotifier.OnEventNotified += OnEventNotified;
                
                if (_externalEventNotifier != null)
                {
                    _externalEventNotifier.OnEventNotified += OnExternalEventNotified;
                }
            }
        }
        
        /// <summary>
        /// The callback function for the local event.
        /// </summary>
        /// <param name="eventName">The event name.</param>
        /// <param name="eventData">The event data.</param>
        protected virtual void OnEventNotified(string eventName, object eventData)
        {
            if (string.IsNullOrEmpty(eventName))
            {
                return;
            }

            switch (eventName)
            {
                case OnTryChangeState:
                    OnTryChangeStateEventReceived(eventData);
                    break;

                case OnStateComplete:
                    // The payload of OnStateComplete must be a bool. Any other type makes this
                    // cast throw. True advances the queue; false goes to the error state.
                    OnStateCompleteListener((bool)eventData);
                    break;

                case OnChangePreviousState:
                    OnChangeToPreviousStateEventReceived(eventData);
                    break;
            }
        }
        
        /// <summary>
        /// The callback function for the external event.
        /// </summary>
        /// <param name="eventName">The event name.</param>
        /// <param name="eventData">The event data.</param>
        protected virtual void OnExternalEventNotified(string eventName, object eventData)
        {
            // External events are only filtered for an empty name here; subclasses override this
            // to react to them.
            if (string.IsNullOrEmpty(eventName))
            {
                return;
            }
        }

        /// <summary>
        /// The callback function for state complete event.
        /// </summary>
        /// <param name="status">The status of the state.</param>
        protected virtual void OnStateCompleteListener(bool status)
        {
            if (status)
            {
                CustomEventStateGeneric nextState = GetNextRuntimeState();

                if (nextState != null)
                {
                    ChangeState(nextState, null, null, false);
                    return;
                }

                // The default state is looked up first in the queue and then among all runtime
                // states. If neither has it, ChangeState(null) leaves the machine with no current
                // state.
                CustomEventStateGeneric defaultState = _defaultStateTemplate == null ? null : _runtimeStateQueue.Where(x => x.GetStateName == _defaultStateTemplate.GetStateName).FirstOrDefault();

                if(defaultState == null && _defaultStateTemplate != null && _runtimeStateDictionary.ContainsKey(_defaultStateTemplate.GetStateName))
                {
                    defaultState = _runtimeStateDictionary[_defaultStateTemplate.GetStateName];
                }

                ChangeState(defaultState, null, null, false);
                return;
            }

            // On failure, if no runtime state carries the error template's name, the current state
            // is exited and the machine goes idle.
            if(_errorStateTemplate == null || !_runtimeStateDictionary.ContainsKey(_errorStateTemplate.GetStateName))
            {
                ChangeState(null, null, null, false);
                return;
            }

            var errState = _runtimeStateDictionary[_errorStateTemplate.GetStateName];

            ChangeState(errState, null, null, false);
        }
        
        /// <summary>
        /// The function for getting the next runtime state.
        /// </summary>
        /// <returns>The next runtime state.</returns>
        protected CustomEventStateGeneric GetNextRuntimeState()
        {
            if (CurrentState == null)
            {
                return null;
            }

            if (_runtimeStateQueue == null)
            {
                return null;
            }

            if (_runtimeStateQueue.Count == 0)
            {
                return null;
            }

            // The current state is located by name, so if two queued states share a name, the
            // first one is found. For example, with queue A, B, C: from B the next state is C, and
            // from C the result is null.
            int currentIndex = _runtimeStateQueue.FindIndex(x => x.GetStateName == CurrentState.GetStateName);

            if (currentIndex == -1)
            {
                return null;
            }

            // The last state in the queue has no successor. This null sends
            // OnStateCompleteListener to the default state.
            if (currentIndex >= _runtimeStateQueue.Count - 1)
            {
                return null;
            }

            int nextIndex = currentIndex + 1;

            return _runtimeStateQueue[nextIndex];
        }

        /// <summary>
        /// The callback function for the try change state event.
        /// </summary>
        /// <param name="eventData">The event data.</param>
        protected void OnTryChangeStateEventReceived(object eventData)
        {
            if(eventData == null)
            {
                return;
            }

            if(eventData is CustomEventData)
            {
                CustomEventData customEventData = eventData as CustomEventData;

                if(customEventData == null)
                {
                    return;
                }

                if(_runtimeStateDictionary == null)
                {
                    return;
                }

                if(_runtimeStateDictionary.Count == 0)
                {
                    return;
                }

                if(_runtimeStateDictionary.ContainsKey(customEventData.CustomStringData))
                {
                    var state = _runtimeStateDictionary[customEventData.CustomStringData];
                    // CustomBoolData is passed as isParentNotChange, so the sender decides whether
                    // the parent link is kept.
                    ChangeState(state, null, customEventData.GenericData, customEventData.CustomBoolData);
                    return;
                }

                if(_defaultStateTemplate != null && _defaultStateTemplate.GetStateName == customEventData.CustomStringData)
                {
                    // If the default or error state was not cloned into the runtime dictionary,
                    // the template object itself is entered.
                    ChangeState(_defaultStateTemplate, null, customEventData.GenericData, customEventData.CustomBoolData);
                    return;
                }

                if(_errorStateTemplate != null && _errorStateTemplate.GetStateName == customEventData.CustomStringData)
                {
                    ChangeState(_errorStateTemplate, null, customEventData.GenericData, customEventData.CustomBoolData);
                    return;
                }
            }

            // A CustomEventData that matched nothing falls through here and is ignored, because it
            // is not a string.
            if(eventData is string)
            {
                string eventString = (string)eventData;

                if(string.IsNullOrEmpty(eventString))
                {
                    return;
                }

                if(_runtimeStateDictionary == null)
                {
                    return;
                }

                if(_runtimeStateDictionary.Count == 0)
                {
                    return;
                }

                if(_runtimeStateDictionary.ContainsKey(eventString))
                {
                    var state = _runtimeStateDictionary[eventString];
                    // The string form always records the outgoing state as the parent and passes
                    // no enter data.
                    ChangeState(state, null, null);
                    return;
                }

                if(_defaultStateTemplate != null && _defaultStateTemplate.GetStateName == eventString)
                {
                    ChangeState(_defaultStateTemplate, null, null);
                    return;
                }

                if(_errorStateTemplate != null && _errorStateTemplate.GetStateName == eventString)
                {
                    ChangeState(_errorStateTemplate, null, null);
                    return;
                }
            }
        }
        
        /// <summary>
        /// The callback function for the change to previous state event.
        /// </summary>
        /// <param name="eventData">The event data.</param>
        protected void OnChangeToPreviousStateEventReceived(object eventData)
        {
            // Any payload that is not a CustomEventData, or that has no GenericData, results in
            // null exit data.
            CustomEventData customEventData = eventData as CustomEventData;

            if (customEventData == null)
            {
                ChangePreviousState(null);
                return;
            }

            if(customEventData.GenericData == null)
            {
                ChangePreviousState(null);
                return;
            }

            ChangePreviousState(customEventData.GenericData);
        }
        
        /// <summary>
        /// The cleanup function for cleaning up all existing blackboard items.
        /// </summary>
        protected void CleanUpBlackBoard()
        {
            if(_localDataBlackBoard == null)
            {
                return;
            }

            // An empty blackboard is left alone rather than calling RemoveAll on it.
            if(_localDataBlackBoard.GetTotalDataCount == 0)
            {
                return;
            }

            _localDataBlackBoard.RemoveAll();
        }
    }
}

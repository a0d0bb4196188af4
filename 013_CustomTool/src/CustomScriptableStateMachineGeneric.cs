/*
 * Runs one ScriptableStateGeneric at a time, looked up by name from a template list and by default
 * entered as a fresh Instantiate copy. ChangeState exits the current state, destroys it if it was
 * a copy, then initialises and enters the new one. Update calls Execute on the current state every
 * frame, and _currentStateIsClone records whether currentState is a copy owned by this machine.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Custom.Tool
{
    public class CustomScriptableStateMachineGeneric : MonoBehaviour, ICustomStateMachineGeneric
    {
        [Header("Runtime Datas")]
        [Tooltip("The current loaded running scriptable state")]
        public ScriptableStateGeneric currentState;

        [SerializeField]
        protected List<ScriptableStateGeneric> _candidateStateTemplates = new List<ScriptableStateGeneric>();

        private bool _currentStateIsClone;

        /// <summary>
        /// Linear search that returns the first template whose GetStateName matches, or null when
        /// the list is null, empty or has no match.
        /// </summary>
        public virtual ScriptableStateGeneric GetStateTemplate(string stateName)
        {
            if (this._candidateStateTemplates == null)
            {
                return null;
            }
            if (this._candidateStateTemplates.Count == 0)
            {
                return null;
            }
            foreach (ScriptableStateGeneric candidateStateTemplate in this._candidateStateTemplates)
            {
                if (candidateStateTemplate.GetStateName != stateName)
                {
                    continue;
                }
                return candidateStateTemplate;
            }
            return null;
        }

        public void ChangeState(ScriptableStateGeneric nextState)
        {
            this.ChangeState(nextState, null, null, true);
        }
        /// <summary>
        /// An unknown name yields a null template, so the current state exits and currentState
        /// becomes null.
        /// </summary>
        public void ChangeState(string nextState, object exitData = null, object enterData = null, bool cloneState = true)
        {
            this.ChangeState(this.GetStateTemplate(nextState), exitData, enterData, cloneState);
        }
        public virtual void ChangeState(ICustomStateGeneric nextState, object exitData, object enterData,bool cloneState)
        {
            ScriptableStateGeneric _castedState = nextState as ScriptableStateGeneric;
            // Any ICustomStateGeneric that is not a ScriptableStateGeneric casts to null and is
            // treated as no state.
            ScriptableStateGeneric _newState = _castedState == null ? null : cloneState ? Instantiate(_castedState) : _castedState;
            ScriptableStateGeneric _previousState = this.currentState;
            this.currentState?.Exit(exitData);
            // Only copies are destroyed, so shared templates survive. Passing the current instance
            // with cloneState false exits and re-enters it without destroying it.
            if (this._currentStateIsClone && _previousState != null && _previousState != _newState)
            {
                Destroy(_previousState);
            }
            this.currentState = _newState;
            this._currentStateIsClone = cloneState && _newState != null;
            this.currentState?.Init(this);
            this.currentState?.Enter(enterData);
        }
        protected void InitState(ScriptableStateGeneric targetState)
        {
            if (targetState == null)
            {
                return;
            }
            targetState.Init(this);
        }
        protected virtual void Update()
        {
            this.currentState?.Execute(null);
        }
    }
}

/*
 * Minimal state machine holding one ICustomStateGeneric, with no templates or cloning.
 */
using UnityEngine;

namespace Custom.Tool
{
    public class CustomStateMachineGeneric : MonoBehaviour
    {
        public ICustomStateGeneric CurrentState { get; protected set; }

        /// <summary>
        /// Exits the old state before swapping so the two never overlap. A null newState leaves the
        /// machine idle, and Update then does nothing.
        /// </summary>
        public virtual void ChangeState(ICustomStateGeneric newState, object exitData, object enterData)
        {
            if (this.CurrentState != null)
            {
                this.CurrentState.Exit(exitData);
            }
            this.CurrentState = newState;
            if (this.CurrentState != null)
            {
                this.CurrentState.Enter(enterData);
            }
        }
        public virtual void ChangeState(ICustomStateGeneric newState)
        {
            this.ChangeState(newState, null, null);
        }
        protected virtual void Update()
        {
            if (this.CurrentState != null)
            {
                this.CurrentState.Execute(null);
            }
        }
    }
}

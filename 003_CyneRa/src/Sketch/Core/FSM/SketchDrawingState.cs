/*
 * Abstract base for sketch states: Process drives each instance through Enter, Update and Exit
 * stages and returns the state type to run next, while static callbacks announce state changes and
 * resets.
 */
using System;

namespace Sketch.Core.FSM
{
    public abstract class SketchDrawingState
    {
        public enum Event
        {
            Enter,
            Update,
            Exit
        }
        public static Action<SketchStateType> OnStateChanged;
        public static Action OnStateReset;
        public SketchStateType StateType { get; set; }

        public Event StateStage { get; set; }
        public SketchStateType NextState { get; set; }

        public virtual void Enter()
        {
            OnStateChanged?.Invoke(StateType);

            StateStage = Event.Update;
        }

        public virtual void Update()
        {
            StateStage = Event.Update;
        }

        public virtual void Exit()
        {
            StateStage = Event.Exit;
        }

        public SketchDrawingState(SketchStateType _nextState)
        {
            NextState = _nextState;
        }

        /// <summary>
        /// StateStage starts at Enter, its default value; base Enter moves it to Update so Update
        /// runs in the same call. After Exit runs, the stage returns to Enter so a later entry
        /// restarts cleanly, and NextState is returned.
        /// </summary>
        public SketchStateType Process()
        {
            if (StateStage == Event.Enter)
                Enter();

            if (StateStage == Event.Update)
                Update();

            if (StateStage == Event.Exit)
            {
                Exit();
                StateStage = Event.Enter;
                return NextState;
            }

            return StateType;
        }

        public virtual void ResetStateVariables()
        {
            OnStateReset?.Invoke();
        }
    }
}

/*
 * Drives the scriptable machine, which enters copies of ScriptableStateGeneric templates, and the
 * plain machine, which switches between state components. The tests count enter, execute and exit
 * callbacks over engine frames. Templates are injected into the private candidate list by
 * reflection.
 */
using System.Collections.Generic;
using Custom.Tool;
using UnityEngine;
using Xunit;
using static Player.SceneBuilder;

namespace Tests.Foundation
{
    public class StateMachineTests
    {
        [Fact]
        public void TheScriptableMachineEntersACopyOfTheTemplateAndExecutesItEachFrame()
        {
            EngineLoop.Reset();
            var template = ScriptableObject.CreateInstance<ScriptableStateGeneric>();
            template.name = "Idle";
            var machine = new GameObject("Machine").AddComponent<CustomScriptableStateMachineGeneric>();
            Set(machine, "_candidateStateTemplates", new List<ScriptableStateGeneric> { template });

            // Selecting by name enters a new instance rather than the template itself, as NotSame
            // shows.
            machine.ChangeState(ScriptableStateGeneric.StateName);
            Assert.NotNull(machine.currentState);
            Assert.NotSame(template, machine.currentState);

            var calls = new List<string>();
            // The callbacks are set on the template after the earlier copy was made, and they
            // still fire for the state entered by the next call.
            template.OnStateEnter = () => calls.Add("enter");
            template.OnStateExeute = () => calls.Add("execute");
            template.OnStateExit = () => calls.Add("exit");
            machine.ChangeState(template, null, null, false);
            EngineLoop.Frames(2);
            // An unknown name exits the current state and leaves none, which gives one exit after
            // the two frames' executes.
            machine.ChangeState("Unknown");
            Assert.Null(machine.currentState);
            Assert.Equal(new[] { "enter", "execute", "execute", "exit" }, calls);
        }

        [Fact]
        public void ThePlainMachineExitsTheOldStateBeforeEnteringTheNew()
        {
            EngineLoop.Reset();
            var go = new GameObject("Machine");
            var machine = go.AddComponent<CustomStateMachineGeneric>();
            var first = go.AddComponent<CustomStateGeneric>();
            var second = go.AddComponent<CustomStateGeneric>();
            var calls = new List<string>();
            first.OnStateExit = () => calls.Add("first exit");
            first.OnStateExeute = () => calls.Add("first execute");
            second.OnStateEnter = () => calls.Add("second enter");

            machine.ChangeState(first);
            // One frame gives the first state one execute; changing to the second then runs the
            // first's exit before the second's enter.
            EngineLoop.Frame();
            machine.ChangeState(second);
            // Changing to null clears the current state, so the next frame executes nothing.
            machine.ChangeState(null);
            EngineLoop.Frame();
            Assert.Equal(new[] { "first execute", "first exit", "second enter" }, calls);
            Assert.Null(machine.CurrentState);
        }
    }
}

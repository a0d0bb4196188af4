/*
 * Exercises the static ME_EventService for priority order, typed payloads and removal, plus the
 * EventNotifier and DataBlackboard ScriptableObjects. Each test uses its own event names, because
 * the service's listeners are shared by every test that uses it.
 */
using System.Collections.Generic;
using Custom.PriorityEventService;
using CyneRa.Utilities;
using UnityEngine;
using Xunit;

namespace Tests.Foundation
{
    public class EventServiceTests
    {
        [Fact]
        public void ListenersRunByPriorityAndTypedOnesGetThePayload()
        {
            var calls = new List<string>();
            UnityEngine.Events.UnityAction low = () => calls.Add("low");
            UnityEngine.Events.UnityAction high = () => calls.Add("high");
            UnityEngine.Events.UnityAction<CustomEventData> typed = d => calls.Add("typed " + d.CustomStringData);
            ME_EventService.AddListener("Test_Priority", low, 0);
            ME_EventService.AddListener("Test_Priority", high, 5);
            // No priority is given here; the expected calls show it running after both plain
            // listeners.
            ME_EventService.AddListener("Test_Priority", typed);

            ME_EventService.TriggerEvent("Test_Priority", new CustomEventData("payload"));
            ME_EventService.RemoveListener("Test_Priority", high);
            ME_EventService.RemoveListener("Test_Priority", typed);
            // The trigger without a payload reaches only the low listener, the others having been
            // removed.
            ME_EventService.TriggerEvent("Test_Priority");
            ME_EventService.RemoveListener("Test_Priority", low);

            Assert.Equal(new[] { "high", "low", "typed payload", "low" }, calls);
        }

        [Fact]
        public void RemovingAnUnknownListenerChangesNothing()
        {
            int count = 0;
            UnityEngine.Events.UnityAction listener = () => count++;
            ME_EventService.AddListener("Test_Remove", listener);
            // A new lambda is a different delegate from the added one, so this removal matches
            // nothing. The count ends at 1 because the second trigger comes after the real
            // removal.
            ME_EventService.RemoveListener("Test_Remove", () => count += 100);
            ME_EventService.TriggerEvent("Test_Remove");
            ME_EventService.RemoveListener("Test_Remove", listener);
            ME_EventService.TriggerEvent("Test_Remove");
            Assert.Equal(1, count);
        }

        [Fact]
        public void NotifierCopiesStartWithoutListenersAndBlackboardOverwrites()
        {
            EngineLoop.Reset();
            var template = ScriptableObject.CreateInstance<EventNotifier>();
            var heard = new List<string>();
            template.OnEventNotified += (name, data) => heard.Add("template " + name);
            // The copy does not inherit the template's subscriber, which is why "template Changed"
            // never appears.
            var copy = Object.Instantiate(template);
            copy.OnEventNotified += (name, data) => heard.Add("copy " + name + " " + data);
            copy.NotifyEvent("Changed", 3);
            // CleanUpEvents drops the template's own subscriber, so "Ignored" is not heard.
            template.CleanUpEvents();
            template.NotifyEvent("Ignored");
            Assert.Equal(new[] { "copy Changed 3" }, heard);

            var board = ScriptableObject.CreateInstance<DataBlackboard>();
            board.TryAddData("Key", 1);
            // Adding an existing key overwrites its value: it reads back as 2 and the count stays
            // at 1.
            board.TryAddData("Key", 2);
            Assert.True(board.TryGetData("Key", out var value));
            Assert.Equal(2, value);
            Assert.Equal(1, board.GetTotalDataCount);
            Assert.True(board.TryRemoveData("Key"));
            Assert.False(board.TryGetData("Key", out _));
        }
    }
}

/*
 * Builds a DateTimeLocker and checks the quit request over simulated time. Yesterday's date must
 * request a quit after the 2.5 s mark but by the 3.5 s mark. A locker whose date fields are left
 * unset must log an exception and request no quit within 4 s.
 */
using CyneRa.PersistentScene;
using UnityEngine;
using Xunit;
using static Player.SceneBuilder;

namespace Tests.Foundation
{
    public class ExpiryTests
    {
        static DateTimeLocker Locker(System.DateTime expiry)
        {
            var go = new GameObject("Locker");
            // Unity defers a component's Awake on an inactive object until activation, so the
            // reflected date fields are in place before the locker reads them.
            go.SetActive(false);
            var locker = go.AddComponent<DateTimeLocker>();
            Set(locker, "_expireYear", expiry.Year);
            Set(locker, "_expireMonth", expiry.Month);
            Set(locker, "_expireDay", expiry.Day);
            go.SetActive(true);
            return locker;
        }

        [Fact]
        public void ThePassedDateQuitsTheAppAfterTheDelay()
        {
            EngineLoop.Reset();
            Locker(System.DateTime.Now.AddDays(-1));
            EngineLoop.RunFor(2.5f);
            Assert.False(Application.QuitRequested);
            EngineLoop.RunFor(1f);
            Assert.True(Application.QuitRequested);
        }

        [Fact]
        public void AnUnsetDateThrowsAndLogs()
        {
            EngineLoop.Reset();
            var logs = new System.Collections.Generic.List<LogType>();
            Application.LogCallback onLog = (text, trace, type) => logs.Add(type);
            Application.logMessageReceived += onLog;
            // The log listener is removed right after AddComponent on an active object, so the
            // exception is caught only if it is logged while the component is added.
            new GameObject("Locker").AddComponent<DateTimeLocker>();
            Application.logMessageReceived -= onLog;
            EngineLoop.RunFor(4f);
            Assert.Contains(LogType.Exception, logs);
            Assert.False(Application.QuitRequested);
        }
    }
}

// Stand-in for Doozy.Engine.GameEventMessage (Doozy UI): a named game event; SendEvent hands it to the listeners of Received (Doozy's graph that would react is not part of the stand-in).
using System;

namespace Doozy.Engine
{
    public class GameEventMessage
    {
        /// <summary>Stand-in only: raised with every event sent.</summary>
        public static event Action<GameEventMessage> Received;

        public GameEventMessage(string eventName) { EventName = eventName; }

        public string EventName { get; }

        public static void SendEvent(string eventName)
        {
            Received?.Invoke(new GameEventMessage(eventName));
        }
    }
}

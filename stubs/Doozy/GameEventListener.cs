// Stand-in for Doozy.Engine.GameEventListener (Doozy UI): while enabled, raises its UnityEvent for each game event of its name (or every one).
using UnityEngine;
using UnityEngine.Events;

namespace Doozy.Engine
{
    public class GameEventListener : MonoBehaviour
    {
        public string GameEvent;
        public bool ListenForAllGameEvents;
        public UnityEvent Event = new UnityEvent();

        void OnEnable() { GameEventMessage.Received += OnGameEvent; }

        void OnDisable() { GameEventMessage.Received -= OnGameEvent; }

        void OnGameEvent(GameEventMessage message)
        {
            if (ListenForAllGameEvents || message.EventName == GameEvent) Event.Invoke();
        }
    }
}

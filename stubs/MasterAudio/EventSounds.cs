// Stand-in for DarkTonic.MasterAudio.EventSounds (Master Audio): the sounds a component plays on its events; silent.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class EventSounds : MonoBehaviour
    {
        public AudioEventGroup unityPointerDownSound = new AudioEventGroup();
        public AudioEventGroup unityPointerUpSound = new AudioEventGroup();

        public void ActivateCodeTriggeredEvent1() { }
        public void ActivateCodeTriggeredEvent2() { }
    }
}

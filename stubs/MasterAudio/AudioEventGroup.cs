// Stand-in for DarkTonic.MasterAudio.AudioEventGroup (Master Audio): the sound events of one trigger.
using System.Collections.Generic;

namespace DarkTonic.MasterAudio
{
    [System.Serializable]
    public class AudioEventGroup
    {
        public List<AudioEvent> SoundEvents = new List<AudioEvent> { new AudioEvent() };
    }
}

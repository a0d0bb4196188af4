// Stand-in for DarkTonic.MasterAudio.AudioEvent (Master Audio): one sound event and the sound group it plays.
namespace DarkTonic.MasterAudio
{
    [System.Serializable]
    public class AudioEvent
    {
        public string soundType = "[None]";
    }
}

// Stand-in for UnityEngine.AudioSettings (Unity engine): the audio clock follows the engine's time.
namespace UnityEngine
{
    public static class AudioSettings
    {
        public static double dspTime => Time.realtimeSinceStartup;
    }
}

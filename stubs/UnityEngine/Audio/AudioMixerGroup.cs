// Stand-in for UnityEngine.Audio.AudioMixerGroup (Unity engine): a mixer route, inert.
namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }
}

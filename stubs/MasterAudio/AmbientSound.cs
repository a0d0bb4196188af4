// Stand-in for DarkTonic.MasterAudio.AmbientSound (Master Audio): a looping ambient sound on an object; silent.
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class AmbientSound : MonoBehaviour
    {
        public string AmbientSoundGroup;
    }
}

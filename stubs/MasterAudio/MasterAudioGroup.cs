// Stand-in for DarkTonic.MasterAudio.MasterAudioGroup (Master Audio): a sound group and its variations.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class MasterAudioGroup : MonoBehaviour
    {
        public List<SoundGroupVariation> groupVariations = new List<SoundGroupVariation>();
    }
}

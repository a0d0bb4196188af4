// Stand-in for DarkTonic.MasterAudio.PlaySoundResult (Master Audio): the outcome of a play, with the variation that plays.
namespace DarkTonic.MasterAudio
{
    public class PlaySoundResult
    {
        public bool SoundPlayed { get; set; }
        public SoundGroupVariation ActingVariation { get; set; }
    }
}

/*
 * Where a sound comes from: Soundy, an AudioClip or MasterAudio.
 */
namespace Doozy.Engine.Soundy
{
    public enum SoundSource { Soundy, AudioClip, MasterAudio }
}

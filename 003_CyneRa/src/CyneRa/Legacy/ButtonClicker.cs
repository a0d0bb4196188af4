using DarkTonic.MasterAudio;
using UnityEngine;

namespace CyneRa.Legacy
{
    /// <summary>
    /// Plays a sound group when the NGUI button it sits on is pressed and released; an empty name
    /// plays nothing.
    /// </summary>
    public class ButtonClicker : MonoBehaviour
    {
        public string mouseDownSound;
        public string mouseUpSound;

        private void OnPress(bool isPressed)
        {
            var sound = isPressed ? mouseDownSound : mouseUpSound;
            if (!string.IsNullOrEmpty(sound))
            {
                MasterAudio.PlaySoundAndForget(sound);
            }
        }
    }
}

/*
 * Holds one cooldown's id, full length, remaining time and running flag; a new one gets a fresh
 * GUID and starts full and running.
 */
using System;

namespace Custom.CoolDownSystem
{
    [Serializable]
    public class CoolDownInfo
    {
        public string uniqueId;
        public float maxCoolDownTime;
        public float timeLeft;
        public bool playing;
        public bool IsCoolingDown
        {
            get
            {
                return timeLeft != 0;
            }
        }

        public CoolDownInfo(float maxCoolDown)
        {
            uniqueId = Guid.NewGuid().ToString();
            timeLeft = maxCoolDownTime = maxCoolDown;
            playing = true;
        }

        public void Reset() => timeLeft = maxCoolDownTime;
        /// <summary>
        /// Unlike Reset, this also sets playing, so a paused cooldown counts down again.
        /// </summary>
        public void ReStart()
        {
            Reset();
            playing = true;
        }
    }
}

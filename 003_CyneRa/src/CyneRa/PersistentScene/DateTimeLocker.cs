/*
 * Checks at start-up whether the local clock has reached an expiry date and time set in the
 * Inspector. Once it has, the application quits after a configurable delay; before that moment it
 * only logs and returns.
 */
using System;
using UnityEngine;

namespace CyneRa.PersistentScene
{
    public class DateTimeLocker : MonoBehaviour
    {
        // Variables:
        [Header("Settings")]
        [SerializeField]
        private int _expireYear;
        [SerializeField]
        private int _expireMonth;
        [SerializeField]
        private int _expireDay;
        [SerializeField]
        private int _expireHour;
        [SerializeField]
        private int _expireMin;
        [SerializeField]
        private int _expireSec;
        [SerializeField]
        private float _exitDelayTime = 3f;
        
        // Unity Methods:
        private void Awake()
        {
            Debug.Log("[<color=blue>DateTimeLocker</color>]: <color=green>validating app expire date time...</color>");
            Debug.Log($"[<color=blue>{nameof(DateTimeLocker)}</color>]: <color=green>expire date time | {_expireYear}-{_expireMonth}-{_expireDay} {_expireHour}:{_expireMin}:{_expireSec} |</color>");
            Debug.Log("[<color=blue>DateTimeLocker</color>]: <color=green>current date time | " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " |</color>");
            
            if (!IsExpireDateTimePassed())
            {
                Debug.Log("[<color=blue>DateTimeLocker</color>]: <color=green>app validation success, proceed...</color>");
                return;
            }
            
            Debug.LogError($"[{nameof(DateTimeLocker)}]: app has expired, will be aborted in {_exitDelayTime} secs...</color>");
            
            // Invoke schedules QuitGame by name, so the app keeps running for the delay, which is
            // 3 seconds by default.
            Invoke(nameof(QuitGame), _exitDelayTime);
        }
        
        // Methods:
        private bool IsExpireDateTimePassed()
        {
            // The DateTime constructor throws if a field is out of range, such as the default zero
            // for month or day, so all six fields must be set. The comparison uses local time, and
            // reaching the exact moment counts as expired.
            var expireDateTime = new DateTime(_expireYear, _expireMonth, _expireDay, _expireHour, _expireMin, _expireSec);
            
            return expireDateTime <= DateTime.Now;
        }
        
        private void QuitGame()
        {
            Application.Quit();
        }
    }
}

/*
 * Plays a countdown by starting the particle systems in _partsList one per second, from index
 * startNumber down to 0, then runs an optional callback. Only one static Instance is kept, and
 * starting a new countdown stops any running one, so at most one countdown coroutine runs at a
 * time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class CountDownManager : MonoBehaviour
    {
        public static CountDownManager Instance;
        
        [Header("Component Refs")]
        [SerializeField] List<ParticleSystem> _partsList = new List<ParticleSystem>();

        Coroutine _countDownCoroutine;
        private void Awake()
        {
            if(Instance!=null)
            {
                // Destroy(this) removes only this component from a second copy, not its
                // GameObject.
                Destroy(this);
                return;
            }
            Instance = this;
        }

        public void StartCountDownFrom(int startNumber, System.Action toDoAfter = null)
        {
            // The accepted range is 0 to Count - 3; for example, with 12 particle systems, 0 to 9
            // pass.
            if (startNumber > _partsList.Count - 3 || startNumber < 0)
            {
                Debug.LogError("Please Input Valid Num: from 1 to 9");
                return;
            }

            if(_countDownCoroutine != null)
            {
                StopCoroutine(_countDownCoroutine);
                _countDownCoroutine = null;
            }

            _countDownCoroutine = StartCoroutine(CountDownEnumerator(startNumber, toDoAfter));
        }

        IEnumerator CountDownEnumerator(int index, System.Action toDoAfter)
        {
            var timer = index;
            while (timer >= 0)
            {
                _partsList[timer].Play();
                // Breaking at index 0 skips the last wait, so a start of 3 plays 3, 2, 1 and 0 at
                // 0, 1, 2 and 3 seconds, and the callback runs at 3 seconds.
                if (timer <= 0) break;
                timer--;
                yield return new WaitForSeconds(1);
            }

            toDoAfter?.Invoke();
        }
    }
}

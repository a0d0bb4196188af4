/*
 * Makes a character blink at random intervals by swapping which eye objects are active. Update
 * adds frame time while not blinking; once it passes a random interval between minOpenTime and
 * maxOpenTime, it starts the Blink coroutine. Blink shows the closed eyes for shutTime, reopens
 * them, picks a new interval and resets the timer. OnEnable restores open eyes and the timer
 * state.
 */
using System.Collections;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class Blinker : MonoBehaviour
    {
        public GameObject[] openEyes;
        public GameObject[] closedEyes;
        public float maxOpenTime;
        public float minOpenTime;
        public float shutTime;

        private float _nextOpen;
        private float _timer;
        private bool _blinking;

        private void OnEnable()
        {
            // Resets to open eyes and clears _blinking, so a blink cut off mid-way can't leave the
            // eyes shut or stop Update from scheduling blinks.
            StopCoroutine(nameof(Blink));
            foreach (var eye in openEyes)
            {
                eye.SetActive(true);
            }
            foreach (var eye in closedEyes)
            {
                eye.SetActive(false);
            }
            _timer = 0;
            _blinking = false;
            _nextOpen = Random.Range(minOpenTime, maxOpenTime);
        }

        private void Update()
        {
            if (!_blinking)
            {
                _timer += Time.deltaTime;
                if (_timer > _nextOpen)
                {
                    // Blink sets _blinking before its first yield, so the next frame's Update
                    // won't start a second blink.
                    StartCoroutine(nameof(Blink));
                }
            }
        }

        private IEnumerator Blink()
        {
            _blinking = true;
            foreach (var eye in openEyes)
            {
                eye.SetActive(false);
            }
            foreach (var eye in closedEyes)
            {
                eye.SetActive(true);
            }
            yield return new WaitForSeconds(shutTime);
            foreach (var eye in openEyes)
            {
                eye.SetActive(true);
            }
            foreach (var eye in closedEyes)
            {
                eye.SetActive(false);
            }
            // The next interval is drawn only after the eyes reopen, so open time is measured from
            // the end of each blink.
            _nextOpen = Random.Range(minOpenTime, maxOpenTime);
            _timer = 0;
            _blinking = false;
        }
    }
}

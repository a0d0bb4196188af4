/*
 * Pops a set of buttons out from one point along a direction with DOTween and slides an optional
 * shiftTransform along with them. _out records whether the buttons are out, so Open and Close act
 * only when the state differs; Toggle picks one, and disabling the object closes it. Open resets
 * each button to its local origin, shows it and tweens it into place after a delay. Close kills
 * the tweens, hides the buttons and snaps shiftTransform back to the position recorded in Awake.
 */
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;

namespace CyneRa.Legacy {
    public class MEButtonPopout : MonoBehaviour {
        public enum Direction { Up, Down, Left, Right }
        public Direction direction = Direction.Up;
        public float duration = 0.2f;
        public float delay = 0.075f;
        public Ease easeType = Ease.OutBack;
        public GameObject panel;
        public GameObject[] buttons;
        public Transform shiftTransform; // the ME button at the bottom of the panel
        public float gap;
        public bool dontBlockPopoutButton; // true if popped out buttons don't overlap button that popped out

        bool _out = false;
        /// <summary>
        /// Recorded once in Awake, so each Close returns shiftTransform to where it started.
        /// </summary>
        Vector2 _shiftOrigin;

        void Awake() {
            if (shiftTransform != null) {
                _shiftOrigin = shiftTransform.localPosition;
            }
        }

        void OnDisable() {
            // Closing on disable means the popout is closed, its buttons hidden, when the object
            // is enabled again.
            if (_out) {
                Close();
            }
        }

        public void Toggle () {
            if (!_out)
                Open ();
            else
                Close ();
        }

        void Open () {
            if (_out) {
                return;
            }

            if(panel!=null)
                panel.SetActive (true);
            MasterAudio.PlaySoundAndForget("OpenPopup");

            for (int i = 0; i < buttons.Length; i++) {
                // Killing first stops a running tween from moving the button after its position is
                // reset.
                buttons [i].transform.DOKill();
                buttons [i].transform.localPosition = Vector3.zero;
                buttons[i].SetActive(true);

                // because the popped out buttons start rendering from the bottom, to make them start from the top, we reverse the list by inverting the index
                int invertedIndex = dontBlockPopoutButton ? i-1 : i;

                if (direction == Direction.Left || direction == Direction.Right) {
                    // Example: 3 buttons, gap 50, no offset gives 100, 50 and 0 for i = 0, 1, 2.
                    // With the offset it gives 150, 100 and 50.
                    float shiftAmt = (buttons.Length - invertedIndex) * gap - gap;
                    buttons [i].transform.DOLocalMoveX (direction == Direction.Left ? -shiftAmt : shiftAmt, duration, false).SetEase (easeType).SetDelay (delay);
                }
                else if (direction == Direction.Up || direction == Direction.Down) {
                    // Same spacing as the horizontal case: 4 buttons with a gap of 30 move 90, 60,
                    // 30 and 0 for i = 0 to 3.
                    float shiftAmt = (buttons.Length - invertedIndex) * gap - gap;
                    buttons [i].transform.DOLocalMoveY (direction == Direction.Up ? shiftAmt : -shiftAmt, duration, false).SetEase (easeType).SetDelay (delay);
                }
            }

            if (shiftTransform != null) {
                // Equal to the farthest button's distance without the offset (3 buttons, gap 50,
                // give 100), applied from the current position with no delay; Close restoring
                // _shiftOrigin keeps repeated opens from drifting.
                float shiftAmt = buttons.Length * gap - gap;
                if (direction == Direction.Left || direction == Direction.Right) {
                    shiftTransform.DOLocalMoveX (direction == Direction.Left ? shiftTransform.localPosition.x - shiftAmt : shiftTransform.localPosition.x + shiftAmt, duration, false).SetEase (easeType);
                }
                else if (direction == Direction.Up || direction == Direction.Down) {
                    shiftTransform.DOLocalMoveY (direction == Direction.Up ? shiftTransform.localPosition.y + shiftAmt : shiftTransform.localPosition.y - shiftAmt, duration, false).SetEase (easeType);
                }
            }

            _out = true;
        }

        public void Close () {
            if (!_out) {
                return;
            }

            for (int i = 0; i < buttons.Length; i++) {
                buttons [i].transform.DOKill();
                buttons[i].SetActive(false);
            }

            if (shiftTransform != null) {
                shiftTransform.DOKill();
                // Snaps back with no animation.
                shiftTransform.localPosition = _shiftOrigin;
            }

            if(panel!=null)
                panel.SetActive (false);
            _out = false;
        }
    }
}

/*
 * Destroys its GameObject at once, after a delay, or after a delay followed by a closing
 * animation. TriggerDestroy picks the path: _instant destroys immediately; otherwise, with no
 * Animator the object goes after _delayTime, and with one the IsClosing bool is set and the object
 * is destroyed once layer 0 is in the state named Closed. InitSettings lets a caller set the mode
 * and delay before triggering, and Start triggers on its own only when _playAtStart is set.
 */
using System.Collections;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.PlanetParticleSystem
{
    public class PlanetParticleAutoDestory : MonoBehaviour
    {
        [SerializeField] private bool _instant = true;
        [SerializeField] private float _delayTime = 1f;

        [Header("Settings")]
        [SerializeField] private bool _playAtStart = false;
        [SerializeField] private Animator _localAnimator;

        private Coroutine _autoDestroyCoroutine;

        /// <summary>
        /// Animator variable
        /// </summary>
        private static readonly int ParameterKey_IsClosing = Animator.StringToHash("IsClosing");

        /// <summary>
        /// Animator state
        /// </summary>
        private const string AnimatorState_Closed = "Closed";

        private void Awake()
        {
            // Overwrites the serialized reference with whatever Animator is on this object. If
            // there is none, the field becomes null and TriggerDestroy takes the no-animation
            // path.
            this._localAnimator = GetComponent<Animator>();
        }

        private void Start()
        {
            if (!_playAtStart)
                return;

            this.TriggerDestroy();
        }

        private IEnumerator DestroyWithAnimation()
        {
            yield return new WaitForSeconds(this._delayTime);

            if (_localAnimator != null)
            {
                // Enabled here, so the animator may stay disabled until closing begins.
                this._localAnimator.enabled = true;
                this._localAnimator.SetBool(ParameterKey_IsClosing, true);
            }

            // Waits one frame so the animator has processed the new parameter before the state is
            // checked.
            yield return null;

            // Polls once per frame. If layer 0 never reaches Closed, this coroutine never destroys
            // the object.
            while (true)
            {
                var currentState = this._localAnimator.GetCurrentAnimatorStateInfo(0);

                if (currentState.IsName(AnimatorState_Closed))
                    break;

                yield return null;
            }

            Destroy(this.gameObject);
        }

        private IEnumerator DestroyWithoutAnimation()
        {
            yield return new WaitForSeconds(this._delayTime);

            Destroy(this.gameObject);
        }

        /// <summary>
        /// Takes effect only if called before TriggerDestroy; it does not alter a coroutine that is
        /// already running.
        /// </summary>
        public void InitSettings(bool instantDestroy, float timeDelay)
        {
            _instant = instantDestroy;
            _delayTime = timeDelay;
        }

        public void TriggerDestroy()
        {
            if (_instant)
            {
                Destroy(this.gameObject);
                return;
            }

            if (_localAnimator == null)
            {
                this._autoDestroyCoroutine = this.StartCoroutine(this.DestroyWithoutAnimation());
                return;
            }

            this._autoDestroyCoroutine = this.StartCoroutine(this.DestroyWithAnimation());
        }
    }
}

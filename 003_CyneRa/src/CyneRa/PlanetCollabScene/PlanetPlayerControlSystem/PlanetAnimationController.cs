/*
 * Drives the character's Animator every frame from the player controller's movement state, and
 * mirrors each parameter write to a networked animator so the same values are sent over the
 * network. Update first runs ValidateComponents, which fetches the local Animator from the
 * controller and the network animator from the controller's network object when they are not set.
 * It then writes the forward, turn, grounded, crouch, swim, falling-velocity and jump-leg values.
 * Named emote events from an external notifier turn on one emote bool at a time, and a coroutine
 * clears it after a configurable delay. Every write goes through SetAnimatorValue overloads that
 * use both animator references.
 */
using CyneRa.FishNetModule.Common;
using System.Collections;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.PlanetPlayerControlSystem {
    public class PlanetAnimationController : MonoBehaviour {

        /// <summary>
        /// Parameter names are hashed once into static ints. Every SetAnimatorValue call takes
        /// these hashes, and the emote hashes also serve as the value stored in
        /// _currentPlayingAnimationKey, where -1 means none.
        /// </summary>
        private static readonly int ParameterKey_Forward = Animator.StringToHash("Forward");
        private static readonly int ParameterKey_Turn = Animator.StringToHash("Turn");
        private static readonly int ParameterKey_Ground = Animator.StringToHash("OnGround");
        private static readonly int ParameterKey_Crouch = Animator.StringToHash("Crouch");
        private static readonly int ParameterKey_Jump = Animator.StringToHash("Jump");
        private static readonly int ParameterKey_Swim = Animator.StringToHash("Swim");
        private static readonly int ParameterKey_JumpLeg = Animator.StringToHash("JumpLeg");

        private static readonly int ParameterKey_Spin = Animator.StringToHash("Spin");
        private static readonly int ParameterKey_Wave = Animator.StringToHash("Wave");
        private static readonly int ParameterKey_CrossJump = Animator.StringToHash("CrossJump");
        private static readonly int ParameterKey_Dance = Animator.StringToHash("Dance");
        private static readonly int ParameterKey_Capoeira = Animator.StringToHash("Capoeira");
        private static readonly int ParameterKey_Clap = Animator.StringToHash("Clap");
        private static readonly int ParameterKey_Fly = Animator.StringToHash("Fly");


        /// <summary>
        /// Seconds an emote bool stays true before ResetBoolAfterDelay sets it back to false. With
        /// the default of 10, an emote started at t=0 is cleared at t=10 unless a newer emote stops
        /// that coroutine first.
        /// </summary>
        [Header("Settings")]
        [SerializeField] private float _animResetDelay = 10f;

        [Header("Components")]
        [Tooltip("Refer to the attached Character.")]
        [SerializeField] private PlanetPlayerController _playerController;
        [SerializeField] private Custom.PriorityEventService.EventNotifier _externalEventNotifier;
        /// <summary>
        /// Filled at runtime by ValidateComponents when left empty in the Inspector.
        /// </summary>
        [Custom.Editor.InspectorReadOnly]
        [SerializeField] private Animator _localAnimator;
        /// <summary>
        /// Looked up on the controller's local client network object by ValidateComponents when
        /// left empty.
        /// </summary>
        [Custom.Editor.InspectorReadOnly]
        [SerializeField] private FN_ClientNetworkAnimator _clientNetworkAnimator;

        /// <summary>
        /// Hash of the emote whose bool was last set true, or -1 before any emote. The delay
        /// coroutine does not reset this field, so a later different emote still writes false to
        /// the old hash.
        /// </summary>
        private int _currentPlayingAnimationKey = -1;
        /// <summary>
        /// Handle of the pending reset coroutine. It is stopped whenever a new emote starts, so an
        /// older timer cannot switch off the new emote early.
        /// </summary>
        private Coroutine _previousCoroutine = null;

        void Start() {
            InitListeners(true);
        }

        void OnDestroy() {
            InitListeners(false);
        }

        /// <summary>
        /// Removing the handler before adding it keeps it from being registered twice; calling with
        /// false only unsubscribes.
        /// </summary>
        private void InitListeners(bool isAdd) {
            _externalEventNotifier.OnEventNotified -= OnExternalEventNotified;
            if (isAdd) {
                _externalEventNotifier.OnEventNotified += OnExternalEventNotified;
            }
        }

        /// <summary>
        /// Maps event names to emote hashes. Unknown names leave animKey at -1, so the method
        /// returns without touching the animator.
        /// </summary>
        private void OnExternalEventNotified(string eventName, object eventData) {
            if (string.IsNullOrEmpty(eventName)) {
                return;
            }

            int animKey = -1;
            switch (eventName) {
                case "Spin":
                    animKey = ParameterKey_Spin;
                    break;

                case "Wave":
                    animKey = ParameterKey_Wave;
                    break;

                case "CrossJump":
                    animKey = ParameterKey_CrossJump;
                    break;

                case "Capoeira":
                    animKey = ParameterKey_Capoeira;
                    break;

                case "Dance":
                    animKey = ParameterKey_Dance;
                    break;
                case "Clap":
                    animKey = ParameterKey_Clap;
                    break;

                // Fly casts the payload to bool and writes its own parameter directly. Because
                // animKey stays -1, it bypasses the timer and leaves the current emote untouched.
                case "Fly":
                    animKey = -1; // special case
                    bool isFlying = (bool)eventData;
                    SetAnimatorValue(ParameterKey_Fly, isFlying);
                    break;
            }

            if (animKey == -1) {
                return;
            }

            // Switching from Wave to Spin first sets Wave false. Repeating the same emote skips
            // this step and only restarts its timer.
            if (_currentPlayingAnimationKey != -1 && _currentPlayingAnimationKey != animKey) {
                // Reset the old one
                SetAnimatorValue(_currentPlayingAnimationKey, false);
            }

            if (_previousCoroutine != null) {
                StopCoroutine(_previousCoroutine);
            }

            SetAnimatorValue(animKey, true);
            _currentPlayingAnimationKey = animKey;

            // The coroutine captures this emote's hash, so it clears exactly the bool that was set
            // here.
            _previousCoroutine = StartCoroutine(ResetBoolAfterDelay(animKey, _animResetDelay));
        }

        private IEnumerator ResetBoolAfterDelay(int parameterKey, float delay) {
            yield return new WaitForSeconds(delay);
            SetAnimatorValue(parameterKey, false);
        }

        void Update() {
            if (!ValidateComponents()) {
                return;
            }
            UpdateAnimation();
        }

        /// <summary>
        /// Returns false until the controller has a local client network object and an Animator is
        /// available. Once the Animator is found it returns true, whatever the GetComponent lookup
        /// for the network animator yields.
        /// </summary>
        private bool ValidateComponents() {
            if (_playerController == null) {
                return false;
            }
            if (_playerController.LocalClientNetworkObject == null) {
                return false;
            }
            if (_localAnimator == null) {
                _localAnimator = _playerController.GetAnimator();
            }
            if (_localAnimator == null) {
                return false;
            }
            if (_clientNetworkAnimator == null) {
                var _localNetworkObjectGameObject = _playerController.LocalClientNetworkObject.gameObject;
                _clientNetworkAnimator = _localNetworkObjectGameObject.GetComponent<FN_ClientNetworkAnimator>();
            }
            return true;
        }

        private void UpdateAnimation() {
            float deltaTime = Time.deltaTime;

            // Transform movement to character's local space
            Vector3 movementDirection = transform.InverseTransformDirection(_playerController.GetMovementDirection());

            // Sets walking/running animation (use root motion speed along with forward vector)
            float forward = _playerController.useRootMotion && _playerController.GetRootMotionController() ?
                movementDirection.z :
                Mathf.InverseLerp(0.0f, _playerController.GetMaxSpeed(), _playerController.GetSpeed());
            // With root motion enabled and a root motion controller present, forward is the local
            // z of the movement direction. Otherwise it is speed mapped between 0 and max speed:
            // speed 3 of max 6 gives 0.5. The value is damped over 0.1 s.
            SetAnimatorValue(ParameterKey_Forward, forward, 0.1f, deltaTime);

            // Sets rotation animation by the angle between horizontal velocity and forward.
            float turn = Mathf.Atan2(movementDirection.x, movementDirection.z);
            // Atan2(x, z) gives radians in local space: straight ahead is 0, straight right (1, 0)
            // is about 1.57, and straight behind is ±π.
            SetAnimatorValue(ParameterKey_Turn, turn, 0.1f, deltaTime);

            // Sets grounded, jumping and crouching
            SetAnimatorValue(ParameterKey_Ground, _playerController.IsGrounded());
            SetAnimatorValue(ParameterKey_Crouch, _playerController.IsCrouched());
            SetAnimatorValue(ParameterKey_Swim, _playerController.IsSwimming());

            // Sets vertical velocity when the character is movement mode is falling
            if (_playerController.IsFalling()) {
                // Jump is only written while falling, so at other times it keeps the last vertical
                // velocity written.
                SetAnimatorValue(ParameterKey_Jump, _playerController.GetVelocity().y, 0.1f, deltaTime);
            }

            // Jump leg animation trick
            float relativeDirection = (Mathf.Repeat((_localAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime) + 0.2f, 1.0f) < 0.5f ? 1.0f : -1.0f) * forward;
            if (_playerController.IsGrounded()) {
                SetAnimatorValue(ParameterKey_JumpLeg, relativeDirection);
            }
        }

        /// <summary>
        /// Each overload sends the same hash and value to the local Animator and to the network
        /// animator. This float version applies damping time and frame delta to both.
        /// </summary>
        private void SetAnimatorValue(int hashKey, float toValue, float dampValue, float deltaTime) {
            _localAnimator.SetFloat(hashKey, toValue, dampValue, deltaTime);
            _clientNetworkAnimator.SetFloat(hashKey, toValue, dampValue, deltaTime);
        }

        private void SetAnimatorValue(int hashKey, float toValue) {
            _localAnimator.SetFloat(hashKey, toValue);
            _clientNetworkAnimator.SetFloat(hashKey, toValue);
        }

        private void SetAnimatorValue(int hashKey, int toValue) {
            _localAnimator.SetInteger(hashKey, toValue);
            _clientNetworkAnimator.SetInt(hashKey, toValue);
        }

        /// <summary>
        /// Used for ground, crouch, swim, the Fly parameter and the emote bools.
        /// </summary>
        private void SetAnimatorValue(int hashKey, bool toValue) {
            _localAnimator.SetBool(hashKey, toValue);
            _clientNetworkAnimator.SetBool(hashKey, toValue);
        }
    }
}

/*
 * Drives the local planet avatar on top of the ECM2 Character. It takes control, movement-mode,
 * rotation-mode, collider, layer, alpha and mobile-button commands as named events from the
 * external notifier, and it reports landing, jumping, crouching and despawn back through the same
 * notifier. Start clears the local blackboard, subscribes the listeners and then applies physics
 * values and area limits from the planet config on the external blackboard. Each frame it copies
 * its transform onto the bound network object, applies the admin speed toggle when enabled, and
 * sends the avatar back to a reset point if it leaves the allowed box. Trigger callbacks count
 * colliders per detectable object, so each object reports enter and exit once.
 */
using System.Collections;
using System.Collections.Generic;
using Custom.Editor;
using Custom.PriorityEventService;
using DG.Tweening;
using ECM2;
using FishNet;
using CyneRa.Common;
using CyneRa.Common.DataModels;
using CyneRa.Common.InputSystem;
using CyneRa.FishNetModule.Common;
using CyneRa.PlanetCollabScene.ActionDrivenObject;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace CyneRa.PlanetCollabScene.PlanetPlayerControlSystem
{
    public class PlanetPlayerController : Character
    {
        /// <summary>
        /// Detectables that have at least one unfiltered collider inside the trigger. An entry is
        /// added on its first collider's enter and removed on its last collider's exit.
        /// </summary>
        private List<IDetectable> _nearbyDetectableObject = new List<IDetectable>();
        // Number of colliders of each detectable currently inside the trigger.
        private Dictionary<IDetectable, int> _insideColliderCounts = new Dictionary<IDetectable, int>();
        
        #region MyRegion - Components
        
        [Header("Planet Player - Components")]
        [Tooltip("Scriptable data blackboard for caching shared runtime datas - for internal system use.")]
        [SerializeField] private DataBlackboard _localDataBlackBoard;
        [Tooltip("Scriptable event notifier for data communication between external systems.")]
        [SerializeField] private EventNotifier _externalEventNotifier;
        [Tooltip("Scriptable data blackboard for data sharing between external systems.")]
        [SerializeField] private DataBlackboard _externalDataBlackboard;
        /// <summary>
        /// PlanetPlayerInput reads this through MovementEnabled and skips all keyboard and stick
        /// handling while it is false.
        /// </summary>
        [Tooltip("Player Input action use to enable or disable action map")]
        [SerializeField] private bool _movementEnabled;
        
        public bool MovementEnabled => _movementEnabled;
        
        #endregion
        
        #region MyRegion - Settings
        
        [Header("Planet Player - Settings")]
        [InspectorReadOnly]
        [SerializeField] private FN_ClientNetworkObject _boundNetworkObject;
        public FN_ClientNetworkObject LocalClientNetworkObject => _boundNetworkObject;
        
        #endregion

        #region MyRegion - MobileSettings

        [Header("Planet Player - MobileSettings")]
        [InspectorReadOnly]
        [SerializeField] private bool _useMobileControls;
        /// <summary>
        /// When set, PlanetPlayerInput takes its raw value in place of the keyboard axes.
        /// </summary>
        [SerializeField] private TouchJoyStick _leftStick;
        [SerializeField] private Button _jumpButton;
        [SerializeField] private Button _crouchButton;
        /// <summary>
        /// Tracks the mobile crouch toggle, not the character's actual crouch state. The
        /// control-off event resets it to false.
        /// </summary>
        private bool _isCrouching;
        
        public TouchJoyStick LeftStick => _leftStick;
        public Button JumpButton => _jumpButton; 
        public Button CrouchButton => _crouchButton; 

        #endregion
        
        #region MyRegion - ColliderAssets
        
        /// <summary>
        /// Renderer whose materials SetPlayerAlpha fades.
        /// </summary>
        [SerializeField] private Renderer _playerRenderer;

        #endregion

        #region MyRegion - Colliders Settings
        
        [Header("Planet Player - Colliders Settings")]
        [SerializeField] bool _ignoreMeshColliders;
        [SerializeField] bool _ignoreBoxColliders;
        
        #endregion
        
        #region MyRegion - Constraints

        [Header("Planet Player - Constraints")]
        [SerializeField] private bool _enableAdminSetting;
        /// <summary>
        /// When true, x and z must stay within plus or minus their limits and y between Lowest and
        /// Highest. Otherwise the avatar is moved to _resetPosition.
        /// </summary>
        [SerializeField] private bool _enableConstrainExploreArea;
        [SerializeField] private float _constrainExploreAreaX = 250f;
        [SerializeField] private float _constrainExploreAreaZ = 250f;
        [SerializeField] private float _constrainExploreAreaHighest = 250f;
        [SerializeField] private float _constrainExploreAreaLowest = -20f;
        [SerializeField] private Vector3 _resetPosition = new Vector3(0f, 10, 0f);

        #endregion
        
        /// <summary>
        /// Set only through PausePlayer, so it mirrors the last pause request from the
        /// control-toggle event.
        /// </summary>
        public bool IsPlanetAvatarPaused { get; private set; }

        /// <summary>
        /// Pauses or resumes the avatar (its movement too) and records it for IsPlanetAvatarPaused.
        /// </summary>
        private void PausePlayer(bool pause)
        {
            IsPlanetAvatarPaused = pause;
            Pause(pause, true);
        }
        

        #region Init

        /// <summary>
        /// Binds the network object that mirrors this avatar and sets the base camera.
        /// OrientToCamera rotation does nothing while the camera is null.
        /// </summary>
        public void InitComponents(FN_ClientNetworkObject targetNetworkObject, Camera relateCam = null)
        {
            _boundNetworkObject = targetNetworkObject;
            this.camera = relateCam;
        }

        public void OnEnablePlayerInput()
        {
           _movementEnabled = true;
        }

        public void OnDisablePlayerInput()
        {
            _movementEnabled = false;
        }
        
        #endregion

        #region Unity Callbacks

        protected override void Awake()
        {
            base.Awake();
            
            // The same filter also decides which triggers count in OnTriggerEnter and
            // OnTriggerExit. A true result means the collider is ignored.
            characterMovement.colliderFilterCallback = MyColliderFilter;
        }
        
        protected override void Start()
        {
            base.Start();

            // The local blackboard is emptied before listeners are attached and config is read, so
            // data cached earlier does not carry over.
            CleanUpBlackBoard();
            InitListeners(true);
            ValidateSettingByConfig();
        }
        
        private void Update()
        {
            // Sync runs before the area check. A reset made later in this frame sets hasChanged,
            // so it reaches the network object on the next frame.
            SyncTransformToNetwork();
            if (_enableAdminSetting)
            {
                ToggleCreatorMode();
            }
            ValidatePlayerPositionConstraints();
        }
        
        private void OnDestroy()
        {
            // With false, InitListeners only unsubscribes.
            InitListeners(false);

            if (_jumpButton != null)
            {
                _jumpButton.onClick.RemoveAllListeners();
            }
            if (_crouchButton != null)
            {
                _crouchButton.onClick.RemoveAllListeners();
            }
            
            // Passes this GameObject so listeners can tell which avatar went away.
            _externalEventNotifier.NotifyEvent("PlanetCollab_OnLocalPlayerDespawned", gameObject);
        }
        
        protected override void OnTriggerEnter(Collider other)
        {
            // get the base implementation
            base.OnTriggerEnter(other);
            
            IDetectable detectableCo;
            // Looks for the detectable on the collider first, then on its parents, so child
            // colliders of a compound object count toward the same object.
            if (!other.TryGetComponent<IDetectable>(out detectableCo))
            {
                detectableCo = other.GetComponentInParent<IDetectable>();
                if (detectableCo == null)
                {
                    return;
                }
            }
            
            // if we can't find IDetectable, return
            if (!TryGetComponent(out IDetectable detectable))
            {
                return;
            }
            
            if (MyColliderFilter(other))
            {
                return;
            }

            // A missing key reads as 0. For an object with two colliders, the first enter sets the
            // count to 1 and notifies; the second sets it to 2 and returns at the Contains check.
            _insideColliderCounts.TryGetValue(detectableCo, out int count);
            _insideColliderCounts[detectableCo] = count + 1;
            if (_nearbyDetectableObject.Contains(detectableCo))
            {
                return;
            }
            
            _nearbyDetectableObject.Add(detectableCo);
            detectable.OnDetectableObjectEnter(other);
        }
        
        protected override void OnTriggerExit(Collider other)
        {
            // get the base implementation
            base.OnTriggerExit(other);
            
            IDetectable detectableCo;
            if (!other.TryGetComponent<IDetectable>(out detectableCo))
            {
                detectableCo = other.GetComponentInParent<IDetectable>();
                if (detectableCo == null)
                {
                    return;
                }
            }
            
            // if we can't find IDetectable, return
            if (!TryGetComponent(out IDetectable detectable))
            {
                return;
            }
            
            if (MyColliderFilter(other))
            {
                return;
            }
            
            // Only objects recorded on enter produce an exit, so exits for filtered or untracked
            // colliders are dropped; the exit waits for the object's last collider to leave.
            _insideColliderCounts.TryGetValue(detectableCo, out int count);
            // Continuing the two-collider example, the first exit lowers the count from 2 to 1 and
            // returns; the second exit removes the key and sends the single exit notice.
            if (count > 1)
            {
                _insideColliderCounts[detectableCo] = count - 1;
                return;
            }
            _insideColliderCounts.Remove(detectableCo);
            if (!_nearbyDetectableObject.Contains(detectableCo))
            {
                return;
            }
            
            _nearbyDetectableObject.Remove(detectableCo);
            detectable.OnDetectableObjectExit(other);
        }

        #endregion

        #region Listeners
        
        // Initialize Listeners
        private void InitListeners(bool isAdd)
        {
            // Unsubscribing first means repeated calls with true leave exactly one subscription
            // per handler.
            Landed -= HandleOnLandedEvent;
            Jumped -= HandleOnJumpedEvent;
            Crouched -= HandleOnCrouchedEvent;
            UnCrouched -= HandleOnUnCrouchedEvent;
            _externalEventNotifier.OnEventNotified -= OnExternalEventNotified;

            if (isAdd)
            {
                Landed += HandleOnLandedEvent;
                Jumped += HandleOnJumpedEvent;
                Crouched += HandleOnCrouchedEvent;
                UnCrouched += HandleOnUnCrouchedEvent;
                _externalEventNotifier.OnEventNotified += OnExternalEventNotified;
            }
        }

        private void OnExternalEventNotified(string eventName, object eventData)
        {
            if (string.IsNullOrEmpty(eventName))
            {
                return;
            }

            switch (eventName)
            {
                // eventData must be a boxed bool. False pauses the avatar, blocks input and forces
                // an uncrouch so the mobile crouch toggle starts from standing next time. True
                // unpauses and re-enables input.
                case "PlanetCollab_OnTogglePlayerControl":
                    bool isShow = (bool)eventData;
                    PausePlayer(!isShow);
                    if (isShow)
                    {
                        OnEnablePlayerInput();
                    }
                    else
                    {
                        OnDisablePlayerInput();
                        _isCrouching = false;
                        UnCrouch();
                    }
                    break;
                case "PlanetPlayerController_SetMovementMode":
                    OnSetMovementMode((PlanetPlayerControllerSetting)eventData);
                    break;
                case "PlanetPlayerController_SetRotationMode":
                    OnSetRotationMode((PlanetPlayerControllerSetting)eventData);
                    break;
                case "PlanetPlayerController_IgnoreMeshColliders":
                    // The flag is read by MyColliderFilter on every query, so the change applies
                    // to both movement collisions and later trigger events.
                    bool doIgnoreMeshColliders = (bool)eventData;
                    _ignoreMeshColliders = doIgnoreMeshColliders;
                    break;
                case "PlanetPlayerController_IgnoreBoxColliders":
                    bool doIgnoreBoxColliders = (bool)eventData;
                    _ignoreBoxColliders = doIgnoreBoxColliders;
                    break;
                case "PlanetPlayerController_SetPlayerAlpha":
                    float newAlpha = (float)eventData;
                    SetPlayerAlpha(newAlpha);
                    break;
                case "PlanetPlayerController_SetLayerMask":
                    // The data must be a boxed (LayerMask, bool) tuple. Any other type gives null
                    // and is logged instead of applied.
                    var allowData = eventData as (LayerMask layer, bool isAllow)?;
                    if (allowData == null)
                    {
                        Debug.LogError($"PlanetPlayerController_SetLayerMask fail to receive data");
                        break;
                    }
                    
                    if (allowData.Value.isAllow)
                    {
                        // Allowing adds the given layer bits and denying clears them. For example,
                        // mask 0111 with layer 0100 denied becomes 0011.
                        characterMovement.collisionLayers |= allowData.Value.layer;
                    }
                    else
                    {
                        characterMovement.collisionLayers &= ~allowData.Value.layer;
                    }
                    break;
                    
                case "PlanetPlayerController_SetJoyStickReference":
                    // The stick, jump button and crouch button replace the current ones. The
                    // camera in the tuple is not stored here.
                    var setJoystickData = eventData as (PlanetTouchJoyStick leftStick, Button jumpButton, Button crouchButton, Camera mainCamera)?;
                    if (setJoystickData == null)
                    {
                        Debug.LogError($"PlanetPlayerController_SetJoyStickReference fail to receive data");
                        break;
                    }

                    _leftStick = setJoystickData.Value.leftStick;
                    _jumpButton = setJoystickData.Value.jumpButton;
                    _crouchButton = setJoystickData.Value.crouchButton;
                    
                    // Existing listeners are cleared before adding, so repeated events leave one
                    // handler per button.
                    _jumpButton.onClick.RemoveAllListeners();
                    _crouchButton.onClick.RemoveAllListeners();
                    _jumpButton.onClick.AddListener(OnJumpPressed);
                    _crouchButton.onClick.AddListener(OnCrouchPressed);
                    break;
            }
        }

        /// <summary>
        /// A UI button click gives no release, so the jump is held for 0.1 seconds and then stopped
        /// by the coroutine.
        /// </summary>
        private void OnJumpPressed()
        {
            Jump();
            
            StartCoroutine(ReleaseJumpAfterDelay(0.1f));
        }
        /// <summary>
        /// Each press flips between Crouch and UnCrouch, starting with Crouch while _isCrouching is
        /// false.
        /// </summary>
        private void OnCrouchPressed()
        {
            if (_isCrouching)
            {
                UnCrouch();
            }
            else
            {
                Crouch();
            }
            
            _isCrouching = !_isCrouching;
        }
        IEnumerator ReleaseJumpAfterDelay(float delay)
        {
            yield return new WaitForSeconds(delay);
            StopJumping();
        }

        private void SetPlayerAlpha(float alpha)
        {
            // Renderer.materials hands back this renderer's own material instances, so only this
            // avatar fades. Materials without a _Color property are left unchanged.
            foreach (var material in _playerRenderer.materials)
            {
                if (material.HasProperty("_Color"))
                {
                    var color = material.color;
                    color.a = alpha;
                    material.color = color;
                }
            }
        }
        
        /// <summary>
        /// A null setting or a mode equal to the current one is ignored, so SetMovementMode is only
        /// called on an actual change.
        /// </summary>
        private void OnSetMovementMode(PlanetPlayerControllerSetting eventData)
        {
            if (eventData == null)
            {
                return;
            }

            if (movementMode == eventData.movementMode)
            {
                return;
            }
            
            SetMovementMode(eventData.movementMode);
        }
        
        /// <summary>
        /// Like OnSetMovementMode, this only calls SetRotationMode when the requested mode differs.
        /// </summary>
        private void OnSetRotationMode(PlanetPlayerControllerSetting eventData)
        {
            if (eventData == null)
            {
                return;
            }

            if (rotationMode == eventData.rotationMode)
            {
                return;
            }
            
            SetRotationMode(eventData.rotationMode);
        }

        #endregion

        #region HelperMethods
        
        private void CleanUpBlackBoard()
        {
            if (_localDataBlackBoard == null)
            {
                return;
            }
            
            // An empty blackboard is left as it is; otherwise every entry is removed.
            if (_localDataBlackBoard.GetTotalDataCount == 0)
            {
                return;
            }
            
            _localDataBlackBoard.RemoveAll();
        }
        
        /// <summary>
        /// Returns true for colliders to ignore. Mesh and box colliders are skipped only while
        /// their matching flag is set.
        /// </summary>
        private bool MyColliderFilter(Collider collider)
        {
            if (_ignoreMeshColliders && collider is MeshCollider)
            {
                return true;
            }

            if (_ignoreBoxColliders && collider is BoxCollider)
            {
                return true;
            }

            return false;
        }
        
        private void SyncTransformToNetwork()
        {
            // Unity sets hasChanged on any transform change. Clearing it below means the copy runs
            // again only after a new move, and it is cleared even when no network object is bound.
            if (transform.hasChanged == false)
            {
                return;
            }

            if (_boundNetworkObject != null)
            {
                _boundNetworkObject.transform.position = transform.position;
                _boundNetworkObject.transform.rotation = transform.rotation;
                _boundNetworkObject.transform.localScale = transform.localScale;
            }
            
            transform.hasChanged = false;
        }
        
        /// <summary>
        /// Leaves the ECM2 rotation modes as they are, except that orienting to the camera leaves
        /// flying out of the braking check and skips rotation when no camera is set.
        /// </summary>
        protected override void UpdateRotation(float deltaTime)
        {
            // Skip if we shouldn't rotate
            if (rotationMode != RotationMode.None)
            {
                // Character is braking ?
                bool isBraking = IsWalking() || IsFalling() || IsFlying();

                switch (rotationMode)
                {
                    case RotationMode.OrientToMovement:
                        RotateTowards(GetMovementDirection(), deltaTime, isBraking);
                        break;

                    case RotationMode.OrientToCamera:
                        // Character rotate with camera if set
                        if (camera != null)
                        {
                            isBraking = IsWalking() || IsFalling();
                            RotateTowards(cameraTransform.forward, deltaTime, isBraking);
                        }

                        break;

                    case RotationMode.RootMotionRotation:
                        RotateWithRootMotion();
                        break;

                    case RotationMode.Custom:
                        CustomRotationMode(deltaTime);
                        break;
                }
            }
        }
        #endregion

        private void ValidateSettingByConfig()
        {
            // Without a config entry, the inspector values stay in effect.
            if (!_externalDataBlackboard.TryGetData("PlanetCollab_CurrentPlanetConfigSettings", 
                    out var setting))
            {
                return;
            }

            var settingCasted = setting as PlanetCollabConfigSettings;
            // The config overwrites gravity, jump, walk speed, mass, physics interaction, the
            // admin flag and all area limits.
            gravity = new Vector3(settingCasted.PlayerControl_Gravity_x, 
                settingCasted.PlayerControl_Gravity_y,
                settingCasted.PlayerControl_Gravity_z);
            gravityScale = settingCasted.PlayerControl_GravityScale;
            jumpMaxCount = settingCasted.PlayerControl_JumpMaxCount;
            jumpImpulse = settingCasted.PlayerControl_JumpImpulse;
            maxWalkSpeed = settingCasted.PlayerControl_MaxWalkSpeed;
            mass = settingCasted.PlayerControl_PlayerMass;
            enablePhysicsInteraction = settingCasted.PlayerControl_EnablePhysicsInteraction;
            
            _enableAdminSetting = settingCasted.PlayerControl_EnableAdminSetting;
            
            _enableConstrainExploreArea = settingCasted.PlayerControl_ConstrainExploreArea;
            _constrainExploreAreaX = settingCasted.PlayerControl_ConstrainExploreAreaX;
            _constrainExploreAreaZ = settingCasted.PlayerControl_ConstrainExploreAreaZ;
            _constrainExploreAreaHighest = settingCasted.PlayerControl_ConstrainExploreAreaHighest;
            _constrainExploreAreaLowest = settingCasted.PlayerControl_ConstrainExploreAreaLowest;
            _resetPosition = settingCasted.PlayerControl_ResetPosition.ToVec3();
        }
        private void HandleOnLandedEvent(Vector3 landingVelocity)
        {
            _externalEventNotifier.NotifyEvent("PlanetCollab_OnLocalPlayerLanded", ( transform, landingVelocity));
        }
        private void HandleOnJumpedEvent()
        {
            _externalEventNotifier.NotifyEvent("PlanetCollab_OnLocalPlayerJumped", transform);
        }
        private void HandleOnCrouchedEvent()
        {
            _externalEventNotifier.NotifyEvent("PlanetCollab_OnLocalPlayerCrouched", transform);
        }
        private void HandleOnUnCrouchedEvent()
        {
            _externalEventNotifier.NotifyEvent("PlanetCollab_OnLocalPlayerUnCrouched", transform);
        }
        private void ToggleCreatorMode()
        {
            // Acts only on the press and release frames of Left Shift. Holding it keeps the
            // boosted values; releasing sets fixed values rather than the ones loaded from config.
            if (Input.GetKeyDown(KeyCode.LeftShift))
            {
                maxWalkSpeed = 500f;
                maxAcceleration = 200f;
                brakingDeceleration = 200f;
                jumpMaxCount = 100;
                jumpImpulse = 30f;
                maxFlySpeed = 100f;
                gravityScale = 1f;
            }
            else if (Input.GetKeyUp(KeyCode.LeftShift))
            {
                maxWalkSpeed = 10f;
                maxAcceleration = 20f;
                brakingDeceleration = 20f;
                jumpMaxCount = 1;
                jumpImpulse = 30f;
                maxFlySpeed = 10f;
                gravityScale = 5f;
            }
        }

        private void ValidatePlayerPositionConstraints()
        {
            if (!_enableConstrainExploreArea)
            {
                return;
            }

            // With X = 250, an x of 260 or -251 sends the avatar to _resetPosition. The later
            // checks then test the reset position.
            if (transform.position.x < -_constrainExploreAreaX || transform.position.x > _constrainExploreAreaX)
            {
                transform.position = _resetPosition;
            }

            if (transform.position.y < _constrainExploreAreaLowest || transform.position.y > _constrainExploreAreaHighest)
            {
                transform.position = _resetPosition;
            }

            if (transform.position.z < -_constrainExploreAreaZ || transform.position.z > _constrainExploreAreaZ)
            {
                transform.position = _resetPosition;
            }
        }
    }    
}

/*
 * Spawns, registers and removes player character objects for the planet scene by reacting to two
 * event streams. A spawn request from the external notifier either builds an offline character at
 * once or asks the network layer to spawn an object tagged LocalPlayerObjectId. When the FishNet
 * client notifier reports that such an object has spawned, the prefab becomes a controllable
 * character if this client owns the object, or a stripped visual copy parented under the network
 * object if not. Both network paths set transform and animator sync from the object's LocalData,
 * publish references on the shared data blackboard, and record the object in an owner-id
 * dictionary there. Despawn events destroy the character and network object and clear the tracked
 * local player.
 */
using System.Collections.Generic;
using FishNet.Object;
using CyneRa.FishNetModule.Common;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.PlanetPlayerControlSystem {
    public class PlanetPlayerSpawnManager : PlanetCollabEventBehaviour {
        /// <summary>
        /// Written into objectId on spawn requests and compared on FishNet spawn and despawn
        /// events. Only objects carrying this tag are handled here, whether this client owns them
        /// or not.
        /// </summary>
        public const string LocalPlayerObjectId = "LocalPlayerObjectId";

        [Header("Settings")]
        [SerializeField] private int _defaultAnimatorSyncRate = 8;

        [Header("Components")]
        [SerializeField] private GameObject _playerCharPrefab;
        [Tooltip("Will be removed and use other way to initalize it")]
        [SerializeField] private Camera m_camera;
        [Tooltip("Refer to the ClientExternalEventNotifier")]
        [SerializeField] private Custom.PriorityEventService.EventNotifier _fishNetClientEventNotifier;

        [Header("Runtime Datas")]
        [Custom.Editor.InspectorReadOnly]
        [SerializeField] private FN_ClientNetworkObject _localPlayerNetworkObject;
        [Custom.Editor.InspectorReadOnly]
        [SerializeField] private PlanetPlayerController _localPlayerController;

        /// <summary>
        /// Publishes the prefab's first SkinnedMeshRenderer on the blackboard under a
        /// scale-reference key. Nothing is added if the prefab or the renderer is missing.
        /// </summary>
        private void Start() {
            if (_playerCharPrefab != null) {
                SkinnedMeshRenderer _skinnedMeshRenderer = _playerCharPrefab.GetComponentInChildren<SkinnedMeshRenderer>();
                if (_skinnedMeshRenderer != null) {
                    _externalDataBlackboard.TryAddData("PlanetCollab_ScaleReferenceObjectRenderer", _skinnedMeshRenderer);
                }
            }
        }

        /// <summary>
        /// Adds the FishNet client notifier to the base subscriptions. Removing before adding
        /// leaves a single registration after repeated calls.
        /// </summary>
        protected override void InitListeners(bool isAdd) {
            base.InitListeners(isAdd);
            _fishNetClientEventNotifier.OnEventNotified -= OnFishNetClientEventListener;
            if (isAdd) {
                _fishNetClientEventNotifier.OnEventNotified += OnFishNetClientEventListener;
            }
        }

        protected override void OnExternalEventListener(string eventName, object eventData) {
            base.OnExternalEventListener(eventName, eventData);
            switch (eventName) {
                case "PlanetCollab_TrySpawnLocalPlayer":
                    // The payload is cast directly, so a payload of another type throws
                    // InvalidCastException.
                    TryRequestPlayerNetworkTransform((PlanetCollabPlayerSpawnRequest)eventData);
                    break;
                case "PlanetCollab_TryDespawnLocalPlayer":
                    // Only the tracked local player is despawned; if none has spawned yet the
                    // field is null and the call does nothing.
                    TryDespawnPlayerObjects(_localPlayerNetworkObject);
                    break;
            }
        }

        private void OnFishNetClientEventListener(string eventName, object eventData) {
            switch (eventName) {
                case "FN_Event_OnNetworkObjectSpawned":
                    HandleNetworkCharacterSpawn((FN_ClientNetworkObject)eventData);
                    break;
                case "FN_Event_OnNetworkObjectDeSpawned":
                    HandleNetworkCharacterDespawn((FN_ClientNetworkObject)eventData);
                    break;
            }
        }

        /// <summary>
        /// The network object's GameObject is destroyed whenever the argument is non-null. The
        /// owned character is a separate child of this manager, so it is destroyed explicitly, and
        /// only when the argument is the tracked local player. Non-owned characters are children of
        /// their network object and go with it.
        /// </summary>
        private void TryDespawnPlayerObjects(FN_ClientNetworkObject despawnedNetworkObject) {
            if (despawnedNetworkObject == null) {
                return;
            }
            if (_localPlayerNetworkObject == despawnedNetworkObject && _localPlayerController != null) {
                Destroy(_localPlayerController.gameObject);
            }
            // Tracking is cleared after the destroy call so the local-player check above still
            // matches.
            if (_localPlayerNetworkObject == despawnedNetworkObject) {
                _localPlayerNetworkObject = null;
                _localPlayerController = null;
            }
            Destroy(despawnedNetworkObject.gameObject);
        }

        /// <summary>
        /// Offline requests skip networking entirely. Online requests only describe the object: a
        /// fresh GUID as uniqueId, the LocalPlayerObjectId tag, and both sync flags on. The
        /// character itself is created later, when the FishNet spawned event reaches
        /// HandleNetworkCharacterSpawn.
        /// </summary>
        private void TryRequestPlayerNetworkTransform(PlanetCollabPlayerSpawnRequest newRequest) {
            if (newRequest == null) {
                return;
            }

            if (newRequest.isOffline) {
                SpawnOfflineCharacter();
                return;
            }

            var _networkObjectData = new FN_ClientNetworkObjectData {
                uniqueId = System.Guid.NewGuid().ToString(),
                objectId = LocalPlayerObjectId,
                syncAnimator = true,
                syncTransform = true,
                position = newRequest.position,
                rotation = newRequest.rotation,
                scale = newRequest.scale,
            };
            _externalEventNotifier.NotifyEvent("PlanetCollab_TrySpawnFishNetObject", _networkObjectData);
        }

        /// <summary>
        /// Ignores null objects, missing LocalData, and empty or foreign objectIds, then uses
        /// IsOwner to choose between the local and remote build.
        /// </summary>
        private void HandleNetworkCharacterSpawn(FN_ClientNetworkObject spawnedNetworkObject) {
            if (spawnedNetworkObject == null) {
                return;
            }
            if (spawnedNetworkObject.LocalData == null) {
                return;
            }
            if (string.IsNullOrEmpty(spawnedNetworkObject.LocalData.objectId)) {
                return;
            }
            if (spawnedNetworkObject.LocalData.objectId != LocalPlayerObjectId) {
                return;
            }
            SpawnLocalCharacter(spawnedNetworkObject, spawnedNetworkObject.IsOwner);
        }

        /// <summary>
        /// No empty-string check is needed here, because an empty objectId fails the equality test
        /// anyway.
        /// </summary>
        private void HandleNetworkCharacterDespawn(FN_ClientNetworkObject despawnedNetworkObject) {
            if (despawnedNetworkObject == null) {
                return;
            }
            if (despawnedNetworkObject.LocalData == null) {
                return;
            }
            if (despawnedNetworkObject.LocalData.objectId != LocalPlayerObjectId) {
                return;
            }
            TryDespawnPlayerObjects(despawnedNetworkObject);
        }

        private void SpawnLocalCharacter(FN_ClientNetworkObject targetNetworkObject, bool isOwner) {
            if (isOwner) {
                // The owned character spawns at the LocalData position and rotation under this
                // manager. The network object is also moved under this manager, so the two are
                // siblings rather than parent and child.
                GameObject _instantiatedChar = Instantiate(_playerCharPrefab, targetNetworkObject.LocalData.position, targetNetworkObject.LocalData.rotation, transform);
                targetNetworkObject.transform.parent = this.transform;

                PlanetPlayerController _planetPlayerController = _instantiatedChar.GetComponent<PlanetPlayerController>();
                // The controller receives the network object and camera. PlanetRemotePlayer is
                // then removed because it belongs only on other players' copies.
                _planetPlayerController.InitComponents(targetNetworkObject, m_camera);
                Destroy(_instantiatedChar.GetComponent<PlanetRemotePlayer>());

                _localPlayerNetworkObject = targetNetworkObject;
                _localPlayerController = _planetPlayerController;

                // Networked data
                HandleCharacterTransform(targetNetworkObject);
                HandlesCharacterAnimator(targetNetworkObject, _instantiatedChar);

                _externalDataBlackboard.TryAddData("PlanetCollab_LocalPlayerNetworkObject", targetNetworkObject);
                _externalDataBlackboard.TryAddData("PlanetCollab_LocalPlayerController", _planetPlayerController);
                // The owned object and controller are published on the blackboard before other
                // systems hear about the spawn.
                _externalEventNotifier.NotifyEvent("PlanetCollab_OnLocalPlayerSpawned", _instantiatedChar);
            }
            else {
                // The remote copy starts at the origin and is then parented under the network
                // object with zeroed local position and rotation and unit scale, so it follows
                // that object's transform. Control, animation-driving, movement, root motion,
                // input, rigidbody and collider components are destroyed, leaving a visual copy
                // that keeps its PlanetRemotePlayer.
                GameObject _instantiatedChar = Instantiate(_playerCharPrefab, Vector3.zero, Quaternion.identity);
                _instantiatedChar.transform.parent = targetNetworkObject.transform;
                _instantiatedChar.transform.localPosition = Vector3.zero;
                _instantiatedChar.transform.localRotation = Quaternion.identity;
                _instantiatedChar.transform.localScale = Vector3.one;

                PlanetPlayerController _planetPlayerController = _instantiatedChar.GetComponent<PlanetPlayerController>();
                PlanetAnimationController _playerAnimationController = _instantiatedChar.GetComponentInChildren<PlanetAnimationController>();
                ECM2.CharacterMovement _characterMovement = _instantiatedChar.GetComponent<ECM2.CharacterMovement>();
                ECM2.RootMotionController _rootMotionController = _instantiatedChar.GetComponentInChildren<ECM2.RootMotionController>();
                PlanetPlayerInput _playerInput = _instantiatedChar.GetComponentInChildren<PlanetPlayerInput>();
                Rigidbody _rigidbody = _instantiatedChar.GetComponent<Rigidbody>();
                CapsuleCollider _capsuleCollider = _instantiatedChar.GetComponent<CapsuleCollider>();
                Destroy(_planetPlayerController);
                Destroy(_playerAnimationController);
                Destroy(_characterMovement);
                Destroy(_rootMotionController);
                Destroy(_playerInput.gameObject);
                Destroy(_rigidbody);
                Destroy(_capsuleCollider);

                // Networked data
                HandleCharacterTransform(targetNetworkObject);
                HandlesCharacterAnimator(targetNetworkObject, _instantiatedChar);

                // Each remote network object gets a blackboard handler wired to this manager's
                // notifier, blackboard and that object.
                targetNetworkObject.gameObject.AddComponent<CyneRa.PlanetCollabScene.UI.PlanetCollab_InSceneFishNetShareDataBlackboardHandler>()
                    .SetInSceneFishNetShareDataBlackboardHandlerData(
                        _externalEventNotifier,
                        _externalDataBlackboard,
                        targetNetworkObject
                        );

                _externalEventNotifier.NotifyEvent("PlanetCollab_OnOtherPlayerSpawned", targetNetworkObject.gameObject);
            }

            // Gather active player objects, keyed by owner id
            Dictionary<int, FN_ClientNetworkObject> _registeredNetworkObjects = null;
            // Reuses the dictionary already on the blackboard, or creates one. Entries are keyed
            // by OwnerId, so a second spawn for owner 5 replaces the first. A loaded dictionary is
            // the same instance, so the write-back below stores that same instance.
            if (!_externalDataBlackboard.TryGetData("PlanetCollab_GameRoom_ActivePlayerObjects", out object _loadedRegisteredNetworkObjects)) {
                _registeredNetworkObjects = new Dictionary<int, FN_ClientNetworkObject>();
            }
            else {
                _registeredNetworkObjects = (Dictionary<int, FN_ClientNetworkObject>)_loadedRegisteredNetworkObjects;
            }
            if (!_registeredNetworkObjects.ContainsKey(targetNetworkObject.OwnerId)) {
                _registeredNetworkObjects.Add(targetNetworkObject.OwnerId, targetNetworkObject);
            }
            else {
                _registeredNetworkObjects[targetNetworkObject.OwnerId] = targetNetworkObject;
            }
            _externalDataBlackboard.TryAddData("PlanetCollab_GameRoom_ActivePlayerObjects", _registeredNetworkObjects);
        }

        /// <summary>
        /// The offline character is placed at this manager's position as its child, and
        /// InitComponents receives null for the network object. Only the controller is published,
        /// and _localPlayerNetworkObject stays unset, so a despawn request has nothing to act on.
        /// </summary>
        private void SpawnOfflineCharacter() {
            GameObject _instantiatedChar = Instantiate(_playerCharPrefab, transform.position, Quaternion.identity);
            _instantiatedChar.transform.parent = this.transform;

            PlanetPlayerController _planetPlayerController = _instantiatedChar.GetComponent<PlanetPlayerController>();
            _planetPlayerController.InitComponents(null, m_camera);

            _externalDataBlackboard.TryAddData("PlanetCollab_LocalPlayerController", _planetPlayerController);
            _externalEventNotifier.NotifyEvent("PlanetCollab_OnLocalPlayerSpawned", _instantiatedChar);
        }

        /// <summary>
        /// NetworkTransform is enabled only when LocalData asks for transform sync; an object
        /// without that component is left as is.
        /// </summary>
        private void HandleCharacterTransform(FN_ClientNetworkObject spawnedNetworkObject) {
            FishNet.Component.Transforming.NetworkTransform _characterNetworkTransform = spawnedNetworkObject.GetComponent<FishNet.Component.Transforming.NetworkTransform>();
            if (_characterNetworkTransform != null) {
                _characterNetworkTransform.enabled = spawnedNetworkObject.LocalData.syncTransform;
            }
        }

        /// <summary>
        /// Binds the character's first child Animator to the object's network animator and applies
        /// the default sync rate. A null object or LocalData, syncAnimator off, or a missing
        /// component returns early and leaves the network animator unbound.
        /// </summary>
        private void HandlesCharacterAnimator(FN_ClientNetworkObject spawnedNetworkObject, GameObject playerCharacterObject) {
            if (spawnedNetworkObject == null) {
                return;
            }
            if (spawnedNetworkObject.LocalData == null) {
                return;
            }
            if (!spawnedNetworkObject.LocalData.syncAnimator) {
                return;
            }
            FN_ClientNetworkAnimator _networkAnimator = spawnedNetworkObject.GetComponent<FN_ClientNetworkAnimator>();
            if (_networkAnimator == null) {
                return;
            }
            Animator _targetAnimator = playerCharacterObject.GetComponentInChildren<Animator>();
            if (_targetAnimator == null) {
                return;
            }
            _networkAnimator.SetAnimator(_targetAnimator);
            _networkAnimator.SetSyncRate(_defaultAnimatorSyncRate);
        }
    }
}

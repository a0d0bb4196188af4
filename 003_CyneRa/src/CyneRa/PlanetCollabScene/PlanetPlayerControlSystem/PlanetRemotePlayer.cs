/*
 * Sits on another player's visual character, which the spawn manager parents under that player's
 * network object. Start caches the parent's FN_ClientNetworkObject and requests a join particle at
 * the character's position. Update retries, once per frame, looking up the owner's
 * GameRoomPlayerInfo in the blackboard's active-player dictionary until the lookup succeeds. On
 * destroy it requests a leave particle and announces the despawn with this GameObject and whatever
 * player info was loaded, which may still be unset.
 */
using System.Collections.Generic;
using CyneRa.FishNetModule.Common;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.PlanetPlayerControlSystem {
    public class PlanetRemotePlayer : MonoBehaviour {
        [Header("Components")]
        [Tooltip("Scriptable event notifier for data communication between external systems.")]
        [SerializeField] private Custom.PriorityEventService.EventNotifier _externalEventNotifier;
        [Tooltip("Scriptable data blackboard for data sharing between external systems.")]
        [SerializeField] private Custom.PriorityEventService.DataBlackboard _externalDataBlackboard;

        [Header("Runtime Datas")]
        [Custom.Editor.InspectorReadOnly]
        [SerializeField] private FN_ClientNetworkObject _localNetworkObject;
        [Custom.Editor.InspectorReadOnly]
        [SerializeField] private GameRoomPlayerInfo _localGamePlayerInfo;
        [Custom.Editor.InspectorReadOnly]
        [SerializeField] private bool _isLoaded;

        void Start() {
            // Relies on having a parent, because the network object is read from transform.parent.
            _localNetworkObject = transform.parent.GetComponent<FN_ClientNetworkObject>();
            _externalEventNotifier.NotifyEvent("RequestToSpawnParticle", new CyneRa.PlanetCollabScene.PlanetParticleSystem.ParticleGenerateRequest {
                requestId = System.Guid.NewGuid().ToString(),
                particleName = "ParticleName_PlayerJoinPlanet",
                position = new Vector3(transform.position.x, transform.position.y, transform.position.z),
                rotation = Quaternion.identity,
            });
        }

        void Update() {
            // Once the info has loaded, polling stops and the info is never refreshed.
            if (_isLoaded) {
                return;
            }
            _isLoaded = LoadRemotePlayerInfo(_localNetworkObject);
        }

        void OnDestroy() {
            _externalEventNotifier.NotifyEvent("RequestToSpawnParticle", new CyneRa.PlanetCollabScene.PlanetParticleSystem.ParticleGenerateRequest {
                requestId = System.Guid.NewGuid().ToString(),
                particleName = "ParticleName_PlayerLeavePlanet",
                position = new Vector3(transform.position.x, transform.position.y, transform.position.z),
                rotation = Quaternion.identity,
            });
            // #GameRoomFishNetIntegration: Player Exit, do game room stuff
            _externalEventNotifier.NotifyEvent("PlanetCollab_OnOtherPlayerDespawned", (gameObject, _localGamePlayerInfo));
        }

        /// <summary>
        /// Returns false, which makes Update try again next frame, when there is no object, no
        /// dictionary on the blackboard, a null dictionary, or no entry for the owner id. Returns
        /// true once the owner's entry is copied.
        /// </summary>
        private bool LoadRemotePlayerInfo(FN_ClientNetworkObject remotePlayerObject) {
            if (remotePlayerObject == null) {
                return false;
            }

            if (!_externalDataBlackboard.TryGetData("PlanetCollab_GameRoom_ActivePlayerList", out var _loadedDictObj)) {
                return false;
            }
            Dictionary<int, GameRoomPlayerInfo> _activePlayerList = (Dictionary<int, GameRoomPlayerInfo>)_loadedDictObj;
            if (_activePlayerList == null) {
                return false;
            }

            if (!_activePlayerList.ContainsKey(remotePlayerObject.OwnerId)) {
                return false;
            }

            _localGamePlayerInfo = _activePlayerList[remotePlayerObject.OwnerId];
            return true;
        }
    }
}

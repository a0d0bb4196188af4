/*
 * Moves this client's own networked object back and forth between random points on the ground
 * plane. An event notifier reports spawns and despawns. The handler adopts the first spawned
 * object this client owns and drops it again when that same object despawns. While an object is
 * held, each Update moves it from the start point to the target over `_movementDuration` seconds.
 * When it comes within 0.1 units of the target, it snaps onto the target and picks a new random
 * target.
 */
using Custom.PriorityEventService;
using Custom.Editor;

using FishNet;
using FishNet.Object;
using FishNet.Connection;
using FishNet.Managing.Client;
using FishNet.Managing;

using System;

using UnityEngine;

using CyneRa.FishNetModule.Common;

namespace CyneRa.FishNetModule.Client.Demo
{
    public class FN_AutoClient : MonoBehaviour
    {
        // --------------------[Inspector Properties]

        #region Inspector Editor Properties

        [Header("Components")]
        [SerializeField] private EventNotifier _externalEventNotifier;

        /// <summary>
        /// Used as the divisor of elapsed time, so with 2.0 seconds and 0.5 seconds elapsed the
        /// object sits a quarter of the way along its current leg.
        /// </summary>
        [Header("Settings")]
        [Tooltip("Time it takes to reach the target.")]
        [SerializeField] private float _movementDuration = 2.0f;
        /// <summary>
        /// x is the lower bound and y the upper bound, used for both the X and Z of each new
        /// destination.
        /// </summary>
        [SerializeField] private Vector2 _randomRange = new Vector2(-10, 10);

        [Header("Runtime")]
        [InspectorReadOnly][SerializeField] private Vector3 _targetPosition;
        [InspectorReadOnly][SerializeField] private Vector3 _startPosition;
        /// <summary>
        /// Seconds since the current leg began; reset to zero on each arrival.
        /// </summary>
        [InspectorReadOnly][SerializeField] private float _elapsedTime;
        /// <summary>
        /// Null until a spawned object owned by this client is reported; cleared again when that
        /// object despawns.
        /// </summary>
        [InspectorReadOnly][SerializeField] private FN_ClientNetworkObject _targetNetworkObject;

        #endregion

        // --------------------[Unity Injections]

        #region Unity Native Methods

        private void Awake()
        {
            // The listener is registered in Awake so a spawn event can set the target before
            // movement is needed.
            InitClientSideEventListeners(true);
        }

        private void OnDestroy()
        {
            InitClientSideEventListeners(false);
        }

        private void Update()
        {
            PerformRandomMovement();
        }

        #endregion

        // --------------------[Private Methods]

        #region Client Movements 

        private void PerformRandomMovement()
        {
            // Movement runs only for an object this client owns and that has finished client
            // initialization; other objects are left untouched.
            if (_targetNetworkObject == null) { return; }       
            if (_targetNetworkObject.IsOwner == false) { return; }
            if (_targetNetworkObject.IsClientInitialized == false) { return; }

            // Right after adoption the start and target both equal the spawn position, so the
            // first Update counts as arrived and picks the first random destination.
            if (HasReachedDestination())
            {
                _elapsedTime = 0.0f;
                // Snaps away the leftover gap of up to 0.1 units before the next leg starts.
                _targetNetworkObject.transform.position = _targetPosition;
                _startPosition = _targetPosition;
                _targetPosition = GetRandomDestination2D(Vector3.up, _randomRange);
            }

            _elapsedTime += Time.deltaTime;

            // Clamp01 holds the factor at 1 once the elapsed time passes the duration, so the
            // object stays on the target until the arrival check fires.
            float lerpFactor = Mathf.Clamp01(_elapsedTime / _movementDuration);
            _targetNetworkObject.transform.position = Vector3.Lerp(_startPosition, _targetPosition, lerpFactor);
        }

        private bool HasReachedDestination()
        {
            // Arrival tolerance is 0.1 world units, measured in 3D.
            if (Vector3.Distance(_targetPosition, _targetNetworkObject.transform.position) > 0.1f)
            {
                return false;
            }
            return true;
        }

        private Vector3 GetRandomDestination2D(Vector3 center, Vector2 range)
        {
            float randomX = UnityEngine.Random.Range(range.x, range.y);
            float randomZ = UnityEngine.Random.Range(range.x, range.y);
            // Y is always 0, so every destination lies on the XZ plane within `_randomRange`.
            return new Vector3(randomX, 0, randomZ);
        }

        #endregion

        // --------------------[Event Service]

        #region Event Service 

        private void InitClientSideEventListeners(bool isAdd)
        {
            // Removing the handler first means a second call with true never attaches it twice,
            // and a call with false only detaches it.
            _externalEventNotifier.OnEventNotified -= OnExternalEventNotified;

            if (isAdd == false) { return; }
            _externalEventNotifier.OnEventNotified += OnExternalEventNotified;
        }

        private void OnExternalEventNotified(string key, object eventData)
        {
            if (string.IsNullOrEmpty(key)) { return; }

            switch (key)
            {
                case FN_Event_Common.FN_Event_OnNetworkObjectSpawned:

                    // Only the first owned spawn is adopted; later spawns are ignored while an
                    // object is still being moved.
                    if (_targetNetworkObject != null) { return; }
                    FN_ClientNetworkObject spawnedObject = eventData as FN_ClientNetworkObject;

                    if (spawnedObject == null) { return; }
                    if (spawnedObject.IsOwner == false) { return; }
                    
                    _targetNetworkObject = spawnedObject;
                    // Start and target are set to the current position so the next Update treats
                    // the object as arrived and chooses a fresh destination.
                    _startPosition = _targetNetworkObject.transform.position;
                    _targetPosition = _targetNetworkObject.transform.position;

                    break;

                case FN_Event_Common.FN_Event_OnNetworkObjectDeSpawned:

                    FN_ClientNetworkObject deSpawnedObject = (FN_ClientNetworkObject)eventData;

                    // Despawns of other objects are ignored; only the object being moved is
                    // released.
                    if (_targetNetworkObject != deSpawnedObject) { return; }
                    _targetNetworkObject = null;

                    break;
            }  
        }

        #endregion
    }
}

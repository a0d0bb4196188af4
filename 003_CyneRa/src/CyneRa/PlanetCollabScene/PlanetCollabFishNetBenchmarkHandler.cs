/*
 * Listens to a FishNet client event notifier and waits for a spawned network object whose local
 * data id is "benchmarkObject". For that object it creates the benchmark prefab as a child sitting
 * at the object's origin. It then enables or disables the object's NetworkTransform from the spawn
 * data, attaches Debug_AutoClientAnimator when the prefab has an Animator, and requests a name
 * plate through the external notifier.
 */
using Custom.PriorityEventService;
using FishNet.Component.Transforming;
using FishNet.Object;
using CyneRa.FishNetModule.Common;
using UnityEngine;

namespace CyneRa.PlanetCollabScene
{
    public class PlanetCollabFishNetBenchmarkHandler : PlanetCollabEventBehaviour
    {
        [Header("Components")]
        [SerializeField] private GameObject _benchmarkObjectPrefab; 
        [Tooltip("Refer to the ClientExternalEventNotifier")]
        [SerializeField] private EventNotifier _fishNetClientEventNotifier;

        public const string BenchmarkObjectId = "benchmarkObject";
        
        protected override void InitListeners(bool isAdd)
        {
            base.InitListeners(isAdd);

            // Unsubscribing first keeps the handler registered at most once, even if
            // InitListeners(true) runs repeatedly. With isAdd false, this line alone detaches it.
            _fishNetClientEventNotifier.OnEventNotified -= OnFishNetClientEventListener;
            if (isAdd)
            {
                _fishNetClientEventNotifier.OnEventNotified += OnFishNetClientEventListener;
            }
        }

        private void OnFishNetClientEventListener(string eventName, object eventData)
        {
            if (eventName == "FN_Event_OnNetworkObjectSpawned")
            {
                // The direct cast throws InvalidCastException if this event ever carries a payload
                // of another type. A null payload passes through and is rejected by
                // HandleNetworkObjectSpawn.
                HandleNetworkObjectSpawn((FN_ClientNetworkObject) eventData);
            }
        }

        private void HandleNetworkObjectSpawn(FN_ClientNetworkObject spawnedNetworkObject)
        {
            if(spawnedNetworkObject == null) { return; }
            if(spawnedNetworkObject.LocalData == null) { return; }
            if (string.IsNullOrEmpty(spawnedNetworkObject.LocalData.objectId)) { return; }

            if (spawnedNetworkObject.LocalData.objectId != BenchmarkObjectId) { return; }
            
            //Handle network object spawn by creating a local character here
            SpawnLocalCharacter(spawnedNetworkObject, spawnedNetworkObject.IsOwner);
        }
        
        private void SpawnLocalCharacter(FN_ClientNetworkObject targetNetworkObject, bool isOwner)
        {
            var localCharacter = Instantiate(_benchmarkObjectPrefab, (Vector3) targetNetworkObject.LocalData.position,
                (Quaternion) targetNetworkObject.LocalData.rotation, transform);
            // Reparenting makes the character follow the network object. The local resets that
            // follow discard the spawn pose passed to Instantiate, so the character ends up
            // exactly on the network object's origin with unit scale.
            localCharacter.transform.parent = targetNetworkObject.transform;
            localCharacter.transform.localPosition = Vector3.zero;
            localCharacter.transform.localRotation = Quaternion.identity;
            localCharacter.transform.localScale = Vector3.one;
            
            HandleCharacterTransform(targetNetworkObject);
            HandleAutoClientAnimator(localCharacter);
            HandleAutoClientNamePlates(localCharacter);
        }
        
        private void HandleCharacterTransform(FN_ClientNetworkObject spawnedNetworkObject)
        {
            //Handle enable disable NetworkTransform
            var networkTransform = spawnedNetworkObject.GetComponent<NetworkTransform>();
            if (networkTransform != null)
            {
                // The spawn data decides per object whether FishNet syncs its transform. If the
                // object has no NetworkTransform, nothing is changed.
                networkTransform.enabled = spawnedNetworkObject.LocalData.syncTransform;
            }
        }

        private void HandleAutoClientAnimator(GameObject target)
        {
            var animator = target.GetComponent<Animator>();
            if (animator == null) { return; }

            var eventReceiver = target.AddComponent<Debug_AutoClientAnimator>();
            eventReceiver.SetAnimator(animator);

            // Root motion is turned off so animation clips cannot move the transform themselves.
            // The added component then sees only position changes coming from the network object.
            animator.applyRootMotion = false;
        }
        
        private void HandleAutoClientNamePlates(GameObject target)
        {
            // The character GameObject itself is the event payload, so name plates attach to the
            // child and not to the network object.
            _externalEventNotifier.NotifyEvent("PlanetCollab_TryAddObjectNamePlate", target);
        }
    }
}

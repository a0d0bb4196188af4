/*
 * Spawns particle effects on request from the event bus and tracks them by request id so they can
 * be disposed together. A RequestToSpawnParticle event carrying a ParticleGenerateRequest looks up
 * particleName in the template dictionary. A single PlanetParticleEffect is instantiated once; a
 * collection is spawned either all at once or through a coroutine that waits between items. Every
 * spawned object is recorded in _runtimeParticles under the request id and removed again through
 * the request's onParticleComplete callback. A DisposeParticleEffect event stops any pending
 * sequence for the id and destroys all objects recorded under it.
 */
using Custom.Editor;
using Custom.PriorityEventService;
using Custom.SerializableDictionary;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.PlanetParticleSystem
{
    [System.Serializable]
    public class ParticlePrefab
    {
        public string name;
        public ScriptableObject prefab;
    }

    [System.Serializable]
    public class ParticleGenerateRequest
    {
        /// <summary>
        /// Groups every object spawned for one request. DisposeParticleEffect looks it up through
        /// CustomStringData.
        /// </summary>
        public string requestId;
        public string particleName;
        public Vector3 position;
        public Quaternion rotation;
        /// <summary>
        /// PlanetParticleUnit raises these from its Start and OnDestroy, passing the request id and
        /// its GameObject.
        /// </summary>
        public Action<string, GameObject> onParticleStart;
        public Action<string, GameObject> onParticleComplete;
    }

    public class PlanetParticleSystemHandler : PlanetCollabEventBehaviour
    {
        [Header("Settings")]
        [Tooltip("The list template/ for particle effect system.")]
        [SerializeField] private StringToScriptableObjectSerializableDictionary _particleTemplatesDict = new StringToScriptableObjectSerializableDictionary();

        [Header("Runtime")]
        [InspectorReadOnly][SerializeField] private StringToGameobjectsSerializableDictionary _runtimeParticles = new StringToGameobjectsSerializableDictionary();
        /// <summary>
        /// One entry per running sequence, keyed by request id. The value is briefly null between
        /// registration and StartCoroutine.
        /// </summary>
        private Dictionary<string, Coroutine> _runtimeParticleCoroutines = new Dictionary<string, Coroutine>();

        protected override void OnExternalEventListener(string eventName, object eventData)
        {
            base.OnExternalEventListener(eventName, eventData);

            switch (eventName)
            {
                #region Particle Effect Events
                case "RequestToSpawnParticle":
                    {
                        this.HandleSpawnRequest(eventData);
                        break;
                    }

                case "DisposeParticleEffect":
                    {
                        this.DisposeParticleEffect(eventData);
                        break;
                    }
                    #endregion
            }
        }

        #region Particle Effect Event
        private void HandleSpawnRequest(object eventData)
        {
            if (eventData == null)
                return;

            if (eventData is not ParticleGenerateRequest)
                return;

            var requestData = eventData as ParticleGenerateRequest;

            if (this._particleTemplatesDict == null)
                return;

            // Unknown particle names are dropped without any notice.
            if (!this._particleTemplatesDict.ContainsKey(requestData.particleName))
                return;

            // Prunes before spawning. Keys are copied so removals do not break the enumeration,
            // destroyed objects compare equal to null and are removed, and ids left with no
            // objects are dropped. For example, an id whose two objects were both destroyed loses
            // its entry.
            foreach (var particleGameObjKey in new List<string>(this._runtimeParticles.Keys))
            {
                if (this._runtimeParticles.ContainsKey(particleGameObjKey))
                {
                    HashSet<GameObject> particleObjects = this._runtimeParticles[particleGameObjKey];
                    particleObjects.RemoveWhere(item => item == null);

                    if (particleObjects.Count == 0)
                    {
                        this._runtimeParticles.Remove(particleGameObjKey);
                    }
                }
            }

            ScriptableObject targetParticleTemplate = this._particleTemplatesDict[requestData.particleName];

            if (targetParticleTemplate is PlanetParticleEffect singlePlanetParticleEffect)
            {
                this.SpawnParticleUnit(singlePlanetParticleEffect, requestData);

                return;
            }

            if (targetParticleTemplate is PlanetParticleEffectCollection collectionPlanetParticleEffect)
            {
                if (collectionPlanetParticleEffect.isSequence)
                {
                    // A second sequence with the same id is refused while one is running.
                    // Non-sequence requests are not checked and add to the same id's set.
                    if (this._runtimeParticleCoroutines.ContainsKey(requestData.requestId))
                        return;

                    // Registered with a placeholder before StartCoroutine. A coroutine that
                    // finishes synchronously has already removed its entry, so the handle is
                    // stored only while the entry still exists.
                    this._runtimeParticleCoroutines.Add(requestData.requestId, null);
                    var spawnEffectCoroutine = this.StartCoroutine(this.SpawnParticlesSequentially(collectionPlanetParticleEffect, requestData));
                    if (this._runtimeParticleCoroutines.ContainsKey(requestData.requestId))
                        this._runtimeParticleCoroutines[requestData.requestId] = spawnEffectCoroutine;

                    return;
                }

                // No delays here: timeToNextEffect is ignored when isSequence is false.
                foreach (var item in collectionPlanetParticleEffect.planetParticleEffectCollection)
                {
                    this.SpawnParticleUnit(item, requestData);
                }

                return;
            }
        }

        private void SpawnParticleUnit(PlanetParticleEffect particleTemplate, ParticleGenerateRequest targetRequest)
        {
            var newParticle = Instantiate(particleTemplate.effectPrefab, targetRequest.position, targetRequest.rotation, this.transform);
            // The multiplier scales the prefab's own scale, for example prefab scale 2 with
            // multiplier 1.5 gives 3. The offset is added in world space after placement.
            newParticle.transform.localScale *= particleTemplate.scaleMultiplier;
            newParticle.transform.position += particleTemplate.positionOffset;

            // This handler's layer is copied to the spawned object and all of its descendants.
            this.SetLayerRecursive(newParticle, base.gameObject.layer);
            // The prefab needs an IParticleUnit component; SetData hands it the request so it can
            // raise the request's callbacks.
            var runtimeParticleUnit = newParticle.GetComponent<IParticleUnit>();
            runtimeParticleUnit.SetData(targetRequest);

            // The same request reaches here once per spawned unit; removing before adding keeps
            // exactly one subscription of this handler on the delegate.
            targetRequest.onParticleComplete -= this.HandleOnParticleUnitComplete;
            targetRequest.onParticleComplete += this.HandleOnParticleUnitComplete;

            this.TryAddToParticleList(targetRequest.requestId, newParticle);

            if (particleTemplate.IsAutoDestory)
            {
                // A time of 0 selects instant destruction; for example, 3 means the object is
                // destroyed after 3 seconds.
                this.SetupAutoDestroy(newParticle, particleTemplate.AutoDestoryTime == 0f, particleTemplate.AutoDestoryTime);
            }
        }

        /// <summary>
        /// Removing the last object of a request also removes the request id from the map.
        /// </summary>
        private void HandleOnParticleUnitComplete(string requestId, GameObject particleObject)
        {
            if (!this._runtimeParticles.ContainsKey(requestId))
                return;

            var particleList = this._runtimeParticles[requestId];

            particleList.Remove(particleObject);

            if (particleList.Count != 0)
                return;

            this._runtimeParticles.Remove(requestId);
        }

        private IEnumerator SpawnParticlesSequentially(PlanetParticleEffectCollection particleEffectCollection, ParticleGenerateRequest requestData)
        {
            foreach (var planetParticleEffect in particleEffectCollection.planetParticleEffectCollection)
            {
                this.SpawnParticleUnit(planetParticleEffect, requestData);
                // The wait also follows the last item, so the entry is removed only that item's
                // timeToNextEffect after it spawns.
                yield return new WaitForSeconds(planetParticleEffect.timeToNextEffect);
            }

            // Once the entry is gone, the same request id can start a new sequence.
            this._runtimeParticleCoroutines.Remove(requestData.requestId);
        }
        #endregion

        #region Dispose Effect Event

        private void DisposeParticleEffect(object eventData)
        {
            if (eventData == null)
                return;

            if (eventData is not CustomEventData)
                return;

            var requestData = eventData as CustomEventData;

            // The coroutine is stopped first, so no new objects are spawned for this id after
            // disposal.
            if (this._runtimeParticleCoroutines.ContainsKey(requestData.CustomStringData))
            {
                var particleEffectCoroutine = this._runtimeParticleCoroutines[requestData.CustomStringData];
                if (particleEffectCoroutine != null)
                    this.StopCoroutine(particleEffectCoroutine);
                this._runtimeParticleCoroutines.Remove(requestData.CustomStringData);
            }

            if (this._runtimeParticles.ContainsKey(requestData.CustomStringData))
            {
                var particleGameObject = this._runtimeParticles[requestData.CustomStringData];

                // Unity destroys these at the end of the frame. The units' completion callbacks
                // then call HandleOnParticleUnitComplete after the id has been removed below, and
                // it returns early.
                foreach (var item in particleGameObject)
                    if (item != null)
                        Destroy(item);

                this._runtimeParticles.Remove(requestData.CustomStringData);
            }
        }
        #endregion

        private void TryAddToParticleList(string requestId, GameObject runtimeParticle)
        {
            if (this._runtimeParticles.ContainsKey(requestId))
            {
                var particleList = this._runtimeParticles[requestId];
                particleList.Add(runtimeParticle);
                this._runtimeParticles[requestId] = particleList;

                return;
            }

            this._runtimeParticles.Add(requestId, new HashSet<GameObject>() { runtimeParticle });
        }

        #region Auto Destory
        /// <summary>
        /// Reuses an auto-destroy component already on the prefab, overwriting its settings, and
        /// adds one otherwise.
        /// </summary>
        private void SetupAutoDestroy(GameObject targetParticle, bool instant, float delayTime = 0f)
        {
            if (targetParticle == null)
                return;

            var autoDestoryComp = targetParticle.GetComponent<PlanetParticleAutoDestory>();

            if (autoDestoryComp == null)
                autoDestoryComp = targetParticle.AddComponent<PlanetParticleAutoDestory>();

            autoDestoryComp.InitSettings(instant, delayTime);
            autoDestoryComp.TriggerDestroy();
        }
        #endregion

        /// <summary>
        /// Recurses once per descendant, so the depth of the recursion equals the depth of the
        /// hierarchy.
        /// </summary>
        private void SetLayerRecursive(GameObject target, int layer)
        {
            target.layer = layer;

            foreach (Transform child in target.transform)
                SetLayerRecursive(child.gameObject, layer);
        }
    }
}

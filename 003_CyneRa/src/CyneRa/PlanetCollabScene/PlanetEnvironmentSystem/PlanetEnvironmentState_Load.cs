/*
 * Loads the versioned environment content for a planet, spawns its prefabs and hands them to later
 * states through the shared blackboard. On Enter it reads the config, required app version and
 * low-load flag from the blackboard, then picks the first bundle version in the config list that
 * is not newer than the app version. If it finds one, a coroutine waits for the asynchronous theme
 * load, instantiates every returned prefab, parks them far below the scene under this state's
 * transform and signals completion. Failing to find a version, or a faulted load, raises the
 * building-failed event instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using CyneRa.PlanetCollabScene.PlanetEnvironmentSystem.Utilities;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.PlanetEnvironmentSystem
{
    public class PlanetEnvironmentState_Load : PlanetEnvironmentState
    {
        public override string GetStateName => StateName;
        public const string StateName = "PlanetEnvironmentState_Load";

        private PlanetEnvironmentConfig _config;
        private string _assetKey;
        /// <summary>
        /// Collects every prefab clone spawned by this state; the same list object is later
        /// published on the blackboard for other states.
        /// </summary>
        private List<GameObject> _instantiatedPrefabReferences = new List<GameObject>();
        /// <summary>
        /// Holds the chosen bundle version exactly as written in the config, including any
        /// non-numeric characters, because that raw string is what the loader receives.
        /// </summary>
        private string _targetVersion;
        private bool _lowLoad;
        
        public override void Enter(object dataObj)
        {
            base.Enter(dataObj);
            Debug.Log($"[PLANET_ENVIRONMENT_FSM] - Enter {GetStateName}");
            _localEventNotifier.NotifyEvent("PlanetCollab_LoadingBarMessage", "~Finding cool decorations~");
            // A missing blackboard entry ends Enter silently, with neither a failure event nor a
            // completion event.
            if (!_localDataBlackBoard.TryGetData("PlanetEnvironmentFSM_Config", out object configObj)) { return; }
            _config = configObj as PlanetEnvironmentConfig;
            if (!_localDataBlackBoard.TryGetData("PlanetEnvironmentFSM_RequiredAppVersion", out object requiredAppVersionObj)) { return; }
            string requiredAppVersion = requiredAppVersionObj as string;
            if (!_localDataBlackBoard.TryGetData("PlanetEnvironmentFSM_LowLoad", out object lowLoadObj)) { return; }
            _lowLoad = (bool)lowLoadObj;
            _assetKey = _config.addressableKey;

            // Everything except digits and dots is stripped before parsing, so "v2.3.1" becomes
            // 2.3.1; a single number such as "2" does not parse, because Version needs at least
            // major.minor.
            if (Version.TryParse(Regex.Replace(requiredAppVersion, "[^0-9.]", ""), out Version requiredAppVersionObjConverted))
            {
                // The first match in list order wins, not the highest match: with an app version
                // of 2.3 and a list of "2.5", "2.3", "2.1", the loop skips 2.5 and picks "2.3".
                foreach(string bundleVersion in _config.bundleVersionNumbers)
                {
                    if(Version.TryParse(Regex.Replace(bundleVersion, "[^0-9.]", ""), out Version bundleVersionObjConverted))
                    {
                        if (bundleVersionObjConverted <= requiredAppVersionObjConverted)
                        {
                            _targetVersion = bundleVersion;
                            break;
                        }
                    }
                }
            } 

            // Also reached when the app version string itself fails to parse, since no bundle is
            // then compared at all.
            if (string.IsNullOrEmpty(_targetVersion))
            {
                _localEventNotifier.NotifyEvent("PlanetCollab_LoadingBarMessage", "FAILED TO FIND A VALID ENVIRONMENT, GOING TO FALL BACK");
                _localEventNotifier.NotifyEvent("PlanetEnvironmentFSM_BuildingFailed", null);
                return;
            }

            this.StartCoroutine(GetBundledModels());
        }

        private IEnumerator GetBundledModels()
        {
            var loadTask = AddressableCommonLoader.LoadAllThemeContent(_assetKey, _targetVersion, _lowLoad);
            // The Task is polled once per frame through WaitUntil, so the main thread is never
            // blocked while content loads.
            yield return new WaitUntil(() => loadTask.IsCompleted);

            // The faulted case reports failure and stops without spawning prefabs or
            // reporting completion.
            if (loadTask.IsFaulted)
            {
                _localEventNotifier.NotifyEvent("PlanetEnvironmentFSM_BuildingFailed", null);
                yield break;
            }

            // Prefabs are read from the loader's static state after the load, not from the task
            // result.
            foreach (GameObject prefab in AddressableCommonLoader.GetThemePrefabs())
            {
                //Instantiate prefab in current active scene
                GameObject instantiatedPrefab = GameObject.Instantiate(prefab);
                //Set to 3DScene layer
                instantiatedPrefab.layer = LayerMask.NameToLayer("3DScene");
                //Set children to the same layer
                SetLayerRecursive(instantiatedPrefab);

                _instantiatedPrefabReferences.Add(instantiatedPrefab);
            }

            //For prewarming shaders, to reduce in game load times
            //Set them all in the same position underground
            foreach (GameObject instantiatedPrefab in _instantiatedPrefabReferences)
            {
                // Every clone shares one spot 10000 units below the origin, so shaders can warm up
                // while nothing shows on screen.
                instantiatedPrefab.transform.position = Vector3.up * -10000f;
                instantiatedPrefab.transform.parent = this.transform;
            }                

            // TryAddData gives the list reference itself to later states.
            _localDataBlackBoard.TryAddData("PlanetEnvironmentFSM_AddressableSpawnedReferences", _instantiatedPrefabReferences);
            _localEventNotifier.NotifyEvent("OnStateComplete", true);
        }

        public override void Execute(object dataObj)
        {

        }

        /// <summary>
        /// Walks the hierarchy depth first and gives each child its parent's layer; parents are set
        /// before their children, so the root's layer reaches every descendant.
        /// </summary>
        private void SetLayerRecursive(GameObject go)
        {
            int layer = go.layer;
            for (int i = 0; i < go.transform.childCount; i++)
            {
                GameObject child = go.transform.GetChild(i).gameObject;
                child.layer = layer;
                SetLayerRecursive(child);
            }
        }

        public override void Exit(object dataObj)
        {
            base.Exit(dataObj);
            Debug.Log($"[PLANET_ENVIRONMENT_FSM] - Exit {GetStateName}");
        }
    }
}

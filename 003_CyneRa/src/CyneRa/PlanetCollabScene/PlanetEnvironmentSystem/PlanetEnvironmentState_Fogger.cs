/*
 * Spawns one fog object per transform listed in the config, under a new container child of this
 * state. Before that, it tints the fog prefab's shared material with the config's fog colour. It
 * then reports completion.
 */
using UnityEngine;

namespace CyneRa.PlanetCollabScene.PlanetEnvironmentSystem
{
    public class PlanetEnvironmentState_Fogger : PlanetEnvironmentState
    {
        public const string StateName = "PlanetEnvironmentState_Fogger";
        public override string GetStateName { get => StateName; }
        [SerializeField] private GameObject _fogPreFab;

        public override void Enter(object dataObj)
        {
            base.Enter(dataObj);
            Debug.Log("[PLANET_ENVIRONMENT_FSM] - Enter " + GetStateName);
            _localEventNotifier.NotifyEvent("PlanetCollab_LoadingBarMessage", "~Adding cool atmosphere~");

            if (!_localDataBlackBoard.TryGetData("PlanetEnvironmentFSM_Config", out object config)) return;
            PlanetEnvironmentConfig environmentConfig = config as PlanetEnvironmentConfig;
            // sharedMaterial is the material asset shared by the prefab and every instance, so
            // this one assignment colours all of the fog.
            _fogPreFab.GetComponent<MeshRenderer>().sharedMaterial.color = environmentConfig.fogColor;

            // Groups the fog instances under a single child of this state.
            Transform fogContainer = new GameObject("FOG_CONTAINER").transform;
            fogContainer.parent = this.transform;

            foreach (CustomTransformData evnVal in environmentConfig.fogTransforms)
            {
                GameObject fogInstance = Instantiate(_fogPreFab, fogContainer);
                fogInstance.transform.position = evnVal.position;
                fogInstance.transform.rotation = Quaternion.Euler(evnVal.rotation);
                fogInstance.transform.localScale = evnVal.scale;
            }
            
            // Completion is reported synchronously, because nothing here waits for later frames.
            _localEventNotifier.NotifyEvent("OnStateComplete", true);
        }

        public override void Exit(object dataObj)
        {
            base.Exit(dataObj);
            Debug.Log("[PLANET_ENVIRONMENT_FSM] - Exit " + GetStateName);
        }
    }
}

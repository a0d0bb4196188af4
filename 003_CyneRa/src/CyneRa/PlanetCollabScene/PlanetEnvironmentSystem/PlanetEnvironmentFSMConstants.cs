/*
 * String keys for an environment state machine, in two groups. The first group names the steps:
 * init, terrain regeneration, queue setup, completion, graphics setting changes, fog and
 * post-processing setup, and building failure. The second group holds Root, Config,
 * RequiredAppVersion, Chunks and ChunksTransforms, DataPath, AddressableSpawnedReferences, LowLoad
 * and StagingMode. Every value repeats its constant name, including the PlanetEnvironmentFSM_
 * prefix.
 */
using UnityEngine;
using CyneRa.PlanetCollabScene.ActionDrivenObject;
using Newtonsoft.Json;
using Vector3 = UnityEngine.Vector3;
using Random = UnityEngine.Random;
using System;

namespace CyneRa.PlanetCollabScene.PlanetEnvironmentSystem
{
    public static class PlanetEnvironmentFSMConstants
    {
        /// <summary>
        /// INIT is the only all-capitals suffix, so a literal match must keep that case.
        /// </summary>
        public const string PlanetEnvironmentFSM_INIT = "PlanetEnvironmentFSM_INIT";
        public const string PlanetEnvironmentFSM_RegenTerrain = "PlanetEnvironmentFSM_RegenTerrain";
        public const string PlanetEnvironmentFSM_SetUpNewQueue = "PlanetEnvironmentFSM_SetUpNewQueue";
        public const string PlanetEnvironmentFSM_OnComplete = "PlanetEnvironmentFSM_OnComplete";
        public const string PlanetEnvironmentFSM_OnGraphicSettingsChange = "PlanetEnvironmentFSM_OnGraphicSettingsChange";
        public const string PlanetEnvironmentFSM_SetUpFog = "PlanetEnvironmentFSM_SetUpFog";
        public const string PlanetEnvironmentFSM_SetUpPostProcessing = "PlanetEnvironmentFSM_SetUpPostProcessing";
        public const string PlanetEnvironmentFSM_BuildingFailed = "PlanetEnvironmentFSM_BuildingFailed";
        
        /// <summary>
        /// From here on the keys name entries such as Root and Config rather than steps like those
        /// above.
        /// </summary>
        public const string PlanetEnvironmentFSM_Root = "PlanetEnvironmentFSM_Root";
        public const string PlanetEnvironmentFSM_Config = "PlanetEnvironmentFSM_Config";
        public const string PlanetEnvironmentFSM_RequiredAppVersion = "PlanetEnvironmentFSM_RequiredAppVersion";
        public const string PlanetEnvironmentFSM_Chunks = "PlanetEnvironmentFSM_Chunks";
        public const string PlanetEnvironmentFSM_ChunksTransforms = "PlanetEnvironmentFSM_ChunksTransforms";
        public const string PlanetEnvironmentFSM_DataPath = "PlanetEnvironmentFSM_DataPath";
        public const string PlanetEnvironmentFSM_AddressableSpawnedReferences = "PlanetEnvironmentFSM_AddressableSpawnedReferences";
        public const string PlanetEnvironmentFSM_LowLoad = "PlanetEnvironmentFSM_LowLoad";
        public const string PlanetEnvironmentFSM_StagingMode = "PlanetEnvironmentFSM_StagingMode";
    }
}

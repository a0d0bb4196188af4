/*
 * Carries a player spawn's offline flag and transform, defaulting to one unit up, no rotation and
 * unit scale.
 */
using FishNet.Object;
using CyneRa.FishNetModule.Common;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.PlanetPlayerControlSystem
{
    public class PlanetCollabPlayerSpawnRequest
    {
        public bool isOffline;
        public Vector3 position = Vector3.up;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 scale = Vector3.one;
    }
}

/*
 * Asset describing one spawnable effect: its prefab, a world-space position offset, the delay
 * before the next item of a sequence, a scale factor, and auto-destroy options read by the
 * particle handler.
 */
using UnityEngine;

namespace CyneRa.PlanetCollabScene.PlanetParticleSystem
{
    [CreateAssetMenu(fileName = "PlanetParticleEffect", menuName = "CyneRaPlanetParticleSystem/PlanetParticleEffect")]
    public class PlanetParticleEffect : ScriptableObject
    {
        [Space]
        [Header("Static Effect Property")]
        public GameObject effectPrefab;

        [Space]
        [Header("Other Properties")]
        public Vector3 positionOffset;
        public float timeToNextEffect;

        [Space]
        [Header("Auto Destory")]
        public bool IsAutoDestory;
        public float scaleMultiplier = 1f;
        /// <summary>
        /// The handler treats 0 as destroy instantly; any other value is the delay in seconds
        /// before destruction.
        /// </summary>
        public float AutoDestoryTime = 3f;
    }
}

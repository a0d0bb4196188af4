/*
 * Holds inspector settings for one decoration type: hand-placed transforms in customData,
 * procedural placement controls (density, slope limit, burst counts and jitter), and flags for
 * collision, rendering, instancing and quality culling. It holds data only and has no methods.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.PlanetEnvironmentSystem
{
    public class PlanetEnvironment_Decorator : MonoBehaviour
    {
        [Header("Custom Data Properties")] public List<CustomTransformData> customData;

        [Header("Procedural Data Properties")]
        [Tooltip("0-100 : 0 = no chance to spawn, 100 = spawn at every possible point")]
        public float massDensity;

        [Tooltip("Normal angle of attempted placement terrain must be below this value to accept placement")]
        public float slopeAngleMax;

        [Tooltip("Will normalise itself to angle of terrain being attached too")]
        public bool orientateToNormal;

        [Tooltip("Number of this decoration to place after finding a suitable location to spawn")]
        public int burstPlacementMinAmount;

        /// <summary>
        /// Upper bound on the burst count, paired with burstPlacementMinAmount.
        /// </summary>
        public int burstPlacementMaxAmount;

        [Tooltip("Radius around the initial selected position the bursted decorations can be placed")]
        public float burstDistanceJitter;

        [Tooltip("Euler rotational value to randomise to from 0 on each axis")]
        public Vector3 rotationJitter;

        public float scaleJitter;

        [Space(10)] [Header("Set Properties for Decoration")]
        public bool hasCollision;

        /// <summary>
        /// Rendering, instancing and quality culling default to on; collision defaults to off.
        /// </summary>
        public bool isRendered = true;
        public bool isInstanced = true;
        public bool isQualityCulled = true;
    }
}

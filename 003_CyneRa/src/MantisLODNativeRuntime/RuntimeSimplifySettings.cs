/*
 * Holds the serializable options passed to every simplification call, along with a Default preset
 * and a derived vertex-degree limit for cost calculation. The Range attributes only constrain
 * values edited in the Unity inspector. The runtime entry points treat a quality of 0.9999 or more
 * as no simplification.
 */
using System;
using UnityEngine;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine.Rendering;

namespace MantisLODNativeRuntime
{
    [Serializable]
    public struct RuntimeSimplifySettings
    {
        [Range(0.01f, 1f)] public float quality;
        public bool protectBoundary;
        public bool protectDetail;
        public bool protectSymmetry;
        public bool protectNormal;
        public bool protectShape;
        public bool useDetailMap;
        [Range(0f, 100f)] public int detailBoost;
        public bool recalculateNormalsIfMissing;
        public bool compactMesh;
        
        public bool highAccuracyMode;
        public bool rebuildAdjacencyEveryCollapse;
        
        public int maxDegreeForCostCalc;
        public bool exactPositionDedup;

        public static RuntimeSimplifySettings Default => new RuntimeSimplifySettings
        {
            quality = 0.5f,
            protectBoundary = true,
            protectDetail = true,
            protectSymmetry = false,
            protectNormal = false,
            protectShape = true,
            useDetailMap = true,
            detailBoost = 5,
            recalculateNormalsIfMissing = true,
            compactMesh = true,
            highAccuracyMode = false,
            rebuildAdjacencyEveryCollapse = false,
            maxDegreeForCostCalc = 32,
            exactPositionDedup = true,
        };

        /// <summary>
        /// High-accuracy mode lifts the cap to int.MaxValue. Otherwise the configured value is
        /// clamped to at least 1, so 0 or -5 become 1 while the default of 32 stays 32.
        /// </summary>
        public int EffectiveMaxDegreeForCostCalc =>
            highAccuracyMode ? int.MaxValue : math.max(1, maxDegreeForCostCalc);
    }
}

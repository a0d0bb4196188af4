/*
 * Holds one planet environment's settings as a Unity asset that can be made from the Create menu,
 * with defaults for every field. The theme, terrain and fog sections describe what to load and how
 * to shape the ground. The post-processing sections pair each value with an Enabled flag, so a
 * config can override only some values. Most terrain fields match the parameters of the Noise
 * utilities, and the worked numbers below follow that code.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace CyneRa.PlanetCollabScene.PlanetEnvironmentSystem
{
    /// <summary>
    /// One planet environment, as its "_Config" JSON holds it (downloaded, cached, and read with
    /// Newtonsoft): the theme bundle, the terrain noise and Poisson spacing, fog, and the
    /// post-processing overrides (each value with its Enabled flag).
    /// </summary>
    [CreateAssetMenu(fileName = "PlanetEnvironmentConfig", menuName = "PlanetCollab/PlanetEnvironmentConfig")]
    public class PlanetEnvironmentConfig : ScriptableObject
    {
        [Header("Theme")]
        public string addressableKey;
        public List<string> bundleVersionNumbers = new List<string>();
        /// <summary>
        /// When set, the environment also carries precomputed chunk meshes in
        /// PlanetEnvironmentData.
        /// </summary>
        public bool customTerrainData;
        /// <summary>
        /// Unity's own serializer does not store DateTime, so this value survives only in the JSON
        /// form of the config.
        /// </summary>
        public DateTime dataLastModifiedTime;

        [Header("Terrain")]
        public int totalTerrainSize = 256;
        /// <summary>
        /// As GenerateNoiseMap's seed, it drives System.Random for the octave offsets, so one seed
        /// always rebuilds the same height map.
        /// </summary>
        public int seed;
        /// <summary>
        /// GenerateNoiseMap replaces a scale of zero or less with 0.0001 rather than dividing by
        /// zero.
        /// </summary>
        public float noiseScale = 50f;
        /// <summary>
        /// Passed to GenerateNoiseMap, 4 octaves with persistence 0.5 and lacunarity 2 sum layers
        /// at amplitudes 1, 0.5, 0.25 and 0.125 and frequencies 1, 2, 4 and 8. An octave count
        /// below 1 still gives one layer.
        /// </summary>
        public int octaves = 4;
        public float persistence = 0.5f;
        public float lacunarity = 2f;
        public float heightModifier = 10f;
        /// <summary>
        /// With ApplyRadialFalloffToMap, the default 30 keeps heights at 0 within 30 cells of the
        /// map centre and eases them back to full noise by 60 cells. A value of zero or less leaves
        /// the map unchanged.
        /// </summary>
        public float designZoneSize = 30f;
        /// <summary>True when the terrain's heights are the designer's own: no radial falloff around the design zone.</summary>
        public bool customHeightMap;
        public float minPointDistance = 4f;
        public float maxPointDistance = 8f;

        [Header("Fog")]
        public Color fogColor = Color.white;
        /// <summary>
        /// Each entry places one fog object; its scale starts at one, so an entry that sets only
        /// position and rotation keeps the object's size.
        /// </summary>
        public List<CustomTransformData> fogTransforms = new List<CustomTransformData>();

        [Header("Bloom")]
        public bool bloom;
        public bool bloomIntensityEnabled; public float bloomIntensity;
        public bool bloomThresholdEnabled; public float bloomThreshold = 1f;
        public bool bloomSoftKneeEnabled; public float bloomSoftKnee = 0.5f;
        public bool bloomClampEnabled; public float bloomClamp = 65472f;
        public bool bloomDiffusionEnabled; public float bloomDiffusion = 7f;
        public bool bloomAnamorphicRatioEnabled; public float bloomAnamorphicRatio;
        public bool bloomColorEnabled; public Color bloomColor = Color.white;
        public bool bloomFastModeEnabled; public bool bloomFastMode;

        [Header("Depth of field")]
        public bool depthOfField;
        public bool depthOfFieldFocusDistanceEnabled; public float depthOfFieldFocusDistance = 10f;
        public bool depthOfFieldApertureEnabled; public float depthOfFieldAperture = 5.6f;
        public bool depthOfFieldFocalLengthEnabled; public float depthOfFieldFocalLength = 50f;
        public bool depthOfFieldMaxBlurSizeEnabled; public KernelSize depthOfFieldMaxBlurSize = KernelSize.Medium;

        [Header("Auto exposure")]
        public bool autoExposure;
        /// <summary>
        /// In Unity's post-processing, x and y are the lower and upper histogram percentages that
        /// auto exposure averages over.
        /// </summary>
        public bool autoExposureFilteringEnabled; public Vector2 autoExposureFiltering = new Vector2(50f, 95f);
        public bool autoExposureMinimumEVEnabled; public float autoExposureMinimumEV;
        public bool autoExposureMaximumEVEnabled; public float autoExposureMaximumEV;
        public bool autoExposureAdaptationTypeEnabled; public EyeAdaptation autoExposureAdaptationType;
        public bool autoExposureExposureCompensationEnabled; public float autoExposureExposureCompensation = 1f;
        public bool autoExposureAdaptationSpeedUpEnabled; public float autoExposureAdaptationSpeedUp = 2f;
        public bool autoExposureAdaptationSpeedDownEnabled; public float autoExposureAdaptationSpeedDown = 1f;

        [Header("Grain")]
        public bool grain;
        public bool grainColouredEnabled; public bool grainColoured;
        public bool grainIntensityEnabled; public float grainIntensity;
        public bool grainSizeEnabled; public float grainSize = 1f;
        public bool grainLuminanceContributionEnabled; public float grainLuminanceContribution = 0.8f;

        [Header("Color grading")]
        public bool colorGrading;
        public bool colorGradingGradingModeEnabled; public GradingMode colorGradingGradingMode;
        public bool colorGradingTemperatureEnabled; public float colorGradingTemperature;
        public bool colorGradingTintEnabled; public float colorGradingTint;
        public bool colorGradingColorFilterEnabled; public Color colorGradingColorFilter = Color.white;
        public bool colorGradingHueShiftEnabled; public float colorGradingHueShift;
        public bool colorGradingSaturationEnabled; public float colorGradingSaturation;
        public bool colorGradingBrightnessEnabled; public float colorGradingBrightness;
        public bool colorGradingContrastEnabled; public float colorGradingContrast;
        /// <summary>
        /// The nine mixer values are percentages. The defaults put 100 on red-from-red,
        /// green-from-green and blue-from-blue and 0 elsewhere, so an untouched mixer leaves
        /// colours as they are.
        /// </summary>
        public bool colorGradingMixerRedRedInEnabled; public float colorGradingMixerRedRedIn = 100f;
        public bool colorGradingMixerRedGreenInEnabled; public float colorGradingMixerRedGreenIn;
        public bool colorGradingMixerRedBlueInEnabled; public float colorGradingMixerRedBlueIn;
        public bool colorGradingMixerGreenRedInEnabled; public float colorGradingMixerGreenRedIn;
        public bool colorGradingMixerGreenGreenInEnabled; public float colorGradingMixerGreenGreenIn = 100f;
        public bool colorGradingMixerGreenBlueInEnabled; public float colorGradingMixerGreenBlueIn;
        public bool colorGradingMixerBlueRedInEnabled; public float colorGradingMixerBlueRedIn;
        public bool colorGradingMixerBlueGreenInEnabled; public float colorGradingMixerBlueGreenIn;
        public bool colorGradingMixerBlueBlueInEnabled; public float colorGradingMixerBlueBlueIn = 100f;
    }
}

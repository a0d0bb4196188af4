/*
 * Applies a planet's lighting and post-processing settings from its environment config when the
 * state machine enters the weather step. Enter reads the config and low-load flag from the shared
 * blackboard, sets the skybox and flat white ambient light, and raises a fog setup event whose
 * quality tier depends on the low-load flag. It then gets or adds Bloom, DepthOfField,
 * AutoExposure, Grain and ColorGrading on the serialized profile and fills each from the config or
 * switches it off. The edited profile is published by event, and the state reports completion in
 * the same call.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using CyneRa.PlanetCollabScene.PlanetEnvironmentSystem.Utilities;

namespace CyneRa.PlanetCollabScene.PlanetEnvironmentSystem
{
    public class PlanetEnvironmentState_SetWeather : PlanetEnvironmentState
    {
        public override string GetStateName => StateName;
        public const string StateName = "PlanetEnvironmentState_SetWeather";

        /// <summary>
        /// Fallback skybox set in the inspector; it is replaced only when the addressable loader
        /// supplies a material.
        /// </summary>
        [SerializeField] private Material _skyboxMaterial;
        /// <summary>
        /// Edited in place rather than copied, so every change below lands on the referenced
        /// profile object and on anything else that uses it.
        /// </summary>
        [SerializeField] private PostProcessProfile _profile;

        public override void Enter(object dataObj)
        {
            base.Enter(dataObj);
            Debug.Log($"[PLANET_ENVIRONMENT_FSM] - Enter {GetStateName}");
            _localEventNotifier.NotifyEvent("PlanetCollab_LoadingBarMessage", "~Setting up the weather~");
            if (!_localDataBlackBoard.TryGetData("PlanetEnvironmentFSM_Config", out object configObj)) { return; }
            PlanetEnvironmentConfig config = configObj as PlanetEnvironmentConfig;
            // The root object is never read; only its presence on the blackboard gates the rest of
            // Enter.
            if (!_localDataBlackBoard.TryGetData("PlanetEnvironmentFSM_Root", out object rootObj)) { return; }
            if (!_localDataBlackBoard.TryGetData("PlanetEnvironmentFSM_LowLoad", out object lowLoadObj)) { return; }
            bool lowLoad = (bool)lowLoadObj;

            if (AddressableCommonLoader.GetSkyboxMaterial() != null) _skyboxMaterial = AddressableCommonLoader.GetSkyboxMaterial();

            RenderSettings.skybox = _skyboxMaterial;
            // Flat mode lights the scene with one uniform ambient colour, here plain white, rather
            // than a gradient or the skybox.
            RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Flat;
            RenderSettings.ambientLight = Color.white;

            // Low load asks for the performance fog tier and otherwise the high tier, with the
            // config fog colour carried as generic data.
            _localEventNotifier.NotifyEvent("PlanetEnvironmentFSM_SetUpFog", new Custom.PriorityEventService.CustomEventData() { 
                CustomIntData = (lowLoad)? (int)PlanetEnvironmentQualityTiers.performance : (int)PlanetEnvironmentQualityTiers.high,
                GenericData = config.fogColor
            });

            // Fetching first and adding only when absent keeps one Bloom entry on the profile
            // however many times this state runs; the same pattern repeats for each effect below.
            _profile.TryGetSettings(out Bloom bloom);
            if (bloom == null) { bloom = _profile.AddSettings<Bloom>(); }
            if (config.bloom)
            {
                // Each parameter copies both its value and its override flag; in the
                // post-processing stack a parameter whose override flag is false is left at its
                // default instead of using the value written here.
                bloom.intensity.overrideState = config.bloomIntensityEnabled;
                Debug.Log($"Config Bloom Intensity: {config.bloomIntensity.ToString()}");
                bloom.intensity.value = config.bloomIntensity;
                bloom.threshold.overrideState = config.bloomThresholdEnabled;
                bloom.threshold.value = config.bloomThreshold;
                bloom.softKnee.overrideState = config.bloomSoftKneeEnabled;
                bloom.softKnee.value = config.bloomSoftKnee;
                bloom.clamp.overrideState = config.bloomClampEnabled;
                bloom.clamp.value = config.bloomClamp;
                bloom.diffusion.overrideState = config.bloomDiffusionEnabled;
                bloom.diffusion.value = config.bloomDiffusion;
                bloom.anamorphicRatio.overrideState = config.bloomAnamorphicRatioEnabled;
                bloom.anamorphicRatio.value = config.bloomAnamorphicRatio;
                bloom.color.overrideState = config.bloomColorEnabled;
                bloom.color.value = config.bloomColor;
                bloom.fastMode.overrideState = config.bloomFastModeEnabled;
                bloom.fastMode.value = config.bloomFastMode;
                // Inside this branch config.bloom is true, so the effect ends up active.
                bloom.active = config.bloom;
            }
            else
            {
                // Only the effect is switched off; the parameter values from an earlier run stay
                // on the profile.
                bloom.active = false;
            }

            _profile.TryGetSettings(out DepthOfField dof);
            if (dof == null) { dof = _profile.AddSettings<DepthOfField>(); }
            if (config.depthOfField)
            {
                dof.focusDistance.overrideState = config.depthOfFieldFocusDistanceEnabled;
                dof.focusDistance.value = config.depthOfFieldFocusDistance;
                dof.aperture.overrideState = config.depthOfFieldApertureEnabled;
                dof.aperture.value = config.depthOfFieldAperture;
                dof.focalLength.overrideState = config.depthOfFieldFocalLengthEnabled;
                dof.focalLength.value = config.depthOfFieldFocalLength;
                // The config's maximum blur size field drives the kernel size setting.
                dof.kernelSize.overrideState = config.depthOfFieldMaxBlurSizeEnabled;
                dof.kernelSize.value = config.depthOfFieldMaxBlurSize;
                dof.active = config.depthOfField;
            }
            else
            {
                dof.active = false;
            }

            _profile.TryGetSettings(out AutoExposure autoExposure);
            if (autoExposure == null) { autoExposure = _profile.AddSettings<AutoExposure>(); }
            if (config.autoExposure)
            {
                autoExposure.filtering.overrideState = config.autoExposureFilteringEnabled;
                autoExposure.filtering.value = config.autoExposureFiltering;
                autoExposure.minLuminance.overrideState = config.autoExposureMinimumEVEnabled;
                // The config's minimum and maximum EV fields feed the luminance limits.
                autoExposure.minLuminance.value = config.autoExposureMinimumEV;
                autoExposure.maxLuminance.overrideState = config.autoExposureMaximumEVEnabled;
                autoExposure.maxLuminance.value = config.autoExposureMaximumEV;
                autoExposure.eyeAdaptation.overrideState = config.autoExposureAdaptationTypeEnabled;
                autoExposure.eyeAdaptation.value = config.autoExposureAdaptationType;
                // The exposure compensation from the config is written to keyValue.
                autoExposure.keyValue.overrideState = config.autoExposureExposureCompensationEnabled;
                autoExposure.keyValue.value = config.autoExposureExposureCompensation;
                autoExposure.speedUp.overrideState = config.autoExposureAdaptationSpeedUpEnabled;
                autoExposure.speedUp.value = config.autoExposureAdaptationSpeedUp;
                autoExposure.speedDown.overrideState = config.autoExposureAdaptationSpeedDownEnabled;
                autoExposure.speedDown.value = config.autoExposureAdaptationSpeedDown;
                autoExposure.active = config.autoExposure;
            }
            else
            {
                autoExposure.active = false;
            }

            _profile.TryGetSettings(out Grain grain);
            if (grain == null) { grain = _profile.AddSettings<Grain>(); }
            if (config.grain)
            {
                // Grain uses the same all-or-nothing rule: when config.grain is false none of
                // these values are touched.
                grain.colored.overrideState = config.grainColouredEnabled;
                grain.colored.value = config.grainColoured;
                grain.intensity.overrideState = config.grainIntensityEnabled;
                grain.intensity.value = config.grainIntensity;
                grain.size.overrideState = config.grainSizeEnabled;
                grain.size.value = config.grainSize;
                grain.lumContrib.overrideState = config.grainLuminanceContributionEnabled;
                grain.lumContrib.value = config.grainLuminanceContribution;
                grain.active = config.grain;
            }
            else
            {
                grain.active = false;
            }

            _profile.TryGetSettings(out ColorGrading colorGrading);
            if (colorGrading == null) { colorGrading = _profile.AddSettings<ColorGrading>(); }
            if (config.colorGrading)
            {
                // The grading mode is written alongside the other parameters, so a profile carries
                // whichever mode the config names.
                colorGrading.gradingMode.overrideState = config.colorGradingGradingModeEnabled;
                colorGrading.gradingMode.value = config.colorGradingGradingMode;
                colorGrading.temperature.overrideState = config.colorGradingTemperatureEnabled;
                colorGrading.temperature.value = config.colorGradingTemperature;
                colorGrading.tint.overrideState = config.colorGradingTintEnabled;
                colorGrading.tint.value = config.colorGradingTint;
                colorGrading.colorFilter.overrideState = config.colorGradingColorFilterEnabled;
                colorGrading.colorFilter.value = config.colorGradingColorFilter;
                colorGrading.hueShift.overrideState = config.colorGradingHueShiftEnabled;
                colorGrading.hueShift.value = config.colorGradingHueShift;
                colorGrading.saturation.overrideState = config.colorGradingSaturationEnabled;
                colorGrading.saturation.value = config.colorGradingSaturation;
                colorGrading.brightness.overrideState = config.colorGradingBrightnessEnabled;
                colorGrading.brightness.value = config.colorGradingBrightness;
                colorGrading.contrast.overrideState = config.colorGradingContrastEnabled;
                colorGrading.contrast.value = config.colorGradingContrast;
                // Config mixer fields are named by output channel then input channel, so
                // MixerBlueRedIn feeds mixerBlueOutRedIn, the amount of red input in the blue
                // output.
                colorGrading.mixerBlueOutBlueIn.overrideState = config.colorGradingMixerBlueBlueInEnabled;
                colorGrading.mixerBlueOutBlueIn.value = config.colorGradingMixerBlueBlueIn;
                colorGrading.mixerBlueOutRedIn.overrideState = config.colorGradingMixerBlueRedInEnabled;
                colorGrading.mixerBlueOutRedIn.value = config.colorGradingMixerBlueRedIn;
                colorGrading.mixerBlueOutGreenIn.overrideState = config.colorGradingMixerBlueGreenInEnabled;
                colorGrading.mixerBlueOutGreenIn.value = config.colorGradingMixerBlueGreenIn;
                colorGrading.mixerRedOutBlueIn.overrideState = config.colorGradingMixerRedBlueInEnabled;
                colorGrading.mixerRedOutBlueIn.value = config.colorGradingMixerRedBlueIn;
                colorGrading.mixerRedOutRedIn.overrideState = config.colorGradingMixerRedRedInEnabled;
                colorGrading.mixerRedOutRedIn.value = config.colorGradingMixerRedRedIn;
                colorGrading.mixerRedOutGreenIn.overrideState = config.colorGradingMixerRedGreenInEnabled;
                colorGrading.mixerRedOutGreenIn.value = config.colorGradingMixerRedGreenIn;
                colorGrading.mixerGreenOutBlueIn.overrideState = config.colorGradingMixerGreenBlueInEnabled;
                colorGrading.mixerGreenOutBlueIn.value = config.colorGradingMixerGreenBlueIn;
                colorGrading.mixerGreenOutRedIn.overrideState = config.colorGradingMixerGreenRedInEnabled;
                colorGrading.mixerGreenOutRedIn.value = config.colorGradingMixerGreenRedIn;
                colorGrading.mixerGreenOutGreenIn.overrideState = config.colorGradingMixerGreenGreenInEnabled;
                colorGrading.mixerGreenOutGreenIn.value = config.colorGradingMixerGreenGreenIn;
                colorGrading.active = config.colorGrading;
            }
            else
            {
                colorGrading.active = false;
            }

            // Runs after all five effects are configured, so whatever receives the profile sees
            // its final state.
            _localEventNotifier.NotifyEvent("PlanetEnvironmentFSM_SetUpPostProcessing", _profile);

            // Completion is raised within Enter itself, since nothing in this state waits on a
            // coroutine or on later frames.
            _localEventNotifier.NotifyEvent("OnStateComplete", true);            
        }

        public override void Execute(object dataObj)
        {
        }

        public override void Exit(object dataObj)
        {
            base.Exit(dataObj);
            Debug.Log($"[PLANET_ENVIRONMENT_FSM] - Exit {GetStateName}");
        }
    }
}

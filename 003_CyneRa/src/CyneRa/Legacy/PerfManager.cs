/*
 * Manages display and rendering settings through one scene instance reachable via Instance. Awake
 * records screen sizes, and Start picks a quality level: a fixed one in image-making mode,
 * otherwise one read from PlayerPrefs and clamped. SetQuality saves that level and sets shaders,
 * anti-aliasing and iso-world effects. Shader setup needs the editor reference manager, so
 * ConfigureLaterScenes waits for it and applies the stored level again. Update keeps a running FPS
 * average while the editor is active and reacts to window size or full-screen changes. On Windows
 * a coroutine maximises the window when it opens at nearly the monitor's size.
 */
using System;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

namespace CyneRa.Legacy
{
    public class PerfManager : MonoBehaviour
    {
        public bool imageEffectsOn = true;
        public bool highQualityShadersOn = true;
        public int maxCachedDesigns = 100;
        /// <summary>
        /// Set in Awake to the PerfManager that woke most recently; other code reaches the settings
        /// through it.
        /// </summary>
        public static PerfManager Instance;
        public UILabel fps;

        public float checkFrequency = 5;
        public float fpsThresholdLow = 20;
        public float fpsThresholdHigh = 45;
        /// <summary>
        /// Count of frames folded into currentAverageFps since the editor was last entered; Update
        /// resets both to zero on entry.
        /// </summary>
        private int numberOfFpsDataPoints;
        private float currentAverageFps;
        private bool inEditor;
        private bool manualQualitySettings;
        /// <summary>
        /// Last level passed to SetQuality or picked in Start; ConfigureLaterScenes applies it
        /// again once the editor scene exists.
        /// </summary>
        private int _currentQualityNum;
        private int numChecksAtSameLevel;
        /// <summary>
        /// Window size and full-screen flag seen on the last checked frame. Update compares them
        /// every frame to spot a change and then stores the new values, so its resize handling runs
        /// once per change.
        /// </summary>
        private int currentScreenWidth;
        private int currentScreenHeight;
        private bool currentFullScreen;
        /// <summary>
        /// Size used when the app goes full screen: the last entry in Screen.resolutions, or the
        /// window size at Awake if that list is empty.
        /// </summary>
        private int fullScreenWidth;
        private int fullScreenHeight;

        [SerializeField] private bool _forceSmallScreenModeDebug;
        public bool isSmallScreen;
        public Material[] materialsToLoad;
        public Shader[] shadersToLoad;
        /// <summary>
        /// Diagonal in inches below which a screen counts as small, compared with the diagonal
        /// computed in Awake.
        /// </summary>
        private const float ScreenHorizontalInchesToBeConsideredSmall = 6;

        /// <summary>
        /// Win32 calls used only by MaximiseWindowCoroutine to find the app window by its title and
        /// maximise it; they exist only on Windows.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hwnd, int nCmdShow);
        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        public bool IsVeryLowMemoryDevice()
        {
            return false;
        }

        public bool IsLowMemoryDevice()
        {
            return false;
        }

        public bool IsInLowMemoryState(long threshold = 15728640)
        {
            return false;
        }

        /// <summary>
        /// Maps a quality index to a coarser display name. Indices 2 and 3 both give "Good", 4 and
        /// 5 both give "Beautiful", and any index outside 0 to 6 falls back to "Simple".
        /// </summary>
        private string GetQualityLevelNameFromNum(int level)
        {
            if (level == 0)
            {
                return "Fastest";
            }

            if (level == 1)
            {
                return "Simple";
            }

            if (level == 2 || level == 3)
            {
                return "Good";
            }

            if (level == 4 || level == 5)
            {
                return "Beautiful";
            }

            if (level == 6)
            {
                return "Fantastic";
            }

            return "Simple";
        }

        /// <summary>
        /// Reverses GetQualityPopupNameFromNum over its seven names with exact, case-sensitive
        /// matching. An unknown name logs a warning and yields 1, the same level that "Simple" maps
        /// to.
        /// </summary>
        private int GetQualityLevelNumFromPopupName(string name)
        {
            if (name == "Fastest")
            {
                return 0;
            }

            if (name == "Simple")
            {
                return 1;
            }

            if (name == "Good")
            {
                return 2;
            }

            if (name == "Great")
            {
                return 3;
            }

            if (name == "Beautiful")
            {
                return 4;
            }

            if (name == "Fantastic")
            {
                return 5;
            }

            if (name == "Perfection")
            {
                return 6;
            }

            Debug.LogWarning("Invalid quality popup name " + name);

            return 1;
        }

        /// <summary>
        /// Gives one distinct name for each index from 0 to 6; out-of-range indices return
        /// "Simple", so 7 and 1 give the same name.
        /// </summary>
        private string GetQualityPopupNameFromNum(int level)
        {
            if (level == 0)
            {
                return "Fastest";
            }

            if (level == 1)
            {
                return "Simple";
            }

            if (level == 2)
            {
                return "Good";
            }

            if (level == 3)
            {
                return "Great";
            }

            if (level == 4)
            {
                return "Beautiful";
            }

            if (level == 5)
            {
                return "Fantastic";
            }

            if (level == 6)
            {
                return "Perfection";
            }

            return "Simple";
        }

        private void Awake()
        {
            Instance = this;

            // Caps rendering at 30 frames per second; WaitForStableFrameRate also starts from a
            // 1/30 s frame guess.
            Application.targetFrameRate = 30;

            Resolution[] resolutions = Screen.resolutions;
            // Takes the last listed mode as the full-screen size; with no modes reported it falls
            // back to the current window size, so Update always has a size to restore.
            if (resolutions.Length > 0)
            {
                fullScreenWidth = resolutions[resolutions.Length - 1].width;
                fullScreenHeight = resolutions[resolutions.Length - 1].height;
            }
            else
            {
                fullScreenWidth = Screen.width;
                fullScreenHeight = Screen.height;
            }

            // Seeds the change detector in Update. currentFullScreen is left false, so an app that
            // starts full screen counts as changed on its first frame.
            currentScreenWidth = Screen.width;
            currentScreenHeight = Screen.height;

            // we don't want to set resolution here because we will later, when
            // we know if we're the app generator and we want to set at 1024 x 768,
            // or an editor level app and want to check PlayerPrefs resolution

            // set isSmallScreen
            var diagInches = (Mathf.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height)) / Screen.dpi;
            isSmallScreen = diagInches < ScreenHorizontalInchesToBeConsideredSmall;
            isSmallScreen = false; // Overriding this based on current bad design of small mode - outright not good.
        }

        /// <summary>
        /// Puts image-making mode into a fixed windowed size: 1024x768 for MultiPart3D and
        /// ImportedMesh products, 256x192 for everything else. Start calls it once, and Update
        /// calls it again after any resize so the size snaps back.
        /// </summary>
        private void SetGeneratorRes()
        {
            if (SocialManager.Instance.productCreatorType == EnuProductType.MultiPart3D || SocialManager.Instance.productCreatorType == EnuProductType.ImportedMesh)
            {
                Screen.SetResolution(1024, 768, false);
            }
            else
            {
                Screen.SetResolution(256, 192, false);
            }
        }

        public PerfManager()
        {
        }
        private void Start()
        {
            // In image-making mode the level is fixed rather than chosen by the user. It is 3, the
            // only level that turns on high-quality shaders, for 3D, imported-mesh or
            // mesh-rendered products, and 0 otherwise.
            if (SocialManager.Instance.isImageMaker)
            {
                if (SocialManager.Instance.productCreatorType == EnuProductType.MultiPart3D || SocialManager.Instance.productCreatorType == EnuProductType.ImportedMesh || ProductCreator.meshRendering)
                {
                    _currentQualityNum = 3;
                }
                else
                {
                    _currentQualityNum = 0;
                }

                SetGeneratorRes();
                SetQuality(_currentQualityNum);
            }
            else
            {
                Screen.fullScreenMode = FullScreenMode.Windowed;

                // The saved level is squeezed to only 0 or 3: for example, 5 becomes 3 and 2
                // becomes 0. This matches a two-state toggle whose value is true for level 0.
                var savedLevel = PlayerPrefs.GetInt("QualityLevel", 0);
                if (savedLevel > 3)
                    savedLevel = 3;
                else if (savedLevel < 3)
                    savedLevel = 0;

                UserSettings.Instance.qualityToggle.value = savedLevel == 0;
                UserSettings.Instance.qualityToggle.startsActive = UserSettings.Instance.qualityToggle.value;

                SetQuality(savedLevel);
            }

            // SetQuality above skips shaders when the editor scene is not loaded yet; this
            // coroutine applies the level again once it is.
            StartCoroutine(ConfigureLaterScenes());

            StartCoroutine(MaximiseWindowCoroutine());

            // Any saved Sound value other than the default 1 fires the first code-triggered event
            // on this object's EventSounds, which must sit on the same GameObject.
            if (PlayerPrefs.GetInt("Sound", 1) != 1)
            {
                gameObject.GetComponent<EventSounds>().ActivateCodeTriggeredEvent1();
            }
        }

        /// <summary>
        /// Waits one frame so Screen sizes reflect the launched window, then maximises it if both
        /// width and height are within 7% of the monitor's current resolution. Example: an
        /// 1800x1000 window on a 1920x1080 monitor is 120/1800 ≈ 0.067 off in width but 80/1000 =
        /// 0.08 off in height, so it stays as it is. The command value 3 is the Win32 maximise
        /// code.
        /// </summary>
        private System.Collections.IEnumerator MaximiseWindowCoroutine()
        {
            yield return null;
            float appLaunchedWidth = Screen.width;
            float appLaunchedHeight = Screen.height;
            Resolution screenSize = Screen.currentResolution;
            float percentAwayFromResolution = Mathf.Abs((screenSize.width - appLaunchedWidth) / appLaunchedWidth);
            float percentAwayFromResolutionHeight = Mathf.Abs((screenSize.height - appLaunchedHeight) / appLaunchedHeight);
            if (percentAwayFromResolution < 0.07f && percentAwayFromResolutionHeight < 0.07f)
            {
                ShowWindow(FindWindow(null, "CyneRa 3D"), 3);
            }
        }

        /// <summary>
        /// Saves the level to PlayerPrefs first, so the clamp in Start sees it on the next launch,
        /// then applies it in Unity. Only level 3 counts as high-quality shaders. Shader setup is
        /// skipped until ReferenceManagerEditor exists, while anti-aliasing and iso-world effects
        /// are switched on on every call. Storing _currentQualityNum last lets ConfigureLaterScenes
        /// apply the same level again.
        /// </summary>
        public void SetQuality(int level)
        {
            PlayerPrefs.SetInt("QualityLevel", level);

            QualitySettings.SetQualityLevel(level);

            // 0 = Fastest, 1 = Simple, 2 = Good, 3 = Great, 4 = Beautiful, 5 = Fantastic, 6 = Perfection

            highQualityShadersOn = (level == 3);

            if (ReferenceManagerEditor.Instance != null)
            {
                ConfigureShaders(highQualityShadersOn);
            }
            ConfigureAntiAliasing(true);
            ConfigureIsoWorldEffects(true);

            _currentQualityNum = level;
        }

        /// <summary>
        /// Polls once per frame until ReferenceManagerEditor.Instance appears, then repeats
        /// SetQuality so ConfigureShaders finally runs. Until then the coroutine keeps waiting for
        /// as long as this component runs.
        /// </summary>
        private System.Collections.IEnumerator ConfigureLaterScenes()
        {
            while (ReferenceManagerEditor.Instance == null) yield return null;

            SetQuality(_currentQualityNum);
        }

        /// <summary>
        /// Chooses the sample count from the name Unity gives the current quality level, so it
        /// depends on the project's level names rather than on the tables above. Beautiful or
        /// Fantastic give 8, Good or Simple give 4, and any other name gives 0. Metal devices, and
        /// calls with on set to false, get 0.
        /// </summary>
        public void ConfigureAntiAliasing(bool on)
        {
            if (on && SystemInfo.graphicsDeviceType != UnityEngine.Rendering.GraphicsDeviceType.Metal)
            {
                string qualityLevelName = QualitySettings.names[QualitySettings.GetQualityLevel()];
                if (qualityLevelName == "Beautiful" || qualityLevelName == "Fantastic")
                {
                    QualitySettings.antiAliasing = 8;
                }
                else if (qualityLevelName == "Good")
                {
                    QualitySettings.antiAliasing = 4;
                }
                else if (qualityLevelName == "Simple")
                {
                    QualitySettings.antiAliasing = 4;
                }
                else
                {
                    QualitySettings.antiAliasing = 0;
                }
            }
            else
            {
                QualitySettings.antiAliasing = 0;
            }
        }

        /// <summary>
        /// Toggles the vignette effect on the iso-world camera and does nothing when the world, its
        /// camera or the component is missing.
        /// </summary>
        private void ConfigureIsoWorldEffects(bool on)
        {
            if (IsoWorld.Instance != null && IsoWorld.Instance.isoWorldCamera != null)
            {
                VignetteAndChromaticAberration isoWorldImageEffect = IsoWorld.Instance.isoWorldCamera.GetComponent<VignetteAndChromaticAberration>();
                if (isoWorldImageEffect != null)
                {
                    isoWorldImageEffect.enabled = on;
                }
            }
        }

        /// <summary>
        /// Unlike ConfigureIsoWorldEffects this has no null checks, so the splash reference manager
        /// and all three effect components on editorShapesCamera must exist before it is called.
        /// </summary>
        private void ConfigureImageEffects(bool on)
        {
            // main camera
            ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<VignetteAndChromaticAberration>().enabled = on;
            ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<BloomOptimized>().enabled = on;
            ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<ScreenSpaceAmbientOcclusion>().enabled = on;

            imageEffectsOn = on;
        }

        /// <summary>
        /// Only stores the flag and toggles the shadow collector object; callers must make sure
        /// ReferenceManagerEditor.Instance is set, as SetQuality does.
        /// </summary>
        private void ConfigureShaders(bool on)
        {
            highQualityShadersOn = on;

            ReferenceManagerEditor.Instance.platformShadowCollector.SetActive(on);
        }

        protected void Update()
        {
            // The editor counts as entered on the first frame it is enabled while inEditor is
            // still false. That frame only resets the average, and later frames add samples.
            if (!inEditor && ReferenceManagerEditor.Instance != null && ShapeManager.Instance.isEditorEnabled)
            {

                // we've entered the editor so reset data
                numberOfFpsDataPoints = 0;
                currentAverageFps = 0.0f;
                inEditor = true;

            }
            else
            {

                numberOfFpsDataPoints++;

                // Incremental mean: avg += (sample - avg) / n. Example: with an average of 30 over
                // 2 frames, a 0.025 s frame (40 fps) makes n = 3 and gives 30 + 10 / 3 ≈ 33.3.
                // Samples are also taken outside the editor, and the next entry discards them.
                currentAverageFps += (1.0f / Time.deltaTime - currentAverageFps) / numberOfFpsDataPoints;

            }

            // Clearing the flag whenever the editor is absent or disabled means the next entry
            // resets the average again.
            if (ReferenceManagerEditor.Instance == null || !ShapeManager.Instance.isEditorEnabled)
            {

                // we're not in the editor
                inEditor = false;

            }

            // A change in width, height or the full-screen flag triggers one pass of resize
            // handling before the stored values are updated.
            if (currentScreenWidth != Screen.width || currentScreenHeight != Screen.height || currentFullScreen != Screen.fullScreen)
            {

                // Going full screen uses the size captured in Awake, not the size the window had
                // before.
                if (Screen.fullScreen == true)
                {
                    Screen.SetResolution(fullScreenWidth, fullScreenHeight, true);
                }

                if (SocialManager.Instance.isImageMaker)
                {
                    SetGeneratorRes();
                }

                currentScreenWidth = Screen.width;
                currentScreenHeight = Screen.height;
                currentFullScreen = Screen.fullScreen;

                // reset logo position if necessary
                if (ShapeManager.Instance != null)
                {
                    ShapeManager.Instance.logoPositionSet = false;
                }

                // refresh prize popup if necessary
                if (GameMaker.Instance != null)
                {
                    GameKit gameKit = GameMaker.Instance.ActiveGame as GameKit;
                    if (gameKit != null)
                    {
                        QuizDisplay quizDisplay = gameKit.GetCurrentQuizUI(false);
                        if (quizDisplay != null && quizDisplay.titleLabel != null)
                        {
                            quizDisplay.titleLabel.MarkAsChanged();
                        }
                    }
                }

            }

            if (!SocialManager.Instance.isImageMaker && Screen.dpi >= 200 && currentScreenWidth == 1024 && currentScreenHeight == 768)
            {
                Screen.SetResolution(fullScreenWidth, (int)(1.0f * fullScreenWidth * fullScreenHeight / fullScreenWidth), false);
            }

        }

        /// <summary>
        /// Coroutine that checks frame times once per frame. A frame counts as steady when its
        /// duration differs from the previous one by less than 20% of its own duration, and any
        /// unsteady frame resets the count. The loop ends after maxTime seconds, or earlier once
        /// the count of consecutive steady frames reaches maxTime. Example: after a 1/30 s (≈0.0333
        /// s) frame, a 0.04 s frame gives |0.04 - 0.0333| / 0.04 ≈ 0.17, which counts as steady.
        /// </summary>
        public System.Collections.IEnumerator WaitForStableFrameRate(float maxTime)
        {

            float varianceThreshold = 0.2f;
            float startTime = Time.time;
            float lastFrameTime = startTime;
            float lastFrameDuration = 1.0f / 30.0f;
            int framesWithinThreshold = 0;
            while ((Time.time - startTime) < maxTime && framesWithinThreshold < maxTime)
            {

                yield return null;
                float currentFrameDuration = Time.time - lastFrameTime;
                float frameDurationVariance = Mathf.Abs((currentFrameDuration - lastFrameDuration) / currentFrameDuration);
                if (frameDurationVariance < varianceThreshold)
                {
                    framesWithinThreshold++;
                }
                else
                {
                    framesWithinThreshold = 0;
                }
                lastFrameTime = Time.time;
                lastFrameDuration = currentFrameDuration;
            }
        }

        /// <summary>
        /// Unity calls this with true when the app goes to the background and false when it
        /// returns. Nothing happens unless DesignManager exists. Clearing and reloading the gallery
        /// also depend on IsLowMemoryDevice, while notification polling restarts on every resume.
        /// </summary>
        public void OnApplicationPause(bool pauseStatus)
        {
            if (DesignManager.Instance != null)
            {

                if (pauseStatus)
                {

                    // we're going into the background

                    // remove thumbnail textures to save memory
                    if (IsLowMemoryDevice())
                    {
                        DesignManager.Instance.ClearGalleryItems();
                    }

                }
                else
                {

                    // we're resuming from the background

                    if (IsLowMemoryDevice())
                    {

                        // Images will be cached again by the gallery in images only mode
                        // so force the images load if in home menu by calling ChangeGallery again
                        if (ReferenceManagerStart.Instance.homePageCamera.enabled == true && DesignManager.Instance.previousGallery != null)
                        {
                            // Kept before the field is cleared so it can be passed back to
                            // ChangeGallery.
                            UIButtonSelectable tempPreviousGallery = DesignManager.Instance.previousGallery;
                            DesignManager.Instance.previousGallery = null; // make it null as ChangeGallery won't do anything if previous and current are same
                            DesignManager.Instance.ChangeGallery(tempPreviousGallery, false, false, false);
                        }

                    }

                    NotificationsManager.Instance.secondsBeforeNextPoll = 0; // resume polling
                }
            }
        }
    }
}

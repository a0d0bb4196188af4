/*
 * Holds Inspector-assigned references for the splash, home and login screens, along with a colour
 * palette and shared cameras, and publishes itself through a static Instance set in Awake.
 * ReferenceManagerEditor reads editorShapesCamera and trucksCheckbox during its own Awake, so this
 * Awake must run first. Start sets objects spinning with iTween, and a coroutine can cycle
 * full-screen mode. A public method forwards a back action to the active quiz.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.Legacy
{
    public class ReferenceManagerSplash : MonoBehaviour
    {
        public static ReferenceManagerSplash Instance;

        public GameObject uiBlockerInvisible;

        /// <summary>
        /// Named palette colours, with their values supplied in the Inspector.
        /// </summary>
        public Color colourTurquoise;
        public Color colourTurquoise50;
        public Color colourTurquoise25;
        public Color colourLime;
        public Color colourSunny;
        public Color colourWarmRed;
        public Color colourKombiOrange;
        public Color colourMusk;
        public Color colourHubbaBubba;
        public Color colourBlue;
        public Color colourBrightBlue;
        public Color colourLightGrey;
        public Color colourMidGrey;
        public Color colourCharcoal;

        public Transform popupHighRoot;
        public GameObject overlayPanel;
        public GameObject tooltip;
        public UILabel tooltipOnlyTitleLabel;
        public UILabel tooltipWithDescriptionTitleLabel;
        public UILabel tooltipDescriptionLabel;
        public GameObject tooltipWithDescription;
        public GameObject tooltipTitleOnly;
        public UISprite tooltipTitleOnlyBackgroundSprite;
        public UISprite tooltipWithDescriptionBackgroundSprite;
        public Vector2 tooltipOffset;

        [Header("Tween On Start")]
        public GameObject[] objectsToTweenOnStart;

        [Header("3D Objects & Lighting")]
        public Light userProfileLight;
        public UIToggle trucksCheckbox;
        public MaterialColorPicker wheelsColorPicker;
        public MaterialColorPicker trucksColorPicker;
        public UIButtonSelectable wheelsColorButton;
        public UIButtonSelectable trucksColorButton;

        [Header("Powered By Ollie")]
        public GameObject poweredBySprite;

        [Header("3D Home Screen")]
        public GameObject infoPanel;
        public GameObject cyneraInfoPanel;
        public GameObject ollieInfoPanel;
        public GameObject curatorObjects;

        //Debug Console
        public UILabel debugLabel;

        public GameObject menuButtons;

        public List<Camera> sceneCameras = new List<Camera>();
        public Camera home3DSceneCamera;
        public Camera loginScreenCamera;
        public Camera editorShapesCamera;
        public Animator shapesCameraAnim;

        public Camera designBoundsCamera;
        public Camera manipulationControlsCamera;
        public Camera popupsCamera;
        public Transform editorTopLeft;
        public Transform editorBottomRight;
        public Transform fullScreenBottomRight;

        public UISprite home3DSceneBackground;

        public Transform home3DSceneTransformDefault;
        public Transform home3DSceneTransformMyDesigns;
        public Transform home3DSceneTransformSettings;
        public Transform home3DSceneTransformHelp;
        public Transform home3DSceneTransformApproached;
        public Transform[] home3DSceneTransformLoginOrNew;
        public Transform[] home3DSceneTransformLetsCreate;
        public Transform[] home3DSceneTransformDoYouUse;
        public Transform home3DSceneTransformWelcomeHero;
        public Hero editorHero;

        //For Creating Meshes
        public GameObject meshCreator;

        //Mobile Suggestion Panel on App Launch
        public GameObject mobileSuggestionPanel;
        public UIGrid mobileSuggestionGrid;
        public GameObject mobileAtUserButtonPrefab;

        public UIFont font;

        public GameObject reflectionProbe;

        public GameObject movieBase;
        public MicrophoneInput micInput;

        public GameObject logoPlane;
        public Transform heroSpawnTransform;
        public GameObject cameraCubeController;
        public Transform cameraCubeAnchor;

        void Awake()
        {
            // Assigned with no check for an existing instance, so the last one to awaken replaces
            // any earlier one.
            Instance = this;
        }

        void Start()
        {
            // iTween's RotateBy counts amounts in full turns. With z = -1, each object spins one
            // full revolution in the negative direction around its z axis every 7 seconds, at a
            // constant rate and repeating forever.
            foreach (GameObject obj in objectsToTweenOnStart)
            {
                iTween.RotateBy(obj, iTween.Hash("z", -1f, "time", 7f, "easetype", "linear", "looptype", "loop"));
            }
        }

        IEnumerator FixMacbookProRetina()
        {
            // Runs only when the game is already full screen and the last entry of
            // Screen.resolutions is wider than 2048 pixels; the Length check keeps the index from
            // going to -1. For example, a last entry 2880 wide qualifies, while one 1920 wide does
            // not.
            if (Screen.fullScreen && Screen.resolutions.Length > 0 && Screen.resolutions[Screen.resolutions.Length - 1].width > 2048)
            {
                // Leaves and re-enters full-screen mode, yielding one frame after each change so
                // each switch can take effect before the next.
                Screen.fullScreen = false;
                yield return null;
                Screen.fullScreen = true;
                yield return null;
            }
        }

        public void GoBackFromQuizChallenge()
        {
            // The as cast gives null when the active game is not a GameKit. That case ends the
            // method without effect, as does a missing quiz UI.
            GameKit gameKit = GameMaker.Instance.ActiveGame as GameKit;
            if (gameKit)
            {
                QuizDisplay currentQuiz = gameKit.GetCurrentQuizUI(false);
                if (currentQuiz != null)
                {
                    currentQuiz.OnBackButtonPressed();
                }
            }
        }



        public void AddDebugText(string message)
        {
        }
    }
}

/*
 * Collects compile-time constants used across the program: popup identifiers, preference key
 * strings, default sizes, auth class type tags, shadow distances, scene and loader names, and an
 * asset path. Every member is const, so each value is copied into the code that references it at
 * compile time, and changing one means rebuilding every assembly that uses it. Nothing here holds
 * state or runs logic. The class only gathers strings and numbers that must match exactly wherever
 * they are compared, so editing a string changes which popup, key or scene is found.
 */
using UnityEngine;
using System.IO;

namespace Custom.Tool
{
    public class CustomConstantUtils
    {
        /// <summary>
        /// Popup identifiers are PascalCase strings that differ from their constant names, so any
        /// comparison by string must match the value exactly, including case.
        /// </summary>
        public const string APP_PAUSE_POPUP_STR = "AppPausePopup";
        public const string AR_SETUP_POPUP_STR = "ARSetupPopup";
        public const string EDITOR_MESSAGE_POPUP_STR = "EditorMessagePopup";
        public const string EDITOR_PROGRESS_Popup_STR = "EditorProgressPopup";
        public const string LOADING_ICON_POPUP_STR = "LoadingIconPopup";
        public const string PRINT_CHECK_WARNING_POPUP_STR = "PrintCheckWarningPopup";
        public const string PRINT_CHECK_SLOT_LOCKED_POPUP_STR = "PrintCheckSlotLockedPopup";
        public const string PRINT_CHECK_NO_SLOTS_POPUP_STR = "PrintCheckNoSlotsPopup";
        public const string UNITY_VIDEO_PLAY_POPUP_STR = "UnityVideoPlayPopup";
        public const string INPUT_GESTURE_POPUP_STR = "InputGesturePopup";
        public const string SKETCH_TUTORIAL_SELECTION_POPUP = "SketchTutorialSelectionPopup";
        public const string TEACHER_TRIAL_POPUP_STR = "TeacherTrialPopup";
        public const string TEACHER_AND_SCHOOL_INFORMATION_POPUP_STR = "TeacherAndSchoolInformationPopup";
        public const string AI_REVIEW_POPUP = "AIDesignReviewPopup";
        public const string CHANGE_INPUT_POPUP = "ChangeInputPopup";
        public const string DOWNLOAD_3D_FILE_POPUP = "Download3dFilePopup";
        public const string CHALLENGE_COURSE_AUTH_CLASSES_CONFIRM_POPUP_STR = "ChallengeCourseAuthClassConfirmPopup";
        public const string KEYS_TO_SUCCESS_POPUP = "KeysToSuccessPopup";
        public const string TERMS_AND_CONDITIONS_POPUP = "TermsAndConditionsPopup";
        public const string COMPETITION_REMINDER_POPUP = "CompetitionReminderPopup";
        public const string COMPETITION_THANK_YOU_POPUP = "CompetitionThankYouPopup";
        public const string COMPETITION_REQUIRE_KEYS_POPUP = "CompetitionRequireKeysPopup";
        public const string HOME_TO_PLANET_CONFIRM_POPUP = "HomeToPlanetConfirmPopup";
        public const string COMPETITION_REQUIRE_VIDEO_POPUP = "CompetitionRequireVideoPopup";

        /// <summary>
        /// Each Prefix value is exactly the start of its X, Y and Z keys, so per-axis keys can also
        /// be built by appending an axis letter to the prefix; both forms must change together if
        /// either is renamed.
        /// </summary>
        public const string ME_PlayerPrefs_BlockerEditingSizePrefix = "BlockerEditingSize";
        public const string ME_PlayerPrefs_BlockerEditingSizeX = "BlockerEditingSizeX";
        public const string ME_PlayerPrefs_BlockerEditingSizeY = "BlockerEditingSizeY";
        public const string ME_PlayerPrefs_BlockerEditingSizeZ = "BlockerEditingSizeZ";
        public const string ME_PlayerPrefs_PlatformSizePrefix = "PlatformSize";
        public const string ME_PlayerPrefs_PlatformSizeX = "PlatformSizeX";
        public const string ME_PlayerPrefs_PlatformSizeY = "PlatformSizeY";
        public const string ME_PlayerPrefs_PlatformSizeZ = "PlatformSizeZ";
        public const string ME_PlayerPrefs_SelectedInputMode = "SelectedInputMode";
        public const string ME_PlayerPrefs_SeenKeysToSuccess = "SeenKeysToSuccess";
        public const string ME_PlayerPrefs_SeenCompetitionVideo = "SeenCompetitionVideo";
        public const string ME_PlayerPrefs_CompetitionGatesForId = "CompetitionGatesForId";

        /// <summary>
        /// These are plain integers with no unit given here; the blocker default is half the
        /// platform default.
        /// </summary>
        public const int DefaultBlockerEditingSize = 40;
        public const int DefaultShaperPlatformSize = 80;

        /// <summary>
        /// Each value ends in Classes, which the constant names omit, so compare against the value
        /// and not the name.
        /// </summary>
        public const string AuthClassType_Google = "GoogleClasses";
        public const string AuthClassType_Clever = "CleverClasses";
        public const string AuthClassType_UAEMOE = "UAEMOEClasses";

        /// <summary>
        /// These are typed as float; the legacy value is 75 times the other two, which are equal.
        /// </summary>
        public const float ShadowDistance_LegacySystem = 2250;
        public const float ShadowDistance_PlanetCollab = 30;
        public const float ShadowDistance_Maze = 30;


        #region  SceneNames
        /// <summary>
        /// The newer scene names all start with Maker3D_ and the three legacy names do not, so a
        /// test by that prefix matches only the newer set.
        /// </summary>
        public const string Legacy_SplashSceneName = "M3DSplashAnim";
        public const string Legacy_StartSceneName = "Maker3DStart";
        public const string Legacy_EditorSceneName = "Maker3DEditor";
        public const string MakersSplashOnlySceneName = "Maker3D_SplashOnlyScene";
        public const string MakersPersistentDataSceneName = "Maker3D_PersistentDataScene";   
        public const string MakersPlanetCollabSceneName = "Maker3D_PlanetCollabScene";
        public const string MakersAdvanceModuleSceneName = "Maker3D_AdvanceModuleScene";
        public const string MakersMeshImporterSceneName = "Maker3D_MeshImporterScene";

        public const string ME_AdvanceModuleLoader = "AdvanceModuleLoader";
        public const string ME_PlanetCollabModuleLoader = "PlanetCollabModuleLoader";

        /// <summary>
        /// The value repeats the constant's own name, so it cannot collide with the other strings
        /// in this class.
        /// </summary>
        public const string ME_PlanetEnterFrom_ChallengeCourseCard = "ME_PlanetEnterFrom_ChallengeCourseCard";
        #endregion

        // Path
        public const string ME_Logo_Icon_Image_Path = "Assets/4_Textures/Maker3D/AppLogoIcon_1024x1024_2026.png";
    }
}

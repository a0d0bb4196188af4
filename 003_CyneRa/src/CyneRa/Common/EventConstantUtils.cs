/*
 * Holds event name strings for login, the common module and scene loader, and the sketch module.
 * The class is EventName and sits in namespace CyneRa.Utilities.
 */
namespace CyneRa.Utilities
{
    public static class EventName
    {
        // For UAE login

        public const string ME_LoginBtnEvent_ESE = "OnUAEESELoginBtnClicked";

        // For Common Loader

        public const string ME_OnInitializingSubModule = nameof(ME_OnInitializingSubModule);

        /// <summary>
        /// Most values come from nameof and equal their names, so renaming one of them changes its
        /// event string.
        /// </summary>
        public const string ME_OnSubModuleInitialized = nameof(ME_OnSubModuleInitialized);

        public const string ME_OnDisposingSubmodule = nameof(ME_OnDisposingSubmodule);

        public const string ME_OnSubModuleDisposed = nameof(ME_OnSubModuleDisposed);

        public const string ME_TryOpenScene = nameof(ME_TryOpenScene);

        public const string ME_SceneLoadComplete = nameof(ME_SceneLoadComplete);

        public const string ME_SceneLoadingProgressChange = nameof(ME_SceneLoadingProgressChange);

        public const string ME_ShowLoadProgressScreen = nameof(ME_ShowLoadProgressScreen);

        public const string ME_TryUnloadScene = nameof(ME_TryUnloadScene);

        public const string ME_UnloadSceneComplete = nameof(ME_UnloadSceneComplete);

        public const string ME_TrySetActiveScene = nameof(ME_TrySetActiveScene);

        public const string ME_SplashScenePlayComplete = nameof(ME_SplashScenePlayComplete);

        /// <summary>
        /// This string differs from the constant's name in letter case, so matching code must use
        /// the constant or this exact text.
        /// </summary>
        public const string ME_TriggerAIReviewButton = "ME_TriggerAIREviewButton";

        public const string ME_TryInitSaveLocalLogFileProcess = nameof(ME_TryInitSaveLocalLogFileProcess);

        // For Sketch Module

        public const string ME_OnInitializingSketchDesignCopy = nameof(ME_OnInitializingSketchDesignCopy);
    }
}

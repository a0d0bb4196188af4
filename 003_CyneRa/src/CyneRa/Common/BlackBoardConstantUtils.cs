/*
 * Holds the string keys under which shared values are stored on one named blackboard. The values
 * are plain literals, so renaming a constant leaves its key unchanged. Editing a string changes
 * the key that every reader and writer must match.
 */
namespace CyneRa.Common
{
    public static class BlackBoardConstantUtils
    {
        /// <summary>
        /// This name is the same string as MeshImportConstants.CyneRaBlackBoard, so both refer to
        /// one blackboard.
        /// </summary>
        public const string ME_BlackBoard = "CyneRaBlackBoard";

        /// <summary>
        /// Each of these keys matches its constant's name letter for letter, but only because the
        /// literals were typed that way.
        /// </summary>
        public const string ME_WebPipeClient = "ME_WebPipeClient";
        public const string ME_ClientSessionToken = "ME_ClientSessionToken";
        public const string ME_SessionToken = "ME_SessionToken";
        public const string ME_UserName = "ME_UserName";
        public const string ME_UserID = "ME_UserID";
        public const string ME_PlayerOwnedDesigns = "ME_PlayerOwnedDesigns";

        public const string ME_ServerUrl = "ME_ServerUrl";

        /// <summary>
        /// The Is-prefixed keys read as flags by name only. The type of each stored value is set by
        /// whoever writes it, not by these constants.
        /// </summary>
        public const string ME_IsAdmin = "ME_IsAdmin";
        public const string ME_IsLoggedIn = "ME_IsLoggedIn";
        public const string ME_IsConnectedToInternet = "ME_IsConnectedToInternet";
        public const string ME_AppVersion = "ME_AppVersion";
        public const string ME_DeviceModel = "ME_DeviceModel";
        public const string ME_OperatingSystem = "ME_OperatingSystem";

        public const string ME_UsingUnifiedHttpClient = "ME_UsingUnifiedHttpClient";
        public const string ME_UsingNativeRequest = "ME_UsingNativeRequest";
        public const string ME_UseWWW = "ME_UseWWW";
        public const string ME_SingleRequestMode = "ME_SingleRequestMode";
        public const string ME_RequestInProgress = "ME_RequestInProgress";

        public const string ME_AssetRootURL = "ME_AssetRootURL";
        public const string ME_PATH_DESIGNS = "ME_PATH_DESIGNS";
        /// <summary>
        /// The key string here is singular, unlike the constant's name, so any code that finds this
        /// slot by its literal text must use the string, not the name.
        /// </summary>
        public const string ME_Matcap_Textures = "ME_Matcap_Texture";

        public const string ME_TargetPlanetCode = "ME_TargetPlanetCode";
        public const string ME_PreloadMissionData = "ME_PreloadMissionData";
        public const string ME_PlanetTargetChallengeCourse = "ME_PlanetTargetChallengeCourse";
        public const string ME_Legacy_UserLevel = "ME_Legacy_UserLevel";
        public const string ME_IsSchoolUser = "ME_IsSchoolUser";
        public const string ME_PlanetModuleLoadingStatus = "ME_PlanetModuleLoadingStatus";
    }
}

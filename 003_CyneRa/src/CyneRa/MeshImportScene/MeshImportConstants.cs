/*
 * Holds the string names of a mesh import flow's popup, shared slots, UI events and flow events.
 * Values are plain literals, so renaming a constant keeps its string. Only editing the text
 * changes what senders and listeners match.
 */
namespace CyneRa.MeshImportScene
{
    public static class MeshImportConstants
    {
        /// <summary>
        /// The popup name string differs from the constant's name, so code that looks the popup up
        /// by text must use this string.
        /// </summary>
        public const string MeshImport_SnapshotViewPopupName = "MeshImporterSnapshotViewPopup";

        /// <summary>
        /// This is the same text as BlackBoardConstantUtils.ME_BlackBoard. Change both together, or
        /// the two constants will point at different blackboards.
        /// </summary>
        public const string CyneRaBlackBoard = "CyneRaBlackBoard";

        public const string CyneRa_ShapeCamera = "CyneRa_ShapeCamera";

        /// <summary>
        /// The next four keys name data slots, not events: imported mesh data, snapshot texture,
        /// data model mesh and view shape.
        /// </summary>
        public const string MeshImport_CurrentImportedMeshData = "MeshImport_CurrentImportedMeshData";

        public const string MeshImport_SnapshotTexture = "MeshImport_SnapshotTexture";

        public const string MeshImport_ImportedDataModelMesh = "MeshImport_ImportedDataModelMesh";

        public const string MeshImport_ImportedViewShape = "MeshImport_ImportedViewShape";

        public const string MeshImport_UIEvent_OnSnapshotBtnClick = "MeshImport_UIEvent_OnSnapshotBtnClick";

        public const string MeshImport_UIEvent_OnExitBtnClick = "MeshImport_UIEvent_OnExitBtnClick";

        public const string MeshImport_UIEvent_OnResyncBtnClick = "MeshImport_UIEvent_OnResyncBtnClick";

        public const string MeshImport_UIEvent_OnSubmitBtnClick = "MeshImport_UIEvent_OnSubmitBtnClick";

        public const string MeshImportEvent_ShowLoadingCover = "MeshImportEvent_ShowLoadingCover";

        public const string MeshImportEvent_HideLoadingCover = "MeshImportEvent_HideLoadingCover";

        public const string MeshImport_UIEvent_OnNextBtnClick = "MeshImport_UIEvent_OnNextBtnClick";

        public const string MeshImport_UIEvent_OnBackBtnClick = "MeshImport_UIEvent_OnBackBtnClick";

        public const string MeshImport_UIEvent_OnMeshNameSubmit = "MeshImport_UIEvent_OnMeshNameSubmit";

        public const string MeshImport_UIEvent_OnMeshPriceSubmit = "MeshImport_UIEvent_OnMeshPriceSubmit";

        public const string MeshImport_UIEvent_OnMeshDescriptionSubmit = "MeshImport_UIEvent_OnMeshDescriptionSubmit";

        public const string MeshImport_UIEvent_OnUploadProcessMessageConfirmed =
            "MeshImport_UIEvent_OnUploadProcessMessageConfirmed";

        public const string MeshImport_UIEvent_OnErrorMessageConfirmed = "MeshImport_UIEvent_OnErrorMessageConfirmed";

        /// <summary>
        /// The flow events, from TryChangeFSMState to ThrowError, use the MeshImportEvent_ prefix,
        /// which has no underscore before Event, unlike the UI events.
        /// </summary>
        public const string MeshImportEvent_TryChangeFSMState = "MeshImportEvent_TryChangeFSMState";
        public const string MeshImportEvent_DisposeAll = "MeshImportEvent_DisposeAll";
        public const string MeshImportEvent_TakeSnapshot = "MeshImportEvent_TakeSnapshot";
        public const string MeshImportEvent_UploadToServerCompleted = "MeshImportEvent_UploadToServerCompleted";
        public const string MeshImportEvent_ThrowError = "MeshImportEvent_ThrowError";
    }
}

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using static Player.SceneBuilder;

namespace Player
{
    /// <summary>
    /// The mesh importer's popup, "MeshImporterSnapshotViewPopup" in Doozy's popup database, which the shape explorer shows once
    /// an imported mesh is on the canvas: the popup with its five pages (intro, user adjust, snapshot, description, submit),
    /// each with its header, message and back/next buttons, the importer's state machine (idle, resync, screenshot, submit,
    /// dispose states cloned at start) and its event handler. The prefab is kept inactive across scene loads; each showing
    /// is a copy, gone when the importer disposes it. (The project names a scene "Maker3D_MeshImporterScene"; nothing opens it.)
    /// </summary>
    public static class MeshImporterScene
    {
        public const string PopupName = "MeshImporterSnapshotViewPopup";

        static readonly string[] States =
        {
            "CyneRa.MeshImportScene.MeshImportState_Idle",
            "CyneRa.MeshImportScene.MeshImportState_Resync",
            "CyneRa.MeshImportScene.MeshImportState_Screenshot",
            "CyneRa.MeshImportScene.MeshImportState_Submit",
            "CyneRa.MeshImportScene.MeshImportState_Dispose",
        };

        public static void Register()
        {
            var holder = Make("MeshImporterPopupPrefab", null, false);
            Object.DontDestroyOnLoad(holder);
            var popupObject = MakeUI(PopupName, holder.transform);

            // The state machine: candidates sit under an inactive root and are cloned under the runtime root.
            var fsmObject = Make("MeshImporterFSM", popupObject.transform);
            var candidates = Make("StateCandidates", fsmObject.transform, false);
            var runtimeRoot = Make("RuntimeStates", fsmObject.transform);
            var stateList = new List<Component>();
            foreach (var stateType in States)
            {
                var state = Add(Make(stateType.Substring(stateType.LastIndexOf('.') + 1), candidates.transform), stateType);
                if (state != null) stateList.Add(state);
            }
            var fsm = Add(fsmObject, "CyneRa.MeshImportScene.MeshImporterFSM");
            Set(fsm, "_stateCandidates", stateList);
            Set(fsm, "_runtimeStateRoot", runtimeRoot.transform);
            Add(Make("MeshImporterEventHandler", popupObject.transform), "CyneRa.MeshImportScene.MeshImporterEventHandler");

            // The popup and its pages.
            var pages = new List<Component>();
            pages.Add(Page(popupObject.transform, "Intro", "_headerText", "_messageText", "_backBtn", "_nextBtn"));
            pages.Add(Page(popupObject.transform, "UserAdjust", "_headerText", "_messageText", "_reSyncBtn", "_backBtn", "_nextBtn"));
            pages.Add(Page(popupObject.transform, "Snapshot", "_headerText", "_messageText", "_snapshotImage", "_takeSnapshotBtn", "_backBtn", "_nextBtn"));
            pages.Add(Page(popupObject.transform, "Description", "_meshNameInputField", "_meshPriceInputField", "_meshDescriptionInputField", "_backBtn", "_nextBtn"));
            pages.Add(Page(popupObject.transform, "Submit", "_headerText", "_messageText", "_snapshotImage", "_submitBtn", "_backBtn"));
            pages.RemoveAll(p => p == null);

            var loadingCover = MakeUI("LoadingCover", popupObject.transform, false);
            var success = MakeUI("UploadSuccessMessage", popupObject.transform, false);
            var failed = MakeUI("UploadFailedMessage", popupObject.transform, false);
            var error = MakeUI("ErrorMessage", popupObject.transform, false);
            var confirmSuccess = MakeUI("ConfirmButton", success.transform).AddComponent<Button>();
            var confirmFailed = MakeUI("ConfirmButton", failed.transform).AddComponent<Button>();
            var errorConfirm = MakeUI("ConfirmButton", error.transform).AddComponent<Button>();

            var popup = Add(popupObject, "CyneRa.MeshImportScene.MeshImporterViewPopupUI");
            Set(popup, "_loadingCover", loadingCover);
            Set(popup, "_uploadMessageConfirmBtns", new List<Button> { confirmSuccess, confirmFailed });
            Set(popup, "_uploadSuccessMessage", success);
            Set(popup, "_uploadFailedMessage", failed);
            Set(popup, "_errorMessage", error);
            Set(popup, "_errorMessageConfirmBtn", errorConfirm);
            Set(popup, "_childPages", pages);
            // What the prefab gives every other serialized field (the page shown so far is "", not null).
            foreach (var component in popupObject.GetComponentsInChildren<MonoBehaviour>(true)) SceneReferences.Fill(component, 1, "CurrentImportState");
            Doozy.Engine.UI.UIPopup.RegisterPopup(PopupName, popupObject);
        }

        /// <summary>
        /// A page object "Page_{name}" with the page component and one child per serialized widget field. Only the
        /// intro page starts shown: the popup shows a page by hiding the one before it, and a page reads its data
        /// when it first starts.
        /// </summary>
        static Component Page(Transform parent, string name, params string[] widgets)
        {
            var pageObject = MakeUI("Page_" + name, parent, name == "Intro");
            var page = Add(pageObject, "CyneRa.MeshImportScene.MeshImportPopPage_" + name);
            if (page == null) return null;
            foreach (var widget in widgets)
            {
                var child = MakeUI(widget.TrimStart('_'), pageObject.transform);
                Component value;
                if (widget.EndsWith("Btn")) value = child.AddComponent<Button>();
                else if (widget.EndsWith("Image")) value = child.AddComponent<RawImage>();
                else if (widget.EndsWith("InputField")) value = child.AddComponent<TMPro.TMP_InputField>();
                else value = child.AddComponent<TMPro.TextMeshProUGUI>();
                Set(page, widget, value);
            }
            return page;
        }
    }
}

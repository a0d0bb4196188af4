/*
 * Hosts the mesh-import pages and moves between them in a fixed order: Intro, Description,
 * UserAdjust, Snapshot, Submit. Pages report button clicks as events; this popup listens for next
 * and back, looks up the current page name and shows the neighbouring page, hiding the old one. It
 * also shows the loading cover, upload result and error messages in response to events, relays
 * their confirm buttons as events of its own, and on a dispose-all event tears the pages down and
 * hides itself. Pages are registered by their PageName, so the names in the switch statements must
 * match those constants.
 */
using System.Collections.Generic;
using Custom.PriorityEventService;
using CyneRa.Legacy;
using NodeCanvas.Framework;
using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.MeshImportScene
{
    /// <summary>
    /// This Popup UI Manages All Mesh-Import Related UI Pages
    /// </summary>
    public class MeshImporterViewPopupUI : UIPopupExtension
    {
        [Header("Sub-Components")]
        [SerializeField] private GameObject _loadingCover = null;
        
        [SerializeField] private List<Button> _uploadMessageConfirmBtns = null;
        [SerializeField] private GameObject _uploadSuccessMessage = null;
        [SerializeField] private GameObject _uploadFailedMessage = null;

        [SerializeField] private GameObject _errorMessage = null;
        [SerializeField] private Button _errorMessageConfirmBtn = null;
        
        [SerializeField] private List<MeshImportPopPage_Base> _childPages = null;
        /// <summary>
        /// currentPageName holds the key of the page shown last; it drives the next and back
        /// switches and names the page that is hidden when another is shown.
        /// </summary>
        [Header("Runtime Datas")]
        public string currentPageName;
        
        //Dictionary for Containing Loaded Pages
        private Dictionary<string, MeshImportPopPage_Base> _loadedPageDictionry = new Dictionary<string, MeshImportPopPage_Base>();
        
        //Global BlackBoard For Data Transference
        private GlobalBlackboard _meshImporterBlackboard = null;

#region  Lifecycle methods
        public override void Start()
        {
            base.Start();
            
            // Pages are loaded before the listeners are added, so the dictionary is filled by the
            // time this popup handles its first next or back event.
            InitPages();
            
            InitMessageBtns(true);
            InitLocalBlackboard();
            InitServiceEventListeners(true);
        }

        public override void OnDestroy()
        {
            // Pages are not disposed here; each page calls its own DisposePage from its OnDestroy.
            base.OnDestroy();
            
            InitMessageBtns(false);
            InitServiceEventListeners(false);
        }

#endregion  //  Lifecycle methods

#region  Local methods
        /// <summary>
        /// Disposes and forgets any pages from an earlier load, then initialises each child page
        /// with this popup as its owner and stores it under its PageName. Two pages with the same
        /// PageName make Dictionary.Add throw. Finally the intro page is shown; with no child pages
        /// the method returns before that.
        /// </summary>
        private void InitPages()
        {
            CleanupLocalPageDatas();
            
            if (_childPages == null) return;
            if (_childPages.Count == 0) return;
            
            foreach (var page in _childPages)
            {
                page.InitPage(this);
                _loadedPageDictionry.Add(page.PageName, page);
            }
            
            ShowPage("MeshImportPopPage_Intro");
        }

        private void InitLocalBlackboard()
        {
            if (_meshImporterBlackboard != null) return;
            _meshImporterBlackboard = GlobalBlackboard.Find("CyneRaBlackBoard");
        }

        private void InitServiceEventListeners(bool isAdd)
        {
            //Remove Listeners To Prevent Duplicate Invokation
            MeshImporterEventService.RemoveListener("MeshImportEvent_ShowLoadingCover", OnShowLoadingCoverListener);
            MeshImporterEventService.RemoveListener("MeshImportEvent_HideLoadingCover", OnHideLoadingCoverListener);
            MeshImporterEventService.RemoveListener("MeshImportEvent_DisposeAll", OnDisposeAllListener);
            
            MeshImporterEventService.RemoveListener("MeshImport_UIEvent_OnNextBtnClick", OnNextBtnClickListener);
            MeshImporterEventService.RemoveListener("MeshImport_UIEvent_OnBackBtnClick", OnBackBtnClickListener);
            
            MeshImporterEventService.RemoveListener("MeshImportEvent_UploadToServerCompleted", OnMeshUploadCompleted);
            MeshImporterEventService.RemoveListener("MeshImportEvent_ThrowError", OnErrorThrowed);
            
            
            //Add Listeners Again if Enabled
            if (isAdd == false) return;

            MeshImporterEventService.AddListener("MeshImportEvent_ShowLoadingCover", OnShowLoadingCoverListener);
            MeshImporterEventService.AddListener("MeshImportEvent_HideLoadingCover", OnHideLoadingCoverListener);
            MeshImporterEventService.AddListener("MeshImportEvent_DisposeAll", OnDisposeAllListener);
            
            MeshImporterEventService.AddListener("MeshImport_UIEvent_OnNextBtnClick", OnNextBtnClickListener);
            MeshImporterEventService.AddListener("MeshImport_UIEvent_OnBackBtnClick", OnBackBtnClickListener);
                                                
            MeshImporterEventService.AddListener("MeshImportEvent_UploadToServerCompleted", OnMeshUploadCompleted);
            MeshImporterEventService.AddListener("MeshImportEvent_ThrowError", OnErrorThrowed);
        }

        /// <summary>
        /// Each confirm button is cleared before the handler is added, so repeated calls leave one
        /// handler per button; with false the buttons are only cleared. A null or empty list and a
        /// missing error button are skipped.
        /// </summary>
        private void InitMessageBtns(bool isAdd)
        {
            if ((_uploadMessageConfirmBtns != null) && (_uploadMessageConfirmBtns.Count > 0))
            {
                foreach (var confirmBtn in _uploadMessageConfirmBtns)
                {
                    confirmBtn.onClick.RemoveAllListeners();

                    if (isAdd == false) continue;
                    confirmBtn.onClick.AddListener(OnUploadProcessMessageConfirmed);
                }
            }

            if (_errorMessageConfirmBtn != null)
            {
                _errorMessageConfirmBtn.onClick.RemoveAllListeners();

                if (isAdd)
                {
                    _errorMessageConfirmBtn.onClick.AddListener(OnErrorMessageConfirmed);
                }
            }
        }
        
        /// <summary>
        /// Unknown names and an empty dictionary leave the current page unchanged. Otherwise the
        /// current page is hidden before currentPageName moves on; if currentPageName names no
        /// loaded page, HidePage simply does nothing.
        /// </summary>
        private void ShowPage(string nextPageName)
        {
            if (_loadedPageDictionry == null) return;
            if (_loadedPageDictionry.Count == 0) return;
            
            if (!_loadedPageDictionry.ContainsKey(nextPageName)) return;
            
            HidePage(currentPageName);
            currentPageName = nextPageName;
            
            _loadedPageDictionry[nextPageName].ShowPage(null);
        }

        private void HidePage(string pageName)
        {
            if (_loadedPageDictionry == null) return;
            if (_loadedPageDictionry.Count == 0) return;
            
            if (!_loadedPageDictionry.ContainsKey(pageName)) return;
            
            _loadedPageDictionry[pageName].HidePage(null);
        }

        private void OnDisposeAllListener()
        {
            CleanupLocalPageDatas();
            
            // After CleanupLocalPageDatas the dictionary is empty, so later next or back events
            // change nothing until InitPages runs again.
            this.Hide(false);
        }

        private void OnShowLoadingCoverListener()
        {
            _loadingCover.SetActive(true);
        }

        private void OnHideLoadingCoverListener()
        {
            _loadingCover.SetActive(false);
        }

        /// <summary>
        /// Moves one page forward from the current one; for example, on Snapshot it shows Submit.
        /// Submit has no case, so Next there does nothing.
        /// </summary>
        private void OnNextBtnClickListener()
        {
            switch (currentPageName)
            {
                case "MeshImportPopPage_Intro":
                    ShowPage("MeshImportPopPage_Description");
                    break;
                
                case "MeshImportPopPage_Description":
                    ShowPage("MeshImportPopPage_UserAdjust");
                    break;
                
                case "MeshImportPopPage_UserAdjust":
                    ShowPage("MeshImportPopPage_Snapshot");
                    break;
                
                case "MeshImportPopPage_Snapshot":
                    ShowPage("MeshImportPopPage_Submit");
                    break;
            }
        }

        /// <summary>
        /// The reverse of the next handler; Intro has no case, so Back there does nothing.
        /// </summary>
        private void OnBackBtnClickListener()
        {
            switch (currentPageName)
            {
                case "MeshImportPopPage_Submit":
                    ShowPage("MeshImportPopPage_Snapshot");
                    break;
                
                case "MeshImportPopPage_Snapshot":
                    ShowPage("MeshImportPopPage_UserAdjust");
                    break;
                
                case "MeshImportPopPage_UserAdjust":
                    ShowPage("MeshImportPopPage_Description");
                    break;
                
                case "MeshImportPopPage_Description":
                    ShowPage("MeshImportPopPage_Intro");
                    break;
            }
        }

        /// <summary>
        /// Every loaded page is disposed before the dictionary is cleared, so a page's resources,
        /// such as the Snapshot page's texture, are released before the page is forgotten.
        /// </summary>
        private void CleanupLocalPageDatas()
        {
            if (_loadedPageDictionry == null) return;
            if (_loadedPageDictionry.Count == 0) return;

            foreach (var loadedPage in _loadedPageDictionry)
            {
                loadedPage.Value.DisposePage();
            }
            
            _loadedPageDictionry.Clear();
        }

        private void OnMeshUploadCompleted(CustomEventData eventData)
        {
            // A null payload shows neither message; otherwise its bool picks the success or the
            // failure message.
            if (eventData == null) return;
            
            if (eventData.CustomBoolData)
            {
                _uploadSuccessMessage.SetActive(true);
            }
            else
            {
                _uploadFailedMessage.SetActive(true);
            }
        }

        private void OnErrorThrowed(CustomEventData eventData)
        {
            // The payload is not read; any error shows the same message.
            _errorMessage.SetActive(true);
        }

        /// <summary>
        /// Shared by every upload confirm button; the messages are not hidden here, only the event
        /// is raised.
        /// </summary>
        private void OnUploadProcessMessageConfirmed()
        {
            MeshImporterEventService.TriggerEvent("MeshImport_UIEvent_OnUploadProcessMessageConfirmed");
        }

        private void OnErrorMessageConfirmed()
        {
            MeshImporterEventService.TriggerEvent("MeshImport_UIEvent_OnErrorMessageConfirmed");
        }

#endregion  //  Local methods
    }
}

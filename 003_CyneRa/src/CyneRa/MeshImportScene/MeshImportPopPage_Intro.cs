/*
 * Shows the first mesh-import page and turns its two buttons into events. Next raises the shared
 * next-click event that the popup uses to move on to the description page, while the Back button
 * raises an exit event instead of the back event.
 */
using NodeCanvas.Framework;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.MeshImportScene
{
    public class MeshImportPopPage_Intro : MeshImportPopPage_Base
    {
         [Header("External Components")]
         [SerializeField] private TextMeshProUGUI _headerText = null;
         [SerializeField] private TextMeshProUGUI _messageText = null;
         [SerializeField] private Button _backBtn = null;
         [SerializeField] private Button _nextBtn = null;

        public override string PageName { get; } = LocalPageName;
        public const string LocalPageName = "MeshImportPopPage_Intro";
        
        //Global BlackBoard For Data Transference
        private GlobalBlackboard _meshImporterBlackboard = null;

#region  LifeCycle methods
        private void Start()
        {
            InitListeners(true);
            InitLocalBlackboard();
        }

        private void OnDestroy()
        {
            InitListeners(false);
            DisposePage();
        }

#endregion  //  LifeCycle methods

#region  Local methods
        /// <summary>
        /// Clears both buttons before adding, so repeated calls never attach a handler twice; with
        /// false the page is only detached, as OnDestroy needs.
        /// </summary>
        private void InitListeners(bool isAdd)
        {
            _nextBtn.onClick.RemoveAllListeners();
            _backBtn.onClick.RemoveAllListeners();
            
            if (isAdd == false) return;
            
            _nextBtn.onClick.AddListener(OnNextBtnClickListener);
            _backBtn.onClick.AddListener(OnExitBtnClickListener);
        }

        private void InitLocalBlackboard()
        {
            if (_meshImporterBlackboard != null) return;
            _meshImporterBlackboard = GlobalBlackboard.Find("CyneRaBlackBoard");
        }

        private void OnNextBtnClickListener()
        {
            MeshImporterEventService.TriggerEvent("MeshImport_UIEvent_OnNextBtnClick");
        }

        /// <summary>
        /// Wired to the Back button; the popup's back handler has no case for this page, so exit is
        /// raised here instead.
        /// </summary>
        private void OnExitBtnClickListener()
        {
            MeshImporterEventService.TriggerEvent("MeshImport_UIEvent_OnExitBtnClick");
        }
#endregion  //  Local methods
    }
}

/*
 * Turns the adjustment page's three buttons into mesh-import events. Next and Back raise the
 * shared events that the popup uses to move to the snapshot or description page, and Re-sync
 * raises its own event. The page holds no state of its own beyond the cached blackboard.
 */
using NodeCanvas.Framework;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.MeshImportScene
{
    public class MeshImportPopPage_UserAdjust : MeshImportPopPage_Base
    {
         [Header("External Components")]
         [SerializeField] private TextMeshProUGUI _headerText = null;
         [SerializeField] private TextMeshProUGUI _messageText = null;
         [SerializeField] private Button _reSyncBtn = null;
         [SerializeField] private Button _backBtn = null;
         [SerializeField] private Button _nextBtn = null;

        public override string PageName { get; } = LocalPageName;
        public const string LocalPageName = "MeshImportPopPage_UserAdjust";
        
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
        /// All three buttons are cleared first so repeated calls never add a handler twice; passing
        /// false only detaches them, as OnDestroy does.
        /// </summary>
        private void InitListeners(bool isAdd)
        {
            _backBtn.onClick.RemoveAllListeners();
            _nextBtn.onClick.RemoveAllListeners();
            _reSyncBtn.onClick.RemoveAllListeners();
            
            if (isAdd == false) return;
            
            _backBtn.onClick.AddListener(OnBackBtnClickListener);
            _nextBtn.onClick.AddListener(OnNextBtnClickListener);
            _reSyncBtn.onClick.AddListener(OnResyncBtnClickListener);
        }
        
        private void InitLocalBlackboard()
        {
            // Looks the blackboard up by name once; later calls keep the cached reference.
            if (_meshImporterBlackboard != null) return;
            _meshImporterBlackboard = GlobalBlackboard.Find("CyneRaBlackBoard");
        }

        private void OnNextBtnClickListener()
        {
            MeshImporterEventService.TriggerEvent("MeshImport_UIEvent_OnNextBtnClick");
        }
        
        private void OnBackBtnClickListener()
        {
            MeshImporterEventService.TriggerEvent("MeshImport_UIEvent_OnBackBtnClick");
        }

        /// <summary>
        /// Unlike Next and Back, the re-sync event does not change pages in the popup.
        /// </summary>
        private void OnResyncBtnClickListener()
        {
            MeshImporterEventService.TriggerEvent("MeshImport_UIEvent_OnResyncBtnClick");
        }
#endregion  //  Local methods
    }
}

/*
 * Lets the user request a snapshot and shows the resulting texture once the snapshot event reports
 * it. The snapshot button only raises an event; the texture arrives later through the blackboard,
 * and OnSnapshotTextureUpdateListener swaps it into the RawImage. Next is refused while the
 * blackboard holds no snapshot. The displayed texture is destroyed when it is replaced or when the
 * page is disposed.
 */
using DG.Tweening;
using NodeCanvas.Framework;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CyneRa.MeshImportScene
{
    public class MeshImportPopPage_Snapshot : MeshImportPopPage_Base
    {
         [Header("External Components")]
         [SerializeField] private TextMeshProUGUI _headerText = null;
         [SerializeField] private TextMeshProUGUI _messageText = null;
         [SerializeField] private RawImage _snapshotImage = null;
         [SerializeField] private Button _takeSnapshotBtn = null;
         [SerializeField] private Button _backBtn = null;
         [SerializeField] private Button _nextBtn = null;

        public override string PageName { get; } = LocalPageName;
        public const string LocalPageName = "MeshImportPopPage_Snapshot";
        
        //Global BlackBoard For Data Transference
        private GlobalBlackboard _meshImporterBlackboard = null;

#region  LifeCycle methods
        private void Start()
        {
            InitListeners(true);
            InitLocalBlackboard();
            // Registered after the blackboard lookup so that the texture handler has a blackboard
            // to read from.
            InitServiceEventListeners(true);
        }

        private void OnDestroy()
        {
            InitListeners(false);
            InitServiceEventListeners(false);
            DisposePage();
        }

        /// <summary>
        /// Destroys the texture currently shown, not just the reference, and clears the slot so
        /// that a second call finds nothing to destroy.
        /// </summary>
        public override void DisposePage()
        {
            base.DisposePage();

            if (_snapshotImage != null)
            {
                if (_snapshotImage.texture != null)
                {
                    Destroy(_snapshotImage.texture);
                    _snapshotImage.texture = null;
                }
            }
        }

#endregion  //  LifeCycle methods

#region  Local methods
        private void InitListeners(bool isAdd)
        {
            _takeSnapshotBtn.onClick.RemoveAllListeners();
            _nextBtn.onClick.RemoveAllListeners();
            _backBtn.onClick.RemoveAllListeners();
            
            if (isAdd == false) return;
            
            _takeSnapshotBtn.onClick.AddListener(OnTakeSnapshotBtnClickListener);
            _nextBtn.onClick.AddListener(OnNextBtnClickListener);
            _backBtn.onClick.AddListener(OnBackBtnClickListener);
        }

        private void InitLocalBlackboard()
        {
            if (_meshImporterBlackboard != null) return;
            _meshImporterBlackboard = GlobalBlackboard.Find("CyneRaBlackBoard");
        }

        /// <summary>
        /// Removing before adding keeps a single registration of the texture handler even if this
        /// runs more than once; false leaves it removed.
        /// </summary>
        private void InitServiceEventListeners(bool isAdd)
        {
            MeshImporterEventService.RemoveListener("MeshImport_SnapshotTexture", OnSnapshotTextureUpdateListener);
            
            if (isAdd == false) return;
            
            MeshImporterEventService.AddListener("MeshImport_SnapshotTexture", OnSnapshotTextureUpdateListener);
        }

        private void OnTakeSnapshotBtnClickListener()
        {
            // Only signals the request; no texture is produced here.
            MeshImporterEventService.TriggerEvent("MeshImport_UIEvent_OnSnapshotBtnClick");
        }

        private void OnNextBtnClickListener()
        {
            //prevent continuation if snapshot image texture is null value
            if (_meshImporterBlackboard.GetVariableValue<Texture2D>("MeshImport_SnapshotTexture") == null)
            {
                // Shakes the snapshot button rather than Next, to point the user at the missing
                // step.
                _takeSnapshotBtn.transform.DOShakePosition(0.5f, 1f, 10, 90, false, true);
                _takeSnapshotBtn.transform.DOShakeScale(0.5f, 1f, 10, 90);
                return;
            }
            
            MeshImporterEventService.TriggerEvent("MeshImport_UIEvent_OnNextBtnClick");
        }

        private void OnBackBtnClickListener()
        {
            MeshImporterEventService.TriggerEvent("MeshImport_UIEvent_OnBackBtnClick");
        }

        /// <summary>
        /// The old texture is destroyed before the new one is read, so each update leaves one
        /// displayed texture; the new one comes from the blackboard variable with the same name as
        /// the event.
        /// </summary>
        private void OnSnapshotTextureUpdateListener()
        {
            if (_snapshotImage.texture != null)
            {
                Destroy(_snapshotImage.texture);
                _snapshotImage.texture = null;
            }
            
            _snapshotImage.texture = _meshImporterBlackboard.GetVariableValue<Texture2D>("MeshImport_SnapshotTexture");
        }

#endregion  //  Local methods
    }
}

/*
 * Copies one of the user's own sketch designs into a new, unshared design when the event service
 * raises the copy-initializing event. A copy runs as one pending request: the source and new UIDs
 * block further copies, a loading popup is shown, and a timeout coroutine resets everything and
 * reports failure if no successful save reply arrives in time. If the source's data is not loaded,
 * the server is asked for a preview first and the copy continues from that reply. Before saving,
 * the copy's snapshots and the active challenge are set aside; ResetVariables puts them back,
 * after which a successful copy uploads its images once it is synced.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Custom.PriorityEventService;
using CyneRa.Legacy;
using SmartLocalization;
using UnityEngine;
using Custom.Tool;
using CyneRa.Utilities;

namespace Sketch.Core
{
    public class SketchDesignCopyHandler : MonoBehaviour
    {
        #region SerializeFields
        [Header("Settings")]
        [Tooltip("Request action will be auto timeout and reset after this value")]
        [SerializeField] private float _requestTimeOut = 10f;

        /// <summary>
        /// When true, the copy stops right after showing the loading popup, so only the timeout can
        /// end it and it always reports failure.
        /// </summary>
        [SerializeField] private bool _forceFakeTimeOut;
        #endregion

        #region Privates
        // Request Cache
        private string _pendingCopySourceUid = string.Empty;
        /// <summary>
        /// Non-empty from cloning until ResetVariables; together with _pendingCopySourceUid it
        /// makes CanStartCopy reject new copies.
        /// </summary>
        private string _pendingNewUid = string.Empty;

        // Logic handling
        private Challenge _pendingChallenge;
        /// <summary>
        /// Holds the copy's snapshot while SaveChanges runs with none; ResetVariables reattaches it
        /// to the copy.
        /// </summary>
        private Texture2D _pendingSnapshot;
        private Texture2D _pendingSnapshotThumbnail;
        /// <summary>
        /// Handle of the running timeout, kept so a successful save or a new copy can stop it.
        /// </summary>
        private Coroutine _copyProcessTimeOutCoroutine;
        #endregion

        private void Start()
        {
            InitEventListeners(true);
        }

        private void OnDestroy()
        {
            InitEventListeners(false);
            // Server-reply handlers are removed too, since the object may be destroyed while a
            // request is still pending.
            HandleSocialEvents.OnPreviewDesignReplied -= OnCopySourceDataReplied;
            HandleSocialEvents.OnDesignSaveReplied -= OnHandleDesignSaveReplyListener;
        }

        #region InitEventListeners

        void InitEventListeners(bool isAdd)
        {
            // Removing before adding keeps the handler registered at most once.
            ME_EventService.RemoveListener("ME_OnInitializingSketchDesignCopy", OnInitializingSubModule);
            if (isAdd)
            {
                ME_EventService.AddListener("ME_OnInitializingSketchDesignCopy", OnInitializingSubModule, 0);
            }
        }

        void OnInitializingSubModule(object data)
        {
            // Events whose payload is not a CustomEventData carrying a DesignInfo are ignored.
            var _data = data as CustomEventData;
            if (_data == null) { return; }
            var _design = _data.GenericData as DesignInfo;
            if (_design == null) { return; }
            InitCopyProcess(_design);
        }

        #endregion

        #region Init Copy

        /// <summary>
        /// Counts scaled Time.deltaTime per frame, so with the default 10 seconds at 60 fps it ends
        /// after about 600 frames, and it stalls while the time scale is zero.
        /// </summary>
        private IEnumerator InitCopyProcessTimer()
        {
            var internalTimer = 0f;
            while (internalTimer < _requestTimeOut)
            {
                internalTimer += Time.deltaTime;
                yield return null;
            }
            ResetVariables();
            ShowRequestResult(false);
        }

        public void InitCopyProcess(DesignInfo targetDesign)
        {
            if (!CanStartCopy(targetDesign))
            {
                return;
            }

            // Stops any earlier timer so only one timeout can fire for the current request.
            ResetCopyProcessTimer();
            _copyProcessTimeOutCoroutine = StartCoroutine(InitCopyProcessTimer());

            // The timer starts before the copy work, so even an immediate failure inside it is
            // ended by the timeout.
            CopyAdvancedModuleDesign(targetDesign);
        }

        private void ResetCopyProcessTimer()
        {
            if (_copyProcessTimeOutCoroutine == null)
            {
                return;
            }

            StopCoroutine(_copyProcessTimeOutCoroutine);
            _copyProcessTimeOutCoroutine = null;
        }

        /// <summary>
        /// Copies are allowed only for sketch designs authored by the current user, while online,
        /// and while no other copy is pending; only the offline case tells the user why.
        /// </summary>
        private bool CanStartCopy(DesignInfo targetDesign)
        {
            if (targetDesign == null || targetDesign.designType != EnuDesignType.Sketch)
            {
                return false;
            }

            if (targetDesign.authorID != SocialManager.Instance.m_nUserID)
            {
                return false;
            }

            if (!SocialManager.Instance.m_bIsConnectedToInternet)
            {
                LanguageManager _languageManager = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(
                    _languageManager.GetTextValue("ConnectionStatusOffline"),
                    _languageManager.GetTextValue("PopupContentOfflinePurchase"),
                    _languageManager.GetTextValue("ButtonOk"));
                return false;
            }

            if (!string.IsNullOrEmpty(_pendingCopySourceUid))
            {
                return false;
            }

            if (!string.IsNullOrEmpty(_pendingNewUid))
            {
                return false;
            }

            return true;
        }

        private void CopyAdvancedModuleDesign(DesignInfo targetDesign)
        {
            if (ShapeManager.Instance.isEditorEnabled)
            {
                DesignManager.Instance.LeaveEditor();
            }

            PopupGenerator.ShowViewPopup("LoadingIconPopup");

            // The active challenge is remembered here because it is cleared before saving and
            // restored in ResetVariables.
            _pendingChallenge = ChallengeManager.Instance.activeChallenge;
            _pendingCopySourceUid = targetDesign.globalUID;

            if (_forceFakeTimeOut)
            {
                return;
            }

            // A loaded design with at least one sketch surface mesh is cloned at once; otherwise
            // the preview request below must reply first.
            if (IsDesignDataReadyToClone(targetDesign))
            {
                CreateAndSaveDesignCopy(targetDesign);
                return;
            }

            targetDesign.waitingForResponse = true;
            HandleSocialEvents.OnPreviewDesignReplied -= OnCopySourceDataReplied;
            HandleSocialEvents.OnPreviewDesignReplied += OnCopySourceDataReplied;
            // The reply comes back through HandleSocialEvents.OnPreviewDesignReplied, handled by
            // OnCopySourceDataReplied.
            StartCoroutine(SocialManager.Instance.PreviewDesign(targetDesign.globalUID, DateTime.MaxValue, HandleSocialEvents.Instance.gameObject));
        }

        private static bool IsDesignDataReadyToClone(DesignInfo design)
        {
            return design.isDataLoaded && design.SketchSurfaceMeshes != null && design.SketchSurfaceMeshes.Count > 0;
        }

        private void OnCopySourceDataReplied(string designUid, bool success)
        {
            // Replies for other designs, or arriving when nothing is pending, are ignored and keep
            // the handler subscribed.
            if (string.IsNullOrEmpty(_pendingCopySourceUid) || designUid != _pendingCopySourceUid)
            {
                return;
            }
            HandleSocialEvents.OnPreviewDesignReplied -= OnCopySourceDataReplied;

            DesignInfo _sourceDesign = DesignManager.Instance.GetDesign(designUid);
            // A failed preview only clears the waiting flag; the timeout coroutine later resets
            // state and shows the failure popup.
            if (!success)
            {
                if (_sourceDesign != null)
                {
                    _sourceDesign.waitingForResponse = false;
                }
                return;
            }

            // Also left to the timeout: no copy is made and the pending UIDs stay set until it
            // fires.
            if (_sourceDesign == null || !_sourceDesign.isDataLoaded)
            {
                DebugLogUtils.LogErrorRelease("[SketchDesignCopyHandler]: OnCopySourceDataReplied - no design data for " + designUid + " after the server replied.");
                return;
            }

            CreateAndSaveDesignCopy(_sourceDesign);
        }

        private void CreateAndSaveDesignCopy(DesignInfo sourceDesign)
        {
            DesignInfo _copy = sourceDesign.Clone();
            // The save reply is matched against this UID, so it must be recorded before
            // SaveChanges is called.
            _pendingNewUid = _copy.globalUID;

            _copy.parentUID = sourceDesign.globalUID;
            _copy.parentAuthorID = sourceDesign.authorID;
            // The base parent always points at the first design in a copy chain: copying a root A
            // gives base A, and copying B whose base is A keeps A.
            _copy.baseParentUID = sourceDesign.baseParentUID != "" ? sourceDesign.baseParentUID : sourceDesign.globalUID;
            _copy.baseParentAuthorID = sourceDesign.baseParentAuthorID != 0 ? sourceDesign.baseParentAuthorID : sourceDesign.authorID;
            _copy.baseParentAuthorName = sourceDesign.baseParentAuthorName != "" ? sourceDesign.baseParentAuthorName : sourceDesign.authorName;
            _copy.title = "Untitled Sketch";
            _copy.isShared = false;
            _copy.hasImportedData = sourceDesign.hasImportedData;
            _copy.isDataLoaded = true;

            // The copy gets its own texture before SaveImages so it does not reuse the source's
            // snapshot object.
            GiveCopyItsOwnSnapshot(sourceDesign, _copy);
            _copy.SaveImages("");

            _pendingSnapshot = _copy.snapshotTexture;
            _pendingSnapshotThumbnail = _copy.snapshotThumbnail;

            // SaveChanges runs with no active challenge and no snapshots on the copy; both are
            // moved into the pending fields and restored in ResetVariables.
            ChallengeManager.Instance.activeChallenge = null;
            _copy.snapshotTexture = null;
            _copy.snapshotThumbnail = null;

            HandleSocialEvents.OnDesignSaveReplied -= OnHandleDesignSaveReplyListener;
            HandleSocialEvents.OnDesignSaveReplied += OnHandleDesignSaveReplyListener;
            HandleSocialEvents.Instance.SaveChanges(_copy, false, CyneRa.Legacy.ShapeManager.Instance.currentTime);
        }


        private void OnHandleDesignSaveReplyListener(Dictionary<string, object> aData)
        {
            // Replies without a DesignUID, or for another design, are ignored and the handler
            // stays subscribed.
            if (!aData.ContainsKey("DesignUID"))
            {
                return;
            }

            var uid = (string)aData["DesignUID"];
            if (uid != _pendingNewUid)
            {
                return;
            }

            HandleSocialEvents.OnDesignSaveReplied -= OnHandleDesignSaveReplyListener;

            DesignInfo _copy = DesignManager.Instance.GetDesign(uid);
            if (_copy == null)
            {
                DebugLogUtils.LogErrorRelease("[SketchDesignCopyHandler]: local DesignInfo copy = " + uid + " is missing.");
                return;
            }

            // A non-zero result counts as success; a zero result only logs and leaves the timeout
            // to reset and report failure.
            if ((int)aData["result"] != 0)
            {
                ShowRequestResult(true);
                ResetCopyProcessTimer();
                // ResetVariables must run before the upload starts, because it reattaches the
                // snapshots that the upload coroutine checks for.
                ResetVariables();
                StartCoroutine(UploadCopyImagesOnceDesignIsSaved(_copy));
                return;
            }

            DebugLogUtils.LogErrorRelease("[SketchDesignCopyHandler]: error = " + ((aData.ContainsKey("msg")) ? (string)aData["msg"] : "Unknown error has occurred."));
        }

        /// <summary>
        /// Ends a copy request on both success and timeout: unsubscribes both reply handlers,
        /// restores the saved challenge and snapshots, clears the source's waiting flag, empties
        /// the pending fields so CanStartCopy accepts a new copy, and hides the loading popup.
        /// </summary>
        private void ResetVariables()
        {
            HandleSocialEvents.OnDesignSaveReplied -= OnHandleDesignSaveReplyListener;
            HandleSocialEvents.OnPreviewDesignReplied -= OnCopySourceDataReplied;

            ChallengeManager.Instance.activeChallenge = _pendingChallenge;

            if (!string.IsNullOrEmpty(_pendingNewUid))
            {
                DesignInfo _copy = DesignManager.Instance.GetDesign(_pendingNewUid);
                if (_copy != null)
                {
                    // Snapshots are restored only if the copy can be found by its UID in
                    // DesignManager.
                    _copy.snapshotTexture = _pendingSnapshot;
                    _copy.snapshotThumbnail = _pendingSnapshotThumbnail;
                }
            }

            if (!string.IsNullOrEmpty(_pendingCopySourceUid))
            {
                DesignInfo _source = DesignManager.Instance.GetDesign(_pendingCopySourceUid);
                if (_source != null)
                {
                    _source.waitingForResponse = false;
                }
            }

            _pendingNewUid = string.Empty;
            _pendingCopySourceUid = string.Empty;
            _pendingChallenge = null;
            _pendingSnapshot = null;
            _pendingSnapshotThumbnail = null;

            PopupGenerator.HidePopup("LoadingIconPopup", false);
        }

        #endregion

        /// <summary>
        /// Success and failure each show one info popup with localized text; nothing else changes
        /// here.
        /// </summary>
        private void ShowRequestResult(bool isSuccess)
        {
            LanguageManager _languageManager = LanguageManager.Instance;
            if (isSuccess)
            {
                PopupManager.Instance.ShowInfoPopup(
                    _languageManager.GetTextValue("LabelInfo"),
                    _languageManager.GetTextValue("CopyAdvanceModuleDesignSuccessContent"),
                    _languageManager.GetTextValue("ButtonOk"));
                return;
            }

            PopupManager.Instance.ShowInfoPopup(
                _languageManager.GetTextValue("CheckpointPasswordHeaderMismatch"),
                _languageManager.GetTextValue("PopupContent13"),
                _languageManager.GetTextValue("ButtonOk"));
        }

        #region Image Uploading

        /// <summary>
        /// Waits on unscaled real time, so a start at 100 seconds gives up at 160 even when the
        /// game's time scale is zero.
        /// </summary>
        private IEnumerator UploadCopyImagesOnceDesignIsSaved(DesignInfo designCopy)
        {
            if (designCopy.snapshotTexture == null || designCopy.snapshotThumbnail == null)
            {
                yield break;
            }

            // Wait up to a minute for the copy to be synced before posting its images.
            float _giveUpTime = Time.realtimeSinceStartup + 60f;
            while (!designCopy.isSynced && Time.realtimeSinceStartup < _giveUpTime)
            {
                yield return null;
            }

            if (!designCopy.isSynced)
            {
                yield break;
            }
            // Checked again because the snapshots could be cleared while waiting for the sync.
            if (designCopy.snapshotTexture == null || designCopy.snapshotThumbnail == null)
            {
                yield break;
            }

            yield return SocialManager.Instance.UploadDesignImages(designCopy);
        }

        /// <summary>
        /// Gives the copy a separate Texture2D by encoding the source snapshot, or a freshly
        /// generated full-resolution one, to JPG at quality 95 and decoding it into a new texture;
        /// any failure leaves the copy without snapshots, which later skips the image upload.
        /// </summary>
        private void GiveCopyItsOwnSnapshot(DesignInfo sourceDesign, DesignInfo designCopy)
        {
            designCopy.snapshotTexture = null;
            designCopy.snapshotThumbnail = null;

            Texture2D _sourceTexture = sourceDesign.snapshotTexture != null
                ? sourceDesign.snapshotTexture
                : sourceDesign.GetFullResSnapshot(false);
            if (_sourceTexture == null)
            {
                return;
            }

            // Any exception while encoding is treated the same as getting no bytes.
            byte[] _imageBytes = null;
            try
            {
                _imageBytes = _sourceTexture.EncodeToJPG(95);
            }
            catch (Exception)
            {
            }
            if (_imageBytes == null || _imageBytes.Length == 0)
            {
                return;
            }

            // The 4x4 size is a placeholder; LoadImage replaces it with the decoded image's size.
            Texture2D _copyTexture = new Texture2D(4, 4);
            if (!_copyTexture.LoadImage(_imageBytes))
            {
                Destroy(_copyTexture);
                return;
            }
            _copyTexture.name = "Design copy snapshot: " + designCopy.globalUID;

            designCopy.snapshotTexture = _copyTexture;
            // The thumbnail is built from the new texture, so it is also separate from the
            // source's thumbnail.
            designCopy.CreateThumbnailSnapshot(false);
        }
        #endregion
    }
}

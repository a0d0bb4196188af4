/*
 * Runs the preload step of a design display state machine: it reads the target design ID and
 * settings from a shared blackboard and starts a preview request for that design. When the server
 * reply reaches HandleReplies, PreviewDesignReply fills a DesignInfo from the reply fields, saves
 * it and registers it with DesignManager. It then calls OnPrewviewDesignReplyListener, which looks
 * the design up again, prepares a ShapeCanvas on the design root and hands the design to it. The
 * listener reports the result through the "OnStateComplete" event. Dispose stops any running
 * request and clears the runtime fields, so the next Enter starts from empty state.
 */
using System;
using System.Collections.Generic;
using Custom.Editor;
using Newtonsoft.Json;
using UnityEngine;

namespace CyneRa.Common
{
    public class DesignDisplayState_Preload : DesignDisplayState_Base
    {
        public const string StateName = "DesignDisplayState_Preload";

        [Header("Preload State Components")]
        [SerializeField] protected Legacy.ShapeCanvas _shapeCanvas;

        [Header("Runtime Datas")]
        [InspectorReadOnly]
        [SerializeField] protected string _targetDesignID;
        [InspectorReadOnly]
        [SerializeField] protected Legacy.DesignInfo _designToLoad;
        [InspectorReadOnly]
        [SerializeField] protected Transform _designRoot;
        [InspectorReadOnly]
        [SerializeField] protected DesignDisplayFSMSettings _localSettings;


        /// <summary>
        /// Handle of the running preview request, so it can be stopped before a new one starts or
        /// when the state is disposed.
        /// </summary>
        protected Coroutine _previewDesignCoroutine;
        public override string GetStateName => StateName;

        public override void Enter(object dataObj)
        {
            base.Enter(dataObj);
            // Loading begins only after the base Enter has run, because the preload reads from
            // _localDataBlackBoard and reports through _localEventNotifier.
            InitPreloadProcess();

            Debug.Log($"[<color=blue>DesignDisplayFSM</color>]: <color=green>entering state - preload</color>");
        }

        public override void Dispose()
        {
            base.Dispose();

            // The request is stopped before the fields are cleared.
            CancelPrewviewDesignRequest();
            DisposeRuntimeDatas();
        }

        protected void DisposeRuntimeDatas()
        {
            _targetDesignID = string.Empty;
            _designToLoad = null;
            _designRoot = null;
            _localSettings = null;
        }

        /// <summary>
        /// Finds the design root in the blackboard and settles on a ShapeCanvas in this order: the
        /// one assigned in the inspector, then one already on the root object, then a newly added
        /// one. Whichever is chosen is published under "DesignDisplayFSM_ShapeCanvas". If the root
        /// is missing, it reports failure through "OnStateComplete" and returns false.
        /// </summary>
        protected bool InitCanvas()
        {
            if(!_localDataBlackBoard.TryGetData("DesignDisplayFSM_DesignRoot", out var root))
            {
                Debug.LogError($"[DesignDisplayFSM]: Design root not found...");
                _localEventNotifier.NotifyEvent("OnStateComplete", false);

                return false;
            }
            // If the stored object is not a Transform, the "as" cast leaves _designRoot null.
            _designRoot = root as Transform;

            if (_shapeCanvas != null)
            {
                _localDataBlackBoard.TryAddData("DesignDisplayFSM_ShapeCanvas", _shapeCanvas);

                return true;
            }
            
            _shapeCanvas = _designRoot.gameObject.GetComponent<Legacy.ShapeCanvas>();
            if (_shapeCanvas != null)
            {
                _localDataBlackBoard.TryAddData("DesignDisplayFSM_ShapeCanvas", _shapeCanvas);

                return true;
            }
            
            _shapeCanvas = _designRoot.gameObject.AddComponent<Legacy.ShapeCanvas>();
            _localDataBlackBoard.TryAddData("DesignDisplayFSM_ShapeCanvas", _shapeCanvas);
            return true;
        }

        /// <summary>
        /// Both the settings and the design ID must be on the blackboard, or the state completes
        /// with failure. The method still returns true when neither DesignManager nor the
        /// MakerAssets cache knows the design, so the preview request is sent even without a local
        /// copy.
        /// </summary>
        protected bool CollectDesignInfo()
        {
            if(!_localDataBlackBoard.TryGetData("DesignDisplayFSM_Settings", out var settings))
            {
                Debug.LogError($"[DesignDisplayFSM]: design settings not found...");
                _localEventNotifier.NotifyEvent("OnStateComplete", false);

                return false;
            }

            if (!_localDataBlackBoard.TryGetData("DesignDisplayFSM_DesignId", out var designId))
            {
                Debug.LogError($"[DesignDisplayFSM]: design ID not found...");
                _localEventNotifier.NotifyEvent("OnStateComplete", false);

                return false;
            }

            _targetDesignID = (string)designId;
            _designToLoad = Legacy.DesignManager.Instance.GetDesign(_targetDesignID);
            _localSettings = settings as DesignDisplayFSMSettings;

            if (_designToLoad == null)
            {
                // This fallback runs only when DesignManager has no entry, and it queries the
                // cache with DateTime.MaxValue.
                _designToLoad = Legacy.MakerAssets.Instance.GetCachedDesign(_targetDesignID, DateTime.MaxValue);
            }
            
            return true;
        }

        protected void InitPreloadProcess()
        {
            var foundDesignInfo = CollectDesignInfo();
            if (!foundDesignInfo)
            {
                return;
            }

            InitPrewviewDesignProces();
        }

        /// <summary>
        /// Cancels any earlier request first, so at most one preview coroutine runs at a time.
        /// </summary>
        protected void InitPrewviewDesignProces()
        {
            CancelPrewviewDesignRequest();

            if(_designToLoad != null)
            {
                // Marking the known copy as waiting lets PreviewDesignReply fill this same object
                // instead of building a new one.
                _designToLoad.waitingForResponse = true;
            }

            _previewDesignCoroutine = StartCoroutine(Legacy.SocialManager.Instance.PreviewDesign(_targetDesignID, DateTime.MaxValue, gameObject));
        }
        
        protected void CancelPrewviewDesignRequest()
        {
            if (_previewDesignCoroutine != null)
            {
                StopCoroutine(_previewDesignCoroutine);
                _previewDesignCoroutine = null;
            }
        }

        /// <summary>
        /// Drops any call whose ID argument does not equal _targetDesignID. On success it looks the
        /// design up again, so it uses the copy registered by PreviewDesignReply. It then prepares
        /// the canvas and publishes the design under "DesignDisplayFSM_DesignInfo" before sending
        /// the success event.
        /// </summary>
        protected virtual void OnPrewviewDesignReplyListener(string designID, bool status)
        {
            if(_targetDesignID != designID)
            {
                return;
            }

            if (!status)
            {
                Debug.LogError($"[DesignDisplayFSM]: preview design {designID} failed...");
                _localEventNotifier.NotifyEvent("OnStateComplete", false);
            }
            else
            {
                _designToLoad = Legacy.DesignManager.Instance.GetDesign(_targetDesignID);

                if(_designToLoad == null)
                {
                    Debug.LogError($"[DesignDisplayFSM]: design {designID} data not found...");
                    _localEventNotifier.NotifyEvent("OnStateComplete", false);
                    return;
                }

                if(!InitCanvas())
                {
                    Debug.LogError($"[DesignDisplayFSM]: design {designID} data not found...");
                    return;
                }

                _shapeCanvas.SetDesign(_designToLoad);
                _localDataBlackBoard.TryAddData("DesignDisplayFSM_DesignInfo", _designToLoad);
                _localEventNotifier.NotifyEvent("OnStateComplete", true);
            }
        }

        /// <summary>
        /// Routes server replies by their "request_type" entry and ignores every type except
        /// "PreviewDesign". When that key is missing, it logs every key and value so the malformed
        /// reply can be inspected.
        /// </summary>
        public void HandleReplies(Dictionary<string, object> aData)
        {
            if (!aData.ContainsKey("request_type"))
            {
                Debug.LogError($"[DesignDisplayFSM]: request_type not in aData");
                foreach (var kvp in aData)
                {
                    Debug.LogError($"[DesignDisplayFSM]: {kvp.Key} | {kvp.Value}");
                }
                return;
            }

            switch ((string)aData["request_type"])
            {
                case "PreviewDesign":
                    PreviewDesignReply(aData);
                    break;
            }
        }

        /// <summary>
        /// Reads a preview reply dictionary. Most fields are read by direct indexing and cast from
        /// strings, so a missing required key or a non-numeric count throws instead of being
        /// skipped. Only keys checked with ContainsKey are optional.
        /// </summary>
        protected void PreviewDesignReply(Dictionary<string, object> aData)
        {
            var errorMsg = string.Empty;

            if (aData.ContainsKey("clientData"))
            {
                errorMsg = (string)aData["clientData"];
            }

            // The reply counts as a success only when "result" (cast to a boxed int) is non-zero
            // and a "Data" payload is present.
            if ((int)aData["result"] != 0 && aData.ContainsKey("Data"))
            {
                var bytes = Convert.FromBase64String((string)aData["Data"]);
                var designID = (string)aData["DesignUID"];

                var localDesign = Legacy.DesignManager.Instance.GetDesign(designID);

                // The registered object is reused only while it is still marked as waiting for
                // this response. Otherwise a new DesignInfo is filled; because of the check near
                // the end of this method, that new object is not added if one is already
                // registered under the same UID.
                if (localDesign == null || !localDesign.waitingForResponse)
                {
                    localDesign = new Legacy.DesignInfo();
                }

                // "Type" arrives as a numeric string and picks the decoder for the payload: Hero
                // and HeroLook use hero data, Voxel uses item data, and every other type is read
                // as shapes.
                localDesign.designType = (Legacy.EnuDesignType)int.Parse((string)aData["Type"]);

                if (localDesign.designType == Legacy.EnuDesignType.Hero || localDesign.designType == Legacy.EnuDesignType.HeroLook)
                {
                    localDesign.HeroDataFromByteArray(bytes);
                }
                else if (localDesign.designType == Legacy.EnuDesignType.Voxel)
                {
                    localDesign.ItemsFromGameData(bytes);
                }
                else
                {
                    localDesign.ReadShapesFromByteArray(bytes);
                }

                localDesign.isDataLoaded = true;

                localDesign.otherData = (string)aData["OtherData"];
                localDesign.globalUID = (string)aData["DesignUID"];
                localDesign.waitingForResponse = false;

                // Guid.Empty as a string is the all-zero GUID form, which counts as "no parent"
                // here as well as the empty string.
                var emptyUid = Guid.Empty.ToString();

                if ((string)aData["ParentUID"] != "")
                {
                    localDesign.parentUID = (string)aData["ParentUID"];

                    // Parent title and author are copied only when the parent UID is a real one
                    // and an owner UID is present.
                    if (localDesign.parentUID != emptyUid && aData.ContainsKey("ParentOwnerUID") && aData["ParentOwnerUID"] != null)
                    {
                        localDesign.parentTitle = (string)aData["ParentDisplayName"];
                        localDesign.parentAuthorID = int.Parse((string)aData["ParentOwnerUID"]);
                        localDesign.parentAuthorName = (string)aData["ParentOwnerName"];
                        localDesign.parentLanguageCode = (string)aData["ParentLanguageCode"];
                    }
                }

                if (aData.ContainsKey("BaseParentUID") && (string)aData["BaseParentUID"] != "")
                {
                    localDesign.baseParentUID = (string)aData["BaseParentUID"];

                    if (localDesign.baseParentUID != emptyUid && aData["BaseParentOwnerUID"] != null)
                    {
                        localDesign.baseParentAuthorID = int.Parse((string)aData["BaseParentOwnerUID"]);
                        localDesign.baseParentAuthorName = (string)aData["BaseParentOwnerName"];
                    }
                }

                localDesign.title = (string)aData["DisplayName"];

                localDesign.languageCode = (string)aData["language_code"];

                localDesign.snapshotUrl = (string)aData["PictureUrl"];
                localDesign.thumbnailUrl = (string)aData["ThumbnailUrl"];

                // Every ".png" in either URL is replaced with ".jpg".
                localDesign.snapshotUrl = localDesign.snapshotUrl.Replace(".png", ".jpg");
                localDesign.thumbnailUrl = localDesign.thumbnailUrl.Replace(".png", ".jpg");

                if (aData.ContainsKey("mesh_uid"))
                {
                    localDesign.meshUid = (string)aData["mesh_uid"];
                }

                if (aData.ContainsKey("CameraData"))
                {
                    localDesign.SetCameraData(Convert.FromBase64String((string)aData["CameraData"]));
                }

                localDesign.appVersion = aData.ContainsKey("AppVersion") ? (string)aData["AppVersion"] : "";

                if (aData.ContainsKey("challenge_type"))
                {
                    localDesign.challengeType = int.Parse((string)aData["challenge_type"]);

                    if (aData.ContainsKey("challenge_id"))
                    {
                        localDesign.linkedId = int.Parse((string)aData["challenge_id"]);
                    }

                    if (aData.ContainsKey("challenge_title"))
                    {
                        localDesign.linkedTitle = (string)aData["challenge_title"];
                    }
                }

                if (aData.ContainsKey("HasReplayData"))
                {
                    // Replay data is taken from the reply ("t" means true) only when the design
                    // has no linked challenge (linkedId -1) or its challenge type is non-zero. For
                    // example, challenge_type "0" with challenge_id "5" gives false. linkedId is
                    // written only when "challenge_id" is present.
                    if (localDesign.linkedId == -1 || localDesign.challengeType != 0)
                    {
                        localDesign.hasReplayData = (string)aData["HasReplayData"] == "t";
                    }
                    else
                    {
                        localDesign.hasReplayData = false;
                    }
                }
                else
                {
                    localDesign.hasReplayData = false;
                }

                localDesign.bgColor = (string)aData["bg_color"];
                localDesign.authorID = int.Parse((string)aData["OwnerUID"]);
                localDesign.authorName = (string)aData["OwnerName"];
                localDesign.likes = int.Parse((string)aData["Likes"]);
                localDesign.authorPictureUrl = (string)aData["OwnerPictureUrl"];
                localDesign.views = int.Parse((string)aData["ViewCount"]);
                localDesign.comments = int.Parse((string)aData["Comments"]);
                localDesign.description = (string)aData["Description"];

                // The server date is treated as UTC and converted to local time. If parsing fails,
                // the current local time is used instead.
                if (DateTime.TryParse((string)aData["CreationDate"], out localDesign.creationDate))
                {
                    localDesign.creationDate = DateTime.SpecifyKind(localDesign.creationDate, DateTimeKind.Utc).ToLocalTime();
                }
                else
                {
                    localDesign.creationDate = DateTime.Now;
                }

                if (DateTime.TryParse((string)aData["ModificationDate"], out localDesign.modificationDate))
                {
                    localDesign.modificationDate = DateTime.SpecifyKind(localDesign.modificationDate, DateTimeKind.Utc).ToLocalTime();
                }
                else
                {
                    localDesign.modificationDate = DateTime.Now;
                }

                // Liked and favorited mean anything other than "0", while shared and customisable
                // require exactly "t"; all four are false when their key is absent, except
                // IsCustomisable, which must be present.
                localDesign.isLikedByMe = aData.ContainsKey("IsLikedByMe") && (string)aData["IsLikedByMe"] != "0";
                localDesign.isFavorited = aData.ContainsKey("IsFavorited") && (string)aData["IsFavorited"] != "0";
                localDesign.isShared = aData.ContainsKey("IsShared") && (string)aData["IsShared"] == "t";

                if (aData.ContainsKey("cost"))
                {
                    localDesign.cost = int.Parse((string)aData["cost"]);
                }

                if (aData.ContainsKey("original_cost") && aData["original_cost"] != null)
                {
                    localDesign.originalCost = int.Parse((string)aData["original_cost"]);
                }

                localDesign.isCustomisable = (string)aData["IsCustomisable"] == "t";
                localDesign.isSynced = true;

                if (aData.ContainsKey("design_import_data") && aData["design_import_data"] != null)
                {
                    var importDataJson = (string)aData["design_import_data"];
                    localDesign.designImportData = JsonConvert.DeserializeObject<List<DataModel.DesignImportData>>(importDataJson);
                }

                if (aData.ContainsKey("DesignTags") && aData["DesignTags"] != null)
                {
                    var designTags = (Dictionary<string, object>[])aData["DesignTags"];
                    Legacy.HandleSocialEvents.Instance.ExtractDesignTags(localDesign, designTags);
                }

                localDesign.Save(true, false);

                // A new DesignInfo is registered only if DesignManager has nothing under this UID
                // yet; an object that was already registered was filled in place.
                if (Legacy.DesignManager.Instance.GetDesign(localDesign.globalUID) == null)
                {
                    Legacy.DesignManager.Instance.AddPreviewedDesign(localDesign, true);
                }

                // The first argument is the "clientData" string, or empty when the reply has none,
                // and the listener acts only if it equals _targetDesignID.
                OnPrewviewDesignReplyListener(errorMsg, true);
            }
            else
            {
                OnPrewviewDesignReplyListener(errorMsg, false);
            }
        }
    }
}

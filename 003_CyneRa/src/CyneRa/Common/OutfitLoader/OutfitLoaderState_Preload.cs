/*
 * Runs the preload state of the outfit loader state machine: it fetches a design and prepares
 * display objects on the avatar's body parts. Enter takes references from the shared blackboard
 * and starts a SocialManager preview request for the target design. The server reply reaches
 * HandleReplies, which fills and saves a DesignInfo, registers it with DesignManager and calls the
 * reply listener. On success the listener puts the design on the blackboard and starts a
 * coroutine. The coroutine maps named avatar child transforms into the part-keys asset and
 * instantiates the display template under each mapped part. Success and every failure past setup
 * are reported as "OnStateComplete" with true or false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Custom.Editor;
using Newtonsoft.Json;
using CyneRa.Legacy;

namespace CyneRa.Common.OutfitLoader
{
    public class OutfitLoaderState_Preload : OutfitLoaderState_Base
    {
        public const string StateName = "OutfitLoaderState_Preload";

        [Header("Runtime")]
        [InspectorReadOnly][SerializeField] private string _targetDesignID;
        /// <summary>
        /// Filled by the reply listener and shared through the blackboard under
        /// "OutfitLoader_DesignInfo".
        /// </summary>
        [InspectorReadOnly][SerializeField] private DesignInfo _designToLoad;
        [InspectorReadOnly][SerializeField] private Transform _avatarRootTransform;
        [InspectorReadOnly][SerializeField] private GameObject _designDisplayFSMTemplate;
        /// <summary>
        /// Holds the part name lists read during setup and the name-to-transform dictionaries that
        /// setup fills.
        /// </summary>
        [InspectorReadOnly][SerializeField] private OutfitPartKeys_Scriptable _outfitPartKeys;

        private Coroutine _setupCoroutine;
        private Coroutine _previewDesignCoroutine;

        public override string GetStateName => StateName;

        /// <summary>
        /// The setup coroutine does not start here. It waits for a successful preview reply, so
        /// nothing is built until HandleReplies runs.
        /// </summary>
        public override void Enter(object dataObj)
        {
            base.Enter(dataObj);

            Debug.Log("[<color=blue>OutfitLoaderFSM</color>]: <color=green>entering state - preload</color>");
            // If the references cannot be gathered, Enter returns without sending a request.
            if (!GetEssentialComponents())
                return;

            InitPrewviewDesignProces();
        }

        public override void Dispose()
        {
            base.Dispose();
            // Stops the setup coroutine first so it cannot use the references cleared next.
            DisposeLocalCoroutine();
            DisposeRuntimeDatas();
        }

        private void DisposeRuntimeDatas()
        {
            _avatarRootTransform = null;
            _designDisplayFSMTemplate = null;
            _outfitPartKeys = null;
        }

        private void DisposeLocalCoroutine()
        {
            if (_setupCoroutine == null)
                return;

            StopCoroutine(_setupCoroutine);
            _setupCoroutine = null;
        }

        /// <summary>
        /// Any earlier setup run is stopped before a new one starts, so only one runs at a time.
        /// </summary>
        private void InitSetupProcess()
        {
            DisposeLocalCoroutine();
            _setupCoroutine = StartCoroutine(InitSetupProcessIEum());
        }

        private IEnumerator InitSetupProcessIEum()
        {
            // Each yield lets a frame pass, so the mapping, the instantiation and the completion
            // event run on separate frames.
            yield return null;

            if (!InitPartTransfroms())
                yield break;

            yield return null;

            // The parents for the display objects come from partNamesToTransformDict only. The
            // loading dictionary filled in the same step is not used here.
            if (!InitDesignDisplayFSMs(_outfitPartKeys.GetCombinedFromDictionaryValues(_outfitPartKeys.partNamesToTransformDict.Values.ToList())))
                yield break;

            yield return null;

            // The only success report of the state; each earlier step reports false itself before
            // stopping.
            _localEventNotifier.NotifyEvent("OnStateComplete", true);
        }

        private bool GetEssentialComponents()
        {
            // Reads the design ID, avatar root, display template and part-keys asset from the
            // blackboard and notifier, discarding three other outputs. The bool result is passed
            // straight to Enter.
            return OutfitLoaderHelper.GetDefaultRuntimeReferences(
                in _localDataBlackBoard, in _localEventNotifier,
                out _targetDesignID, out _avatarRootTransform, out _,
                out _designDisplayFSMTemplate, out _outfitPartKeys, out _, out _);
        }

        private bool InitPartTransfroms()
        {
            if (_avatarRootTransform == null)
            {
                Debug.LogError("[OutfitLoaderFSM]: avatar root not found...");
                _localEventNotifier.NotifyEvent("OnStateComplete", false);
                return false;
            }

            if (_outfitPartKeys == null)
            {
                Debug.LogError("[OutfitLoaderFSM]: outfit part keys not found...");
                _localEventNotifier.NotifyEvent("OnStateComplete", false);
                return false;
            }

            // Filled by the helper with child transforms grouped by name; a name can map to
            // several transforms.
            var allAvailableParts = new Dictionary<string, List<Transform>>();
            OutfitLoaderHelper.RecursiveFindAllNestedChildTransforms(_avatarRootTransform, ref allAvailableParts);
            if (allAvailableParts.Count == 0)
            {
                Debug.LogError("[OutfitLoaderFSM]: nested child transforms not found...");
                _localEventNotifier.NotifyEvent("OnStateComplete", false);
                return false;
            }

            try
            {
                // Names not found under the avatar are skipped. When the asset's dictionary
                // already holds a name, the found transforms are appended, so a name listed twice
                // is appended again. A new key stores the found list itself, not a copy.
                foreach (var partName in _outfitPartKeys.partTransfromNames)
                {
                    if (allAvailableParts.ContainsKey(partName))
                    {
                        if (_outfitPartKeys.partNamesToTransformDict.ContainsKey(partName))
                            _outfitPartKeys.partNamesToTransformDict[partName].AddRange(allAvailableParts[partName]);
                        else
                            _outfitPartKeys.partNamesToTransformDict.Add(partName, allAvailableParts[partName]);
                    }
                }

                foreach (var partName in _outfitPartKeys.partLoadingTransfromNames)
                {
                    if (allAvailableParts.ContainsKey(partName))
                    {
                        if (_outfitPartKeys.partLoadingNamesToTransformDict.ContainsKey(partName))
                            _outfitPartKeys.partLoadingNamesToTransformDict[partName].AddRange(allAvailableParts[partName]);
                        else
                            _outfitPartKeys.partLoadingNamesToTransformDict.Add(partName, allAvailableParts[partName]);
                    }
                }
            }
            catch (Exception exception)
            {
                // Any exception during mapping, such as a null name list, fails the whole state
                // rather than leaving a partial map unreported.
                Debug.LogError($"[OutfitLoaderFSM]: {exception.Message}");
                _localEventNotifier.NotifyEvent("OnStateComplete", false);
                return false;
            }
            
            return true;
        }

        private bool InitDesignDisplayFSMs(List<Transform> partParents)
        {
            if (_designDisplayFSMTemplate == null)
            {
                Debug.LogError("[OutfitLoaderFSM]: design display FSM template not found...");
                _localEventNotifier.NotifyEvent("OnStateComplete", false);
                return false;
            }

            // An empty list means no configured part name matched a transform under the avatar.
            if (partParents == null || partParents.Count == 0)
            {
                Debug.LogError("[OutfitLoaderFSM]: outfit part keys not found...");
                _localEventNotifier.NotifyEvent("OnStateComplete", false);
                return false;
            }

            // One template instance is created per part transform, parented so it follows that
            // part.
            foreach (var partTransfrom in partParents)
            {
                float localConvertScaleFactor = 1f / 60f;

                GameObject go = GameObject.Instantiate(_designDisplayFSMTemplate, partTransfrom);
                // Offset down the parent's local Y by 40/60 and scaled by 1/60 on all three axes.
                go.transform.localPosition = new Vector3(0f, (-40f / 60f), 0f);
                go.transform.localRotation = Quaternion.Euler(90f, 0f, 0f); //facing upward
                go.transform.localScale = new Vector3(localConvertScaleFactor, localConvertScaleFactor, localConvertScaleFactor);
            }

            return true;
        }

        private void InitPrewviewDesignProces()
        {
            CancelPrewviewDesignRequest();
            // Only the request is started here. The design data arrives later through
            // HandleReplies, which must be fed the server reply for this state to progress.
            _previewDesignCoroutine = StartCoroutine(SocialManager.Instance.PreviewDesign(_targetDesignID,
                DateTime.MaxValue, gameObject, true, false, null));
        }

        private void CancelPrewviewDesignRequest()
        {
            if (_previewDesignCoroutine != null)
            {
                StopCoroutine(_previewDesignCoroutine);
                _previewDesignCoroutine = null;
            }
        }

        private void OnPrewviewDesignReplyListener(string designID, bool status)
        {
            // Matches on the ID carried back in the reply's clientData, so replies meant for other
            // designs are dropped.
            if (_targetDesignID != designID)
                return;

            if (status == false)
            {
                Debug.LogError($"[OutfitLoaderFSM]: preview design {designID} failed...");
                _localEventNotifier.NotifyEvent("OnStateComplete", false);
                return;
            }

            // The design is looked up again from DesignManager instead of being passed in, which
            // relies on PreviewDesignReply having registered it.
            _designToLoad = DesignManager.Instance.GetDesign(_targetDesignID);
            if (_designToLoad == null)
            {
                Debug.LogError($"[OutfitLoaderFSM]: design {designID} data not found...");
                _localEventNotifier.NotifyEvent("OnStateComplete", false);
                return;
            }

            // Later loader states can read the design from the blackboard under this key.
            _localDataBlackBoard.TryAddData("OutfitLoader_DesignInfo", _designToLoad);

            InitSetupProcess();
        }

        public void HandleReplies(Dictionary<string, object> aData)
        {
            // A reply without request_type is logged entry by entry and otherwise ignored.
            if (!aData.ContainsKey("request_type"))
            {
                Debug.LogError("[OutfitLoaderFSM]: request_type not in aData");
                foreach (var item in aData)
                    Debug.LogError($"[OutfitLoaderFSM]: {item.Key} | {item.Value}");
                return;
            }

            // Only "PreviewDesign" replies are handled; every other request type is ignored.
            if ((string)aData["request_type"] == "PreviewDesign")
                PreviewDesignReply(aData);
        }

        private void PreviewDesignReply(Dictionary<string, object> aData)
        {
            // clientData is echoed back by the request and becomes the ID the listener compares
            // with the target.
            var callBack = string.Empty;
            if (aData.ContainsKey("clientData"))
                callBack = (string)aData["clientData"];
            
            // Success needs a nonzero result and a Data payload; anything else reports failure to
            // the listener.
            if ((int)aData["result"] != 0 && aData.ContainsKey("Data"))
            {
                byte[] bytes = Convert.FromBase64String ((string)aData["Data"]);
                String theUID = (string)aData["DesignUID"];
                var design = DesignManager.Instance.GetDesign(theUID);
                // An existing design is reused only while it is still waiting for this response;
                // otherwise a fresh DesignInfo is filled.
                if (design == null || design.waitingForResponse == false)
                {
                    design = new DesignInfo();
                }
                // Type arrives as a numeric string and decides how the Base64 Data bytes are read:
                // hero data for Hero and HeroLook, items for Voxel, shapes for every other type.
                design.designType = (EnuDesignType)Int32.Parse((string)aData["Type"]);
                if (design.designType == EnuDesignType.Hero || design.designType == EnuDesignType.HeroLook)
                {
                    design.HeroDataFromByteArray (bytes);
                }
                else if (design.designType == EnuDesignType.Voxel)
                {
                    design.ItemsFromGameData (bytes);
                }
                else
                {
                    design.ReadShapesFromByteArray (bytes);
                }
                design.isDataLoaded = true;
                design.otherData = (string)aData["OtherData"];
                design.globalUID = (string)aData["DesignUID"];
                design.waitingForResponse = false;
                if ((string)aData ["ParentUID"] != "")
                {
                    design.parentUID = (string)aData ["ParentUID"];
                    if (design.parentUID != "00000000-0000-0000-0000-000000000000" && aData.ContainsKey("ParentOwnerUID") && aData["ParentOwnerUID"] != null)
                    {
                        design.parentTitle = (string)aData ["ParentDisplayName"];
                        design.parentAuthorID = Int32.Parse((string)aData ["ParentOwnerUID"]);
                        design.parentAuthorName = (string)aData ["ParentOwnerName"];
                        design.parentLanguageCode = (string)aData ["ParentLanguageCode"];
                    }
                }
                if (aData.ContainsKey("BaseParentUID") && (string)aData ["BaseParentUID"] != "")
                {
                    design.baseParentUID = (string)aData ["BaseParentUID"];
                    if (design.baseParentUID != "00000000-0000-0000-0000-000000000000" && aData ["BaseParentOwnerUID"] != null)
                    {
                        design.baseParentAuthorID = Int32.Parse((string)aData ["BaseParentOwnerUID"]);
                        design.baseParentAuthorName = (string)aData ["BaseParentOwnerName"];
                    }
                }
                design.title = (string)aData ["DisplayName"];
                design.languageCode = (string)aData ["language_code"];
                design.snapshotUrl = (string)aData ["PictureUrl"];
                design.thumbnailUrl = (string)aData ["ThumbnailUrl"];
                // Every ".png" in the URLs becomes ".jpg", so "a.png" is stored as "a.jpg".
                design.snapshotUrl = design.snapshotUrl.Replace (".png", ".jpg");
                design.thumbnailUrl = design.thumbnailUrl.Replace (".png", ".jpg");

                if (aData.ContainsKey("mesh_uid"))
                    design.meshUid = (string)aData ["mesh_uid"];
                
                if (aData.ContainsKey("CameraData"))
                    design.SetCameraData (Convert.FromBase64String ((string)aData ["CameraData"]));
                
                design.appVersion = aData.ContainsKey("AppVersion") ? (string)aData ["AppVersion"] : "";

                if (aData.ContainsKey ("challenge_type")) {
                    design.challengeType = Int32.Parse ((string)aData ["challenge_type"]);
                    if (aData.ContainsKey ("challenge_id")) {
                        design.linkedId = Int32.Parse ((string)aData ["challenge_id"]);
                    }
                    if (aData.ContainsKey ("challenge_title")) {
                        design.linkedTitle = (string)aData ["challenge_title"];
                    }
                }

                // Replay availability is read only when the design is unlinked (linkedId -1) or
                // has a nonzero challenge type, and only "t" counts as true. Otherwise it is
                // false.
                if (aData.ContainsKey ("HasReplayData") && (design.linkedId == -1 || design.challengeType != 0))
                {
                    design.hasReplayData = ((string)aData ["HasReplayData"] == "t");
                }
                else
                {
                    design.hasReplayData = false;
                }

                // Keys read through the indexer without ContainsKey, such as OwnerUID and Likes,
                // must exist: Dictionary throws KeyNotFoundException when one is missing, and
                // Int32.Parse throws on non-numeric text.
                design.bgColor = (string)aData ["bg_color"];
                design.authorID = Int32.Parse((string)aData ["OwnerUID"]);
                design.authorName = (string)aData ["OwnerName"];
                design.likes = Int32.Parse((string)aData ["Likes"]);
                design.authorPictureUrl = (string)aData ["OwnerPictureUrl"];
                design.views = Int32.Parse((string)aData ["ViewCount"]);
                design.comments = Int32.Parse((string)aData ["Comments"]);
                design.description = (string)aData ["Description"];
                // Dates are parsed, marked as UTC and converted to local time. If parsing fails,
                // the current local time is used.
                if (DateTime.TryParse ((string)aData ["CreationDate"], out design.creationDate)) {
                    design.creationDate = DateTime.SpecifyKind (design.creationDate, DateTimeKind.Utc).ToLocalTime ();
                } else {
                    design.creationDate = DateTime.Now;
                }
                if (DateTime.TryParse ((string)aData ["ModificationDate"], out design.modificationDate)) {
                    design.modificationDate = DateTime.SpecifyKind (design.modificationDate, DateTimeKind.Utc).ToLocalTime ();
                } else {
                    design.modificationDate = DateTime.Now;
                }
                // Liked and favorited count as true for any value but "0"; shared only for "t".
                design.isLikedByMe = aData.ContainsKey ("IsLikedByMe") && (string)aData ["IsLikedByMe"] != "0";
                design.isFavorited = aData.ContainsKey ("IsFavorited") && (string)aData ["IsFavorited"] != "0";
                design.isShared = aData.ContainsKey ("IsShared") && (string)aData ["IsShared"] == "t";

                if (aData.ContainsKey ("cost"))
                {
                    design.cost = Int32.Parse((string)aData ["cost"]);
                }
                if (aData.ContainsKey ("original_cost")  && aData ["original_cost"] != null)
                {
                    design.originalCost = Int32.Parse ((string)aData ["original_cost"]);
                }

                design.isCustomisable = (string)aData["IsCustomisable"] == "t";

                design.isSynced = true;
                // Import data is a JSON list deserialized with Json.NET.
                if (aData.ContainsKey ("design_import_data") && aData ["design_import_data"] != null)
                {
                    string json = (string)aData ["design_import_data"];
                    design.designImportData = JsonConvert.DeserializeObject<List<DataModel.DesignImportData>>(json);
                }

                if (aData.ContainsKey ("DesignTags") && aData ["DesignTags"] != null)
                {
                    Dictionary<string, object>[] tags = (Dictionary<string, object>[])aData ["DesignTags"];
                    HandleSocialEvents.Instance.ExtractDesignTags (design, tags);
                }
                         
                // The design is saved and registered before the listener runs, so the listener's
                // DesignManager lookup can find it.
                design.Save (true, false);

                if (DesignManager.Instance.GetDesign (design.globalUID) == null)
                {
                    DesignManager.Instance.AddPreviewedDesign(design, true);
                }
                OnPrewviewDesignReplyListener(callBack, true);
            }
            else
            {
                // Failure still goes through the listener, which ignores it unless clientData
                // names the target design.
                OnPrewviewDesignReplyListener(callBack, false);
            }
        }
    }
}

/*
 * Checks how complex a design is before it is placed in a planet scene, as one state in a state
 * machine. Enter subscribes to an external event notifier and starts a preview request for the
 * design. The reply reaches HandleReplies, PreviewDesignReply builds a DesignInfo from it, and
 * OnPrewviewDesignReplyListener then runs the complexity check. Depending on the allowance
 * setting, the check either finishes at once or shows a popup and waits for a confirm event that
 * carries the same planet design UID. Results go out as an OnStateComplete event whose bool says
 * whether the design is kept, and Exit undoes the subscription and the preview.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using CyneRa.Common;
using CyneRa.Common.DataModels;
using CyneRa.Legacy;
using UnityEngine;
using Newtonsoft.Json;
using Custom.PriorityEventService;

namespace CyneRa.PlanetCollabScene.ActionDrivenObject
{
    public class PlanetDesignObject_ValidateComplexity : PlanetDesignObject_Base
    {
        public const string StateName = nameof(PlanetDesignObject_ValidateComplexity);
        public override string GetStateName { get { return StateName; } }
        
        /// <summary>
        /// Receives the popup request in ShowDesignComplexityPopup, so it must be assigned whenever
        /// a popup can be shown.
        /// </summary>
        [Header("Components"), SerializeField] private EventNotifier _UIEventNotifier = null;

        /// <summary>
        /// These two values are only inspector defaults. ShowDesignComplexityInfo overwrites them
        /// when the blackboard holds a PlanetCollabConfigSettings, and that mapping never produces
        /// NoAdd, so NoAdd can only come from the serialized value.
        /// </summary>
        [Header("Settings")]
        [SerializeField] private ComplexityAllowanceType _complexitySetting = ComplexityAllowanceType.None;
        /// <summary>
        /// The comparison against this threshold is inclusive: with a threshold of 100, a score of
        /// exactly 100 already counts as too complex.
        /// </summary>
        [SerializeField] private int _maxComplexityThreshold;
        
        /// <summary>
        /// The numeric value of the chosen member is sent to the popup as popupType: None 0,
        /// NotificationOnly 1, RequireUserConfirm 2, ThresholdOnly 3, NoAdd 4.
        /// </summary>
        private enum ComplexityAllowanceType
        {
            None, //don't even do anything 
            NotificationOnly, //show a warning about design complexity to users, but let user continue adding the item into planet scene
            RequireUserConfirm, //bring up a confirm dialog for user to determine whether complex designs should be added into the scene 
            ThresholdOnly, //only throw complex design warning when complexity above threshold
            NoAdd, //do not add designs that's too complex
        }
        

        /// <summary>
        /// Set at Enter, set again once the preview reply arrives, read by the complexity
        /// calculation and cleared at Exit.
        /// </summary>
        private DesignInfo _designToLoad = null;
        /// <summary>
        /// Kept so that Exit or a new preview start can stop a request that is still running.
        /// </summary>
        private Coroutine _previewDesignCoroutine;

        public override void Enter(object dataObj)
        {
            //dataObject - required : PlanetDesignInfo

            base.Enter(dataObj);

            ParseExternalComponents();

            // The subscription is made before the preview starts, so it is already in place by the
            // time a popup can ask the user to decide.
            InitExternalComponents(true);
            InitPrewviewDesignProces();
        }

        public override void Exit(object dataObj)
        {
            base.Exit(dataObj);
            InitExternalComponents(false);
            // Stops the preview if it is still running. Clearing _designToLoad afterwards means a
            // later Enter starts with nothing left over from this run.
            CancelPrewviewDesignRequest();
            
            _designToLoad = null;
        }

        public override void Dispose()
        {
            base.Dispose();

            // Only removes the event subscription; it neither stops the preview coroutine nor
            // clears _designToLoad.
            InitExternalComponents(false);
        }
        
        //============================================================
        private void InitExternalComponents(bool isAdd)
        {
            // Removing the handler first, which does nothing if it was never added, means repeated
            // calls with true still leave exactly one subscription.
            _externalEventNotifier.OnEventNotified -= OnExternalEventNotified;

            if (isAdd)
            {
                _externalEventNotifier.OnEventNotified += OnExternalEventNotified;
            }
        }  
        
        private void OnExternalEventNotified(string eventName, object eventData)
        {
            if (string.IsNullOrEmpty(eventName))
            {
                return;
            }
            
            // Any other event name is ignored.
            if (eventName == "Event_OnUserConfirmDesign")
            {
                HandleUserConfirmDesignComplexity(eventData);
            }
        }
        
        private void HandleUserConfirmDesignComplexity(object eventData)
        {
            // Expects a two-element tuple such as (uid, true). ITuple matches both ValueTuple and
            // Tuple; any other shape is dropped without completing the state.
            if (eventData is not ITuple eventDataTuple || eventDataTuple.Length != 2)
            {
                return;
            }
            
            if (eventDataTuple[0] is not string planetDesignUid || eventDataTuple[1] is not bool pickResult)
            {
                return;
            }
            
            if (string.IsNullOrEmpty(planetDesignUid))
            {
                return;
            }
            
            if (planetDesignUid != this._planetDesignInfo.planetDesignUID)
            {
                //not for this instance of loading process
                return;
            }

            // The user's choice is passed straight through as the completion result: true keeps
            // the design and false discards it.
            if (pickResult)
            {
                _localEventNotifier.NotifyEvent("OnStateComplete", true);
            }
            else
            {
                //user decided to discard this design
                _localEventNotifier.NotifyEvent("OnStateComplete", false);
            }
        }
        /// <summary>
        /// Resolves the allowance mode and threshold, scores _designToLoad, then either completes
        /// the state or shows a popup. Only the RequireUserConfirm and ThresholdOnly paths above
        /// the threshold leave the state waiting for the confirm event.
        /// </summary>
        private void ShowDesignComplexityInfo()
        {
            // If the blackboard has no entry under this key, or holds an object of another type,
            // the serialized settings stay in effect.
            if (_externalDataBlackboard.TryGetData("PlanetCollab_CurrentPlanetConfigSettings", out object settingObj))
            {
                if (settingObj is PlanetCollabConfigSettings planetSettings)
                {
                    switch (planetSettings.DesignSetting_ComplexityStrategy)
                    {
                        case PlanetDesignComplexityStrategy.ShowWarningOnly:
                            _complexitySetting = ComplexityAllowanceType.NotificationOnly;
                            break;
                        case PlanetDesignComplexityStrategy.NeedUserConfirm:
                            _complexitySetting = ComplexityAllowanceType.RequireUserConfirm;
                            break;
                        case PlanetDesignComplexityStrategy.BelowThresholdOnly:
                            _complexitySetting = ComplexityAllowanceType.ThresholdOnly;
                            break;
                        // A strategy value not listed here falls through to None, so the design is
                        // added without any check.
                        case PlanetDesignComplexityStrategy.None:
                        default:
                            _complexitySetting = ComplexityAllowanceType.None;
                            break;
                    }
                    
                    _maxComplexityThreshold = planetSettings.DesignSetting_MaxComplexityThreshold;
                }
            }
            
            // If the calculation fails, the design is discarded under every mode, including None.
            if (DesignComplexityHelper.CalculateDesignComplexity(in _designToLoad, out var designComplexityResult) == false)
            {
                //something is wrong, discard the design
                _localEventNotifier.NotifyEvent("OnStateComplete", false);
                return;
            }
            
            // Example with a threshold of 100: under NotificationOnly, a score of 120 shows the
            // popup and completes with true; under RequireUserConfirm, 120 waits for the user and
            // 80 completes with true at once.
            switch (_complexitySetting)
            {
                case ComplexityAllowanceType.None:
                    //still add it normally..
                    _localEventNotifier.NotifyEvent("OnStateComplete", true);

                    break;
                case ComplexityAllowanceType.NotificationOnly:
                    //will add no matter what, just a warning if above threshold
                    if (designComplexityResult.totalScore >= _maxComplexityThreshold)
                    {
                        //beyond threshold, show a warning to user..., but can still add the design
                        ShowDesignComplexityPopup(
                            (int)_complexitySetting,
                            _planetDesignInfo.planetDesignUID,
                            _designToLoad,
                            designComplexityResult);
                    }

                    // The completion is sent right after the popup request, so this mode never
                    // waits for the user's answer.
                    _localEventNotifier.NotifyEvent("OnStateComplete", true);
                    break;
                // These two modes behave the same here. Above the threshold nothing is sent until
                // HandleUserConfirmDesignComplexity receives a confirm event with this planet
                // design UID.
                case ComplexityAllowanceType.RequireUserConfirm:
                case ComplexityAllowanceType.ThresholdOnly:
                    //only popup a warning when exceeded threshold
                    if (designComplexityResult.totalScore >= _maxComplexityThreshold)
                    {
                        //beyond threshold, show a warning to user and wait for the user's decision
                        ShowDesignComplexityPopup(
                            (int)_complexitySetting,
                            _planetDesignInfo.planetDesignUID, 
                            _designToLoad,
                            designComplexityResult);
                    }
                    else
                    {
                        _localEventNotifier.NotifyEvent("OnStateComplete", true);
                    }
                    
                    break;
                // Only reachable through the serialized setting; the design is rejected without
                // being scored against the threshold.
                case ComplexityAllowanceType.NoAdd:
                    //don't even bother, just discard 
                    _localEventNotifier.NotifyEvent("OnStateComplete", false);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Asks the UI to open the complexity popup. GenericData is a four-element tuple holding
        /// the mode number, the planet design UID, the design and its complexity result.
        /// </summary>
        private void ShowDesignComplexityPopup(int popupType, string planetDesignUid, DesignInfo targetDesignInfo, DesignComplexityInfo targetComplexityInfo)
        {
            _UIEventNotifier.NotifyEvent("EventNotifiedPopupEvent_ShowPopup", new CustomEventData()
            {
                CustomStringData = "PlanetCollab_DesignComplexityPopup",
                GenericData = (popupType, planetDesignUid, targetDesignInfo, targetComplexityInfo)
            });
        }
        
        //===================================================================================================
        //preview helper process
        //===================================================================================================
        private void CancelPrewviewDesignRequest()
        {
            // Guards StopCoroutine against a handle that was never set. The field is reset in both
            // cases, so calling this twice does no harm.
            if (_previewDesignCoroutine != null)
            {
                StopCoroutine(_previewDesignCoroutine);
            }
            _previewDesignCoroutine = null;
        }
        
        /// <summary>
        /// Cancels any earlier request, takes whatever copy of the design DesignManager already
        /// holds, and starts a fresh preview request for the design ID.
        /// </summary>
        private void InitPrewviewDesignProces()
        {
            //preview the design
            //so that when processing CalculateDesignComplexity, DesignInfo is valid

            CancelPrewviewDesignRequest();
            
            // Can be null when the design is not known yet; the reply then builds a new
            // DesignInfo.
            _designToLoad = DesignManager.Instance.GetDesign(_planetDesignInfo.designId);
            
            if (_designToLoad != null)
            {
                // Setting this flag lets PreviewDesignReply fill in this same cached object
                // instead of replacing it with a new instance.
                _designToLoad.waitingForResponse = true;
            }
            
            // The handle is stored so that CancelPrewviewDesignRequest can stop the request.
            _previewDesignCoroutine = StartCoroutine(SocialManager.Instance.PreviewDesign(_planetDesignInfo.designId, DateTime.MaxValue, this.gameObject, true, false, null));
            
            return;
        }
        
        /// <summary>
        /// Called by PreviewDesignReply with the reply's clientData as designID. A matching
        /// successful reply leads to the complexity check; a matching failed reply discards the
        /// design.
        /// </summary>
        private void OnPrewviewDesignReplyListener(string designID, bool status)
        {
            // A reply for another design ID is ignored without completing, so this state keeps
            // waiting.
            if (_planetDesignInfo.designId != designID)
            {
                return;
            }
            
            if (!status)
            {
                Debug.LogError("[PlanetDesignObject_ValidateComplexity]: preview design " + designID + " failed...");
                _localEventNotifier.NotifyEvent("OnStateComplete", false);
                return;
            }
            
            // The design is fetched again rather than reusing the value from Enter, because the
            // reply may have built a new DesignInfo and registered it through AddPreviewedDesign.
            this._designToLoad = DesignManager.Instance.GetDesign(_planetDesignInfo.designId);
            if (_designToLoad == null)
            {
                Debug.LogError("[PlanetDesignObject_ValidateComplexity]: design " + designID + " data not found...");
                _localEventNotifier.NotifyEvent("OnStateComplete", false);
                return;
            }
            
            ShowDesignComplexityInfo();
        }
        
        /// <summary>
        /// Entry point for server replies. Only replies whose request_type equals the PreviewDesign
        /// method name are handled here; others are ignored.
        /// </summary>
        public void HandleReplies(Dictionary<string, object> aData)
        {
            if (!aData.ContainsKey("request_type"))
            {
                Debug.LogError("[PlanetDesignObject_ValidateComplexity]: request_type not in aData");

                // When request_type is missing, every key and value is logged to help trace the
                // unexpected reply.
                foreach (var kvPair in aData)
                {
                    Debug.LogError(string.Format("[{0}]: {1} | {2}", StateName, kvPair.Key, kvPair.Value));
                }
                return;
            }

            // request_type is cast straight to string, so a value of another type throws here.
            if ((string)aData["request_type"] == nameof(SocialManager.PreviewDesign))
            {
                PreviewDesignReply(aData);
            }
        }
        
        /// <summary>
        /// Copies a preview reply into a DesignInfo, saves it, registers it if it is new, and then
        /// passes the outcome to OnPrewviewDesignReplyListener.
        /// </summary>
        private void PreviewDesignReply(Dictionary<string, object> aData)
        {
    
            // Defaults to empty when the reply has no clientData; the listener then acts only if
            // designId is also empty.
            string clientData = string.Empty;
            if (aData.ContainsKey("clientData"))
            {
                clientData = (string)aData["clientData"];
            }

            // A nonzero result takes the success path. A zero result, or success without a Data
            // payload, reports failure.
            if ((int)aData["result"] != 0)
            {
                if (aData.ContainsKey("Data"))
                {
                    // Data is base64; the decoded bytes go to the decoder that matches the design
                    // type further down.
                    byte[] b = Convert.FromBase64String((string)aData["Data"]);
                    string guid = (string)aData["DesignUID"];
                    var design = DesignManager.Instance.GetDesign(guid);
                    // The cached instance is reused only while it is flagged as waiting for this
                    // reply; otherwise a fresh DesignInfo is filled.
                    if (design == null || design.waitingForResponse == false)
                    {
                        design = new DesignInfo();
                    }

                    // Type arrives as a numeric string, for example "2" becomes (EnuDesignType)2.
                    // Hero and HeroLook, Voxel, and all other types each use their own byte
                    // decoder.
                    design.designType = (EnuDesignType)int.Parse((string)aData["Type"]);
                    if (design.designType == EnuDesignType.Hero || design.designType == EnuDesignType.HeroLook)
                    {
                        design.HeroDataFromByteArray(b);
                    }
                    else if (design.designType == EnuDesignType.Voxel)
                    {
                        design.ItemsFromGameData(b);
                    }
                    else
                    {
                        design.ReadShapesFromByteArray(b);
                    }

                    design.isDataLoaded = true;
                    design.otherData = (string)aData["OtherData"];
                    design.globalUID = (string)aData["DesignUID"];
                    design.waitingForResponse = false;

                    // Parent fields are set only for a non-empty ParentUID. The author fields also
                    // need ParentOwnerUID to be present and non-null, and the UID must differ from
                    // the listed GUID string.
                    if ((string)aData["ParentUID"] != "")
                    {
                        design.parentUID = (string)aData["ParentUID"];
                        //if hasParent, these will be used
                        if (design.parentUID != "00000000-0000-0000-0000-000000000000" &&
                            aData.ContainsKey("ParentOwnerUID") && aData["ParentOwnerUID"] != null)
                        {
                            //parent title
                            design.parentTitle = (string)aData["ParentDisplayName"];
                            design.parentAuthorID = int.Parse((string)aData["ParentOwnerUID"]);
                            design.parentAuthorName = (string)aData["ParentOwnerName"];
                            design.parentLanguageCode = (string)aData["ParentLanguageCode"];
                        }
                    }
                    //base parent
                    if (aData.ContainsKey("BaseParentUID") && (string)aData["BaseParentUID"] != "")
                    {
                        // Filled the same way as the parent fields, except that the title is not
                        // copied and BaseParentOwnerUID is read without a ContainsKey check.
                        design.baseParentUID = (string)aData["BaseParentUID"];
                        if (design.baseParentUID != "00000000-0000-0000-0000-000000000000" && aData["BaseParentOwnerUID"] != null)
                        {
                            //parent title not needed..
                            design.baseParentAuthorID = int.Parse((string)aData["BaseParentOwnerUID"]);
                            design.baseParentAuthorName = (string)aData["BaseParentOwnerName"];
                        }
                    }

                    // Keys read through the indexer without a ContainsKey check, such as
                    // DisplayName and language_code, must be in every successful reply, or the
                    // lookup throws.
                    design.title = (string)aData["DisplayName"];

                    design.languageCode = (string)aData["language_code"];

                    design.snapshotUrl = ((string)aData["PictureUrl"]);
                    design.thumbnailUrl = ((string)aData["ThumbnailUrl"]);
                    // Both URLs are rewritten from .png to .jpg, so "a/b.png" becomes "a/b.jpg".
                    // Every occurrence of ".png" is replaced, not only the one at the end.
                    design.snapshotUrl = design.snapshotUrl.Replace(".png", ".jpg");
                    design.thumbnailUrl = design.thumbnailUrl.Replace(".png", ".jpg");

                    if (aData.ContainsKey("mesh_uid"))
                    {
                        design.meshUid = (string)aData["mesh_uid"];
                    }
                    
                    if (aData.ContainsKey("CameraData"))
                    {
                        design.SetCameraData(Convert.FromBase64String((string)aData["CameraData"]));
                    }

                    // Falls back to an empty string when the reply has no AppVersion.
                    design.appVersion = aData.ContainsKey("AppVersion") ? (string)aData["AppVersion"] : "";

                    //Linked Challenge
                    if (aData.ContainsKey("challenge_type"))
                    {
                        // challenge_id and challenge_title are read only when challenge_type is
                        // present; without them, linkedId and linkedTitle keep their earlier
                        // values.
                        design.challengeType = int.Parse((string)aData["challenge_type"]);
                        if (aData.ContainsKey("challenge_id"))
                        {
                            design.linkedId = int.Parse((string)aData["challenge_id"]);

                        }
                        if (aData.ContainsKey("challenge_title"))
                        {
                            design.linkedTitle = (string)aData["challenge_title"];
                        }
                    }

                    // Replay data counts only when the key exists and either linkedId is -1 or
                    // challengeType is nonzero. Only the string "t" means true.
                    if (aData.ContainsKey("HasReplayData") && (design.linkedId == -1 || design.challengeType != 0))
                    {
                        design.hasReplayData = ((string)aData["HasReplayData"]) == "t";

                    }
                    else
                    {
                        design.hasReplayData = false;
                    }

                    design.bgColor = (string)aData["bg_color"];

                    design.authorID = int.Parse((string)aData["OwnerUID"]);
                    design.authorName = (string)aData["OwnerName"];
                    design.likes = int.Parse((string)aData["Likes"]);
                    design.authorPictureUrl = (string)aData["OwnerPictureUrl"];
                    design.views = int.Parse((string)aData["ViewCount"]);
                    design.comments = int.Parse((string)aData["Comments"]);
                    design.description = (string)aData["Description"];

                    // A parsed time is treated as UTC and converted to local time. An unparsable
                    // value falls back to the current local time.
                    if (DateTime.TryParse((string)aData["CreationDate"], out design.creationDate))
                    {
                        design.creationDate = DateTime.SpecifyKind(design.creationDate, DateTimeKind.Utc).ToLocalTime();
                    }
                    else
                    {
                        design.creationDate = DateTime.Now;
                    }
                    // Uses the same UTC-to-local handling, with the same fallback, as
                    // CreationDate.
                    if (DateTime.TryParse((string)aData["ModificationDate"], out design.modificationDate))
                    {
                        design.modificationDate = DateTime.SpecifyKind(design.modificationDate, DateTimeKind.Utc).ToLocalTime();
                    }
                    else
                    {
                        design.modificationDate = DateTime.Now;
                    }

                    // For the like and favorite flags, any value other than "0" means true.
                    // IsShared is true only for "t". A missing key gives false in all three cases.
                    design.isLikedByMe = aData.ContainsKey("IsLikedByMe") && ((string)aData["IsLikedByMe"]) != "0";
                    design.isFavorited = aData.ContainsKey("IsFavorited") && ((string)aData["IsFavorited"]) != "0";
                    design.isShared = aData.ContainsKey("IsShared") && ((string)aData["IsShared"]) == "t";

                    if (aData.ContainsKey("cost"))
                    {
                        design.cost = int.Parse((string)aData["cost"]);
                    }
                    // original_cost is skipped when it is null, while cost is parsed whenever its
                    // key exists.
                    if (aData.ContainsKey("original_cost") && aData["original_cost"] != null)
                    {
                        design.originalCost = int.Parse((string)aData["original_cost"]);
                    }

                    // Like the other "t" flags, any other value, including "f", gives false.
                    design.isCustomisable = ((string)aData["IsCustomisable"]) == "t";

                    design.isSynced = true;
                    
                    if (aData.ContainsKey("design_import_data") && aData["design_import_data"] != null)
                    {
                        string dataString = (string)aData["design_import_data"];
                        // design_import_data is a JSON array that is deserialized into a list of
                        // DesignImportData.
                        design.designImportData = JsonConvert.DeserializeObject<List<DataModel.DesignImportData>>(dataString);
                    }

                    // Load design tags
                    if (aData.ContainsKey("DesignTags") && aData["DesignTags"] != null)
                    {
                        // DesignTags must already be an array of dictionaries; the cast throws on
                        // any other type.
                        Dictionary<string, object>[] tagDataArray = (Dictionary<string, object>[])aData["DesignTags"];
                        HandleSocialEvents.Instance.ExtractDesignTags(design, tagDataArray);
                    }
                    
                    // The design is saved first and then registered with DesignManager only if no
                    // design with this globalUID is there yet, so a reused cached instance is not
                    // added twice.
                    design.Save(true, false);

                    if (DesignManager.Instance.GetDesign(design.globalUID) == null)
                    {
                        DesignManager.Instance.AddPreviewedDesign(design, true);
                    }

                    // clientData is passed as the design ID, so the listener continues only when
                    // the request carried this state's designId.
                    OnPrewviewDesignReplyListener(clientData, true);
                }
                else
                {
                    OnPrewviewDesignReplyListener(clientData, false);
                }
            }
            else
            {
                // A zero result reports failure, which discards the design when clientData
                // matches.
                OnPrewviewDesignReplyListener(clientData, false);
            }
        }
    }
} 

/*
 * Handles server replies for messaging, owner-name lookups, STL export, class-code login, category
 * changes, favourites, comments, design purchases and favourite-user lists. Each handler takes the
 * reply as a string-keyed dictionary. Most of them read the boxed integer "result" entry and treat
 * nonzero as success. Replies are applied to shared singletons (SocialManager, DesignManager,
 * UserSettings, HeroEditor and the popup and panel managers) or to the DesignInfo found by its
 * UID, and then the panel showing that data is refreshed. Numeric fields arrive as strings and are
 * parsed with int.Parse, so a missing key or a non-numeric value throws instead of falling back to
 * a default.
 */
namespace CyneRa.Legacy {
    using System;
using Pathfinding.Serialization.JsonFx;
    using UnityEngine;
    using System.Collections.Generic;
    using System.Linq;
    using SmartLocalization;
    using DataModel;

    using CyneRa.PrintCheck;
    using CyneRa.Utilities;

    public partial class HandleSocialEvents : MonoBehaviour, IMessageReplyHandler
    {
        /// <summary>
        /// Sends the message reply.
        /// </summary>
        /// <param name="aData">A data.</param>
        void SendMessageReply( Dictionary<string,object> aData )
        {
            LanguageManager lLM;
            // The cast unboxes "result" directly, so the entry must be a boxed int: a missing key
            // throws KeyNotFoundException and a boxed string or long throws InvalidCastException.
            int nResult = (int)aData["result"];

            // A nonzero result shows a fixed localized popup and returns early, so the second
            // popup below appears only for a zero result.
            if (nResult != 0)
            {
                lLM = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(lLM.GetTextValue("PopupTitle35"),
                                                    lLM.GetTextValue("PopupContent17"),
                                                    lLM.GetTextValue("ButtonOk"),
                                                    null,
                                                    "",
                                                    PopupType.message);
                return;
            }

            lLM = LanguageManager.Instance;
            // For a zero result the server's own "msg" text is preferred. The localized default
            // content is used only when that key is absent.
            PopupManager.Instance.ShowInfoPopup( lLM.GetTextValue( "PopupTitle36" ),
                                                 ( aData.ContainsKey( "msg" ) ? (string)aData["msg"] : lLM.GetTextValue( "PopupContent11" ) ),
                                                 lLM.GetTextValue( "ButtonOk" ),
                                                 null,
                                                 "",
                                                 PopupType.message );
        }


        /// <summary>
        /// Gets the name of the user reply.
        /// </summary>
        /// <param name="aData">A data.</param>
        void GetUserNameReply( Dictionary<string,object> aData )
        {
            // Every field below is required once the result is nonzero. ItemType and UserUID
            // arrive as strings and go through int.Parse, so a non-numeric value throws before any
            // mesh is touched.
            if ( (int)aData[ "result" ] != 0 ) // means we got a valid user name from the server
            {
                string sItemUID = (string)aData[ "ItemUID" ];
                int nItemType = int.Parse( (string)aData[ "ItemType" ] );
                int nUserID = int.Parse( (string)aData[ "UserUID" ] );
                // A user ID of -1 means no name is read and the name stays empty. That empty
                // string then fails the check below, so the owner name is left untouched.
                string sUserName = ( nUserID != -1 ? (string)aData[ "UserName" ] : "" );

                // Only item type 0 is acted on. Any other type is parsed and then ignored.
                if ( nItemType == 0 ) //mesh
                {
                    DataModelMesh lMeshData = MeshManager.Instance.GetMeshData( sItemUID );

                    // The name is applied only if the mesh is still loaded, its owner still
                    // matches the ID this reply was for, and the name is non-empty. A stale reply
                    // for a mesh whose owner has changed is dropped.
                    if ( (lMeshData != null) && ( lMeshData.ownerID == nUserID ) && sUserName != "" ) // if we have got mesh info so there's no need to wait for next user name check..
                        lMeshData.SetOwnerName( sUserName );
                }
            }
        }

        void ExportDesignToSTLReply( Dictionary<string, object> aData )
        {
            // Only the failure case, result 0, produces UI. A successful export reply does nothing
            // here.
            if ((int)aData["result"] == 0)
            {
                LanguageManager lLM = LanguageManager.Instance;
                // Message precedence: a "msgKey" is looked up as a localization key, otherwise a
                // raw "msg" string is shown as is, otherwise the default localized content is
                // used. For example, a reply with both keys shows the localized msgKey text.
                string msg = aData.ContainsKey("msgKey") ? lLM.GetTextValue((string)aData["msgKey"]) : aData.ContainsKey("msg") ? (string)aData["msg"] : lLM.GetTextValue("PopupContent19");

                PopupManager.Instance.ShowInfoPopup(lLM.GetTextValue("PopupTitle16"),
                    msg,
                    lLM.GetTextValue("ButtonOk"),
                    null,
                    "",
                    PopupType.message);
            }
        }

        /// <summary>
        /// Verifies the class code reply from the server
        /// </summary>
        /// <param name="aData">A data.</param>
        public void VerifyCodeReply( Dictionary<string,object> aData )
        {
            if ( (int)aData[ "result" ] != 0 ) // we've been authenticated
            {
                // this can be a trial user
                SocialManager.Instance.m_bCanExportKeychain = true;
                // All export flags are granted together on any authenticated reply, before the
                // remaining fields are parsed. If a later parse throws, these flags stay set even
                // though the rest of the login state is not applied.
                SocialManager.Instance.m_bCanExportAvatar = true;
                SocialManager.Instance.m_bCanExportDoodler = true;
                SocialManager.Instance.m_bCanExportBlocker = true;
                SocialManager.Instance.m_bCanExportToyDesigner = true;
                SocialManager.Instance.m_bCanExportGears = true;

                // The key names are crossed relative to the local names. "CodeUID" becomes the
                // category UID and "CategoryUID" becomes the category type, and they are passed to
                // UpdateUserCategorySettings in that order.
                int nCategoryUID = int.Parse( (string)aData[ "CodeUID" ] );
                string sCategoryName = (string)aData[ "CodeDescription" ];
                int nCategoryType = int.Parse( (string)aData[ "CategoryUID" ] );

                // now we need to iterate through the category names for this class..
                Dictionary<int, string> lNameUIDs = new Dictionary<int, string>();

                // "Categories" is optional. Without it an empty map is passed on to
                // UpdateClassNameList.
                if ( aData.ContainsKey( "Categories" ) )
                {
                    // The array cast requires the deserializer to have produced a
                    // Dictionary<string, object>[]. Any other collection type throws
                    // InvalidCastException.
                    Dictionary<string, object>[] lCategories = (Dictionary<string, object>[])aData[ "Categories" ];

                    foreach ( Dictionary<string, object> lCategory in lCategories )
                    {
                        int lCategoryUID = int.Parse( (string)lCategory[ "CategoryUID" ] );
                        string lCategoryName = (string)lCategory[ "CategoryName" ];

                        // Dictionary.Add throws ArgumentException on a repeated key, so two
                        // categories with the same CategoryUID abort the whole login handling at
                        // this point.
                        lNameUIDs.Add( lCategoryUID, lCategoryName );
                    }
                }

                // update any security settings returned from the now-logged in class
                int nSharingPolicy = int.Parse( (string)aData[ "SharingPolicy" ] );
                // The policy is accepted only if it falls inside 0 to (number of enum names - 1).
                // With three names, 0..2 are cast directly, while -1 or 3 fall back to Class. A
                // non-numeric string still throws in int.Parse before this check runs.
                if ( nSharingPolicy >= 0 && nSharingPolicy < System.Enum.GetNames( typeof( EnuPolicyScope ) ).Length )
                    SocialManager.Instance.m_eSharingPolicy = (EnuPolicyScope)nSharingPolicy;
                else
                    SocialManager.Instance.m_eSharingPolicy = EnuPolicyScope.Class; // default
                // The viewing policy uses the same range check and Class fallback as the sharing
                // policy. The value stored here also drives the gallery scope buttons further
                // down.
                int nViewingPolicy = int.Parse( (string)aData[ "ViewingPolicy" ] );
                if ( nViewingPolicy >= 0 && nViewingPolicy < System.Enum.GetNames( typeof( EnuPolicyScope ) ).Length )
                    SocialManager.Instance.m_eViewingPolicy = (EnuPolicyScope)nViewingPolicy;
                else
                    SocialManager.Instance.m_eViewingPolicy = EnuPolicyScope.Class; // default
                // A new STL limit resets the download counter to 0, so each class-code login
                // starts a fresh allowance. Without the key, both the previous limit and the
                // previous count are kept.
                if (aData.ContainsKey("stl_limit"))
                {
                    SocialManager.Instance.stlLimit = int.Parse((string)aData["stl_limit"]);
                    SocialManager.Instance.stlDownloads = 0;
                }

                // "PrintSlots" is required. Unlike stl_limit it has no ContainsKey guard.
                PrintCheckFSM.Instance.maxPrintSlots = int.Parse((string) aData["PrintSlots"]);
                // These three flags depend only on whether the key is present. The value stored
                // under the key is never read, and an absent key clears a flag set by an earlier
                // login.
                SocialManager.Instance.trialUser = aData.ContainsKey("trial_user");
                SocialManager.Instance.banComments = aData.ContainsKey("ban_comments");
                SocialManager.Instance.banAudio = aData.ContainsKey("ban_audio");

                // update the user's current class details and category settings
                UserSettings.Instance.UpdateClassNameList( ref lNameUIDs );
                // The class name list is updated before the category settings, so the category UID
                // being set can be matched against the names just stored.
                UserSettings.Instance.UpdateUserCategorySettings( nCategoryUID, sCategoryName, nCategoryType );

                // adjust visible editor buttons, as required..
                DesignManager.Instance.SetVisibleGalleryScopeButtons( SocialManager.Instance.m_eViewingPolicy, false );

                // A UserInfo is created here if none exists, because MakeFullMember and Save below
                // work on localUserInfo.
                if (SocialManager.Instance.localUserInfo == null)
                {
                    SocialManager.Instance.localUserInfo = new UserInfo();
                }

                // The temporary member level is set before MakeFullMember is called, and the user
                // info is saved only after both steps.
                SocialManager.Instance.tempMemberLevel = 1;
                SocialManager.Instance.MakeFullMember();
            
                SocialManager.Instance.localUserInfo.Save();

                // The member status is refreshed from the stored e-mail after the save, so it sees
                // the upgraded membership.
                UserSettings.Instance.SetMemberStatus( SocialManager.Instance.m_sEmail );

                // Only one UI receives the result, checked in this order: the challenge
                // checkpoint, the class-choice login panel, a text popup with a licence input, and
                // a members-only popup. If none is open, the state above is still applied but no
                // UI is notified.
                if (ChallengeManager.Instance.checkpointRoot.activeSelf)
                {
                    // For QR-code logins, any password returned with the reply is stored on
                    // SocialManager. The class-code section of the checkpoint is also re-shown,
                    // whether or not a password came back.
                    if ((aData.ContainsKey("UsingQrCode")))
                    {
                        if (aData.TryGetValue("password", out object pass))
                        {
                            string password = (string)pass;
                            SocialManager.Instance.m_sPassword = password;
                        }

                        ChallengeManager.Instance.checkpointClassCode.SetActive(true);
                    }
                    
                    // RealName is optional. An empty string is passed when it is missing.
                    string realName = "";
                    if (aData.ContainsKey("RealName"))
                    {
                        realName = (string)aData["RealName"];
                    }
                    
                    ChallengeManager.Instance.ClassCodeResponse(true, realName);
                }
                else if(LoginManager.Instance.classChoicePanel.activeSelf)
                {
                    LoginManager.Instance.ChooseClassResponse(true);
                }
                else if (PopupManager.Instance.currentTextPopup != null && PopupManager.Instance.currentTextPopup.licenseInput != null)
                {
                    PopupManager.Instance.currentTextPopup.UpdateLicenceSection();
                }
                else if (PopupManager.Instance.currentMembersOnlyPopup != null)
                {
                    // A null or missing unlockMeshUid becomes an empty string, which is passed on
                    // as the mesh to unlock.
                    string meshUid = aData.ContainsKey("unlockMeshUid") && aData["unlockMeshUid"] != null ? (string) aData["unlockMeshUid"] : "";
                    PopupManager.Instance.currentMembersOnlyPopup.ClassCodeResult(true, meshUid); 
                }
            }
            else // we've not been authenticated - strange
            {
                // The failure path uses the same UI priority order as success but passes false.
                // Each target gets its failure call: checkpoint response, class-choice response,
                // licence loading indicator, members-only popup result.
                if (ChallengeManager.Instance.checkpointRoot.activeSelf)
                {
                    // "request_type" is read without a ContainsKey guard, so a failure reply
                    // reaching an active checkpoint must carry that key or the lookup throws.
                    if ((string)(aData["request_type"]) == "AddQrCodeAtCheckpoint")
                    {
                        ChallengeManager.Instance.checkpointClassCode.SetActive(true);
                    }
                    
                    ChallengeManager.Instance.ClassCodeResponse(false, "");
                }
                else if(LoginManager.Instance.classChoicePanel.activeSelf)
                {
                    LoginManager.Instance.ChooseClassResponse(false);
                }
                else if (PopupManager.Instance.currentTextPopup != null && PopupManager.Instance.currentTextPopup.licenseInput != null)
                {
                    PopupManager.Instance.currentTextPopup.HideLicenceInputLoadingIndicator(false);
                }
                else if (PopupManager.Instance.currentMembersOnlyPopup != null)
                {
                    PopupManager.Instance.currentMembersOnlyPopup.ClassCodeResult(false, ""); 
                }
            }
        }

        void SetCategoryReply( Dictionary<string, object> aData )
        {
            // This mirrors the policy part of VerifyCodeReply but updates only the category type.
            // No category name or class list is touched.
            if ((int)aData["result"] != 0)
            {
                int nCategoryType = int.Parse((string)aData["CategoryUID"]);

                int nSharingPolicy = int.Parse((string)aData["SharingPolicy"]);
                // Same range check as at login: an out-of-range policy is replaced with Class, not
                // rejected.
                if (nSharingPolicy >= 0 && nSharingPolicy < System.Enum.GetNames(typeof(EnuPolicyScope)).Length)
                    SocialManager.Instance.m_eSharingPolicy = (EnuPolicyScope)nSharingPolicy;
                else
                    SocialManager.Instance.m_eSharingPolicy = EnuPolicyScope.Class; // default
                int nViewingPolicy = int.Parse((string)aData["ViewingPolicy"]);
                if (nViewingPolicy >= 0 && nViewingPolicy < System.Enum.GetNames(typeof(EnuPolicyScope)).Length)
                    SocialManager.Instance.m_eViewingPolicy = (EnuPolicyScope)nViewingPolicy;
                else
                    SocialManager.Instance.m_eViewingPolicy = EnuPolicyScope.Class; // default

                // update the user's current class details and category settings
                UserSettings.Instance.UpdateUserCategorySettings( nCategoryType );
            }
            else
            {
                LanguageManager lLM = LanguageManager.Instance;
                // On failure the server's "msg" is shown if present, otherwise a localized
                // default.
                PopupManager.Instance.ShowInfoPopup(lLM.GetTextValue("PopupTitle39"),
                                                    (aData.ContainsKey("msg") ? (string)aData["msg"] : lLM.GetTextValue("PopupContent22")),
                                                    lLM.GetTextValue("ButtonOk"),
                                                    null,
                                                    "",
                                                    PopupType.message);
            }
            // The loading indicator is hidden on both branches. If a required key is missing on
            // the success path, however, the parse throws first and the indicator stays visible.
            DesignManager.Instance.HideLoadingIndicator();
        }

        // used by the Share button on MyDesigns
        // also used several times by the Gallery browsing/scrolling system, but not to handle the result
        void ShareDesignReply( Dictionary<string,object> aData )
        {
        }

        void ChangeFavoritedLevelReply( Dictionary<string,object> aData, bool bIsFavorited )
        {
            // A reply without DesignUID looks up the empty string. If that finds no design, the
            // method returns early.
            string clientData = (aData.ContainsKey("DesignUID") ? (string)aData[ "DesignUID" ] : "");
            DesignInfo lDI = DesignManager.Instance.GetDesign( clientData );
            // Returning here leaves isFavoritedRequestRunning untouched on the design, because the
            // design itself was not found.
            if (lDI == null)
            {
                return;
            }

            // The new favourite state is applied only on success. A failed request keeps the
            // previous state.
            if ( (int)aData[ "result" ] != 0 )
            {
                lDI.isFavorited = bIsFavorited;
            }
            // The running flag is cleared whatever the result, so a new favourite request can be
            // sent after a failure.
            lDI.isFavoritedRequestRunning = false;
            // ReferenceEquals checks that the selected design is this exact DesignInfo instance.
            // Only then are the buttons of the open gallery item refreshed.
            if (DesignManager.Instance.selectedGalleryItemRoot.activeSelf && ReferenceEquals(lDI, DesignManager.Instance.selectedDesign))
            {
                SelectedGalleryItem.Instance.RefreshSelectableButtons();
            }
        }

        void DeleteCommentReply( Dictionary<string,object> aData )
        {
            // we just check if there was an error with the deletion, here
            if ( (int)aData[ "result" ] == 0 )
            {
                // On failure comment_id is optional and only used for the log text, with "unknown"
                // as the fallback.
                string nCommentID = ( aData.ContainsKey( "comment_id" ) ? (string)aData[ "comment_id" ] : "unknown" );
                Debug.LogError( "There was an error deleting comment '" + nCommentID + "' from the server" );
            }
            else
            {
                // remove the comment from the local design data
                string lDesignUID = (string)aData[ "design_uid" ];
                // On success both design_uid and comment_id are required. A missing key throws.
                string comment_id = (string)aData[ "comment_id" ];
                DesignInfo lDI = DesignManager.Instance.GetDesign( lDesignUID );
                if ( lDI != null )
                {
                    // The count is decremented only if the comment is in the local list, so a
                    // repeated delete reply cannot push the count down twice. SingleOrDefault
                    // throws if two local comments share the ID.
                    if (lDI.commentList.Where(s => s.id == int.Parse(comment_id)).SingleOrDefault() != null) // if this design contains the comment to be deleted
                    {
                        // The counter is lowered before RemoveComment and before the gallery label
                        // is refreshed, so the label reads the new count.
                        lDI.comments--;
                        lDI.RemoveComment( int.Parse( comment_id ) );
                        SelectedGalleryItem.Instance.UpdateCountLabel();
                    }
                }
            }
        }

        void UpdateCommentReply( Dictionary<string,object> aData )
        {
            // comment_id is read before the result check, so it is required on both failure and
            // success replies.
            string nCommentID = (string)aData[ "comment_id" ];
            // we just check if there was an error with the update, here
            if ( (int)aData[ "result" ] == 0 )
            {
                Debug.LogError( "There was an error updating comment '" + nCommentID + "' on the server" );
            }
            else
            {
                // The same ID string is parsed to an int here, so it can be compared with the
                // numeric comment IDs in the list.
                int commentId = int.Parse( (string)aData[ "comment_id" ] );
                string newCommentText = (string)aData[ "updated_text" ];
                string clientData = (string)aData[ "design_id" ];
                DesignInfo lDI = DesignManager.Instance.GetDesign( clientData );
                if ( lDI == null )
                    return;

                // Every comment whose ID matches gets the new text. The design is saved once per
                // match, so a list with one match writes the file once.
                foreach (Comment.CommentData cd in lDI.commentList)
                {
                    if (cd.id == commentId)
                    {
                        // update the clone of the expected comment
                        cd.text = newCommentText;

                        // update and save design info local file
                        lDI.Save(false, true);
                    }
                }
            }
        }

        void GetCommentsReply( Dictionary<string,object> aData, bool bAddingNew )
        {
            if ( (int)aData[ "result" ] != 0 )
            {
                string clientData = ( aData.ContainsKey( "DesignUID" ) ? (string)aData[ "DesignUID" ] : "" );
                // A clientData beginning with "reply" marks this reply as confirming a newly
                // posted comment or reply, not as loading a design's comments.
                if (aData.ContainsKey("clientData") && (!string.IsNullOrEmpty(((string)aData["clientData"])) && ((string)aData["clientData"]).StartsWith("reply")))
                {
                    // If the notifications scroller is open on a design_comment, comment_reply or
                    // user_mention group whose targetId contains this design UID, that group is
                    // reselected to redraw it. The method then returns without touching the
                    // gallery comment list.
                    if (NotificationsManager.Instance.messageScroller.gameObject.activeInHierarchy && NotificationsManager.Instance.messageScroller._selectedGroupNotification != null && (NotificationsManager.Instance.messageScroller._selectedGroupNotification.groupType == "design_comment" || NotificationsManager.Instance.messageScroller._selectedGroupNotification.groupType == "comment_reply" || NotificationsManager.Instance.messageScroller._selectedGroupNotification.groupType == "user_mention") && NotificationsManager.Instance.messageScroller._selectedGroupNotification.targetId.Contains(clientData))
                    {
                        NotificationsManager.Instance.messageScroller.ReselectGroupNotification();
                        return;
                    }

                    int commentId = int.Parse((string)aData["addedID"]);
                    // Substring(6) drops the first six characters of clientData, that is "reply"
                    // plus one separator, and parses the rest as the temporary local ID. For
                    // example "reply_42" gives 42, which is then swapped for the server's addedID.
                    int tempCommentId = int.Parse(((string)aData["clientData"]).Substring(6));

                    SelectedGalleryItem.Instance.commentList.UpdateCommentId(tempCommentId, commentId);

                    return;
                }

                // Loading comments for a design that is not held locally does nothing further.
                DesignInfo lDI = DesignManager.Instance.GetDesign( clientData );
                if (lDI == null)
                {
                    return;
                }

                // The fetch time is stamped and any earlier AI review is cleared before the reply
                // is read. A reply without DesignReview therefore removes a review shown before.
                lDI.lastGetCommentDate = System.DateTime.Now;
                lDI.HasAIReview = false;
                lDI.AIReviewBody = null;
                lDI.AIReviewTime = null;
                // The review is read only when the local user is the design's author.
                if (lDI.authorID == SocialManager.Instance.m_nUserID)
                {
                    if (aData.ContainsKey("DesignReview"))
                    {
                        // Only the first element of the DesignReview array is used. An empty array
                        // makes ElementAt throw.
                        Dictionary<string, object> reviewData = ((Dictionary<string, object>[])aData["DesignReview"]).ElementAt(0);

                        string reviewBody = (string)reviewData["body"];
                        string reviewTimeCreated = (string)reviewData["created_at"];

                        // manually strip microseconds from time before parsing
                        for (int i = reviewTimeCreated.Length - 1; i >= 0; --i)
                        {
                            // The loop scans from the end and cuts at the last '.', so
                            // "12:30:45.123456" becomes "12:30:45". A string with no '.' is kept
                            // unchanged.
                            if (reviewTimeCreated[i] == '.')
                            {
                                reviewTimeCreated = reviewTimeCreated.Substring(0, i);
                                break;
                            }
                        }

                        lDI.HasAIReview = true;
                        lDI.AIReviewBody = reviewBody;
                        lDI.AIReviewTime = reviewTimeCreated;
                        // The review body and its trimmed time are sent together as a tuple with
                        // the named event, so listeners can show the review button.
                        var data = new Custom.PriorityEventService.CustomEventData { GenericData = (lDI.AIReviewBody, lDI.AIReviewTime) };
                        ME_EventService.TriggerEvent("ME_TriggerAIREviewButton", data);
                    }
                }

                if ( aData.ContainsKey( "comments" ) )
                {
                    Dictionary<string, object>[] lComments = (Dictionary<string, object>[])aData[ "comments" ];
                    List<Comment.CommentData> lTempComments = new List<Comment.CommentData>();

                    // This flag stays true unless a pending local comment is matched. It controls
                    // both the likes sort and the full list refresh below.
                    bool replaceNullWithSorted = true;

                    if ( lDI != null )
                    {
                        foreach ( Dictionary<string, object> lComment in lComments )
                        {
                            int nCommentID = int.Parse( (string)lComment[ "CommentUID" ] );
                            int nUserID = int.Parse( (string)lComment[ "UserUID" ] );
                            string sUserName = (string)lComment[ "UserName" ];
                            string sProfilePic = (string)lComment[ "PictureUrl" ];
                            string sText = (string)lComment[ "Text" ];

                            DateTime lPostDate = DateTime.Now;
                            // On a failed parse TryParse sets the out value to DateTime.MinValue,
                            // so the else branch is what restores the current local time. A parsed
                            // value is treated as UTC and converted to local time.
                            if ( DateTime.TryParse( (string)lComment[ "Date" ], out lPostDate ) )
                                lPostDate = DateTime.SpecifyKind( lPostDate, DateTimeKind.Utc ).ToLocalTime();
                            else
                                lPostDate = DateTime.Now;

                            int nLikes = int.Parse( (string)lComment[ "Likes" ] );
                            int nDislikes = int.Parse( (string)lComment[ "Dislikes" ] );
                            // MyRate is parsed as a short. A value outside the short range throws
                            // OverflowException.
                            short nMyRate = short.Parse( (string)lComment[ "MyRate" ] );
                            string sLanguageCode = lComment.ContainsKey( "language_code" ) ? (string)lComment[ "language_code" ] : "";
                            // A missing parent_id becomes -1. Only positive parents are copied
                            // onto new comments below.
                            int parentId = lComment.ContainsKey( "parent_id" ) ? int.Parse( (string)lComment[ "parent_id" ] ) : -1;
                            // Hiding like counts depends only on whether the key is present, not
                            // on its value.
                            bool csHideLikes = lComment.ContainsKey( "HideLikeCount" );

                            if ( bAddingNew )
                            {
                                // A pending local comment is one with an ID of 0 or less, from the
                                // same user and with identical text. SingleOrDefault throws if two
                                // such pending comments exist.
                                Comment.CommentData lLocalComment = lDI.commentList.Where( s => ( s.id <= 0 && s.userId == nUserID && s.text == sText ) ).SingleOrDefault( );
                                if ( lLocalComment != null )
                                {
                                    // The server ID is written onto the pending comment, so the
                                    // existence check just below finds it and no duplicate entry
                                    // is created.
                                    lLocalComment.id = nCommentID;
                                    lLocalComment.userId = nUserID;
                                    lLocalComment.username = sUserName;
                                    lLocalComment.userPictureUrl = sProfilePic;
                                    lLocalComment.date = lPostDate;
                                    lLocalComment.likes = nLikes;
                                    lLocalComment.dislikes = nDislikes;
                                    lLocalComment.myRate = nMyRate;
                                    lLocalComment.languageCode = sLanguageCode;
                                    lLocalComment.parentId = parentId;

                                    // Once a pending comment is confirmed, sorting and the full
                                    // list rebuild are skipped. Only the summary of that one
                                    // comment is updated.
                                    replaceNullWithSorted = false;

                                    SelectedGalleryItem.Instance.commentList.UpdateCommentSummary( nCommentID );
                                }
                            }

                            //  Only add if this comment doesn't exist yet
                            bool bAlreadyExists = false;
                            // New comments are collected only if their ID is not already in the
                            // design's list, so repeated pages or replies do not duplicate
                            // entries.
                            if ( lDI.commentList.Where( s => s.id == nCommentID ).SingleOrDefault( ) != null )
                                bAlreadyExists = true;

                            if ( !bAlreadyExists )
                            {
                                Comment.CommentData lCommentData = new Comment.CommentData( nCommentID, sText, nUserID,
                                                                                            sUserName, sProfilePic, lPostDate,
                                                                                            nLikes, nDislikes, nMyRate,
                                                                                            sLanguageCode, csHideLikes );
                                if ( parentId > 0 )
                                     lCommentData.parentId = parentId;

                                lTempComments.Add( lCommentData );
                            }
                        }
                        if (replaceNullWithSorted)
                        {
                            // The new batch is sorted by likes in descending order before it is
                            // appended. Likes of 2, 5 and 1 become 5, 2, 1. Comments already in
                            // the list keep their order, and List.Sort does not keep the order of
                            // equal counts.
                            lTempComments.Sort((a, b) => (b.likes.CompareTo(a.likes)));
                        }
                        lDI.commentList.AddRange(lTempComments);
                    }

                    if ( replaceNullWithSorted )
                    {
                        int lookingForId = -1;
                        if (aData.ContainsKey("lookingForId"))
                            lookingForId = int.Parse((string)aData["lookingForId"]);

                        // The list is rebuilt from the design data. lookingForId is -1 unless the
                        // reply names a comment to locate.
                        SelectedGalleryItem.Instance.commentList.UpdateComments( lookingForId, null );
                    }
                }
            }
            else
            {
                // In the failure path the design is optional. The review fields are reset and
                // re-read only if it is found locally.
                string clientData = ( aData.ContainsKey( "DesignUID" ) ? (string)aData[ "DesignUID" ] : "" );
                DesignInfo lDI = DesignManager.Instance.GetDesign( clientData );

                if ( lDI != null )
                {
                    lDI.lastGetCommentDate = System.DateTime.Now;
                    lDI.HasAIReview = false;
                    lDI.AIReviewBody = null;
                    lDI.AIReviewTime = null;
                    if (lDI.authorID == SocialManager.Instance.m_nUserID)
                    {
                        if (aData.ContainsKey("DesignReview"))
                        {
                            // As in the success path, only the first review entry is used.
                            Dictionary<string, object> reviewData = ((Dictionary<string, object>[])aData["DesignReview"]).ElementAt(0);

                            string reviewBody = (string)reviewData["body"];
                            string reviewTimeCreated = (string)reviewData["created_at"];

                            // manually strip microseconds from time before parsing
                            for (int i = reviewTimeCreated.Length - 1; i >= 0; --i)
                            {
                                // Same truncation at the last '.' as in the success path.
                                if (reviewTimeCreated[i] == '.')
                                {
                                    reviewTimeCreated = reviewTimeCreated.Substring(0, i);
                                    break;
                                }
                            }

                            lDI.HasAIReview = true;
                            lDI.AIReviewBody = reviewBody;
                            lDI.AIReviewTime = reviewTimeCreated;
                            var data = new Custom.PriorityEventService.CustomEventData { GenericData = (lDI.AIReviewBody, lDI.AIReviewTime) };
                            ME_EventService.TriggerEvent("ME_TriggerAIREviewButton", data);
                        }
                    }
                }

                // A failed reply to a posted comment closes the current popup if the notifications
                // scroller is on a comment group. It also forces the error popup below by setting
                // bAddingNew.
                if (aData.ContainsKey("clientData") && (!string.IsNullOrEmpty(((string)aData["clientData"])) && ((string)aData["clientData"]).StartsWith("reply")))
                {
                    if (NotificationsManager.Instance.messageScroller.gameObject.activeInHierarchy && NotificationsManager.Instance.messageScroller._selectedGroupNotification != null && (NotificationsManager.Instance.messageScroller._selectedGroupNotification.groupType == "design_comment" || NotificationsManager.Instance.messageScroller._selectedGroupNotification.groupType == "comment_reply" || NotificationsManager.Instance.messageScroller._selectedGroupNotification.groupType == "user_mention"))
                    {
                        PopupManager.Instance.CurrentPopup.Close();
                    }

                    bAddingNew = true;
                }

                // The comment panel is updated only while a gallery item with a comment list and a
                // selected design exist. Otherwise only the error popup below can appear.
                if (SelectedGalleryItem.Instance && SelectedGalleryItem.Instance.commentList && DesignManager.Instance.selectedDesign != null)
                {
                    SelectedGalleryItem.Instance.commentList.HideLoadingIndicator( );
                    SelectedGalleryItem.Instance.commentList.endLoadingIndicatorAnchor.gameObject.SetActive( false );

                    // there'll be an aData key called ValidUsers if comments are disabled - if comments are not enabled, we should show "comments disabled" view
                    if ( aData.ContainsKey( "ValidUsers" ) )
                    {
                        SelectedGalleryItem.Instance.commentsAvailablePanel.SetActive(false);
                        SelectedGalleryItem.Instance.commentsUnavailablePanel.SetActive(true);
                        SelectedGalleryItem.Instance.MarkCommentsAsOff();
                    }
                    else if ( SelectedGalleryItem.Instance.commentList.transform.childCount == 0 ) // if there's no comments returned - show no comments panel
                    {
                        // The author name of the selected design is inserted in place of "<arg>"
                        // in the localized text, wrapped in the label's colour markup.
                        SelectedGalleryItem.Instance.commentList.noCommentsLabel.text = LanguageManager.Instance.GetTextValue( "GalleryNoComments" ).Replace( "<arg>", "[c][F27B7D]" + DesignManager.Instance.selectedDesign.authorName + "[-][/c]" );
                        SelectedGalleryItem.Instance.commentList.noCommentsLabel.gameObject.SetActive( true );
                        // Right alignment is used when the current language is Arabic, left
                        // otherwise.
                        SelectedGalleryItem.Instance.commentList.noCommentsLabel.alignment = ArabicSupport.ArabicFixer.IsCurrentLanguageArabic ? NGUIText.Alignment.Right : NGUIText.Alignment.Left;
                    }
                }

                // The connection-error popup appears only when posting a comment failed, not when
                // loading comments failed.
                if ( bAddingNew )
                {
                    LanguageManager lLM = LanguageManager.Instance;
                    PopupManager.Instance.ShowInfoPopup(lLM.GetTextValue("PopupTitle41"),
                                                        lLM.GetTextValue("ConnectionErrorTryAgain"),
                                                        lLM.GetTextValue("ButtonOk"),
                                                        null,
                                                        "",
                                                        PopupType.message);
                }
            }
        }

        private void RateCommentReply( Dictionary<string, object> aData )
        {
            // The design is looked up first. An unknown design returns before CommentUID is read.
            string clientData = ( aData.ContainsKey( "DesignUID" ) ? (string)aData[ "DesignUID" ] : "" );
            DesignInfo lDI = DesignManager.Instance.GetDesign( clientData );
            if ( lDI == null )
                return;

            int nCommentID = int.Parse( (string)aData[ "CommentUID" ] );

            Comment.CommentData lComment = lDI.commentList.Find( m => m.id == nCommentID );
        }

        void PurchaseDesignReply( Dictionary<string,object> aData )
        {
            // On success the new copy's UID and the original's UID are both required keys.
            if ((int)aData["result"] != 0)
            {
                string newDesignUid = (string)aData["newUID"];
                string originalDesignUid = (string)aData["originalUID"];
                
                DesignInfo lNewDesign = DesignManager.Instance.GetDesign(newDesignUid);

                // The new design is previewed when it is not known locally or is still waiting for
                // a response. MaxValue is passed as the date argument.
                if (lNewDesign == null || lNewDesign.waitingForResponse)
                {
                    StartCoroutine(SocialManager.Instance.PreviewDesign(newDesignUid, DateTime.MaxValue, gameObject, false, true));
                }

                if ( aData.ContainsKey( "partMesh" ) )
                {
                    Dictionary<string, object> partMeshDictionary = aData[ "partMesh" ] as Dictionary<string, object>;

                    if ( partMeshDictionary != null )
                    {
                        Dictionary<string, object>[] partMeshes;
                        if ( partMeshDictionary.ContainsKey( "meshes" ) )
                        {
                            partMeshes = partMeshDictionary[ "meshes" ] as Dictionary<string, object>[];
                            if ( partMeshes != null )
                            {
                                // Only the first mesh of the partMesh array is used. An empty
                                // array throws at index 0.
                                DataModelMesh lParsedMesh = ParseMesh( partMeshes[ 0 ] );

                                // PackEffect meshes are stored in the DesignEffect slot list, and
                                // every other type in its own slot.
                                MeshType fGetType = ( lParsedMesh.meshType == MeshType.PackEffect ) ? MeshType.DesignEffect : lParsedMesh.meshType;
                                if ( HeroEditor.Instance.meshesBySlot[ fGetType ] != null )
                                {
                                    int nFindMeshIndex = 0;
                                    // A mesh with the same uniqueID is removed and the parsed one
                                    // is put back at that index, which replaces it in place.
                                    // Without a match the index stays 0, so a new mesh goes to the
                                    // front. [A, B, C] with an updated B gives [A, B', C], while a
                                    // new D gives [D, A, B, C].
                                    for ( int i = 0; i < HeroEditor.Instance.meshesBySlot[ fGetType ].Count; i++ )
                                    {
                                        if ( HeroEditor.Instance.meshesBySlot[ fGetType ][ i ].uniqueID == lParsedMesh.uniqueID )
                                        {
                                            HeroEditor.Instance.meshesBySlot[ fGetType ].RemoveAt( i );
                                            nFindMeshIndex = i;
                                            break;
                                        }
                                    }
                                    
                                    HeroEditor.Instance.meshesBySlot[ fGetType ].Insert( nFindMeshIndex, lParsedMesh );
                                }

                                // The editor's slot is reselected to show the new mesh only if the
                                // part panel is open on the slot of the mesh's own type. For a
                                // PackEffect mesh that type is PackEffect, not the DesignEffect
                                // slot it was stored in.
                                if ( ShapeManager.Instance.isEditorEnabled && HeroEditor.Instance.partPanel.activeInHierarchy && HeroEditor.Instance.selectedSlot == lParsedMesh.meshType )
                                    HeroEditor.Instance.ReselectSelectedSlot();

                                Debug.LogFormat( "added mesh {0}", lParsedMesh.uniqueID );
                            }
                        }
                    }
                }

                if ( aData.ContainsKey( "lookPartMeshes" ) )
                {
                    // The as-cast yields null for a non-dictionary value, and the ContainsKey call
                    // right after then throws a NullReferenceException.
                    Dictionary<string, object> partMeshDictionary = aData[ "lookPartMeshes" ] as Dictionary<string, object>;
                    if ( partMeshDictionary.ContainsKey( "meshes" ) )
                    {
                        Dictionary<string, object>[] partMeshes = partMeshDictionary[ "meshes" ] as Dictionary<string, object>[];

                        if ( partMeshes != null )
                        {
                            // Every mesh in the look is applied with the same replace-in-place
                            // rule as the single part mesh: same index for an existing uniqueID,
                            // front of the list otherwise. Slots without a list are skipped.
                            for ( int i = 0; i < partMeshes.Length; i++ )
                            {
                                DataModelMesh lParsedMesh = ParseMesh( partMeshes[ i ] );

                                MeshType fGetType = ( lParsedMesh.meshType == MeshType.PackEffect ) ? MeshType.DesignEffect : lParsedMesh.meshType;
                                int nFindMeshIndex = 0;
                                if ( HeroEditor.Instance.meshesBySlot[ fGetType ] != null )
                                {
                                    for ( int j = 0; j < HeroEditor.Instance.meshesBySlot[ fGetType ].Count; j++ )
                                    {
                                        if ( HeroEditor.Instance.meshesBySlot[ fGetType ][ j ].uniqueID == lParsedMesh.uniqueID )
                                        {
                                            HeroEditor.Instance.meshesBySlot[ fGetType ].RemoveAt( j );
                                            nFindMeshIndex = j;
                                            break;
                                        }
                                    }
                                }

                                if ( HeroEditor.Instance.meshesBySlot[ fGetType ] != null )
                                    HeroEditor.Instance.meshesBySlot[ fGetType ].Insert( nFindMeshIndex, lParsedMesh );

                                Debug.LogFormat( "PD added mesh {0}", lParsedMesh.uniqueID );
                            }
                        }
                    }
                }

                if ( aData.ContainsKey( "lookPartDesigns" ) )
                {
                    // The dictionary starts empty, so a failed decode leaves Count at 0 and the
                    // design parsing below is skipped.
                    Dictionary<string, object> lookPartDesignsDictionary = new Dictionary<string, object>();
                    try
                    {
                        // lookPartDesigns arrives as a JSON string. It is passed through
                        // CleanUnicode before being deserialized.
                        lookPartDesignsDictionary = JsonReader.Deserialize( Utilities.OutputUtilities.CleanUnicode( (string)aData[ "lookPartDesigns" ] ) ) as Dictionary<string, object>;
                    }
                    catch ( System.Exception )
                    {
                        Debug.LogError("failed to decode lookPartDesigns in PurchaseDesignReply... this can happen if a look is comprised of only default parts");
                    }

                    if ( lookPartDesignsDictionary != null && lookPartDesignsDictionary.Count > 0 )
                    {
                        // "designs" is required once the dictionary has any entries, and it must
                        // be an array of dictionaries.
                        Dictionary<string,object>[] designs = (Dictionary<string, object>[])lookPartDesignsDictionary[ "designs" ];
                        // ParseDesigns runs as a coroutine, so the owned designs are added later,
                        // after this method has returned.
                        StartCoroutine( ParseDesigns( designs, ( aParsedDesigns ) =>
                        {
                            foreach ( DesignInfo lParsedDesign in aParsedDesigns )
                            {
                                // An existing owned design with the same global UID is kept, and
                                // the parsed copy is dropped.
                                if ( !DesignManager.Instance.ownedDesigns.ContainsKey( lParsedDesign.globalUID ) )
                                    DesignManager.Instance.ownedDesigns.Add( lParsedDesign.globalUID, lParsedDesign );
                                Debug.LogFormat( "PD added design {0}", lParsedDesign.globalUID );
                            }
                        } ) );
                    }
                }
            }
            else
            {
                // On failure the design UID comes from "designUid", otherwise from "clientData",
                // otherwise it is empty. With an empty UID nothing is cleaned up and no popup
                // appears.
                string designUid = (aData.ContainsKey("designUid") ? (string)aData["designUid"] : 
                                   ((aData.ContainsKey("clientData")) ? (string)aData["clientData"] : ""));
                
                if (!string.IsNullOrEmpty(designUid))
                {
                    DesignInfo lDesign = DesignManager.Instance.GetDesign(designUid);
                    if (lDesign != null)
                    {
                        string designTitle = lDesign.title;
                        string lMeshUid = lDesign.meshUid;

                        //delete local files
                        if (!string.IsNullOrEmpty(lMeshUid))
                        {
                            // The design's mesh is dropped from the share list, the mesh manager
                            // and the stored assets. If the editor is showing that mesh's slot,
                            // the slot is reselected so it stops listing the mesh.
                            DataModelMesh lDataMesh = MeshManager.Instance.GetMeshData(lMeshUid);
                            if (lDataMesh != null)
                            {
                                meshesToShare.Remove(lMeshUid);
                                MeshManager.Instance.RemoveMesh(lMeshUid);
                                MakerAssets.Instance.DeleteMesh(lMeshUid);

                                if (ShapeManager.Instance.isEditorEnabled && HeroEditor.Instance.selectedSlot == lDataMesh.meshType)
                                    HeroEditor.Instance.ReselectSelectedSlot();
                            }
                        }

                        // The design is deleted after its mesh, which needs the design's meshUid
                        // read earlier.
                        DesignManager.Instance.DeleteDesign(lDesign);

                        //uncheck editor in gallery
                        if (DesignManager.Instance.GetBrowserItemByDesignUid(designUid) != null)
                        {
                            // If the gallery still has an item for this design, it is switched
                            // back to My Designs so the deleted item is no longer shown.
                            DesignManager.Instance.ChangeGallery(DesignManager.Instance.buttonMyDesigns, true);
                        }

                        if(aData.ContainsKey("cost"))
                        {
                            // The purchase cost is added back to the token balance, and the
                            // profile label is refreshed to the new total.
                            int iTokenPurchaseCost = int.Parse((string) aData["cost"]);

                            SocialManager.Instance.tokens += iTokenPurchaseCost;
                            UserSettings.Instance.profileSettingsTokenCountLabel.text = SocialManager.Instance.tokens.ToString();
                        }
                    }

                    LanguageManager lLM = LanguageManager.Instance;
                    // The failure popup is shown whenever a UID was given, even if no local design
                    // with that UID existed.
                    PopupManager.Instance.ShowInfoPopup(lLM.GetTextValue("PopupTitleStlDownload"),
                        lLM.GetTextValue("PopupContentPurchaseFail"),
                        lLM.GetTextValue("ButtonOk"),
                        null,
                        "",
                        PopupType.message);
                }
            }
        }

        private void GetFavouriteUsersReply( Dictionary<string, object> aData )
        {
            // Any result other than zero is taken as success. A reply without "users" changes
            // nothing.
            int nResult = (int)aData[ "result" ];
            if ( nResult != 0 )
            {
                if ( aData.ContainsKey( "users" ) )
                {
                    List<FavouriteUser> lUserList = new List<FavouriteUser>();

                    Dictionary<string, object>[] lUsers = (Dictionary<string, object>[])aData[ "users" ];
                    foreach ( var lUser in lUsers )
                    {
                        FavouriteUser lFavUser = new FavouriteUser();
                        // id, username and picture_url are required for every user, so one
                        // incomplete entry throws before any list is delivered.
                        lFavUser.id = int.Parse( (string)lUser[ "id" ] );
                        lFavUser.username = (string)lUser[ "username" ];
                        lFavUser.pictureUrl = (string)lUser[ "picture_url" ];

                        lUserList.Add( lFavUser );
                    }

                    // The list goes to the game browser while a game is active, and to the
                    // challenge browser otherwise.
                    if ( GameMaker.Instance.ActiveGame != null )
                        GameBrowser.Instance.AddFavouriteUsers( lUserList );
                    else
                        ChallengeBrowser.Instance.AddFavouriteUsers( lUserList );
                }       
            }
        }
    }
}

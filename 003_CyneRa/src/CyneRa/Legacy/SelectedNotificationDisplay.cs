/*
 * Fills and drives one reused list row that shows a single notification inside the notification
 * group currently selected in NotificationsManager's message scroller. SetData takes the row's
 * SelectedNotificationInfo and lays out the author picture, follow button, text, image, underline,
 * comment buttons and go button, mirroring positions when the text is Arabic in an Arabic UI
 * language; LateUpdate writes that layout again later in the same frame. Clear resets the row for
 * reuse. The button handlers read the shared _info and the selected group to follow users, rate
 * comments, open designs, challenges or popups, and set selectedNotification to close the window.
 */
using System;
using System.Collections;
using ArabicSupport;
using SmartLocalization;
using UnityEngine;

namespace CyneRa.Legacy
{
public class SelectedNotificationDisplay : WrapObject
{
    public GameObject authorImage;
    public UITexture authorTex;
    public GameObject authorLoading;
    public GameObject followButton;
    public UISprite followBackgroundSprite;
    public GameObject followVerticalSprite;
    public GameObject underline;
    public GameObject commentButtons;
    public UISprite likeSprite;
    public UISprite dislikeSprite;
    public UILabel textLabel;
    public TextureLoader textureLoader;
    public Transform particleParent;
    public GameObject particlePrefab;
    public GameObject goButton;
    public GameObject playSprite;
    /// <summary>
    /// Row data set by SetData and nulled by Clear; GetUserImage returns early when it is null.
    /// </summary>
    SelectedNotificationInfo _info;
    /// <summary>
    /// Picture download that runs on SocialManager, kept so ClearAuthorPic can stop it on that same
    /// runner.
    /// </summary>
    IEnumerator _authorCoroutine;
    GameObject _particle;

    /// <summary>
    /// Label pivot captured on the first SetData; the Arabic pivot is always derived from this
    /// value, never from the current one.
    /// </summary>
    UIWidget.Pivot org_labelPivot;
    private Vector3 originalLabelPosition;
    private Vector3 originalPicPosition;
    private Vector3 originalFollowPosition;
    /// <summary>
    /// The Arabic layout swaps the author picture and the follow button, so each Arabic position is
    /// the other widget's original position.
    /// </summary>
    private Vector3 arPicPosition;
    private Vector3 arFollowPosition;
    /// <summary>
    /// Serialized, but the first SetData overwrites it with x = 160 and the original y and z.
    /// </summary>
    [SerializeField]
    private Vector3 arabicLabelPosition;
    /// <summary>
    /// True when the last SetData used the Arabic layout; LateUpdate picks which set of positions
    /// to write from it.
    /// </summary>
    bool hasBeenInArabic;
    /// <summary>
    /// Raised by SetData only when the text is Arabic or the row is leaving Arabic mode; LateUpdate
    /// clears it after one use.
    /// </summary>
    bool forceUpdatePosition = false;
    /// <summary>
    /// Guards the one-time snapshot of the original layout in SetData.
    /// </summary>
    private bool init;

    /// <summary>
    /// Runs after every Update of the frame, so the pivot and positions chosen by the last SetData
    /// are written once more over anything set in between.
    /// </summary>
    private void LateUpdate()
    {
        if(forceUpdatePosition)
        {
            forceUpdatePosition = false;
            textLabel.pivot = hasBeenInArabic ? ArabicFixer.GetProperPivot(org_labelPivot) : org_labelPivot;
            textLabel.transform.localPosition = hasBeenInArabic ? arabicLabelPosition : originalLabelPosition;
            followButton.transform.localPosition = hasBeenInArabic ? arFollowPosition : originalFollowPosition;
            authorImage.transform.localPosition = hasBeenInArabic ? arPicPosition : originalPicPosition;    
        }
        
    }
    public override void SetData(ISearchable iSearchable)
    {
        // Snapshots run only on the first call, while the widgets still sit in their prefab
        // layout; later calls move them, so a second snapshot would capture the moved positions.
        if (!init)
        {
            org_labelPivot = textLabel.pivot;
            originalLabelPosition = textLabel.transform.localPosition;
            arabicLabelPosition = new Vector3(160, originalLabelPosition.y, originalLabelPosition.z);

            originalPicPosition = authorImage.transform.localPosition;
            arPicPosition = followButton.transform.localPosition;

            originalFollowPosition = followButton.transform.localPosition;
            arFollowPosition = authorImage.transform.localPosition;
            init = true;
        }        
        
        // The inherited loading indicator is hidden once data arrives; Clear shows it again.
        loadingIndicator.SetActive(false);

        // An argument that is not a SelectedNotificationInfo gives null here, and the next access
        // to _info throws.
        _info = iSearchable as SelectedNotificationInfo;

        //The design author's picture
        authorImage.SetActive(_info.showAuthorPic);
        if (_info.showAuthorPic)
        {
            // Label width depends on what sits beside it: 375 with the picture, 426 without it,
            // and 320 when the follow button is shown, which overrides either.
            textLabel.width = 375;
            textLabel.transform.localPosition = new Vector2(-162, 8);
            
            // The row is reused, so any earlier picture download is stopped and the texture
            // blanked before the new one starts.
            ClearAuthorPic();
            GetUserImage();
        }
        else
        {
            textLabel.transform.localPosition = new Vector2(-214, 8);
            textLabel.width = 426;
        }

        //Following button
        followButton.SetActive(_info.showFollow);
        if (_info.showFollow)
        {
            // myValue 1 means already following and gives light grey; 0 gives turquoise and shows
            // the vertical sprite. FollowButtonPressed uses the same mapping.
            followBackgroundSprite.color = _info.myValue == 1 ? Colours.Instance.lightGrey : Colours.Instance.turquoise50;
            followVerticalSprite.SetActive(_info.myValue == 0);
            textLabel.width = 320;
        }

        //Text and Texture
        var msg = _info.text;
        // The Arabic layout is used only when the UI language is Arabic and the text itself
        // contains Arabic characters; Latin text in an Arabic UI keeps the normal layout.
        if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic && ArabicSupport.ArabicFixer.HasArabicCharacters(msg))
        {
            forceUpdatePosition = true;
            hasBeenInArabic = true;

            // Lines are broken using the label width, so the width must be set before this point,
            // as the picture and follow branches above do.
            msg = ArabicSupport.ArabicFixer.GetCorrectMultiLineText(_info.text, textLabel.width, textLabel.font, textLabel.ArabicFontSize);
            textLabel.pivot = ArabicSupport.ArabicFixer.GetProperPivot(org_labelPivot);
            textLabel.transform.localPosition = arabicLabelPosition;
            
            authorImage.transform.localPosition = arPicPosition;            
            // The follow button is moved only when it is visible; a hidden one keeps its last
            // position.
            if (_info.showFollow)
            {
                followButton.transform.localPosition = arFollowPosition;
            }
        }
        else
        {
            // Positions are restored only when the previous SetData used the Arabic layout, so a
            // row that was never Arabic is left as set above.
            if (hasBeenInArabic)
            {
                forceUpdatePosition = true;
                hasBeenInArabic = false;

                textLabel.pivot = org_labelPivot;
                // This stores the label's current position as the original, so LateUpdate writes
                // back that position.
                originalLabelPosition = textLabel.transform.localPosition;
            
                authorImage.transform.localPosition = originalPicPosition;            
                followButton.transform.localPosition = originalFollowPosition;
            }
        }

        textLabel.text = msg;
        
        // The image is loaded only when the row asks for one; otherwise the loader is hidden.
        textureLoader.gameObject.SetActive(_info.showImage);
        if (_info.showImage)
        {
            textureLoader.LoadImage(_info.pictureUrl);
        }
        
        // video related
        playSprite.SetActive(NotificationsManager.Instance.messageScroller._selectedGroupNotification.groupType == "news_item" && !string.IsNullOrEmpty(NotificationsManager.Instance.messageScroller._selectedGroupNotification.param2));

        //Underline and comment hearts
        if (_info.underline)
        {
            // NGUI's GetSides returns left, top, right and bottom, so index 3 is the label's
            // bottom edge in this row's space.
            var bottom = textLabel.GetSides(transform)[3].y;
            
            // Comment-type groups get like and dislike buttons between the text and the underline.
            // For example, with the bottom at -100 the buttons go to -130 and the underline to
            // -165; other groups put the underline at -130.
            if (NotificationsManager.Instance.messageScroller._selectedGroupNotification.groupType == "design_comment" ||
                NotificationsManager.Instance.messageScroller._selectedGroupNotification.groupType == "user_mention" ||
                NotificationsManager.Instance.messageScroller._selectedGroupNotification.groupType == "comment_reply")
            {
                commentButtons.transform.localPosition = new Vector2(commentButtons.transform.localPosition.x, bottom - 30);
                underline.transform.localPosition = new Vector2(0, bottom - 65);
                UpdateHearts();
                commentButtons.SetActive(true);
            }
            else
            {
                commentButtons.SetActive(false);
                underline.transform.localPosition = new Vector2(0, bottom - 30);
            }
            underline.SetActive(true);
        }
        else
        {
            underline.SetActive(false);
            commentButtons.SetActive(false);
        }

        #region Go Button
        // goButton may be unassigned, so it is checked before use.
        if (goButton != null)//for already built stuff
        {
            goButton.transform.localPosition = new Vector2(0, -175);
            goButton.SetActive(_info.showGoButton);
        }
        #endregion

        // Anchors are updated after the label's width, text and position change, so dependent
        // widgets follow the new size.
        textLabel.UpdateAnchors();

        // Called last, after the row has been filled.
        base.SetData(iSearchable);
    }

    //--------------------------------------------------------------------------
    void ClearAuthorPic()
    {
        // Stops only the coroutine stored by GetUserImage; the loading indicator stays on until a
        // new picture is set.
        if (_authorCoroutine != null) SocialManager.Instance.StopCoroutine(_authorCoroutine);
        authorTex.mainTexture = null;
        authorLoading.SetActive(true);
    }

    //--------------------------------------------------------------------------
    public override void Clear()
    {
        // Resets the row to the empty state used while data is loading, including stopping a
        // picture download in progress.
        _info = null;
        textLabel.text = string.Empty;
        loadingIndicator.SetActive(true);
        ClearAuthorPic();
        textureLoader.gameObject.SetActive(false);
        followButton.SetActive(false);
        underline.SetActive(false);
        commentButtons.SetActive(false);
        if (goButton != null) goButton.SetActive(false);//already built stuff
    }

    //--------------------------------------------------------------------------
    public void GetUserImage()
    {
        // Returns early when the row holds no data, such as after Clear.
        if (_info == null)
            return;

        // An empty URL, or one containing "atlas", falls through to the bundled default picture.
        if (!string.IsNullOrEmpty(_info.pictureUrl) && !_info.pictureUrl.Contains("atlas"))
        {
            //My own heroTex
            if (_info.userId == SocialManager.Instance.m_nUserID)
            {
                // The current user's picture comes from the hero texture already held in
                // UserSettings, with no download.
                authorLoading.SetActive(false);
                authorTex.mainTexture = UserSettings.Instance.heroTexture.mainTexture;
            }
            else
            {
                authorLoading.SetActive(true);
                // The coroutine is created, stored and then started on SocialManager, so
                // ClearAuthorPic can stop this same instance.
                _authorCoroutine = SocialManager.Instance.GetUserPicture(_info.pictureUrl, authorTex, false, authorLoading, null, null);
                SocialManager.Instance.StartCoroutine(_authorCoroutine);
            }
        }
        else
        {
            //Default image
            authorLoading.SetActive(false);
            // Loads the default thumbnail from Resources; the cast gives null if the asset is not
            // a Texture2D.
            authorTex.mainTexture = Resources.Load("default_hero_pics/thumb") as Texture2D;
        }
    }

    public void AuthorPressed()
    {
        // Creates the user popup, shifts it by -5 on z, and names it after its prefab before
        // filling it with the author's id.
        GameObject go = PopupManager.CreatePopup(PopupManager.Instance.userPopup);
        go.transform.localPosition -= new Vector3(0, 0, 5);
        go.name = PopupManager.Instance.userPopup.name;
        UserPopup userPopup = go.GetComponent<UserPopup>();

        userPopup.SetUser(_info.userId, "");
        PopupManager.Instance.currentUserPopup = userPopup;
    }

    public void NotificationClicked()
    {
        // Dispatches on the selected group's type, not on the row itself; most branches finish by
        // setting selectedNotification to close the window.
        GroupNotification _currentNotification = NotificationsManager.Instance.messageScroller._selectedGroupNotification;

        switch (_currentNotification.groupType)
        {
            case "design_like":
            case "new_followed_design":
            case "sold_design":
            case "design_comment":
            case "user_mention":
            case "design_hot":
            case "design_hot_school":
            case "comment_reply":
                string id;
                // The design id comes from the row for new_followed_design. For comment_reply it
                // is the part of targetId before the first ':', so "123:45" gives "123". Otherwise
                // it is the group's targetId.
                if (_currentNotification.groupType == "new_followed_design")
                {
                    id = _info.targetUid;
                }
                else if (_currentNotification.groupType == "comment_reply")
                {
                    id = _currentNotification.targetId.Split(':')[0];
                }
                else
                {
                    id = _currentNotification.targetId;
                }

                // GetDesign may return null when the design is not held locally; the branches
                // below handle both cases.
                DesignManager.Instance.selectedDesign = DesignManager.Instance.GetDesign(id);

                // The user's own designs open in the My Designs tab; any other design, or one not
                // found, opens in the gallery with the home screen cameras reset.
                if (DesignManager.Instance.selectedDesign != null && DesignManager.Instance.selectedDesign.authorID == SocialManager.Instance.m_nUserID)
                {
                    HomeMenu.Instance.SilentlySelectTab(HomeMenu.Instance.myDesignsTab);
                    HomeMenu.Instance.OpenTab(HomeMenu.Instance.myDesignsTab, true);
                }
                else
                {
                    HomeMenu.Instance.SilentlySelectTab(HomeMenu.Instance.galleryTab);
                    HomeMenu.Instance.OpenTab(HomeMenu.Instance.galleryTab, true);

                    EventManager.EnableHomeScreenCameras(true, false, false, false);
                }

                // Replay mode is asked for only when the design is known and has replay data.
                DesignManager.Instance.ShowSelectedGalleryItem(DesignManager.Instance.selectedDesign != null && DesignManager.Instance.selectedDesign.hasReplayData);

                #region Fill Design Data from WebDB
                if (DesignManager.Instance.selectedDesign != null)
                {
                    // Instant fill for instant loading
                    var thumbnailTexture = DesignManager.Instance.selectedDesign.GetThumbnailSnapshot();
                    // The cover is downloaded only when there is no cached thumbnail, the
                    // thumbnail URL is not empty, and the device is online.
                    if (thumbnailTexture == null && DesignManager.Instance.selectedDesign.thumbnailUrl != "" && SocialManager.IsConnectedToInternet)
                    {
                        StartCoroutine(SocialManager.Instance.GetCoverPicture(DesignManager.Instance.selectedDesign, false, false, SelectedGalleryItem.Instance.gameObject));
                    }
                }
                else
                {
                    // For an unknown design, a full-screen loading indicator is shown, the load is
                    // marked as coming from a notification, and the preview is requested by id.
                    SelectedGalleryItem.Instance.ShowFullScreenLoadingIndicator();

                    SelectedGalleryItem.Instance.loadReason = SelectedGalleryItem.enuLoadReason.Notification;

                    DesignManager.Instance.StartCoroutine(SocialManager.Instance.PreviewDesign(id, DateTime.MaxValue, HandleSocialEvents.Instance.gameObject, false));
                }
                #endregion

                //close window
                NotificationsManager.Instance.messageScroller.selectedNotification = true;
                break;

            case "challenge_outcome":
                // For challenge_outcome, myValue 0 takes the curriculum-challenge path; any other
                // value opens the challenge by id.
                if (_info.myValue == 0)
                {
                    if (SocialManager.Instance.m_bIsConnectedToInternet)
                    {
                        //online challenges
                        var challengeId = int.Parse(NotificationsManager.Instance.messageScroller._selectedGroupNotification.targetId);
                        // The challenge list is cleared and the location set before the list is
                        // opened at this challenge id.
                        ChallengeManager.Instance.ClearChallenges();
                        ChallengeManager.Instance.currentLocation = ChallengeManager.ChallengeLocation.curriculumChallenges;
                        NotificationsManager.Instance.OpenChallengeList(challengeId);

                        //close window
                        NotificationsManager.Instance.messageScroller.selectedNotification = true;
                    }
                    else
                    {
                        //offline challenges
                        ChallengeManager.Instance.challenges = MakerAssets.Instance.GetChallenges((int)ChallengeManager.ChallengeLocation.curriculumChallenges, SocialManager.Instance.curriculum);

                        //Check that the challenge belongs to the right curriculum
                        var found = false;
                        // int.Parse throws FormatException when targetId is not a whole number.
                        var challengeId = int.Parse(NotificationsManager.Instance.messageScroller._selectedGroupNotification.targetId);

                        // Offline, the challenge must be in the current curriculum's local list;
                        // this linear search decides between opening it and showing the
                        // wrong-curriculum popup.
                        foreach (var challenge in ChallengeManager.Instance.challenges)
                        {
                            if (challenge.id == challengeId)
                            {
                                found = true;
                                break;
                            }
                        }

                        if (found)
                        {
                            ChallengeManager.Instance.ClearChallenges();
                            ChallengeManager.Instance.currentLocation = ChallengeManager.ChallengeLocation.curriculumChallenges;

                            // If this location was already fetched this session, it is marked as
                            // the loaded location.
                            if (ChallengeManager.Instance.locationsFetchedThisSession[(int)ChallengeManager.Instance.currentLocation])
                            {
                                ChallengeManager.Instance.currentLoadedChallenges = ChallengeManager.Instance.currentLocation;
                            }

                            // The local list is read again after ClearChallenges and before the
                            // list is opened at the challenge.
                            ChallengeManager.Instance.challenges = MakerAssets.Instance.GetChallenges((int)ChallengeManager.ChallengeLocation.curriculumChallenges, SocialManager.Instance.curriculum);
                            NotificationsManager.Instance.OpenChallengeList(challengeId);

                            //close window
                            NotificationsManager.Instance.messageScroller.selectedNotification = true;
                        }
                        else
                        {
                            // When the challenge is not in the curriculum, only a popup is shown
                            // and the window stays open.
                            var languageManager = LanguageManager.Instance;
                            PopupManager.Instance.ShowInfoPopup(languageManager.GetTextValue("PopupTitleStlDownload"), languageManager.GetTextValue("PopupMessageWrongCurriculum"), languageManager.GetTextValue("ButtonOk"));
                        }
                    }
                }
                else
                {
                    var challengeId = int.Parse(_currentNotification.targetId);
                    ChallengeManager.Instance.OpenChallengeById(challengeId);

                    //close window
                    NotificationsManager.Instance.messageScroller.selectedNotification = true;
                }
                break;

            case "challenge_share":
                // Users below level 3 are blocked first; after that a rocket design is required
                // before the challenge opens.
                if (UserSettings.Instance.userLevel < 3)
                {
                    var languageManager = LanguageManager.Instance;
                    PopupManager.Instance.ShowInfoPopup(languageManager.GetTextValue("IsoLockedHeader"), languageManager.GetTextValue("IsoLockedText"), languageManager.GetTextValue("ButtonOk"));
                }
                else if (!Rocketship.hasRocketDesign)
                {
                    var languageManager = LanguageManager.Instance;
                    PopupManager.Instance.ShowInfoPopup(languageManager.GetTextValue("IsoLockedHeader"), languageManager.GetTextValue("PopupTitleNeedRocket"), languageManager.GetTextValue("ButtonOk"));
                }
                else
                {
                    var challengeId = int.Parse(_currentNotification.targetId);
                    ChallengeManager.Instance.OpenChallengeById(challengeId);

                    //close window
                    NotificationsManager.Instance.messageScroller.selectedNotification = true;
                }
                break;
            case "game_share":
            case "beat_maze_time":
                // Game-zone availability is checked before the level, so its closed message takes
                // priority.
                if (!SocialManager.Instance.gameZoneAvailableForUser)
                {
                    var languageManager = LanguageManager.Instance;
                    PopupManager.Instance.ShowInfoPopup(languageManager.GetTextValue("IsoGameZoneClosedHeader"), languageManager.GetTextValue("IsoGameZoneClosedText"), languageManager.GetTextValue("ButtonOk"));
                }
                else if (UserSettings.Instance.userLevel < 3)
                {
                    var languageManager = LanguageManager.Instance;
                    PopupManager.Instance.ShowInfoPopup(languageManager.GetTextValue("IsoLockedHeader"), languageManager.GetTextValue("IsoLockedText"), languageManager.GetTextValue("ButtonOk"));
                }
                else
                {
                    var challengeId = int.Parse(_currentNotification.targetId);
                    ChallengeManager.Instance.OpenChallengeById(challengeId);
                    //close window
                    NotificationsManager.Instance.messageScroller.selectedNotification = true;
                }
                break;
            case "new_follower":
                // new_follower opens the follower's profile popup, the same as pressing the author
                // picture.
                AuthorPressed();
                break;
            case "stl_ready":
                // stl_ready reuses the texture button's save path.
                TextureButtonPressed();
                break;
            // sold_shape has no click action and is kept out of the default warning.
            case "sold_shape":
                break;
            default:
                // Unknown group types only log a warning and leave the window open.
                Debug.LogWarning("No event when clicking on a " + _currentNotification.groupType + " notification");
                break;
        }
    }

    public void TextureButtonPressed()
    {
        // A news_item plays its video only when param2 holds a value, the same test that shows
        // playSprite in SetData; an stl_ready group saves its STL, and any other type does
        // nothing.
        if (NotificationsManager.Instance.messageScroller._selectedGroupNotification.groupType == "news_item")
        {
            if (!string.IsNullOrEmpty(NotificationsManager.Instance.messageScroller._selectedGroupNotification.param2))
            {
                // load viewer
                Custom.Tool.PopupGenerator.ShowViewPopup("UnityVideoPlayPopup", NotificationsManager.Instance.messageScroller._selectedGroupNotification.param2);
            }
        }
        else if (NotificationsManager.Instance.messageScroller._selectedGroupNotification.groupType == "stl_ready")
        {
            NotificationsManager.Instance.messageScroller.SaveSTLPressed();
        }
    }
    public void ReplyButtonPressed()
    {
        // The comment id is stored on the scroller before the input popup opens, so the reply can
        // be tied to this comment.
        NotificationsManager.Instance.messageScroller.replyingToCommentId = _info.id;
        PopupManager.Instance.ShowTextInputPopup(EnuTextInputPopupType.CommentReply, PopupType.message);
    }

    //--------------------------------------------------------------------------
    public void FollowButtonPressed()
    {
        // Toggles between 0 and 1 and updates the button before any network call, so the visible
        // state changes even when offline.
        _info.myValue = _info.myValue == 0 ? 1 : 0;

        followBackgroundSprite.color = _info.myValue == 1 ? Colours.Instance.lightGrey : Colours.Instance.turquoise50;
        followVerticalSprite.SetActive(_info.myValue == 0);

        // only if online connections
        if (SocialManager.Instance.m_bIsConnectedToInternet)
        {
            if (_info.myValue == 1)
            {
                SocialManager.Instance.FollowUser(_info.userId, HandleSocialEvents.Instance.gameObject);
                // Following yourself sends the follow request but does not count toward the follow
                // task.
                if(_info.userId != SocialManager.Instance.m_nUserID)
                    TODOList.Instance.DidTask(TODOList.Objective.FollowUser, 1, _info.userId.ToString());
            }
            else
            {
                SocialManager.Instance.UnfollowUser(_info.userId, HandleSocialEvents.Instance.gameObject);
            }    
        }
        
    }

    public void DislikeOrClearDislike()
    {
        UpdateCommentRate(false);
    }

    //--------------------------------------------------------------------------
    public void LikeOrClearLike()
    {
        UpdateCommentRate(true);
    }

    //--------------------------------------------------------------------------

    public void UpdateCommentRate(bool isLikeButton)
    {
        // Rating happens only when logged in and online. Like on myValue 1 gives 0, like on 0 or
        // -1 gives 1; dislike on -1 gives 0, dislike on 0 or 1 gives -1. The new value is stored
        // locally and then sent.
        if (SocialManager.IsLoggedIn && SocialManager.IsConnectedToInternet)
        {
            if (SocialManager.IsLoggedIn)
            {
                if (SocialManager.IsConnectedToInternet)
                {
                    int newValue;

                    if (isLikeButton)
                    {
                        newValue = _info.myValue > 0 ? 0 : 1;
                    }
                    else
                    {
                        newValue = _info.myValue < 0 ? 0 : -1;
                    }

                    _info.myValue = newValue;

                    SocialManager.Instance.RateComment(NotificationsManager.Instance.messageScroller._selectedGroupNotification.targetId, _info.id, newValue, HandleSocialEvents.Instance.gameObject);
                }
                else
                {
                    var languageManager = LanguageManager.Instance;
                    PopupManager.Instance.ShowInfoPopup(languageManager.GetTextValue("PopupTitle10"), languageManager.GetTextValue("ConnectionError"), languageManager.GetTextValue("ButtonOk"));
                }
            }
            else
            {
                var languageManager = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(languageManager.GetTextValue("PopupTitle10"), languageManager.GetTextValue("PopupContent8"), languageManager.GetTextValue("ButtonOk"));
            }
        }

        // Hearts are refreshed in every case, so they always match myValue.
        UpdateHearts();
    }

    public void UpdateHearts()
    {
        // Switches the sprite name between its "Outline" and "Solid" forms: like is solid only for
        // a positive myValue, dislike only for a negative one.
        likeSprite.spriteName = _info.myValue > 0 ? likeSprite.spriteName.Replace("Outline", "Solid") : likeSprite.spriteName.Replace("Solid", "Outline");
        dislikeSprite.spriteName = _info.myValue < 0 ? dislikeSprite.spriteName.Replace("Outline", "Solid") : dislikeSprite.spriteName.Replace("Solid", "Outline");
    }

    public void ReportButtonPressed()
    {
        // Reports the comment by its id, as text.
        PopupManager.Instance.ShowReportPopup(EnuReportPopupType.ReportComment, _info.id.ToString());
    }
}
}

/*
 * Keeps the state of the current design competition and drives its zone screen, entry page and
 * entry description panel. Server data goes through SetCompetitionFromArray into
 * SetCurrentCompetition, which fills currentCompetitionDetails, sets up the terms label and video
 * button, and resets the per-competition PlayerPrefs gates. DisplayCompetitionZone shows or hides
 * the zone and starts RefreshBannerImage, which loads the banner from a local JPG cache or
 * downloads it. Update refreshes the countdown while the zone is visible. SocialManager requests
 * are passed this component's gameObject, and their answers are handled in HandleReplies, which
 * branches on "request_type".
 */
using Battlehub.RTHandles;
using Custom.Tool;
using DataModel;
using CyneRa.PlanetCollabScene;
using CyneRa.Utilities;
using Newtonsoft.Json;
using Obvious.Soap;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class Competition : MonoBehaviour, IMessageReplyHandler
    {
        [UnityEngine.Tooltip("Set this if you want to force a particular competition id to show... for dev use only!!!")]
        public int forcedCompetitionId = -1;

        /// <summary>
        /// Assigned in Awake, so other code reaches the most recently awakened instance through
        /// this field.
        /// </summary>
        public static Competition Instance;

        /// <summary>
        /// Set by SearchCurrentCompetitionInGallery. SetCompetitionDescriptionPanelState reads it
        /// to decide whether the hall-of-fame tabs stay visible.
        /// </summary>
        public bool inHallOfFame;
        /// <summary>
        /// Null until SetCurrentCompetition creates it, and null again after
        /// ClearCurrentCompetition. Update, RemoveDesignFromCompetition and CompetitionHasVideo
        /// check for null. SetDesignAsMyEntry, CurrentEntryButtonPressed, GoToInfoPanel,
        /// SetDesignOnCompetitionEntryPage and the reply handlers do not, so a competition must be
        /// set before they run.
        /// </summary>
        public CompetitionDetails currentCompetitionDetails;

        /// <summary>
        /// Set true by GoToEditorAndViewEntry. Cleared by ZoneBackButtonPress, GoToInfoPanel and by
        /// hiding the zone.
        /// </summary>
        public bool browsingCompetitionEntries;
        /// <summary>
        /// When true, the next zone or info-panel display makes the referee say "JustSubmit"
        /// instead of "Enter", then resets this flag to false.
        /// </summary>
        public bool justSubmitEntry;
        /// <summary>
        /// Set true only in CurrentEntryButtonPressed, when the user already has a submission and
        /// is sent to edit it.
        /// </summary>
        public bool editingEntryViaArena;

        public Color alterableTextColour;
        public Color unalterableTextColour;

        //entry panel
        public UILabel entry_titleLabel;
        public UILabel entry_descriptionLabel;
        /// <summary>
        /// The name and description inputs and the picture below are filled by
        /// SetDesignOnCompetitionEntryPage.
        /// </summary>
        public UIInput entry_designNameInput;
        public UIInput entry_designDescriptionInput;
        public UIToggle entry_agreedToggle;
        public UITexture entry_designPicture;
        public UIPopupList entry_ageRangePopup;
        public UIInput entry_emailInput;

        //zone panel
        public GameObject zonePanel;
        /// <summary>
        /// Receives the texture built by RefreshBannerImage. That texture is destroyed when the
        /// zone is hidden.
        /// </summary>
        public UITexture zone_bannerImage;
        /// <summary>
        /// Tinted with the banner's top-left pixel, so the background continues the banner's edge
        /// colour.
        /// </summary>
        public UITexture zone_backgroundTexture;
        /// <summary>
        /// Shown while RefreshBannerImage reads or downloads the banner, and hidden once the
        /// texture is assigned.
        /// </summary>
        public GameObject zone_bannerLoadingIndicator;

        /// <summary>
        /// Reset to false every time the zone is shown.
        /// </summary>
        public bool goBackToZone;
        /// <summary>
        /// Global UIDs of designs whose preview reply is still awaited. IsWaitingForDesign searches
        /// it and PreviewDesignReply removes from it.
        /// </summary>
        private List<string> _designIdsIAmWaitingFor = new List<string>();

        //competition description panel
        public GameObject competitionDescriptionPanel;

        /// <summary>
        /// This description object and the loading object below swap visibility. Loading shows
        /// while FetchCompetitionEntryDescription is pending, and HandleReplies swaps them back.
        /// </summary>
        public GameObject descriptionPanel_descriptionObject;
        public GameObject descriptionPanel_loadingObject;
        public UILabel descriptionPanel_descriptionLabel;
        public UILabel descriptionPanel_userLabel;
        public UILabel descriptionPanel_titleLabel;
        /// <summary>
        /// The like button and heart sprite both reflect the selected design's isLikedByMe when the
        /// description reply arrives.
        /// </summary>
        public UIButtonSelectable descriptionPanel_likeButton;
        public UISprite descriptionPanel_heartSprite;
        /// <summary>
        /// The ribbon and the two labels after it are filled only when the description reply
        /// carries "hall_of_fame_array".
        /// </summary>
        public UISprite hallOfFamePanelRibbonSprite;
        public UILabel hallOfFameResultLabel;
        public UILabel hallOfFameDecisionLabel;
        /// <summary>
        /// Both tabs are shown when the panel opens and hidden again unless inHallOfFame is true.
        /// </summary>
        public UIButtonSelectable hallOfFameTabDescription;
        public UIButtonSelectable hallOfFameTabDecision;

        /// <summary>
        /// Set true when the entry button sends the user to create a new entry because no
        /// submission exists yet.
        /// </summary>
        public bool creatingNewEntry;

        /// <summary>
        /// Reset to 0 when the zone is shown and incremented by each PreviewDesignReply.
        /// </summary>
        private int _currentSlotIndex;
        private int _judgesCommentBackgroundHeight;
        private int _judgesLabelHeight;

        void Awake()
        {
            Instance = this;
        }

        // Update is called once per frame
        void Update()
        {
            // The countdown is recomputed every frame, but only while the zone panel is active in
            // the hierarchy and a competition is known.
            if (zonePanel != null)
            {
                if (zonePanel.activeInHierarchy == true)
                {
                    if (currentCompetitionDetails != null)
                    {
                        // The labels take the TimeSpan components, not totals. With 50 hours 7
                        // minutes left, Days is 2 and Hours is 2, giving "02", "02", "07". After
                        // end_time the span is negative, and D2 formatting then yields values such
                        // as "-01".
                        TimeSpan diff = currentCompetitionDetails.end_time - DateTime.UtcNow;

                        ReferenceManagerStart.Instance.countdownLabelDays.text = diff.Days.ToString("D2");
                        ReferenceManagerStart.Instance.countdownLabelHours.text = diff.Hours.ToString("D2");
                        ReferenceManagerStart.Instance.countdownLabelMins.text = diff.Minutes.ToString("D2");
                    }
                }
            }
        }

        /// <summary>
        /// Expects the "Competition" key to hold an array of string-valued dictionaries; the
        /// indexer throws if that key is absent, and int.Parse throws on non-numeric ids. Each
        /// element is applied in turn through SetCurrentCompetition, so the last one becomes
        /// current. The return value is that last id, or -1 when the array is empty.
        /// </summary>
        public int SetCompetitionFromArray(Dictionary<string, object> aCompetitionArray)
        {
            int competitionId = -1;

            foreach (Dictionary<string, object> competitionData in (Dictionary<string, object>[])aCompetitionArray["Competition"])
            {
                int cId = int.Parse((string)competitionData["id"]);
                competitionId = cId;
                int moduleInt = int.Parse((string)competitionData["module"]);
                string cTitle = (string)competitionData["title"];
                string cDescription = (string)competitionData["description"];
                string cSubject = (string)competitionData["email_subject"];
                string cSubjectExt = (string)competitionData["email_subject_extended"];
                string cPrize = (string)competitionData["email_prize"];
                string cTermsAndConditions = (string)competitionData["terms_and_conditions"];
                string cEmailTitle = (string)competitionData["email_title"];
                string language = (string)competitionData["language"];
                // The "url" key must exist, because the indexer throws otherwise. Only a null
                // value is turned into an empty string, which later disables the video button.
                string videoUrl = competitionData["url"] != null ? (string)competitionData["url"] : string.Empty;
                // Convert.ToDateTime parses with the current culture. Update subtracts
                // DateTime.UtcNow from the result, so the server value is treated as UTC.
                DateTime endTime = Convert.ToDateTime((string)competitionData["end_time"]);

                SetCurrentCompetition(cId, moduleInt, cTitle, cDescription, cSubject, cEmailTitle, cSubjectExt, cPrize, cTermsAndConditions, language, endTime, videoUrl);
            }

            // Optional section. When several submissions are present the last one wins. It needs
            // currentCompetitionDetails to exist already, which normally means at least one
            // competition element above.
            if (aCompetitionArray.ContainsKey("CurrentUserSubmission"))
            {
                foreach (Dictionary<string, object> currentUserSubmissionData in (Dictionary<string, object>[])aCompetitionArray["CurrentUserSubmission"])
                {
                    CompetitionSubmission submission = new CompetitionSubmission();
                    submission.id = int.Parse((string)currentUserSubmissionData["id"]);
                    submission.design_id = (string)currentUserSubmissionData["design_id"];
                    submission.submission_description = (string)currentUserSubmissionData["description"];
                    currentCompetitionDetails.userSubmission = submission;
                }
            }

            return competitionId;
        }

        /// <summary>
        /// Creates the details object if there is none, then overwrites every field in place, so a
        /// previous submission on the same object is kept. It also updates the shared terms label,
        /// its collider and the video button in ReferenceManagerStart.
        /// </summary>
        public void SetCurrentCompetition(int cId, int moduleInt, string cTitle, string cDescription, string cSubject, string cEmailTitle, string cSubjectExt, string cPrize, string cTermsAndConditions, string language, DateTime endTime, string videoUrl)
        {
            if (currentCompetitionDetails == null)
            {
                currentCompetitionDetails = new CompetitionDetails();
            }

            // Compares against the id stored in PlayerPrefs rather than the details object, so it
            // works the same whether or not the id below is already set.
            ResetCompetitionGatesIfNewCompetition(cId);

            currentCompetitionDetails.id = cId;
            currentCompetitionDetails.module = (EnuDesignType)moduleInt;
            currentCompetitionDetails.title = cTitle;
            currentCompetitionDetails.description = cDescription;
            currentCompetitionDetails.subject = cSubject;
            currentCompetitionDetails.email_title = cEmailTitle;
            currentCompetitionDetails.subjectExt = cSubjectExt;
            currentCompetitionDetails.prize = cPrize;
            // The banner URL is built from the active server address, the competition id and the
            // loaded language code. For id 42 it ends in
            // "/competitions/get_tablet_banner/42.jpg?l=" followed by that code.
            currentCompetitionDetails.banner_url = SocialManager.Instance.activeWebServerAddress + "/competitions/get_tablet_banner/" + cId.ToString() + ".jpg?l=" + SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;
            currentCompetitionDetails.termsAndConditions = cTermsAndConditions;
            currentCompetitionDetails.language = language;
            currentCompetitionDetails.end_time = endTime;
            currentCompetitionDetails.videoUrl = videoUrl;

            // termsUrl stays empty unless the terms text contains an http or https address.
            currentCompetitionDetails.termsUrl = "";
            if (cTermsAndConditions.Contains("http://") || cTermsAndConditions.Contains("https://"))
            {
                int startIndex = cTermsAndConditions.IndexOf("http");
                // The regex runs on the text from the first "http" onward, and its matched URL is
                // stored as termsUrl.
                currentCompetitionDetails.termsUrl = Regex.Match(cTermsAndConditions.Substring(startIndex), @"https?:\/\/(www\.)?[-a-zA-Z0-9@:%._\+~#=]{1,256}\.[a-zA-Z0-9()]{1,6}\b([-a-zA-Z0-9()@:%_\+.~#?&//=]*)").Value;
                cTermsAndConditions = cTermsAndConditions.Insert((startIndex + currentCompetitionDetails.termsUrl.Length), @"[-][/c]");
                cTermsAndConditions = cTermsAndConditions.Insert((startIndex), @"[c][0066ff]");

                // The collider is enabled and resized only when a link exists, so the label takes
                // clicks only in that case.
                ReferenceManagerStart.Instance.competitionTermsLabel.GetComponent<BoxCollider>().enabled = true;
                ReferenceManagerStart.Instance.RefreshCompetitionTermsLabelColliderSize();
            }
            else
            {
                ReferenceManagerStart.Instance.competitionTermsLabel.GetComponent<BoxCollider>().enabled = false;
            }

            ReferenceManagerStart.Instance.competitionTermsLabel.text = cTermsAndConditions;
            // Null and empty video URLs are treated alike. Either one disables the collider and
            // uses the grey sprite, and the grey overlay is optional and null-checked.
            bool hasVideo = videoUrl != null && videoUrl != string.Empty;
            ReferenceManagerStart.Instance.watchVideoCompetitionCollider.enabled = hasVideo;
            ReferenceManagerStart.Instance.watchVideoCompetitionSprite.spriteName = hasVideo ? "MAK_Comp - Play TV" : "MAK_Comp - Play TV grey";
            if (ReferenceManagerStart.Instance.watchVideoCompetitionGreyOverlay != null)
            {
                ReferenceManagerStart.Instance.watchVideoCompetitionGreyOverlay.SetActive(!hasVideo);
            }
        }

        /// <summary>
        /// After this call, the methods that dereference currentCompetitionDetails without a check
        /// will throw until SetCurrentCompetition runs again.
        /// </summary>
        public void ClearCurrentCompetition()
        {
            currentCompetitionDetails = null;
        }

        /// <summary>
        /// Records a local submission with id -1 before the server answers. The
        /// SubmitDesignToCompetition reply in HandleReplies replaces it with the server's
        /// submission id unless the reply is marked "updated". The design's link fields are also
        /// set so it shows as an "entry", which maps to the entry ribbon sprite.
        /// </summary>
        public void SetDesignAsMyEntry(DesignInfo designInfo)
        {
            CompetitionSubmission submission = new CompetitionSubmission();
            submission.id = -1;
            submission.design_id = designInfo.globalUID;
            submission.submission_description = string.Empty;
            currentCompetitionDetails.userSubmission = submission;
            SocialManager.Instance.SubmitDesignToCompetition(currentCompetitionDetails.id, designInfo.globalUID, string.Empty, string.Empty, true, gameObject, "");
            designInfo.challengeType = -1;
            designInfo.linkedId = currentCompetitionDetails.id;
            designInfo.linkedTitle = currentCompetitionDetails.title;
            designInfo.linkedStatus = "entry";
        }

        public void GoToEditorAndViewEntry()
        {
            // The flag is raised before the editor transition starts.
            browsingCompetitionEntries = true;
            DesignManager.Instance.StartGoToEditor("Customise", SelectedGalleryItem.Instance.customiseButtonSmall, false, EnuDesignType.NoModule);
        }

        /// <summary>
        /// True only when the current user owns the design, some design is unlocked, and some
        /// design is not a HeroLook. The unlocked and non-HeroLook checks each accept either the
        /// ShapeManager design or the selected design. With no ShapeManager design and an unlocked
        /// Normal selected design, the result is true.
        /// </summary>
        public bool CanEditSelectedDesign()
        {
            return DesignManager.Instance.ownerOfCurrentDesign &&
                   (
                       (ShapeManager.Instance.GetDesign() != null && !ShapeManager.Instance.GetDesign().locked) ||
                       (DesignManager.Instance.selectedDesign != null && !DesignManager.Instance.selectedDesign.locked)
                   ) &&
                   (
                       (ShapeManager.Instance.GetDesign() != null && ShapeManager.Instance.GetDesign().designType != EnuDesignType.HeroLook) ||
                       (DesignManager.Instance.selectedDesign != null && DesignManager.Instance.selectedDesign.designType != EnuDesignType.HeroLook)
                   );
        }

        /// <summary>
        /// Showing the panel hides the description and like button, shows the loading object, and
        /// requests the entry description for the selected design. The reply in HandleReplies
        /// restores the content. This needs both currentCompetitionDetails and
        /// DesignManager.selectedDesign to be non-null.
        /// </summary>
        public void SetCompetitionDescriptionPanelState(bool show, EnuDesignType designType = EnuDesignType.Normal)
        {
            if (show)
            {
                competitionDescriptionPanel.SetActive(true);
                descriptionPanel_descriptionObject.SetActive(false);
                descriptionPanel_likeButton.gameObject.SetActive(false);
                descriptionPanel_loadingObject.SetActive(true);
                hallOfFameTabDescription.gameObject.SetActive(true);
                hallOfFameTabDecision.gameObject.SetActive(true);
                // Clicked while both tabs are still active, so the description tab is the selected
                // one each time the panel opens, even if the tabs are then hidden.
                hallOfFameTabDescription.OnClick();

                if (inHallOfFame == false)
                {
                    hallOfFameTabDescription.gameObject.SetActive(false);
                    hallOfFameTabDecision.gameObject.SetActive(false);
                }

                SocialManager.Instance.FetchCompetitionEntryDescription(currentCompetitionDetails.id, DesignManager.Instance.selectedDesign.globalUID, gameObject);
            }
            else
            {
                competitionDescriptionPanel.SetActive(false);
            }
        }

        /// <summary>
        /// Does nothing unless a submission exists and its design id equals designUid. Null details
        /// or a null submission are tolerated.
        /// </summary>
        public void RemoveDesignFromCompetition(string designUid)
        {
            if (currentCompetitionDetails != null)
            {
                if (currentCompetitionDetails.userSubmission != null)
                {
                    if (currentCompetitionDetails.userSubmission.design_id == designUid)
                    {
                        AnalyticsManager.Instance.LogEvent("Competition:Entry:Deleted", -1);
                        currentCompetitionDetails.userSubmission = null;
                    }
                }
            }
        }

        /// <summary>
        /// Linear scan with ordinal string equality. Returns false for an empty list.
        /// </summary>
        public bool IsWaitingForDesign(string design_id)
        {
            foreach (string s in _designIdsIAmWaitingFor)
            {
                if (s == design_id)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Hides the zone before switching the current module to Shaper and closing the challenge
        /// screen.
        /// </summary>
        public void ZoneBackButtonPress()
        {
            DisplayCompetitionZone(false, false);
            browsingCompetitionEntries = false;
            DesignManager.Instance.currentModule = EnuDesignType.Shaper;
            ChallengeManager.Instance.ShowChallengeScreen(false);
        }

        /// <summary>
        /// If the editor is open, the editor is left and the zone is not opened from here.
        /// Otherwise the home cameras and any selected gallery item are hidden before the zone is
        /// shown. The notification is closed in both cases.
        /// </summary>
        public void OnCompetitionNotificationClicked()
        {
            bool wasTouchingInEditor = true;
            if (ShapeManager.Instance.isEditorEnabled)
            {
                DesignManager.Instance.LeaveEditor();
                wasTouchingInEditor = false;
            }
            else
            {
                if (ReferenceManagerStart.Instance.homePageCamera.enabled || DesignManager.Instance.selectedGalleryItemRoot.activeSelf)
                {
                    EventManager.EnableHomeScreenCameras(false);
                    if (DesignManager.Instance.selectedGalleryItemRoot.activeSelf)
                    {
                        DesignManager.Instance.HideSelectedGalleryItem();
                    }
                }
            }
            if (wasTouchingInEditor)
            {
                DisplayCompetitionZone(true);
            }
            NotificationsManager.Instance.CloseNotification();
        }

        /// <summary>
        /// Visible mode hides other screens, marks Competition as the current module, resets the
        /// slot index and starts the banner coroutine. Hidden mode turns the gallery camera off and
        /// frees the banner texture.
        /// </summary>
        public void DisplayCompetitionZone(bool visible = true, bool dontShowVisible = false, bool fetchNewDesigns = true, bool fromEditor = false)
        {
            zonePanel.SetActive(visible);

            if (visible)
            {
                EventManager.EnableHomeScreenCameras(false);
                ChallengeManager.Instance.rootObject.SetActive(false);
                DesignManager.Instance.currentModule = EnuDesignType.Competition;
                DesignManager.Instance.currentModulePopupIndex = 0;

                goBackToZone = false;
                _currentSlotIndex = 0;
                StartCoroutine(RefreshBannerImage());

                ReferenceManagerStart.Instance.competitionCountdown.SetActive(true);

                // Skipped when an entry was just submitted, so the "JustSubmit" line further down,
                // or in GoToInfoPanel, is the one heard.
                if(!justSubmitEntry) ReferenceManagerStart.Instance.refereeSpeechBubble.SaySomething("Enter");

                foreach (GameObject itemToHide in SelectedGalleryItem.Instance.itemsToHideWhenViewingCompetition)
                {
                    itemToHide.SetActive(true);
                }

                if (currentCompetitionDetails != null)
                {
                    // A yellow flag means the user already has a submission, and a green flag
                    // means none yet.
                    ReferenceManagerStart.Instance.currentEntryIcon.spriteName = (currentCompetitionDetails.userSubmission != null ? "MAK_Challenge - Yellow Flag 80px" : "MAK_Challenge - Green Flag 80px");
                }

                // Analytics and points are sent only while an internet connection is reported.
                if (SocialManager.Instance.m_bIsConnectedToInternet)
                {
                    // Log an event dammit
                    AnalyticsManager.Instance.LogScreen("competition");
                    SocialManager.Instance.AwardPoints("visit_competition_zone", null, false, -1);
                }

                // Show the 'first page' if it's the first visit
                if (!ReferenceManagerStart.Instance.bannerPanel.activeSelf && !fromEditor)
                {
                    // Opening the zone normally, with the banner panel closed and not coming from
                    // the editor, starts at the info panel by simulating its button click.
                    ReferenceManagerStart.Instance.zone_infoPanelButton.OnClick();
                }
                else
                {
                    // Coming back from the editor with the banner closed restores the gallery
                    // view: home cameras and the selected gallery item.
                    if (!ReferenceManagerStart.Instance.bannerPanel.activeSelf) // Skip if closing the editor
                    {
                        EventManager.EnableHomeScreenCameras(true);
                        DesignManager.Instance.ShowSelectedGalleryItem(false);
                    }
                    else
                    {
                        // With the banner panel already open, the sort buttons are made visible
                        // and a pending just-submitted message is consumed.
                        if (!ReferenceManagerStart.Instance.competitionSortButtons.activeSelf)
                        {
                            ReferenceManagerStart.Instance.competitionSortButtons.SetActive(true);
                        }

                        if (justSubmitEntry == true)
                        {
                            ReferenceManagerStart.Instance.refereeSpeechBubble.SaySomething("JustSubmit");
                            justSubmitEntry = false;
                        }
                    }
                }
            }
            else
            {
                // The gallery camera is shut down in three steps, along with its UICamera and
                // GameObject, and searched designs are cleared only if it was enabled.
                if (ReferenceManagerStart.Instance.homePageCamera.enabled)
                {
                    DesignManager.Instance.ClearSearchedDesigns();
                    ReferenceManagerStart.Instance.homePageCamera.enabled = false;
                    ReferenceManagerStart.Instance.homePageCamera.GetComponent<UICamera>().enabled = false;
                    ReferenceManagerStart.Instance.homePageCamera.gameObject.SetActive(false);
                }

                // Textures are not freed with their GameObjects in Unity, so the banner is
                // destroyed here. RefreshBannerImage rebuilds it on the next show.
                Destroy(zone_bannerImage.mainTexture);
                browsingCompetitionEntries = false;
            }
        }

        /// <summary>
        /// Starts from a 4x4 placeholder texture, which is what the zone shows if no competition is
        /// set. The cache folder is created if missing.
        /// </summary>
        IEnumerator RefreshBannerImage()
        {
            Texture2D bannerTexture = new Texture2D(4, 4);
            zone_bannerLoadingIndicator.gameObject.SetActive(true);

            string filePath = MakerAssets.PATH_UI_TEXTURES + "competitions";
            if (!Directory.Exists(filePath))
            {
                Directory.CreateDirectory(filePath);
            }

            if (currentCompetitionDetails != null)
            {
                // Clear old banners
                string[] allFiles = Directory.GetFiles(filePath, "*.jpg");
                for (int i = 0; i < allFiles.Length; i++)
                {
                    FileInfo fileInfo = new FileInfo(allFiles[i]);
                    if (fileInfo.Name != "competition_" + currentCompetitionDetails.id + ".jpg")
                    {
                        File.Delete(allFiles[i]);
                    }
                }

                filePath = Path.Combine(filePath, "competition_" + currentCompetitionDetails.id);

                FileInfo theFile = new FileInfo(filePath + ".jpg");
                // A cached file is read in full and decoded with LoadImage, which resizes the
                // placeholder to the image size.
                if (theFile.Exists)
                {
                    FileStream theStream = theFile.OpenRead();
                    byte[] result = new byte[theFile.Length];
                    theStream.Read(result, 0, (int)theFile.Length);
                    theStream.Close();
                    bannerTexture.LoadImage(result);
                }
                else
                {
                    string location = currentCompetitionDetails.banner_url;
                    // Otherwise the banner is downloaded through SocialManager. The texture is
                    // taken from its shared request dictionary and the entry is removed, then
                    // saved as a quality-95 JPG for later visits.
                    yield return StartCoroutine(SocialManager.Instance.LoadTexturePerformQuery(location, "", 2));
                    bannerTexture = SocialManager.Instance.m_dRequestedTextures[location];
                    SocialManager.Instance.m_dRequestedTextures.Remove(location);

                    if (bannerTexture != null)
                    {
                        ImageCompression.EncodeJPGToFile(bannerTexture, 95, filePath);
                    }
                }
            }

            // The zone may have been closed while the banner loaded, so the result is applied only
            // if the panel is still active.
            if (zonePanel.activeInHierarchy)
            {
                zone_bannerLoadingIndicator.gameObject.SetActive(false);
                zone_bannerImage.mainTexture = bannerTexture;
                if (zone_backgroundTexture != null && bannerTexture != null)
                {
                    // In Unity texture coordinates the origin is bottom-left, so row height - 1 is
                    // the top row and this reads the top-left pixel.
                    Color zone_BackgroundColour = bannerTexture.GetPixel(0, bannerTexture.height - 1);
                    zone_backgroundTexture.color = zone_BackgroundColour;
                }
            }
        }

        /// <summary>
        /// Removing an id that is not in the list has no effect, but the slot index still advances.
        /// </summary>
        public void PreviewDesignReply(DesignInfo designInfo)
        {
            _designIdsIAmWaitingFor.Remove(designInfo.globalUID);
            _currentSlotIndex++;
        }

        // new competition entry button on Zone panel
        public void CurrentEntryButtonPressed()
        {
            // GetInt returns 0 for a missing key, so a user who never saw the keys popup is
            // stopped here first. ResetCompetitionGatesIfNewCompetition also sets this flag back
            // to 0 for each new competition.
            if (PlayerPrefs.GetInt("SeenKeysToSuccess") == 0)
            {
                PopupGenerator.ShowViewPopup("CompetitionRequireKeysPopup");
                return;
            }

            // The video gate applies only when the competition has a video URL.
            if (CompetitionHasVideo() && PlayerPrefs.GetInt("SeenCompetitionVideo") == 0)
            {
                PopupGenerator.ShowViewPopup("CompetitionRequireVideoPopup");
                return;
            }

            // With no submission the editor opens in create mode for the competition's module.
            // Otherwise the existing entry is looked up by design id, selected and opened for
            // editing.
            if (currentCompetitionDetails.userSubmission == null)
            {
                creatingNewEntry = true;
                DesignManager.Instance.StartGoToEditor("Create", null, false, currentCompetitionDetails.module);
            }
            else
            {
                DesignManager.Instance.selectedDesign = DesignManager.Instance.GetDesign(currentCompetitionDetails.userSubmission.design_id);
                editingEntryViaArena = true;
                DesignManager.Instance.StartGoToEditor("Edit", SelectedGalleryItem.Instance.editButton, false, EnuDesignType.NoModule);
            }
        }

        /// <summary>
        /// Null-safe: false when no competition is set or its video URL is null or empty.
        /// </summary>
        public bool CompetitionHasVideo()
        {
            return currentCompetitionDetails != null && !string.IsNullOrEmpty(currentCompetitionDetails.videoUrl);
        }

        public static void MarkCompetitionVideoAsSeen()
        {
            // Saved immediately so the video gate stays passed after a restart.
            PlayerPrefs.SetInt("SeenCompetitionVideo", 1);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// The stored id defaults to -1 when none was saved. If the stored id is 41 and 42 arrives,
        /// both gates go back to 0 and 42 is stored. The same id leaves the gates unchanged.
        /// </summary>
        private void ResetCompetitionGatesIfNewCompetition(int competitionId)
        {
            bool isSameCompetition = PlayerPrefs.GetInt("CompetitionGatesForId", -1) == competitionId;
            if (isSameCompetition) return;

            PlayerPrefs.SetInt("SeenKeysToSuccess", 0);
            PlayerPrefs.SetInt("SeenCompetitionVideo", 0);
            PlayerPrefs.SetInt("CompetitionGatesForId", competitionId);
            PlayerPrefs.Save();
        }
        /// <summary>
        /// Fills the entry page from the given design. The description comes from the current
        /// submission, or is blank if there is none. If the design has no thumbnail, the previous
        /// picture stays in place.
        /// </summary>
        public void SetDesignOnCompetitionEntryPage(DesignInfo designInfo)
        {
            if (designInfo.title != "")
            {
                string tempDN = designInfo.title;
                entry_designNameInput.value = tempDN;
            }
            else
            {
                entry_designNameInput.value = "";
            }

            if (currentCompetitionDetails.userSubmission != null)
            {
                entry_designDescriptionInput.value = currentCompetitionDetails.userSubmission.submission_description;
            }
            else
            {
                entry_designDescriptionInput.value = "";
            }

            Texture2D t2dSnapshot = designInfo.GetThumbnailSnapshot();
            if (t2dSnapshot != null)
            {
                entry_designPicture.mainTexture = t2dSnapshot;
                entry_designPicture.name = "Picture size: " + entry_designPicture.mainTexture.width.ToString() + "x" + entry_designPicture.mainTexture.height.ToString();

                // Work out the scale for the preview image (the preview images should now always be square)
                float xScale = ((float)entry_designPicture.width / (float)entry_designPicture.mainTexture.width);
                float yScale = ((float)entry_designPicture.height / (float)entry_designPicture.mainTexture.height);

                entry_designPicture.uvRect = new Rect((0.5f * (1 - xScale)),
                    (0.5f * (1 - yScale)), xScale, yScale);
            }
        }

        public void OnTitleTextboxSubmit()
        {
            // UIInput.current is the input whose submit event is running, so this handler reads
            // whichever title box fired it.
            string designName = UIInput.current.value;
            designName = designName.Trim();

            DesignInfo tempElement = DesignManager.Instance.selectedDesign;
            // Trimming runs before the control characters are removed, so " a\tb " becomes "ab".
            designName = designName.Replace("\r", "").Replace("\n", "").Replace("\t", "");
            tempElement.title = designName;
            tempElement.modificationDate = DateTime.Now;

            // Animation length is converted to frames at 30 per second and rounded. For example,
            // 2.5 seconds gives 75 frames.
            int frameCount = Mathf.RoundToInt(tempElement.GetAnimationLength() * 30f);
            HandleSocialEvents.Instance.SaveChanges(tempElement, false, frameCount);

            // An empty title clears the input instead of updating the gallery title label.
            if (designName == "")
            {
                entry_designNameInput.value = "";
            }
            else
            {
                SelectedGalleryItem.Instance.titleLabel.text = designName;
            }
        }

        /// <summary>
        /// Switches from the gallery view back to the banner and info view. It shows the banner,
        /// sort buttons and countdown, clears gallery items and disables the home camera that
        /// SearchCurrentCompetitionInGallery enables.
        /// </summary>
        public void GoToInfoPanel()
        {
            AnalyticsManager.Instance.LogEvent("Competition:SortButton:Info", -1);
            if (!ReferenceManagerStart.Instance.bannerPanel.activeSelf)
            {
                ReferenceManagerStart.Instance.bannerPanel.SetActive(true);
            }

            if (!ReferenceManagerStart.Instance.competitionSortButtons.activeSelf)
            {
                ReferenceManagerStart.Instance.competitionSortButtons.SetActive(true);
            }

            ReferenceManagerStart.Instance.competitionCountdown.SetActive(true);

            DesignManager.Instance.ClearGalleryItems();
            ReferenceManagerStart.Instance.homePageCamera.enabled = false;
            ReferenceManagerStart.Instance.homePageCamera.GetComponent<UICamera>().enabled = false;
            ReferenceManagerStart.Instance.homePageCamera.gameObject.SetActive(false);

            ReferenceManagerStart.Instance.currentEntryIcon.spriteName = (currentCompetitionDetails.userSubmission != null ? "MAK_Challenge - Yellow Flag 80px" : "MAK_Challenge - Green Flag 80px");
            browsingCompetitionEntries = false;

            // A pending submission is logged and announced here once, then the flag is cleared.
            if (justSubmitEntry == true)
            {
                AnalyticsManager.Instance.LogEvent("Competition:Entry:Submit", -1);
                ReferenceManagerStart.Instance.refereeSpeechBubble.SaySomething("JustSubmit");
                justSubmitEntry = false;
            }
            else
            {
                ReferenceManagerStart.Instance.refereeSpeechBubble.SaySomething("Enter");
            }
        }

        /// <summary>
        /// Hall of fame and current entries differ only in the speech line, the analytics event and
        /// which gallery flag is passed. Both hide the countdown.
        /// </summary>
        public void GoToHallOfFame()
        {
            AnalyticsManager.Instance.LogEvent("Competition:Button:HallOfFame", -1);
            ReferenceManagerStart.Instance.refereeSpeechBubble.SaySomething("HallOfFame");
            ReferenceManagerStart.Instance.competitionCountdown.SetActive(false);
            SearchCurrentCompetitionInGallery(true, false);
        }

        public void GoToCurrentEntries()
        {
            AnalyticsManager.Instance.LogEvent("Competition:Button:CurrentEntries", -1);
            ReferenceManagerStart.Instance.refereeSpeechBubble.SaySomething("CurrentEntries");
            ReferenceManagerStart.Instance.competitionCountdown.SetActive(false);
            SearchCurrentCompetitionInGallery(false, true);
        }

        /// <summary>
        /// Hides the banner and the other gallery sections, shows the gallery root and records
        /// inHallOfFame before asking DesignManager for the competition gallery. The home camera is
        /// enabled last so the gallery becomes visible.
        /// </summary>
        public void SearchCurrentCompetitionInGallery(bool hallOfFame, bool currentEntries)
        {
            if (ReferenceManagerStart.Instance.bannerPanel.activeSelf)
                ReferenceManagerStart.Instance.bannerPanel.SetActive(false);

            if (ReferenceManagerStart.Instance.isoGalleryScene.activeSelf)
                ReferenceManagerStart.Instance.isoGalleryScene.SetActive(false);

            if (ReferenceManagerStart.Instance.isoMyDesigns.activeSelf)
                ReferenceManagerStart.Instance.isoMyDesigns.SetActive(false);

            if (ReferenceManagerStart.Instance.challengeGallerySection.activeSelf)
                ReferenceManagerStart.Instance.challengeGallerySection.SetActive(false);

            if (DesignManager.Instance.galleryRoot.activeSelf == false)
                DesignManager.Instance.galleryRoot.SetActive(true);

            inHallOfFame = hallOfFame;
            DesignManager.Instance.ClearSearchedDesigns();
            DesignManager.Instance.ChangeGallery(DesignManager.Instance.buttonGallery, true, hallOfFame, currentEntries);
            ReferenceManagerStart.Instance.homePageCamera.enabled = true;
            ReferenceManagerStart.Instance.homePageCamera.GetComponent<UICamera>().enabled = true;
            ReferenceManagerStart.Instance.homePageCamera.gameObject.SetActive(true);
        }

        /// <summary>
        /// Handles only the two request types below; any other type is ignored. The "result" values
        /// are unboxed as int, so the reply must carry them as boxed ints.
        /// </summary>
        public void HandleReplies(Dictionary<string, object> aData)
        {
            string requestType = (string)aData["request_type"];

            if (requestType == "SubmitDesignToCompetition")
            {
                DesignManager.Instance.HideLoadingIndicator();
                // A result of 0 is a failure. The error popup appears only when the reply carries
                // no existing submission.
                if ((int)aData["result"] == 0)
                {
                    if (aData.ContainsKey("ExistingSubmissionId"))
                    {
                        string EntryId = (string)aData["ExistingSubmissionId"];
                        string EntryName = (string)aData["ExistingSubmissionName"];
                    }
                    else
                    {
                        PopupManager.Instance.ShowInfoPopup(SmartLocalization.LanguageManager.Instance.GetTextValue("PopupTitleSubmissionError"), SmartLocalization.LanguageManager.Instance.GetTextValue("PopupContentSubmissionError"), "OK", null, "", PopupType.message);

                    }
                }
                else
                {
                    // An "updated" reply changes only the description of the existing submission,
                    // which must not be null. Otherwise a new submission is built from the
                    // server's id, and doubled single quotes are collapsed, turning "it''s" into
                    // "it's".
                    if (aData.ContainsKey("updated"))
                    {
                        currentCompetitionDetails.userSubmission.submission_description = (string)aData["description"];
                    }
                    else
                    {
                        CompetitionSubmission submission = new CompetitionSubmission();
                        submission.id = int.Parse((string)aData["submission_id"]);
                        submission.design_id = (string)aData["design_id"];
                        submission.submission_description = ((string)aData["description"]).Replace("''", "'");
                        currentCompetitionDetails.userSubmission = submission;
                    }
                }
            }
            else if (requestType == "FetchCompetitionEntryDescription")
            {
                if ((int)aData["result"] != 0)
                {
                    // A reply for a design other than the one now selected is dropped, so a late
                    // answer cannot overwrite the panel after the selection changes.
                    bool designGlobalUidMatched = (string)aData["design_id"] == DesignManager.Instance.selectedDesign.globalUID;
                    if (designGlobalUidMatched == false)
                    {
                        return;
                    }

                    descriptionPanel_heartSprite.spriteName = DesignManager.Instance.selectedDesign.isLikedByMe ? "MAK_Heart Solid" : "MAK_Heart Outline";

                    descriptionPanel_loadingObject.SetActive(false);
                    descriptionPanel_descriptionObject.SetActive(true);
                    descriptionPanel_descriptionLabel.text = (string)aData["description"];
                    descriptionPanel_titleLabel.text = DesignManager.Instance.selectedDesign.title == "" ? "untitled" : DesignManager.Instance.selectedDesign.title;
                    descriptionPanel_userLabel.text = "by [FFBE00]" + DesignManager.Instance.selectedDesign.authorName + "[-]";
                    descriptionPanel_likeButton.gameObject.SetActive(true);
                    descriptionPanel_likeButton.ChangeSelection(DesignManager.Instance.selectedDesign.isLikedByMe);

                    hallOfFamePanelRibbonSprite.gameObject.SetActive(aData.ContainsKey("hall_of_fame_array"));
                    if (aData.ContainsKey("hall_of_fame_array"))
                    {
                        Dictionary<string, object> hallOfFameResultArray = (Dictionary<string, object>)aData["hall_of_fame_array"];

                        // "school" prefixed statuses get the school name added below. Any status
                        // containing "winner" is shown as winner, and every other status as
                        // runner-up.
                        bool isSchoolResult = DesignManager.Instance.selectedDesign.linkedStatus.StartsWith("school");

                        string colouredWinnerString =
                            DesignManager.Instance.selectedDesign.linkedStatus.Contains("winner")
                                ? "[fada9e]" + SmartLocalization.LanguageManager.Instance.GetTextValue("CompResultWinner") + "[-]"
                                : "[259ff8]" + SmartLocalization.LanguageManager.Instance.GetTextValue("CompResultRunnerUp") + "[-]";

                        string teacher_email_title = (string)hallOfFameResultArray["teacher_email_title"];
                        string judges_comment = (string)hallOfFameResultArray["judges_comment"];

                        // "<arg>" is replaced before "<arg2>". This order works because "<arg2>"
                        // does not contain the text "<arg>".
                        string resultString = SmartLocalization.LanguageManager.Instance.GetTextValue("CompResult")
                            .Replace("<arg>", colouredWinnerString)
                            .Replace("<arg2>", teacher_email_title);

                        if (isSchoolResult && hallOfFameResultArray.ContainsKey("schoolName"))
                        {
                            string schoolName = (string)hallOfFameResultArray["schoolName"];
                            resultString += " " + SmartLocalization.LanguageManager.Instance.GetTextValue("DetailsPanel1") + " " + schoolName;
                        }

                        hallOfFameResultLabel.text = resultString;

                        hallOfFameDecisionLabel.text = "'" + judges_comment + "'";
                        hallOfFamePanelRibbonSprite.spriteName = GetSpriteNameFromSubmissionStatus(DesignManager.Instance.selectedDesign.linkedStatus);
                    }
                }
                else
                {
                    Debug.LogError("Couldn't get description for design : " + DesignManager.Instance.selectedDesign.globalUID);
                }
            }
        }

        /// <summary>
        /// Maps the status to a ribbon sprite: school and non-school winners share gold, runners-up
        /// share silver, and "entry" has its own sprite. Any other status, including empty, gives
        /// an empty string. For example, "school runner up" gives the silver sprite.
        /// </summary>
        public string GetSpriteNameFromSubmissionStatus(string status)
        {
            if (status == "winner" || status == "school winner")
            {
                return "All Icons_2021_64px_Comp - Gold";
            }
            else if (status == "runner up" || status == "school runner up")
            {
                return "All Icons_2021_64px_Comp - Silver";
            }
            else if (status == "entry")
            {
                return "All Icons_2021_64px_Comp - Entry";
            }
            else
            {
                return string.Empty; // error
            }
        }

        /// <summary>
        /// Fisher–Yates shuffle in place, using a new System.Random on each call. Lists of 0 or 1
        /// items are unchanged.
        /// </summary>
        private void Shuffle(List<CompetitionSubmission> list)
        {
            System.Random rng = new System.Random();

            int n = list.Count;
            while (n > 1)
            {
                n--;
                // k is drawn from 0 to n inclusive. For three items, n = 2 swaps position 2 with
                // one of 0 to 2, then n = 1 swaps position 1 with 0 or 1.
                int k = rng.Next(n + 1);
                CompetitionSubmission value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }
    }
}

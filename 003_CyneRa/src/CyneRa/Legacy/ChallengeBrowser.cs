/*
 * Drives the challenge browser screen as a Unity component: it forwards scope, sort and status
 * filters to the challenge scroller, and runs the create-challenge form. The form gates its Next
 * button on a module, a scene type, and a title and description, and may attach a template design.
 * The component shares challenges with favourite users, shows one selected challenge with its top
 * designs, and starts a challenge by fading to black and then opening the editor. Server calls go
 * through SocialManager with HandleSocialEvents as the reply target, and replies come back through
 * public methods here such as AddFavouriteUsers, FillTopDesigns and AuthorPicReceived. Shared
 * state includes _selectedChallenge, _lastAddedChallengeId, the two template slots and _sceneType.
 * Awake must capture the original label layout before LateUpdate can swap it for a right-to-left
 * layout and back.
 */
using ArabicSupport;
using DarkTonic.MasterAudio;
using CyneRa.Helper;
using CyneRa.Utilities;
using System.Collections;
using CyneRa.Legacy.OldPlanet;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace CyneRa.Legacy
{
    /// <summary>
    /// One scene object owns all challenge-browser panels; the other managers reach it through the
    /// static Instance rather than through inspector links.
    /// </summary>
    public class ChallengeBrowser : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake, so a second instance would replace the first. ReportButtonPressed
        /// reads the selected challenge through this field rather than through this.
        /// </summary>
        public static ChallengeBrowser Instance;

        public InfiniteScrollChallenges missionScroller;
        public MEButtonPopout selectedMoreButton;
        public GameObject copyMe;
        public GameObject browserPanel;
        public GameObject spaceBackground;
        public ButtonPopup scopeButtonPopup;
        public ButtonPopup sortButtonPopup;
        public ButtonPopup statusButtonPopup;

        public GameObject newToUserChallengesPanel;
        /// <summary>
        /// Indexed only at 0 and 1 by NextNewToUserChallengesButtonPressed, so it needs at least
        /// two entries.
        /// </summary>
        public GameObject[] newToUserChallengeSteps;
        public bool seenUserChallenges;

        public GameObject createChallengePanel;
        public UIInput challengeTitleInput;
        public UIInput challengeDescriptionInput;
        public UIToggle createLockedToggle;
        public GameObject chooseModuleError;
        /// <summary>
        /// Index 0 is treated as the Shaper module and index 1 as the Voxel module throughout: by
        /// GetCurrentModule, by the template slot choice, and by the module code in
        /// CreateChallenge. At least two buttons are required.
        /// </summary>
        public UIButtonSelectable[] challengeModuleButtons;
        /// <summary>
        /// Unset means no scene was chosen. Anything but Unset satisfies CanCreateChallenge, and
        /// only Custom lets GetTemplateDesign return a design.
        /// </summary>
        public SceneType _sceneType;
        public enum SceneType { Unset, Empty, Custom }
        /// <summary>
        /// Both arrays are used as pairs: element 0 is shown while the type is not selected and
        /// element 1 while it is. SetSelectedSceneType keeps exactly one of each pair active.
        /// </summary>
        public GameObject[] emptySceneTypeObjects;
        public GameObject[] customSceneTypeObjects;
        /// <summary>
        /// One template slot per module, so switching module buttons keeps each module's template.
        /// Both slots are cleared by BackFromAddChallenge, and by SetTemplateDesign when the
        /// editor's design is empty.
        /// </summary>
        private DesignInfo _shaperDesignTemplate;
        private DesignInfo _blockerDesignTemplate;
        public GameObject chooseSceneError;

        /// <summary>
        /// Every texture in this array always receives the same preview through SetTemplateTexture.
        /// </summary>
        public UITexture[] designTemplateTextures;
        public GameObject createChallengeLoading;

        public string[] newSuggestions;

        /// <summary>
        /// Exactly one of these two is active at a time; UpdateNextButton flips both together.
        /// </summary>
        public GameObject clickableNextButton;
        public GameObject unclickableNextButton;

        /// <summary>
        /// Assigned to the template previews whenever no template applies, in place of a null
        /// texture.
        /// </summary>
        public Texture2D emptyTexture;

        public GameObject shareChallengePanel;
        public UILabel shareChallengeTitleLabel;
        public UIGrid shareChallengeUserGrid;
        public UIScrollView shareGameScrollView;
        public GameObject shareChallengeUserButtonPrefab;
        public GameObject shareChallengeLoading;
        public TweenPosition sentTween;
        /// <summary>
        /// Compared against the URL passed to AuthorPicReceived so that a picture arriving for a
        /// challenge that is no longer shown is ignored. It is reset whenever the selected panel
        /// closes.
        /// </summary>
        private string _selectedAuthorUrl = string.Empty;
        /// <summary>
        /// Stays -1 until AddedChallenge records an id. It is the share target used whenever no
        /// challenge is selected.
        /// </summary>
        private int _lastAddedChallengeId = -1;
        /// <summary>
        /// Accumulates across AddFavouriteUsers calls and survives closing the share panel. A later
        /// share therefore fills the grid at once instead of requesting the list again.
        /// </summary>
        private List<FavouriteUser> _favouriteUsers = new List<FavouriteUser>();

        public GameObject selectedChallengePanel;
        public GameObject selectedLoading;
        public UILabel selectedTitleLabel;
        public UILabel selectedDescriptionLabel;
        public UISprite selectedStatusIcon;
        public UISprite selectedStatusBackground;
        public UILabel selectedStatusLabel;
        public UILabel selectedStatsRatingLabel;
        public UILabel selectedStatsSharesLabel;
        public UILabel selectedStatsCompletesLabel;
        public UILabel selectedTimespanLabel;
        public UITexture selectedAuthorTex;
        public UILabel selectedAuthorName;
        public UILabel label_By;
        public UILabel labelDescrHeader;
        public UILabel labelTop5;
        public GameObject selectedAuthorLoading;
        public BrowserItemClick[] selectedTopDesigns;

        [HideInInspector]
        public bool isSearchRequestRunning;

        [HideInInspector]
        public float[] scopelocalXPositions;

        private Challenge _selectedChallenge;
        /// <summary>
        /// Raised when the editor is opened to build or edit a challenge template; nothing here
        /// lowers it.
        /// </summary>
        public bool editingTemplateDesign;
        /// <summary>
        /// Stored by StartCustomChallenge and read by FadedToBlack, which may run only after the
        /// camera fade completes. The value has to outlive the call that set it.
        /// </summary>
        private bool _editingMyRocket;

        [SerializeField]
        private Vector3 labelByPosition;
        /// <summary>
        /// The original* positions and anchor are overwritten in Awake from the live labels, so
        /// their serialized values are replaced at startup.
        /// </summary>
        [SerializeField]
        private Vector3 originalLabelByPosition;
        [SerializeField]
        private UIRect.AnchorPoint originalAuthorNameAnchor;
        [SerializeField]
        private Vector3 labelAuthorPosition;
        [SerializeField]
        private Vector3 originalLabelAuthorPosition;
        [SerializeField]
        private Vector3 labelDatePosition;
        [SerializeField]
        private Vector3 originalLabelDatePosition;

        /// <summary>
        /// Takes a snapshot of the author, "by" and date label layout here, before any language
        /// change can move them, so the non-Arabic branch of LateUpdate has something to restore.
        /// </summary>
        private void Awake()
        {
            Instance = this;

            // The "sent" confirmation starts hidden; ShareChallengeToUsername shows it briefly and
            // HideSentLabel hides it again.
            if (sentTween && sentTween.gameObject)
            {
                sentTween.gameObject.SetActive(false);
            }

            // The handler only raises a flag. The layout work happens in LateUpdate, so several
            // switches in one frame are applied once.
            SmartLocalization.LanguageManager.Instance.OnChangeLanguage += OnChangeLanguage;
            // The Arabic branch of LateUpdate builds a fresh AnchorPoint instead of editing the
            // current one, which leaves the anchor captured here usable for restoring.
            originalAuthorNameAnchor = selectedAuthorName.leftAnchor;
            // The absolute offset is saved separately, and it replaces the field default of 6.
            anchorAbsolute = selectedAuthorName.leftAnchor.absolute;
            originalLabelAuthorPosition = selectedAuthorName.transform.localPosition;
            originalLabelByPosition = label_By.transform.localPosition;
            originalLabelDatePosition = selectedTimespanLabel.transform.localPosition;
        }

        private bool languageChanged;
        /// <summary>
        /// The default of 6 applies only until Awake reads the real offset from the label.
        /// </summary>
        private int anchorAbsolute = 6;

        private void OnChangeLanguage(SmartLocalization.LanguageManager thisLanguageManager)
        {
            languageChanged = true;
        }

        /// <summary>
        /// The flag is cleared before the layout is applied, so each language change re-lays the
        /// labels exactly once.
        /// </summary>
        private void LateUpdate()
        {
            if (languageChanged)
            {
                languageChanged = false;
                // For Arabic the author name is re-anchored with a fixed offset, the "by" and date
                // labels move to fixed coordinates, and the headers are right-aligned. All of
                // these values are hard-coded here rather than taken from the serialized fields.
                if (ArabicFixer.IsCurrentLanguageArabic)
                {
                    selectedAuthorName.leftAnchor = new UIRect.AnchorPoint();
                    // Only target and relative are copied from the captured anchor; absolute is
                    // replaced by the right-to-left offset below.
                    selectedAuthorName.leftAnchor.target = originalAuthorNameAnchor.target;
                    selectedAuthorName.leftAnchor.relative = originalAuthorNameAnchor.relative;
                    selectedAuthorName.leftAnchor.absolute = -217;
                    label_By.transform.localPosition = new Vector3(105f, 210f, 0f);
                    selectedTimespanLabel.transform.localPosition = new Vector3(66f, 184f, 0);
                    labelDescrHeader.alignment = NGUIText.Alignment.Right;
                    labelTop5.alignment = NGUIText.Alignment.Right;
                }
                else
                {
                    // Restores the positions captured in Awake. The absolute offset is written
                    // back explicitly afterwards instead of relying on what the restored anchor
                    // currently holds.
                    label_By.transform.localPosition = originalLabelByPosition;
                    selectedAuthorName.leftAnchor = originalAuthorNameAnchor;
                    selectedAuthorName.leftAnchor.absolute = anchorAbsolute; 
                    selectedTimespanLabel.transform.localPosition = originalLabelDatePosition;
                    labelDescrHeader.alignment = NGUIText.Alignment.Left;
                    labelTop5.alignment = NGUIText.Alignment.Left;
                }
            }
        }

        public void ToggleMyChallenges()
        {
            // Re-runs the scroller's search without changing any scope, sort or status selection
            // here.
            missionScroller.Search();
        }

        public void ResetScopes()
        {
            // The default view is worldwide challenges sorted by "hot", with every status.
            ResetScopes("world", "hot", "all");
        }

        /// <summary>
        /// The popups are updated first, by title, and then the scroller receives the same three
        /// strings. Each title must therefore exist in its popup and also be a value the scroller
        /// accepts.
        /// </summary>
        public void ResetScopes(string scope, string sort, string status)
        {
            scopeButtonPopup.SetSelectedByTitle(scope);
            sortButtonPopup.SetSelectedByTitle(sort);
            statusButtonPopup.SetSelectedByTitle(status);

            missionScroller.SetScopes(scope, sort, status);
        }

        /// <summary>
        /// Chooses which scope entries are offered. A user who is not a school user and has no
        /// OAuth classes gets only "world", whatever the policy. Otherwise Class shows only
        /// "class", School shows "school" and "class", and AllSchools or Worldwide show all three.
        /// Any other policy value leaves the popup unchanged.
        /// </summary>
        public void SetVisibleScopes(EnuPolicyScope viewingPolicy)
        {
            if (!UserSettings.Instance.IsSchoolUser && SocialManager.Instance.oAuthClasses.Count == 0)
            {
                scopeButtonPopup.SetActiveState("world", true);
                scopeButtonPopup.SetActiveState("school", false);
                scopeButtonPopup.SetActiveState("class", false);

                scopeButtonPopup.SetSelectedByTitle("world");
            }
            else if (viewingPolicy == EnuPolicyScope.Class)
            {
                scopeButtonPopup.SetActiveState("world", false);
                scopeButtonPopup.SetActiveState("school", false);
                scopeButtonPopup.SetActiveState("class", true);

                scopeButtonPopup.SetSelectedByTitle("class");
            }
            else if (viewingPolicy == EnuPolicyScope.School)
            {
                scopeButtonPopup.SetActiveState("world", false);
                scopeButtonPopup.SetActiveState("school", true);
                scopeButtonPopup.SetActiveState("class", true);

                scopeButtonPopup.SetSelectedByTitle("school");
            }
            else if (viewingPolicy == EnuPolicyScope.AllSchools || viewingPolicy == EnuPolicyScope.Worldwide)
            {
                scopeButtonPopup.SetActiveState("world", true);
                scopeButtonPopup.SetActiveState("school", true);
                scopeButtonPopup.SetActiveState("class", true);

                scopeButtonPopup.SetSelectedByTitle("world");
            }
        }

        /// <summary>
        /// Coroutine that fills one browser thumbnail. It tries, in order: the local design's
        /// in-memory snapshot, that design's thumbnail file, a thumbnail file named from the UID
        /// parsed out of the URL, and finally a download that is then cached to disk. A challenge
        /// without a top-design URL shows its template design's snapshot, or the noDesign object.
        /// </summary>
        public IEnumerator SetBrowseObjectDesignImage(UITexture uiTex, GameObject noDesign, GameObject loading, Challenge challenge)
        {
            // Only a challenge with a non-empty top-design URL goes through the cache and download
            // path; otherwise the template branch at the bottom runs.
            if (challenge.topDesignThumbUrl != string.Empty)
            {
                bool loaded = false;
                // An empty UserDesignUID skips the local lookup, and the code falls through to the
                // URL-derived file and the download.
                var localDesign = challenge.UserDesignUID != "" ? DesignManager.Instance.GetDesign(challenge.UserDesignUID) : null;
                if (localDesign != null)
                {
                    if (localDesign.snapshotThumbnail != null)
                    {
                        uiTex.mainTexture = localDesign.snapshotThumbnail;
                        loading.SetActive(false);
                        loaded = true;
                    }
                    else
                    {
                        // The thumbnail file is looked for as "<uid>_thumb.png" under the designs
                        // folder, then as the same name ending in ".jpg". For example, uid abc
                        // tries abc_thumb.png first and abc_thumb.jpg next.
                        string fname = MakerAssets.PATH_DESIGNS + localDesign.globalUID + "_thumb.png";
                        var fi = new FileInfo(fname);
                        if (!fi.Exists)
                        {
                            fi = new FileInfo(fname.Replace(".png", ".jpg"));
                        }

                        if (fi.Exists)
                        {
                            // The 4x4 size is only a starting value; Texture2D.LoadImage resizes
                            // the texture to the dimensions of the decoded image.
                            Texture2D tex = new Texture2D(4, 4);
                            var fileStream = fi.OpenRead();
                            byte[] buffer = new byte[fi.Length];
                            // The whole file is read in one call into a buffer sized from
                            // FileInfo.Length, and the stream is closed before decoding.
                            fileStream.Read(buffer, 0, (int)fi.Length);
                            fileStream.Close();
                            tex.LoadImage(buffer);
                            uiTex.mainTexture = tex;
                            loading.SetActive(false);
                            loaded = true;
                        }
                    }
                }

                if (!loaded)
                {
                    // Used when the user's own design gave no thumbnail; the same two file names
                    // are tried with the UID taken from the thumbnail URL.
                    string uid = SocialManager.Instance.GetUIDFromURL(challenge.topDesignThumbUrl);
                    if (uid != null)
                    {
                        string fname = MakerAssets.PATH_DESIGNS + uid + "_thumb.png";
                        var fi = new FileInfo(fname);
                        if (!fi.Exists)
                        {
                            fi = new FileInfo(fname.Replace(".png", ".jpg"));
                        }

                        if (fi.Exists)
                        {
                            Texture2D tex = new Texture2D(4, 4);
                            var fileStream = fi.OpenRead();
                            byte[] buffer = new byte[fi.Length];
                            fileStream.Read(buffer, 0, (int)fi.Length);
                            fileStream.Close();
                            tex.LoadImage(buffer);
                            uiTex.mainTexture = tex;
                            loading.SetActive(false);
                            loaded = true;
                        }
                    }
                }

                if (!loaded)
                {
                    // The loading indicator is shown only on this network path; the local paths
                    // above turn it off directly.
                    loading.SetActive(true);

                    var downloadUrl = challenge.topDesignThumbUrl;
                    yield return SocialManager.Instance
                        .LoadTexturePerformQuery(downloadUrl, "", 2);

                    // The downloaded texture is read from SocialManager's dictionary by URL and
                    // removed at once, so the shared dictionary does not keep the texture after
                    // this view takes it.
                    var tex = SocialManager.Instance.m_dRequestedTextures[downloadUrl];
                    SocialManager.Instance.m_dRequestedTextures.Remove(downloadUrl);

                    if (tex != null)
                    {
                        if (SocialManager.Instance.GetUIDFromURL(challenge.topDesignThumbUrl) != null)
                        {
                            var designUID = SocialManager.Instance.GetUIDFromURL(challenge.topDesignThumbUrl);
                            var path = $"{MakerAssets.PATH_DESIGNS}{designUID}_thumb";
                            // The copy is written under the design UID parsed from the URL, the
                            // same base name the file lookups above build, at JPEG quality 95, so
                            // later calls can find it locally.
                            ImageCompression.EncodeJPGToFile(tex, 95, path);
                        }
                        uiTex.mainTexture = tex;
                        loading.SetActive(false);
                    }
                    else
                    {
                        // A failed download leaves the slot showing noDesign instead of a
                        // permanent spinner.
                        loading.SetActive(false);
                        noDesign.SetActive(true);
                    }
                }
            }
            else
            {
                // With no top-design URL, only a template design that exists locally and already
                // has a snapshot is shown; every other case shows noDesign.
                bool show = false;
                if (!string.IsNullOrEmpty(challenge.templateDesignUID))
                {
                    var designInfo = DesignManager.Instance.GetDesign(challenge.templateDesignUID);
                    if (designInfo != null && designInfo.GetThumbnailSnapshot() != null)
                    {
                        show = true;
                        uiTex.mainTexture = designInfo.GetThumbnailSnapshot();
                        loading.SetActive(false);
                    }
                }

                if (!show)
                {
                    loading.SetActive(false);
                    noDesign.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Public entry for callers outside the form, recomputing the button from the form's
        /// current contents.
        /// </summary>
        public void UpdateNextButtonFromCurrentState()
        {
            UpdateNextButton(CanCreateChallenge());
        }

        public void UpdateNextButton(bool clickable)
        {
            clickableNextButton.SetActive(clickable);
            unclickableNextButton.SetActive(!clickable);
        }

        /// <summary>
        /// After clearing, the next share request finds an empty cache and asks the server for
        /// favourite users again.
        /// </summary>
        public void ClearFavouriteUsers()
        {
            _favouriteUsers.Clear();
        }

        /// <summary>
        /// New users are always cached. The grid is built only while the share panel is open and
        /// still showing its loading state, meaning a request started by AddedChallenge or
        /// ShareSelectedChallenge is waiting for this list.
        /// </summary>
        public void AddFavouriteUsers(List<FavouriteUser> users)
        {
            _favouriteUsers.AddRange(users);
            if (shareChallengePanel.activeSelf && shareChallengeLoading.activeSelf)
            {
                FillFavouriteUsers();
            }
        }

        /// <summary>
        /// Builds one button per cached user and hides the loading object. Each button's click
        /// delegate is bound by name to ShareChallenge, and its two parameters are filled in order
        /// to match that signature: the button itself and the challenge id.
        /// </summary>
        private void FillFavouriteUsers()
        {
            shareChallengeLoading.SetActive(false);
            for (int i = 0; i < _favouriteUsers.Count; i++)
            {
                var user = _favouriteUsers[i];
                var newObject = NGUITools.AddChild(shareChallengeUserGrid.gameObject, shareChallengeUserButtonPrefab);
                var btn = newObject.GetComponent<AtUserButton>();
                btn.SetUser(user.username, user.id, user.pictureUrl);
                EventDelegate ed = new EventDelegate(this, "ShareChallenge");
                ed.parameters[0].value = btn;
                // The challenge id is fixed when the button is built. The selected challenge wins
                // over the last created one, so buttons built for one challenge keep its id even
                // if the selection changes later.
                ed.parameters[1].value = _selectedChallenge != null ? _selectedChallenge.id : _lastAddedChallengeId;
                btn.button.onClick.Add(ed);
            }
            // The grid is repositioned before the scroll view is reset, so the scroll view
            // measures the new layout.
            shareChallengeUserGrid.Reposition();
            shareGameScrollView.ResetPosition();
        }

        /// <summary>
        /// Runs only if the create form is still open. It closes the form, opens the share panel
        /// with the "alive" title, fills or requests the favourite users, and switches the browser
        /// to the user's own challenges, newest first, so the new one is visible.
        /// </summary>
        public void AddedChallenge(int challengeId)
        {
            if (createChallengePanel.activeSelf)
            {
                // Stored before the share panel opens, so buttons built from a list that is
                // already filled carry the new id.
                _lastAddedChallengeId = challengeId;
                BackFromAddChallenge();
                // The "sent" confirmation is hidden and rewound so it does not show on the freshly
                // opened share panel.
                sentTween.gameObject.SetActive(false);
                sentTween.ResetToBeginning();
                shareChallengeLoading.SetActive(true);
                shareChallengeTitleLabel.text = SmartLocalization.LanguageManager.Instance.GetTextValue("MissionMakerAlive");
                shareChallengePanel.SetActive(true);

                if (_favouriteUsers.Count == 0)
                {
                    // Asks for up to 10 favourite users, with the reply sent to the
                    // HandleSocialEvents object; the loading object stays visible until the grid
                    // is filled.
                    SocialManager.Instance.GetFavouriteUsers(10, HandleSocialEvents.Instance.gameObject);
                }
                else
                {
                    FillFavouriteUsers();
                }

                // The popup titles are set to match the explicit search below, so the filters
                // shown agree with the list shown.
                scopeButtonPopup.SetSelectedByTitle("mine");
                sortButtonPopup.SetSelectedByTitle("new");
                statusButtonPopup.SetSelectedByTitle("all");
                missionScroller.Search("mine", "new", "all", 0, true);
            }
        }

        /// <summary>
        /// Opens the share panel for the challenge currently selected. The button ids come from
        /// FillFavouriteUsers, which prefers _selectedChallenge.
        /// </summary>
        public void ShareSelectedChallenge()
        {
            shareChallengeLoading.SetActive(true);
            shareChallengeTitleLabel.text = SmartLocalization.LanguageManager.Instance.GetTextValue("MissionMakerShare");
            shareChallengePanel.SetActive(true);
            if (_favouriteUsers.Count == 0)
            {
                SocialManager.Instance.GetFavouriteUsers(10, HandleSocialEvents.Instance.gameObject);
            }
            else
            {
                FillFavouriteUsers();
            }
        }


        /// <summary>
        /// Invoked from the delegates built in FillFavouriteUsers. It swaps the user's button for
        /// its "done" marker, so each user can be sent a challenge once per fill, then sends the
        /// challenge to that user id. When a challenge is selected, its share count is raised
        /// locally, on the label and in the scroller, without waiting for the server.
        /// </summary>
        public void ShareChallenge(AtUserButton atUserButton, int challengeId)
        {
            atUserButton.button.gameObject.SetActive(false);
            atUserButton.done.SetActive(true);
            SocialManager.Instance.SendChallengeToUser(atUserButton.userId, "", challengeId, HandleSocialEvents.Instance.gameObject);
            if (_selectedChallenge != null)
            {
                _selectedChallenge.shares++;
                selectedStatsSharesLabel.text = _selectedChallenge.shares.ToString();
                missionScroller.UpdateShareCount(challengeId, _selectedChallenge.shares);
            }

            // The ShareMission task counts only when sharing a just-created challenge, where none
            // is selected, or a selected challenge written by the current user. It is keyed by the
            // receiving user's id.
            if (_selectedChallenge == null || _selectedChallenge.authorId == SocialManager.Instance.m_nUserID)
            {
                TODOList.Instance.DidTask(TODOList.Objective.ShareMission, 1, atUserButton.userId.ToString());
            }
        }

        public void ShareChallengeToUsername(UIInput nameInput)
        {
            // Surrounding whitespace is trimmed, and a name that is empty after trimming sends
            // nothing.
            string userName = nameInput.value.Trim();
            if (userName.Length > 0)
            {
                // Passes -1 as the user id together with the typed name, the reverse of
                // ShareChallenge, which passes an id and an empty name.
                SocialManager.Instance.SendChallengeToUser(-1, nameInput.value.Trim(), _selectedChallenge != null ? _selectedChallenge.id : _lastAddedChallengeId, HandleSocialEvents.Instance.gameObject);
                // The tween is rewound before it is activated and played, so repeated sends replay
                // it from the start, and HideSentLabel hides it 1.5 seconds later.
                sentTween.ResetToBeginning();
                sentTween.gameObject.SetActive(true);
                sentTween.PlayForward();
                StartCoroutine(HideSentLabel());
                nameInput.value = string.Empty;

                if (_selectedChallenge != null)
                {
                    _selectedChallenge.shares++;
                    selectedStatsSharesLabel.text = _selectedChallenge.shares.ToString();
                }

                if (_selectedChallenge == null || _selectedChallenge.authorId == SocialManager.Instance.m_nUserID)
                {
                    // The task is keyed by the typed name here, where ShareChallenge uses the user
                    // id.
                    TODOList.Instance.DidTask(TODOList.Objective.ShareMission, 1, userName);
                }
            }
        }

        IEnumerator HideSentLabel()
        {
            yield return new WaitForSeconds(1.5f);
            sentTween.gameObject.SetActive(false);
        }

        /// <summary>
        /// Destroys every user button in the grid, walking children from the last index down, so
        /// the next fill starts from an empty grid.
        /// </summary>
        public void CloseAddedChallengePanel()
        {
            for (int i = shareChallengeUserGrid.transform.childCount - 1; i >= 0; i--)
            {
                Destroy(shareChallengeUserGrid.transform.GetChild(i).gameObject);
            }
            shareChallengePanel.SetActive(false);
        }

        /// <summary>
        /// Two-step intro. The first press moves from step 0 to step 1. The second resets to step 0
        /// and hides the panel, so the next time it is shown it starts at the first step.
        /// </summary>
        public void NextNewToUserChallengesButtonPressed()
        {
            if (newToUserChallengeSteps[0].activeSelf)
            {
                newToUserChallengeSteps[0].SetActive(false);
                newToUserChallengeSteps[1].SetActive(true);
            }
            else
            {
                newToUserChallengeSteps[1].SetActive(false);
                newToUserChallengeSteps[0].SetActive(true);
                newToUserChallengesPanel.SetActive(false);
            }
        }

        public void ReportButtonPressed()
        {
            // Needs a selected challenge: the id is read from GetSelectedChallenge without a null
            // check.
            PopupManager.Instance.ShowReportPopup(EnuReportPopupType.ReportMission, Instance.GetSelectedChallenge().id.ToString());
            selectedMoreButton.Close();
        }

        /// <summary>
        /// Icon and colour follow Status when it is complete, waiting, pass or fail. For any other
        /// status they depend on whether the user already has a design for the challenge. The label
        /// depends only on that design uid. For example, Status "fail" with a non-empty
        /// UserDesignUID shows the pencil icon and "ButtonContinue".
        /// </summary>
        private void ConfigureSelectedButtonToStatus()
        {
            selectedStatusIcon.spriteName =
                _selectedChallenge.Status == "complete" ? "MAK_Finish Buttons_Finish Flag" :
                _selectedChallenge.Status == "waiting" ? "MAK_Challenges_Hourglass" :
                _selectedChallenge.Status == "pass" ? "MAK_Modal_Big M Token" :
                _selectedChallenge.Status == "fail" ? "MAK_Gallery Icons_Edit pencil" :
                string.IsNullOrEmpty(_selectedChallenge.UserDesignUID) ? "MAK_Challenge - Green Flag 80px" : "MAK_Challenge - Yellow Flag 80px";

            selectedStatusBackground.color =
                _selectedChallenge.Status == "complete" ? new Color(242.0f / 255.0f, 123.0f / 255.0f, 125.0f / 255.0f) :
                _selectedChallenge.Status == "waiting" ? new Color(127.0f / 255.0f, 214.0f / 255.0f, 211.0f / 255.0f) :
                _selectedChallenge.Status == "pass" ? new Color(127.0f / 255.0f, 214.0f / 255.0f, 211.0f / 255.0f) :
                _selectedChallenge.Status == "fail" ? new Color(44.0f / 255.0f, 171.0f / 255.0f, 226.0f / 255.0f) :
                string.IsNullOrEmpty(_selectedChallenge.UserDesignUID) ? new Color(253.0f / 255.0f, 190.0f / 255.0f, 56.0f / 255.0f) :
                new Color(130.0f / 255.0f, 188.0f / 255.0f, 0.0f / 255.0f);

            selectedStatusLabel.text = SmartLocalization.LanguageManager.Instance.GetTextValue(
                string.IsNullOrEmpty(_selectedChallenge.UserDesignUID) ? "ButtonStart" : "ButtonContinue");
        }

        public void CloseButtonPopups()
        {
            scopeButtonPopup.Close();
            sortButtonPopup.Close();
            statusButtonPopup.Close();
        }

        /// <summary>
        /// Discards both template slots and the preview, and returns from the create form to the
        /// browser. AddedChallenge also calls this to close the form.
        /// </summary>
        public void BackFromAddChallenge()
        {
            SetTemplateTexture(emptyTexture);
            _shaperDesignTemplate = null;
            _blockerDesignTemplate = null;
            createChallengePanel.SetActive(false);
            browserPanel.SetActive(true);
        }

        /// <summary>
        /// With createPlanet set and a PlanetManager present, the form is skipped and the planet
        /// editor is opened behind a fade. Otherwise every form field, error, module button and
        /// scene choice is reset before the form is shown.
        /// </summary>
        public void CreateChallengeButtonPressed(bool createPlanet = false)
        {
            browserPanel.SetActive(false);

            if (PlanetManager.Instance != null & createPlanet)
            {
                DesignManager.Instance.currentModule = EnuDesignType.Planet;
                GameMaker.Instance.SetGame(PlanetManager.Instance.planetMaker, GameState.Editing);
                // The method name passed here matches FadedToBlackPlanet in this class, which
                // hides the challenge screen and several cameras once the screen is black.
                CameraFader.Instance.FadeToBlack(1.0f, gameObject, "FadedToBlackPlanet");
                DesignManager.Instance.StartGoToEditor("Create", gameObject, false, EnuDesignType.NoModule, true);
            }
            else
            {
                challengeTitleInput.value = string.Empty;
                challengeDescriptionInput.value = string.Empty;
                createLockedToggle.value = false;
                // The lock toggle starts hidden and off. Module and scene changes hide it again.
                createLockedToggle.gameObject.SetActive(false);
                UpdateNextButton(false);
                createChallengePanel.SetActive(true);
                chooseModuleError.SetActive(false);
                foreach (var moduleButton in challengeModuleButtons)
                {
                    moduleButton.ChangeSelection(false);
                    moduleButton.UpdateColor(false);
                }
                chooseSceneError.SetActive(false);
                SetSelectedSceneType(SceneType.Unset);
                SocialManager.Instance.HitFunnelEvent("Challenge create started");
            }
        }

        /// <summary>
        /// All three must hold. A title of "   " trims to empty and keeps Next disabled, even with
        /// a module and a scene chosen.
        /// </summary>
        private bool CanCreateChallenge()
        {
            bool someModuleSelected = challengeModuleButtons[0].isSelected || challengeModuleButtons[1].isSelected;
            bool someSceneSelected = _sceneType != SceneType.Unset;
            bool titleAndDescriptionFilled = challengeTitleInput.value.Trim() != string.Empty && challengeDescriptionInput.value.Trim() != string.Empty;

            return someModuleSelected && someSceneSelected && titleAndDescriptionFilled;
        }

        /// <summary>
        /// Shows the stored template for the selected module. When that module has no template, the
        /// preview is emptied and the scene choice returns to Unset; this clears an Empty choice
        /// too, not only Custom. The error's bounce tween is stopped before the error is hidden.
        /// </summary>
        public void PressedModuleButton()
        {
            iTween.Stop(chooseModuleError);
            chooseModuleError.SetActive(false);
            if (challengeModuleButtons[0].isSelected && _shaperDesignTemplate != null)
            {
                SetTemplateTexture(_shaperDesignTemplate.GetThumbnailSnapshot());
            }
            else if (challengeModuleButtons[1].isSelected && _blockerDesignTemplate != null)
            {
                SetTemplateTexture(_blockerDesignTemplate.GetThumbnailSnapshot());
            }
            else
            {
                SetTemplateTexture(emptyTexture);
                SetSelectedSceneType(SceneType.Unset);
            }
            createLockedToggle.gameObject.SetActive(false);
            UpdateNextButton(CanCreateChallenge());
        }

        private void SetTemplateTexture(Texture2D tex)
        {
            foreach (var uiTex in designTemplateTextures)
            {
                uiTex.mainTexture = tex;
            }
        }


        /// <summary>
        /// Any state other than button 0 selected yields Voxel, including when no module button is
        /// selected.
        /// </summary>
        public EnuDesignType GetCurrentModule()
        {
            if (challengeModuleButtons[0].isSelected)
            {
                return EnuDesignType.Shaper;
            }
            return EnuDesignType.Voxel;
        }

        /// <summary>
        /// An empty title or description returns silently with no error shown, unlike the module
        /// and scene checks below. Those checks make the matching error bounce in.
        /// </summary>
        public void CreateChallenge()
        {
            if (challengeTitleInput.value == string.Empty || challengeDescriptionInput.value == string.Empty)
            {
                return;
            }

            if (!challengeModuleButtons[0].isSelected && !challengeModuleButtons[1].isSelected)
            {
                ShowError(chooseModuleError);
                return;
            }

            if (_sceneType == SceneType.Unset)
            {
                ShowError(chooseSceneError);
                return;
            }

            // The first module button maps to code 1 and any other to 4; that code is what
            // AddUserChallenge receives.
            int module = challengeModuleButtons[0].isSelected ? 1 : 4;

            createChallengeLoading.SetActive(true);

            // Shapes are locked only when all four hold: the Shaper module, a Custom scene, a
            // stored shaper template, and the lock toggle on.
            if (module == 1 && _sceneType == SceneType.Custom && _shaperDesignTemplate != null &&
                createLockedToggle.value)
            {
                ShapeManager.Instance.LockShapes(_shaperDesignTemplate);
            }
            // Null for an Empty scene, in which case no template is tagged and an empty uid is
            // sent below.
            var currentDesign = GetTemplateDesign();

            if (currentDesign != null)
            {
                // A template design is marked shared and given the "_mission_template" tag for the
                // current user and language. TagExists keeps a repeated create from adding the tag
                // twice. Metadata is saved locally before the server tag is added.
                currentDesign.isShared = true;

                DataModel.DataModelTag tag = new DataModel.DataModelTag()
                {
                    text = "_mission_template",
                    userID = SocialManager.Instance.m_nUserID,
                    languageCode = SmartLocalization.LanguageManager.Instance.CurrentlyLoadedCulture.languageCode
                };

                if (!DesignActionHelper.TagExists(currentDesign.tagDatas, tag))
                {
                    currentDesign.tagDatas.Add(tag);
                }

                currentDesign.SaveMetadata(true);

                SocialManager.Instance.AddOrRemoveTags(true, currentDesign.globalUID, "_mission_template", true, HandleSocialEvents.Instance.gameObject);
            }


            // The loading object switched on above is left on here. The result of the server call
            // arrives later through HandleSocialEvents.
            SocialManager.Instance.AddUserChallenge(challengeTitleInput.value, challengeDescriptionInput.value, module, currentDesign != null ? currentDesign.globalUID : "", 3, HandleSocialEvents.Instance.gameObject);

        }

        public void ShowTemplateBrowser()
        {
            TemplateBrowser.Instance.browserPanel.SetActive(true);
            TemplateBrowser.Instance.SearchWithCurrentSettings();
        }

        /// <summary>
        /// Sets the scale to zero and activates the error before stopping any running tween, then
        /// bounces it to full size over 0.5 s. Repeated errors therefore restart the animation.
        /// </summary>
        public void ShowError(GameObject error)
        {
            error.transform.localScale = Vector2.zero;
            error.SetActive(true);

            iTween.Stop(error);
            iTween.ScaleTo(error, iTween.Hash("scale", Vector3.one, "time", 0.5f, "easetype", "easeOutBounce"));
        }

        public void PressedEmptyScene()
        {
            chooseSceneError.SetActive(false);
            SetSelectedSceneType(SceneType.Empty);
            UpdateNextButton(CanCreateChallenge());
        }

        /// <summary>
        /// A press while Custom is already chosen opens the editor for the template. The first
        /// press needs a module, selects Custom, and opens the editor only when that module has no
        /// template yet.
        /// </summary>
        public void PressedCustomScene()
        {
            chooseSceneError.SetActive(false);
            if (_sceneType == SceneType.Custom)
            {
                CreateDesignForChallenge();
            }
            else
            {
                if (!challengeModuleButtons[0].isSelected && !challengeModuleButtons[1].isSelected)
                {
                    ShowError(chooseModuleError);
                    return;
                }
                SetSelectedSceneType(SceneType.Custom);
                if (GetTemplateDesign() == null)
                {
                    CreateDesignForChallenge();
                }
            }

            UpdateNextButton(CanCreateChallenge());
        }

        /// <summary>
        /// Also hides the lock toggle, so every scene change hides it.
        /// </summary>
        private void SetSelectedSceneType(SceneType sceneType)
        {
            _sceneType = sceneType;
            emptySceneTypeObjects[0].SetActive(sceneType != SceneType.Empty);
            emptySceneTypeObjects[1].SetActive(sceneType == SceneType.Empty);
            customSceneTypeObjects[0].SetActive(sceneType != SceneType.Custom);
            customSceneTypeObjects[1].SetActive(sceneType == SceneType.Custom);

            createLockedToggle.gameObject.SetActive(false);
        }

        public void InputChanged()
        {
            UpdateNextButton(CanCreateChallenge());
        }

        /// <summary>
        /// Needs a module first. It hides the challenge screen, sets the editor module from the
        /// first module button, and raises editingTemplateDesign. An existing template is opened in
        /// Edit mode, and otherwise a new design is created in the chosen module.
        /// </summary>
        public void CreateDesignForChallenge()
        {
            if (!challengeModuleButtons[0].isSelected && !challengeModuleButtons[1].isSelected)
            {
                ShowError(chooseModuleError);
                return;
            }

            ChallengeManager.Instance.HideChallengeScreen();
            DesignManager.Instance.currentModule = GetCurrentModule();
            AnalyticsManager.Instance.LogEvent("Challenge:Custom:CreateTemplate");
            editingTemplateDesign = true;
            if (GetTemplateDesign() != null)
            {
                DesignManager.Instance.selectedDesign = GetTemplateDesign();
                DesignManager.Instance.StartGoToEditor("Edit", gameObject);
            }
            else
            {
                DesignManager.Instance.StartGoToEditor("Create", null, false, DesignManager.Instance.currentModule);
                SocialManager.Instance.HitFunnelEvent("Challenge scene started");
            }
        }

        /// <summary>
        /// Returns a template only for a Custom scene. The first module button is checked first, so
        /// its shaper slot wins if both buttons report selected.
        /// </summary>
        public DesignInfo GetTemplateDesign()
        {
            if (_sceneType != SceneType.Custom)
            {
                return null;
            }

            if (challengeModuleButtons[0].isSelected)
            {
                return _shaperDesignTemplate;
            }

            if (challengeModuleButtons[1].isSelected)
            {
                return _blockerDesignTemplate;
            }
            return null;
        }

        /// <summary>
        /// With no argument, the design currently in ShapeManager becomes the template. If that
        /// design is missing or empty, both slots, the preview and the scene choice are reset
        /// instead. A Shaper or Voxel design fills the matching slot, and any design here updates
        /// the preview.
        /// </summary>
        public void SetTemplateDesign(DesignInfo designInfo = null, bool editDesign = false)
        {
            if (designInfo == null)
            {
                designInfo = ShapeManager.Instance.GetDesign();

                if (designInfo == null || DesignManager.Instance.DesignIsEmpty(designInfo))
                {
                    _shaperDesignTemplate = null;
                    _blockerDesignTemplate = null;
                    SetTemplateTexture(emptyTexture);
                    SetSelectedSceneType(SceneType.Unset);
                    return;
                }

                if (designInfo.designType == EnuDesignType.Shaper)
                {
                    _shaperDesignTemplate = designInfo;
                }
                else if (designInfo.designType == EnuDesignType.Voxel)
                {
                    _blockerDesignTemplate = designInfo;
                }
                SetTemplateTexture(designInfo.GetThumbnailSnapshot());
            }
            else
            {
                // A design passed in has an effect only when editDesign is set. It is stored in
                // its type's slot unless its uid equals the fixed value checked below, and the
                // editor is opened in either case.
                if (editDesign)
                {
                    if (designInfo.globalUID != "00000000-0000-0000-0000-000000000000")
                    {
                        if (designInfo.designType == EnuDesignType.Shaper)
                        {
                            _shaperDesignTemplate = designInfo;
                        }
                        else if (designInfo.designType == EnuDesignType.Voxel)
                        {
                            _blockerDesignTemplate = designInfo;
                        }
                    }
                    CreateDesignForChallenge();
                }
            }
        }

        /// <summary>
        /// Membership is decided by challenge id, not by reference. Two Challenge objects with the
        /// same id count as the same challenge.
        /// </summary>
        public bool ListContains(List<Challenge> myList, Challenge challenge)
        {
            foreach (Challenge c in myList)
            {
                if (c.id == challenge.id)
                {
                    return true;
                }
            }
            return false;
        }

        public void BackButtonPressed()
        {
            // Clears both the scroller's items and its search before leaving for the navigation
            // map, so the next visit searches again.
            missionScroller.Clear();
            missionScroller.ClearSearch();
            browserPanel.SetActive(false);
            ChallengeManager.Instance.EnterChallengeMap(ChallengeManager.ChallengeLocation.navigationMap);
        }

        public void GetChallengeIfWaiting()
        {
            // An id of -1 means no challenge is waiting to be opened. Otherwise the loading object
            // is shown and the challenge is requested.
            if (ChallengeManager.Instance.selectedChallengeId != -1)
            {
                selectedLoading.SetActive(true);
                SocialManager.Instance.GetCustomChallenge(ChallengeManager.Instance.selectedChallengeId, HandleSocialEvents.Instance.gameObject);
            }
        }

        public void SelectChallengeIfWaiting(Challenge challenge)
        {
            // A reply is applied only if it is the challenge still waiting and the selected panel
            // is still open. Otherwise a late reply cannot open the panel.
            if (challenge != null && challenge.id == ChallengeManager.Instance.selectedChallengeId && selectedChallengePanel.activeSelf)
            {
                SelectChallenge(challenge);
            }
        }

        /// <summary>
        /// Fills the detail panel, clears the waiting id, records the challenge, and clears the
        /// top-design slots. It then requests the five hottest designs tagged for this challenge,
        /// and FillTopDesigns later fills the slots. The rating is rateSum / rateCount rounded to
        /// one decimal with midpoints away from zero, or "?" with no ratings. For example, 29 / 20
        /// = 1.45 shows 1.5, and 14 / 3 shows 4.7.
        /// </summary>
        public void SelectChallenge(Challenge challenge)
        {
            selectedTitleLabel.text = challenge.title;
            selectedDescriptionLabel.text = challenge.description;
            selectedStatsRatingLabel.text = challenge.rateCount == 0 ? "?" : decimal.Round((decimal)challenge.rateSum / challenge.rateCount, 1, System.MidpointRounding.AwayFromZero).ToString();
            selectedStatsCompletesLabel.text = challenge.completes.ToString();
            selectedStatsSharesLabel.text = challenge.shares.ToString();
            selectedAuthorName.text = challenge.authorName;
            selectedTimespanLabel.text = DesignManager.Instance.GetRelativeTimespan(challenge.creationDate);

            // Cleared here so that a later SelectChallengeIfWaiting reply for the same id cannot
            // reopen or overwrite the panel.
            ChallengeManager.Instance.selectedChallengeId = -1;
            selectedLoading.SetActive(false);
            _selectedChallenge = challenge;
            ConfigureSelectedButtonToStatus();
            foreach (var design in selectedTopDesigns)
            {
                design.Clear(true);
            }
            // For challenge id 42, the query tag is "_challenge42" and the request key is
            // "challenge42top5".
            SocialManager.Instance.GetMatchingLevels("_challenge" + challenge.id, -1, -1, false, -1, false, 5, 0, "hot", "desc", "", false, false, HandleSocialEvents.Instance.gameObject, "challenge" + challenge.id + "top5");

            browserPanel.SetActive(false);
            selectedChallengePanel.SetActive(true);
            ChallengeManager.Instance.currentLocation = ChallengeManager.ChallengeLocation.selectedCustomChallenge;

        }

        /// <summary>
        /// On logout, only the panels that are open are torn down, and the selection is dropped so
        /// that no challenge stays selected.
        /// </summary>
        public void LoggedOut()
        {
            if (selectedChallengePanel.activeSelf)
            {
                _selectedChallenge = null;
                _selectedAuthorUrl = string.Empty;
                foreach (var design in selectedTopDesigns)
                {
                    design.Clear(false);
                }
                selectedChallengePanel.SetActive(false);
            }
            if (shareChallengePanel.activeSelf)
            {
                CloseAddedChallengePanel();
            }
        }

        public Challenge GetSelectedChallenge()
        {
            return _selectedChallenge;
        }

        public void BackFromSelectedChallengePressed()
        {
            HideSelectedChallenge();
            // The scroller searches again only if it has nothing listed, which preserves the list
            // the user came from.
            missionScroller.SearchIfEmpty();
        }

        /// <summary>
        /// Clears the selection and the top-design slots. If the panel was reached from a
        /// notification, the user is returned to the messages view on the "me" tab; otherwise the
        /// browser is shown again.
        /// </summary>
        public void HideSelectedChallenge()
        {
            _selectedChallenge = null;
            _selectedAuthorUrl = string.Empty;
            foreach (var design in selectedTopDesigns)
            {
                design.Clear(false);
            }
            selectedChallengePanel.SetActive(false);
            if (NotificationsManager.Instance.messageScroller.selectedNotification)
            {
                missionScroller.Clear();
                browserPanel.SetActive(false);
                spaceBackground.SetActive(false);
                selectedChallengePanel.SetActive(false);
                HomeMenu.Instance.SilentlySelectTab(HomeMenu.Instance.meTab);
                UserSettings.Instance.OnShowProfileMasterPanelClicked(false);
                UserSettings.Instance.buttonMessages.OnClick();
            }
            else
            {
                browserPanel.SetActive(true);
                ChallengeManager.Instance.currentLocation = ChallengeManager.ChallengeLocation.challengeBrowser;
            }
        }

        /// <summary>
        /// Ignores a reply whose first design is linked to a different challenge, which guards
        /// against a late answer for an earlier selection. An empty list cannot be checked and is
        /// accepted. Up to five results fill the slots. With fewer than five, the server's design
        /// for this challenge is appended unless it is already listed. The caller's list is changed
        /// by this.
        /// </summary>
        public void FillTopDesigns(List<DesignInfo> designs)
        {
            if (designs.Count > 0 && _selectedChallenge.id != designs[0].linkedId)
            {
                return;
            }

            if (designs.Count < 5)
            {
                // For example, three results plus a server design not among them fill four slots,
                // and any remaining slot shows its no-result object.
                var serverDesign = ChallengeManager.Instance.GetDesignForCustomChallenge(_selectedChallenge.id);
                if (serverDesign != null)
                {
                    bool serverDesignIsAlreadyInTheList = false;
                    foreach (var design in designs)
                    {
                        if (design.globalUID == serverDesign.globalUID)
                        {
                            serverDesignIsAlreadyInTheList = true;
                            break;
                        }
                    }
                    if (!serverDesignIsAlreadyInTheList)
                    {
                        designs.Add(serverDesign);
                    }
                }
            }


            for (int i = 0; i < selectedTopDesigns.Length; i++)
            {
                if (designs.Count > i)
                {
                    var design = designs[i];

                    selectedTopDesigns[i].heartSprite.gameObject.SetActive(true);
                    selectedTopDesigns[i].SetDesignInfo(design);
                    selectedTopDesigns[i].RefreshDesignInfo(false);
                    selectedTopDesigns[i].noResultObject.SetActive(false);

                    // A design with a snapshot shows at once. Without one, its cover is fetched
                    // only with a thumbnail URL and an internet connection; otherwise the slot
                    // keeps whatever the loading indicator shows.
                    if (design.GetThumbnailSnapshot() != null)
                    {
                        selectedTopDesigns[i].OnImageReceived();
                    }
                    else if (design.GetThumbnailSnapshot() == null && design.thumbnailUrl != string.Empty && SocialManager.IsConnectedToInternet)
                    {
                        StartCoroutine(SocialManager.Instance.GetCoverPicture(design, true, true, selectedTopDesigns[i].gameObject));
                    }
                }
                else
                {
                    selectedTopDesigns[i].myLoadingIndicator.gameObject.SetActive(false);
                    selectedTopDesigns[i].heartSprite.gameObject.SetActive(false);
                    selectedTopDesigns[i].noResultObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Applies the picture only if it belongs to the author URL currently recorded; pictures
        /// for earlier selections are dropped.
        /// </summary>
        public void AuthorPicReceived(Texture2D tex, string authorUrl)
        {
            if (_selectedAuthorUrl == authorUrl)
            {
                selectedAuthorLoading.SetActive(false);
                selectedAuthorTex.mainTexture = tex;
            }
        }

        /// <summary>
        /// Refreshes completes and rating with the same rounding as SelectChallenge. Only the first
        /// slot showing no result is considered, and it is filled with the server's design if that
        /// design has a snapshot. The loop stops at that slot either way.
        /// </summary>
        public void UpdateSelectedChallenge()
        {
            if (selectedChallengePanel.activeSelf)
            {
                selectedStatsCompletesLabel.text = _selectedChallenge.completes.ToString();
                selectedStatsRatingLabel.text = _selectedChallenge.rateCount == 0 ? "?" : decimal.Round((decimal)_selectedChallenge.rateSum / _selectedChallenge.rateCount, 1, System.MidpointRounding.AwayFromZero).ToString();
                foreach (var browser in selectedTopDesigns)
                {

                    if (browser.noResultObject.activeSelf)
                    {
                        var serverDesign = ChallengeManager.Instance.GetDesignForCustomChallenge(_selectedChallenge.id);
                        if (serverDesign != null && serverDesign.GetThumbnailSnapshot() != null)
                        {
                            browser.SetDesignInfo(serverDesign);
                            browser.RefreshDesignInfo(false);
                            browser.noResultObject.SetActive(false);
                            browser.heartSprite.gameObject.SetActive(true);
                        }

                        break;
                    }
                }
            }
        }

        public void StartCustomChallengeButtonPressed()
        {
            if (_selectedChallenge == null)
            {
                Debug.LogWarning("StartCustomChallenge pressed with null selected challenge");
                return;
            }
            // Starting a challenge removes it from the waiting list, and the updated list is
            // pushed through UpdateWaitingMissions.
            if (SocialManager.Instance.waitingMissions.Contains(_selectedChallenge.id))
            {
                SocialManager.Instance.waitingMissions.Remove(_selectedChallenge.id);
                SocialManager.Instance.UpdateWaitingMissions();
            }
            StartCustomChallenge(_selectedChallenge);
        }

        /// <summary>
        /// The parameter has the same name as the field and hides it, so this method works on the
        /// challenge passed in and never on the selected one.
        /// </summary>
        public void StartCustomChallenge(Challenge _selectedChallenge, bool editingMyRocket = false)
        {
            if (_selectedChallenge == null)
            {
                Debug.LogWarning("StartCustomChallenge pressed with null selected challenge");
                return;
            }
            ChallengeManager.Instance.activeChallenge = _selectedChallenge;
            // The first-action event is logged once; the flag stops later starts from logging it
            // again.
            if (!AnalyticsManager.Instance.loggedFirstAction)
            {
                AnalyticsManager.Instance.LogEvent("User:FirstAction:StartCustomChallenge");
                AnalyticsManager.Instance.loggedFirstAction = true;
            }
            AnalyticsManager.Instance.startedChallenge = true;
            DesignManager.Instance.currentModule = _selectedChallenge.module;
            ChallengeManager.Instance.cameThroughChallenge = true;
            _editingMyRocket = editingMyRocket;
            // Ordinary challenges fade to black first, and the fade calls FadedToBlack by name. A
            // rocket-ship challenge, or editing the user's rocket, skips the fade and calls it
            // directly.
            if (!editingMyRocket && !ChallengeManager.Instance.IsRocketShipChallenge(_selectedChallenge))
            {
                MasterAudio.PlaySoundAndForget("SlideOut");
                CameraFader.Instance.FadeToBlack(1.0f, gameObject, "FadedToBlack");
                ChallengeManager.Instance.fadedOutMission = true;
            }
            else
            {
                FadedToBlack();
            }
        }

        /// <summary>
        /// Callback named in CreateChallengeButtonPressed. It hides the challenge screen and four
        /// editor and UI cameras, then fades back in.
        /// </summary>
        public void FadedToBlackPlanet()
        {
            ChallengeManager.Instance.HideChallengeScreen();
            ReferenceManagerSplash.Instance.editorShapesCamera.gameObject.SetActive(false);
            ReferenceManagerSplash.Instance.designBoundsCamera.gameObject.SetActive(false);
            ReferenceManagerStart.Instance.otherUICamera.gameObject.SetActive(false);
            ReferenceManagerStart.Instance.uiBarsEditorScreenCamera.gameObject.SetActive(false);
            CameraFader.Instance.FadeBackIn();
        }

        /// <summary>
        /// Runs once the screen is black. The design uid is the user's own design when one exists,
        /// and the template otherwise. The analytics label combines the challenge type with Start,
        /// Resume or Redo. For a custom challenge with no user design, a template "t1" and Status
        /// "complete", the uid is "t1" and the event is "Challenge:Custom:Redo". The editor mode
        /// then follows from the design found.
        /// </summary>
        public void FadedToBlack()
        {
            ChallengeManager.Instance.HideChallengeScreen();
            string uid = string.IsNullOrEmpty(ChallengeManager.Instance.activeChallenge.UserDesignUID) ? ChallengeManager.Instance.activeChallenge.templateDesignUID : ChallengeManager.Instance.activeChallenge.UserDesignUID;
            var challengeType = ChallengeManager.Instance.activeChallenge.challengeType == Challenge.ChallengeType.custom ? "Custom" : ChallengeManager.Instance.activeChallenge.challengeType == Challenge.ChallengeType.planet ? "Planet" : "Curriculum";
            var challengeStatus = uid != "" ? ChallengeManager.Instance.activeChallenge.Status == "complete" ? "Redo" : ChallengeManager.Instance.activeChallenge.Status == "started" ? "Resume" : "Start" : "Start";
            AnalyticsManager.Instance.LogEvent("Challenge:" + challengeType+ ":" + challengeStatus, ChallengeManager.Instance.activeChallenge.id);

            if (uid != "")
            {
                var designManager = DesignManager.Instance.GetDesign(uid);
                // The design is opened for direct editing only if it is local, written by the
                // current user and not locked. In addition it must be the rocket being edited, a
                // planet, or something other than the challenge's own template.
                if (designManager != null && designManager.authorID == SocialManager.Instance.m_nUserID && (_editingMyRocket || designManager.designType == EnuDesignType.Planet || designManager.globalUID != ChallengeManager.Instance.activeChallenge.templateDesignUID) && !designManager.locked)
                {
                    if (designManager.designType == EnuDesignType.Planet)
                    {
                        GameMaker.Instance.SetGame(PlanetManager.Instance.planetMaker, GameState.Editing);
                        DesignManager.Instance.currentModule = EnuDesignType.Planet;
                    }
                    DesignManager.Instance.selectedDesign = designManager;
                    DesignManager.Instance.StartGoToEditor("Edit", gameObject);
                }
                else if (designManager != null)
                {
                    DesignManager.Instance.selectedDesign = designManager;
                    // Any other local design, such as the template or another author's design,
                    // opens in Customise mode with copyMe passed instead of this object.
                    DesignManager.Instance.StartGoToEditor("Customise", copyMe);
                }
                else
                {
                    ShapeManager.Instance.ShowLoadingIndicator(false);
                    // A design that is not stored locally is handed to PreviewAndCustomiseDesign
                    // as a coroutine using only its uid.
                    StartCoroutine(ChallengeManager.Instance.PreviewAndCustomiseDesign(uid));
                }
            }
            else
            {
                // With no design uid at all, a new design is created.
                DesignManager.Instance.StartGoToEditor("Create", null, true);
            }

            // Runs in every branch, so the challenge's popups appear once loading finishes,
            // whichever editor mode was chosen.
            StartCoroutine(ChallengeManager.Instance.ShowPopupsWhenLoaded(ChallengeManager.Instance.activeChallenge));
        }
    }
}

/*
 * Switches the home gallery between a staff-picks view and the normal view, and keeps the chosen
 * mode and a toggle press count per user in PlayerPrefs. GalleryTheatre visibility events set
 * _canDisplayStaffPicks and call RefreshPanelDisplay, the central routine. It reloads the mode
 * when the user changes, shows or hides the staff picks panel and saves the mode. It then shows
 * one of the two galleries. The staff-picks view clears the search and requests staff picks unless
 * the results are already ordered by "staffpick". Going back to normal re-runs the search with
 * reset filters only when leaving that order. When offline from login, only the panel and heading
 * are hidden.
 */
using JetBrains.Annotations;
using CyneRa.Utilities;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class GalleryTabBrowser : MonoBehaviour
    {
        [SerializeField]
        private StaffPicksPanel _staffPicksPanel;
        [SerializeField]
        private UILabel _staffPicksHeadingLabel;
        [SerializeField]
        private GalleryTheatre _galleryTheatre;
        [SerializeField]
        private Transform _galleryButtonsPanel;

        /// <summary>
        /// None means no mode is loaded yet, so OnEnable skips the refresh until a visibility event
        /// or AllowUsernameSearch sets a mode.
        /// </summary>
        private GalleryMode _desiredMode = GalleryMode.None;
        /// <summary>
        /// Staff picks are shown only while this is true and the gallery type is New.
        /// </summary>
        private bool _canDisplayStaffPicks;
        private int _lastUserUid;

        public enum GalleryMode
        {
            None,
            StaffPicks,
            Normal,
        }

        /// <summary>
        /// The saved keys are a prefix, "_" and the user id, for example
        /// "GalleryModeToggleCount_42".
        /// </summary>
        private const string InitialGalleryModePlayerPrefsKeyPrefix = "InitialGalleryModeForStaffPicksSupport";
        private const string GalleryModeToggleCountPlayerPrefsKeyPrefix = "GalleryModeToggleCount";
        private const GalleryMode InitialGalleryModeDefault = GalleryMode.StaffPicks;
        /// <summary>
        /// The toggle highlight shows while the saved press count is below this, so it disappears
        /// once the fourth press is counted.
        /// </summary>
        private const int GalleryModeToggleHighlightCountMax = 4;
        private const string CuratorStaffPicksSpeechKey = "StaffPicks";

        private static int CurrentUserUid => SocialManager.Instance.m_nUserID;

        private void Awake()
        {
            // This is subscribed for the object's whole life and removed in OnDestroy, so
            // visibility changes arrive even while this component is disabled.
            _galleryTheatre.OnGalleryVisibilityChanged += OnGalleryTheatreVisibilityChanged;

            if (SocialManager.Instance.offlineFromLogin)
            {
                HideStaffPicksPanelDisplay();
                return;
            }
        }

        private void OnEnable()
        {
            if (SocialManager.Instance.offlineFromLogin)
            {
                HideStaffPicksPanelDisplay();
                return;
            }

            // The subscription lasts only while the component is enabled and online, and OnDisable
            // removes it again.
            EventManager.OnHomeScreenGalleryDisplayComplete += OnHomeScreenGalleryDisplayComplete;

            if (_desiredMode == GalleryMode.None)
            {
                return;
            }

            RefreshPanelDisplay();
        }

        private void OnDisable()
        {
            EventManager.OnHomeScreenGalleryDisplayComplete -= OnHomeScreenGalleryDisplayComplete;
        }

        private void OnDestroy()
        {
            _galleryTheatre.OnGalleryVisibilityChanged -= OnGalleryTheatreVisibilityChanged;
        }
        
        [UsedImplicitly]
        public void OnStaffPicksToggleButtonPressed()
        {
            // The count is incremented before toggling, so the press that reaches 4 hides the
            // highlight at once.
            int count = IncrementGalleryModeToggleCountPlayerPreference();
            
            if (count >= GalleryModeToggleHighlightCountMax)
            {
                _staffPicksPanel.HideGalleryToggleHighlight();
            }

            ToggleGalleryTabDisplayMode();
        }
        
        public static void AllowUsernameSearch()
        {
            // awake has already run, get a reference here
            var instance = FindObjectsOfType<GalleryTabBrowser>(true)[0];
            
            // if the username search in the staff picks tab results in an error (ie search returns no results),
            // then the gallery should be switched to show the normal gallery
            instance._desiredMode = GalleryMode.Normal;
            // This refresh uses the default allowSearchClear of true, so if the order is still
            // "staffpick", the filters are reset and the search is submitted again.
            instance.RefreshPanelDisplay();
        }

        public void ResetGalleryToggleUserPreferenceCountDebug()
        {
            // Setting the count to 0 makes the toggle highlight show again on the next refresh.
            SetIndividualUserPlayerPreferenceIntegerValue(GalleryModeToggleCountPlayerPrefsKeyPrefix, 0);
        }
        
        private void ToggleGalleryTabDisplayMode()
        {
            // StaffPicks becomes Normal, and either Normal or None becomes StaffPicks.
            _desiredMode = _desiredMode == GalleryMode.StaffPicks ? GalleryMode.Normal : GalleryMode.StaffPicks;

            RefreshPanelDisplay();
        }

        private void RefreshPanelDisplay(bool allowSearchClear = true)
        {
            // A different user id means another account, so its saved mode replaces the one held
            // in memory.
            if (_lastUserUid != CurrentUserUid)
            {
                _lastUserUid = CurrentUserUid;
                _desiredMode = GetGalleryModePlayerPreference();
            }

            bool withinStaffPicksConditions = DesignManager.Instance.galleryType == DesignManager.GalleryType.New && _canDisplayStaffPicks;

            // Curator speech is hidden before the panel's active state changes, and only when the
            // panel is currently active in the hierarchy.
            if (_staffPicksPanel.gameObject.activeInHierarchy)
            {
                ClearCuratorSpeech();
            }

            _staffPicksPanel.gameObject.SetActive(withinStaffPicksConditions);

            // The mode is saved on every refresh, so the last mode shown persists for this user.
            SetGalleryModePlayerPreference(_desiredMode);

            // StaffPicks is displayed only when the conditions allow it, while Normal is displayed
            // whatever the conditions are.
            if (withinStaffPicksConditions && _desiredMode == GalleryMode.StaffPicks)
            {
                DoToggleHighlightUpdate();
                DisplayStaffPicksGallery();
                return;
            }

            if (_desiredMode == GalleryMode.Normal)
            {
                DoToggleHighlightUpdate();
                DisplayNormalGallery(allowSearchClear);
                return;
            }

            // need to manually update gallery buttons
            if (!withinStaffPicksConditions && _desiredMode == GalleryMode.StaffPicks)
            {
                _galleryButtonsPanel.gameObject.SetActive(true);
            }
        }

        private void DisplayNormalGallery(bool allowSearchClear)
        {
            // The heading is hidden and the buttons panel is shown, which reverses what
            // DisplayStaffPicksGallery set.
            _staffPicksHeadingLabel.gameObject.SetActive(false);
            _staffPicksPanel.SetGalleryModeDisplay(GalleryMode.Normal);
            _galleryButtonsPanel.gameObject.SetActive(true);

            if (!allowSearchClear)
            {
                return;
            }

            // a search clear should only take place if we switch from staff picks to the normal gallery mode
            if (GallerySearch.Instance.sCurrentOrderBy != "staffpick")
            {
                return;
            }

            // The filters are cleared first, so OnInputSubmit searches with the restored sort and
            // not the staff-picks order.
            ClearSearchFilters();
            GallerySearch.Instance.OnInputSubmit();
        }

        private void DisplayStaffPicksGallery()
        {
            // must clear the search name first so old username text does not default to a byname search
            var searchInput = GallerySearch.Instance.searchInput;
            searchInput.value = string.Empty;
            GallerySearch.Instance.ClearSearchDisplay();
            DesignManager.Instance.currentResultsForText = string.Empty;
            DesignManager.Instance.currentSearchDescription = string.Empty;

            // The heading is shown and the normal gallery buttons panel is hidden while staff
            // picks are displayed.
            _staffPicksHeadingLabel.gameObject.SetActive(true);
            _staffPicksPanel.SetGalleryModeDisplay(GalleryMode.StaffPicks);
            _galleryButtonsPanel.gameObject.SetActive(false);

            // When the order is already "staffpick", the results are loaded, so no new request or
            // curator speech follows.
            if (GallerySearch.Instance.sCurrentOrderBy == "staffpick")
            {
                return;
            }

            // The old designs are cleared and the gallery is reset before the staff picks request
            // is sent, then the curator speaks.
            DesignManager.Instance.ClearSearchedDesigns();
            DesignManager.Instance.ResetGallery(false, false, false);
            DesignManager.Instance.ShowLoadingIndicator(false);
            GallerySearch.Instance.DoStaffPicksSearchRequest();
            DoStaffPicksCuratorSpeech();
        }

        private void DoToggleHighlightUpdate()
        {
            // only show toggle highlight until the user has clicked the toggle enough times
            if (GetGalleryModeToggleCountPlayerPreference() < GalleryModeToggleHighlightCountMax)
            {
                _staffPicksPanel.ShowGalleryToggleHighlight();
                return;
            }

            _staffPicksPanel.HideGalleryToggleHighlight();
        }

        private void OnGalleryTheatreVisibilityChanged(bool isVisible)
        {
            if (SocialManager.Instance.offlineFromLogin)
            {
                HideStaffPicksPanelDisplay();
                return;
            }

            // first time enabling the gallery theatre, set the actual desired mode which was saved from prefs or
            // defaulted due to new users
            if (_desiredMode == GalleryMode.None)
            {
                // The first visibility event loads the saved mode, so later OnEnable calls no
                // longer skip the refresh.
                _desiredMode = GetGalleryModePlayerPreference();
            }

            _canDisplayStaffPicks = isVisible;

            // While the component is disabled, this only records state, and OnEnable refreshes
            // later because the mode is no longer None.
            if (isActiveAndEnabled)
            {
                RefreshPanelDisplay();
            }
        }

        private void HideStaffPicksPanelDisplay()
        {
            _staffPicksHeadingLabel.gameObject.SetActive(false);
            _staffPicksPanel.gameObject.SetActive(false);
        }

        private void DoStaffPicksCuratorSpeech()
        {
            if (string.IsNullOrEmpty(CuratorStaffPicksSpeechKey))
            {
                return;
            }

            // The speech bubble is asked to say the "StaffPicks" key.
            DesignManager.Instance.curatorSpeechBubble.SaySomething(CuratorStaffPicksSpeechKey, "");
        }

        private void ClearCuratorSpeech()
        {
            DesignManager.Instance.curatorSpeechBubble.Hide();
        }

        private void ClearSearchFilters()
        {
            DesignManager.Instance.ClearSearchedDesigns();
            GallerySearch.Instance.ResetFilters();
            GallerySearch.Instance.SetShowAndOrderByBySort(GallerySearch.Instance.CurrentSelectedSort, false);
        }

        private static void SetGalleryModePlayerPreference(GalleryMode galleryMode)
        {
            string key = GetIndividualUserPlayerPreferenceKey(InitialGalleryModePlayerPrefsKeyPrefix);
            // The mode is stored as its enum name, such as "Normal", which
            // GetGalleryModePlayerPreference parses back.
            PlayerPrefs.SetString(key, galleryMode.ToString());
        }

        private static int GetGalleryModeToggleCountPlayerPreference()
        {
            return GetIndividualUserPlayerPreferenceIntegerValueOrDefault(GalleryModeToggleCountPlayerPrefsKeyPrefix, 0);
        }

        private static int IncrementGalleryModeToggleCountPlayerPreference()
        {
            // A missing key is written as 0 on this read, so the first press stores 1.
            int count = GetIndividualUserPlayerPreferenceIntegerValueOrDefault(GalleryModeToggleCountPlayerPrefsKeyPrefix, 0);
            count++;
            SetIndividualUserPlayerPreferenceIntegerValue(GalleryModeToggleCountPlayerPrefsKeyPrefix, count);

            return count;
        }
        
        private static GalleryMode GetGalleryModePlayerPreference()
        {
            string key = GetIndividualUserPlayerPreferenceKey(InitialGalleryModePlayerPrefsKeyPrefix);
            // "No Entry" marks a missing key; a new user gets StaffPicks saved and returned.
            string modeString = PlayerPrefs.GetString(key, "No Entry");

            if (modeString == "No Entry")
            {
                string defaultModeString = GalleryMode.StaffPicks.ToString();
                PlayerPrefs.SetString(key, defaultModeString);

                return GalleryMode.StaffPicks;
            }

            // Enum.IsDefined with a string matches exact names, so "Normal" parses while "normal"
            // or "None" falls through to the error path.
            if (System.Enum.IsDefined(typeof(GalleryMode), modeString))
            {
                var modeSelected = (GalleryMode)System.Enum.Parse(typeof(GalleryMode), modeString);

                if (modeSelected != GalleryMode.None)
                {
                    return modeSelected;
                }
            }

            DebugLogUtils.LogErrorRelease("Bad player pref for staff picks gallery mode: " + modeString);

            // An unusable stored value is overwritten with StaffPicks, so the error is logged only
            // once for that user.
            PlayerPrefs.SetString(key, GalleryMode.StaffPicks.ToString());

            return GalleryMode.StaffPicks;
        }

        private static string GetIndividualUserPlayerPreferenceKey(string keyPrefix)
        {
            int uid = CurrentUserUid;
            return $"{keyPrefix}_{uid}";
        }

        private static int GetIndividualUserPlayerPreferenceIntegerValueOrDefault(string keyPrefix, int initialValueDefault)
        {
            string key = GetIndividualUserPlayerPreferenceKey(keyPrefix);
            // int.MinValue marks a missing key, which is then written with the default so later
            // reads find a value.
            int count = PlayerPrefs.GetInt(key, int.MinValue);

            if (count != int.MinValue)
            {
                return count;
            }

            PlayerPrefs.SetInt(key, initialValueDefault);
            return initialValueDefault;
        }

        private static void SetIndividualUserPlayerPreferenceIntegerValue(string keyPrefix, int value)
        {
            string key = GetIndividualUserPlayerPreferenceKey(keyPrefix);
            PlayerPrefs.SetInt(key, value);
        }

        private void OnHomeScreenGalleryDisplayComplete()
        {
            // The curator speaks after the home gallery finishes, but only when the panel is
            // active, StaffPicks is chosen and the theatre is visible.
            if (_staffPicksPanel.gameObject.activeInHierarchy && _desiredMode == GalleryMode.StaffPicks && _canDisplayStaffPicks)
            {
                DoStaffPicksCuratorSpeech();
            }
        }
    }
}

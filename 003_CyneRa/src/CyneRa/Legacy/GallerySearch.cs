/*
 * Holds the gallery's search and filter state and turns user actions into gallery queries. Sort,
 * scope and type are each stored twice, once for the regular gallery and once for the hero
 * gallery. The properties route reads and writes by whichever gallery type the design manager has
 * at that moment. Button handlers update this state, then either show owned designs locally or
 * call OnSubmit. The text overload of OnSubmit normalises the input field and calls the paged
 * overload at offset 0. The paged overload decides whether the query is new, picks scope, order
 * and challenge type, and sends the request to the social manager with the social events object as
 * callback. The previous-input, previous-type and order-by fields persist between calls and decide
 * whether a later call pages on or starts over.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using ArabicSupport;
using SmartLocalization;
using UnityEngine.SceneManagement;

namespace CyneRa.Legacy
{
    public class GallerySearch : MonoBehaviour
    {
        public UIInput searchInput;
        public DateTime currentSearchDate;
        public UIPopupList searchOptions;
        public string CurrentSelectedOwner;
        /// <summary>
        /// This author id is sent with the query only while the design manager is showing another
        /// user's designs; otherwise -1 is sent.
        /// </summary>
        public int authorToSearchFor;
        /// <summary>
        /// Holds the other-user flag as it was at the last paged submit. A change in this flag
        /// makes the next search count as new.
        /// </summary>
        public bool bWasSearchingByUser;

        #region Properties

        /// <summary>
        /// Set in Awake. If Awake returns early, this keeps whatever value it had before, which may
        /// be null.
        /// </summary>
        public static GallerySearch Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Two fields back this property, and the gallery type at the moment of access chooses
        /// between them. Switching gallery type between a write and a read therefore returns the
        /// other field's value.
        /// </summary>
        public string CurrentSelectedSort
        {
            get
            {
                return DesignManager.Instance.galleryType == DesignManager.GalleryType.Regular ? _selectedSort : _selectedHeroSort; 
            }
            private set
            {
                if (DesignManager.Instance.galleryType == DesignManager.GalleryType.Regular)
                {
                    _selectedSort = value;
                }
                else
                {
                    _selectedHeroSort = value;
                }
            }
        }

        /// <summary>
        /// This is true for any sort name that starts with "Top", for example "Top1Month" or
        /// "TopAllTime".
        /// </summary>
        public bool IsHotCurrentSelectedSort
        {
            get
            {
                return CurrentSelectedSort.StartsWith(TopPrefixSortName);
            }
        }

        /// <summary>
        /// Scope uses the same regular/hero split as sort. Inside the class only
        /// OnSortButtonClicked assigns it through the setter; ResetFilters writes the backing
        /// fields directly.
        /// </summary>
        public string CurrentSelectedScope
        {
            get
            {
                return DesignManager.Instance.galleryType == DesignManager.GalleryType.Regular ? _selectedScope : _selectedHeroScope;
            }
            private set
            {
                if (DesignManager.Instance.galleryType == DesignManager.GalleryType.Regular)
                {
                    _selectedScope = value;
                }
                else
                {
                    _selectedHeroScope = value;
                }
            }
        }

        /// <summary>
        /// Unlike sort and scope, this setter is public, so other classes can change the type
        /// filter of the current gallery type.
        /// </summary>
        public string CurrentSelectedType
        {
            get
            {
                return DesignManager.Instance.galleryType == DesignManager.GalleryType.Regular ? _selectedRegularType : _selectedHeroType;
            }
            set
            {
                if (DesignManager.Instance.galleryType == DesignManager.GalleryType.Regular)
                {
                    _selectedRegularType = value;
                }
                else
                {
                    _selectedHeroType = value;
                }
            }
        }

        #endregion

        private void Awake()
        {
            // Registration is skipped only when the splash reference is missing and the active
            // scene is one of the two editor/start scenes. In every other case this component
            // becomes the instance.
            if (ReferenceManagerSplash.Instance == null)
            {
                if (SceneManager.GetActiveScene().name == "Maker3DStart" || SceneManager.GetActiveScene().name == "Maker3DEditor")
                {
                    return;
                }
            }

            instance = this;
        }

        public string GetCurrentSearchOptions(bool isHallOfFame = false)
        {
            string _authorToSearchFor = DesignManager.Instance.isOtherUserDesigns ? " " + authorToSearchFor.ToString() : "";
            string _hallOfFame = isHallOfFame ? " hof" : "";
            string _notes = CurrentSelectedType == NotesDesignTypeName ? " notes" : "";

            // Builds a space-separated key from the current query settings. With the default
            // fields and other-user off it gives "hot desc  -2": the empty previous text leaves a
            // double space. With other-user on and author 42 it ends in " 42".
            return sCurrentOrderBy + " " + sCurrentShowBy + " " + sPreviousInputText + " " + nPreviousType + _authorToSearchFor + _hallOfFame + _notes;
        }

        public bool DoesDesignMatchType(DesignInfo designInfo)
        {
            // The My Designs button has its own type filter, which is separate from the regular
            // and hero ones.
            string type = DesignManager.Instance.buttonMyDesigns.isSelected ? selectedMyDesignsType : CurrentSelectedType;

            // In the regular gallery, All keeps designs that are not maze challenges and not Hero,
            // and whose type value is below HeroPartDesignTypeStart or is HeroLook. In the hero
            // gallery, All keeps only type values at or above that start. For example, a design
            // with type value 100 appears only in the hero gallery.
            if (type == AllDesignTypeName)
            {
                return (DesignManager.Instance.galleryType == DesignManager.GalleryType.Regular && designInfo.challengeType != ChallengeTypeMaze && designInfo.designType != EnuDesignType.Hero && ((int)designInfo.designType < HeroPartDesignTypeStart || designInfo.designType == EnuDesignType.HeroLook)) || 
                       (DesignManager.Instance.galleryType == DesignManager.GalleryType.Hero && (int)designInfo.designType >= HeroPartDesignTypeStart);
            }
            else if (type == NotesDesignTypeName && designInfo.isAnnotated)
            {
                return true;
            }
            else if (type == PrintingDesignTypeName && designInfo.isInPrintQueue)
            {
                return true;
            }
            else if (type == MissionsDesignTypeName && designInfo.challengeType == ChallengeTypeMission)
            {
                return true;
            }
            else if (type == MazesDesignTypeName && designInfo.challengeType == ChallengeTypeMaze)
            {
                return true;
            }
            else if (type == UsersDesignTypeName)
            {
                return designInfo.designType == EnuDesignType.Hero;
            }
            else
            {
                // Any other name is treated as an EnuDesignType member name, and a failed parse
                // returns false. Maze challenges are excluded in this branch, so a maze never
                // matches a plain type filter.
                bool isType = Enum.TryParse(type, out EnuDesignType designType);
                bool isMazeButNotMazesType = type != MazesDesignTypeName && designInfo.challengeType == ChallengeTypeMaze;

                return isType && designType == designInfo.designType && !isMazeButNotMazesType;
            }
        }

        /// <summary>
        /// Resets the backing fields directly, so the regular and hero sets both reset whatever the
        /// current gallery type is. The order-by and show-by keywords are left as they are.
        /// </summary>
        public void ResetFilters()
        {
            _selectedScope = WorldScopeName;
            _selectedHeroScope = WorldScopeName;
            _selectedSort = HotSortName;
            _selectedHeroSort = HotSortName;
            _selectedRegularType = AllDesignTypeName;
            _selectedHeroType = AllDesignTypeName;
            selectedMyDesignsType = AllDesignTypeName;
        }

        public void ClearSearch()
        {
            // Empties the input and the result display, then reloads through ChangeGallery. My
            // Designs is reloaded if its tab is selected; otherwise the general gallery is.
            searchInput.value = string.Empty;
            ClearSearchDisplay();

            if (HomeMenu.Instance.myDesignsTab.isSelected)
            {
                DesignManager.Instance.ChangeGallery(DesignManager.Instance.buttonMyDesigns, true, false, false);
            }
            else
            {
                DesignManager.Instance.ChangeGallery(DesignManager.Instance.buttonGallery, true, false, false);
            }
        }

        public void ClearSearchDisplay()
        {
            searchInput.label.text = string.Empty;
            DesignManager.Instance.curatorSpeechBubble.SaySomething("", "");
            DesignManager.Instance.buttonClearResultsObject.SetActive(false);
        }

        public void SearchButtonPressed()
        {
            OnInputSubmit();
        }

        public void OnInputSubmit()
        {
            AnalyticsManager.Instance.LogEvent("Gallery:Searched", -1);
            // A typed search is always a general search, so the other-user mode is switched off
            // before anything else.
            DesignManager.Instance.isOtherUserDesigns = false;

            if (SocialManager.Instance.m_bIsConnectedToInternet)
            {
                // Points are awarded at most once while this component exists, because the flag is
                // an instance field that is never reset here.
                if (!_searchPointsAwarded)
                {
                    SocialManager.Instance.AwardPoints("search_gallery", null, false, -1);
                    _searchPointsAwarded = true;
                }

                string input = searchInput.value;
                // Arabic input is displayed in fixed form, so the query uses the text-before-fixes
                // kept by SL_NGUIInput when that component is present.
                if (ArabicFixer.HasArabicCharacters(input) && searchInput.GetComponent<SL_NGUIInput>())
                {
                    input = searchInput.GetComponent<SL_NGUIInput>().textBeforeFixes;
                }

                // Only newline and carriage-return characters are stripped; all other characters
                // go through to OnSubmit.
                input = Regex.Replace(input, DisallowedSearchCharactersPattern, string.Empty);

                OnSubmit(input);
            }
            else
            {
                // When offline, only a popup is shown. The other-user flag has still been cleared
                // above.
                LanguageManager languageManager = LanguageManager.Instance;
                PopupManager.Instance.ShowInfoPopup(languageManager.GetTextValue(PopupNoConnectionTitleSpeechKey, true, null), languageManager.GetTextValue(PopupNoConnectionMessageSpeechKey, true, null), languageManager.GetTextValue(PopupOkSpeechKey, true, null), null, "", PopupType.message, "", "", false);
            }
        }

        public void OnSubmit(string searchInputText, string sSearchDescription = "")
        {
            // Non-empty text outside competition mode configures the gallery for a search. Empty
            // text or competition mode restores a gallery instead. Other-user mode searches again
            // with the label text; otherwise the code falls back to the previous gallery and then
            // to the general gallery.
            if (searchInputText != "" && DesignManager.Instance.currentModule != EnuDesignType.Competition)
            {
                DesignManager.Instance.ConfigureGalleryForSearch(searchInputText, sSearchDescription);
            }
            else
            {
                if (DesignManager.Instance.isOtherUserDesigns)
                {
                    DesignManager.Instance.currentGallery = DesignManager.Instance.buttonOtherUsersDesigns;
                    DesignManager.Instance.ConfigureGalleryForSearch(Instance.searchInput.label.text, sSearchDescription);
                }
                else
                {
                    if (DesignManager.Instance.currentGallery == null)
                    {
                        DesignManager.Instance.currentGallery = DesignManager.Instance.previousGallery != null ? DesignManager.Instance.previousGallery : DesignManager.Instance.buttonGallery;
                    }

                    DesignManager.Instance.UpdateDesignButtons(Competition.Instance.inHallOfFame, HomeMenu.Instance.myDesignsTab.isSelected);
                    DesignManager.Instance.currentGallery.isSelected = true;
                }
            }

            // The raw text is stored on SL_NGUIInput before the value is replaced with its fixed
            // display form. This keeps the later OnInputSubmit able to recover the raw query.
            if (ArabicFixer.HasArabicCharacters(searchInputText))
            {
                searchInput.GetComponent<SL_NGUIInput>().UpdateTextBeforeFixes(searchInputText);
                searchInput.value = ArabicFixer.Fix(searchInputText, true);
            }
            else
            {
                searchInput.value = searchInputText;
            }

            sPreviousSearchDescription = sSearchDescription;

            // Always starts at offset 0, so this path never pages; paging comes only from callers
            // of the overload below.
            OnSubmit(searchInputText, true, 0);
        }

        public void OnSubmit(string searchInputText, bool showLoadingIndicator, int offset, bool forceSearch = false)
        {
            if (searchInputText == null)
            {
                Debug.LogWarning("null input text in OnSubmit");
                return;
            }

            // A first page clears the visible gallery before querying. A later page keeps what is
            // already shown.
            if (offset == 0)
            {
                DesignManager.Instance.ShowLoadingIndicator(false);
                DesignManager.Instance.ResetGallery(false, false, false);
            }

            bool isOtherUserDesigns = DesignManager.Instance.isOtherUserDesigns;
            int searchDesignType = (int)GetSearchDesignType(CurrentSelectedType);
            string designType = CurrentSelectedType;

            // A search is new if the text, the numeric type, the type name or the other-user flag
            // differs from the last call. For example, repeating "cat" with offset 20 keeps
            // newOffset 20, but changing the text to "dog" forces offset 0 even if the caller
            // passed 20.
            _isNewSearch = searchInputText != sPreviousInputText || searchDesignType != nPreviousType || designType != sPreviousType || isOtherUserDesigns != bWasSearchingByUser;
            sPreviousInputText = searchInputText;
            nPreviousType = searchDesignType;
            sPreviousType = designType;
            bWasSearchingByUser = isOtherUserDesigns;

            if (_isNewSearch)
            {
                DesignManager.Instance.ClearSearchedDesigns();
            }

            // A leading underscore clears only the visible field. The full text is still used
            // below, for example in the "_challenge" check.
            if (searchInputText.StartsWith("_"))
            {
                searchInput.value = "";
            }

            // Runs of whitespace and commas collapse to one space, and the ends are trimmed. For
            // example, "  red,, car " becomes "red car".
            var doubleSpaceRemovedSearchInput = Regex.Replace(searchInputText, @"[\s,]+", " ").Trim();

            //Show my designs if defaulted
            if (!forceSearch)
            {
                // Unless forceSearch is set, My Designs and the Mine scope are filtered locally
                // and no server request is made.
                if (DesignManager.Instance.currentGallery == DesignManager.Instance.buttonMyDesigns || CurrentSelectedScope == MineScopeName)
                {
                    DesignManager.Instance.ShowFilteredOwnedDesigns(sMyDesignsOrderBy, doubleSpaceRemovedSearchInput);

                    return;
                }
            }

            //Show offline saved gallery
            if (!SocialManager.IsConnectedToInternet)
            {
                // When offline, no request is made. The searched-designs list is cleared and then
                // shown from index 0.
                DesignManager.Instance.onlineLastGalleryChange = false;
                DesignManager.Instance.ClearSearchedDesigns();
                DesignManager.Instance.StartShowDesigns(DesignManager.Instance.searchedDesigns, 0);

                return;
            }

            DesignManager.Instance.onlineLastGalleryChange = true;

            int newOffset = 0;
            if (_isNewSearch)
            {
                DesignManager.Instance.ClearSearchedDesigns();
            }
            else
            {
                newOffset = offset;
            }

            int nLimit = DesignManager.Instance.gallerySearchLimit;
            // Hall of Fame applies only in the competition module while the competition is in its
            // hall-of-fame view.
            bool isHOF = DesignManager.Instance.currentModule == EnuDesignType.Competition && Competition.Instance.inHallOfFame;

            if (DesignManager.Instance.currentGallery == null)
            {
                DesignManager.Instance.currentGallery = DesignManager.Instance.buttonGallery;
            }

            // The timeframe stays -1 unless the competition's current-entries button is selected;
            // in that case it is the competition id.
            int currentTimeframe = -1;
            if (DesignManager.Instance.currentModule == EnuDesignType.Competition)
            {
                if (DesignManager.Instance.buttonCurrentEntries.isSelected)
                {
                    currentTimeframe = Competition.Instance.currentCompetitionDetails.id;
                }
            }

            var currentScope = CurrentSelectedScope;
            string orderByKeyword;

            //Use top filter in competition mode
            if (DesignManager.Instance.currentModule == EnuDesignType.Competition || searchInputText.StartsWith("_challenge"))
            {
                orderByKeyword = HotOrderBy;
                currentScope = SocialManager.Instance.m_eViewingPolicy switch
                {
                    EnuPolicyScope.Worldwide => WorldScopeName,
                    EnuPolicyScope.School => SchoolScopeName,
                    EnuPolicyScope.Class => ClassScopeName,
                    _ => currentScope
                };
            }
            else
            {
                orderByKeyword = sCurrentOrderBy;
            }

            // The previous-* fields were updated above, so this label describes the query being
            // sent now. For example: "Gallery hot desc cat" followed by the type number.
            string title = DesignManager.Instance.isOtherUserDesigns ? DesignManager.Instance.buttonOtherUsersDesigns.name : DesignManager.Instance.currentGallery.name;
            var galleryType = title + " " + GetCurrentSearchOptions();

            // A hero type search is widened to any design type. The hero gallery flag is passed
            // separately below.
            if (searchDesignType == HeroSearchDesignType)
            {
                searchDesignType = AnySearchDesignType;
            }

            // The challenge filter comes from the type name alone: Missions gives
            // ChallengeTypeMission, Mazes gives ChallengeTypeMaze, and every other name gives -1.
            int searchChallengeSearchType = designType switch
            {
                MissionsDesignTypeName => ChallengeTypeMission,
                MazesDesignTypeName => ChallengeTypeMaze,
                _ => NoChallengeType
            };

            // The results go to the HandleSocialEvents object, not to this component. The last
            // argument is true only for the Notes filter.
            SocialManager.Instance.GetMatchingLevels(doubleSpaceRemovedSearchInput, 
                                                     searchDesignType, 
                                                     searchChallengeSearchType, 
                                                     DesignManager.Instance.galleryType == DesignManager.GalleryType.Hero, 
                                                     isOtherUserDesigns ? authorToSearchFor : -1, 
                                                     false, 
                                                     nLimit, 
                                                     newOffset, 
                                                     orderByKeyword, 
                                                     sCurrentShowBy, 
                                                     currentScope, 
                                                     false, 
                                                     false, 
                                                     HandleSocialEvents.Instance.gameObject, 
                                                     galleryType, 
                                                     isHOF, 
                                                     currentTimeframe, 
                                                     CurrentSelectedType == NotesDesignTypeName);
        }

        public void DoStaffPicksSearchRequest()
        {
            // These order-by and show-by values persist, so later searches and option keys keep
            // using the staff-pick order until a sort button changes it. Clearing the previous
            // text makes the next OnSubmit with non-empty text count as new.
            sCurrentOrderBy = StaffPicksOrderBy;
            sCurrentShowBy = DescendingShowByName;
            sPreviousInputText = "";
            nPreviousType = -1;

            var galleryType = DesignManager.Instance.currentGallery.name + " " + GetCurrentSearchOptions();

            GameObject callbackObject = HandleSocialEvents.Instance.gameObject;
            // A fixed request: no text, no type or challenge filter, 30 results from offset 0,
            // world scope.
            SocialManager.Instance.GetMatchingLevels("", -1, -1, false, -1, false, StaffPicksSearchResultCount, 0, StaffPicksOrderBy, DescendingShowByName, WorldScopeName, false, false, callbackObject, galleryType, false, -1, false);
        }

        public void OnOwnerButtonClicked(string buttonName)
        {
            // Clicking the owner that is already selected does nothing.
            if (CurrentSelectedOwner == buttonName)
            {
                return;
            }
            CurrentSelectedOwner = buttonName;

            DesignManager.Instance.ShowFilteredOwnedDesigns(sMyDesignsOrderBy, "");
        }

        public void OnTypeButtonSelected(string type)
        {
            // My Designs uses its own type filter only in the regular gallery. In the hero gallery
            // the type always goes to CurrentSelectedType.
            bool isMyDesignsSelected = DesignManager.Instance.buttonMyDesigns.isSelected && DesignManager.Instance.galleryType == DesignManager.GalleryType.Regular;
            bool isAlreadySelected = isMyDesignsSelected && selectedMyDesignsType == type || !isMyDesignsSelected && CurrentSelectedType == type;

            if (isAlreadySelected)
            {
                return;
            }

            // Missions, Mazes and Users only close the dropdown. No filter changes and nothing
            // reloads.
            if (type == MissionsDesignTypeName || type == MazesDesignTypeName || type == UsersDesignTypeName)
            {
                DesignManager.Instance.searchTypeOptions.Close();
                return;
            }

            if (isMyDesignsSelected)
            {
                selectedMyDesignsType = type;
            }
            else
            {
                CurrentSelectedType = type;
            }

            string inputText = searchInput.value.Trim();
            // The Mine scope filters owned designs locally. In the hero gallery the sort name
            // itself, such as "Hot", is passed as the order key.
            if (CurrentSelectedScope == MineScopeName)
            {
                DesignManager.Instance.ResetGallery(false, false, false);
                if (DesignManager.Instance.galleryType == DesignManager.GalleryType.Regular)
                {
                    DesignManager.Instance.ShowFilteredOwnedDesigns(DesignManager.Instance.buttonMyDesigns.isSelected ? sMyDesignsOrderBy : sCurrentOrderBy, "");
                }
                else if (DesignManager.Instance.galleryType == DesignManager.GalleryType.Hero)
                {
                    DesignManager.Instance.ShowFilteredOwnedDesigns(CurrentSelectedSort, "");
                }
            }
            else
            {
                // Other scopes search again with the trimmed input through the text overload,
                // which starts again from offset 0.
                OnSubmit(inputText);
            }
        }

        public void OnSortButtonClicked(string buttonName)
        {
            string selectedScope = CurrentSelectedScope;
            string selectedSort = CurrentSelectedSort;

            // Hot, CurrentEntries and HallOfFame all map to Hot. Top* names are kept as they are,
            // and New becomes Newest. Scope buttons leave the sort unchanged, and sort buttons
            // leave the scope unchanged.
            if (buttonName == HotSortName || buttonName == CurrentEntriesSortName || buttonName == HallOfFameSortName)
            {
                selectedSort = HotSortName;
            }
            else if (buttonName.StartsWith(TopPrefixSortName))
            {
                selectedSort = buttonName;
            }
            else if (buttonName == NewSortName)
            {
                selectedSort = NewestSortName;
            }

            if (buttonName == WorldScopeName || buttonName == SchoolScopeName || buttonName == ClassScopeName || buttonName == MineScopeName || buttonName == LanguageScopeName)
            {
                selectedScope = buttonName;
            }

            //Check scope won't change
            OAuthClass oAuthClass = SocialManager.Instance.GetActiveOAuthClass();
            // If neither sort nor scope changes, the click is ignored. There are two exceptions:
            // CurrentEntries and HallOfFame always go through, and the Class scope goes through
            // again when the active OAuth class differs from the one last seen.
            if (selectedSort == CurrentSelectedSort && selectedScope == CurrentSelectedScope && buttonName != CurrentEntriesSortName && buttonName != HallOfFameSortName)
            {
                if (selectedScope != ClassScopeName || oAuthClass == _previousOAuthClass)
                {
                    return;
                }
            }

            // Stored after the check, so the next click is compared against the class that is
            // active now.
            _previousOAuthClass = oAuthClass;
            DoSpeechBubble(buttonName);


            bool isMyDesignsSelected = DesignManager.Instance.buttonMyDesigns.isSelected;
            DesignManager.Instance.currentGallery = isMyDesignsSelected ? DesignManager.Instance.buttonMyDesigns : DesignManager.Instance.buttonGallery;

            CurrentSelectedSort = selectedSort;
            CurrentSelectedScope = selectedScope;

            // Unknown sort names leave the stored order-by untouched; see SetShowAndOrderByBySort.
            SetShowAndOrderByBySort(CurrentSelectedSort, isMyDesignsSelected);
            if (DesignManager.Instance.buttonMyDesigns.isSelected || CurrentSelectedScope == MineScopeName)
            {
                DesignManager.Instance.ResetGallery(false, false, false);
                // Local filtering reuses the last submitted text, so a sort change keeps the
                // current search words.
                DesignManager.Instance.ShowFilteredOwnedDesigns(DesignManager.Instance.buttonMyDesigns.isSelected ? sMyDesignsOrderBy : sCurrentOrderBy, sPreviousInputText);
            }
            else
            {
                if (buttonName == CurrentEntriesSortName || buttonName == HallOfFameSortName)
                {
                    // The competition buttons switch between hall-of-fame and current entries and
                    // discard the previous search text.
                    Competition.Instance.inHallOfFame = buttonName == HallOfFameSortName;
                    sPreviousInputText = "";
                }

                // Blanking the stored text makes any non-empty previous query count as new in the
                // paged OnSubmit. The explicit clear covers the case where the text is empty.
                string input = sPreviousInputText;
                sPreviousInputText = "";
                DesignManager.Instance.ClearSearchedDesigns();
                OnSubmit(input);
            }
            DesignManager.Instance.ShowLoadingIndicator(false);

            // The analytics category is Competition only for the two competition buttons and
            // Gallery for everything else.
            string analyticsEvent = buttonName == CurrentEntriesSortName || buttonName == HallOfFameSortName ? "Competition" : "Gallery";
            AnalyticsManager.Instance.LogEvent(analyticsEvent + ":SortButton:" + buttonName, -1);
        }

        public void SetShowAndOrderByBySort(string sortTypeName, bool isMyDesigns)
        {
            // An unmapped sort name changes neither the order-by nor the show-by keyword. For
            // example, "Newest" gives "dates", "Top3Months" passes through unchanged, and "Class"
            // returns early.
            string chosenKeyword = GetOrderByKeyword(sortTypeName);
            if (chosenKeyword == string.Empty)
            {
                return;
            }

            // Every mapped sort forces descending order.
            sCurrentShowBy = DescendingShowByName;

            if (isMyDesigns)
            {
                sMyDesignsOrderBy = chosenKeyword;
            }
            else
            {
                sCurrentOrderBy = chosenKeyword;
            }
        }        

        #region Static Methods

        private static void DoSpeechBubble(string buttonName)
        {
            // Scope buttons speak the matching scope line and return without the sort lines.
            if (buttonName == WorldScopeName || buttonName == SchoolScopeName || buttonName == ClassScopeName || buttonName == MineScopeName || buttonName == LanguageScopeName)
            {
                string speechKey = buttonName switch
                {
                    WorldScopeName => SelectWorldSpeechKey,
                    SchoolScopeName => SelectSchoolSpeechKey,
                    ClassScopeName => SelectClassSpeechKey,
                    MineScopeName => SelectMineSpeechKey,
                    LanguageScopeName => SelectLanguageSpeechKey,
                    _ => SelectLanguageSpeechKey
                };

                DesignManager.Instance.curatorSpeechBubble.SaySomething(speechKey, "");
                return;
            }

            SpeechBubble speechBubble = DesignManager.Instance.buttonMyDesigns.isSelected ? ReferenceManagerStart.Instance.speechBubbleMyDesigns : DesignManager.Instance.curatorSpeechBubble;

            string speechBubbleKey;
            // With at most one owned design, ShowNone is spoken whatever button was pressed.
            if (DesignManager.Instance.ownedDesigns.Count <= 1)
            {
                speechBubbleKey = ShowNoneSpeechKey;
            }
            else
            {
                // Only exact names match, so "Top1Month" and the other Top* names give an empty
                // key and no speech.
                speechBubbleKey = buttonName switch
                {
                    HotSortName => SelectHotSpeechKey,
                    NewSortName => SelectNewSpeechKey,
                    TopPrefixSortName => SelectTopSpeechKey,
                    HallOfFameSortName => SelectWinnersSpeechKey,
                    CurrentEntriesSortName => SelectCurrentEntriesSpeechKey,
                    _ => string.Empty
                };
            }

            if (speechBubbleKey != string.Empty)
            {
                speechBubble.SaySomething(speechBubbleKey, "");
            }
        }

        private string GetOrderByKeyword(string sortTypeName)
        {
            // Top* names are used directly as the server order keyword, for example "TopAllTime".
            if (sortTypeName.StartsWith(TopPrefixSortName))
            {
                return sortTypeName;
            }

            string sortType = sortTypeName switch
            {
                HotSortName => HotOrderBy,
                MostViewedSortName => ViewsOrderBy,
                DescendingShowByName => CurrentSelectedSort,
                NewestSortName => DatesOrderBy,
                _ => string.Empty
            };

            return sortType;
        }

        private static EnuDesignType GetSearchDesignType(string type)
        {
            // Notes is sent as Shaper. Any other unlisted name must be an EnuDesignType member
            // name, because Enum.Parse throws ArgumentException otherwise.
            switch (type)
            {
                case AllDesignTypeName:
                case MissionsDesignTypeName:
                case MazesDesignTypeName:
                    return EnuDesignType.NoModule;
                case UsersDesignTypeName:
                    return EnuDesignType.Hero;
                case NotesDesignTypeName:
                    return EnuDesignType.Shaper;
                default:
                    return (EnuDesignType)Enum.Parse(typeof(EnuDesignType), type);
            }
        }

        #endregion

        #region Private Members

        private OAuthClass _previousOAuthClass;
        private const int StaffPicksSearchResultCount = 30;
        private static GallerySearch instance;
        private bool _searchPointsAwarded;
        /// <summary>
        /// Regex alternation that matches a single newline or carriage-return character.
        /// </summary>
        private const string DisallowedSearchCharactersPattern = @"\n|\r";

        private const int ChallengeTypeMission = 3;
        private const int ChallengeTypeMaze = 5;
        private const int NoChallengeType = -1;
        private const int HeroSearchDesignType = 10;
        private const int AnySearchDesignType = -1;
        /// <summary>
        /// Design type values at or above this count as hero parts for the All filter in
        /// DoesDesignMatchType.
        /// </summary>
        private const int HeroPartDesignTypeStart = 100;

        private const string PopupNoConnectionTitleSpeechKey = "ConnectionRequiredTitle";
        private const string PopupNoConnectionMessageSpeechKey = "ConnectionErrorTryAgain";
        private const string PopupOkSpeechKey = "ButtonOk";

        private const string AllDesignTypeName = "All";
        private const string MissionsDesignTypeName = "Missions";
        private const string MazesDesignTypeName = "Mazes";
        private const string UsersDesignTypeName = "Users";
        private const string NotesDesignTypeName = "Notes";
        private const string PrintingDesignTypeName = "Printing";
        private const string ShaperDesignTypeName = "Shaper";
        private const string VoxelDesignTypeName = "Voxel";

        private const string HeroHairDesignTypeName = "HeroHair";
        private const string HeroEyeDesignTypeName = "HeroEye";
        private const string HeroNodeDesignTypeName = "HeroNose";
        private const string HeroMouthDesignTypeName = "HeroMouth";
        private const string HeroEarDesignTypeName = "HeroEar";
        private const string HeroBeardDesignTypeName = "HeroBeard";
        private const string HeroHeadDesignTypeName = "HeroHead";
        private const string HeroCostumeDesignTypeName = "HeroCostume";
        private const string HeroBackDesignTypeName = "HeroBack";
        private const string HeroRightHandDesignTypeName = "HeroRightHand";
        private const string HeroBaseDesignTypeName = "HeroBase";
        private const string HeroDesignTypeName = "Hero";
        private const string HeroLookDesignTypeName = "HeroLook";

        private const string WorldScopeName = "World";
        private const string SchoolScopeName = "School";
        private const string ClassScopeName = "Class";
        private const string MineScopeName = "Mine";
        private const string LanguageScopeName = "Language";

        private const string HotSortName = "Hot";
        [System.Obsolete("I don't think there is a sort by school anymore, maybe it was moved into Scopes at some point.")]
        public const string SchoolSortName = "School";
        private const string NewSortName = "New";
        private const string NewestSortName = "Newest";

        private const string TopPrefixSortName = "Top";
        private const string Top1MonthSortName = "Top1Month";
        private const string Top3MonthsSortName = "Top3Months";
        private const string Top1YearSortName = "Top1Year";
        private const string TopAllTimeSortName = "TopAllTime";

        [System.Obsolete("Not sure if used. Find if it is set somewhere in scene. I think this used to be used in Competition Arena...")]
        private const string CurrentEntriesSortName = "CurrentEntries";
        [System.Obsolete("Not sure if used. Find if it is set somewhere in scene. I think this used to be used in Competition Arena...")]
        private const string HallOfFameSortName = "HallOfFame";

        public const string MeOwnerName = "Me";
        private const string AnyoneOwnerName = "Anyone";

        private const string DescendingShowByName = "desc";

        private const string HotOrderBy = "hot";
        private const string ViewsOrderBy = "views";
        private const string DatesOrderBy = "dates";
        public const string StaffPicksOrderBy = "staffpick";

        /// <summary>
        /// These query keywords are public and persist across calls. GetCurrentSearchOptions and
        /// the paged OnSubmit both read them.
        /// </summary>
        public string sCurrentShowBy = DescendingShowByName;
        public string sCurrentOrderBy = HotOrderBy;
        public string sMyDesignsOrderBy = DatesOrderBy;
        public string sPreviousInputText = string.Empty;
        public string sPreviousSearchDescription = string.Empty;
        /// <summary>
        /// The paged OnSubmit compares the numeric search type against this value to decide
        /// newness; DoStaffPicksSearchRequest resets it to -1.
        /// </summary>
        public int nPreviousType = -2;
        public string sPreviousType = string.Empty;

        private string _selectedSort = HotSortName;
        private string _selectedHeroSort = HotSortName;
        private string _selectedScope = WorldScopeName;
        private string _selectedHeroScope = WorldScopeName;
        /// <summary>
        /// The My Designs type filter is not split by gallery type, and ResetFilters sets it back
        /// to All.
        /// </summary>
        public string selectedMyDesignsType = AllDesignTypeName;
        private bool _isNewSearch = true;

        private const string SelectHotSpeechKey = "SelectHot";
        private const string SelectNewSpeechKey = "SelectNew";
        private const string SelectTopSpeechKey = "SelectTop";
        private const string SelectWinnersSpeechKey = "SelectWinners";
        private const string SelectCurrentEntriesSpeechKey = "SelectCurrentEntries";

        private const string SelectWorldSpeechKey = "SelectWorld";
        private const string SelectSchoolSpeechKey = "SelectSchool";
        private const string SelectClassSpeechKey = "SelectClass";
        private const string SelectMineSpeechKey = "SelectMine";
        private const string SelectLanguageSpeechKey = "SelectLanguage";

        private const string ShowNoneSpeechKey = "ShowNone";

        public int nLimit = 10;

        private string _selectedRegularType = AllDesignTypeName;
        private string _selectedHeroType = AllDesignTypeName;
        #endregion

        [System.Obsolete("Only exists in older scene files.")]
        private const string MostViewedSortName = "Most Viewed";
        [System.Obsolete("Top was turned into the other Top* types at some point. Only exists in older scene files.")]
        private const string TopSortName = "Top";
    }
}

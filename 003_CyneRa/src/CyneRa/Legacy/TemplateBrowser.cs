/*
 * Shows a scrolling grid of template designs and loads results from the server a page at a time as
 * the user scrolls. SearchTemplates clears the cached list when the scope, sort, status or
 * module-based search type changes, or when forced, and then asks SocialManager for a page.
 * AddSearchResults merges each returned page into _searchedTemplates by position, and
 * StartShowTemplates fills the matching grid items in a coroutine. ObjectWrapped is hooked to the
 * wrap content in Awake. It maps each recycled child to a list position, fills it from the cache,
 * moves the visible window and requests the next page when it reaches an empty slot at a page
 * boundary. SetEndOfBrowser limits the scroll range once a short page reveals the total count.
 */
using DataModel;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class TemplateBrowser : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake to the instance that woke most recently.
        /// </summary>
        public static TemplateBrowser Instance;
        public GameObject browserPanel;
        public ButtonPopup scopeButtonPopup;
        public ButtonPopup sortButtonPopup;
        public ButtonPopup statusButtonPopup;
        public UIWrapContent wrapContent;
        public GameObject gridPanel;
        public UIInput searchInput;
        /// <summary>
        /// Set to true by SearchTemplates each time it sends a request.
        /// </summary>
        [HideInInspector]
        public bool isSearchRequestRunning;
        [HideInInspector]
        public float[] scopelocalXPositions;
        /// <summary>
        /// The current query settings. SearchTemplates compares incoming values with these to
        /// decide whether the cache must be cleared. The defaults match the parameterless
        /// ResetScopes.
        /// </summary>
        private string _selectedScope = "world";
        private string _selectedSort = "hot";
        private string _selectedStatus = "ready";
        /// <summary>
        /// Cached results indexed by grid position. After ClearTemplates, position 0 holds the
        /// template entry, and null entries fill gaps when a page arrives beyond the current end of
        /// the list.
        /// </summary>
        private List<DesignInfo> _searchedTemplates = new List<DesignInfo>();
        /// <summary>
        /// The content index last computed by ObjectWrapped, which is also passed on to
        /// GetCoverPicture.
        /// </summary>
        private int _childIndex;
        /// <summary>
        /// End of the window of content indices the user is near. ClearTemplates resets it to 12,
        /// and ObjectWrapped moves it one row at a time.
        /// </summary>
        private int _currentEndIndex = 12;
        /// <summary>
        /// Total item count, known once a short page arrives. A value of -1 means the total is
        /// still unknown, which lets ObjectWrapped keep requesting pages.
        /// </summary>
        private int _completeItemCount = -1;
        private List<IEnumerator> _showTemplatesIEnumerators = new List<IEnumerator>();
        /// <summary>
        /// Holds the module-based search type last sent, not typed text. If it changes,
        /// SearchTemplates clears the cache.
        /// </summary>
        private string _previousSearchInput = string.Empty;
        private BrowserItemClick[] _browseObjects;
        private IEnumerator[] _browseObjectIEnumerators;
        private bool _currentlyResettingBrowser = false;

        /// <summary>
        /// Start of the visible window. AddSearchResults ignores a page that ends before it.
        /// </summary>
        private int _currentStartIndex;
        private int _globalMissedChallengesCount;
        /// <summary>
        /// Number of grid children. A page shorter than this counts as the last page, and
        /// ObjectWrapped only fetches at indices that are multiples of it, so the wrap content
        /// needs at least one child or the modulo throws.
        /// </summary>
        private int _searchLimit;
        public bool editingTemplateDesign;

        /// <summary>
        /// Must run before any scrolling or search, because ObjectWrapped and ShowTemplates rely on
        /// _searchLimit and on the callback registered here.
        /// </summary>
        void Awake()
        {
            Instance = this;
            _searchLimit = wrapContent.transform.childCount;
            wrapContent.onInitializeItem += ObjectWrapped;
        }

        /// <summary>
        /// A search starts from offset 0 only when the value changes, and because it differs,
        /// SearchTemplates clears the cache first. The scope and status handlers below work the
        /// same way.
        /// </summary>
        public void OnSortButtonClicked(string sort)
        {
            if (sort != _selectedSort)
            {
                SearchTemplates
                (
                    _selectedScope,
                    sort,
                    _selectedStatus,
                    0
                );
            }
        }

        public void OnScopeButtonClicked(string scope)
        {
            if (scope != _selectedScope)
            {
                SearchTemplates
                (
                    scope,
                    _selectedSort,
                    _selectedStatus,
                    0
                );
            }
        }

        public void OnStatusButtonClicked(string status)
        {
            if (status != _selectedStatus)
            {
                SearchTemplates
                (
                    _selectedScope,
                    _selectedSort,
                    status,
                    0
                );
            }
        }

        /// <summary>
        /// Joins the three settings and the stored search type with spaces. Trim removes the
        /// trailing space when the type is empty, so before any search the result is "world hot
        /// ready".
        /// </summary>
        public string GetCurrentSearchOptions()
        {
            return (_selectedScope + " " + _selectedSort + " " + _selectedStatus + " " + _previousSearchInput).Trim();
        }

        /// <summary>
        /// forceNewSearch clears the cache even when nothing has changed, so this restarts from the
        /// first page.
        /// </summary>
        public void SearchWithCurrentSettings()
        {
            SearchTemplates(_selectedScope, _selectedSort, _selectedStatus, 0, true);
        }

        public void ToggleMyChallenges()
        {
            SearchWithCurrentSettings();
        }

        /// <summary>
        /// Merges one page into the cache by absolute position, then displays it if it overlaps the
        /// window. For example, after a clear the cache is [template]. With startIndex 0 and
        /// results [A,B], the loop sees [template,A,B]: the template is skipped, A goes to index 1
        /// and B to index 2, and originalCount becomes 3.
        /// </summary>
        public void AddSearchResults(List<DesignInfo> searchResults, int startIndex)
        {
            int originalCount = _searchedTemplates.Count;

            // On the first page the stored templates (after a clear, the template entry alone) are
            // prepended, so the loop walks them first; they are skipped by ListContains and only
            // advance listIndex, and the first result lands after them. A later page is placed
            // from its startIndex.
            if (startIndex == 0)
            {
                searchResults.InsertRange(0, _searchedTemplates);
            }
            int listIndex = 0;
            foreach (DesignInfo challenge in searchResults)
            {
                // An entry already present (same reference or same globalUID) is not stored again.
                // listIndex still advances, so later entries keep their positions.
                if (!ListContains(_searchedTemplates, challenge))
                {
                    int overallListIndex = startIndex + listIndex;
                    if (_searchedTemplates.Count > overallListIndex)
                    {
                        // Overwrites an existing slot, for example a null placeholder left by a
                        // page that arrived earlier.
                        _searchedTemplates[overallListIndex] = challenge;
                    }
                    else
                    {

                        if (_searchedTemplates.Count < overallListIndex)
                        {
                            // Pads with nulls up to startIndex. For example, with Count 3 and
                            // startIndex 6, three nulls are added and the first new entry lands at
                            // index 6.
                            int emptyBoxesToAdd = startIndex - _searchedTemplates.Count;
                            for (int j = 0; j < emptyBoxesToAdd; j++)
                            {
                                _searchedTemplates.Add(null);
                            }
                        }
                        _searchedTemplates.Add(challenge);
                    }
                    // When the loop ends, originalCount is the number of stored entries plus the
                    // entries newly added.
                    originalCount += 1;
                }
                listIndex += 1;
            }
            // A page that ends before the window start or begins after its end is only cached.
            // ObjectWrapped fills it in later from _searchedTemplates.
            if ((startIndex + originalCount) < _currentStartIndex || startIndex > _currentEndIndex)
            {
                return;
            }
            // The list is passed on (on the first page with the earlier entries at its front), so
            // ShowTemplates pairs list position i with startIndex + i.
            StartShowTemplates(searchResults, startIndex);
        }

        /// <summary>
        /// Hides every grid child, including ones that still hold older designs.
        /// </summary>
        public void NoResults()
        {
            foreach (Transform child in wrapContent.transform)
            {
                child.gameObject.SetActive(false);
            }
        }

        public void ResetScopes()
        {
            ResetScopes("world", "hot", "ready");
        }

        /// <summary>
        /// Updates the popups and the stored settings without searching. A later SearchTemplates
        /// with the same values therefore won't clear the cache unless it is forced.
        /// </summary>
        public void ResetScopes(string scope, string sort, string status)
        {
            scopeButtonPopup.SetSelectedByTitle(scope);
            sortButtonPopup.SetSelectedByTitle(sort);
            statusButtonPopup.SetSelectedByTitle(status);
            _selectedScope = scope;
            _selectedSort = sort;
            _selectedStatus = status;
        }

        /// <summary>
        /// A user who is not a school user and has no OAuth classes sees only "world". Otherwise
        /// the options follow the policy, and a policy not matched here leaves the popup as it is.
        /// Only the popup selection changes; _selectedScope is not updated.
        /// </summary>
        public void SetVisibleScopes(EnuPolicyScope viewingPolicy)
        {
            if (!UserSettings.Instance.IsSchoolUser && SocialManager.Instance.oAuthClasses.Count == 0)
            {
                scopeButtonPopup.SetActiveState("world", true);
                scopeButtonPopup.SetActiveState("school", false);
                scopeButtonPopup.SetActiveState("class", false);
                scopeButtonPopup.SetSelectedByTitle("world");
                return;
            }
            if (viewingPolicy == EnuPolicyScope.Class)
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

        public void StartShowTemplates(List<DesignInfo> designList, int startIndex = 0)
        {
            // The coroutine is started and also kept in _showTemplatesIEnumerators.
            IEnumerator ienumerator = ShowTemplates(designList, startIndex);
            StartCoroutine(ienumerator);
            _showTemplatesIEnumerators.Add(ienumerator);
        }

        /// <summary>
        /// Fills the grid items whose realIndex is startIndex + i with designList[i]. It skips all
        /// item work when SocialManager is in image-maker mode, but still calls
        /// FinishChangingTheBrowser.
        /// </summary>
        public IEnumerator ShowTemplates(List<DesignInfo> designList, int startIndex = 0)
        {
            if (SocialManager.Instance.isImageMaker == false)
            {
                // Both halves reduce to "page shorter than _searchLimit", which is taken as the
                // last page. The end of the scroll range is then set from the full cached count.
                if ((startIndex != 0 && designList.Count < _searchLimit) || (startIndex == 0 && designList.Count < _searchLimit))
                {
                    SetEndOfBrowser(_searchedTemplates.Count);
                }
                yield return null;
                if (designList.Count > 0)
                {
                    for (int i = 0; i < designList.Count; i++)
                    {
                        // Positions not currently held by a wrapped child are skipped.
                        // ObjectWrapped fills them from the cache when they scroll into view.
                        BrowserItemClick browserItem = GetBrowserItemByIndex(startIndex + i);
                        if (browserItem == null)
                        {
                            continue;
                        }
                        DesignInfo design = designList[i];
                        // A null placeholder leaves the item as it is.
                        if (design != null)
                        {
                            browserItem.gameObject.SetActive(true);
                            browserItem.SetDesignInfo(design);
                            browserItem.RefreshDesignInfo();

                            // A cached thumbnail is shown at once. Otherwise a download is
                            // started, but only when there is a URL and an internet connection.
                            if (design.GetThumbnailSnapshot() != null)
                            {
                                browserItem.OnImageReceived();
                            }
                            else if (design.GetThumbnailSnapshot() == null && design.thumbnailUrl != "" && SocialManager.IsConnectedToInternet)
                            {
                                StartCoroutine(SocialManager.Instance.GetCoverPicture(design, true, true, browserItem.gameObject, "", _childIndex));
                            }
                        }
                    }
                    // if we have less than a column - disable the remaning objects
                    if (designList.Count < wrapContent.columnCount)
                    {
                        // For example, with 4 columns and one result at startIndex 0, the items at
                        // realIndex 1 to 3 are hidden.
                        int missingChallenges = wrapContent.columnCount - designList.Count;
                        for (int i = 0; i < missingChallenges; i++)
                        {
                            BrowserItemClick browserItem = GetBrowserItemByIndex(startIndex + designList.Count + i);
                            if (browserItem == null)
                            {
                                continue;
                            }
                            browserItem.gameObject.SetActive(false);
                        }
                    }
                }

                if (startIndex == 0)
                {
                    // A first page scrolls the grid back to the top.
                    gridPanel.GetComponent<UIScrollView>().ResetPosition();
                    gridPanel.GetComponent<UIScrollView>().ResetPosition();
                }
            }
            FinishChangingTheBrowser(designList.Count > 0 || startIndex > 0);
            yield return null;
        }

        /// <summary>
        /// Sets a challenge browse object's picture in three ways: from a cached design snapshot,
        /// from a downloaded thumbnail, or as the "no image" object when there is no URL or the
        /// download gives null.
        /// </summary>
        private IEnumerator SetBrowseObjectDesignImage(ChallengeBrowseObject browseObject, Challenge challenge)
        {
            if (challenge.topDesignThumbUrl != string.Empty)
            {
                DesignInfo design = DesignManager.Instance.GetDesign(challenge.UserDesignUID);
                if (design != null && design.snapshotThumbnail != null)
                {
                    browseObject.designTex.mainTexture = design.snapshotThumbnail;
                    browseObject.designLoading.SetActive(false);
                }
                else
                {
                    browseObject.designLoading.SetActive(true);
                    string location = challenge.topDesignThumbUrl;
                    // After the query completes, the texture is read from m_dRequestedTextures
                    // under the URL, and that entry is removed.
                    yield return SocialManager.Instance.LoadTexturePerformQuery(location, "", 2, false, "");
                    Texture2D thumbnail = SocialManager.Instance.m_dRequestedTextures[location];
                    SocialManager.Instance.m_dRequestedTextures.Remove(location);
                    if (thumbnail != null)
                    {
                        browseObject.designTex.mainTexture = thumbnail;
                        browseObject.designLoading.SetActive(false);
                    }
                    else
                    {
                        browseObject.designLoading.SetActive(false);
                        browseObject.noDesignImageObject.SetActive(true);
                    }
                }
            }
            else
            {
                browseObject.designLoading.SetActive(false);
                browseObject.noDesignImageObject.SetActive(true);
            }
        }

        void FinishChangingTheBrowser(bool browserItemsExist)
        {
        }

        /// <summary>
        /// Linear scan over the children by realIndex, returning null when no child matches. Every
        /// child must carry a BrowserItemClick.
        /// </summary>
        public BrowserItemClick GetBrowserItemByIndex(int index)
        {
            foreach (Transform child in wrapContent.transform)
            {
                if (child.GetComponent<BrowserItemClick>().realIndex == index)
                {
                    return child.GetComponent<BrowserItemClick>();
                }
            }
            return null;
        }

        /// <summary>
        /// Sets the wrap content's row limit from the item count. A repeated count is ignored. For
        /// example, 13 items in 4 columns give maxIndex 3 through integer division, and the result
        /// is never less than 1.
        /// </summary>
        private void SetEndOfBrowser(int totalTemplates)
        {
            if (totalTemplates == _completeItemCount)
            {
                return;
            }

            int maxIndex = totalTemplates / wrapContent.columnCount;
            if (maxIndex <= 0)
            {
                maxIndex = 1;
            }
            wrapContent.maxIndex = maxIndex;
            _completeItemCount = totalTemplates;

            // getting index of current last item
            int currentEndIndex = _currentEndIndex / wrapContent.columnCount;

            // if current last item index is bigger that max index item we need to fix ui dragging
            if (currentEndIndex > maxIndex)
            {
                // The window reaches past the last row. Momentum is stopped, children beyond the
                // total are hidden and the content minimum is pulled back, so dragging stops at
                // the end.
                gridPanel.GetComponent<UIScrollView>().currentMomentum = Vector3.zero;
                foreach (Transform child in wrapContent.transform)
                {
                    if (child.GetComponent<BrowserItemClick>().realIndex >= totalTemplates)
                    {
                        child.gameObject.SetActive(false);
                    }
                }
                wrapContent.minContent.y = -maxIndex * wrapContent.itemSize + 620;
            }
            else
            {
                foreach (Transform child in wrapContent.transform)
                {
                    // This branch reads ChallengeBrowseObject rather than BrowserItemClick, so
                    // each child must carry that component too.
                    if (child.GetComponent<ChallengeBrowseObject>().realIndex >= totalTemplates)
                    {
                        child.gameObject.SetActive(false);
                    }
                }
            }
        }
        /// <summary>
        /// Runs when the wrap content recycles a child. It turns the child's row and column into a
        /// content index, clears the child and fills it from the cache. Unless a gallery change is
        /// in progress, it can also move the window and request the next page.
        /// </summary>
        private void ObjectWrapped(GameObject browserObject, int index, int realIndex, bool changingGallery, bool down)
        {
            if (browserObject == null || wrapContent == null)
            {
                Debug.LogError("ObjectWrapped with null galleryObject " + browserObject + " or wrapContent " + wrapContent);
                return;
            }

            // rowNumber if browser grid has multiple rows
            var rowNumber = index % wrapContent.columnCount;
            //-realIndex * wrapContent.columnCount -  to get corrent challengeIndex according to current search
            _childIndex = -realIndex * wrapContent.columnCount + rowNumber;
            var browserItem = browserObject.GetComponent<BrowserItemClick>();
            if (browserItem == null)
            {
                Debug.LogError("ChallengeObjectWrapped with null browserItem");
                return;
            }
            browserItem.realIndex = _childIndex;
            browserItem.Clear();
            if (changingGallery)
            {
                return;
            }
            var setObjectData = false;
            // if user is changing the gallery we need to hide thumbails until server returns the correct values
            List<DesignInfo> listTemplate = _searchedTemplates;
            if (listTemplate == null)
            {
                Debug.LogWarning("listTemplate is null in ChallengeObjectWrapped - aborting");
                return;
            }
            // The loop below reads from a copy, not from the live cache.
            List<DesignInfo> sortedList = new List<DesignInfo>(listTemplate);
            if (sortedList == null)
            {
                Debug.LogWarning("SortedList is null in ChallengeObjectWrapped - aborting");
                return;
            }
            if (!_currentlyResettingBrowser)
            {
                // A negative index or one beyond the cache leaves setObjectData false, which can
                // trigger a fetch or hide the item below.
                if (_childIndex >= 0 && _childIndex < sortedList.Count)
                {
                    if (_childIndex >= sortedList.Count)
                    {
                        Debug.LogWarning("Sorted list doesn't match list template - child index - " + _childIndex + " list has " + sortedList.Count);
                    }
                    else
                    {
                        var design = sortedList[_childIndex];
                        if (design != null)
                        {
                            if (!browserItem.gameObject.activeSelf)
                            {
                                browserItem.gameObject.SetActive(true);
                            }
                            browserItem.SetDesignInfo(design);
                            browserItem.RefreshDesignInfo();

                            if (design.GetThumbnailSnapshot() != null)
                            {
                                browserItem.OnImageReceived();
                            }
                            else if (design.GetThumbnailSnapshot() == null && design.thumbnailUrl != "" && SocialManager.IsConnectedToInternet)
                            {
                                StartCoroutine(SocialManager.Instance.GetCoverPicture(design, true, true, browserItem.gameObject, "", _childIndex));
                            }
                            setObjectData = true;
                        }
                        else
                        {
                            Debug.LogWarning("Trying to set challenge object with null challenge in searchedList (probably filled with null because we received later results first)");
                            // Logs every null slot so that gaps left by out-of-order pages can be
                            // seen.
                            for (int i = 0; i < sortedList.Count; i++)
                            {
                                if (sortedList[i] == null)
                                {
                                    Debug.LogWarning("idx " + i + " - is null");
                                }
                            }
                        }
                    }
                }
            }
            // At each page boundary the window moves by one row. For example, with 4 columns,
            // _searchLimit 12 and a window of 0..12, child 12 gives rows 12..15. Since 15 > 12,
            // the window becomes 4..15.
            if (_childIndex % _searchLimit == 0)
            {
                var startIndex = -realIndex * wrapContent.columnCount;
                var endIndex = startIndex + wrapContent.columnCount - 1;
                if (startIndex < _currentStartIndex)
                {
                    _currentStartIndex = startIndex;
                    _currentEndIndex -= wrapContent.columnCount;
                }
                else if (endIndex > _currentEndIndex)
                {
                    _currentEndIndex = endIndex;
                    _currentStartIndex += wrapContent.columnCount;
                }
            }

            if (!_currentlyResettingBrowser)
            {
                // An empty slot at a boundary, while online and before the known end, triggers a
                // fetch. The method then returns so this child is not hidden.
                if (_childIndex % _searchLimit == 0 && SocialManager.Instance.m_bIsConnectedToInternet && !setObjectData)
                {
                    if (_childIndex < _completeItemCount || _completeItemCount == -1)
                    {
                        // Offset of the first index in the window's last row. In the example
                        // above, 15 - 4 + 1 = 12.
                        var offset = _currentEndIndex - wrapContent.columnCount + 1;
                        SearchTemplates
                        (
                            _selectedScope,
                            _selectedSort,
                            _selectedStatus,
                            offset
                        );
                        return;
                    }
                }
                // Empty slots at or beyond the last known item are hidden.
                if (!setObjectData && _completeItemCount != -1 && _childIndex >= (_completeItemCount - 1))
                {
                    browserItem.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Starts a server query for templates. The search type depends on the module. The cache is
        /// cleared first when the type or any setting changes, or when forced.
        /// </summary>
        public void SearchTemplates(string scope, string sort, string status, int offset, bool forceNewSearch = false)
        {
            string searchType = "";
            if(ChallengeBrowser.Instance.GetCurrentModule() == EnuDesignType.Shaper)
            {
                searchType = "_challenge1977";
            }
            else
            {
                searchType = "_challenge1978";
            }

            // The non-short-circuit | evaluates both sides, but the result is the same as with ||.
            if ((scope != _selectedScope || sort != _selectedSort || status != _selectedStatus || searchType != _previousSearchInput) | forceNewSearch)
            {
                ClearTemplates();
            }

            isSearchRequestRunning = true;
            _selectedScope = scope;
            _selectedSort = sort;
            _selectedStatus = status;
            _previousSearchInput = searchType;

            // The "mine" scope limits results to the current user's ID, and -1 is passed for every
            // other scope.
            int searchUserIDs = (scope == "mine" ? SocialManager.Instance.m_nUserID : -1);
            int queryLimit;

            // Any query sent while the window still starts at 0, including the first query after a
            // clear, asks for 12 items. Later queries ask for one row.
            if (_currentStartIndex == 0)
            {
                queryLimit = 12;
            }
            else
            {
                queryLimit = wrapContent.columnCount;
            }

            SocialManager.Instance.GetMatchingLevels
            (
                searchType,
                -1,
                -1,
                false,
                searchUserIDs,
                false,
                queryLimit,
                offset,
                "hot",
                "desc",
                scope,
                false,
                false,
                HandleSocialEvents.Instance.gameObject,
                "template"
            );
        }

        public void CloseButtonPopups()
        {
            scopeButtonPopup.Close();
            sortButtonPopup.Close();
            statusButtonPopup.Close();
        }

        /// <summary>
        /// Resets the cache and window for a new search and puts the template entry at index 0.
        /// Because of that entry, the first page's results begin at index 1.
        /// </summary>
        private void ClearTemplates()
        {
            _searchedTemplates.Clear();
            _currentStartIndex = 0;
            _currentEndIndex = 12;
            _globalMissedChallengesCount = 0;
            wrapContent.ResetChildPositions(true, false);
            // A large row limit applies until SetEndOfBrowser replaces it with one based on the
            // result count.
            wrapContent.maxIndex = 500;
            _completeItemCount = -1;
            foreach (Transform child in wrapContent.transform)
            {
                child.GetComponent<BrowserItemClick>().Clear();
            }
            // The template entry is taken from ChallengeBrowser. It is created once as a "Custom"
            // placeholder and stored there, so later clears reuse the same object.
            DesignInfo templateDesignInfo = ChallengeBrowser.Instance.GetTemplateDesign();
            if (templateDesignInfo == null)
            {
                templateDesignInfo = new DesignInfo();
                templateDesignInfo.globalUID = "00000000-0000-0000-0000-000000000000";
                templateDesignInfo.snapshotUrl = "atlas://Button New";
                templateDesignInfo.thumbnailUrl = "atlas://Button New";
                templateDesignInfo.title = "Custom";
                ChallengeBrowser.Instance.SetTemplateDesign(templateDesignInfo);
            }
            _searchedTemplates.Add(templateDesignInfo);
        }

        /// <summary>
        /// Matches on the same reference or on equal globalUID when both are non-null. A null
        /// design matches a null entry already in the list.
        /// </summary>
        public bool ListContains(List<DesignInfo> myList, DesignInfo design)
        {
            foreach (DesignInfo _design in myList)
            {
                if (_design == design || (_design != null && design != null && _design.globalUID == design.globalUID))
                {
                    return true;
                }
            }
            return false;
        }

        public void CloseButtonPressed()
        {
            // Only hides the panel. The cached results and window are kept.
            browserPanel.SetActive(false);
        }

        public void SelectChallenge(Challenge challenge)
        {
        }

        public void LoggedOut()
        {
        }
    }
}

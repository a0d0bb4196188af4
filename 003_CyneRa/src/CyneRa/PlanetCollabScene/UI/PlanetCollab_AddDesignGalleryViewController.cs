/*
 * Fills a looping grid with the designs the player may place, read from the blackboard, and
 * filters that grid by search text. A controller-information event may carry a grid, which
 * triggers a rebuild ordered newest first by creationDate, or search text, or both. _designList
 * holds the full ordered list, while _tempDesignList and mTotalDataCount describe the subset
 * currently shown. The item callback uses that count to bound its index.
 */
using Custom.PriorityEventService;
using CyneRa.Legacy;
using SuperScrollView;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.UI
{
    public class PlanetCollab_AddDesignGalleryViewController : PlanetCollab_BaseViewUIController
    {
        #region Inspector
        /// <summary>
        /// Replaced by the grid passed in the event data before each rebuild.
        /// </summary>
        [SerializeField] private LoopGridView mLoopGridView;
        [SerializeField] private DataBlackboard _externalDataBlackboard;
        #endregion

        #region Runtime

        /// <summary>
        /// Full list of placeable designs, newest first.
        /// </summary>
        private List<DesignInfo> _designList = new List<DesignInfo>();
        /// <summary>
        /// Designs currently shown. It is the same list object as _designList after a rebuild,
        /// until a filter replaces it with a new list.
        /// </summary>
        private List<DesignInfo> _tempDesignList = new List<DesignInfo>();
        #endregion

        /// <summary>
        /// Count of the shown designs; every filter updates it before telling the grid the new
        /// count.
        /// </summary>
        private int mTotalDataCount;

        public EnuDesignType DesignType = EnuDesignType.Shaper;
        private Dictionary<string, DesignInfo> _designOrderDict;

        /// <summary>
        /// Both bounds are exclusive, so the defaults keep challenge types 0 through 99. They are
        /// used together with DesignType in UpdateFilterType.
        /// </summary>
        [Tooltip("filter the challengeType between a given range -> ChallengeTypeLowerBound <  challengeType < ChallengeTypeUpperBound")]
        public int ChallengeTypeLowerBound = -1;
        public int ChallengeTypeUpperBound = 100;


        private void InitListeners(bool isAdd)
        {
            _localEventNotifier.OnEventNotified -= OnUIControllerEventNotified;

            if (isAdd)
                _localEventNotifier.OnEventNotified += OnUIControllerEventNotified;
        }

        private void Start()
        {  
            InitListeners(true);
        }

        private void OnDestroy()
        {
            InitListeners(false);
        }

        private void OnUIControllerEventNotified(string eventName, object eventData)
        {
            if (string.IsNullOrEmpty(eventName))
                return;

            switch (eventName)
            {
                case "PlanetCollab_UpdateControllerInfomation":
                    UpdateUIController((CustomEventData)eventData);
                    break;
            }
        }

        private void UpdateUIController(CustomEventData eventData)
        {
            // The grid is handled before the search text, so an event carrying both rebuilds first
            // and then filters the fresh list.
            if(eventData != null && eventData.GenericData != null)
            {
                mLoopGridView = (LoopGridView)eventData.GenericData;
                InitUIController();
            }

            if (eventData != null && eventData.CustomStringData != null)
            {
                StartCoroutine(UpdateScrollViewResult(eventData.CustomStringData));
            }
        }

        private void InitUIController()
        {
            if(!_externalDataBlackboard.TryGetData("PlanetCollab_PlayerAllowPlaceDesignDict", out object designOrderDictData))
            {
                Debug.LogError("[AddDesignGalleryViewController]: Design Ordered Dict not found...");
                return;
            }

            _designOrderDict =  (Dictionary<string, DesignInfo>)designOrderDictData;
            // Sorted newest first by creationDate. OrderByDescending is stable, so designs with
            // equal dates keep the dictionary's enumeration order.
            var orderedDesignDict = _designOrderDict.OrderByDescending(x => x.Value.creationDate).ToList();

            _designList.Clear();
            for (int i = 0; i < orderedDesignDict.Count; i++)
            {
                // The list is cleared first, so a second init does not add the designs again.
                _designList.Add(orderedDesignDict[i].Value);
            }
            mTotalDataCount = _designList.Count;

            _tempDesignList = _designList;
            // The grid asks OnGetItemByRowColumn for each visible cell, using the count set just
            // above.
            mLoopGridView.InitGridView(mTotalDataCount, OnGetItemByRowColumn);
        }

        private LoopGridViewItem OnGetItemByRowColumn(LoopGridView gridView, int index, int row, int column)
        {
            // Indexes outside the shown subset, and null entries, yield no item.
            if (index < 0 || index >= mTotalDataCount)
            {
                return null;
            }

            DesignInfo designInfo = _tempDesignList[index];

            if (designInfo == null)
            {
                return null;
            }

            // Items are taken from the grid's pool by the prefab name, and that prefab must carry
            // a DesignScrollViewObjectFSM component.
            LoopGridViewItem item = gridView.NewListViewItem("DesignScrollViewObjectFSM");
            DesignScrollViewObjectFSM itemScript = item.GetComponent<DesignScrollViewObjectFSM>();

            if (item.IsInitHandlerCalled == false)
            {
                item.IsInitHandlerCalled = true;
            }

            itemScript.UpdateScrollViewObject(designInfo);
            return item;
        }

        IEnumerator UpdateScrollViewResult(string textInput)
        {
            if (_designList.Count == 0)
                yield break;

            // Null, empty or whitespace-only input leaves no pattern, so every design matches and
            // the full list is shown again.
            var trimmed = string.IsNullOrWhiteSpace(textInput) ? null : textInput.Trim();

            Regex rgx = null;

            if (!string.IsNullOrEmpty(trimmed))
            {
                // The input is escaped, so it matches literally as a case-insensitive substring.
                // For example, "my (a" matches "My (A) planet".
                var pattern = Regex.Escape(trimmed);
                rgx = new Regex(pattern, RegexOptions.IgnoreCase);
            }

            _tempDesignList = _designList.Where(
                                    s =>
                                {
                                    // The title falls back to linkedTitle and then to "Untitled
                                    // Design", so searching "untitled" finds designs that have
                                    // neither title.
                                    var title = !string.IsNullOrEmpty(s.title)
                                                    ? s.title
                                                    : !string.IsNullOrEmpty(s.linkedTitle)
                                                        ? s.linkedTitle
                                                        : "Untitled Design";
                                    return rgx == null || rgx.IsMatch(title);
                                }).ToList();
            mTotalDataCount = _tempDesignList.Count;
            // Shown items are cleared first, and the new count is applied one frame later with the
            // scroll position reset to the start.
            mLoopGridView.ClearAllShownItems();

            yield return null;               // Wait for a frame to allow the pool to clean up the first group of scroll items
            mLoopGridView.SetListItemCount(mTotalDataCount, bResetPos: true);
        }

        void UpdateFilterType()
        {
            _tempDesignList.Clear();

            if (_designList.Count == 0)
                return;

            // Keeps designs of the chosen DesignType whose challengeType lies strictly between the
            // two bounds. With the defaults -1 and 100, types 0 through 99 pass.
            _tempDesignList = _designList.Where(s => s.challengeType > ChallengeTypeLowerBound && s.challengeType < ChallengeTypeUpperBound && s.designType == DesignType).ToList();
            mTotalDataCount = _tempDesignList.Count;
            mLoopGridView.SetListItemCount(mTotalDataCount, bResetPos: true);
        }
    }
}

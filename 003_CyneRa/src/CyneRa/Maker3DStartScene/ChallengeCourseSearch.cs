/*
 * Searches challenge courses by title against a locally cached list. On enable it requests a page
 * of the user's challenge paths and hooks the input's change event. HandleReplies turns the reply
 * into ChallengePathData, stores it as the cache and pushes it to the scroller. Each input change
 * then trims the text, toggles the clear button and restarts a coroutine that filters the cache by
 * title and refills the scroller. On disable the hook is removed before the input is reset, so
 * clearing the text does not start one more search.
 */
using CyneRa.Legacy;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace CyneRa.Maker3DStartScene
{
    public class ChallengeCourseSearch : MonoBehaviour,IMessageReplyHandler
    {
        [SerializeField] private UIInput _challengeCourseSearchInput;
        [SerializeField] private UIButton _challengeCourseSearchButton;
        [SerializeField] private UIButton _clearChallengeCourseSearchButton;
        private string _challengeCourseSearchInputWord;
        /// <summary>
        /// Each reply replaces this list entirely, and the local filter searches only this list.
        /// </summary>
        private List<ChallengePathData> _saveChallengeCourseResults = new List<ChallengePathData>();
        /// <summary>
        /// Requests one page of 20 paths from offset 0; _startidx is the scroller index used when a
        /// reply has no startIdx.
        /// </summary>
        private const int _limit = 20;
        private const int _offset = 0;
        private const int _startidx = 0;
        private Coroutine _changeInputTextCoroutine;
        private EventDelegate _saveChallengeCourseSearchEventDelegate;

        public void GetChallengeCourseSearchResult()
        {
            if (!SocialManager.Instance.m_bIsConnectedToInternet) return;
            if (!_challengeCourseSearchInput.isActiveAndEnabled) return;

            _challengeCourseSearchInputWord = _challengeCourseSearchInput.value.Trim();
            _clearChallengeCourseSearchButton.gameObject.SetActive(_challengeCourseSearchInputWord != string.Empty);
            // Restarting cancels a pending run, so fast typing ends with only the last query's
            // results.
            if(_changeInputTextCoroutine != null) StopCoroutine(_changeInputTextCoroutine);
            _changeInputTextCoroutine = StartCoroutine(GetChallengeCourseSearchResultLocally());
        }

        private void OnEnable()
        {
            CacheChallengeCourseData();
            _saveChallengeCourseSearchEventDelegate = new EventDelegate(GetChallengeCourseSearchResult);
            _challengeCourseSearchInput.onChange.Add(_saveChallengeCourseSearchEventDelegate);
        }

        private void OnDisable()
        {
            // Removing the delegate before Reset keeps the empty value that Reset writes from
            // starting another search.
            _challengeCourseSearchInput.onChange.Remove(_saveChallengeCourseSearchEventDelegate);
            _saveChallengeCourseSearchEventDelegate = null;
            Reset();
        }

        public void HandleReplies(Dictionary<string, object> aData)
        {
            // startIdx arrives as a string, e.g. "20" gives 20; without it, results go in at index
            // 0.
            int startidx = aData.ContainsKey("startIdx")
                ? int.Parse((string)aData["startIdx"])
                : _startidx;

            // A nonzero result counts as success; zero still sends an empty list so the scroller
            // updates.
            if ((int)aData["result"] != 0)
            {
                List<ChallengePathData> searchResultList = new List<ChallengePathData>();
                if (aData.ContainsKey("paths") && aData["paths"] != null && aData["paths"] is Dictionary<string, object>[])
                {
                    foreach (Dictionary<string, object> pathData in aData["paths"] as Dictionary<string, object>[])
                    {
                        var path = ChallengeManager.Instance.path.ParseChallengePathData(pathData);
                        searchResultList.Add(path);
                    }
                }
                if (aData.ContainsKey("locked_paths") && aData["locked_paths"] != null && aData["locked_paths"] is Dictionary<string, object>[])
                {
                    foreach (Dictionary<string, object> lockedPath in aData["locked_paths"] as Dictionary<string, object>[])
                    {
                        // Locked paths only fill the room left under the scroller's search limit,
                        // while unlocked ones are not capped: a limit of 20 with 15 unlocked paths
                        // admits 5 locked ones.
                        if (searchResultList.Count() >= ChallengeManager.Instance.challengePathScroller.GetSearchLimit()) break;
                        var path = ChallengeManager.Instance.path.ParseChallengePathData(lockedPath);
                        path.isLocked = true;
                        searchResultList.Add(path);
                    }
                }

                _saveChallengeCourseResults = searchResultList;
                List<ISearchable> isbs = searchResultList.ConvertAll(x => (ISearchable)x);
                ChallengeManager.Instance.challengePathScroller.AddSearchResults(isbs, startidx);
            }
            else
            {
                ChallengeManager.Instance.challengePathScroller.AddSearchResults(new List<ISearchable>(), startidx);
            }
        }

        private void Reset()
        {
            _challengeCourseSearchInput.value = string.Empty;
            _challengeCourseSearchInputWord = string.Empty;
            _clearChallengeCourseSearchButton.gameObject.SetActive(false);
        }

        public void ClearSearchButtonPressed()
        {
            Reset();
        }

        private IEnumerator GetChallengeCourseSearchResultLocally()
        {
            ChallengeManager.Instance.challengePathScroller.Clear();
            // Regex.Escape makes the query literal and IgnoreCase ignores letter case, so "sky"
            // finds "Blue Sky Run" and a typed "." matches only a dot.
            Regex reg = new Regex(Regex.Escape(_challengeCourseSearchInputWord), RegexOptions.IgnoreCase);
            List<ChallengePathData> searchResults = new List<ChallengePathData>();
            foreach (var saveChallengeCourseResult in _saveChallengeCourseResults)
            {
                if (reg.Match(saveChallengeCourseResult.title).Success)
                {
                    searchResults.Add(saveChallengeCourseResult);
                }
            }
            List<ISearchable> isbs = searchResults.ConvertAll(x => (ISearchable)x);
            List<ISearchable> isbsForEmptyInputText = _saveChallengeCourseResults.ConvertAll(x => (ISearchable)x);
            // The scroller is cleared at once and filled after 0.1 s; a restart in between cancels
            // this run.
            yield return new WaitForSeconds(0.1f);
            if (_challengeCourseSearchInputWord == string.Empty)
            {
                ChallengeManager.Instance.challengePathScroller.AddSearchResults(isbsForEmptyInputText, 0);
            }
            else
            {
                ChallengeManager.Instance.challengePathScroller.AddSearchResults(isbs, 0);
            }
        }

        private void CacheChallengeCourseData()
        {
            // Passes this GameObject as the receiver of the reply; this component implements
            // IMessageReplyHandler.
            SocialManager.Instance.GetChallengePathsForUser(_limit, _offset, gameObject);
        }
    }
}

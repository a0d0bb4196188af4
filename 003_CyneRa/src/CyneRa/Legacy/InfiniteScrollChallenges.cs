/*
 * Drives challenge gallery searches for a scroll list. It turns scope, sort, status, search text
 * and an author filter into a SocialManager.SearchCustomChallenges request, and HandleSocialEvents
 * is the object passed to receive the results. The last scope, sort, status, search text and
 * author id are kept between calls. When any of them differs from the previous search, or a forced
 * search is asked for, the list is cleared so results start fresh instead of being appended. The
 * sort, scope and status handlers search only when their value actually changes, and
 * UpdateShareCount patches a shown item's share label in place.
 */
using ArabicSupport;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class InfiniteScrollChallenges : InfiniteScroll 
    {
		/// <summary>
		/// Chooses the branch in Search: video and advanced ignore the text box and author, while
		/// every other type reads them, with none falling back to the active game's challenge type.
		/// </summary>
		public Challenge.ChallengeType challengeType;
		/// <summary>
		/// 'new' hides the inherited tag member; this string is the last argument of every
		/// SearchCustomChallenges call made here.
		/// </summary>
		public new string tag = "";

		public void SearchSubmit()
		{
			Search();
		}

		public override void Search()
		{
			// Offset 0 with forceNewSearch true, so the list is always cleared and refilled from
			// the start.
			Search(_selectedScope, _selectedSort, _selectedStatus, 0, true);
		}

		public override void Search(string scope, string sort, string status, int offset, bool forceNewSearch = false, int authorId = -1)
		{
			if (challengeType == Challenge.ChallengeType.video || challengeType == Challenge.ChallengeType.advanced)
			{
				// The comparison has to run before the fields below are overwritten; without the
				// clear, a changed filter would add its results after those of the old filter.
				if (scope != _selectedScope || sort != _selectedSort || status != _selectedStatus || _previousAuthorId != authorId || forceNewSearch)
				{
					Clear();
				}

				_selectedScope = scope;
				_selectedSort = sort;
				_selectedStatus = status;
				_previousAuthorId = authorId;

				noResultsObject.SetActive(false);
				// Sends an empty search term and author -1, with the current child count of
				// wrapContent as the third argument.
				SocialManager.Instance.SearchCustomChallenges("", -1, wrapContent.transform.childCount, challengeType, offset, 
					sort, scope, status, false, GetCurrentSearchOptions(), HandleSocialEvents.Instance.gameObject, tag);
			}
			else
			{
				string searchTerm = searchInput.value.Trim();

				// When the text holds Arabic characters, the input's text from before fixes is
				// sent instead of the displayed value.
				if (ArabicFixer.HasArabicCharacters(searchTerm) && searchInput.GetComponent<SL_NGUIInput>() != null)
				{
					searchTerm = searchInput.GetComponent<SL_NGUIInput>().textBeforeFixes;
				}

				// An explicit author id wins over typed text, so an author search is never
				// narrowed by the box.
				if (authorId != -1)
				{
					searchTerm = string.Empty;
				}

				// With no author given, the "mine" scope searches by the user's own id: for a user
				// id of 42, scope "mine" sends 42 and any other scope sends -1.
				if (authorId == -1)
				{
					authorId = scope == "mine" ? SocialManager.Instance.m_nUserID : -1;
				}

				if (scope != _selectedScope || sort != _selectedSort || status != _selectedStatus || searchTerm != _previousSearchInput || _previousAuthorId != authorId || forceNewSearch)
				{
					Clear();
				}

				noResultsObject.SetActive(false);
				_selectedScope = scope;
				_selectedSort = sort;
				_selectedStatus = status;
				_previousSearchInput = searchTerm;
				_previousAuthorId = authorId;
				// The clear button shows for typed text or for an author other than the current
				// user, so the "mine" scope alone leaves it hidden.
				searchClearButton.gameObject.SetActive(searchTerm.Trim() != string.Empty || (authorId != -1 && authorId != SocialManager.Instance.m_nUserID));
				DesignManager.Instance.previousGallery = null;
				Challenge.ChallengeType searchType = challengeType == Challenge.ChallengeType.none
					? GameMaker.Instance.ActiveGame.challengeType
					: challengeType;
				SocialManager.Instance.SearchCustomChallenges(searchTerm, authorId, wrapContent.transform.childCount, searchType,
					offset, sort, scope, status, false, GetCurrentSearchOptions(), HandleSocialEvents.Instance.gameObject, tag);
			}
		}

	    public void OnSortButtonClicked(string sort)
	    {
		    if (sort != _selectedSort)
		    {
			    // Only text starting with "@" is wiped on a sort change; other text stays and the
			    // text branch of Search applies it to the new sort.
			    if (searchInput.value != string.Empty && searchInput.value.StartsWith("@"))
			    {
				    searchInput.value = string.Empty;
			    }

			    // Not forced, but the changed sort makes Search clear the list anyway.
			    Search(_selectedScope, sort, _selectedStatus, 0);
		    }
	    }

	    public void OnScopeButtonClicked(string scope)
	    {
		    if (scope != _selectedScope)
		    {
				if(searchInput.value != string.Empty && searchInput.value.StartsWith("@"))
			    {
				    searchInput.value = string.Empty;
			    }
				
				Search(scope, _selectedSort, _selectedStatus, 0);
			}
		}
		
		public void OnStatusButtonClicked(string status)
		{
			if (status != _selectedStatus)
			{
				if(searchInput.value != string.Empty && searchInput.value.StartsWith("@"))
				{
					searchInput.value = string.Empty;
				}

				Search(_selectedScope, _selectedSort, status, 0);
			}
		}

		public void ClearSearchButtonPressed()
		{
			searchInput.value = string.Empty;
			Search();
		}

	    /// <summary>
	    /// Sets the filters without searching or clearing; a later Search with these same values
	    /// clears only when forced.
	    /// </summary>
	    public void SetScopes(string scope, string sort, string status)
	    {
		    _selectedScope = scope;
		    _selectedSort = sort;
		    _selectedStatus = status;
	    }

	    public void SearchIfEmpty()
	    {
			// Searches only while nothing has been searched yet, so showing a filled list again
			// keeps its items.
			if(_searched.Count == 0)
			{
				Search();
			}
	    }

	    /// <summary>
	    /// Stops at the first shown item with the matching id; only the maze and custom types are
	    /// handled, and other types change nothing.
	    /// </summary>
	    public void UpdateShareCount(int challengeId, int amt)
		{
			foreach(var wrapObject in _wrapObjects)
			{
				if(challengeType == Challenge.ChallengeType.maze)
				{
					GameBrowseObject gObj = wrapObject as GameBrowseObject;
					if(gObj.ChallengeId == challengeId)
					{
						gObj.sharesLabel.text = amt.ToString();
						break;
					}
				}
				else if(challengeType == Challenge.ChallengeType.custom)
				{
					ChallengeBrowseObject cObj = wrapObject as ChallengeBrowseObject;
					if(cObj.ChallengeId == challengeId)
					{
						cObj.sharesLabel.text = amt.ToString();
						break;
					}
				}
			}
		}
	}
}

using UnityEngine;
using DataModel;

/// <summary>
/// The InfiniteScrollChallengePath class is a variant of the InfiniteScroll class which deals with the loading and management of User Challenge Paths
/// </summary>
namespace CyneRa.Legacy
{
	/// <summary>
	/// Gallery of the user's challenge paths; each page fetches as many items as there are wrap
	/// cells.
	/// </summary>
	public class InfiniteScrollChallengePath : InfiniteScroll
	{
		public void SearchSubmit()
		{
			Search();
		}

		public override void Search()
		{
			Search(_selectedScope, _selectedSort, _selectedStatus, 0, forceNewSearch: true);
		}
		
		public override void Search(string scope, string sort, string status, int offset, bool forceNewSearch = false, int authorId = -1)
		{
			// A change of filter, author or an explicit force starts over from an empty list;
			// otherwise new pages are added on.
			if ((scope != _selectedScope
			    || sort != _selectedSort
			    || status != _selectedStatus
			    || _previousAuthorId != authorId)
			    || forceNewSearch)
			{
				Clear();
			}

			noResultsObject.SetActive(false);
			
			// Results come back through HandleSocialEvents, not as a return value here.
			SocialManager.Instance.GetChallengePathsForUser(wrapContent.transform.childCount, offset, HandleSocialEvents.Instance.gameObject);
		}

		public void SearchIfEmpty()
		{
			// Only runs a search when nothing has been loaded yet.
			if (_searched.Count == 0)
			{
				Search();
			}
		}

		public int GetSearchLimit()
		{
			return _searchLimit;
		}
    }
}

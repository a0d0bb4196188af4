/*
 * Comment-list scroll whose search only records the scope, readable through GetDesignUID, and
 * toggles the offline, no-results and loading displays; a forced search while online hides the
 * current items and shows the loader.
 */
using UnityEngine;

namespace CyneRa.Legacy
{
    public class InfiniteScrollComments : InfiniteScroll 
    {
		public string GetDesignUID => _selectedScope;

		public override void Search()
		{
			Search(_selectedScope, _selectedSort, _selectedStatus, 0, true);
		}

		public override void Search(string scope, string sort, string status, int offset, bool forceNewSearch = false, int authorId = -1)
		{
			_selectedScope = scope;
			noResultsObject.SetActive(false);
			if(SocialManager.Instance.m_bIsConnectedToInternet == true)
			{
				SetOfflineDisplay(false);
				if(forceNewSearch)
				{
					HideWrapObjects();
					loadingIndicator.SetActive(true);
				}
			}
			else
			{
				SetOfflineDisplay(true);
			}
		}
    }
}

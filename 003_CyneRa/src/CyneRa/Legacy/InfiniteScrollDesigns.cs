/*
 * Lists the user's owned Shaper designs, filtered on the device with no server request. Each
 * search clears the list and gets owned designs from DesignManager in the selected sort. It keeps
 * Shaper designs whose title contains the search text, ignoring case, and adds them in one batch.
 * The scope acts as a type filter, set to "All" on Awake and Reset. Close hides the overlay and
 * root, runs the callback from SetOnClose, then destroys root.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CyneRa.Legacy
{
    public class InfiniteScrollDesigns : InfiniteScroll 
    {
		public GameObject root;
		public override void Awake ()
		{
			base.Awake();
			_selectedScope = "All";
		}

		UnityEngine.Events.UnityAction _onClose;

		public void SetOnClose(UnityEngine.Events.UnityAction onClose) {
			_onClose = onClose;
		}

		public void SearchSubmit()
		{
			Search();
		}

		public override void Search()
		{
			Search(_selectedScope, _selectedSort, _selectedStatus, 0, true);
		}

		public override void Search(string scope, string sort, string status, int offset, bool forceNewSearch = false, int authorId = -1)
		{
			Debug.LogFormat("InfiniteScrollDesigns.Search({0}, {1}", scope, offset);
			noResultsObject.SetActive(false);
			Clear();
			HideWrapObjects();
			loadingIndicator.SetActive(true);
			// The gallery type is set to the chosen filter ("All" by default) while the filter runs
			// and put back afterwards, so the owned-design filter doesn't apply the gallery's type.
			string selectedType = GallerySearch.Instance.CurrentSelectedType;
			GallerySearch.Instance.CurrentSelectedType = scope;

			// The scope reaches this filter only through CurrentSelectedType set above.
			List<DesignInfo> designInfos = DesignManager.Instance.GetFilteredOwnedDesigns(_selectedSort, "");
			List<ISearchable> results = new List<ISearchable>();

			foreach (DesignInfo designInfo in designInfos)
			{
				if (string.IsNullOrEmpty(searchInput.value))
				{
					if (designInfo.designType == EnuDesignType.Shaper)
						results.Add(designInfo);
				}
				else if (designInfo.designType == EnuDesignType.Shaper && designInfo.title.ToLower().Contains(searchInput.value.ToLower()))
					results.Add(designInfo);
			}

			AddSearchResults(results, 0);
			// Every match is already added from index 0, so the result count is given as the end
			// of content.
			SetEndOfContent(results.Count);
			
			searchClearButton.gameObject.SetActive(searchInput.value.Trim() != string.Empty || (authorId != -1 && authorId != SocialManager.Instance.m_nUserID));
			// Puts back the gallery type saved before filtering.
			GallerySearch.Instance.CurrentSelectedType = selectedType;
		}

		public void Reset()
		{
			_selectedScope = "All";
		}

		public void SelectedFilter(string filterName) {
			_selectedScope = filterName;
		    Clear();
		    Search(_selectedScope, "", "", 0, true);
	    }

	    public override void Clear()
		{
			base.Clear();
		}

		public void Close () {
			ReferenceManagerSplash.Instance.overlayPanel.SetActive(false);
			root.SetActive(false);

			if(_onClose != null) {
				// The callback runs after root is hidden but before it is destroyed.
				_onClose();
			}

			Destroy (root);
		}
    }
}

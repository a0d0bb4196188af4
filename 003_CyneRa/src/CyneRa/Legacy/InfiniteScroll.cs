using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CyneRa.Legacy;
using UnityEngine;

namespace CyneRa.Legacy
{
	/// <summary>
	/// Paged gallery built on UIWrapContent: a fixed pool of child cells is reused, and each page
	/// asks for as many results as there are cells.
	/// </summary>
	public class InfiniteScroll : MonoBehaviour
	{
		#region Variables

		public UIWrapContent wrapContent;
		public UIScrollView scrollView;
		public UIInput searchInput;
		public UIButton searchClearButton;
		public GameObject loadingIndicator;
		public GameObject noResultsObject;
		public GameObject offlineIndicator;
		public string filter = "";

		/// <summary>
		/// Page size, equal to the number of wrap children and set in Awake.
		/// </summary>
		protected int _searchLimit;
		protected string _selectedScope = "world";
		protected string _selectedSort = "hot";
		protected string _selectedStatus = "all";

		private int _childIndex;
		private int _currentStartIndex;
		private int _currentEndIndex = 7;
		/// <summary>
		/// -1 means the total is not known yet; SetEndOfContent sets it once a short page arrives.
		/// </summary>
		private int _completeItemCount = -1;

		protected string _previousSearchInput = string.Empty;
		protected int _previousAuthorId = -1;

		public int selectedId = -1;

		protected WrapObject[] _wrapObjects;
		private IEnumerator[] _wrapObjectIEnumerators;
		protected int _searchOffset;

		public bool Initialized { get; private set; }
		
		public List<ISearchable> _searched = new List<ISearchable>();

		public float multi = 0.1f;

		#endregion

		public bool init { get; private set; }
		
		public virtual void Search() { }
		
		public virtual void Search(string scope, string sort, string status, int offset, bool forceNewSearch = false, int authorId = -1) {}

		/// <summary>
		/// Awake is called when a script object is created.  Nice add on Unity takes care of calling it once an object is created.
		/// </summary>
		public virtual void Awake()
		{
			// With 8 children, _searchLimit is 8 and the first visible range is 0..7.
			_searchLimit = wrapContent.transform.childCount;
			_currentEndIndex = _searchLimit - 1;

			wrapContent.onInitializeItem += WrapObjectWrapped;

			_wrapObjects = new WrapObject[wrapContent.transform.childCount];

			for (int i = 0; i < wrapContent.transform.childCount; i++)
			{
				_wrapObjects[i] = wrapContent.transform.GetChild(i).GetComponent<WrapObject>();
			}

			_wrapObjectIEnumerators = new IEnumerator[_wrapObjects.Length];

			if(searchClearButton)
			{
				searchClearButton.onClick.Add(new EventDelegate(SearchClearButtonPressed));
			}
			init = true;
		}

		private void Start()
		{
			Initialized = true;
		}

		/// <summary>
		/// The method called when a UIWrapContent item is wrapped.
		/// </summary>
		private void WrapObjectWrapped(GameObject cellObject, int index, int realIndex, bool changingGallery, bool down) 
		{
			if (cellObject == null || wrapContent == null)
			{
				return;
			}

			WrapObject wrapObject = cellObject.GetComponent<WrapObject>();

			if (wrapObject == null)
			{
				return;
			}

			wrapObject.realIndex = realIndex;

			// Clear comes before the changingGallery check, so even a gallery switch leaves no
			// stale content in the cell.
			wrapObject.Clear();

			if (changingGallery)
			{
				return;
			}

			bool wasSet = false;

			List<ISearchable> listTemplate = _searched;
			
			if (listTemplate == null)
			{
				Debug.LogWarning("listTemplate is null in WrapObjectWrapped - aborting");

				return;
			}
			
			// A copy is indexed here rather than _searched itself.
			List<ISearchable> SortedList = new List<ISearchable>(listTemplate);

			if (SortedList == null)
			{
				Debug.LogWarning("SortedList is null in WrapObjectWrapped - aborting");

				return;
			}
			
			if (realIndex >= 0 && realIndex < SortedList.Count)
			{
				ISearchable iSearchable = SortedList[realIndex];

				if (iSearchable != null)
				{
					if(!wrapObject.gameObject.activeSelf)
					{
						wrapObject.gameObject.SetActive(true);
					}
					wrapObject.SetData(iSearchable);
					SetImageForWrapObject(wrapObject, iSearchable);
					wasSet = true;
				}
				
			}

			int currentStartIndexDown = realIndex;
			// When scrolling up, the window ends at realIndex; with 8 cells and realIndex 15 it
			// starts at 8.
			int currentStartIndexUp = realIndex - (_searchLimit - 1);

			int currentEndIndexDown = (down ? (currentStartIndexDown + (wrapContent.columnCount - 1)) : realIndex);
			int currentEndIndexUp = realIndex;
			
			int currentStartIndex = down ? currentStartIndexDown : currentStartIndexUp;
			int currentEndIndex = down ? currentEndIndexDown : currentEndIndexUp;

			// The window moves by one row at a time; its start and end are copied to wrapContent
			// so it knows the loaded range.
			if(currentStartIndex < _currentStartIndex)
			{
				_currentStartIndex = currentStartIndex;
				_currentEndIndex -= wrapContent.columnCount;
				wrapContent.endIdx = _currentEndIndex;
				wrapContent.startIdx = _currentStartIndex;
			}
			else if(currentEndIndex > _currentEndIndex)
			{
				_currentEndIndex = currentEndIndex;
				_currentStartIndex += wrapContent.columnCount;
				wrapContent.endIdx = _currentEndIndex;
				wrapContent.startIdx = _currentStartIndex;
			}
			
			// A fetch is only made when a cell with no data reaches a page boundary, so each page
			// is asked for once. With limit 8 and offset 0, scrolling down to realIndex 7 fetches
			// the page starting at 0.
			if (down ? (((realIndex + 1) % _searchLimit) == _searchOffset ) :  (realIndex % _searchLimit) == _searchOffset )
			{
				if(SocialManager.Instance.m_bIsConnectedToInternet && !wasSet)
				{
					// Once the total is known, no page is requested past its end.
					if(realIndex < _completeItemCount || _completeItemCount == -1)
					{
						int newStartIndex = down ? Mathf.Max(realIndex - (_searchLimit - 1), 0) : (_currentEndIndex - wrapContent.columnCount + 1);
						Search(_selectedScope, _selectedSort, _selectedStatus, newStartIndex);
						return;
					}
				}
			}

			// Cells at or after the last item, with nothing to show, are hidden.
			if(!wasSet && _completeItemCount != -1 && realIndex >= (_completeItemCount - 1))
			{
				wrapObject.gameObject.SetActive(false);
			}
		}

		public void SetImageForWrapObject(WrapObject wrapObject, ISearchable iSearchable)
		{
			// Each pooled cell has at most one image coroutine; the old one is stopped so a slow
			// earlier load cannot overwrite the new image.
			int wrapObjectIndex = Array.IndexOf(_wrapObjects, wrapObject);

			if (_wrapObjectIEnumerators[wrapObjectIndex] != null)
			{
				StopCoroutine(_wrapObjectIEnumerators[wrapObjectIndex]);
			}

			_wrapObjectIEnumerators[wrapObjectIndex] = wrapObject.SetImage(iSearchable);
			StartCoroutine(_wrapObjectIEnumerators[wrapObjectIndex]);
		}

		/// <summary>
		/// Clear all searches and restart
		/// </summary>
		public virtual void Clear()
		{
            scrollView.StopSpring();

            if (_wrapObjects != null)
            {
                foreach (var wrapObj in _wrapObjects)
                {
                    wrapObj.Clear();
                }
            }

            // Placeholder upper bound until SetEndOfContent learns the real total.
            wrapContent.maxIndex = 500;

            if (wrapContent.customSizes)
            {
                wrapContent.ResetCustomSizes();
            }

            if (_wrapObjects != null)
            {
                for (int i = 0; i < _wrapObjects.Length; i++)
                {
                    // Cells are renumbered 0..n-1 before positions reset, so the first page lands
                    // in them in order.
                    _wrapObjects[i].realIndex = i;
                }
            }

            wrapContent.ResetChildPositions(true, false);

            _completeItemCount = -1;
			_searched.Clear();
			_currentStartIndex = 0;
			_currentEndIndex = wrapContent.transform.childCount - 1;
			wrapContent.endIdx = _currentEndIndex;
			wrapContent.startIdx = _currentStartIndex;

			_searchOffset = 0;
            scrollView.ResetPosition();

        }

        public void SetVisibleIndexes(int startIndex, int focusIdx)
		{
			for (int i = 0; i < _wrapObjects.Length; i++)
			{
                _wrapObjects[i].realIndex = startIndex + i;
                if ((startIndex + i) < wrapContent.itemPositions.Count && (startIndex + i) >= 0)
                {
                    _wrapObjects[i].transform.localPosition = new Vector2(_wrapObjects[i].transform.localPosition.x, wrapContent.itemPositions[startIndex + i]);
                }
			}

			// Keeps page boundaries matched to the jump point: a start of 20 with limit 8 gives
			// offset 4.
			_searchOffset = startIndex % _searchLimit;
			_currentStartIndex = startIndex;
			_currentEndIndex = startIndex + _wrapObjects.Length - 1;
			wrapContent.startIdx = _currentStartIndex;
			wrapContent.endIdx = _currentEndIndex;
		}

		public virtual bool ListContains(List<ISearchable> myList, ISearchable target)
		{
			foreach (ISearchable searchable in myList)
			{
				if (searchable != null && searchable is GroupNotification)
				{
					GroupNotification searchableGroup = searchable as GroupNotification;
					GroupNotification targetGroup = target as GroupNotification;

					// Group notifications match on type and target, not on id; this assumes target
					// is also a GroupNotification.
					if (searchableGroup.groupType != targetGroup.groupType || searchableGroup.targetId != targetGroup.targetId)
					{
						continue;
					}
					
					return true;
				}
				
				if (searchable != null && searchable.GetId() == target.GetId())
				{
					return true;
				}
			}

			return false;
		}

		public virtual void AddSearchResults(List<ISearchable> searchResults, int startIndex, int focusIdx = -1)
		{
			int numberOfNewSearchResults = 0;
			int index = 0;
			foreach (ISearchable newSearchResult in searchResults)
			{
				// Null entries still take up a slot so later results keep their place.
				if (newSearchResult == null)
				{
					index++;
					continue;
				}
				
				if (!ListContains(_searched, newSearchResult))
				{
					var overlapNewSearchIndex = startIndex + index;
					if (_searched.Count > overlapNewSearchIndex)
					{
						_searched[overlapNewSearchIndex] = newSearchResult;
					}
					else
					{
						// Results landing past the end are padded with nulls, so _searched[i]
						// always holds absolute index i.
						if (_searched.Count < overlapNewSearchIndex)
						{
							var emptyItemsNeededOffset = overlapNewSearchIndex - _searched.Count;
							for (int i = 0; i < emptyItemsNeededOffset; i++)
							{
								_searched.Add(null);	
							}
						}
						_searched.Add(newSearchResult);
					}
					numberOfNewSearchResults++;
				}

				index++;
			}

			// Results outside the visible window are only stored; the cells pick them up when
			// scrolled to.
			if (startIndex + numberOfNewSearchResults < _currentStartIndex || startIndex > _currentEndIndex)
			{
				return;
			}

			StartShow(searchResults, startIndex, focusIdx);
		}

		public void StartShow(List<ISearchable> searchableList, int startIndex = 0, int focusIdx = -1)
		{
			StartCoroutine(Show(searchableList, startIndex, focusIdx));
		}
		
		public IEnumerator Show(List<ISearchable> searchableList, int startIndex = 0, int focusIdx = -1)
		{
			if (!SocialManager.Instance.isImageMaker)
			{
				// Both branches reduce to "page shorter than the limit", which means the end of
				// the list has been reached.
				if ((startIndex != 0 && searchableList.Count < _searchLimit)
				    || (startIndex == 0 && searchableList.Count < _searchLimit))
				{
					SetEndOfContent(_searched.Count);
				}

				// Waits one frame before filling cells.
				yield return null;
				
				if(searchableList.Count > 0)
				{
					for (int i = 0; i < searchableList.Count; i++)
					{
						WrapObject wrapObject = GetWrapObjectByIndex(startIndex + i);

						if (wrapObject == null || searchableList[i] == null || searchableList[i].GetValue() == null)
						{
							continue;
						}
						
						wrapObject.gameObject.SetActive(true);
						wrapObject.SetData(searchableList[i]);
						SetImageForWrapObject(wrapObject, searchableList[i]);
					}
					
					// A short last row hides the rest of its cells instead of leaving stale ones.
					if(searchableList.Count < wrapContent.columnCount)
					{
						int numberOfObjectsToHide = wrapContent.columnCount - searchableList.Count;
						for (int j = 0; j < numberOfObjectsToHide; j++)
						{
							WrapObject wrapObjectInRow = GetWrapObjectByIndex(startIndex + searchableList.Count + j);

							if (wrapObjectInRow == null)
							{
								continue;
							}
							wrapObjectInRow.gameObject.SetActive(false);
						}
					}
				}
				
				// Every time the scope etc is changed we need to make sure the scroll view is reset to 0. Unfortunately whenever we 
				// call wrapContents.ResetChildPositions - which is currently the only way to ensure scroll doesn't load information at the 
				// wrong point we're calling a floating point error that causes the createx3dCoroutine to crash. Should you change the 
				// below code please test (at a minimum) loading the heros of legend gallery in editor. If you get any errors related to 
				// itemPosition[x] being broken or less then it's likely the floating point error is occurring.
				if (startIndex == 0 
				    && (_searched.Where((x) => x != null).FirstOrDefault() == null ||
				        (startIndex == 0 && _searched.Count < _searchLimit)))
				{
					// Called twice on purpose; see the note above about the scroll reset.
					scrollView.ResetPosition();
					scrollView.ResetPosition();
					
					if (_searched.Count == 0 && scrollView.verticalScrollBar != null)
					{
						scrollView.verticalScrollBar.Set(0, true);
					}
				}
			}

			ShowComplete(searchableList.Count > 0 || startIndex > 0, focusIdx, true);
		}

		protected void SetEndOfContent( int total)
		{
			// If the completeItemCount hasn't changed then we already know we can skip most functions
			if (total == _completeItemCount)
			{
				return;
			}

			// The below should fix any dodgy values coming through as total, to ensure minContent is set correctly
			int workingTotal = total;
			// Keeps maxIndex at least 1 even for an empty result, with _completeItemCount still
			// holding the real total.
			if (workingTotal <= 0)
			{
				workingTotal = 1;
			}
						
			wrapContent.maxIndex = workingTotal;
			_completeItemCount = total;
			
			// We want to check if the itemsInView are visible if they haven't changed length of scrollView will be overwritten
			// Unity claims the bug we're facing is fixed in 2017.3 from the below link... but Im leaving this check in place because ISNT FIXED BY ME
			// https://forum.unity.com/threads/ui-prefabs-inside-scrollview-only-renders-some-so-partially.495615/
			
			// We're checking currentEndIndex because this would be the last visible object, wrapcontent.maxIndex because that would be the last loaded object
			int lastVisibleObjectRow = _currentEndIndex / wrapContent.columnCount;
			int lastLoadedObjectCmpRow = workingTotal / wrapContent.columnCount;

			// The last visible row is past the last loaded row, so the list is shorter than the
			// view.
			if (lastVisibleObjectRow > lastLoadedObjectCmpRow && scrollView != null && scrollView.panel != null)
			{
				// If the items in view can be shown we don't need to be fixing them up and aligning drag bar/scroll values
				Vector3[] corners = scrollView.panel.worldCorners;
				
				for (int i = 0; i < 4; i++)
				{
					Vector3 v = corners[i];
			
					// Panel corners are moved into this object's local space, so the height
					// compared below uses this transform's units.
					v = transform.InverseTransformPoint(v);

					corners[i] = v;
				}

				if (corners[2].y - corners[0].y < wrapContent.GetRelativeCustomSize())
				{
					// If the total items in the gallery are less than what we can see in the gallery view, we need to calculate the right
					// viewport and correct spacing of the gallery and place the drag bar in the correct spot
					
					// If we have one gallery row, we have to base our scroll calculations off of the items, if we have two⁺ rows, we should base
					// our scroll calculations off of the gallery rows.
					float valueBasedOnGalleryRows = workingTotal < _searchLimit ? 0 : (((float)lastLoadedObjectCmpRow) / ((float)lastVisibleObjectRow) );
					
					scrollView.currentMomentum = Vector3.zero;
					if(scrollView.verticalScrollBar)
					{
						scrollView.verticalScrollBar.Set(valueBasedOnGalleryRows, true);
					}
				}
				
				// Its worth noting that the items don't get hidden for this game object because the Panel outlines their visibility
				foreach (Transform t in wrapContent.transform)
				{
					if (t.GetComponent<WrapObject>().realIndex >= total)
					{
						t.gameObject.SetActive(false);
					}
				}
				
				if (wrapContent.itemPositions == null || wrapContent.itemPositions.Count == 0)
				{
					// 620 is added below the last item as extra content height.
					wrapContent.minContent.y = (workingTotal * wrapContent.itemSize) + 620f;
				}
				else
				{
					// Reads itemPositions at index workingTotal, so that list must have more than
					// total entries.
					wrapContent.minContent.y = wrapContent.itemPositions[workingTotal] + 620f;
				}
				
				return;
			}
			
			foreach (Transform t in wrapContent.transform)
			{
				if (t.GetComponent<WrapObject>().realIndex >= total)
				{
					t.gameObject.SetActive(false);
				}
			}
		}
		
		public WrapObject GetWrapObjectByIndex(int index)
		{		
			foreach (Transform t in wrapContent.transform)
			{
				if (t.GetComponent<WrapObject>().realIndex == index)
				{	
					return t.GetComponent<WrapObject>();
				}
			}
			
			return null;
		}
		
		public virtual void ShowComplete(bool browserItemsExist, int focusIdx = -1, bool useNoResultsLabel = true)
		{
			if(loadingIndicator)
			{
				loadingIndicator.SetActive(false);
			}
			
			if(noResultsObject)
			{
				if (!useNoResultsLabel)
				{
					noResultsObject.SetActive(false);
				}
				else
				{
					noResultsObject.SetActive(!browserItemsExist);
				}
			}

			if(focusIdx != -1)
			{
				// Focus is taken relative to the last known item, or the window end while the
				// total is unknown.
				int centerIdx = _completeItemCount == -1 ? _currentEndIndex : wrapContent.maxIndex;

				float focusPercentage = wrapContent.itemPositions[focusIdx] / (wrapContent.itemPositions[centerIdx] + wrapContent.itemHeights[centerIdx]);
				scrollView.InvalidateBounds();
				scrollView.SetDragAmount(0f, focusPercentage, false);
				scrollView.SetDragAmount(0f, focusPercentage, true);
			}
		}

		public void HideWrapObjects()
		{
			foreach (Transform t in wrapContent.transform)
			{
				t.gameObject.SetActive(false);
			}
		}
		
		public string GetCurrentSearchOptions()
		{
			// Trim drops the trailing space when there is no search text.
			return (_selectedScope + " " + _selectedSort + " " + _selectedStatus + " " + _previousSearchInput).Trim();
		}

		public void ClearSearch()
		{
			if(searchInput != null)
			{
				searchInput.value = string.Empty;
			}
		}

		public virtual void SearchClearButtonPressed()
		{
			searchInput.value = string.Empty;
			Search();
		}

		public virtual void SetOfflineDisplay(bool offline)
		{
			offlineIndicator.SetActive(offline);
			if(offline)
			{
				HideWrapObjects();
			}
		}
	}
}

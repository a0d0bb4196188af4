/*
 * Shows the list of grouped notifications and drives an InfiniteScrollSelectedMessages list with
 * the messages of the chosen group. A search turns the scope name into a group id through
 * NotificationsManager and asks SocialManager for one page. When a load finishes with no group
 * selected, the first item is selected without collecting its reward. Selecting a group deselects
 * the old display, clears the detail list, searches it by the group's type and target id, marks
 * the group read once and may press its reward. The selection lives in _selectedGroupNotification;
 * Clear resets it, and the STL methods need it set.
 */
using System.Collections.Generic;
using System.IO;
using DataModel;
using UnityEngine;

namespace CyneRa.Legacy {
    public class InfiniteScrollMessages : InfiniteScroll 
    {
		public InfiniteScrollSelectedMessages selectedMessageScroll;
		public GameObject downloadingSTLPanel;
		public GameObject saveSTLPanel;
		public int replyingToCommentId = 0;
		/// <summary>
		/// Set only by SelectGroupNotification and reset by Clear; null means no group is selected.
		/// </summary>
		public GroupNotification _selectedGroupNotification {get; private set;}
		public bool selectedNotification = false;

		public override void Awake ()
		{
			base.Awake();
			_selectedScope = "All";
		}

		public override void Search()
		{
			Search(_selectedScope, _selectedSort, _selectedStatus, 0, true);
		}

		public override void Search(string scope, string sort, string status, int offset, bool forceNewSearch = false, int authorId = -1)
		{
			Debug.LogFormat("InfiniteScrollMessages.Search({0}, {1}", scope, offset);
			noResultsObject.SetActive(false);
			if(SocialManager.Instance.m_bIsConnectedToInternet == true)
			{
				SetOfflineDisplay(false);
				if(forceNewSearch)
				{
					HideWrapObjects();
					loadingIndicator.SetActive(true);
				}

				// Pages are _searchLimit long; a forced search hides the items and shows the
				// loader first.
				SocialManager.Instance.GetGroupNotifications(NotificationsManager.Instance.GetGroupIdFromName(scope), offset, _searchLimit, HandleSocialEvents.Instance.gameObject);
			}
			else
			{
				SetOfflineDisplay(true);
			}
		}

	    public override void ShowComplete(bool browserItemsExist, int focusIdx = -1, bool useNoResultsLabel = true)
	    {
		    base.ShowComplete(browserItemsExist, focusIdx, true);
		    // Auto-selection passes force and collectReward false, so loading a list never presses
		    // a reward on its own.
		    if(_selectedGroupNotification == null)
				SelectGroupNotification(GetWrapObjectByIndex(0) as NotificationDisplay, false, false);
	    }

	    public void Reset()
		{
			_selectedScope = "All";
			UserSettings.Instance.buttonMessagesPopup.ResetSelected();
		}

		/// <summary>
		/// Both lists are cleared and the detail items hidden before searching, so the old group's
		/// messages don't stay on view.
		/// </summary>
		public void SelectedFilter(string filterName) {
			_selectedScope = filterName;
			Clear();
			selectedMessageScroll.Clear();
			selectedMessageScroll.HideWrapObjects();
			Search(_selectedScope, "", "", 0, true);
		}

	    public override void Clear()
	    {
		    base.Clear();
		    // Dropping the selection lets the next ShowComplete pick the first item again.
		    _selectedGroupNotification = null;
	    }

	    /// <summary>
	    /// Entries match on equal groupType and targetId, so a group is a duplicate even if its
	    /// other fields differ; null entries are skipped.
	    /// </summary>
	    public override bool ListContains(List<ISearchable> myList, ISearchable target)
	    {
		    foreach (ISearchable iSearchable in myList)
		    {
				if (iSearchable == null)
				{
					continue;
				}

				GroupNotification gnOne = iSearchable as GroupNotification; 
				GroupNotification gnTwo = target as GroupNotification; 
				if (gnOne.groupType == gnTwo.groupType && gnOne.targetId == gnTwo.targetId)
				{
					return true;
				}
			}
		    return false;
	    }

	    public int GetCurrentGroupNum()
	    {
		    return NotificationsManager.Instance.GetGroupIdFromName(_selectedScope);
	    }

	    public bool IsSelectedGroup(string groupType, string targetId)
	    {
		    // Matches by groupType and targetId, not by object reference.
		    return _selectedGroupNotification != null && _selectedGroupNotification.groupType == groupType && _selectedGroupNotification.targetId == targetId;
	    }

		public void ReselectGroupNotification()
		{
			// Forcing reruns selection on the same group: the detail list is searched again and
			// the reward check runs.
			SelectGroupNotification(FindSelectedGroupNotificationDisplay(), true, true);
		}

		public void SelectGroupNotification(NotificationDisplay notificationDisplay, bool force = false
			, bool collectReward = true)
	    {
		    // A different group, or force, runs the full selection; reselecting the same group
		    // only offers its reward again.
		    if (notificationDisplay.groupNotification != _selectedGroupNotification || force)
		    {
			    NotificationDisplay fsModelObject = FindSelectedGroupNotificationDisplay();
			    if (fsModelObject != null)
			    {
				    fsModelObject.Deselect();
			    }

			    // Cleared before the new detail search so the previous group's messages aren't
			    // mixed in.
			    selectedMessageScroll.Clear();

			    saveSTLPanel.SetActive(false);
				downloadingSTLPanel.SetActive(false);

				notificationDisplay.selected.SetActive(true);
			    GroupNotification groupNotification = notificationDisplay.groupNotification;
			    _selectedGroupNotification = groupNotification;
			    Debug.LogFormat("select notification group {0} with target id {1}", groupNotification.groupType, groupNotification.targetId);
				selectedMessageScroll.Search(groupNotification.groupType, groupNotification.targetId, "", 0, true);
				
				// The read flag makes the server call and the counter decrement happen once per
				// group: a count of 1 drops to 0 and the badge hides.
				if (!notificationDisplay.groupNotification.read)
			    {
					notificationDisplay.unreadIndicator.SetActive(false);
				    notificationDisplay.groupNotification.read = true;
				    SocialManager.Instance.MarkGroupNotificationAsRead(notificationDisplay.groupNotification.id);
				    NotificationsManager.Instance.unreadNotificationCount--;
					
				    UserSettings.Instance.unreadNotificationsBadge.SetActive(NotificationsManager.Instance.unreadNotificationCount > 0);
				}

				if (!collectReward)
				{
					return;
				}

				// The reward is pressed only when the group carries points or tokens.
				if (groupNotification.points > 0 || groupNotification.tokens > 0)
			    {
				    notificationDisplay.RewardObjectPressed();
			    }
		    }
		    else
		    {
				// Clicking the selected group again still offers an unclaimed reward.
				if(_selectedGroupNotification != null && collectReward)
				{
					if(_selectedGroupNotification.points > 0 || _selectedGroupNotification.tokens > 0)
					{
						notificationDisplay.RewardObjectPressed();
					}
				}
			}
	    }

	    /// <summary>
	    /// Needs a selected group. For stl_ready it checks the file at PATH_DESIGNS plus targetId
	    /// plus ".zip" or ".stl": an existing file shows the save panel, and a missing file shows
	    /// the downloading panel while a download is flagged.
	    /// </summary>
	    public void UpdateStlButtons()
	    {
		    if(_selectedGroupNotification.groupType == "stl_ready")
		    {
			    FileInfo fileInfo = new FileInfo(MakerAssets.PATH_DESIGNS + _selectedGroupNotification.targetId + (_selectedGroupNotification.IsZip ? ".zip" : ".stl"));
			    saveSTLPanel.SetActive(fileInfo.Exists);
			    downloadingSTLPanel.SetActive(!fileInfo.Exists && _selectedGroupNotification.downloading);
			    // The stl_ready detail is driven by these panels, so the detail loader is hidden
			    // here.
			    selectedMessageScroll.loadingIndicator.SetActive(false);
			}
		    else
		    {
			    saveSTLPanel.SetActive(false);
				downloadingSTLPanel.SetActive(false);
			}
	    }

	    /// <summary>
	    /// The downloading flag stops a second request while one is running; an existing file opens
	    /// the STL file input, otherwise GetFile starts with the group passed last and the
	    /// downloading panel shows.
	    /// </summary>
	    public void SaveSTLPressed()
		{
			if (_selectedGroupNotification.downloading)
				return;
			
			FileInfo fileInfo = new FileInfo(MakerAssets.PATH_DESIGNS + _selectedGroupNotification.targetId + (_selectedGroupNotification.IsZip ? ".zip" : ".stl"));
			if(fileInfo.Exists)
			{
				StartCoroutine(MakerAssets.Instance.ShowFileInput(FileInputType.Stl, 0));
			}
			else
			{
				_selectedGroupNotification.downloading = true;
				SocialManager.Instance.GetFile(_selectedGroupNotification.targetId, _selectedGroupNotification.param2, "", false, false, true, _selectedGroupNotification.IsZip, null, _selectedGroupNotification);
				downloadingSTLPanel.SetActive(true);
			}
		}

	    /// <summary>
	    /// Returns the first wrap object whose group matches the selection by type and target id,
	    /// or null when none does.
	    /// </summary>
	    private NotificationDisplay FindSelectedGroupNotificationDisplay()
	    {
		    for (int i = 0; i < _wrapObjects.Length; i++)
		    {
				NotificationDisplay nd = _wrapObjects[i] as NotificationDisplay;
				if (nd.groupNotification != null && IsSelectedGroup(nd.groupNotification.groupType, nd.groupNotification.targetId))
				{
					return nd;
				}
			}

		    return null;
	    }
	}
}

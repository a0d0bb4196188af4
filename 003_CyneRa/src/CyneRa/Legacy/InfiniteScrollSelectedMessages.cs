/*
 * Shows the messages of the group chosen in the notification list; the caller passes the group
 * type as scope and the target id as sort. Search asks GetSelectedGroupNotificationInfo for one
 * item per page for "stl_ready" and _searchLimit otherwise, with full user info only on forced
 * comment, mention or reply searches. ShowComplete reads the selected group from
 * NotificationsManager's messageScroller, so a group must be selected there first.
 */
using DataModel;
using UnityEngine;

namespace CyneRa.Legacy {
    public class InfiniteScrollSelectedMessages : InfiniteScroll 
    {
		public GameObject designDeletedLabel;

		public override void Search()
		{
			Search(_selectedScope, _selectedSort, _selectedStatus, 0, true);
		}

		public override void Search(string scope, string sort, string status, int offset, bool forceNewSearch = false, int authorId = -1)
		{
			// "world" groups load no detail, and the list is left as it was.
			if(scope == "world")
			{
				return;
			}
			
			_selectedScope = scope;
			_selectedSort = sort;
			noResultsObject.SetActive(false);
			designDeletedLabel.SetActive(false);
			if(SocialManager.Instance.m_bIsConnectedToInternet == true)
			{
				SetOfflineDisplay(false);
				if(forceNewSearch)
				{
					HideWrapObjects();
					loadingIndicator.SetActive(true);
				}

				bool includeFullUser = forceNewSearch && (scope == "design_comment" || scope == "user_mention" || scope == "comment_reply");
				SocialManager.Instance.GetSelectedGroupNotificationInfo(scope, sort, offset, scope == "stl_ready" ? 1 : _searchLimit, 
					includeFullUser, HandleSocialEvents.Instance.gameObject);
			}
			else
			{
				SetOfflineDisplay(true);
			}
		}

		public override void ShowComplete(bool browserItemsExist, int focusIdx = -1, bool useNoResultsLabel = true)
		{
			string groupType = NotificationsManager.Instance.messageScroller._selectedGroupNotification.groupType;
			// An empty result for a design-linked type, or any type containing "design_hot",
			// counts as deleted content: the deleted label shows and the no-results label is
			// suppressed.
			bool notificationContentDeleted = !browserItemsExist && 
				(groupType == "stl_ready" || groupType == "design_like" || groupType == "design_comment" || groupType == "user_mention" || groupType.Contains("design_hot"));
			if (notificationContentDeleted)
			{
				designDeletedLabel.SetActive(true);
			}
			
			// for stl_ready groups youre actually viewing the parent notification of the selected group
			// That parent notification entry has the actual group type as stl_ready
			// The actual selected group type is stored in the group notification itself
			if (groupType == "stl_ready")
			{
				// stl_ready skips the base completion and lets the notification list set its STL
				// panels.
				NotificationsManager.Instance.messageScroller.UpdateStlButtons();
			}
			else
			{
				base.ShowComplete(browserItemsExist, focusIdx, !notificationContentDeleted);
			}
		}

	    public override void Clear()
	    {
			base.Clear();
			designDeletedLabel.SetActive(false);
	    }

	    public bool IsIndexZero(SelectedNotificationInfo sni)
	    {
		    if (_searched == null || _searched.Count == 0)
				return false;
		    
		    // Compares by reference with the first searched entry; false when nothing has been
		    // searched.
		    return _searched[0] as SelectedNotificationInfo == sni;
	    }
    }
}

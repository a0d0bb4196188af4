/*
 * Runs the scrolling design gallery of DesignManager. A wrapping grid recycles a small pool of
 * cells, and GalleryItemWrapped fills each one from the design list that matches the connection
 * state, tab and search scope, tracks the visible window of rows, and requests the next page when
 * an empty cell lands on a page boundary. Search and featured results come in through
 * AddSearchResults and UpdateFeaturedDesigns, which merge them into searchedDesigns or
 * featuredDesigns and start a ShowDesigns coroutine. ResetGallery and SetEndOfGallery maintain the
 * shared window fields currentGalleryStartIndex, currentGalleryEndIndex and
 * thisGalleryCompleteItemCount, where -1 means the total is not yet known. Deleting a design goes
 * through a popup, then DeleteDesignConfirmation, and the design is flagged as deleted.
 */
using DarkTonic.MasterAudio;
using DataModel;
using SmartLocalization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace CyneRa.Legacy
{
	public partial class DesignManager : MonoBehaviour
	{
		/// <summary>
		/// Called for each recycled cell with realIndex, its position in the whole design list. The
		/// cell is cleared first so it never shows the design it held before. While the gallery is
		/// changing, the method stops after that clear.
		/// </summary>
		public void GalleryItemWrapped(GameObject galleryObject, int index, int realIndex, bool changingGallery, bool down)
		{
			if (galleryObject == null || wrapContent == null)
			{
				UnityEngine.Debug.LogError("GalleryItemWrapped with null galleryObject " + galleryObject + " or wrapContent " + wrapContent?.ToString());
				return;
			}
			BrowserItemClick browserItem = galleryObject.GetComponent<BrowserItemClick>();
			if (browserItem == null)
			{
				UnityEngine.Debug.LogError("GalleryItemWrapped with null browserItem");
				return;
			}
			browserItem.realIndex = realIndex;
			browserItem.Clear(true);
			if (changingGallery)
			{
				return;
			}
			// Records whether this cell received a design. The paging and hiding decisions at the
			// end depend on it.
			bool hasDesign = false;
			List<DesignInfo> offlineDesigns = new List<DesignInfo>();
			// Offline, the list comes from local owned designs on the My Designs tab, or from the
			// default designs otherwise. The type filter is then applied here, because there is no
			// server search.
			if (!SocialManager.Instance.m_bIsConnectedToInternet)
			{
				offlineDesigns.AddRange((currentGallery == buttonMyDesigns) ? GetFilteredOwnedDesigns(GallerySearch.Instance.CurrentSelectedSort) : GetFilteredDefaultDesigns());
				if (GallerySearch.Instance.CurrentSelectedType != "All")
				{
					// Walks backwards so that RemoveAt does not shift entries that have not been
					// checked yet.
					for (int i = offlineDesigns.Count - 1; i >= 0; i--)
					{
						if (!GallerySearch.Instance.DoesDesignMatchType(offlineDesigns[i]))
						{
							offlineDesigns.RemoveAt(i);
						}
					}
				}
			}
			// Chooses the list. Offline uses offlineDesigns. Online, the gallery tab, the
			// other-users tab or a visible clear-results button uses searchedDesigns, unless the
			// scope is "Mine". The My Designs tab or the "Mine" scope re-filters the owned
			// designs. Any other case gives null and aborts.
			List<DesignInfo> sourceDesigns = (!SocialManager.Instance.m_bIsConnectedToInternet) ? offlineDesigns : (((currentGallery == buttonGallery || currentGallery == buttonOtherUsersDesigns || buttonClearResultsObject.gameObject.activeSelf) && GallerySearch.Instance.CurrentSelectedScope != "Mine") ? searchedDesigns : ((currentGallery == buttonMyDesigns || GallerySearch.Instance.CurrentSelectedScope == "Mine") ? GetFilteredOwnedDesigns(GallerySearch.Instance.CurrentSelectedSort) : null));
			if (sourceDesigns == null)
			{
				UnityEngine.Debug.LogWarning("listTemplate is null in GalleryItemWrapped - aborting");
				return;
			}
			// The cell is filled from a copy, so the index lookup below works on one snapshot of
			// the list.
			List<DesignInfo> sortedDesigns = new List<DesignInfo>(sourceDesigns);
			// A cell is filled only outside a reset and only when realIndex falls inside the list.
			// Otherwise it stays cleared, and the paging logic below decides what happens to it.
			if (!currentlyResettingGallery && realIndex >= 0 && realIndex < sortedDesigns.Count)
			{
				if (realIndex >= sortedDesigns.Count)
				{
					UnityEngine.Debug.LogError("Sorted list doesn't match list template - child index - " + realIndex + " list has " + sortedDesigns.Count);
				}
				else
				{
					DesignInfo designInfo = sortedDesigns[realIndex];
					// A null entry is a placeholder that AddSearchResults inserts when a later
					// page arrives before an earlier one.
					if (designInfo != null)
					{
						if (!browserItem.gameObject.activeSelf)
						{
							browserItem.gameObject.SetActive(true);
						}
						browserItem.SetDesignInfo(designInfo);
						browserItem.RefreshDesignInfo(false);
						// No thumbnail work starts while a response is pending. A cached snapshot
						// is shown at once; otherwise, with a non-empty URL and a connection, a
						// coroutine fetches the cover for this cell and realIndex.
						if (!designInfo.waitingForResponse)
						{
							if (designInfo.GetThumbnailSnapshot() != null)
							{
								browserItem.OnImageReceived();
							}
							else if ((designInfo.GetThumbnailSnapshot() == null && designInfo.thumbnailUrl != "") && SocialManager.IsConnectedToInternet)
							{
								StartCoroutine(SocialManager.Instance.GetCoverPicture(designInfo, true, true, browserItem.gameObject, "", realIndex));
							}
						}
						hasDesign = true;
					}
					else
					{
						UnityEngine.Debug.LogWarning("Trying to set gallery item with null designInfo in searchedList (probably filled with null because we received later results first)");
						for (int i = 0; i < sortedDesigns.Count; i++)
						{
							if (sortedDesigns[i] == null)
							{
								UnityEngine.Debug.LogWarning("idx " + i + " - is null");
							}
						}
					}
				}
			}
			else if (realIndex < 0 || realIndex >= sortedDesigns.Count)
			{
				UnityEngine.Debug.LogWarning(string.Format("Gallery index out of range: {0} out of {1}. realIndex {2}", childIndex, sortedDesigns.Count, realIndex));
			}
			// The window moves only when the first cell of a row wraps, and its width stays fixed.
			// Example with columnCount 3 and a window of 0..20: index 21 gives row 21..23, so the
			// end becomes 23 and the start 3. Wrapping back to index 0 restores 0..20.
			if (realIndex % wrapContent.columnCount == 0)
			{
				int rowStart = realIndex;
				int rowEnd = rowStart + wrapContent.columnCount - 1;
				if (rowStart < currentGalleryStartIndex)
				{
					currentGalleryStartIndex = rowStart;
					currentGalleryEndIndex -= wrapContent.columnCount;
				}
				else if (rowEnd > currentGalleryEndIndex)
				{
					currentGalleryEndIndex = rowEnd;
					currentGalleryStartIndex += wrapContent.columnCount;
				}
				// A scroll analytics event fires once the window start has moved more than 30
				// items past the last logged start. ResetGallery sets that mark back to 0.
				if (currentGalleryStartIndex > _lastGalleryStartEventIdx + 30)
				{
					AnalyticsManager.Instance.shownGalleryEngagement = true;
					AnalyticsManager.Instance.LogEvent("Gallery:Scroll", currentGalleryStartIndex);
					_lastGalleryStartEventIdx = currentGalleryStartIndex;
				}
			}
			// During a reset, cells are repositioned, and this early return keeps them from
			// sending page requests.
			if (currentlyResettingGallery)
			{
				return;
			}
			// An empty cell on a multiple of gallerySearchLimit asks the server for more, if it is
			// online and the index is below the known total or the total is still unknown. The
			// request starts at the first index of the window's last row; for example, end 23 with
			// 3 columns gives 21.
			if (realIndex % gallerySearchLimit == 0 && SocialManager.Instance.m_bIsConnectedToInternet && !hasDesign && (realIndex < thisGalleryCompleteItemCount || thisGalleryCompleteItemCount == -1))
			{
				int requestStartIndex = currentGalleryEndIndex - wrapContent.columnCount + 1;
				GallerySearch.Instance.OnSubmit(GallerySearch.Instance.sPreviousInputText, false, requestStartIndex, false);
			}
			else if (!hasDesign && thisGalleryCompleteItemCount != -1 && realIndex >= thisGalleryCompleteItemCount - 1)
			{
				browserItem.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// An existing entry with the same globalUID is kept, not replaced. The My Designs grid is
		/// rebuilt only when that tab is selected.
		/// </summary>
		public void AddNewOwnedDesign(DesignInfo canvasInfo)
		{
			if (!ownedDesigns.ContainsKey(canvasInfo.globalUID))
			{
				ownedDesigns.Add(canvasInfo.globalUID, canvasInfo);
			}
			if (buttonMyDesigns.isSelected)
			{
				ChangeGallery(buttonMyDesigns, true, false, false);
			}
		}

		/// <summary>
		/// Swaps the newer object into every cache that holds a design with this globalUID, so the
		/// selected design, owned, searched and previewed entries all point to the same instance.
		/// It is appended to previewedDesigns when absent.
		/// </summary>
		public void AddPreviewedDesign(DesignInfo canvasInfo, bool addToGallery = true)
		{
			if (selectedDesign != null && selectedDesign.globalUID == canvasInfo.globalUID)
			{
				selectedDesign = canvasInfo;
			}
			if (ownedDesigns.ContainsKey(canvasInfo.globalUID))
			{
				ownedDesigns[canvasInfo.globalUID] = canvasInfo;
			}
			if (ListContainsDesign(searchedDesigns, canvasInfo.globalUID))
			{
				searchedDesigns[GetIndexOfDesignInList(searchedDesigns, canvasInfo.globalUID)] = canvasInfo;
			}
			if (ListContainsDesign(previewedDesigns, canvasInfo.globalUID))
			{
				previewedDesigns[GetIndexOfDesignInList(previewedDesigns, canvasInfo.globalUID)] = canvasInfo;
			}
			else
			{
				previewedDesigns.Add(canvasInfo);
			}
		}

		/// <summary>
		/// The design comes from the editor when it is open, otherwise from the gallery selection.
		/// Marked challenges, path challenges and mission templates only get an info popup
		/// explaining why they cannot be deleted.
		/// </summary>
		public void DeleteDesignByUserRequest()
		{
			AnalyticsManager.Instance.LogEvent("SGI:Button:Delete", -1f);
			LanguageManager language = LanguageManager.Instance;
			DesignInfo design = ((ShapeManager.Instance != null && ShapeManager.Instance.isEditorEnabled) ? ShapeManager.Instance.GetDesign() : selectedDesign);
			if (ChallengeManager.Instance.IsMarkedChallenge(design))
			{
				PopupManager.Instance.ShowInfoPopup(language.GetTextValue("PopupTitleCantDelete"), language.GetTextValue("PopupContentCantDelete"), language.GetTextValue("ButtonOk"), null, "", PopupType.message, "", "", false);
			}
			else if (ChallengeManager.Instance.IsPathChallenge(design))
			{
				PopupManager.Instance.ShowInfoPopup(language.GetTextValue("PopupTitleCantDelete"), language.GetTextValue("PopupContentCantDeletePath"), language.GetTextValue("ButtonOk"), null, "", PopupType.message, "", "", false);
			}
			else if (IsMissionTemplate(design))
			{
				PopupManager.Instance.ShowInfoPopup(language.GetTextValue("PopupTitleCantDelete"), language.GetTextValue("PopupContentCantDeleteMissionParent"), language.GetTextValue("ButtonOk"), null, "", PopupType.message, "", "", false);
			}
			else
			{
				// The popup gets this gameObject and the callback name as a string, so this name
				// must match the private method ConfirmDeleteDesignFromPopup below.
				PopupManager.Instance.ShowYesNoPopup(language.GetTextValue("DialogTitle7"), language.GetTextValue("DialogContent8"), language.GetTextValue("ButtonYes"), language.GetTextValue("ButtonNo"), gameObject, "ConfirmDeleteDesignFromPopup", PopupType.delete, 10, false, false);
			}
		}

		/// <summary>
		/// On cancel it also fades the camera back in over 0.33 seconds and clears fadingPhase.
		/// </summary>
		private void ConfirmDeleteDesignFromPopup(bool confirmed)
		{
			DeleteDesignConfirmation(confirmed);
			if (!confirmed)
			{
				CameraFader.Instance.FadeBackIn(0.33f);
				fadingPhase = FadingPhase.None;
			}
		}

		/// <summary>
		/// True only when the design carries the "_mission_template" tag, its base parent author is
		/// 0 or the current user, and it has no parentUID.
		/// </summary>
		private bool IsMissionTemplate(DesignInfo designInfo)
		{
			if (designInfo.tagDatas.Exists((DataModelTag x) => x.text == "_mission_template") && (designInfo.baseParentAuthorID == 0 || designInfo.baseParentAuthorID == SocialManager.Instance.m_nUserID))
			{
				return string.IsNullOrEmpty(designInfo.parentUID);
			}
			return false;
		}

		/// <summary>
		/// Does nothing destructive unless bConfirmed is true; a refusal only logs and unwinds
		/// pending UI state.
		/// </summary>
		public void DeleteDesignConfirmation(bool bConfirmed, DesignInfo thisDesign = null)
		{
			if (bConfirmed)
			{
				// Picks the design in this order: the explicit thisDesign; the gallery selection
				// when the editor is off; the gallery selection when a Hero is open in the editor
				// while the home page camera is on; otherwise the editor's design.
				DesignInfo designInfo = (thisDesign ?? (((ShapeManager.Instance != null && ShapeManager.Instance.isEditorEnabled && ShapeManager.Instance.GetDesign().designType == EnuDesignType.Hero && ReferenceManagerStart.Instance.homePageCamera.enabled) ? selectedDesign : ((!(ShapeManager.Instance != null) || !ShapeManager.Instance.isEditorEnabled) ? selectedDesign : ShapeManager.Instance.GetDesign()))));
				// The design is flagged rather than removed. GetFilteredOwnedDesigns and
				// UpdateNewDesignsBadge skip flagged designs, so it drops out of the gallery and
				// the badge.
				designInfo.isDeleted = true;
				if (ShapeManager.Instance != null && ShapeManager.Instance.lastEditedDesignId == designInfo.globalUID)
				{
					ShapeManager.Instance.lastEditedDesignId = "";
				}
				MasterAudio.PlaySoundAndForget("DesignDeleted");
				// Only owned designs are persisted. Loaded metadata is saved with the deleted
				// flag, the server delete is sent only when logged in and online, and the My
				// Designs grid is rebuilt if that tab is showing.
				if (ownedDesigns.ContainsKey(designInfo.globalUID))
				{
					if (designInfo.isDataLoaded)
					{
						designInfo.SaveMetadata(true);
					}
					if (SocialManager.IsLoggedIn && SocialManager.IsConnectedToInternet)
					{
						SocialManager.Instance.DeleteLevel(designInfo.globalUID, HandleSocialEvents.Instance.gameObject);
					}
					if (HomeMenu.Instance.myDesignsTab.isSelected)
					{
						ChangeGallery(buttonMyDesigns, true, false, false);
					}
				}
				if ((int)designInfo.designType >= 100)
				{
					MeshManager.Instance.RemoveDesignRelatedMesh(designInfo.globalUID);
				}
				// When the deleted design is the selected one, the selection is cleared and the
				// selected-item panel is hidden.
				if (designInfo != null && selectedDesign != null && designInfo.globalUID == selectedDesign.globalUID)
				{
					selectedGalleryItem = null;
					selectedDesign = null;
					HideSelectedGalleryItem(true, false, false);
				}
				ChallengeManager.Instance.RemoveDesignFromAnyChallenges(designInfo.globalUID);
				Competition.Instance.RemoveDesignFromCompetition(designInfo.globalUID);
				UpdateNewDesignsBadge();
				// If the editor is open, the canvas is cleared and the editor is left to the
				// selected home tab. When a profile was being opened, it is shown, and a pending
				// chatbot response is filled.
				if (ShapeManager.Instance != null && ShapeManager.Instance.isEditorEnabled)
				{
					ShapeManager.Instance.ClearCanvas(true, true);
					LeaveEditor(false, false, false, false, HomeMenu.Instance.GetSelectedTab(), false, false, false);
					if (UserSettings.Instance.openingProfile)
					{
						UserSettings.Instance.OnShowProfileMasterPanelClicked(false);
						if (NotificationsManager.Instance.readyToFillResponse)
						{
							NotificationsManager.Instance.FillChatbotResponse();
						}
					}
				}
				else if (currentGallery == null)
				{
					currentGallery = previousGallery;
					GallerySearch.Instance.OnSubmit(GallerySearch.Instance.sPreviousInputText, GallerySearch.Instance.sPreviousSearchDescription);
				}
				if (HeroEditor.Instance.inPartSubedit)
				{
					HeroEditor.Instance.PartCreateEditCancelComplete();
				}
			}
			else
			{
				AnalyticsManager.Instance.LogEvent("SGI:Delete:Cancel", -1f);
				// Clearing the flag keeps a pending chatbot response from being filled after a
				// cancelled delete.
				if (NotificationsManager.Instance.readyToFillResponse)
				{
					NotificationsManager.Instance.readyToFillResponse = false;
				}
				if (HeroEditor.Instance.inPartSubedit)
				{
					HeroEditor.Instance.PartCreateEditCancelCancel();
				}
			}
		}

		/// <summary>
		/// The badge is shown only when the world is available to the user and at least one owned
		/// design is both new and not deleted. The loop stops at the first match.
		/// </summary>
		public void UpdateNewDesignsBadge()
		{
			if (SocialManager.Instance.worldAvailableForUser)
			{
				foreach (DesignInfo ownedDesign in ownedDesigns.Values)
				{
					if (!ownedDesign.isDeleted && ownedDesign.isNew)
					{
						HomeMenu.Instance.newDesignsBadge.SetActive(true);
						return;
					}
				}
			}
			HomeMenu.Instance.newDesignsBadge.SetActive(false);
		}

		/// <summary>
		/// Removes the design from every cache: ownedDesigns by globalUID and the three lists by
		/// the object passed in. Its meshes are dropped from the share queue before MakerAssets
		/// deletes the canvas.
		/// </summary>
		public void DeleteDesign(DesignInfo designToRemove)
		{
			ownedDesigns.Remove(designToRemove.globalUID);
			searchedDesigns.Remove(designToRemove);
			previewedDesigns.Remove(designToRemove);
			recentlyUsedDesigns.Remove(designToRemove);
			foreach (DataModelShape shape in designToRemove.shapeList)
			{
				// Null shapes in shapeList are skipped.
				if (shape != null)
				{
					string meshUID = shape.modelBase.meshUID;
					HandleSocialEvents.Instance.meshesToShare.Remove(meshUID);
				}
			}
			MakerAssets.Instance.DeleteCanvas(designToRemove);
		}

		/// <summary>
		/// Rebuilds My Designs only when one of the pooled cells is currently showing this design.
		/// </summary>
		public void RemoveDesignFromGallery(string uid)
		{
			if (GetBrowserItemByDesignUid(uid) != null)
			{
				ChangeGallery(buttonMyDesigns, true, false, false);
			}
		}

		/// <summary>
		/// Merges results into featuredDesigns, skipping any already present, so newFeaturedDesigns
		/// holds only the fresh page.
		/// </summary>
		public void UpdateFeaturedDesigns(List<DesignInfo> searchResults, bool showResults = true, int startIndex = 0, EnuDesignType module = EnuDesignType.NoModule)
		{
			string searchText = GallerySearch.Instance.sPreviousInputText.ToLower();
			List<DesignInfo> newFeaturedDesigns = new List<DesignInfo>();
			if (searchResults != null)
			{
				foreach (DesignInfo searchResult in searchResults)
				{
					if (!DesignInfo.ListContains(featuredDesigns, searchResult))
					{
						newFeaturedDesigns.Add(searchResult);
						featuredDesigns.Add(searchResult);
					}
				}
				featuredDesignsReceived = true;
				// The first page is expected to hold nLimit results and later pages one row of
				// columnCount. A shorter page with no search text marks the end. For example,
				// nLimit 20 and 12 results set the end at featuredDesigns.Count.
				int expectedCount = ((startIndex != 0) ? wrapContent.columnCount : GallerySearch.Instance.nLimit);
				if (searchResults.Count < expectedCount && searchText == "")
				{
					allFeaturedDesignsReceived = true;
					SetEndOfGallery(featuredDesigns.Count);
				}
			}
			if (showResults)
			{
				// A known server total, when set, takes over as the end of the gallery.
				if (totalFeaturedDesigns != -1)
				{
					SetEndOfGallery(totalFeaturedDesigns);
				}
				// With no text and no module, only the new page is shown at startIndex, or all
				// featured designs when searchResults is null.
				if (searchText == "" && module == EnuDesignType.NoModule)
				{
					StartShowDesigns((searchResults == null) ? featuredDesigns : newFeaturedDesigns, startIndex);
					return;
				}
				if (searchText == "" && module != EnuDesignType.NoModule)
				{
					// With a module and no text, the featured designs of that type are shown from
					// index 0.
					List<DesignInfo> moduleDesigns = new List<DesignInfo>();
					foreach (DesignInfo featuredDesign in new List<DesignInfo>(featuredDesigns))
					{
						if (featuredDesign.designType == module)
						{
							moduleDesigns.Add(featuredDesign);
						}
					}
					StartShowDesigns(moduleDesigns);
					return;
				}
				// Words are split on commas and spaces. A design matches if its lowercased title
				// contains the whole search text, or if any tag text equals one of the lowercased
				// words exactly.
				List<string> words = new List<string>(searchText.Replace(',', ' ').Split(new char[1]
				{
					' '
				}, StringSplitOptions.RemoveEmptyEntries));
				List<DesignInfo> matchingDesigns;
				// Text made only of separators, such as ", ", yields no words, so every featured
				// design is shown.
				if (words.Count == 0)
				{
					matchingDesigns = featuredDesigns;
				}
				else
				{
					matchingDesigns = new List<DesignInfo>();
					foreach (DesignInfo featuredDesign in new List<DesignInfo>(featuredDesigns))
					{
						if (featuredDesign.title.ToLower().Contains(searchText))
						{
							matchingDesigns.Add(featuredDesign);
						}
						else
						{
							foreach (DataModelTag tagData in featuredDesign.tagDatas)
							{
								if (words.Contains(tagData.text))
								{
									matchingDesigns.Add(featuredDesign);
									break;
								}
							}
						}
					}
				}
				StartShowDesigns(matchingDesigns);
			}
		}

		/// <summary>
		/// Each result goes to slot startIndex plus its position in the page. Three cases apply: if
		/// it is already at that slot, it is replaced in place; if it is elsewhere, the old entry
		/// is nulled and it moves; if it is new, it is placed. Nulls pad any gap; for example, 5
		/// entries and startIndex 10 add nulls at 5..9, then the result at 10.
		/// </summary>
		public void AddSearchResults(List<DesignInfo> searchResults, int startIndex, bool showDesigns = true)
		{
			int placedCount = 0;
			int pageOffset = 0;
			foreach (DesignInfo searchResult in searchResults)
			{
				int slotIndex = startIndex + pageOffset;
				int indexOfDesignInList = GetIndexOfDesignInList(searchedDesigns, searchResult.globalUID);
				if (indexOfDesignInList == slotIndex)
				{
					searchedDesigns[slotIndex] = searchResult;
					placedCount++;
				}
				else if (indexOfDesignInList >= 0)
				{
					searchedDesigns[indexOfDesignInList] = null;
					while (searchedDesigns.Count < slotIndex)
					{
						searchedDesigns.Add(null);
					}
					if (searchedDesigns.Count > slotIndex)
					{
						searchedDesigns[slotIndex] = searchResult;
					}
					else
					{
						searchedDesigns.Add(searchResult);
					}
					placedCount++;
				}
				else
				{
					while (searchedDesigns.Count < slotIndex)
					{
						searchedDesigns.Add(null);
					}
					if (searchedDesigns.Count > slotIndex)
					{
						searchedDesigns[slotIndex] = searchResult;
					}
					else
					{
						searchedDesigns.Add(searchResult);
					}
					placedCount++;
				}
				// Keeps the previewed cache pointing at the freshest copy of each result.
				if (ListContainsDesign(previewedDesigns, searchResult.globalUID))
				{
					int previewedIndex = GetIndexOfDesignInList(previewedDesigns, searchResult.globalUID);
					if (previewedIndex >= 0)
					{
						previewedDesigns[previewedIndex] = searchResult;
					}
				}
				pageOffset++;
			}
			// The page is drawn only when its range overlaps the visible window from
			// currentGalleryStartIndex to currentGalleryEndIndex.
			if (showDesigns && startIndex + placedCount >= currentGalleryStartIndex && startIndex <= currentGalleryEndIndex)
			{
				StartShowDesigns(searchResults, startIndex);
			}
		}

		/// <summary>
		/// Sets currentlyResettingGallery for the whole reset, so GalleryItemWrapped calls fired by
		/// repositioning neither fill cells nor request pages.
		/// </summary>
		public void ResetGallery(bool keepSelectedDesign = false, bool showItems = false, bool dontShowHero = false)
		{
			currentlyResettingGallery = true;
			_lastGalleryStartEventIdx = 0;
			if (!keepSelectedDesign)
			{
				SetCurrentGalleryItem(null, dontShowHero);
			}
			gridPanel.GetComponent<UIScrollView>().ResetPosition();
			foreach (Transform child in wrapContent.transform)
			{
				// With keepSelectedDesign, the selected cell keeps its content, but every cell's
				// active state still follows showItems.
				if (!keepSelectedDesign || child != selectedGalleryItem)
				{
					child.GetComponent<BrowserItemClick>().Clear(showItems);
				}
				child.gameObject.SetActive(showItems);
			}
			// Renumbers cells to their child order, so the pool starts again at index 0.
			for (int i = 0; i < wrapContent.transform.childCount; i++)
			{
				wrapContent.transform.GetChild(i).GetComponent<BrowserItemClick>().realIndex = i;
			}
			wrapContent.ResetChildPositions(true, false);
			// 500 serves as the scroll limit until SetEndOfGallery sets the real one. The window
			// goes back to 0..nLimit, and the total becomes -1, meaning unknown.
			wrapContent.maxIndex = 500;
			currentGalleryStartIndex = 0;
			currentGalleryEndIndex = GallerySearch.Instance.nLimit;
			thisGalleryCompleteItemCount = -1;
			if (offlineGalleryItem != null)
			{
				offlineGalleryItem.gameObject.SetActive(false);
			}
			currentlyResettingGallery = false;
		}

		/// <summary>
		/// Acts only when the total changes. The last index is kept at 1 or more, so 0 or 1 designs
		/// both give 1.
		/// </summary>
		public void SetEndOfGallery(int totalDesigns)
		{
			if (totalDesigns != thisGalleryCompleteItemCount)
			{
				int lastIndex = totalDesigns - 1;
				if (lastIndex <= 0)
				{
					lastIndex = 1;
				}
				wrapContent.maxIndex = lastIndex;
				thisGalleryCompleteItemCount = totalDesigns;
				// When the window reaches past the last row, scrolling stops and the scrollbar
				// moves to lastRow/windowEndRow. For example, 3 columns, end 20 and 10 designs
				// give rows 6 and 3, so the value is 0.5. Cells beyond the total are hidden.
				int windowEndRow = currentGalleryEndIndex / wrapContent.columnCount;
				int lastRow = lastIndex / wrapContent.columnCount;
				if (windowEndRow > lastRow)
				{
					float scrollValue = (float)lastRow / (float)windowEndRow;
					gridPanel.GetComponent<UIScrollView>().currentMomentum = Vector3.zero;
					gridPanel.GetComponent<UIScrollView>().verticalScrollBar.Set(scrollValue, true);
					foreach (Transform child in wrapContent.transform)
					{
						if (child.GetComponent<BrowserItemClick>().realIndex >= totalDesigns)
						{
							child.gameObject.SetActive(false);
						}
					}
					wrapContent.minContent.y = (float)(-lastIndex) * wrapContent.itemSize + 620f;
				}
			}
		}

		public void SetMultipleClassesAvailable(bool multiple)
		{
			UnityEngine.Debug.LogError("TODO: multi class scope popups");
		}

		/// <summary>
		/// Searches only the pooled cells, so it returns null for any index not currently on
		/// screen.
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
		/// Returns the first pooled cell whose design has this globalUID, or null when no visible
		/// cell shows it.
		/// </summary>
		public BrowserItemClick GetBrowserItemByDesignUid(string designUID)
		{
			foreach (Transform child in wrapContent.transform)
			{
				BrowserItemClick browserItem = child.GetComponent<BrowserItemClick>();
				if (browserItem.designInfo != null && browserItem.designInfo.globalUID == designUID)
				{
					return browserItem;
				}
			}
			return null;
		}

		/// <summary>
		/// Syncs ownedDesigns with a server list. New designs are added, and an existing entry with
		/// the same globalUID keeps its current object.
		/// </summary>
		public void AddOwnedDesigns(List<DesignInfo> receivedOwnedDesigns)
		{
			foreach (DesignInfo receivedOwnedDesign in receivedOwnedDesigns)
			{
				if (!ownedDesigns.ContainsKey(receivedOwnedDesign.globalUID))
				{
					ownedDesigns.Add(receivedOwnedDesign.globalUID, receivedOwnedDesign);
					// If a purchased parent was waiting to be edited, this received child becomes
					// the selection, the editor opens, and the wait is cleared.
					if (receivedOwnedDesign.parentUID != null && SelectedGalleryItem.Instance && SelectedGalleryItem.Instance.waitingToEditPurchasedParentUID != "" && SelectedGalleryItem.Instance.waitingToEditPurchasedParentUID == receivedOwnedDesign.parentUID)
					{
						selectedDesign = receivedOwnedDesign;
						StartGoToEditor("Edit", SelectedGalleryItem.Instance.editButton);
						SelectedGalleryItem.Instance.waitingToEditPurchasedParentUID = string.Empty;
					}
					// Unlinked designs are linked through a "_challenge" tag followed by a number;
					// for example, "_challenge12" gives id 12. int.Parse throws if that suffix is
					// not numeric. The link is made only if the tutorial exists and its module
					// equals the design type.
					if (receivedOwnedDesign.linkedId == -1)
					{
						DataModelTag dataModelTag = receivedOwnedDesign.tagDatas.Where((DataModelTag x) => x.text.StartsWith("_challenge")).FirstOrDefault();
						if (dataModelTag != null)
						{
							int challengeId = int.Parse(dataModelTag.text.Substring("_challenge".Length));
							Challenge tutorialWithId = MakerAssets.Instance.GetTutorialWithId(challengeId);
							if (tutorialWithId != null && tutorialWithId.module == receivedOwnedDesign.designType)
							{
								receivedOwnedDesign.challengeType = (int)tutorialWithId.challengeType;
								receivedOwnedDesign.linkedId = challengeId;
								receivedOwnedDesign.linkedTitle = tutorialWithId.title;
							}
						}
					}
				}
				if (ListContainsDesign(searchedDesigns, receivedOwnedDesign.globalUID))
				{
					searchedDesigns[GetIndexOfDesignInList(searchedDesigns, receivedOwnedDesign.globalUID)] = receivedOwnedDesign;
				}
			}
			// Walks a copy backwards and deletes any synced local design the server no longer
			// returns. Designs not yet synced are kept.
			List<DesignInfo> localDesigns = ownedDesigns.Values.ToList();
			for (int i = localDesigns.Count - 1; i >= 0; i--)
			{
				if (!DesignInfo.ListContains(receivedOwnedDesigns, localDesigns[i]) && localDesigns[i].isSynced)
				{
					UnityEngine.Debug.LogFormat("local design {0} not returned in GetOwnedDesigns... deleting local copy", new object[1]
					{
						localDesigns[i].globalUID
					});
					DeleteDesign(localDesigns[i]);
				}
			}
		}

		/// <summary>
		/// Keeps designs that are not deleted, match the type filter, have a title containing the
		/// keywords case-insensitively, and are not read-only, in ownedDesigns order.
		/// </summary>
		public List<DesignInfo> GetFilteredOwnedDesigns(string sort, string keywords = "")
		{
			List<DesignInfo> filteredDesigns = ownedDesigns.Where((DesignInfo s) => !s.isDeleted && GallerySearch.Instance.DoesDesignMatchType(s) && (keywords == "" || s.title.ToLower().Contains(keywords.ToLower()))).ToList();
			filteredDesigns = filteredDesigns.Where((DesignInfo s) => !s.readOnly).ToList();
			// "Top" sorts other than "TopAllTime" keep designs newer than a cutoff. Names with
			// "1Month" use 1 month, "3Months" use 3, and anything else uses 12.
			if (sort.StartsWith("Top") && sort != "TopAllTime")
			{
				int monthsToKeep = (sort.Contains("1Month") ? 1 : (sort.Contains("3Months") ? 3 : 12));
				DateTime cutoff = DateTime.Now.AddMonths(-monthsToKeep);
				filteredDesigns = filteredDesigns.Where((DesignInfo x) => x.creationDate > cutoff).ToList();
			}
			// The "Me" owner filter keeps designs whose base parent author is 0 or the current
			// user.
			if (GallerySearch.Instance.CurrentSelectedOwner == "Me")
			{
				filteredDesigns = filteredDesigns.Where((DesignInfo x) => x.baseParentAuthorID == 0 || x.baseParentAuthorID == SocialManager.Instance.m_nUserID).ToList();
			}
			return filteredDesigns;
		}

		/// <summary>
		/// Returns the default designs minus those whose globalUID is in excludeDefaultUids.
		/// </summary>
		private List<DesignInfo> GetFilteredDefaultDesigns()
		{
			List<DesignInfo> filteredDesigns = new List<DesignInfo>();
			foreach (DesignInfo defaultDesign in MakerAssets.Instance.defaultDesigns)
			{
				if (!excludeDefaultUids.Contains(defaultDesign.globalUID))
				{
					filteredDesigns.Add(defaultDesign);
				}
			}
			return filteredDesigns;
		}

		private List<DesignInfo> GetFilteredFeaturedDesigns()
		{
			return ownedDesigns.Values.Where((DesignInfo s) => !s.isDeleted && GallerySearch.Instance.DoesDesignMatchType(s)).ToList();
		}

		/// <summary>
		/// Sorts ownedDesigns in place before filtering. GalleryItemWrapped later re-filters
		/// ownedDesigns and reads cells by index, so both see the same order.
		/// </summary>
		public void ShowFilteredOwnedDesigns(string sort, string keywords = "")
		{
			if (sort == "dates")
			{
				if (GallerySearch.Instance.sCurrentShowBy == "desc")
				{
					ownedDesigns.Sort((DesignInfo d1, DesignInfo d2) => d2.creationDate.CompareTo(d1.creationDate));
				}
				else
				{
					ownedDesigns.Sort((DesignInfo d1, DesignInfo d2) => d1.creationDate.CompareTo(d2.creationDate));
				}
			}
			else if (sort == "likes" || sort.StartsWith("Top"))
			{
				if (GallerySearch.Instance.sCurrentShowBy == "desc")
				{
					ownedDesigns.Sort((DesignInfo d1, DesignInfo d2) => d2.CompareLikes(d1));
				}
				else
				{
					ownedDesigns.Sort((DesignInfo d1, DesignInfo d2) => d1.CompareLikes(d2));
				}
			}
			else if (sort == "hot")
			{
				ownedDesigns.Sort((DesignInfo d1, DesignInfo d2) => d2.hotScore.CompareTo(d1.hotScore));
			}
			else if (GallerySearch.Instance.sCurrentShowBy == "desc")
			{
				ownedDesigns.Sort((DesignInfo d1, DesignInfo d2) => d2.CompareViews(d1));
			}
			else
			{
				ownedDesigns.Sort((DesignInfo d1, DesignInfo d2) => d1.CompareViews(d2));
			}
			List<DesignInfo> filteredOwnedDesigns = GetFilteredOwnedDesigns(sort, keywords);
			// The flag makes any GalleryItemWrapped call that runs while the end is being moved
			// skip filling and paging.
			currentlyResettingGallery = true;
			SetEndOfGallery(filteredOwnedDesigns.Count);
			currentlyResettingGallery = false;
			StartShowDesigns(filteredOwnedDesigns);
		}

		public void CloseAnyOpenButtonPopup()
		{
			if (GetAnyOpenButtonPopup() != null)
			{
				GetAnyOpenButtonPopup().Close();
			}
		}

		/// <summary>
		/// Returns null unless both browsers exist. Otherwise it returns the first open popup in
		/// the fixed order below, or null if none is open.
		/// </summary>
		public ButtonPopup GetAnyOpenButtonPopup()
		{
			if (ChallengeBrowser.Instance == null || GameBrowser.Instance == null)
			{
				return null;
			}
			List<ButtonPopup> popups = new List<ButtonPopup>
			{
				searchScopeOptions,
				searchSortOptions,
				searchTypeOptions,
				ChallengeBrowser.Instance.scopeButtonPopup,
				ChallengeBrowser.Instance.sortButtonPopup,
				ChallengeBrowser.Instance.statusButtonPopup,
				GameBrowser.Instance.scopeButtonPopup,
				GameBrowser.Instance.sortButtonPopup,
				GameBrowser.Instance.statusButtonPopup
			};
			for (int i = 0; i < popups.Count; i++)
			{
				if (popups[i]._open)
				{
					return popups[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Every call starts its own ShowDesigns coroutine, so pages that arrive close together are
		/// each drawn. Each enumerator is kept in _showDesignsIEnumerators.
		/// </summary>
		public void StartShowDesigns(List<DesignInfo> designList, int startIndex = 0)
		{
			IEnumerator showDesignsEnumerator = ShowDesigns(designList, startIndex);
			StartCoroutine(showDesignsEnumerator);
			_showDesignsIEnumerators.Add(showDesignsEnumerator);
		}
	}
}

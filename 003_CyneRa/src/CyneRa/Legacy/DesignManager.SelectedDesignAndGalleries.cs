/*
 * Drives the design gallery and the selected-design pane: it fills browser cells from a list of
 * designs, tracks which cell and design are selected, runs the buy-design curator and purchase,
 * formats relative times, switches between galleries and shows the multi-class popup. The methods
 * share state on the manager, chiefly selectedGalleryItem, selectedDesign, currentGallery,
 * previousGallery, _buyDesignCurator and _multiClassVisible. ShowBuyDesignControls and
 * PurchaseActiveDesign read selectedDesign, so SetCurrentGalleryItem or
 * ShowSelectedGalleryItemAtStart must have set it first. ChangeGallery stops any coroutines held
 * in _showDesignsIEnumerators before it starts a new search or shows owned designs. ShowDesigns
 * always finishes through FinishChangingTheGallery, which decides whether the create-new-design
 * panel appears.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using SmartLocalization;
using ArabicSupport;
using DarkTonic.MasterAudio;
using System.Linq;
using DG.Tweening;
using CyneRa.Utilities;

namespace CyneRa.Legacy
{
public partial class DesignManager : MonoBehaviour
{
	#region Public functions
	
	/// <summary>
	/// Shows the designs.
	/// </summary>
	/// <param name="designList">Design list.</param>
	/// <param name="startIndex">Start index.</param>
	public IEnumerator ShowDesigns(List<DesignInfo> designList, int startIndex = 0)
	{
		// In image-maker mode no cells are filled, and the coroutine only runs
		// FinishChangingTheGallery at the end.
		if (!SocialManager.Instance.isImageMaker)
		{
			// Offline fallback: with no connection, outside my designs and with an empty list, the
			// gallery is reset and refilled from the filtered default designs, and the end of the
			// gallery is set to their count.
			if (!SocialManager.IsConnectedToInternet && !buttonMyDesigns.isSelected && designList.Count == 0)
			{
				ResetGallery(false, false);
				designList = GetFilteredDefaultDesigns();
				SetEndOfGallery(designList.Count);
			}

			// The online state is configured only on the first page, not when later pages are
			// appended.
			if (startIndex == 0) Instance.ConfigureGalleryOnlineState();

			if (currentGallery == buttonGallery || currentGallery == buttonOtherUsersDesigns)
			{
				// A short page marks the end of results: a later page with fewer designs than one
				// row, or a first page with fewer than the search limit. For example, with
				// columnCount 4 and startIndex 8, a page of 3 designs ends the gallery. The end is
				// set from the total searched count, not from this page's count.
				if ((startIndex != 0 && (designList.Count < wrapContent.columnCount)) ||
					(startIndex == 0 && designList.Count < GallerySearch.Instance.nLimit))
				{
					SetEndOfGallery(searchedDesigns.Count);
				}
			}

			// Waits one frame before touching any cells.
			yield return null;

			if ((designList.Count > 0))
			{
				for (int i = 0; i < designList.Count; i++)
				{
					// Cell positions run from startIndex, so page entries map to startIndex,
					// startIndex+1 and so on; entries with no cell are skipped and stay unshown.
					BrowserItemClick item = GetBrowserItemByIndex(startIndex + i);

					if (item == null)
				    	continue;

					DesignInfo designInfo = designList[i];

					if (designInfo != null)
					{
						// A cover is fetched only when there is no snapshot, the thumbnail URL is
						// non-empty and the device is online. It runs as its own coroutine tied to
						// item.realIndex, so the cell below is filled before the picture arrives.
						if (designInfo.GetThumbnailSnapshot() == null && designInfo.thumbnailUrl != "" && SocialManager.IsConnectedToInternet)
							StartCoroutine(SocialManager.Instance.GetCoverPicture(designInfo, true, true, item.gameObject, "", item.realIndex));

						item.SetDesignInfo(designInfo);
						item.gameObject.SetActive(true);
						item.RefreshDesignInfo();
					}
				}

				// Cells left over in a partial row are hidden. For example, columnCount 4 with 1
				// design at startIndex 8 deactivates cells 9, 10 and 11.
				if (designList.Count < wrapContent.columnCount)
				{
					int iDifference = wrapContent.columnCount - designList.Count;
					for (int i = 0; i < iDifference; i++)
					{
						BrowserItemClick item = GetBrowserItemByIndex(startIndex + designList.Count + i);

						if (item == null)
							continue;

						item.gameObject.SetActive(false);
					}
				}
			}

			if (startIndex == 0)
			{
				// On the first page the scroll view returns to its start position.
				gridPanel.GetComponent<UIScrollView>().ResetPosition();
				gridPanel.GetComponent<UIScrollView>().ResetPosition();
			}

			HideLoadingIndicator();
		}

		// This runs on every path, image-maker mode included. The create-new panel appears only
		// when the first page came back empty, meaning count 0 and startIndex 0.
		FinishChangingTheGallery(designList.Count > 0 || startIndex > 0);

		yield return null;
	}
	
	/// <summary>
	/// Sets the current gallery item.
	/// </summary>
	/// <param name="browserItem">Browser item.</param>
	public void SetCurrentGalleryItem(GameObject browserItem, bool dontShowHero = false)
	{
		// Deselects the previous cell: the pane is told it lost its selection, and
		// SelectOrDeselect is called once on the old cell before it is called on the new one.
		if (selectedGalleryItem != null)
		{
			SelectedGalleryItem.Instance.OnSelectionLost();
			
			selectedGalleryItem.GetComponent<BrowserItemClick>().SelectOrDeselect();

			if (selectedDesign != null)
			{
				// Prevent previous hi-res images from uploading in the selected gallery pane
				foreach (PhotoInfo pi in selectedDesign.photoList)
				{
					pi.photoHiRes = null;
					pi.photoThumbnail = null;
				}
			}
		}

		// Passing null clears the selection and takes the else branch below.
		selectedGalleryItem = browserItem;

		if (selectedGalleryItem != null)
		{
			BrowserItemClick clickedItem = selectedGalleryItem.GetComponent<BrowserItemClick>();
			// selectedDesign must be set before ShowSelectedGalleryItem, because that method reads
			// selectedDesign.designType and authorID.
			selectedDesign = clickedItem.designInfo;
			clickedItem.SelectOrDeselect();

			HideLoadingIndicator();

			ShowSelectedGalleryItem(clickedItem.designInfo.hasReplayData);
		}
		else
		{
			// With a null item, selectedDesign is cleared and the pane hidden only when the pane
			// is open; otherwise selectedDesign keeps its value.
			if (selectedGalleryItemRoot.activeSelf)
			{
				selectedDesign = null;
				HideSelectedGalleryItem(true, dontShowHero);
			}
		}
	}

	#region Buy Design

	/// <summary>
	/// The curator object for the buy prompt. It is created on demand, reused while it exists, and
	/// destroyed when hidden; Unity treats a destroyed object as null, so the next show creates a
	/// new one.
	/// </summary>
	GameObject _buyDesignCurator = null;
	
	/// <summary>
	/// Shows the buy design controls.
	/// </summary>
	public void ShowBuyDesignControls()
	{
		// An existing curator may still be sliding out. Stopping its tweens cancels that slide and
		// its oncomplete destroy call, so the slide-in below takes over.
		if (_buyDesignCurator == null)
		{
			_buyDesignCurator = (GameObject)Instantiate(buyDesignCuratorPrefab, curatorOffscreenTransform.transform.position, curatorOffscreenTransform.rotation);
		}
		else
		{
			iTween.Stop(_buyDesignCurator);
		}

		_buyDesignCurator.transform.localScale = Vector3.one * buyDesignCuratorScale;
		iTween.MoveTo(_buyDesignCurator, iTween.Hash("position", curatorOnscreenTransform.position, "time", 0.75f, "easetype", "easeOutQuad"));
		
		// The prompt text is chosen in order: a free design (cost 0), then a teacher (free for
		// teachers), then a purchase question. For example, cost 5 replaces "<cost>" with "5".
		// Arabic text is reflowed to the label's width in each case.
		if (selectedDesign.cost == 0)
		{
			string sText = LanguageManager.Instance.GetTextValue("CuratorFreeDesign");

			if (ArabicFixer.IsCurrentLanguageArabic)
			{
				sText = ArabicFixer.GetCorrectMultiLineText(sText, buyDesignLabel.width, buyDesignLabel.bitmapFont, buyDesignLabel.ArabicFontSize);
			}
			
			buyDesignLabel.text = sText;
		}
		else if (SocialManager.Instance.isTeacher)
		{
			string sText = LanguageManager.Instance.GetTextValue("CuratorFreeForTeachers");

			if (ArabicFixer.IsCurrentLanguageArabic)
			{
				sText = ArabicFixer.GetCorrectMultiLineText(sText, buyDesignLabel.width, buyDesignLabel.bitmapFont, buyDesignLabel.ArabicFontSize);
			}

			buyDesignLabel.text = sText;
		}
		else
		{
			string sText = LanguageManager.Instance.GetTextValue("CuratorPurchaseQuestion").Replace("<cost>", selectedDesign.cost.ToString());
			
			if (ArabicFixer.IsCurrentLanguageArabic)
			{
				sText = ArabicFixer.GetCorrectMultiLineText(sText, buyDesignLabel.width, buyDesignLabel.bitmapFont, buyDesignLabel.ArabicFontSize);
			}

			buyDesignLabel.text = sText;
		}

		buyDesignControls.SetActive(true);
		// Cleared on every show, so it is true only after the user pressed cancel on this prompt.
		manuallyCancelledDesignPurchase = false;

	}

	/// <summary>
	/// Cancels the buy design pressed.
	/// </summary>
	public void CancelBuyDesignPressed()
	{
		// Set before hiding, so code that runs afterwards can tell a cancel apart from a hide
		// after a purchase.
		manuallyCancelledDesignPurchase = true;
		HideBuyDesignControls();
	}

	/// <summary>
	/// Hides the buy design controls.
	/// </summary>
	public void HideBuyDesignControls(bool instant = false)
	{
		// With no curator this returns early and buyDesignControls stays as it is.
		if (_buyDesignCurator == null)
			return;

		if (instant)
		{
			Destroy(_buyDesignCurator);
		}
		else
		{
			// Slides offscreen over 0.5 s, then iTween calls DestroyBuyDesignCurator by name on
			// this object.
			iTween.MoveTo(_buyDesignCurator,
				iTween.Hash("position", curatorOffscreenTransform.position, "time", 0.5f, "easetype", "linear", "oncomplete", "DestroyBuyDesignCurator", "oncompletetarget", gameObject));
		}

		buyDesignControls.SetActive(false);


	}

	/// <summary>
	/// Destroys the buy design curator.
	/// </summary>
	void DestroyBuyDesignCurator()
	{
		// Target of the iTween oncomplete message sent by HideBuyDesignControls.
		Destroy(_buyDesignCurator);
	}

	/// <summary>
	/// Purchases the design.
	/// </summary>
	/// <param name="clearParentUID">If set to <c>true</c> clears the parent user ID.</param>
	/// <param name="isGame">If set to <c>true</c> the design is for a game.</param>
	public void PurchaseActiveDesign(bool clearParentUID = false, bool isGame = false, bool autoPurchase = false)
	{
		// Tokens are charged only to non-teachers and only when the cost is above zero.
		if (!SocialManager.Instance.isTeacher && selectedDesign.cost > 0)
		{
			int iTokensSpent = selectedDesign.cost;
			SocialManager.Instance.UsedTokens(iTokensSpent);
		}

		if (!autoPurchase)
		{
			// Automatic purchases make no sound.
			MasterAudio.PlaySoundAndForget("BuyItem");
		}

		// Hero looks take their own path. The purchase is sent only when online, its returned UID
		// is stored in waitingOnHeroLookUid, the wear-it-now button shows its loading indicator,
		// and the method returns before any design copy is made.
		if (selectedDesign.designType == EnuDesignType.HeroLook)
		{
			if (SocialManager.Instance.m_bIsConnectedToInternet)
			{
				waitingOnHeroLookUid = HeroEditor.Instance.PurchaseHeroLook(selectedDesign.globalUID);
			}

			HideBuyDesignControls();

			AnnotationsManager.Instance.HideNotes(true);
			AnnotationsManager.Instance.DisableViewDesignButtons();

			wearItNowButton.SetActive(true);
			wearItNowLoadingIndicator.SetActive(true);

			return;
		}

		// For other types, the design now loaded in ShapeManager becomes the user's own copy. Its
		// dates, edit count and editing time are reset so it counts as new.
		DesignInfo newDesignInfo = ShapeManager.Instance.GetDesign();
		newDesignInfo.modificationDate = DateTime.Now;
		newDesignInfo.creationDate = DateTime.Now;
		newDesignInfo.lastChange = DateTime.Now.Ticks;
		newDesignInfo.editCount = 0;
		newDesignInfo.editingTime = 0;
		if (isGame)
		{
			// Game designs take the challenge type of the active game.
			newDesignInfo.challengeType = (int)GameMaker.Instance.ActiveGame.challengeType;
		}

		// clearParentUID strips all parent attribution. Otherwise the purchase is reported with
		// the parent and new UIDs, and only when online; offline, the copy is still saved locally
		// below.
		if (clearParentUID)
		{
			newDesignInfo.parentAuthorID = 0;
			newDesignInfo.parentUID = "";
			newDesignInfo.parentAuthorName = "";
			newDesignInfo.parentLanguageCode = "";
		}
		else
		{
			string sNewDesignUID = newDesignInfo.globalUID;

			if (SocialManager.Instance.m_bIsConnectedToInternet)
				SocialManager.Instance.PurchaseDesign(newDesignInfo.parentUID, sNewDesignUID, true, HandleSocialEvents.Instance.gameObject);
		}

		// Saves on every path past the hero-look return, online or not.
		HandleSocialEvents.Instance.SaveChanges(newDesignInfo, false, 0, false, false);

		// Marks the current design as owned before the notes' editable state is refreshed below.
		ownerOfCurrentDesign = true;

		HideBuyDesignControls();
		
		AnnotationsManager.Instance.HideNotes(true);
		AnnotationsManager.Instance.DisableViewDesignButtons();

		AnnotationsManager.Instance.UpdateAllNotesEditableState();

		ShapeManager.Instance.ShowHideEditorSlidePanel(true);
 
		// Unclip Editor Camera
		ReferenceManagerSplash.Instance.editorShapesCamera.GetComponent<UIViewport>().bottomRight = ReferenceManagerSplash.Instance.editorBottomRight;

		// Voxel designs get the current colour selected again in the terrain editor.
		if (newDesignInfo.designType == EnuDesignType.Voxel)
			Singleton<World>.Instance.modifyTerrain.SelectColour(ReferenceManagerStart.Instance.currentColor, true);

		newDesignInfo.isNew = true;
		
		// The new-designs badge lights up only for non-game purchases and only when the world is
		// available to the user.
		if (!isGame && SocialManager.Instance.worldAvailableForUser)
			HomeMenu.Instance.newDesignsBadge.SetActive(true);
	}

	#endregion
	

	/// <summary>
	/// Gets the relative timespan.
	/// </summary>
	/// <returns>The relative timespan.</returns>
	/// <param name="creationDate">Creation date.</param>
	public string GetRelativeTimespan(DateTime creationDate, bool futureTime = false)
	{
		// Unit sizes in seconds, compared against delta below.
		int second = 1;
		int minute = 60 * second;
		int hour = 60 * minute;
		int day = 24 * hour;

		TimeSpan ts;
		// futureTime reverses the subtraction and drops the "ago" suffix. delta is absolute, so
		// the chosen bracket never depends on the sign.
		if (futureTime)
			ts = new TimeSpan(creationDate.Ticks - DateTime.Now.Ticks);
		else
			ts = new TimeSpan(DateTime.Now.Ticks - creationDate.Ticks);
			
		double delta = Math.Abs(ts.TotalSeconds);

		LanguageManager lm = LanguageManager.Instance;

		string timeAgo = futureTime ? "" : lm.GetTextValue("TimeAgo");
		string fullString = "";

		// Arabic puts the word before the number. In each bracket, counts up to 10 use the plural
		// key and larger counts use the singular key, and the seconds bracket does the same with
		// 10 as its cut-off.
		if(ArabicFixer.IsCurrentLanguageArabic)
		{
			if (delta < 1 * minute)
			{
				fullString = (ts.Seconds <= 10 ? lm.GetTextValue("TimeSeconds") : lm.GetTextValue("TimeSecond")) + " " + ts.Seconds.ToString() + " " + timeAgo;
			}
			else if (delta < 2 * minute)
			{
				fullString = lm.GetTextValue("TimeMinute") + " 1 " + timeAgo;
			}
			else if (delta < 45 * minute)
			{
				if (delta <= 10*minute)
				{
					fullString = lm.GetTextValue("TimeMinutes") + " " + ts.Minutes.ToString() + " " + timeAgo;
				}
				else
				{
					fullString = lm.GetTextValue("TimeMinute") + " " + ts.Minutes.ToString() + " " + timeAgo;
				}
			}
			else if (delta < 90 * minute)
			{
				fullString = lm.GetTextValue("TimeHour") + " 1 " + timeAgo;
			}
			else if (delta < 24 * hour)
			{
				if (delta <= 10 * hour)
				{
					fullString = lm.GetTextValue("TimeHours") + " " + ts.Hours.ToString() + " " + timeAgo;
				}
				else
				{
					fullString = lm.GetTextValue("TimeHour") + " " + ts.Hours.ToString() + " " + timeAgo;
				}
			}
			else if (delta < 48 * hour)
			{
				fullString = lm.GetTextValue("TimeYesterday");
			}
			else if (delta < 30 * day)
			{
				if (delta <= 10 * day)
				{
					fullString = lm.GetTextValue("TimeDays") + " " + ts.Days.ToString() + " " + timeAgo;
				}
				else
				{
					fullString = lm.GetTextValue("TimeDay") + " " + ts.Days.ToString() + " " + timeAgo;
				}
			}
			else if (delta < 365 * day)
			{
				// Months are whole 30-day blocks; for example, 75 days gives 2. A value of 1 or
				// less shows TimeMonth alone, with no number or suffix.
				int months = Convert.ToInt32(Math.Floor(ts.Days / 30.0));
				if (months <= 1)
				{
					fullString = lm.GetTextValue("TimeMonth");
				}
				else if (months <= 10)
				{
					fullString = lm.GetTextValue("TimeMonths") + " " + months.ToString() + " " + timeAgo;
				}
				else
				{
					fullString = lm.GetTextValue("TimeMonth") + " " + months.ToString() + " " + timeAgo;
				}
			}
			else
			{
				// Years are whole 365-day blocks; for example, 800 days gives 2. A value of 1 or
				// less shows TimeYear alone.
				int years = Convert.ToInt32(Math.Floor(ts.Days / 365.0));

				if (years <= 1)
				{
					fullString = lm.GetTextValue("TimeYear");
				}
				else if (years <= 10)
				{
					fullString = lm.GetTextValue("TimeYears") + " " + years.ToString() + " " + timeAgo;
				}
				else
				{
					fullString = lm.GetTextValue("TimeYear") + " " + years.ToString() + " " + timeAgo;
				}
			}
		}
		else
		{
			// Other languages put the number first. Brackets are checked in rising order; for
			// example, 50 minutes falls under 90 minutes and gives "1" with TimeMinute, and 30
			// hours falls under 48 hours and gives TimeYesterday.
			if (delta < 1 * minute)
			{
				// As low as 1 second
				fullString = ts.Seconds.ToString() + " " + (ts.Seconds == 1 ? lm.GetTextValue("TimeSecond") : lm.GetTextValue("TimeSeconds")) + " " + timeAgo;
			}
			else if (delta < 2 * minute)
			{
				// Minute
				fullString = "1 " + lm.GetTextValue("TimeMinute") + " " + timeAgo;
			}
			else if (delta < 45 * minute)
			{
				// As low as 2 minutes
				fullString = ts.Minutes.ToString() + " " + lm.GetTextValue("TimeMinutes") + " " + timeAgo;
			}
			else if (delta < 90 * minute)
			{
				// Hour
				fullString = "1 " + lm.GetTextValue("TimeHour") + " " + timeAgo;
			}
			else if (delta < 24 * hour)
			{
				// As low as 1 hour
				fullString = ts.Hours.ToString() + " " + lm.GetTextValue("TimeHours") + " " + timeAgo;
			}
			else if (delta < 48 * hour)
			{
				fullString = lm.GetTextValue("TimeYesterday");
			}
			else if (delta < 30 * day)
			{
				// Below 30 days, ts.Days is the full day count, so 12 days reads as 12 followed by
				// TimeDays.
				fullString = ts.Days.ToString() + " " + lm.GetTextValue("TimeDays") + " " + timeAgo;
			}
			else if (delta < 365 * day)
			{
				int months = Convert.ToInt32(Math.Floor(ts.Days / 30.0));
				// Months use the singular key at 1 or less; for example, 40 days gives 1 with
				// TimeMonth.
				fullString = months.ToString() + " " + (months <= 1 ? lm.GetTextValue("TimeMonth") : lm.GetTextValue("TimeMonths")) + " " + timeAgo;
			}
			else
			{
				int years = Convert.ToInt32(Math.Floor(ts.Days / 365.0));
				fullString = years.ToString() + " " + (years <= 1 ? lm.GetTextValue("TimeYear") : lm.GetTextValue("TimeYears")) + " " + timeAgo;
			}
		} 
		
		return fullString;
	}

	/// <summary>
	/// Shows the selected gallery item at start.
	/// </summary>
	/// <param name="design">Design.</param>
	public void ShowSelectedGalleryItemAtStart(DesignInfo design)
	{
		// Set first, because ShowSelectedGalleryItem reads selectedDesign. The author check below
		// dereferences design, so design must not be null.
		selectedDesign = design;

		// The user's own design opens from the profile's my-designs view with the hero parent
		// reset. Anyone else's design turns the home-screen cameras back on.
		if(design.authorID == SocialManager.Instance.m_nUserID)
		{
			UserSettings.Instance.OnShowProfileMasterPanelClicked(false);
			UserSettings.Instance.OnShowMyDesignsClicked(true);
			UserSettings.Instance.buttonProfile.ChangeSelection(false);
			UserSettings.Instance.profileSettings.SetActive(false);
			HeroEditor.Instance.SetHeroParentWithSpin(false, false);
		}
		else
		{
			EventManager.EnableHomeScreenCameras(true, false, false, false);
		}

		ShowSelectedGalleryItem(design != null && design.hasReplayData);
	}
	
	/// <summary>
	/// Shows the selected gallery item.
	/// </summary>
	/// <param name="hasReplayData">This only applies to behaviour cards</param>
	public void ShowSelectedGalleryItem(bool hasReplayData = false)
	{
		// Any open multi-class popup is closed before the pane opens.
		CloseMultiClassPopup();

		AnalyticsManager.Instance.shownGalleryEngagement = true;
		AnalyticsManager.Instance.LogEvent("SGI:Open");
		AnalyticsManager.Instance.LogScreen("selectedGalleryItem");
	
		selectedGalleryItemRoot.SetActive(true);

		SelectedGalleryItem.Instance.ToggleItemsOnSelectedGalleryScreen(false);

		// Only show the replay button if the thing we're viewing has replay data
		SelectedGalleryItem.Instance.replayButtonShield.SetActive(!hasReplayData || selectedDesign.designType != EnuDesignType.Shaper);

		// Only show for Pro Trainings if user is an admin specifically checking this pro training
		// this is so other profiles browsing the admin profile or contest design thread cannot see the training level
		SelectedGalleryItem.Instance.proTrainingButton.SetActive(
			hasReplayData &&
			selectedDesign.designType == EnuDesignType.Shaper &&
			SocialManager.Instance.isAdmin &&
			selectedDesign.authorID == SocialManager.Instance.m_nUserID
		);

		// Passes the comment-ban flag so the pane can set up its comment controls.
		SelectedGalleryItem.Instance.UpdateInfo(SocialManager.Instance.banComments);

		// The gallery stays hidden while the pane is open; HideSelectedGalleryItem turns it back
		// on.
		galleryRoot.SetActive(false);

		// switch off home screen cameras
		if (ReferenceManagerStart.Instance.uiBarsHomeScreenCamera != null)
		{
			// The camera component, its UICamera and its GameObject are all switched off;
			// HideSelectedGalleryItem turns all three back on under its own conditions.
			ReferenceManagerStart.Instance.uiBarsHomeScreenCamera.enabled = false;
			ReferenceManagerStart.Instance.uiBarsHomeScreenCamera.GetComponent<UICamera>().enabled = false;
			ReferenceManagerStart.Instance.uiBarsHomeScreenCamera.gameObject.SetActive(false);
		}

		SelectedGalleryItem.Instance.UpdateAuthorShieldColour();

		// hide the profile sort tabs if browsing our own designs.
		if (currentGallery == buttonMyDesigns)
		{
			UserSettings.Instance.profileSortTabsParent.SetActive(false);
		}
	}

	/// <summary>
	/// Hides the selected gallery item.
	/// </summary>
	/// <param name="ignoreHomeScreenCameras">If set to <c>true</c> ignore home screen cameras.</param>
	public void HideSelectedGalleryItem(bool ignoreHomeScreenCameras = false, bool dontShowHero = false, bool ignoreCompetitionCameras = false)
	{
		SelectedGalleryItem.Instance.CancelComment();
		SelectedGalleryItem.Instance.ResetPurchaseState();

		SelectedGalleryItem.Instance.ToggleItemsOnSelectedGalleryScreen(true, dontShowHero);
		SelectedGalleryItem.Instance.buyDesignPanel.SetActive(false);
		SelectedGalleryItem.Instance.myDesignsHighlight.SetActive(false);
		SelectedGalleryItem.Instance.setPricePanel.SetActive(false);

		// Competition mode decides which cameras come back and where the gallery sits.
		bool isCompetition = currentModule == EnuDesignType.Competition;

		galleryRoot.SetActive(true);

		galleryRoot.transform.localPosition = new Vector2(0f, 0f);

		// Home cameras return when outside competition mode and not told to skip them, or whenever
		// the my-designs tab is selected, even in a competition. Otherwise, a competition that
		// does not skip its cameras moves the gallery 62 units down and brings back the sort
		// buttons and the home page camera.
		if (ReferenceManagerStart.Instance.uiBarsHomeScreenCamera != null && ((!isCompetition && ignoreHomeScreenCameras == false) || HomeMenu.Instance.myDesignsTab.isSelected))
		{
			// switch home cameras back on			
			ReferenceManagerStart.Instance.uiBarsHomeScreenCamera.enabled = true;
			ReferenceManagerStart.Instance.uiBarsHomeScreenCamera.GetComponent<UICamera>().enabled = true;
			ReferenceManagerStart.Instance.uiBarsHomeScreenCamera.gameObject.SetActive(true);
		}
		else if (isCompetition && !ignoreCompetitionCameras)
		{
			galleryRoot.transform.localPosition = new Vector2(0f, -62f);

			ReferenceManagerStart.Instance.competitionSortButtons.SetActive(true);

			ReferenceManagerStart.Instance.homePageCamera.enabled = true;
			ReferenceManagerStart.Instance.homePageCamera.GetComponent<UICamera>().enabled = true;
			ReferenceManagerStart.Instance.homePageCamera.gameObject.SetActive(true);
		}

		if (currentGallery == buttonMyDesigns)
		{
			// The speech bubble picks its line from the owned count: 0 or 1 gives ShowNone, 2 to 4
			// gives ShowSome, and 5 or more gives ShowLots.
			if (ownedDesigns.Count <= 1)
			{
				ReferenceManagerStart.Instance.speechBubbleMyDesigns.SaySomething("ShowNone", "");
			}
			else if (ownedDesigns.Count < 5)
			{
				ReferenceManagerStart.Instance.speechBubbleMyDesigns.SaySomething("ShowSome", "");
			}
			else
			{
				ReferenceManagerStart.Instance.speechBubbleMyDesigns.SaySomething("ShowLots", "");
			}
		}

		if (galleryAttributionPanel.gameObject.activeSelf)
		{
			galleryAttributionPanel.Hide();
		}

		// Drops the pane's texture reference before the pane is deactivated.
		SelectedGalleryItem.Instance.designImage.mainTexture = null;

		selectedGalleryItemRoot.SetActive(false);
		// The snapshot texture is destroyed only when PerfManager reports low memory; otherwise it
		// is kept on the design.
		if ( (PerfManager.Instance.IsInLowMemoryState(15728640L) && selectedDesign != null) &&
			 (selectedDesign.snapshotTexture != null) )
		{
			Destroy(Instance.selectedDesign.snapshotTexture);
			selectedDesign.snapshotTexture = null;
		}

		SelectedGalleryItem.Instance.commentList.Clear();

		// The curator bubble stays up while a search description is active.
		if (string.IsNullOrEmpty(currentSearchDescription))
		{
			curatorSpeechBubble.Hide();
		}
	}

	/// <summary>
	/// Starts the change gallery when loaded.
	/// </summary>
	/// <param name="galleryButton">Gallery button.</param>
	public void StartChangeGalleryWhenLoaded(UIButtonSelectable galleryButton)
	{
		StartCoroutine(ChangeGalleryWhenLoaded(galleryButton));
	}

	/// <summary>
	/// Changes the gallery when loaded.
	/// </summary>
	/// <returns>The gallery when loaded.</returns>
	/// <param name="galleryButton">Gallery button.</param>
	public IEnumerator ChangeGalleryWhenLoaded(UIButtonSelectable galleryButton)
	{
		// Only my designs waits: the coroutine yields each frame while owned designs are still
		// loading and the device is online, and losing the connection ends the wait. Every other
		// gallery changes at once.
		if (galleryButton == buttonMyDesigns)
		{
			ShowLoadingIndicator(false);

			createNewDesignInfoPanel.SetActive(false);

			isOtherUserDesigns = false;
			
			while (HandleSocialEvents.Instance.isWaitingForOwnedDesigns && SocialManager.Instance.m_bIsConnectedToInternet == true)
			{
				yield return null;
			}
		}

		ChangeGallery(galleryButton);
	}

	/// <summary>
	/// Changes the gallery.
	/// </summary>
	/// <param name="galleryButton">Gallery button.</param>
	/// <param name="clearCurrentSearch">If set to <c>true</c> clear the current search.</param>
	/// <param name="hallOfFame">If set to <c>true</c> show the hall of fame.</param>
	/// <param name="currentEntires">If set to <c>true</c> show the current entries.</param>
	public void ChangeGallery(UIButtonSelectable galleryButton, bool clearCurrentSearch = true, bool hallOfFame = false, bool currentEntires = false)
	{
		// Timing log, written only when time stamps are enabled.
		if (MakerAssets.showTimeStamps)
			Debug.LogWarning("Timestamp: " + new TimeSpan(DateTime.Now.Ticks - MakerAssets.ticksAtStart).TotalSeconds.ToString("N2") +
			" - DesignManager->ChangeGallery beginning - changing to " + galleryButton.name + " from " + (Instance.currentGallery != null ? Instance.currentGallery.name : "none") + " previous " + (previousGallery != null ? previousGallery.name : "none"));
		
		ShowLoadingIndicator(false);

		UpdateDesignButtons(hallOfFame, galleryButton == buttonMyDesigns);
		createNewDesignInfoPanel.SetActive(false);
		// Every gallery except my designs shows its cells (with loading indicators) while it waits for the server.
		ResetGallery(showItems: galleryButton != buttonMyDesigns);

		// The "mine" branch covers the my-designs button and any gallery whose search scope is
		// Mine.
		if (galleryButton == buttonMyDesigns || GallerySearch.Instance.CurrentSelectedScope == ETwoButtonScopeLabel.Mine.ToString())
		{
			galleryButton.ChangeSelection(true);

			// A hero type other than exactly "HeroLook" is reset to "All" on entry.
			if (GallerySearch.Instance.selectedMyDesignsType.Contains("Hero") && GallerySearch.Instance.selectedMyDesignsType != "HeroLook")
				GallerySearch.Instance.selectedMyDesignsType = "All";
			
			if (!galleryRoot.activeSelf)
			{
				galleryRoot.SetActive(true);
			}
			
			// Hall of fame and current entries sit 62 units lower, leaving room for the
			// competition controls.
			if (hallOfFame | currentEntires)
			{
				galleryRoot.transform.localPosition = new Vector2(0f, -62f);
			}
			else
			{
				galleryRoot.transform.localPosition = new Vector2(0f, 0);
			}

			isOtherUserDesigns = false;
		}
		else if (galleryButton == buttonOtherUsersDesigns)
		{
			// Other users' designs deselect the public gallery button. currentGallery is left
			// unchanged, as the check further down shows.
			buttonGallery.ChangeSelection(false);
			isOtherUserDesigns = true;
		}
		else
		{
			buttonGallery.ChangeSelection(true);
			
			isOtherUserDesigns = false;
						
			if (!galleryRoot.activeSelf)
			{
				galleryRoot.SetActive(true);
			}
			
			if (hallOfFame | currentEntires)
			{
				galleryRoot.transform.localPosition = new Vector2(0f, -62f);
			}
			else
			{
				galleryRoot.transform.localPosition = new Vector2(0f, 0);
			}

			if (backButtonLabel)
			{
				backButtonLabel.text = LanguageManager.Instance.GetTextValue("GalleryPanel15");
			}
		}
		
		// Stop previous show gallery coroutines.
		foreach (IEnumerator ienu in _showDesignsIEnumerators)
		{
			if (ienu != null)
				StopCoroutine(ienu);
		}
		
		_showDesignsIEnumerators.Clear();

		// Clears the search box, its label and the remembered text together, so the resubmit below
		// sends an empty query.
		if (clearCurrentSearch)
		{
			GallerySearch.Instance.searchInput.value = "";
			GallerySearch.Instance.searchInput.label.text = "";
			GallerySearch.Instance.sPreviousInputText = "";

			buttonClearResultsObject.SetActive(false);
		}

		// Update scope and type filter values
		GallerySearch.Instance.GetCurrentSearchOptions(hallOfFame);

		// Entering the mine scope from another gallery while online, after an online change,
		// records that gallery in previousGallery and its options in
		// searchOptionsWhenSwitchingGalleries.
		if (galleryButton == buttonMyDesigns || GallerySearch.Instance.CurrentSelectedScope == ETwoButtonScopeLabel.Mine.ToString())
		{
			if (SocialManager.IsConnectedToInternet && onlineLastGalleryChange && currentGallery != buttonMyDesigns)
			{
				previousGallery = currentGallery;
				searchOptionsWhenSwitchingGalleries = previousSearchOptions;
			}
		}

		// This fixes the bug where it was showing all designs in the hero look panel when starting from the my designs tab and switching to hero look panel
		if (galleryButton != buttonOtherUsersDesigns)
			currentGallery = galleryButton;

		if (galleryButton == buttonMyDesigns || GallerySearch.Instance.CurrentSelectedScope == ETwoButtonScopeLabel.Mine.ToString())
		{
			// Owned designs are shown locally in the chosen order, and the loading label stays on
			// while they are still arriving.
			ShowFilteredOwnedDesigns(GallerySearch.Instance.sMyDesignsOrderBy);
			
			ownedDesignsLoadingLabel.SetActive(HandleSocialEvents.Instance.isWaitingForOwnedDesigns);
		}
		else
		{
			ownedDesignsLoadingLabel.SetActive(false);

			// Other galleries clear their results and resubmit the previous search. Competitions
			// outside the hall of fame search by competition id instead; for example, id 12 gives
			// "_cid12" with the competition title as its description.
			ClearSearchedDesigns();
			
			string previousSearch = GallerySearch.Instance.sPreviousInputText;
			string previousSearchDescription = GallerySearch.Instance.sPreviousSearchDescription;

			if (currentModule == EnuDesignType.Competition && !Instance.buttonHallOfFame.isSelected)
			{
				previousSearch = "_cid" + Competition.Instance.currentCompetitionDetails.id;
				previousSearchDescription = Competition.Instance.currentCompetitionDetails.title;
			}

			GallerySearch.Instance.OnSubmit(previousSearch, previousSearchDescription);

			previousGallery = null;
		}

		// Stored after the switch, so the next switch into the mine scope can record these
		// options.
		previousSearchOptions = GallerySearch.Instance.GetCurrentSearchOptions(hallOfFame);
	}

	/// <summary>
	/// The create-new-design panel shows only when the gallery ended up empty.
	/// </summary>
	private void FinishChangingTheGallery(bool galleryItemsExist)
	{
		createNewDesignInfoPanel.SetActive(!galleryItemsExist);
	}

	/// <summary>
	/// Closes the popup only if it is open; when it is closed, this does nothing.
	/// </summary>
	public void CloseMultiClassPopup()
	{
		if (_multiClassVisible)
		{
			ToggleMultiClassPopup(false);
		}
	}

	/// <summary>
	/// Toggles whether the multi class popup is visible or not
	/// </summary>
	/// <param name="withTween"><c>true</c> to animate and <c>false</c> for instant</param>
	public void ToggleMultiClassPopup(bool withTween)
	{
		// The visibility flag flips when this is called, not when the 0.15 s show delay ends.
		// Closing destroys every class button, brings the extension button and the disabled
		// controls back, and hides the popup.
		if (!_multiClassVisible)
		{
			StartCoroutine(ShowMultiClassPopupCoroutine());
		}
		else
		{
			// Remove the class buttons
			for (int i = popupMultipleClassButtonParent.childCount - 1; i >= 0; i--)
			{
				Destroy(popupMultipleClassButtonParent.GetChild(i).gameObject);
			}

			SwitchClassButton(true);

			foreach (GameObject go in disableForMultipleClassPanel)
			{
				go.SetActive(true);
			}

			multiClassPopup.SetActive(false);
		}
		_multiClassVisible = !_multiClassVisible;
	}

	private void SwitchClassButton(bool multiClass)
	{
		buttonClassMultipleExtension.SetActive(multiClass);
	}

	/// <summary>
	/// Controls under the popup are disabled at once; the popup itself appears after 0.15 s.
	/// </summary>
	public IEnumerator ShowMultiClassPopupCoroutine()
	{
		// Disable buttons under this panel
		foreach (GameObject go in disableForMultipleClassPanel)
		{
			go.SetActive(false);
		}

		SwitchClassButton(false);

		yield return new WaitForSeconds(0.15f);

		multiClassPopup.SetActive(true);

		// The main class needs both a class assignment and an active OAuth class. Its button
		// slides to x 84 and shows the class name label.
		bool hasMainClass = UserSettings.Instance.IsAssignedToAnyClass && SocialManager.Instance.GetActiveOAuthClass() != null;
		if (hasMainClass)
		{
			// Main Class should be left aligned as it should remain in the same, original spot
			GameObject mainClassButton = NGUITools.AddChild(popupMultipleClassButtonParent.gameObject, classButtonPrefab);
			mainClassButton.GetComponent<UISprite>().spriteName = "MAK_Gallery Buttons-Class";
			mainClassButton.GetComponentInChildren<UILabel>().text = UserSettings.Instance.classNameLabel.text;
			EventDelegate ed = new EventDelegate(this, "SelectOAuthClass");
			ed.parameters[0] = new EventDelegate.Parameter(SocialManager.Instance.GetActiveOAuthClass().title);
			mainClassButton.GetComponent<UIButton>().onClick.Add(ed);
			iTween.MoveTo(mainClassButton, iTween.Hash("x", 84, "islocal", true, "time", 0.5f, "easetype", "easeOutCubic"));
		}

		int classCount = 0;
		// loop in oauth class list 
		for (int i = 0; i < SocialManager.Instance.oAuthClasses.Count; i++)
		{
			OAuthClass oauthClasse = SocialManager.Instance.oAuthClasses[i];
			// Every class except the active one gets a button that selects it by title.
			if(SocialManager.Instance.GetActiveOAuthClass() != oauthClasse)
			{
				GameObject classButton = NGUITools.AddChild(popupMultipleClassButtonParent.gameObject, classButtonPrefab);
				EventDelegate ed = new EventDelegate(this, "SelectOAuthClass");
				ed.parameters[0] = new EventDelegate.Parameter(oauthClasse.title);
				classButton.GetComponent<UIButton>().onClick.Add(ed);
				// Buttons line up 84 units apart after the main slot. For example, with a main
				// class the first extra button goes to (0+2)*84 = 168; without one it goes to 84.
				float xPosition = (classCount + (hasMainClass ? 2 : 1)) * 84;
				iTween.MoveTo(classButton, iTween.Hash("x", xPosition, "islocal", true, "time", 0.5f, "easetype", "easeOutCubic"));
				classCount++;
				// The label is set three frames later through SetLabel, not right away.
				StartCoroutine(SetLabel(oauthClasse.title, classButton.GetComponentInChildren<UILabel>()));
			}
		}
	}

	/// <summary>
	/// Waits three frames before setting the label text.
	/// </summary>
	private IEnumerator SetLabel(string text, UILabel label)
	{
		yield return null;
		yield return null;
		yield return null;

		label.text = text;
	}

	/// <summary>
	/// Looks up the first class whose title matches; duplicate titles resolve to the first one in
	/// the list. An unknown title logs an error and returns.
	/// </summary>
	public void SelectOAuthClass(string oAuthClassName)
	{
		OAuthClass oAuthClass = null;
		foreach (OAuthClass sOAuthClass in SocialManager.Instance.oAuthClasses)
		{
			if (sOAuthClass.title == oAuthClassName)
			{
				oAuthClass = sOAuthClass;
				break;
			}
		}

		if (oAuthClass == null)
		{
			Debug.LogError("trying to select an oauth class that doesn't exist with title - " + oAuthClassName);
			return;
		}

		// Moves the active flag from the old class to the new one. Selecting the class that is
		// already active changes nothing.
		if (SocialManager.Instance.GetActiveOAuthClass() != oAuthClass)
		{
			OAuthClass previousOAuthClass = SocialManager.Instance.GetActiveOAuthClass();
			if (previousOAuthClass != null)
			{
				previousOAuthClass.isActive = false;
			}

			if (oAuthClass != null)
			{
				oAuthClass.isActive = true;
			}
		}
	}

	#endregion
}
}

/*
 * A gallery cell that shows one DesignInfo: it fills labels, icons and a thumbnail from it and
 * handles taps, likes and view counting. SetDesignInfo subscribes to the design's change event, so
 * every change re-runs RefreshDesignInfo. Clear unsubscribes and blanks the cell so it can be
 * given another design. RefreshDesignInfo picks where the image comes from, and any texture is
 * applied later by the ShowImage coroutine through OnImageReceived. A static timestamp spaces
 * image reveals across all cells, and OnEnable catches up on images that arrived while the cell
 * was inactive.
 */
using System.Collections;
using DarkTonic.MasterAudio;
using CyneRa.Extensions;
using SmartLocalization;
using UnityEngine;

namespace CyneRa.Legacy
{
	/// <summary>
	/// Inherits realIndex from WrapObject, and ShowImage compares it against the gallery's current
	/// start and end indices.
	/// </summary>
	public class BrowserItemClick : WrapObject
	{
		/// <summary>
		/// Assign this only through SetDesignInfo, so that the change handler stays paired with it.
		/// Clear sets it back to null. RefreshDesignInfo reads it without a null check, so it needs
		/// a design assigned first.
		/// </summary>
		[HideInInspector]
		public DesignInfo designInfo;

		public ButtonClicker buttonClicker;

		/// <summary>
		/// When set, SelectDesign leaves the editor and hides the challenge screen, and a counted
		/// view marks the selected item as coming from a challenge polaroid.
		/// </summary>
		public bool isPolaroid;

		/// <summary>
		/// When set, ShowImage applies the texture but leaves uvRect as it is.
		/// </summary>
		public bool ignoreUVs;

		/// <summary>
		/// Template cells hand the tap to GameBrowser.SelectTemplate and skip view counting and
		/// selection.
		/// </summary>
		public bool isTemplate;

		public GameObject selectedObject;

		public GameObject newIndicator;

		public GameObject likeButton;

		public GameObject offlineImage;

		public GameObject attributionObject;

		public GameObject attributionPlus;

		public Transform attributionParent;

		/// <summary>
		/// Shown when a design has no image source and hidden once a texture is applied.
		/// </summary>
		public GameObject tapMe;

		public GameObject loadingParent;

		/// <summary>
		/// The code that uses this also toggles loadingParent without checking it, so both must be
		/// assigned together.
		/// </summary>
		public GameObject bodyParent;

		public UISprite background;

		public UIButtonSelectable selectableButton;

		public UITexture designPicture;

		public UISprite designPictureAltSprite;

		public UILabel labelAuthor;

		public UILabel labelTitle;

		public UILabel labelDescription;

		public UILabel labelLikes;

		public UILabel labelViews;

		public UILabel labelComments;

		public UISprite spriteEditable;

		public UISprite spriteShared;

		public UISprite spriteComments;

		public GameObject winnerRibbonObject;

		/// <summary>
		/// Changes the UV math in ShowImage to a fixed 2.08 scale with no aspect normalisation.
		/// </summary>
		public bool inShapeExplorer;

		public GameObject noResultObject;

		public GameObject remixObject;

		public GameObject ownCopyObject;

		public GameObject challengeObject;

		public GameObject printSlotObject;

		public GameObject noteObject;

		public UISprite heartSprite;

		public bool ignoreHeartSprite;

		/// <summary>
		/// Toggled by SelectOrDeselect. When set, ShowImage also updates the open selected-item
		/// view.
		/// </summary>
		[HideInInspector]
		public bool isSelected;

		/// <summary>
		/// Either assigned in the inspector or created lazily by RefreshDesignInfo when a thumbnail
		/// URL has to be downloaded.
		/// </summary>
		public LoadingIndicator myLoadingIndicator;

		/// <summary>
		/// Holds only the most recently spawned particle. It is destroyed on unlike or on Clear.
		/// </summary>
		private GameObject _heartParticle;

		/// <summary>
		/// Static, so one timestamp is shared by every cell and image reveals are spaced at least
		/// 0.02 s apart across the whole gallery.
		/// </summary>
		private static float timeLastImageShown = 0f;

		/// <summary>
		/// OnImageReceived cannot start its coroutine while the object is inactive. This catches up
		/// by re-showing when the design's snapshot differs from the texture on display.
		/// </summary>
		private void OnEnable()
		{
			if (designInfo != null)
			{
				Texture2D thumbnailSnapshot = designInfo.GetThumbnailSnapshot();
				if (thumbnailSnapshot && designPicture.mainTexture != thumbnailSnapshot)
				{
					OnImageReceived();
				}
			}
		}

		private void OnDisable()
		{
		}

		/// <summary>
		/// Unsubscribes so that the design's event no longer calls into a destroyed component.
		/// </summary>
		private void OnDestroy()
		{
			if (designInfo != null)
			{
				designInfo.onDesignChangedE -= OnDesignChanged;
			}
		}

		/// <summary>
		/// Updates the heart, particle and count on screen before raising the like event. The shown
		/// count is computed locally from designInfo.likes and is not written back.
		/// </summary>
		public void LikeUnlikeButtonClicked(UISprite btn)
		{
			if (designInfo == null)
			{
				return;
			}
			bool isLiking = !designInfo.isLikedByMe;
			btn.spriteName = (isLiking ? "MAK_Heart Solid" : "MAK_Heart Outline");
			if (isLiking)
			{
				_heartParticle = NGUITools.AddChild(heartSprite.gameObject, DesignManager.Instance.heartParticlePrefab);
			}
			else if (_heartParticle)
			{
				UnityEngine.Object.Destroy(_heartParticle);
			}
			// Liking with likes = 5 shows 6. Unliking with likes = 0 shows 0, never −1.
			int likeCount = (isLiking ? (designInfo.likes + 1) : ((designInfo.likes > 0) ? (designInfo.likes - 1) : 0));
			labelLikes.text = UserSettings.Instance.NumberToShortString(likeCount);
			if (HomeMenu.Instance.galleryTab.isSelected)
			{
				AnalyticsManager.Instance.shownGalleryEngagement = true;
			}
			AnalyticsManager.Instance.LogEvent("Gallery:Button:Like");
			EventManager.LikeOrUnlikeDesign(designInfo);
			buttonClicker.mouseDownSound = (designInfo.isLikedByMe ? "HeartDownUnlike" : "HeartDownLike");
		}

		public void SelectOrDeselect()
		{
			isSelected = !isSelected;
			if (selectableButton)
			{
				selectableButton.ChangeSelection(isSelected);
			}
		}

		/// <summary>
		/// Taps are ignored while the design waits for a server response, and also while the
		/// selected-challenge panel is active.
		/// </summary>
		public void OnClick()
		{
			if (designInfo != null && !designInfo.waitingForResponse)
			{
				if (isTemplate)
				{
					GameBrowser.Instance.SelectTemplate(this);
					return;
				}
				if (!ChallengeBrowser.Instance.selectedChallengePanel.activeInHierarchy)
				{
					// A view counts only for a design with a real author other than the current or
					// default user, only while online, and only once per globalUID in
					// designsViewed. The local count and label go up before the server call.
					if (designInfo != null && designInfo.authorID != 0 && designInfo.authorID != SocialManager.Instance.m_nUserID && designInfo.authorID != SocialManager.Instance.m_nDefaultUserID && SocialManager.IsConnectedToInternet && !HandleSocialEvents.Instance.designsViewed.Contains(designInfo.globalUID))
					{
						designInfo.views++;
						labelViews.text = UserSettings.Instance.NumberToShortString(designInfo.views);
						HandleSocialEvents.Instance.designsViewed.Add(designInfo.globalUID);
						SocialManager.Instance.IncrementViewCount(designInfo.globalUID);
						if (isPolaroid)
						{
							SelectedGalleryItem.Instance.fromChallengePolaroid = true;
						}
					}
					if (ReferenceManagerStart.Instance.zoneIsoPanel.activeSelf)
					{
						ReferenceManagerStart.Instance.competitionSortButtons.SetActive(false);
					}
					SelectDesign();
				}
			}
		}

		/// <summary>
		/// Applies the same view-counting rule as OnClick. It then opens the design through
		/// NotificationsManager instead of SelectDesign and flags the selected item as coming from
		/// a user challenge.
		/// </summary>
		public void GoToFromChallenge()
		{
			if (designInfo != null)
			{
				if (designInfo != null && designInfo.authorID != 0 && designInfo.authorID != SocialManager.Instance.m_nUserID && designInfo.authorID != SocialManager.Instance.m_nDefaultUserID && SocialManager.IsConnectedToInternet && !HandleSocialEvents.Instance.designsViewed.Contains(designInfo.globalUID))
				{
					designInfo.views++;
					labelViews.text = UserSettings.Instance.NumberToShortString(designInfo.views);
					HandleSocialEvents.Instance.designsViewed.Add(designInfo.globalUID);
					SocialManager.Instance.IncrementViewCount(designInfo.globalUID);
				}
				if (ReferenceManagerStart.Instance.zoneIsoPanel.activeSelf)
				{
					ReferenceManagerStart.Instance.competitionSortButtons.SetActive(false);
				}
				DesignManager.Instance.SetCurrentGalleryItem(base.gameObject);
				NotificationsManager.Instance.OpenTargetDesign(designInfo);
				SelectedGalleryItem.Instance.fromUserChallenge = true;
			}
		}

		/// <summary>
		/// For polaroids, cameThroughChallenge is forced true only while leaving the editor and
		/// hiding the challenge screen, then restored to its earlier value.
		/// </summary>
		public void SelectDesign()
		{
			if (designInfo != null)
			{
				DesignManager.Instance.SetCurrentGalleryItem(base.gameObject);
				if (isPolaroid)
				{
					bool cameThroughChallenge = ChallengeManager.Instance.cameThroughChallenge;
					ChallengeManager.Instance.cameThroughChallenge = true;
					DesignManager.Instance.LeaveEditor(false);
					ChallengeManager.Instance.HideChallengeScreen();
					EventManager.EnableHomeScreenCameras(false);
					ChallengeManager.Instance.cameThroughChallenge = cameThroughChallenge;
				}
			}
		}

		/// <summary>
		/// Waits frame by frame until 0.02 s have passed since the last reveal by any cell. For
		/// example, two cells called in the same frame reveal at least 0.02 s apart.
		/// </summary>
		private IEnumerator ShowImage()
		{
			while (Time.time - timeLastImageShown < 0.02f)
			{
				yield return null;
			}
			timeLastImageShown = Time.time;
			if (designInfo != null)
			{
				Texture2D thumbnailSnapshot = designInfo.GetThumbnailSnapshot();
				// Does nothing when this texture is already on display. A null snapshot still lets
				// the loader, selection and body updates below run.
				if (designPicture.mainTexture != thumbnailSnapshot)
				{
					if (thumbnailSnapshot)
					{
						if (tapMe)
						{
							tapMe.SetActive(false);
						}
						designPicture.mainTexture = thumbnailSnapshot;
						designPicture.name = string.Concat("Picture size: ", designPicture.mainTexture.width, "x", designPicture.mainTexture.height);
						if (!ignoreUVs)
						{
							// Crops the texture to the widget's aspect. A 200×150 widget with a
							// 400×400 texture gives 0.5 × 0.375, which is normalised by 0.5 to a
							// rect of (0, 0.125, 1, 0.75). In the shape explorer, 2.08 × 200/400
							// gives 1.04 with an x of −0.02, which shows slightly past the texture
							// edges.
							float scale = (inShapeExplorer ? 2.08f : 1f);
							float uvWidth = scale * (float)designPicture.width / (float)designPicture.mainTexture.width;
							float uvHeight = scale * (float)designPicture.height / (float)designPicture.mainTexture.height;
							if (!inShapeExplorer)
							{
								float maxUv = Mathf.Max(uvWidth, uvHeight);
								if (maxUv > 0f)
								{
									uvWidth /= maxUv;
									uvHeight /= maxUv;
								}
							}
							designPicture.uvRect = new Rect(0.5f * (1f - uvWidth), 0.5f * (1f - uvHeight), uvWidth, uvHeight);
						}
					}
					// An existing indicator means the cell was loading. The pop sound plays only
					// for a cell that is visible and strictly inside the current gallery index
					// range, or for a challenge polaroid.
					if (myLoadingIndicator)
					{
						bool isVisible = true;
						// Only cells inside a UIWrapContent get the clip test. The item's y plus
						// its parent's y, together with half the item size, must overlap the grid
						// panel's clip region vertically.
						if (base.transform.parent.GetComponent<UIWrapContent>() != null)
						{
							float clipHeight = DesignManager.Instance.gridPanel.GetComponent<UIPanel>().finalClipRegion.w;
							float clipCenterY = DesignManager.Instance.gridPanel.GetComponent<UIPanel>().finalClipRegion.y;
							float clipOffsetY = DesignManager.Instance.gridPanel.GetComponent<UIPanel>().clipOffset.y;
							float itemY = base.transform.localPosition.y + base.transform.parent.transform.localPosition.y;
							float itemTop = itemY + 0.5f * base.transform.parent.GetComponent<UIWrapContent>().itemSize;
							isVisible = itemY - 0.5f * base.transform.parent.GetComponent<UIWrapContent>().itemSize < clipCenterY + 0.5f * clipHeight && itemTop > clipCenterY - 0.5f * clipHeight;
						}
						if ((isVisible && myLoadingIndicator.gameObject.activeSelf && realIndex > DesignManager.Instance.currentGalleryStartIndex && realIndex < DesignManager.Instance.currentGalleryEndIndex) || ChallengeManager.Instance.IsChallengePolaroid(this))
						{
							MasterAudio.PlaySoundAndForget("ItemPopIn", 1f, HelperExtension.GetRandomMusicalPitch());
						}
						myLoadingIndicator.gameObject.SetActive(false);
					}
					if (isSelected)
					{
						if (DesignManager.Instance.selectedGalleryItemRoot.activeSelf)
						{
							SelectedGalleryItem.Instance.RefreshDesignImage(designInfo.snapshotTexture != null || thumbnailSnapshot != null);
						}
						else
						{
							SelectedGalleryItem.Instance.HideLoadingIndicator();
						}
					}
					if (bodyParent)
					{
						loadingParent.SetActive(false);
						bodyParent.SetActive(true);
						iTween.PunchScale(bodyParent, iTween.Hash("amount", Vector3.one * 0.2f, "time", 1f));
					}
				}
			}
		}

		/// <summary>
		/// StartCoroutine cannot run on an inactive object, so inactive cells rely on OnEnable to
		/// show the image later.
		/// </summary>
		public void OnImageReceived()
		{
			if (base.gameObject.activeInHierarchy)
			{
				StartCoroutine(ShowImage());
			}
		}

		/// <summary>
		/// canvasInfo must be non-null, because the handler is added to it unconditionally.
		/// </summary>
		public void SetDesignInfo(DesignInfo canvasInfo)
		{
			if (designInfo != null)
			{
				designInfo.onDesignChangedE -= OnDesignChanged;
			}
			designInfo = canvasInfo;
			// Removes the handler from the previous design first; OnDestroy unsubscribes from the
			// design held at that time.
			designInfo.onDesignChangedE += OnDesignChanged;
		}

		/// <summary>
		/// Fills text and icons first and returns early when ignoreImages is set. It then picks the
		/// image source in this order: pending response, ready snapshot, atlas sprite, downloadable
		/// URL while online, and finally a blank picture with tapMe.
		/// </summary>
		public void RefreshDesignInfo(bool ignoreImages = false)
		{
			if (labelTitle)
			{
				// An empty title falls back to a localised text. Arabic shaping is applied only to
				// real titles.
				string title = ((!(designInfo.title == "")) ? designInfo.title : LanguageManager.Instance.GetTextValue("DetailsPanel31"));
				if (designInfo.title != "" && ArabicSupport.ArabicFixer.HasArabicCharacters(title))
				{
					title = ArabicSupport.ArabicFixer.Fix(title);
				}
				labelTitle.text = title;
				TweenPosition titleTween = labelTitle.GetComponent<TweenPosition>();
				if (titleTween)
				{
					float titleWidth = labelTitle.width;
					UIPanel titlePanel = labelTitle.transform.parent.GetComponent<UIPanel>();
					// Titles wider than the panel minus 10 scroll as a marquee. A 300-wide label
					// in a 200-wide panel tweens to x = −(100) − 20 = −120. Otherwise the tween is
					// stopped and the label reset to the origin.
					if (titleWidth > titlePanel.width - 10f)
					{
						titleTween.enabled = true;
						titleTween.to.x = 0f - (titleWidth - titlePanel.width) - 20f;
						titleTween.duration = titleTween.to.x / 6f;
						titleTween.PlayForward();
					}
					else if (titleTween.enabled)
					{
						titleTween.enabled = false;
						labelTitle.transform.localPosition = Vector3.zero;
					}
				}
			}
			if (labelAuthor)
			{
				// One name is shown when there is no base parent, the base parent is the author,
				// or the design is linked with challengeType 0. Otherwise the base parent's and
				// the author's names are shown in two colours.
				bool singleAuthor = designInfo.baseParentAuthorID == 0 || designInfo.baseParentAuthorID == designInfo.authorID || (designInfo.linkedId != -1 && designInfo.challengeType == 0);
				string authorText;
				if (singleAuthor)
				{
					if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic)
					{
						authorText = "[c][F27B7D]" + designInfo.authorName + "[-][/c] " + LanguageManager.Instance.GetTextValue("DetailsPanel1");
					}
					else
					{
						authorText = LanguageManager.Instance.GetTextValue("DetailsPanel1") + " [c][F27B7D]" + designInfo.authorName + "[-][/c]";
					}
				}
				else
				{
					if (ArabicSupport.ArabicFixer.IsCurrentLanguageArabic)
					{
						string arabicText = "[c][9E58A2]" + designInfo.baseParentAuthorName + "[-][/c] " + LanguageManager.Instance.GetTextValue("DetailsPanel1") + "\r\n[c][F27B7D]" + designInfo.authorName + "[-][/c] و";
						authorText = arabicText;
					}
					else
					{
						authorText = LanguageManager.Instance.GetTextValue("DetailsPanel1") + " [c][9E58A2]" + designInfo.baseParentAuthorName + "[-][/c]\nand [c][F27B7D]" + designInfo.authorName + "[-][/c]";
					}
				}
				labelAuthor.text = authorText;
				TweenPosition authorTween = labelAuthor.GetComponent<TweenPosition>();
				if (authorTween)
				{
					float authorWidth = labelAuthor.width;
					UIPanel authorPanel = labelAuthor.transform.parent.GetComponent<UIPanel>();
					if (authorWidth > authorPanel.width - 10f)
					{
						authorTween.enabled = true;
						authorTween.to.x = 0f - (authorWidth - authorPanel.width) - 20f;
						authorTween.duration = authorTween.to.x / 6f;
						authorTween.PlayForward();
					}
					else if (authorTween.enabled)
					{
						authorTween.enabled = false;
						labelAuthor.transform.localPosition = new Vector3(0f, labelAuthor.transform.localPosition.y, 0f);
					}
				}
			}
			// likeButton is toggled without a check, so it must be assigned whenever offlineImage
			// is.
			if (offlineImage)
			{
				offlineImage.SetActive(!SocialManager.Instance.m_bIsConnectedToInternet);
				likeButton.SetActive(SocialManager.Instance.m_bIsConnectedToInternet);
			}
			if (labelLikes)
			{
				labelLikes.text = UserSettings.Instance.NumberToShortString(designInfo.likes);
			}
			if (labelViews)
			{
				labelViews.text = UserSettings.Instance.NumberToShortString(designInfo.views);
			}
			if (labelComments)
			{
				labelComments.text = UserSettings.Instance.NumberToShortString(designInfo.comments);
				labelComments.enabled = designInfo.comments > 0;
			}
			if (spriteEditable)
			{
				spriteEditable.enabled = designInfo.authorID == 0 || designInfo.authorID == SocialManager.Instance.m_nUserID || designInfo.authorID == SocialManager.Instance.m_nDefaultUserID || designInfo.isCustomisable;
			}
			if (spriteShared)
			{
				spriteShared.enabled = designInfo.isShared;
			}
			if (spriteComments)
			{
				spriteComments.enabled = designInfo.comments > 0;
			}
			// A remix has a base parent, no linked status, a base parent by another user, and is
			// not a challengeType-0 link.
			bool isRemix = designInfo.baseParentUID != string.Empty && designInfo.linkedStatus == string.Empty && designInfo.baseParentAuthorID != SocialManager.Instance.m_nUserID && (designInfo.linkedId == -1 || designInfo.challengeType != 0);
			if (remixObject)
			{
				remixObject.SetActive(isRemix);
			}
			if (ownCopyObject)
			{
				// Marks the user's own copies: an unlinked design whose base parent is the user's,
				// or one whose direct parent is the user's. It never shows together with the remix
				// badge.
				ownCopyObject.SetActive(!isRemix && ((designInfo.baseParentUID != string.Empty && designInfo.linkedStatus == string.Empty && designInfo.baseParentAuthorID == SocialManager.Instance.m_nUserID) || (designInfo.parentUID != string.Empty && designInfo.parentAuthorID == SocialManager.Instance.m_nUserID)));
			}
			if (winnerRibbonObject)
			{
				// Reads remixObject.activeSelf as set just above, so remixObject must be assigned
				// whenever the ribbon is.
				if (designInfo.linkedStatus == "winner" || designInfo.linkedStatus == "school winner" || designInfo.linkedStatus == "runner up" || designInfo.linkedStatus == "school runner up" || designInfo.linkedStatus == "entry" || (designInfo.linkedId > 0 && designInfo.challengeType == -1 && !remixObject.activeSelf))
				{
					winnerRibbonObject.SetActive(true);
					winnerRibbonObject.GetComponent<UISprite>().spriteName = Competition.Instance.GetSpriteNameFromSubmissionStatus(designInfo.linkedStatus);
				}
				else
				{
					winnerRibbonObject.SetActive(false);
				}
			}
			if (challengeObject)
			{
				challengeObject.SetActive(designInfo.linkedId > 0 && designInfo.challengeType >= 0 && !remixObject.activeSelf);
			}
			if (printSlotObject && noteObject)
			{
				// The print slot moves 36 units left when the note icon is also shown.
				printSlotObject.transform.localPosition = (designInfo.isAnnotated ? new Vector2(-36f, 0f) : Vector2.zero);
				printSlotObject.SetActive(designInfo.isInPrintQueue);
				noteObject.SetActive(designInfo.isAnnotated);
			}
			if (heartSprite && !ignoreHeartSprite)
			{
				heartSprite.spriteName = (designInfo.isLikedByMe ? "MAK_Heart Solid" : "MAK_Heart Outline");
			}
			if (buttonClicker)
			{
				buttonClicker.mouseDownSound = (designInfo.isLikedByMe ? "HeartDownUnlike" : "HeartDownLike");
			}
			if (newIndicator)
			{
				// isNew is cleared right after it is read, so the indicator appears only on the
				// first refresh that sees it.
				newIndicator.SetActive(designInfo.authorID == SocialManager.Instance.m_nUserID && designInfo.isNew);
				designInfo.isNew = false;
			}
			if (ignoreImages)
			{
				return;
			}
			// While a response is pending, any snapshot already present is shown and the loader
			// stays up.
			if (designInfo.waitingForResponse)
			{
				if (designInfo.snapshotThumbnail)
				{
					OnImageReceived();
				}
				if (myLoadingIndicator)
				{
					myLoadingIndicator.gameObject.SetActive(true);
				}
				return;
			}
			if (designPictureAltSprite)
			{
				designPictureAltSprite.gameObject.SetActive(false);
			}
			if (designInfo.snapshotThumbnail)
			{
				OnImageReceived();
				return;
			}
			if (designPictureAltSprite && designInfo.thumbnailUrl.StartsWith("atlas://"))
			{
				designPictureAltSprite.gameObject.SetActive(true);
				designPictureAltSprite.spriteName = designInfo.thumbnailUrl.Substring(8);
				return;
			}
			if (designInfo.thumbnailUrl != "" && SocialManager.Instance.m_bIsConnectedToInternet)
			{
				if (myLoadingIndicator)
				{
					myLoadingIndicator.gameObject.SetActive(true);
					return;
				}
				// Built under the picture's parent with the picture's scale and x/y, keeping its
				// own z. Hover and press on the loader are forwarded to this cell.
				myLoadingIndicator = PopupManager.CreateLoadingIndicator(designPicture.transform.parent.gameObject, true).GetComponent<LoadingIndicator>();
				myLoadingIndicator.SetSize(designPicture.transform.localScale);
				myLoadingIndicator.transform.localPosition = new Vector3(designPicture.transform.localPosition.x, designPicture.transform.localPosition.y, myLoadingIndicator.transform.localPosition.z);
				myLoadingIndicator.forwardEvents.onHover = true;
				myLoadingIndicator.forwardEvents.onPress = true;
				myLoadingIndicator.forwardEvents.target = base.gameObject;
				return;
			}
			// With no snapshot, sprite or reachable URL, the picture is blanked and tapMe shown.
			designPicture.mainTexture = null;
			if (tapMe)
			{
				tapMe.SetActive(true);
				// Hides the loading indicator when one has been created.
				if (myLoadingIndicator)
				{
					myLoadingIndicator.gameObject.SetActive(false);
				}
				if (loadingParent)
				{
					loadingParent.SetActive(false);
				}
				if (bodyParent)
				{
					bodyParent.SetActive(true);
				}
			}
		}

		/// <summary>
		/// Also refreshes the open selected-item view when it is showing this same design.
		/// </summary>
		private void OnDesignChanged()
		{
			if (designInfo != null)
			{
				RefreshDesignInfo();
				if (DesignManager.Instance.selectedDesign == designInfo && DesignManager.Instance.selectedGalleryItemRoot.activeSelf)
				{
					SelectedGalleryItem.Instance.UpdateInfo(false);
				}
			}
		}

		/// <summary>
		/// Resets the cell for reuse. showLoadingIndicator only reactivates an indicator that
		/// already exists.
		/// </summary>
		public void Clear(bool showLoadingIndicator)
		{
			ResetImage();
			if (winnerRibbonObject)
			{
				winnerRibbonObject.SetActive(false);
			}
			if (remixObject)
			{
				remixObject.SetActive(false);
			}
			if (challengeObject)
			{
				challengeObject.SetActive(false);
			}
			if (heartSprite && !ignoreHeartSprite)
			{
				heartSprite.spriteName = "MAK_Heart Outline";
			}
			if (labelTitle)
			{
				labelTitle.text = "";
			}
			if (labelAuthor)
			{
				labelAuthor.text = "";
			}
			if (labelLikes)
			{
				labelLikes.text = "";
			}
			if (labelViews)
			{
				labelViews.text = "";
			}
			if (labelComments)
			{
				labelComments.text = "";
			}
			// designInfo is cleared after ResetImage, which needs it to free textures, and the
			// design change handler is removed first.
			if (designInfo != null)
			{
				designInfo.onDesignChangedE -= OnDesignChanged;
			}
			designInfo = null;
			if (_heartParticle)
			{
				UnityEngine.Object.Destroy(_heartParticle);
			}
			if (noResultObject)
			{
				noResultObject.SetActive(false);
			}
			if (showLoadingIndicator && myLoadingIndicator)
			{
				myLoadingIndicator.gameObject.SetActive(true);
			}
			if (bodyParent)
			{
				// Stops any running punch tween and resets the scale, so the next reveal starts
				// from normal size.
				iTween.Stop(bodyParent);
				bodyParent.transform.localScale = Vector3.one;
				bodyParent.SetActive(false);
				loadingParent.SetActive(true);
			}
		}

		/// <summary>
		/// Frees the design's textures only on low-memory devices or in a low-memory state.
		/// Otherwise the design keeps them and only the widget's reference is dropped.
		/// </summary>
		public void ResetImage()
		{
			if (designInfo != null && PerfManager.Instance && (PerfManager.Instance.IsLowMemoryDevice() || PerfManager.Instance.IsInLowMemoryState()))
			{
				designInfo.DestroyTextures(false);
			}
			designPicture.mainTexture = null;
		}
	}
}

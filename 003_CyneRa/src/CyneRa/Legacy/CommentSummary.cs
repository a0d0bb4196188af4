/*
 * Drives the like, dislike, reply and report controls for one comment's summary row. Rating flips
 * the comment's own rate between 1, 0 and -1, sends the new value through SocialManager, adjusts
 * the local like and dislike counts to match, then redraws through UpdateSummary. UpdateSummary
 * swaps sprite names between Outline and Solid variants, picks the click sound and shows a net
 * score summed over the comment and its replies. parentComment and its commentData must be set
 * before any method runs.
 */
using System;
using DarkTonic.MasterAudio;
using SmartLocalization;
using UnityEngine;


namespace CyneRa.Legacy
{
	public class CommentSummary : MonoBehaviour
	{
		public Comment parentComment;
		public UILabel likesLabel;
		public UISprite likeSprite, dislikeOnSprite;
		public GameObject buttonShield;
		public ButtonClicker buttonClicker;


		public void ReplyToConversation()
		{
			SelectedGalleryItem.Instance.ReplyToCommentPressed(parentComment.commentData.id);
		}

		public void DislikeOrClearDislike()
		{
			UpdateCommentRate(isLikeButton: false);
		}
		
		public void LikeOrClearLike()
		{
			UpdateCommentRate(true);
		}

		public void UpdateCommentRate(bool isLikeButton)
		{
			Comment comment = parentComment;
			Comment.CommentData data = comment.commentData;

			if (!SocialManager.IsLoggedIn || !SocialManager.IsConnectedToInternet)
			{
				comment.OnCommentDataChanged();
			}
			else
			{
				if (SocialManager.IsLoggedIn)
				{
					if (SocialManager.IsConnectedToInternet)
					{
						DesignInfo design = DesignManager.Instance.selectedDesign;
						int newRate;
						if (isLikeButton)
						{
							// Like toggles: an existing like (1) becomes 0, while 0 or -1 becomes
							// 1.
							newRate = (data.myRate > 0 ? 0 : 1);
						}
						else
						{
							// Dislike mirrors this: an existing dislike (-1) becomes 0, anything
							// else becomes -1.
							newRate = (data.myRate < 0 ? 0 : -1);
						}
						
						SocialManager.Instance.RateComment(design.globalUID, data.id, newRate, HandleSocialEvents.Instance.gameObject);
						// Counts are changed locally right after the request is sent, with no
						// server reply involved; for example, going from -1 to 1 adds one like and
						// removes one dislike.
						if (newRate != data.myRate)
						{
							if (newRate == 0)
							{
								if (data.myRate > 0)
								{
									data.likes--;
								}
								else if (data.myRate < 0)
								{
									data.dislikes--;
								}
							}
							else if (newRate > 0)
							{
								data.likes++;
								if (data.myRate < 0)
								{
									data.dislikes--;
								}
							}
							else
							{
								if (data.myRate > 0)
								{
									data.likes--;
								}
								data.dislikes++;
							}

							// Narrowed to short for the myRate field; newRate is only ever -1, 0
							// or 1.
							data.myRate = (short) newRate;
							
							data.OnCommentDataChanged();
						}
					}
					else
					{
						LanguageManager lm = LanguageManager.Instance;
						PopupManager.Instance.ShowInfoPopup(lm.GetTextValue("PopupTitle10"), lm.GetTextValue("ConnectionError"), lm.GetTextValue("ButtonOk"));
					}
				}
				else
				{
					LanguageManager languageManager =  LanguageManager.Instance;
					PopupManager.Instance.ShowInfoPopup(languageManager.GetTextValue("PopupTitle10"), languageManager.GetTextValue("PopupContent8"), languageManager.GetTextValue("ButtonOk"));
				}
				comment.RefreshSelectableButtons();

			}
			// Runs on every path, including when logged out or offline, so the icons and score
			// match the current myRate.
			UpdateSummary();
		}

		public void UpdateSummary()
		{
			// Names are edited by substring, so sprite names must contain "Outline" or "Solid"; a
			// liked comment shows the Solid variant.
			likeSprite.spriteName = parentComment.commentData.myRate > 0 ? likeSprite.spriteName.Replace("Outline", "Solid") : likeSprite.spriteName.Replace("Solid" , "Outline");
			dislikeOnSprite.spriteName = parentComment.commentData.myRate < 0 ? dislikeOnSprite.spriteName.Replace("Outline", "Solid") : dislikeOnSprite.spriteName.Replace("Solid" , "Outline");

			if (buttonClicker != null)
			{
				// The sound describes the next press: if the comment is liked now, pressing
				// unlikes it.
				buttonClicker.mouseDownSound = parentComment.commentData.myRate > 0 ? "HeartDownUnlike" : "HeartDownLike";
			}
			// Hide comment like/dislike number
			if (parentComment.commentData.hideLikeCount)
			{
				if (likesLabel != null)
				{
					likesLabel.gameObject.SetActive(false);
				}
			}
			else
			{
				if (likesLabel != null)
				{
					likesLabel.gameObject.SetActive(true);
				}
				
				// Net score: a comment with 5 likes and 2 dislikes plus one reply with 1 like
				// shows 4.
				int totalLikes = parentComment.commentData.likes - parentComment.commentData.dislikes;
				if (parentComment.commentData.repliesCmntData != null)
				{
					if (parentComment.commentData.repliesCmntData.Count > 0)
					{
						for (int i = 0; i < parentComment.commentData.repliesCmntData.Count; i++)
						{
							totalLikes += parentComment.commentData.repliesCmntData[i].likes - parentComment.commentData.repliesCmntData[i].dislikes;
						}
					}
				}
				if (likesLabel != null) likesLabel.text = totalLikes.ToString();
			}

			// Ids of zero or below turn the shield on over the buttons.
			buttonShield.SetActive(parentComment.commentData.id <= 0);
		}

		public void ReportButtonPressed()
		{
			PopupManager.Instance.ShowReportPopup(EnuReportPopupType.ReportComment, parentComment.commentData.id.ToString());
		}
	}
}

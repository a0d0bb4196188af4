/*
 * Shows one challenge video as an entry in a scrolling list. SetData fills the labels from a
 * Challenge and plays a punch-scale animation. SetImage then waits for the design image and plays
 * a pop-in sound only if the entry lies inside the panel's clip region. Clear puts the entry back
 * into its loading state. SetData stores the challenge that OnClick and SetImage later read, so it
 * must run before either of them.
 */
using Custom;
using Custom.Tool;
using DarkTonic.MasterAudio;
using CyneRa.Extensions;
using System.Collections;
using UnityEngine;

namespace CyneRa.Legacy
{
	public class VideoBrowseObject : WrapObject
	{
		public UILabel titleLabel;

		public UILabel authorLabel;

		public UILabel timeLabel;

		public UILabel viewsLabel;

		public GameObject loading;

		public UITexture designTex;

		public GameObject designLoading;

		public GameObject noDesignImageObject;

		public GameObject playIcon;

		public GameObject adminFlag;

		private Challenge _challenge;

		public int ChallengeId
		{
			get
			{
				if (_challenge == null)
				{
					return -1;
				}
				return _challenge.id;
			}
		}

		public override void SetData(ISearchable isearchable)
		{
			// Expects a Challenge, since every field read below goes through the stored value.
			Challenge challenge = isearchable as Challenge;
			loading.SetActive(false);
			_challenge = challenge;
			titleLabel.text = _challenge.title;
			authorLabel.text = _challenge.authorName;
			viewsLabel.text = _challenge.runs.ToString();
			timeLabel.text = _challenge.description;
			adminFlag.SetActive(challenge.hidden);
			// Enlarges the scale by 0.2 on each axis over one second; Clear stops this tween and
			// restores unit scale.
			iTween.PunchScale(base.gameObject, iTween.Hash("amount", Vector3.one * 0.2f, "time", 1f));
		}

		public override void Clear()
		{
			// The author and views labels are not reset here.
			designTex.mainTexture = null;
			noDesignImageObject.SetActive(false);
			iTween.Stop(base.gameObject);
			base.transform.localScale = Vector3.one;
			titleLabel.text = string.Empty;
			timeLabel.text = string.Empty;
			designLoading.SetActive(false);
			playIcon.SetActive(false);
			loading.SetActive(true);
		}

		public void OnClick()
		{
			PopupGenerator.ShowViewPopup("UnityVideoPlayPopup", _challenge.url);
			SocialManager.Instance.WatchedVideo(_challenge.id);
		}

		public override IEnumerator SetImage(ISearchable iSearchable)
		{
			yield return ChallengeBrowser.Instance.SetBrowseObjectDesignImage(designTex, noDesignImageObject, designLoading, _challenge);
			playIcon.SetActive(true);
			bool isVisible = true;
			// The check applies only when the parent has a UIWrapContent and the grandparent has a
			// UIPanel; otherwise the entry counts as visible.
			if (base.transform.parent.GetComponent<UIWrapContent>() != null && base.transform.parent.parent.GetComponent<UIPanel>() != null)
			{
				float clipHeight = base.transform.parent.parent.GetComponent<UIPanel>().finalClipRegion.w;
				float clipCenterY = base.transform.parent.parent.GetComponent<UIPanel>().finalClipRegion.y;
				float clipOffsetY = base.transform.parent.parent.GetComponent<UIPanel>().clipOffset.y;
				float itemCenterY = base.transform.localPosition.y + base.transform.parent.transform.localPosition.y;
				float itemTop = itemCenterY + 0.5f * base.transform.parent.GetComponent<UIWrapContent>().itemSize;
				float itemBottom = itemCenterY - 0.5f * base.transform.parent.GetComponent<UIWrapContent>().itemSize;
				// The item is visible when its vertical span overlaps the clip band. For example,
				// clip centre 0 and height 400 give -200..200, and item centre 150 with itemSize
				// 120 spans 90..210, which overlaps.
				isVisible = (itemBottom < clipCenterY + 0.5f * clipHeight && itemTop > clipCenterY - 0.5f * clipHeight);
			}
			if (isVisible)
			{
				MasterAudio.PlaySoundAndForget("ItemPopIn", 1f, HelperExtension.GetRandomMusicalPitch());
			}
		}
	}
}

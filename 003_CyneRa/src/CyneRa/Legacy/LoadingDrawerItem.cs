using System;
using CyneRa.Utilities;
using UnityEngine;

namespace CyneRa.Legacy
{
	[Obsolete]
	public class LoadingDrawerItem : MonoBehaviour
	{
		public GameObject loadingIndicatorObject;
		public GameObject refreshIconObject;
		public GameObject errorIconObject;
		public UIButton button;

		public void SwitchIcon(string visibleIcon)
		{
			// Only loadingIndicatorObject is null-checked; the other icons and button are assumed
			// to be set.
			if (loadingIndicatorObject != null)
			{
				loadingIndicatorObject.SetActive(visibleIcon == "loading");
				refreshIconObject.SetActive(visibleIcon == "refresh");
				errorIconObject.SetActive(visibleIcon == "error");
				//turn off button if loading icon
				if (visibleIcon != "loading")
				{
					button.enabled = true;
					// Adding the handler on every non-loading call would attach it more than once,
					// so it is removed before adding and when loading.
					UIEventListener.Get(gameObject).onClick -= OnItemClick;
					UIEventListener.Get(gameObject).onClick += OnItemClick;
				}
				else
				{
					button.enabled = false;
					UIEventListener.Get(gameObject).onClick -= OnItemClick;
				}
			}
		}

		private void OnItemClick(GameObject go)
		{
			// Refresh re-fetches the shapes; the error icon shows a popup instead.
			if (refreshIconObject.activeSelf)
				StartCoroutine(PopulateAssets.Instance.PopulateShapes());
			else if (errorIconObject.gameObject.activeSelf)
			{
				PopupManager.Instance.ShowInfoPopup("ERROR", "We couldn't get all your shapes! You'll need to connect to the internet to get the rest", "OK", null, "", PopupType.message);
			}
		}
	}
}

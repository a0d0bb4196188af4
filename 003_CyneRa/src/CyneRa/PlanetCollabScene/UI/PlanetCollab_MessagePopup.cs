/*
 * Generic message popup driven by a PlanetCollabMessagePopupRequest. SetData fills the title and
 * body text, and the start-display, displayed and disable hooks each run the request's matching
 * callback if one is present.
 */
using CyneRa.Common.EventNotifiedPopups;
using TMPro;
using UnityEngine;

namespace CyneRa.PlanetCollabScene.UI
{
	public class PlanetCollab_MessagePopup : MonoBehaviour, IPopupData
	{
		public void SetData(object dataObj)
		{
			if (dataObj == null)
			{
				return;
			}
			if (!(dataObj is PlanetCollabMessagePopupRequest))
			{
				return;
			}
			this._messageRequest = (dataObj as PlanetCollabMessagePopupRequest);
			// An empty title or message leaves the existing label text unchanged instead of
			// blanking it.
			if (!string.IsNullOrEmpty(this._messageRequest.title))
			{
				this._titleText.text = this._messageRequest.title;
			}
			if (!string.IsNullOrEmpty(this._messageRequest.contentMsg))
			{
				this._contextText.text = this._messageRequest.contentMsg;
			}
		}

		public void OnStartDisplayEventCall()
		{
			// With no request or no callback set, this hook does nothing, and the same holds for
			// the two hooks below.
			if (this._messageRequest == null)
			{
				return;
			}
			if (this._messageRequest.toDoWhenOnStartDisplay == null)
			{
				return;
			}
			this._messageRequest.toDoWhenOnStartDisplay();
		}

		public void OnDisplayedEventCall()
		{
			if (this._messageRequest == null)
			{
				return;
			}
			if (this._messageRequest.toDoWhenDisplayed == null)
			{
				return;
			}
			this._messageRequest.toDoWhenDisplayed();
		}

		private void OnDisable()
		{
			// The request is not cleared on disable, so its callbacks can fire again on a later
			// show unless SetData replaces it.
			if (this._messageRequest == null)
			{
				return;
			}
			if (this._messageRequest.toDoWhenDisable == null)
			{
				return;
			}
			this._messageRequest.toDoWhenDisable();
		}

		[Header("Components")]
		[SerializeField]
		private TextMeshProUGUI _titleText;

		[SerializeField]
		private TextMeshProUGUI _contextText;

		[Header("Runtime Datas")]
		[SerializeField]
		private PlanetCollabMessagePopupRequest _messageRequest;
	}
}

/*
 * Keeps a child review button hidden until an event delivers a (reviewData, reviewTime) string
 * pair. It then stores the pair, shows the button and wires it to ShowAIReview. ShowAIReview opens
 * a popup with the time and review joined by '#'.
 */
using CyneRa.Legacy;
using CyneRa.Utilities;
using SmartLocalization;
using UnityEngine;

namespace CyneRa.Maker3DStartScene
{
	public class AIReviewButtonHolder : MonoBehaviour
	{
		[SerializeField] private Vector3 _tweenRotateAngle;
		[SerializeField] private GameObject _particlePrefab;
		private string _reviewData;
		private string _reviewTime;
        GameObject _particle;
        private UIButtonSelectable _button;

		void Awake()
		{
			// The button comes from the first child, so this object needs a child that carries
			// UIButtonSelectable.
			GameObject childObj = this.gameObject.transform.GetChild(0).gameObject;
			_button = childObj.GetComponent<UIButtonSelectable>();
		}

		void OnEnable()
		{
			// The listener exists only while the component is enabled. Each enable hides the
			// button again until a new event arrives.
			ME_EventService.AddListener(EventName.ME_TriggerAIReviewButton, IntialiseAI);
            _button.gameObject.SetActive(false);
			DisabledButton();
		}

		void OnDisable()
		{
			ME_EventService.RemoveListener(EventName.ME_TriggerAIReviewButton, IntialiseAI);
		}

		void IntialiseAI(Custom.PriorityEventService.CustomEventData aData)
		{ 

		   // The cast gives null unless GenericData is a boxed pair of two strings, and the
		   // element names play no part in the match. Any other payload leaves the stored review
		   // and the button untouched.
		   var intializeReviewdata = aData.GenericData as (string reviewData,string reviewTime)?;
           if (!intializeReviewdata.HasValue)
            {
                return;
            }
            _reviewData = intializeReviewdata.Value.reviewData;
			_reviewTime = intializeReviewdata.Value.reviewTime;
			_button.gameObject.SetActive(true);
			ActiveButton();
		}

		public void ShowAIReview()
		{
			if (_particle)
				GameObject.Destroy(_particle);

			// Time comes first, for example "t1#text". The popup receives this single joined
			// string.
			string data = _reviewTime + "#" + _reviewData;
			Custom.Tool.PopupGenerator.ShowViewPopup("AIDesignReviewPopup", data);
		}

        public void ShowNoReview()
        {
            PopupManager.Instance.ShowInfoPopup(
                    LanguageManager.Instance.GetTextValue("CheckpointPasswordHeaderMismatch", true, null),
                    LanguageManager.Instance.GetTextValue("NoDesignReview", true, null),
                    "OK",
                    null,
                    "",
                    PopupType.message,
                    "",
                    "",
                    false
                );

        }
		private void ActiveButton()
		{
			// Clearing first keeps repeated events from stacking handlers. The handler is bound by
			// method name, so renaming ShowAIReview breaks the click.
			_button.onClick.Clear();
			_button.onClick.Add(new EventDelegate(this, "ShowAIReview"));
		}


		private void DisabledButton()
		{
			_button.onClick.Clear();
			_button.gameObject.SetActive(false);
		}
	}

}

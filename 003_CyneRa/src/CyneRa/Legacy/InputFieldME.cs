/*
 * Unity UI input field that begins editing as soon as it gains selection and ends editing on
 * deselection, and skips its own per-frame input handling while an active NGUI UIInput holds the
 * selection.
 */
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CyneRa.Legacy
{
	public class InputFieldME : InputField
	{
		protected override void Start()
		{
		}

		public override void OnSelect(BaseEventData eventData)
		{
			base.OnSelect(eventData);
			ActivateInputField();
		}

		public override void OnDeselect(BaseEventData eventData)
		{
			base.OnDeselect(eventData);
			DeactivateInputField();
		}

		public override void OnUpdateSelected(BaseEventData eventData)
		{
			if (!(UIInput.selection != null) || !UIInput.selection.gameObject.activeInHierarchy)
			{
				base.OnUpdateSelected(eventData);
			}
		}
	}
}

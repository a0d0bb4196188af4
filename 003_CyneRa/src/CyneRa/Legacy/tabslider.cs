using UnityEngine;
using CyneRa.Legacy;

namespace CyneRa.Legacy
{
	/// <summary>
	/// Slides a tab between two local positions, following its own and its parent's selection.
	/// </summary>
	public class tabslider : MonoBehaviour
	{
		public Vector3 OffPosition; //< position where the object is not selected
		public Vector3 OnPosition; //< position where the object is selected
		public UIButtonSelectable Parent; //< what object sets the position
		public float SpeedRatio = 8f; //< factor used for acceleration speed

		private void FixedUpdate()
		{
			//catch case where we don't have a parent or are a selectable object	
			if (Parent == null)
			{
				Debug.LogError(this.name + ": Link me to another object, ya numpty!");
				return;
			}
			// Checked every fixed step so a missing component is reported instead of throwing.
			if (this.gameObject.GetComponent<UIButtonSelectable>() == null)
			{
				Debug.LogError(this.name + ": I need to be on something with a UIButtonSelectable to work");
				return;
			}

			//get target position
			Vector3 target_position = Parent.isSelected || (this.gameObject.GetComponent<UIButtonSelectable>()).isSelected ? OnPosition : OffPosition;

			//move towards it with a clever ratio that means acceleration
			if (target_position != this.transform.localPosition) {
				// Each step covers 1/SpeedRatio of the remaining gap: with 8, a gap of 8 becomes
				// 7, then 6.125. The tab slows as it arrives. SpeedRatio must be at least 1; 0
				// divides by zero.
				this.transform.localPosition = ((SpeedRatio - 1) * this.transform.localPosition + target_position) / SpeedRatio;
			}
		}
	}

}

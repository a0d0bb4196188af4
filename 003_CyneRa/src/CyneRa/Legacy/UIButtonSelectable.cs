using System.Collections.Generic;
using UnityEngine;

namespace CyneRa.Legacy
{
	/// <summary>
	/// An NGUI button that stays selected once clicked. Buttons under the same selectableButtonRoot
	/// form a group: selecting one deselects the others. A click on a selected button with
	/// keepOneSelected does not deselect it. onClickWhenSelecting runs when a click selects it, onClickWhenDeselecting when
	/// a click deselects it (its own, or one selecting another of its group).
	/// </summary>
	public class UIButtonSelectable : UIButton
	{
		public bool isSelected = false;
		public bool keepOneSelected = false;
		/// <summary>
		/// A button that is not selectable runs its click delegates without becoming selected.
		/// </summary>
		public bool isSelectable = true;
		public Transform selectableButtonRoot;
		public SelectableButtonType buttonType = SelectableButtonType.None;
		public UIWidget[] sprites = new UIWidget[0];
		public Color selectedColor = Color.white;
		public Color unselectedColor = new Color(0.6f, 0.6f, 0.6f, 1f);
		public List<EventDelegate> onClickWhenSelecting = new List<EventDelegate>();
		public List<EventDelegate> onClickWhenDeselecting = new List<EventDelegate>();
		// A second widget tinted along with the button (UserSettings sets it on the me tab).
		public GameObject additionalTweenTarget;

		// The pressed look for a keyboard shortcut (PopupManager); the click itself is sent afterwards.
		public void OnPressed()
		{
		}

		public void ResetDefaultColours(bool selected, bool updateNow)
		{
			if (updateNow)
				UpdateColor();
		}

		protected virtual void Start()
		{
			UpdateColor();
		}

		public override void OnClick()
		{
			if (!isEnabled)
				return;

			bool wasSelected = isSelected;
			if (isSelectable && !(wasSelected && keepOneSelected))
				ChangeSelection(!wasSelected);

			if (isSelected && selectableButtonRoot != null)
			{
				foreach (UIButtonSelectable other in selectableButtonRoot.GetComponentsInChildren<UIButtonSelectable>(true))
				{
					if (other != this && other.selectableButtonRoot == selectableButtonRoot && other.isSelected)
					{
						other.ChangeSelection(false);
						EventDelegate.Execute(other.onClickWhenDeselecting);
					}
				}
			}

			// Its click runs even inside another button's (the shop's Open selects its tab so, from the editor's explore
			// button), where the base would drop it as a second click of the same press.
			UIButton outer = current;
			current = null;
			try { base.OnClick(); }
			finally { current = outer; }

			if (isSelected && !wasSelected)
				EventDelegate.Execute(onClickWhenSelecting);
			else if (!isSelected && wasSelected)
				EventDelegate.Execute(onClickWhenDeselecting);
		}

		public void ChangeSelection(bool selected = false)
		{
			isSelected = selected;
			UpdateColor();
		}

		public void UpdateColor(bool instant = false, bool hoverOff = false)
		{
			if (sprites == null)
				return;
			foreach (UIWidget sprite in sprites)
			{
				if (sprite != null)
					sprite.color = isSelected ? selectedColor : unselectedColor;
			}
		}
	}
}

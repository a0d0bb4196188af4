using SmartLocalization;
using System.Linq;
using ArabicSupport;
using UnityEngine;

namespace CyneRa.Legacy
{
	public class TODOTaskDisplay : MonoBehaviour {
		public UILabel label;
		public UIWidget backgroundSprite;
		public GameObject donePanel;
		public UILabel pointsLabel;
		public GameObject progressObject;
		public UISprite progressSprite;
		public UISprite iconSprite;
		public UISprite iconBackgroundSprite;
		public Transform scaleRoot;

		/// <summary>
		/// Captured on the first SetValue so non-Arabic titles can restore it after an Arabic title
		/// set right alignment.
		/// </summary>
		private NGUIText.Alignment originalAlignment;
		private bool alignmentSet;

		public int todoTaskId;

		public void SetValue (TODOTask task)
		{
			if(!alignmentSet)
			{
				originalAlignment = label.alignment;
				alignmentSet = true;
			}
			this.todoTaskId = task.TODOTaskId;
			string value = task.title;
			if (ArabicFixer.HasArabicCharacters(value))
			{
				label.text = value;
				label.alignment = NGUIText.Alignment.Right;
				value = ArabicFixer.Fix(value, true);
				value = ArabicFixer.GetCorrectMultiLineText(value, label.width, label.bitmapFont,label.ArabicFontSize);
			}else
			{
				label.alignment = originalAlignment;
			}
			
			label.text = value;
			pointsLabel.text = task.points.ToString() +" XP";
			donePanel.SetActive (task.done);
			label.color = task.done ? Colours.Instance.veryLightGrey : Colours.Instance.midGrey;

			// With no matching entry FirstOrDefault yields the default struct, which has an empty
			// sprite name and zero icon size.
			TODOListUI.IconInfo iconInfo = TODOList.Instance.ui.iconInfos.Where(x => x.iconType == task.iconType).FirstOrDefault();
			iconBackgroundSprite.color = task.done ? Color.white : iconInfo.bgColour;
			iconSprite.spriteName = iconInfo.spriteName;
			iconSprite.width = (int)iconInfo.iconSize.x;
			iconSprite.height = (int)iconInfo.iconSize.y;

			iconSprite.transform.localPosition = new Vector2(22.0f, 0.0f) + iconInfo.iconOffset;
			
			UpdateProgress(task);
		}

		public void UpdateProgress(TODOTask task)
		{
			if (task.iValue > 0 && !task.done)
			{
				progressObject.SetActive(true);
				// Fraction of the target: progress 3 of iValue 10 fills 0.3.
				float amount = task.progress == 0 ? 0f : (float)task.progress / (float)task.iValue;
				progressSprite.fillAmount = amount;
				// Adding the colour count before the modulo keeps the index in range: with 4
				// colours, index -1 gives 3 and index 5 gives 1.
				int index = (TODOList.Instance.ui.GetIndexInList(this) + TODOList.Instance.ui.progressColours.Length) % TODOList.Instance.ui.progressColours.Length;
				progressSprite.color = TODOList.Instance.ui.progressColours[index];
			}
			else
			{
				progressObject.SetActive(false);
			}
		}

		public void Done()
		{
			this.donePanel.SetActive(true);
			this.label.color = Colours.Instance.veryLightGrey;
			this.progressObject.SetActive(false);
			this.iconBackgroundSprite.color = Color.white;
		}
	}
}

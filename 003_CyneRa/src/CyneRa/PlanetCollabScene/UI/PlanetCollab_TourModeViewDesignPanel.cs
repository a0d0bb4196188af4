/*
 * Shows a design's name and author. Setting the name restarts the text marquee, and the whole
 * panel's visibility is read and set through its CanvasGroup alpha.
 */
using UnityEngine;
using TMPro;

namespace CyneRa.PlanetCollabScene.UI
{
	public class PlanetCollab_TourModeViewDesignPanel : MonoBehaviour
	{
		[SerializeField]
		private TMP_Text _designName;
		[SerializeField]
		private TMP_Text _designAuthor;
		[SerializeField]
		private CanvasGroup _alphaGrouping;
		[SerializeField]
		private PlanetCollab_TextMarquee _designTextMarquee;

		public void SetDesignName(string s)
		{
			_designName.text = s;
			_designTextMarquee.StartTextMarquee();
		}

		public void SetDesignAuthor(string s)
		{
			_designAuthor.text = s;
		}

		public void SetAlpha( float f )
		{
			_alphaGrouping.alpha = f;
		}

		public float GetAlpha()
		{
			return _alphaGrouping.alpha;
		}
	}
}
